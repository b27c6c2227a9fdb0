using AlvaNor.Services;
using Bunit;
using Bunit.Rendering;
using LcComponents;
using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using SolvaVel;
using SolvaVel.Services;
using SolvaVel.Services.Web;

namespace AlvaNor.Tests.Alternatives;

/// <summary>The program's services (as the web start registers them) around a bunit context, with the example project open.</summary>
internal static class AlternativesFixture
{
    public const string Example = "Eksempel_kontorhus.lccxml";

    public static BunitContext NewContext()
    {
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
            builder.AddContent(4, page);
        });

    /// <summary>The net present value the results ticker shows.</summary>
    public static string TickerNpv(IRenderedComponent<ContainerFragment> cut)
        => cut.FindComponents<ResultsTicker>().First().FindAll("input").First().GetAttribute("value") ?? "";

    public static void ClickOk(IRenderedComponent<ContainerFragment> cut)
        => cut.FindAll(".mud-dialog button").Last(b => b.TextContent.Trim() == "Ok").Click();
}
