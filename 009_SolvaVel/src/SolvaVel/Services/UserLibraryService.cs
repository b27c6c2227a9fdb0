using LcModel;

using LcServices;
using LcServices.UserLibraries;

using SpreadsheetIO;

namespace SolvaVel.Services;

/// <summary>
/// The Library page's actions. Parsing reads an uploaded spreadsheet and works out which of
/// its GUIDs clash with the project; committing files the result under the caller's chosen
/// mode. A merge is a swallow, a replace is a delete and swap.
/// </summary>
public sealed class UserLibraryService
{
    private readonly LcProjectService _projects;
    private readonly ISpreadsheetService _spreadsheets;
    private readonly ILcFileHandlingService _files;

    public UserLibraryService(LcProjectService projects, ISpreadsheetService spreadsheets, ILcFileHandlingService files)
    {
        _projects = projects;
        _spreadsheets = spreadsheets;
        _files = files;
    }

    /// <summary>
    /// Reads a spreadsheet into a library ready to file, without filing it, and asks for the
    /// rows clashing with the project's markets and its own libraries.
    ///
    /// Throws <see cref="System.InvalidOperationException"/> when there is no project.
    /// </summary>
    public ImportPreview Parse(byte[] data, string fileName)
    {
        if (!_projects.HasProject)
        {
            //Thrown by key rather than worded here, so the page can look the message up.
            throw new InvalidOperationException("NoProjectLoaded");
        }

        using MemoryStream stream = new(data);
        LcNode imported = _spreadsheets.Import(stream, Path.GetExtension(fileName), null, _projects.Project, default)
            ?? throw new Exception("Info_CouldNotLoad");

        return new(imported, UserLibraryDiff.Partition(_projects.Project!, imported), fileName);
    }

    /// <summary>
    /// Files the library under the chosen mode.
    ///
    /// When the library clashes with the project's clash library,
    /// <see cref="UserLibraryDiff.RefreshClashingIdentities"/> runs before it is added.
    ///
    /// Calculation is suspended for the rebuild and resumed with a recalculation afterwards.
    /// </summary>
    public LibraryImportSummary Commit(ImportPreview preview, LibraryImportMode mode = default)
    {
        LcProject project = _projects.Project ?? throw new InvalidOperationException("NoProjectLoaded");
        GuidPartition partition = preview.Partition;
        if (partition.LockedClash is not null)
        {
            throw new InvalidOperationException("ERR_GUID_EXISTS");
        }
        if (partition.AmbiguousUserLibraries.Count > 0)
        {
            throw new InvalidOperationException("ERR_GUID_MULTIPLE_USER_LIBRARIES");
        }

        LcNode storage = project.CostDataBreakdowns;
        LcNode? existing = partition.ExistingUserLibrary;

        project.SuspendCalculation();
        try
        {
            if (existing is not null && mode == LibraryImportMode.Update)
            {
                return UserLibraryDiff.Merge(existing, preview.Imported);
            }
            if (existing is not null && mode == LibraryImportMode.Replace)
            {
                UserLibraryDiff.CarryIdentities(existing, preview.Imported);
                LibraryImportSummary result = UserLibraryDiff.Compare(existing, preview.Imported);
                //Taken before the delete so the new library lands in the same slot.
                int slot = storage.Children.IndexOf(existing);
                storage.DeleteChild(existing, purge: true);
                storage.AddChild(preview.Imported, slot);
                return result;
            }

            if (partition.UserClashLibrary is not null)
            {
                UserLibraryDiff.RefreshClashingIdentities(project, preview.Imported);
            }

            storage.AddChild(preview.Imported);
            return new()
            {
                Outcome = LibraryImportOutcome.Added,
                Library = preview.Imported,
                AddedRows = preview.Imported.FlatRows.Select(LibraryRowRef.Of).ToList()
            };
        }
        finally
        {
            project.ResumeCalculation(calculatenow: true);
        }
    }

    /// <summary>
    /// Removes the library and whatever selectors point at it, so nothing is left holding a
    /// contribution from a library that is gone.
    /// </summary>
    public void Delete(LcNode library)
    {
        Guard(library);
        library.Parent!.DeleteChild(library, purge: true);
    }

    public void Rename(LcNode library, string name)
    {
        Guard(library);
        string trimmed = name?.Trim() ?? "";
        if (trimmed.Length == 0)
        {
            return;
        }
        library.Name = trimmed;
    }

    /// <summary>
    /// Writes the library out as a spreadsheet named after it.
    /// </summary>
    public async Task<bool> ExportAsync(LcNode library)
    {
        Guard(library);
        using Stream stream = _spreadsheets.Export(library);
        using MemoryStream buffer = new();
        await stream.CopyToAsync(buffer);
        return await _files.SaveBytesAsAsync(buffer.ToArray(), library.Name + ".xlsx", ContentType);
    }

    private static void Guard(LcNode library)
    {
        if (!UserLibraryRules.IsUserLibrary(library))
        {
            throw new InvalidOperationException("Only the user's own libraries can be changed.");
        }
    }

    public sealed record ImportPreview(LcNode Imported, GuidPartition Partition, string FileName);

    private const string ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
}
