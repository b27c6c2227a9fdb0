using Bunit;
using Bunit.Rendering;
using LcComponents;
using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Sections;
using MudBlazor;
using SolvaVel.Services;

namespace AlvaNor.Tests.Shared;

/// <summary>Where the web program (011_AlvaNor) is: the fixtures register its services with AddLccbygWeb(ContentRoot).</summary>
internal static class TestProgram
{
    /// <summary>011_AlvaNor beside AlvaNor.sln (tests/AlvaNor.Tests/011_AlvaNor is the tests' folder, not the program).</summary>
    public static readonly string ContentRoot = FindContentRoot();

    private static string FindContentRoot()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "AlvaNor.sln"))) return Path.Combine(dir.FullName, "011_AlvaNor");
        throw new DirectoryNotFoundException("AlvaNor.sln");
    }
}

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

/// <summary>
/// What MainLayout does for the pages: it cascades itself as "MainLayout" (IShellControl) and refreshes
/// when asked to or (unless <see cref="RefreshOnCalculation"/> is off) when the project's recalculation has completed.
/// </summary>
internal sealed class TestShell : ComponentBase, IShellControl, IDisposable
{
    [Inject] private LcProjectService projectService { get; set; } = null!;
    [Parameter] public RenderFragment? ChildContent { get; set; }
    /// <summary>Off for pages whose tests click between renders: no refresh after the opening calculation.</summary>
    [Parameter] public bool RefreshOnCalculation { get; set; } = true;
    private IRecalcScheduler? scheduler;

    /// <summary>Renders a page as the shell does: with the popover and dialog providers and the bottom row outlet.</summary>
    public static IRenderedComponent<ContainerFragment> Render(BunitContext ctx, RenderFragment page, bool refreshOnCalculation = true)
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
            builder.AddComponentParameter(5, nameof(ChildContent), page);
            builder.AddComponentParameter(6, nameof(RefreshOnCalculation), refreshOnCalculation);
            builder.CloseComponent();
        });

    protected override void OnInitialized()
    {
        scheduler = RefreshOnCalculation ? projectService.Project?.RecalcScheduler : null;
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
