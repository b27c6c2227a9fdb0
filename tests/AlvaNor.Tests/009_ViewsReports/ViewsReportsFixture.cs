using AlvaNor.Tests.Shared;
using Bunit;
using Bunit.Rendering;
using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SolvaVel.Services;

namespace AlvaNor.Tests.ViewsReports;

/// <summary>
/// The program's services as the web host registers them (AddLccbygWeb, over bunit's JS interop), with the example
/// office building open. The chart module answers loosely and hands back <see cref="Png"/> as a chart's picture; the clipboard (lccClipboardWrite) is read back
/// from the JS invocations, downloads and picked files go through <see cref="Files"/>.
/// </summary>
internal sealed class ViewsReportsFixture : IAsyncDisposable
{
    public const string Example = "Eksempel_kontorhus.lccxml";

    public BunitContext Ctx { get; } = new();
    public TestFiles Files { get; } = new();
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
        services.AddLccbygWeb(TestProgram.ContentRoot);
        services.AddScoped<ILcFileHandlingService>(_ => Files);

        Projects = services.GetRequiredService<LcProjectService>();
        Assert.Equal(LcServiceCode.Ok, Projects.LoadProjectFromString(BaseDocumentsBundle.Documents.GetResourceAsString(Example), ".lccxml"));
        var project = Projects.PrepareLoadedProject(Example);
        services.GetRequiredService<ProjectStateService>().SetProject(project, Example);
    }

    /// <summary>A page as the shell renders it (<see cref="TestShell"/>; the tests click between renders, so no refresh after calculations).</summary>
    public IRenderedComponent<ContainerFragment> Render<TPage>(params (string Name, object? Value)[] parameters) where TPage : IComponent
        => TestShell.Render(Ctx, page =>
        {
            page.OpenComponent<TPage>(0);
            foreach (var (name, value) in parameters) page.AddComponentParameter(1, name, value);
            page.CloseComponent();
        }, refreshOnCalculation: false);

    /// <summary>The texts written to the clipboard.</summary>
    public List<string> Clipboard()
        => Ctx.JSInterop.Invocations["lccClipboardWrite"].Select(i => (string)i.Arguments[0]!).ToList();

    public ValueTask DisposeAsync() => Ctx.DisposeAsync();
}
