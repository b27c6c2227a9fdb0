using AlvaNor.Services;
using Bunit;
using LcComponents;
using LcInterfaces;
using LcModel;
using LcServices;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using SolvaVel;
using SolvaVel.Services;
using SolvaVel.Services.Web;

namespace AlvaNor.Tests.Libraries;

/// <summary>The browser's file picker and download: hands out the file a test puts in, keeps what is saved.</summary>
internal sealed class TestFiles : ILcFileHandlingService
{
    public FileBytes? NextOpen { get; set; }
    public List<FileBytes> Saved { get; } = [];

    public Task<FileBytes?> OpenBytesAsync(string[] extensions) => Task.FromResult(NextOpen);
    public Task<bool> SaveBytesAsAsync(byte[] data, string suggestedName, string contentType)
    {
        Saved.Add(new FileBytes(suggestedName, data));
        return Task.FromResult(true);
    }
    public Task<LcProject?> OpenAsync() => Task.FromResult<LcProject?>(null);
    public Task<bool> SaveAsync() => Task.FromResult(false);
    public Task<bool> SaveAsAsync() => Task.FromResult(false);
    public Task<IReadOnlyList<string>> GetRecentFilesAsync() => Task.FromResult<IReadOnlyList<string>>([]);
    public Task<LcProject?> OpenRecentAsync(string entry) => Task.FromResult<LcProject?>(null);
    public Task<IReadOnlyList<ExampleInfo>> GetExamplesAsync() => Task.FromResult<IReadOnlyList<ExampleInfo>>([]);
    public Task<LcProject?> OpenExampleAsync(ExampleInfo example) => Task.FromResult<LcProject?>(null);
}

/// <summary>The web program's content root (011_AlvaNor), where the dashboard templates are.</summary>
internal sealed class ProgramResources : IAppResourceService
{
    private static readonly string Root = FindRoot();

    private static string FindRoot()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var candidate = Path.Combine(dir.FullName, "011_AlvaNor");
            if (Directory.Exists(candidate)) return candidate;
        }
        throw new DirectoryNotFoundException("011_AlvaNor");
    }

    public Task<Stream> OpenResourceAsync(string path) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(Root, path)));
    public Task<string> ReadResourceTextAsync(string path) => File.ReadAllTextAsync(Path.Combine(Root, path));
}

/// <summary>
/// The program's services as the web host registers them (AddLccbygCore per circuit and 009's in-memory and
/// browser implementations), with the example office building open, and MudBlazor's providers rendered.
/// </summary>
internal sealed class LibraryFixture : IAsyncDisposable
{
    public const string Example = "Eksempel_kontorhus.lccxml";

    public BunitContext Ctx { get; } = new();
    public TestFiles Files { get; } = new();
    public IRenderedComponent<MudPopoverProvider> Popovers { get; }
    public IRenderedComponent<MudDialogProvider> Dialogs { get; }
    public LcProjectService Projects { get; }
    public LcProject Project => Projects.Project!;

    public LibraryFixture()
    {
        Ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var services = Ctx.Services;
        services.AddSingleton<IPersistanceService, InMemoryPersistanceService>();
        services.AddSingleton<IUiPrefsStore, PersistanceUiPrefsStore>();
        services.AddSingleton<ICultureSwitcher, InProcessCultureSwitcher>();
        services.AddLccbygCore(ServiceLifetime.Scoped);
        services.AddScoped<ILcFileHandlingService>(_ => Files);
        services.AddScoped<IProjectSnapshotStore, NullProjectSnapshotStore>();
        services.AddSingleton<IAppResourceService, ProgramResources>();
        services.AddScoped(sp => new AppState([], sp.GetRequiredService<IPersistanceService>(), sp.GetRequiredService<IUiPrefsStore>()));
        services.AddSingleton(new HttpClient { BaseAddress = new Uri("https://help-docs.example/") });
        services.AddScoped<IClipboardService, BrowserClipboardService>();
        services.AddScoped<IAppCommands, BrowserAppCommands>();

        Projects = services.GetRequiredService<LcProjectService>();
        Assert.Equal(LcServiceCode.Ok, Projects.LoadProjectFromBundle(Example));
        var project = Projects.PrepareLoadedProject(Example);
        services.GetRequiredService<ProjectStateService>().SetProject(project, Example);

        Popovers = Ctx.Render<MudPopoverProvider>();
        Dialogs = Ctx.Render<MudDialogProvider>();
    }

    public ValueTask DisposeAsync() => Ctx.DisposeAsync();
}
