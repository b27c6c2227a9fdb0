using LcModel;
using LcModel.Changes;

namespace SolvaVel.Services;

/// <summary>
/// The one project-lifecycle owner: open a project, navigate with a working node (PRD-3 C-1: every page is
/// derived from this state, not a per-page load), track unsaved changes for the save-on-close prompt (PRD-5),
/// and push the last file into recent-document history (PRD-4).
/// </summary>
public sealed class ProjectStateService
{
    public LcProject? Project { get; private set; }

    public string? FilePath { get; private set; }

    public bool IsDirty { get; private set; }

    public bool HasProject => Project is not null;

    /// <summary>Fires after the loaded project changes (open/new), not on in-project navigation.</summary>
    public event Action? ProjectChanged;

    public event Action? DirtyChanged;

    public void SetProject(LcProject project, string? filePath)
    {
        if (Project is not null)
        {
            // Detach from the outgoing project first, so its later edits cannot mark the new one
            // dirty.
            Project.ChangeHub.Changed -= OnModelChanged;
        }
        Project = project;
        FilePath = filePath;
        // Reset before subscribing and before ProjectChanged fires, so listeners see a clean
        // state.
        SetDirty(false);
        if (Project is not null)
        {
            Project.ChangeHub.Changed += OnModelChanged;
        }
        ProjectChanged?.Invoke();
    }

    public void MarkSaved(string? filePath = null)
    {
        // A null path keeps the current path, as when saving in place.
        if (filePath is not null)
        {
            FilePath = filePath;
        }
        SetDirty(false);
    }

    private void OnModelChanged(NodeChange _)
    {
        SetDirty(true);
    }

    private void SetDirty(bool dirty)
    {
        // Raises DirtyChanged only on a real transition, so a burst of edits fires it once.
        if (IsDirty == dirty)
        {
            return;
        }
        IsDirty = dirty;
        DirtyChanged?.Invoke();
    }
}
