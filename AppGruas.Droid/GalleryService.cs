/*
 * Copies media or stream data into a video-check subfolder of the documents folder, and deletes
 * files there by name. The assembly attribute registers the class with Xamarin.Forms'
 * DependencyService, so shared code gets it as IGalleryService. Every method builds its path from
 * Folder plus the given file name, and both save methods create the folder before writing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AppGruas.Code.Interfaces;
using AppGruas.Droid;
using Plugin.Media.Abstractions;

[assembly: Xamarin.Forms.Dependency(typeof(GalleryService))]
namespace AppGruas.Droid
{
    /// <summary>
    /// Guarda los vídeos de la revisión en la carpeta video-check de los documentos de la aplicación
    /// </summary>
    public class GalleryService : IGalleryService
    {
        static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "video-check");

        public void SaveToDevice(MediaFile media, StoreVideoOptions options, string myFileName)
        {
            Directory.CreateDirectory(Folder);
            // File.Create truncates any file of the same name, so saving twice under one name
            // keeps only the last copy.
            using (Stream source = media.GetStream())
            using (FileStream target = File.Create(Path.Combine(Folder, myFileName)))
            {
                source.CopyTo(target);
            }
        }

        public bool DeleteFile(string fileName)
        {
            string path = Path.Combine(Folder, fileName);
            if (!File.Exists(path))
            {
                return false;
            }
            File.Delete(path);
            return true;
        }

        public async Task<string> SaveVideoStreamToDisk(Stream stream, string fileName)
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, fileName);
            using (FileStream target = File.Create(path))
            {
                await stream.CopyToAsync(target);
            }
            return path;
        }
    }
}
