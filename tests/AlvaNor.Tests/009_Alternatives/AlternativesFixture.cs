using AlvaNor.Tests.Shared;
using Bunit;
using Bunit.Rendering;
using LcComponents;
using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SolvaVel.Services;

namespace AlvaNor.Tests.Alternatives;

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
        ctx.Services.AddLccbygWeb(TestProgram.ContentRoot);
        return ctx;
    }

    /// <summary>Opens the example the way the start page does (Templates.xml → TemplateCatalogService).</summary>
    public static LcProject OpenExample(BunitContext ctx)
        => ctx.Services.GetRequiredService<TemplateCatalogService>().OpenAsync(Example).GetAwaiter().GetResult()!;

    public static LcProjectService Projects(BunitContext ctx) => ctx.Services.GetRequiredService<LcProjectService>();

    public static List<LcVersion> Versions(LcProject project) => project.Versions.Children.OfType<LcVersion>().ToList();

    /// <summary>Renders a page as the shell does: with the popover and dialog providers and the bottom row outlet.</summary>
    public static IRenderedComponent<ContainerFragment> RenderInShell(BunitContext ctx, RenderFragment page) => TestShell.Render(ctx, page);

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
