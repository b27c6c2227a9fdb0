/*
 * Asynchronous file dialogs for picking a file with optional filters or saving a stream; results
 * are nullable, so callers must handle null.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;

namespace LcInterfaces  {
    public interface IFileDialogService
    {
        Task<FileDialogResult?> PickFileAsync(string title,
            IReadOnlyList<FileDialogFilter>? filters = null);

        Task<FileDialogResult?> SaveFileAsync(string suggestedName, Stream stream);
    }
}
