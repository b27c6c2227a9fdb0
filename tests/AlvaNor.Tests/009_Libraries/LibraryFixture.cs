using AlvaNor.Tests.Shared;
using Bunit;
using LcModel;
using LcServices;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using SolvaVel.Services;

namespace AlvaNor.Tests.Libraries;

/// <summary>
/// The program's services as the web host registers them (AddLccbygWeb), the browser's file picker replaced by
/// <see cref="Files"/>, with the example office building open, and MudBlazor's providers rendered.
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
        services.AddLccbygWeb(TestProgram.ContentRoot);
        services.AddScoped<ILcFileHandlingService>(_ => Files);

        Projects = services.GetRequiredService<LcProjectService>();
        Assert.Equal(LcServiceCode.Ok, Projects.LoadProjectFromBundle(Example));
        var project = Projects.PrepareLoadedProject(Example);
        services.GetRequiredService<ProjectStateService>().SetProject(project, Example);

        Popovers = Ctx.Render<MudPopoverProvider>();
        Dialogs = Ctx.Render<MudDialogProvider>();
    }

    public ValueTask DisposeAsync() => Ctx.DisposeAsync();
}
