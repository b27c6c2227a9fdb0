using LcComponents;
using Microsoft.AspNetCore.Components;

namespace SolvaVel.Services.Web;

/// <summary>
/// File / app operations on a web host. Multi-window does not apply in a browser tab.
/// </summary>
public class BrowserAppCommands : IAppCommands
{
    private readonly ILcFileHandlingService _fileHandling;
    private readonly NavigationManager _navigation;

    public BrowserAppCommands(ILcFileHandlingService fileHandling, NavigationManager navigation)
    {
        _fileHandling = fileHandling;
        _navigation = navigation;
    }

    public bool CanOpenNewInstance => false;

    public void NewAppInstance()
    {
        // no-op: one tab, one session.
    }

    public async Task OpenProjectAsync()
    {
        var file = await _fileHandling.OpenAsync();
        if (file != null) _navigation.NavigateTo("alternatives");
    }

    public Task SaveProjectAsync() => _fileHandling.SaveAsync();

    public Task SaveProjectAsAsync() => _fileHandling.SaveAsAsync();
}
