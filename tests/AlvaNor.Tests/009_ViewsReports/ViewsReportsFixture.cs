using AlvaNor.Services;
using Bunit;
using Bunit.Rendering;
using LcComponents;
using LcInterfaces;
using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using SolvaVel;
using SolvaVel.Services;
using SolvaVel.Services.Web;

namespace AlvaNor.Tests.ViewsReports;

/// <summary>The web program's content root (011_AlvaNor), where the dashboard templates are.</summary>
internal sealed class ContentRootResources : IAppResourceService
{
    private static readonly string Root = FindRoot();

    private static string FindRoot()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var candidate = Path.Combine(dir.FullName, "011_AlvaNor");
            if (File.Exists(Path.Combine(candidate, "AlvaNor.Web.csproj"))) return candidate;
        }
        throw new DirectoryNotFoundException("011_AlvaNor");
    }

    public Task<Stream> OpenResourceAsync(string path) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(Root, path)));
    public Task<string> ReadResourceTextAsync(string path) => File.ReadAllTextAsync(Path.Combine(Root, path));
}

/// <summary>The browser's file picker and download: hands out the file a test puts in, keeps what is saved.</summary>
internal sealed class PickedAndSavedFiles : ILcFileHandlingService
{
    public FileBytes? NextOpen { get; set; }
    public Dictionary<string, byte[]> Saved { get; } = [];

    public Task<FileBytes?> OpenBytesAsync(string[] extensions) => Task.FromResult(NextOpen);
    public Task<bool> SaveBytesAsAsync(byte[] data, string suggestedName, string contentType)
    {
        Saved[suggestedName] = data;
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

/// <summary>The shell's busy overlay, as MainLayout cascades it to the pages.</summary>
internal sealed class TestShell : IShellControl
{
    public void ShowBuzyOverlay(string overlayText) { }
    public void HideBuzyOverlay() { }
    public void UpdateState() { }
}

/// <summary>
/// The program's services as the web host registers them (AddLccbygCore per circuit, 009's browser and in-memory
/// implementations over bunit's JS interop), with the example office building open. The chart module answers
/// loosely and hands back <see cref="Png"/> as a chart's picture; the clipboard (lccClipboardWrite) is read back
/// from the JS invocations, downloads and picked files go through <see cref="Files"/>.
/// </summary>
internal sealed class ViewsReportsFixture : IAsyncDisposable
{
    public const string Example = "Eksempel_kontorhus.lccxml";

    public BunitContext Ctx { get; } = new();
    public TestShell Shell { get; } = new();
    public PickedAndSavedFiles Files { get; } = new();
    public BunitJSModuleInterop Chart { get; }

    /// <summary>The picture the chart module hands back: a 1×1 PNG as a data URL.</summary>
    public const string Png = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAQAAAC1HAwCAAAAC0lEQVR42mNkYAAAAAYAAjCB0C8AAAAASUVORK5CYII=";

    public LcProjectService Projects { get; }
    public LcProject Project => Projects.Project!;

    public ViewsReportsFixture()
    {
        Ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        Chart = Ctx.JSInterop.SetupModule("http://localhost/_content/SolvaVel/vis/custom.bundle.js");
        Chart.Mode = JSRuntimeMode.Loose;
        Chart.Setup<string>("picture", _ => true).SetResult(Png);
        var services = Ctx.Services;
        services.AddSingleton<IPersistanceService, InMemoryPersistanceService>();
        services.AddSingleton<IUiPrefsStore, PersistanceUiPrefsStore>();
        services.AddSingleton<ICultureSwitcher, InProcessCultureSwitcher>();
        services.AddLccbygCore(ServiceLifetime.Scoped);
        services.AddScoped<ILcFileHandlingService>(_ => Files);
        services.AddScoped<IProjectSnapshotStore, NullProjectSnapshotStore>();
        services.AddSingleton<IFileService, StubFileService>();
        services.AddScoped<IFileDialogService, BrowserFileDialogService>();
        services.AddScoped<ILauncherService, BrowserLauncherService>();
        services.AddSingleton<IAppResourceService, ContentRootResources>();
        services.AddScoped<IClipboardService, BrowserClipboardService>();
        services.AddScoped<IAppCommands, BrowserAppCommands>();
        services.AddScoped(sp => new AppState([], sp.GetRequiredService<IPersistanceService>(), sp.GetRequiredService<IUiPrefsStore>()));

        Projects = services.GetRequiredService<LcProjectService>();
        Assert.Equal(LcServiceCode.Ok, Projects.LoadProjectFromString(BaseDocumentsBundle.Documents.GetResourceAsString(Example), ".lccxml"));
        var project = Projects.PrepareLoadedProject(Example);
        services.GetRequiredService<ProjectStateService>().SetProject(project, Example);
    }

    /// <summary>A page as the shell renders it: the popover and dialog providers, and MainLayout cascaded.</summary>
    public IRenderedComponent<ContainerFragment> Render<TPage>(params (string Name, object? Value)[] parameters) where TPage : IComponent
        => Ctx.Render(builder =>
        {
            builder.OpenComponent<MudPopoverProvider>(0);
            builder.CloseComponent();
            builder.OpenComponent<MudDialogProvider>(1);
            builder.CloseComponent();
            builder.OpenComponent<CascadingValue<IShellControl>>(2);
            builder.AddComponentParameter(3, "Name", "MainLayout");
            builder.AddComponentParameter(4, "Value", Shell);
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(page =>
            {
                page.OpenComponent<TPage>(0);
                foreach (var (name, value) in parameters) page.AddComponentParameter(1, name, value);
                page.CloseComponent();
            }));
            builder.CloseComponent();
        });

    /// <summary>The texts written to the clipboard.</summary>
    public List<string> Clipboard()
        => Ctx.JSInterop.Invocations["lccClipboardWrite"].Select(i => (string)i.Arguments[0]!).ToList();

    public ValueTask DisposeAsync() => Ctx.DisposeAsync();
}
