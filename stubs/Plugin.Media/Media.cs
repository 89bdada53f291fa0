// Stand-in for Xam.Plugin.Media (not served here), a device's camera and gallery. Instead of
// shooting or picking, it asks the person for a file through DisplayPromptAsync and copies that
// file into the app's pictures or videos folder, under the directory and name the options give
// (a name of its own when they give none). An empty answer is a cancel and gives null, as the
// real camera does.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static Media Current { get; } = new Media();
    }

    public class Media
    {
        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return CopyChosenFile("Galería", Environment.SpecialFolder.MyPictures, null);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return CopyChosenFile("Cámara", Environment.SpecialFolder.MyPictures, options);
        }

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            return CopyChosenFile("Vídeo", Environment.SpecialFolder.MyVideos, options);
        }

        static async Task<MediaFile> CopyChosenFile(string title, Environment.SpecialFolder folder, StoreMediaOptions options)
        {
            string source = await Application.Current.MainPage.DisplayPromptAsync(title, "Fichero a usar:");
            if (string.IsNullOrEmpty(source))
                return null;
            string name = string.IsNullOrEmpty(options?.Name) ? Guid.NewGuid().ToString("N") + Path.GetExtension(source) : options.Name;
            string target = Path.Combine(Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify), options?.Directory ?? string.Empty, name);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target, true);
            return new MediaFile(target);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }
    }

    public enum PhotoSize
    {
        Small
    }

    public enum VideoQuality
    {
        Low
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class StoreCameraMediaOptions : StoreMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
        public bool SaveToAlbum { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
        public TimeSpan DesiredLength { get; set; }
        public VideoQuality Quality { get; set; }
    }
}
