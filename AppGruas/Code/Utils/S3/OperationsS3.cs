/*
 * Wraps Amazon S3 access for one bucket through a shared client built from Cognito credentials in
 * the EU West 3 region. Most operations catch exceptions and return a ResponseV2 whose Message
 * names the failing method, setting IsSuccess only once the calls finish; DownloadStreamAsync and
 * ListFiles let exceptions reach the caller instead. Folders are modelled as empty objects whose
 * key ends in "/": both upload methods first call CreatePreviousPath, which splits the target key
 * with PathS3ToListFolders, probes each prefix and creates the missing ones parent first through
 * CreateFolder. ListFolders later recognises folders by that same empty, slash-ended shape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using AppGruas.Code.Utils;
using AppGruas.Models;

namespace AppGruas.Code.Utils.S3
{
    public static class OperationsS3
    {
        /// <summary>
        /// Shared by the static client below; it is created once when the class is first used.
        /// </summary>
        static CognitoAWSCredentials credentials = new CognitoAWSCredentials("YOUR_COGNITO_IDENTITY_POOL_ID",
            RegionEndpoint.EUWest3);

        public static readonly string bucketName = "app-storage-example";

        /// <summary>
        /// Every operation in this class goes through this single client, so all of them target the
        /// same region and bucket.
        /// </summary>
        public static IAmazonS3 clientS3 = new AmazonS3Client(credentials, RegionEndpoint.EUWest3);

        /// <summary>
        /// Builds a signed link to one object that expires diasValidez days after the current local
        /// time; with diasValidez 7 the link stops working a week from now. The URL is returned in
        /// Result.
        /// </summary>
        public static ResponseV2 GetDownloadUrl(string source, int diasValidez)
        {
            // We must fix AWS region cause from app we don´t get it automatically from AWS credentials
            AWSConfigs.AWSRegion = "EUWest3";
            // These settings are global to the AWS SDK in the process, so they also affect every
            // other client created afterwards.
            AWSConfigs.CorrectForClockSkew = true;

            ResponseV2 response = new ResponseV2();

            try
            {
                string urlString = clientS3.GetPreSignedURL(new GetPreSignedUrlRequest
                {
                    BucketName =bucketName,
                    Key = source,
                    Expires = DateTime.Now.AddDays(diasValidez)
                });

                response.Result = urlString;
                response.IsSuccess = true;
            }
            catch (Exception ex)
            {
                response.Message = MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name +
                "\nExcepcion: " + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Copy files inside amazon s3
        /// </summary>
        public static async Task<ResponseV2> CopyFileAsync(string source, string target)
        {
            ResponseV2 response = new ResponseV2();

            try
            {
                // Copies within the same bucket; the source object is left in place.
                await clientS3.CopyObjectAsync(bucketName, source, bucketName, target);

                response.IsSuccess = true;
            }
            catch (Exception ex)
            {
                response.Message = MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name +
                    "\nExcepcion: " + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// S3 has no rename, so the object is copied to the new key and the old key is then
        /// deleted.
        /// </summary>
        public static async Task<ResponseV2> RenameFileAsync(string source, string target)
        {
            ResponseV2 response = new ResponseV2();

            try
            {
                await clientS3.CopyObjectAsync(bucketName, source, bucketName, target);
                // Runs only if the copy succeeded; if this delete fails, both keys exist and the
                // response still reports failure.
                await clientS3.DeleteObjectAsync(bucketName, source);

                response.IsSuccess = true;
            }
            catch (Exception ex)
            {
                response.Message = MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name +
                    "\nExcepcion: " + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Removes a single object by exact key; folder marker objects can be removed the same way
        /// by passing a key that ends in "/".
        /// </summary>
        public static async Task<ResponseV2> DeleteFileAsync(string source)
        {
            ResponseV2 response = new ResponseV2();

            try
            {
                // Create a DeleteObject request
                DeleteObjectRequest request = new DeleteObjectRequest
                {
                    BucketName = bucketName,
                    Key = source
                };

                await clientS3.DeleteObjectAsync(request);

                response.IsSuccess = true;
            }
            catch (Exception ex)
            {
                response.Message = MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name +
                    "\nExcepcion: " + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Returns the object's bytes or throws: a non-OK status or an empty object raises
        /// FileNotFoundException, and SDK errors propagate to the caller.
        /// </summary>
        public static async Task<byte[]> DownloadStreamAsync(string source)
        {
            MemoryStream ms = null;

            try
            {
                GetObjectRequest request = new GetObjectRequest
                {
                    BucketName = bucketName,
                    Key = source
                };

                // Disposing the response closes its content stream, so the copy into memory has to
                // finish inside this block.
                using (GetObjectResponse response = await clientS3.GetObjectAsync(request))
                {
                    if (response.HttpStatusCode == HttpStatusCode.OK)
                    {
                        // The using disposes the stream, but MemoryStream.ToArray still returns
                        // its contents afterwards, which the checks below rely on.
                        using (ms = new MemoryStream())
                        {
                            await response.ResponseStream.CopyToAsync(ms);
                        }
                    }
                }

                // ms stays null when the status was not OK, so both an unsuccessful read and a
                // zero-byte object end up here.
                if (ms == null || ms.ToArray().Length < 1)
                    throw new FileNotFoundException(string.Format("The document '{0}' is not found", source));

                return ms.ToArray();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the object to the local file path given in target; failures are reported through
        /// Message instead of being thrown.
        /// </summary>
        public static async Task<ResponseV2> DownloadFileAsync(string source, string target)
        {
            ResponseV2 response = new ResponseV2();

            try
            {
                // Create a TransferUtility object
                TransferUtility fileTransferUtility = new TransferUtility(clientS3);

                // Create a TransferUtilityDownloadRequest object
                TransferUtilityDownloadRequest downloadRequest = new TransferUtilityDownloadRequest
                {
                    BucketName = bucketName,
                    Key = source,
                    FilePath = target
                };

                await fileTransferUtility.DownloadAsync(downloadRequest);
                
                response.IsSuccess = true;
            }
            catch (AmazonS3Exception ex)
            {
                response.Message = MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name +
                    "\nExcepcion: " + ex.Message;
            }
            catch (Exception ex)
            {
                response.Message = MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name +
                    "\nExcepcion: " + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Uploads a local file after making sure every folder marker along the target key exists.
        /// </summary>
        public static async Task<ResponseV2> UploadFileAsync(string source, string target)
        {
            ResponseV2 response = new ResponseV2();

            try
            {
                // Create folder in a recursive way if needed
                var responseCreateFolder = await CreatePreviousPath<ResponseV2>(target);
                // When folder creation fails, the upload is skipped and this method's own response
                // is returned, with IsSuccess still false and no Message set.
                if (!responseCreateFolder.IsSuccess)
                {
                    return response;
                }

                // Create a TransferUtility object
                TransferUtility fileTransferUtility = new TransferUtility(clientS3);

                // Create a TransferUtilityUploadRequest object
                TransferUtilityUploadRequest uploadRequest = new TransferUtilityUploadRequest
                {
                    BucketName = bucketName,
                    FilePath = source,
                    Key = target,
                    PartSize = 6291456, // 6 MB
                    ServerSideEncryptionMethod = ServerSideEncryptionMethod.AES256 // Server-side encryption
                };

                // Upload file.
                uploadRequest.UploadProgressEvent += new EventHandler<UploadProgressArgs>(DisplayProgress);

                // The part size is 6 × 1024 × 1024 = 6291456 bytes, and the object is stored with
                // AES-256 server-side encryption.
                await fileTransferUtility.UploadAsync(uploadRequest);
                
                response.IsSuccess = true;
            }
            catch (AmazonS3Exception ex)
            {
                response.Message = MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name +
                    "\nExcepcion: " + ex.Message;
            }
            catch (Exception ex)
            {
                response.Message = MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name +
                    "\nExcepcion: " + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Same flow as UploadFileAsync, but the content comes from the caller's memory stream
        /// instead of a file path.
        /// </summary>
        public static async Task<ResponseV2> UploadFileAsyncFromStream(MemoryStream msWork, string target)
        {
            ResponseV2 response = new ResponseV2();

            try
            {
                // Create folder in a recursive way if needed
                var responseCreateFolder = await CreatePreviousPath<ResponseV2>(target);
                // As in UploadFileAsync, a folder-creation failure returns a response with
                // IsSuccess false and an empty Message.
                if (!responseCreateFolder.IsSuccess)
                {
                    return response;
                }

                // Create a TransferUtility object
                TransferUtility fileTransferUtility = new TransferUtility(clientS3);


                // Create a TransferUtilityUploadRequest object
                TransferUtilityUploadRequest uploadRequest = new TransferUtilityUploadRequest
                {
                    BucketName = bucketName,
                    InputStream = msWork,
                    Key = target,
                    PartSize = 6291456, // 6 MB
                    ServerSideEncryptionMethod = ServerSideEncryptionMethod.AES256 // Server-side encryption
                };

                // Upload file.
                uploadRequest.UploadProgressEvent += new EventHandler<UploadProgressArgs>(DisplayProgress);

                await fileTransferUtility.UploadAsync(uploadRequest);

                response.IsSuccess = true;
            }
            catch (AmazonS3Exception ex)
            {
                response.Message = MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name +
                    "\nExcepcion: " + ex.Message;
            }
            catch (Exception ex)
            {
                response.Message = MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name +
                    "\nExcepcion: " + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Handler for upload progress events; each event's arguments are written to the console.
        /// </summary>
        private static void DisplayProgress(object sender, UploadProgressArgs args)
        {
            Console.WriteLine(args);
        }

        /// <summary>
        /// Create a new folder in Amazon S3
        /// </summary>
        public static async Task<ResponseV2> CreateFolder(string folderName)
        {
            // Creates the empty object that stands for a folder. A name without a trailing "/"
            // gets one added, so "docs" becomes "docs/", and an empty name becomes the key "/".
            ResponseV2 response = new ResponseV2();
            
            try
            {
                // Add Slash
                if (!folderName.Right(1).Equals("/"))
                {
                    folderName += "/";
                }

                // Create a PutObject request
                PutObjectRequest request = new PutObjectRequest
                {
                    BucketName = bucketName,
                    Key = folderName,
                    InputStream = new MemoryStream()
                };

                // Put request.
                await clientS3.PutObjectAsync(request);

                response.IsSuccess = true;
            }
            catch (AmazonS3Exception ex)
            {
                response.Message = MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name +
                    "\nExcepcion: " + ex.Message;
            }
            catch (Exception ex)
            {
                response.Message = MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name +
                    "\nExcepcion: " + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Makes sure every folder above the last "/" in folderPath exists, creating the missing
        /// ones parent first. The type parameter is not used in the body. If one creation fails,
        /// that failure response is returned at once and deeper folders are not attempted.
        /// </summary>
        public static async Task<ResponseV2> CreatePreviousPath<T>(string folderPath)
        {
            ResponseV2 response = new ResponseV2();
            
            try
            {
                // Reversed order checks the deepest folder first; for "a/b/c.txt" the list is
                // "a/b/", "a/".
                List<string> listFoldersToCheck = PathS3ToListFolders(folderPath, true);
                List<string> listFoldersToCreate = new List<string>();

                // A prefix counts as existing when any key starts with it, so a folder that holds
                // files but has no marker object is not created again.
                foreach (string folderToCheck in listFoldersToCheck)
                {
                    // Check if folder Exist
                    ListObjectsRequest listRequest = new ListObjectsRequest
                    {
                        BucketName = bucketName,
                        Prefix = folderToCheck
                    };

                    do
                    {
                        // Get Files in S3
                        ListObjectsResponse listResponse = await clientS3.ListObjectsAsync(listRequest);

                        // Each empty page adds the prefix once; a prefix with no objects gets one
                        // empty response and the loop then stops.
                        if (listResponse.S3Objects == null || listResponse.S3Objects.Count == 0)
                        {
                            listFoldersToCreate.Add(folderToCheck);
                        }

                        // Set the marker property
                        if (listResponse.IsTruncated.GetValueOrDefault())
                        {
                            // Continues listing from the last key of the truncated page.
                            listRequest.Marker = listResponse.NextMarker;
                        }
                        else
                        {
                            listRequest = null;
                        }

                    } while (listRequest != null);
                }

                // Turns the deepest-first order into parent-first, so "a/" is created before
                // "a/b/".
                listFoldersToCreate.Reverse();

                foreach (var folderToCreate in listFoldersToCreate)
                {
                    var responseCreateFolder = await CreateFolder(folderToCreate);
                    if (!responseCreateFolder.IsSuccess)
                    {
                        return responseCreateFolder;
                    }
                }

                response.IsSuccess = true;
            }
            catch (Exception ex)
            {
                response.Message = MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name +
                    "\nExcepcion: " + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Scans the whole bucket page by page and keeps only folder markers: zero-size keys ending
        /// in "/". The type parameter is not used in the body. The matching objects are returned in
        /// Result inside a new ListObjectsResponse.
        /// </summary>
        public static async Task<ResponseV2> ListFolders<T>(string source, bool addSubFolders)
        {
            ResponseV2 response = new ResponseV2();
            // Collects matches across all pages; only its S3Objects list is filled.
            ListObjectsResponse listObjectsResponseFilter = new ListObjectsResponse();
            
            try
            {
                // Create list if does not exists
                ListObjectsRequest listRequest = new ListObjectsRequest
                {
                    BucketName =bucketName
                };

                do
                {
                    ListObjectsResponse listResponse = await clientS3.ListObjectsAsync(listRequest);

                    IEnumerable<S3Object> files = listResponse.S3Objects.Where(x => x.Key.EndsWith("/") && x.Size == 0);

                    foreach (S3Object folder in files)
                    {
                        // With addSubFolders the source folder and every folder below it match by
                        // prefix, so "a/" keeps "a/" and "a/b/"; without it only a marker with
                        // exactly the key source is kept.
                        if (addSubFolders)
                        {
                            // Filter when available files in folder
                            if (folder.Key.StartsWith(source))
                            {
                                listObjectsResponseFilter.S3Objects.Add(folder);
                            }
                        }
                        else
                        {
                            if (folder.Key.Equals(source))
                            {
                                listObjectsResponseFilter.S3Objects.Add(folder);
                            }
                        }                       
                    }

                    // Set the marker property
                    if (listResponse.IsTruncated.GetValueOrDefault())
                    {
                        listRequest.Marker = listResponse.NextMarker;
                    }
                    else
                    {
                        listRequest = null;
                    }

                } while (listRequest != null);

                response.Result = listObjectsResponseFilter;
                response.IsSuccess = true;
            }
            catch (Exception ex)
            {
                response.Message = MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name +
                    "\nExcepcion: " + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Counts objects whose key starts with the prefix, folder markers included, from the first
        /// page of results only; exceptions reach the caller.
        /// </summary>
        public static async Task<int> ListFiles(string folderToCheck)
        {
            ListObjectsRequest listRequest = new ListObjectsRequest
            {
                BucketName = bucketName,
                Prefix = folderToCheck
            };

            // Get Files in S3
            ListObjectsResponse listResponse = await clientS3.ListObjectsAsync(listRequest);

            // A null object list counts as zero.
            return listResponse.S3Objects?.Count ?? 0;
        }

        /// <summary>
        /// Turns a slash-separated key into the cumulative folder prefixes before its last segment.
        /// For "a/b/c.txt" the split gives "a", "b", "c.txt" and the result is "a/", "a/b/"; for
        /// "a/b/" the trailing empty segment is the one skipped, giving the same two prefixes.
        /// </summary>
        public static List<string> PathS3ToListFolders(string pathS3, bool reverse)
        {
            List<string> listPath = new List<string>();

            char[] separators = new char[] { '/' };
            string[] subStrings = pathS3.Split(separators);

            // The last segment is excluded because it is the file name, or empty when the path
            // ends in "/".
            for (int idx = 0; idx < (subStrings.Length - 1); idx++)
            {
                if (idx > 0)
                {
                    // Overwrites the array in place so each entry builds on the previous prefix,
                    // which already ends in "/".
                    subStrings[idx] = subStrings[idx - 1] + subStrings[idx] + "/";
                }
                else
                {
                    subStrings[idx] = subStrings[idx] + "/";
                }

                listPath.Add(subStrings[idx]);
            }

            // With reverse the deepest prefix comes first, which is the order CreatePreviousPath
            // checks in.
            if (reverse)
            {
                listPath.Reverse();
            }

            return listPath;
        }
    }
}
