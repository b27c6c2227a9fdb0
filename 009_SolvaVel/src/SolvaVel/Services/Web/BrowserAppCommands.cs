using AlvaNor.Services;
using LcComponents;

namespace SolvaVel.Services.Web;

/// <summary>
/// File / app operations on a web host. Multi-window does not apply in a browser tab.
/// </summary>
public class BrowserAppCommands : IAppCommands
{
    private readonly ILcFileHandlingService _fileHandling;
    private readonly ProjectOpenFlow _opener;

    public BrowserAppCommands(ILcFileHandlingService fileHandling, ProjectOpenFlow opener)
    {
        _fileHandling = fileHandling;
        _opener = opener;
    }

    /// <summary>
    /// False tells callers the new-instance command has nothing to do here.
    /// </summary>
    public bool CanOpenNewInstance => false;

    public void NewAppInstance()
    {
        // no-op: one tab, one session.
    }

    public async Task OpenProjectAsync()
    {
        var file = await _fileHandling.OpenAsync();
        // A null file from OpenAsync skips AfterOpen, so the current project stays as it was.
        if (file != null) _opener.AfterOpen(null); // the window title, then the alternatives
    }

    public Task SaveProjectAsync() => _fileHandling.SaveAsync();

    public Task SaveProjectAsAsync() => _fileHandling.SaveAsAsync();
}
