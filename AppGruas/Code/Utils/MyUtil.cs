/*
 * Gathers small static helpers for the app: emoji detection, version text, error reporting that
 * can end the Android process, zero padding and tag stripping, string Left and Right extensions,
 * and wildcard file deletion. SaveLogAsyncV2 posts a log entry and then alerts and may close the
 * process itself, falling back to ShowErrorAsyncV2 for the same alert-and-close steps when
 * anything in that path throws. Both version helpers call VersionTracking.Track before reading the
 * build and version.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AppGruas.Code.Utils.S3;
using AppGruas.Models;
using Xamarin.Essentials;

namespace AppGruas.Code.Utils
{
    public static class MyUtil
    {
        /// <summary>
        /// Returns true as soon as the pattern matches anywhere in the text, so a single matching
        /// character is enough; Regex.Match throws on a null text.
        /// </summary>
        public static bool TextHasEmojis(string text)
        {
            string regexEmoji = @"(?:[\u2700-\u27bf]|(?:\ud83c[\udde6-\uddff]){2}|[\ud800-\udbff][\udc00-\udfff]|[\u0023-\u0039]\ufe0f?\u20e3|\u3299|\u3297|\u303d|\u3030|\u24c2|\ud83c[\udd70-\udd71]|\ud83c[\udd7e-\udd7f]|\ud83c\udd8e|\ud83c[\udd91-\udd9a]|\ud83c[\udde6-\uddff]|[\ud83c[\ude01-\ude02]|\ud83c\ude1a|\ud83c\ude2f|[\ud83c[\ude32-\ude3a]|[\ud83c[\ude50-\ude51]|\u203c|\u2049|[\u25aa-\u25ab]|\u25b6|\u25c0|[\u25fb-\u25fe]|\u00a9|\u00ae|\u2122|\u2139|\ud83c\udc04|[\u2600-\u26FF]|\u2b05|\u2b06|\u2b07|\u2b1b|\u2b1c|\u2b50|\u2b55|\u231a|\u231b|\u2328|\u23cf|[\u23e9-\u23f3]|[\u23f8-\u23fa]|\ud83c\udccf|\u2934|\u2935|[\u2190-\u21ff])";
            var matchesEmoji = System.Text.RegularExpressions.Regex.Match(text, regexEmoji);
            return matchesEmoji.Length > 0;
        }

        /// <summary>
        /// Puts the build number before the version, so build "12" and version "1.4" give "Versión:
        /// 12.1.4 - " followed by the upper-cased environment text.
        /// </summary>
        public static string GetVersionAndEnvironment()
        {
            VersionTracking.Track();

            return "Versión: " + VersionTracking.CurrentBuild + "." + 
                   VersionTracking.CurrentVersion + " - " +
                   App.BRIDGE_LOGIN.apiEnvironmentText.ToUpper();
        }

        public static string GetVersion()
        {
            VersionTracking.Track();

            return VersionTracking.CurrentBuild + "." + VersionTracking.CurrentVersion;
        }

        /// <summary>
        /// Always tries to post a log entry whose origin holds the app version and the logged-in
        /// username, then alerts and closes the app unless canContinue is true. Passing an empty
        /// message skips the alert, but the process is still killed when canContinue is false.
        /// </summary>
        public static async Task SaveLogAsyncV2(string errorLog, string message, bool canContinue = false)
        {
            try
            {
                LogV2 log = new LogV2
                {
                    Origen = "OBDANIA - Versión: " + GetVersion() + " - " + App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Username,
                    Error = errorLog + " - " + message
                };

                await App.apiservice.PostObjV2<int>(log, "log/v2/insert");

                if (!string.IsNullOrEmpty(message))
                {
                    await UserDialogs.Instance.AlertAsync(message, "Error", "Aceptar");
                }
                
                // Killing the current process ends the app at once, so nothing after this call
                // runs when canContinue is false.
                if (canContinue == false)
                {
                    Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                }
            }
            catch
            {
                // The log could not be posted: the message and the close still happen
                await ShowErrorAsyncV2(message, canContinue);
            }            
        }

        /// <summary>
        /// Same alert-then-close steps as SaveLogAsyncV2 without posting a log; an empty or null
        /// message closes silently.
        /// </summary>
        public static async Task ShowErrorAsyncV2(string message, bool canContinue = false)
        {
            if (!string.IsNullOrEmpty(message))
            {
                await UserDialogs.Instance.AlertAsync(message, "Error", "Aceptar");
            }
            
            if (canContinue == false)
            {
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            }
        }

        /// <summary>
        /// Left-pads with zeros, so ("42", 5) gives "00042"; a string already cantidad or more
        /// characters long comes back unchanged.
        /// </summary>
        public static string FormatToZero(string origen, int cantidad)
        {
            return origen.PadLeft(cantidad, '0');
        }

        /// <summary>
        /// Empties the text between each pair of tags, then drops the tag pairs that are left
        /// adjacent. For "a&lt;x&gt;b&lt;/x&gt;c" with tags "&lt;x&gt;" and "&lt;/x&gt;", group 1
        /// "b" is removed to give "a&lt;x&gt;&lt;/x&gt;c", and the final Replace gives "ac".
        /// </summary>
        public static string DeleteSubstringFromTo(string original, string firstTag, string secondTag)
        { 
            var regex = new System.Text.RegularExpressions.Regex($"{System.Text.RegularExpressions.Regex.Escape(firstTag)}(.*?){System.Text.RegularExpressions.Regex.Escape(secondTag)}", 
                System.Text.RegularExpressions.RegexOptions.RightToLeft);
            
            // Right to left, so removing a match leaves the positions of the ones still to come
            foreach (System.Text.RegularExpressions.Match match in regex.Matches(original))
            {
                original = original.Remove(match.Groups[1].Index, match.Groups[1].Length);  
            }   

            // Any firstTag immediately followed by secondTag is removed here, including pairs that
            // were already empty in the input.
            return original.Replace($"{firstTag}{secondTag}", string.Empty);
        }

        /// <summary>
        /// "abcdef".Right(3) gives "def"; a null or empty value gives an empty string, and a
        /// negative length makes Substring throw.
        /// </summary>
        public static string Right(this string value, int length)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            return value.Length <= length ? value : value.Substring(value.Length - length);
        }

        /// <summary>
        /// "abcdef".Left(3) gives "abc"; shorter values come back whole.
        /// </summary>
        public static string Left(this string value, int length)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            return value.Length <= length ? value : value.Substring(0, length);
        }

        /// <summary>
        /// Deletes matching files in the given directory only, not its subdirectories. Any
        /// exception, such as a missing directory or a locked file, returns false, and files
        /// deleted before the failure stay deleted.
        /// </summary>
        public static bool DeleteWithWildCard(string directoryPath, string wildCards)
        {
            try
            {
                DirectoryInfo directory = new DirectoryInfo(directoryPath);

                foreach (FileInfo file in directory.EnumerateFiles(wildCards))
                {
                    file.Delete();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
