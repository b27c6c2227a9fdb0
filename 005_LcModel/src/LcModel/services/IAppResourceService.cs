/*
 * Asynchronous access to application resources by path, as a stream or text.
 */
using System.Threading.Tasks;
using System.IO;

namespace LcInterfaces
{
    public interface IAppResourceService
    {
        Task<Stream> OpenResourceAsync(string path);
        Task<string> ReadResourceTextAsync(string path);
    }
}
