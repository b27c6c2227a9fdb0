using AlvaNor.Services;
using Bunit;
using Bunit.Rendering;
using LcComponents;
using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SolvaVel;
using SolvaVel.Services;
using SolvaVel.Services.Web;

namespace AlvaNor.Tests.Alternatives;

/// <summary>The web program's content root (011_AlvaNor), as its WebResourceService reads it.</summary>
internal sealed class ContentRootResources : LcInterfaces.IAppResourceService
{
    private static readonly string Root = FindRoot();

    private static string FindRoot()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "011_AlvaNor"))) return Path.Combine(dir.FullName, "011_AlvaNor");
        throw new DirectoryNotFoundException("011_AlvaNor");
    }

    public Task<Stream> OpenResourceAsync(string path) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(Root, path)));
    public Task<string> ReadResourceTextAsync(string path) => File.ReadAllTextAsync(Path.Combine(Root, path));
}

/// <summary>The program's services (as the web start registers them) around a bunit context, with the example project open.</summary>
internal static class AlternativesFixture
{
    public const string Example = "Eksempel_kontorhus.lccxml";

    public static BunitContext NewContext()
    {
        // A whole alternative renders in about a second here (bunit parses the markup after every render).
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(30);
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddSingleton<IPersistanceService, InMemoryPersistanceService>();
        ctx.Services.AddSingleton<IUiPrefsStore, PersistanceUiPrefsStore>();
        ctx.Services.AddLccbygCore(ServiceLifetime.Scoped);
        ctx.Services.AddScoped<ILcFileHandlingService, BrowserFileHandlingService>();
        ctx.Services.AddScoped<IProjectSnapshotStore, NullProjectSnapshotStore>();
        ctx.Services.AddScoped<IClipboardService, BrowserClipboardService>();
        ctx.Services.AddSingleton<ICultureSwitcher, InProcessCultureSwitcher>();
        ctx.Services.AddSingleton<LcInterfaces.IFileService, StubFileService>();
        ctx.Services.AddScoped<LcInterfaces.IFileDialogService, BrowserFileDialogService>();
        ctx.Services.AddScoped<LcInterfaces.ILauncherService, BrowserLauncherService>();
        ctx.Services.AddScoped<IAppCommands, BrowserAppCommands>();
        ctx.Services.AddSingleton<LcInterfaces.IAppResourceService, ContentRootResources>();
        ctx.Services.AddScoped(sp => new AppState(Array.Empty<string>(), sp.GetRequiredService<IPersistanceService>(), sp.GetRequiredService<IUiPrefsStore>()));
        return ctx;
    }

    /// <summary>Opens the example the way the start page does (Templates.xml → TemplateCatalogService).</summary>
    public static LcProject OpenExample(BunitContext ctx)
        => ctx.Services.GetRequiredService<TemplateCatalogService>().OpenAsync(Example).GetAwaiter().GetResult()!;

    public static LcProjectService Projects(BunitContext ctx) => ctx.Services.GetRequiredService<LcProjectService>();

    public static List<LcVersion> Versions(LcProject project) => project.Versions.Children.OfType<LcVersion>().ToList();

    /// <summary>Renders a page as the shell does: with the popover and dialog providers and the bottom row outlet.</summary>
    public static IRenderedComponent<ContainerFragment> RenderInShell(BunitContext ctx, RenderFragment page)
        => ctx.Render(builder =>
        {
            builder.OpenComponent<MudPopoverProvider>(0);
            builder.CloseComponent();
            builder.OpenComponent<MudDialogProvider>(1);
            builder.CloseComponent();
            builder.OpenComponent<SectionOutlet>(2);
            builder.AddComponentParameter(3, "SectionId", LcShell.BottomRow);
            builder.CloseComponent();
            builder.OpenComponent<TestShell>(4);
            builder.AddComponentParameter(5, nameof(TestShell.ChildContent), page);
            builder.CloseComponent();
        });

    /// <summary>The net present value the results ticker shows.</summary>
    public static string TickerNpv(IRenderedComponent<ContainerFragment> cut)
        => cut.FindComponents<ResultsTicker>().First().FindAll("input").First().GetAttribute("value") ?? "";

    /// <summary>
    /// Finds and clicks in one step on the renderer's dispatcher (the recalculation re-renders in between),
    /// without waiting for the handler to finish: a handler may be waiting for a dialog.
    /// </summary>
    public static Task Click(IRenderedComponent<ContainerFragment> cut, string selector, int index = -1)
        => cut.InvokeAsync(() =>
        {
            var all = cut.FindAll(selector);
            (index < 0 ? all.Last() : all[index]).Click();
        });

    public static Task Change(IRenderedComponent<ContainerFragment> cut, string selector, string value)
        => cut.InvokeAsync(() => cut.FindAll(selector).Last().ChangeAsync(new ChangeEventArgs { Value = value }));

    /// <summary>Confirms the open dialog.</summary>
    public static async Task ClickOk(IRenderedComponent<ContainerFragment> cut)
    {
        await cut.WaitForAssertionAsync(() => Assert.Contains(cut.FindAll(".mud-dialog button"), b => b.TextContent.Trim() == "Ok"));
        await cut.InvokeAsync(() => cut.FindAll(".mud-dialog button").Last(b => b.TextContent.Trim() == "Ok").Click());
    }
}

/// <summary>
/// What MainLayout does for the pages: it cascades itself as "MainLayout" (IShellControl) and refreshes
/// when asked to or when the project's recalculation has completed.
/// </summary>
internal sealed class TestShell : ComponentBase, IShellControl, IDisposable
{
    [Inject] private LcProjectService projectService { get; set; } = null!;
    [Parameter] public RenderFragment? ChildContent { get; set; }
    private LcModel.IRecalcScheduler? scheduler;

    protected override void OnInitialized()
    {
        scheduler = projectService.Project?.RecalcScheduler;
        if (scheduler != null) scheduler.CalculationCompleted += UpdateState;
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<IShellControl>>(0);
        builder.AddComponentParameter(1, "Name", "MainLayout");
        builder.AddComponentParameter(2, "Value", (IShellControl)this);
        builder.AddComponentParameter(3, "ChildContent", ChildContent);
        builder.CloseComponent();
    }

    public void UpdateState() => InvokeAsync(StateHasChanged);
    public void ShowBuzyOverlay(string overlayText) { }
    public void HideBuzyOverlay() { }
    public void Dispose() { if (scheduler != null) scheduler.CalculationCompleted -= UpdateState; }
}
