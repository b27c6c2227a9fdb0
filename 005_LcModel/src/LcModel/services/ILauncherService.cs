using System.Threading.Tasks;

namespace LcInterfaces
{
    /// <summary>
    /// Opens a file in its default program or a URL in the browser.
    /// </summary>
    public interface ILauncherService
    {
        /// <summary>True where the host can open a saved file in its default program.</summary>
        bool CanOpenFiles { get; }

        Task OpenFileAsync(string filePath);

        Task OpenUrlAsync(string url);
    }
}
