/*
 * Asynchronous abstraction for reading, writing, checking and deleting files by path, with
 * synchronous helpers that extract a path's extension and file name.
 */
using System.IO;
using System.Threading.Tasks;

namespace LcInterfaces
{
    public interface IFileService
    {
        Task<string> ReadAllTextAsync(string path);
        Task<byte[]> ReadAllBytesAsync(string path);
        Task<Stream> OpenReadAsync(string path);
        Task WriteAllTextAsync(string path, string contents);
        Task WriteStreamAsync(string path, Stream stream);
        Task<bool> ExistsAsync(string path);
        Task DeleteAsync(string path);
        string GetExtension(string path);
        string GetFileName(string path);
    }
}
