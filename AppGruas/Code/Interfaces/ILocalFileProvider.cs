/*
 * Declares one asynchronous operation that writes a PDF stream to disk under a file name.
 */
using System.IO;
using System.Threading.Tasks;

namespace AppGruas.Code.Interfaces
{
    public interface ILocalFileProvider
    {
        Task<string> SavePdfStreamToDisk(Stream stream, string fileName);
    }
}
