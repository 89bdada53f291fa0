using Plugin.Media.Abstractions;
using System.IO;
using System.Threading.Tasks;

namespace AppGruas.Code.Interfaces
{
    /// <summary>
    /// Interfaz para definir la clase que guarda los ficheros en la galería
    /// </summary>
    public interface IGalleryService
    {
        /// <summary>
        /// Obtained through DependencyService, so each platform supplies its own implementation.
        /// </summary>
        void SaveToDevice(MediaFile media, StoreVideoOptions options, string myFileName);
        bool DeleteFile(string fileName);

        Task<string> SaveVideoStreamToDisk(Stream stream, string fileName);
    } //IGalleryService
}
