using System.Diagnostics;
using System.Text.RegularExpressions;
using AlvaNor.Services;
using Bunit;
using LcComponents;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using static AlvaNor.Tests.WebStart.WebStartFixture;

namespace AlvaNor.Tests.WebStart;

/// <summary>The jobs of the web start, as a new user meets them: the program's root component with the services
/// the web start registers, and the browser's side in memory (see <see cref="FakeBrowser"/>).</summary>
[Collection(WebStartCollection.Name)]
public class WebStartTests
{
    private const string Template = "Kontorhus, 1.200 m²";

    [Fact]
    public async Task The_program_starts_and_serves_its_host_page_and_scripts()
    {
        var config = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/', '\\')).Parent!.Name; // bin/<Configuration>/net10.0
        var dll = Path.Combine(ContentRoot, "bin", config, "net10.0", "AlvaNor.Web.dll");
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = ContentRoot };
        foreach (var a in new[] { dll, "--urls", "http://127.0.0.1:0", "--contentRoot", ContentRoot }) start.ArgumentList.Add(a);
        using var server = Process.Start(start)!;
        try
        {
            string? url = null;
            while (url == null && await server.StandardOutput.ReadLineAsync() is { } line)
                url = Regex.Match(line, @"Now listening on: (http://\S+)") is { Success: true } m ? m.Groups[1].Value : null;
            Assert.NotNull(url);
            using var http = new HttpClient { BaseAddress = new Uri(url) };

            var page = await http.GetStringAsync("/");
            Assert.Contains("<base href=\"/\"", page);
            var assets = Regex.Matches(page, "(?:src|href)=\"([^\"]+\\.(?:js|css))\"").Select(m => m.Groups[1].Value).ToList();
            foreach (var expected in new[] { "_framework/blazor.web.js", "_content/MudBlazor/MudBlazor.min.js", "_content/NorriLor.Ui/norriLor.js", "js/lcc" })
                Assert.Contains(assets, a => a.StartsWith(expected));
            foreach (var asset in assets)
                Assert.True((await http.GetAsync(asset)).IsSuccessStatusCode, asset);
            // A reload on a page of the UI (SolvaVel's routes) gets the host page too.
            Assert.True((await http.GetAsync("/alternatives")).IsSuccessStatusCode);
        }
        finally
        {
            server.Kill(entireProcessTree: true);
        }
    }

    [Fact]
    public async Task The_start_page_lists_the_templates()
    {
        await using var ctx = NewContext(new FakeBrowser());
        var app = Start(ctx);

        app.WaitForAssertion(() =>
        {
            var cards = app.FindAll(".lcc-template-card").Select(c => c.TextContent.Trim()).ToList();
            Assert.Contains(cards, c => c.StartsWith("Tomt LCC-projekt"));
            Assert.Contains(cards, c => c.StartsWith(Template));
        });
    }

    [Fact]
    public async Task Opening_a_template_shows_its_alternatives_and_their_result_figures()
    {
        await using var ctx = NewContext(new FakeBrowser());
        var app = Start(ctx);

        await OpenTemplate(app, Template);

        Assert.EndsWith("/alternatives", ctx.Services.GetRequiredService<NavigationManager>().Uri);
        Assert.Equal(2, Cards(app));
        var npv = Npv(ctx);
        Assert.NotEqual(0m, npv);
        Assert.Equal(npv.ToString("N2", LccCulture.Culture), Figures(app)[0]);
    }

    [Fact]
    public async Task Open_reads_the_picked_file_and_save_as_hands_back_a_file_that_opens_to_the_same_figures()
    {
        var browser = new FakeBrowser();
        await using var ctx = NewContext(browser);
        var app = Start(ctx);
        var commands = ctx.Services.GetRequiredService<IAppCommands>();

        browser.Picks.Enqueue(("kontor.lccxml", ExampleFile()));
        await app.InvokeAsync(commands.OpenProjectAsync);
        WaitForAlternatives(app);
        var opened = Figures(app);

        await app.InvokeAsync(commands.SaveProjectAsAsync);
        var (name, saved) = Assert.Single(browser.Saved);
        Assert.Equal("kontor.lccxml", name);

        browser.Picks.Enqueue((name, saved));
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/");
        await app.InvokeAsync(commands.OpenProjectAsync);
        WaitForAlternatives(app);
        Assert.Equal(opened, Figures(app));
        Assert.Contains("<project", Text(saved));
    }

    [Fact]
    public async Task A_picked_file_that_is_no_project_is_reported_and_stays_out_of_the_recent_files()
    {
        var browser = new FakeBrowser();
        await using var ctx = NewContext(browser);
        var app = Start(ctx);

        browser.Picks.Enqueue(("x.lccxml", System.Text.Encoding.UTF8.GetBytes("ikke et projekt")));
        await app.InvokeAsync(ctx.Services.GetRequiredService<IAppCommands>().OpenProjectAsync);

        Assert.Contains(ctx.Services.GetRequiredService<ISnackbar>().ShownSnackbars, s => s.Message!.StartsWith("x.lccxml NothingLoaded"));
        Assert.Empty(browser.Recent);
    }

    [Fact]
    public async Task A_recent_file_reopens_from_the_menu()
    {
        var browser = new FakeBrowser();
        browser.Recent.Add(("kontor.lccxml", "k1", ExampleFile()));
        await using var ctx = NewContext(browser);
        var cut = ctx.Render(b =>
        {
            b.OpenComponent<MudPopoverProvider>(0);
            b.CloseComponent();
            b.OpenComponent<RecentFilesMenu>(1);
            b.CloseComponent();
        });

        cut.WaitForAssertion(() => cut.Find("button").Click());
        cut.WaitForAssertion(() => cut.FindAll(".mud-menu-item").First(i => i.TextContent.Contains("kontor.lccxml")).Click());

        cut.WaitForAssertion(() => Assert.True(ctx.Services.GetRequiredService<LcServices.LcProjectService>().HasProject));
        Assert.Equal("kontor.lccxml", ctx.Services.GetRequiredService<SolvaVel.Services.ProjectStateService>().FilePath);
        Assert.EndsWith("/alternatives", ctx.Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task An_edit_is_undone_and_redone_by_the_buttons_and_by_ctrl_z_and_ctrl_y()
    {
        var browser = new FakeBrowser();
        await using var ctx = NewContext(browser);
        var app = Start(ctx);
        await OpenTemplate(app, Template);

        await ClickAsync(app, () => app.FindAll(".mud-card")[0].QuerySelectorAll("button")[0]); // clone the first alternative
        app.WaitForAssertion(() => Assert.Equal(3, Cards(app)));

        var undoRedo = "[data-help-anchor=\"fortryd-gendan\"] button";
        await ClickAsync(app, () => app.FindAll(undoRedo)[0]);
        app.WaitForAssertion(() => Assert.Equal(2, Cards(app)));
        await ClickAsync(app, () => app.FindAll(undoRedo)[1]);
        app.WaitForAssertion(() => Assert.Equal(3, Cards(app)));

        await app.InvokeAsync(() => browser.PressAsync("KeyZ", ctrl: true));
        app.WaitForAssertion(() => Assert.Equal(2, Cards(app)));
        await app.InvokeAsync(() => browser.PressAsync("KeyY", ctrl: true));
        var versions = ctx.Services.GetRequiredService<LcServices.LcProjectService>().Project.Versions.Children;
        app.WaitForAssertion(() => Assert.Equal((3, 3), (versions.Count, Cards(app))));
    }

    [Fact]
    public async Task After_a_reload_the_restore_offer_brings_the_unsaved_project_back()
    {
        var browser = new FakeBrowser();
        await using (var before = NewContext(browser))
        {
            var app = Start(before);
            await OpenTemplate(app, Template);
            await ClickAsync(app, () => app.FindAll(".mud-card")[0].QuerySelectorAll("button")[0]);
            app.WaitForAssertion(() => Assert.Contains("\"dirty\":true", browser.Snapshot?.Meta ?? ""), TimeSpan.FromSeconds(10));
        }

        await using var after = NewContext(browser); // the reloaded page: a new circuit, the same browser storage
        var reloaded = Start(after);
        await ClickAsync(reloaded, () => reloaded.FindAll("button").First(b => b.TextContent.Contains("SnapshotRestoreAccept")));

        reloaded.WaitForAssertion(() => Assert.True(after.Services.GetRequiredService<LcServices.LcProjectService>().HasProject));
        Assert.Equal(3, after.Services.GetRequiredService<LcServices.LcProjectService>().Project.Versions.Children.Count);
    }

    [Fact]
    public async Task Theme_dark_mode_and_language_switch_apply()
    {
        var previous = LccCulture.Override;
        LccCulture.Set(LccCulture.Danish); // as the program does before the first render
        try
        {
            await using var ctx = NewContext(new FakeBrowser());
            var app = Start(ctx);
            await OpenTemplate(app, Template);
            var theme = () => app.FindComponent<MudThemeProvider>().Instance;
            var modern = theme().Theme;

            await ClickAsync(app, () => Button(app, "cx=\"6.5\"")); // the palette
            await ClickAsync(app, () => app.FindAll(".mud-menu-item").First(i => i.TextContent.Contains("Klassisk")));
            app.WaitForAssertion(() => Assert.NotSame(modern, theme().Theme));

            Assert.False(theme().IsDarkMode);
            await ClickAsync(app, () => Button(app, "M9 21c0")); // the bulb
            app.WaitForAssertion(() => Assert.True(theme().IsDarkMode));

            var npv = Npv(ctx);
            Assert.Equal(npv.ToString("N2", new System.Globalization.CultureInfo("da-DK")), Figures(app)[0]);
            // The layout re-renders while the project calculates; click again if a click met a stale handler.
            for (var attempt = 0; attempt < 20 && app.Find(".lcc-lang-valgt").TextContent != "EN"; attempt++)
            {
                await ClickAsync(app, () => app.FindAll(".lcc-lang button").First(b => b.TextContent == "EN"));
                await Task.Delay(250);
            }
            app.WaitForAssertion(() => Assert.Equal((npv.ToString("N2", new System.Globalization.CultureInfo("en-US")), "EN"),
                (Figures(app)[0], app.Find(".lcc-lang-valgt").TextContent)));
        }
        finally
        {
            if (previous is null) LccCulture.Reset(); else LccCulture.Set(previous);
        }
    }

    [Fact]
    public async Task Copy_of_a_result_table_reaches_the_clipboard()
    {
        var browser = new FakeBrowser();
        await using var ctx = NewContext(browser);
        var app = Start(ctx);
        await OpenTemplate(app, Template);
        var npv = Npv(ctx);

        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("visning/maincostgroupswithnpv");
        await ClickAsync(app, () => Button(app, "M16 1H4c"));

        app.WaitForAssertion(() => Assert.Contains("Alternativ 1", browser.Clipboard));
        var row = browser.Clipboard.Split('\n').First(l => l.StartsWith("Alternativ 1"));
        var cultures = new[] { System.Globalization.CultureInfo.InvariantCulture, new System.Globalization.CultureInfo("da-DK") };
        Assert.True(row.Split('\t').Any(cell => cultures.Any(c => decimal.TryParse(cell, System.Globalization.NumberStyles.Number, c, out var value)
            && Math.Round(value, 2) == Math.Round(npv, 2))), row);
    }

    [Fact]
    public async Task Help_is_read_through_the_resources_under_the_content_root_and_nothing_outside_it()
    {
        var resources = new WebResourceService(ContentRoot);
        var help = new HelpService(new LccStringLocalizer<SolvaVel.Resources.ResourceFiles.TooltipResources>(), resources);

        Assert.StartsWith("## Bedømmelse", await help.GetHelpMarkdown("alternative", "critereonrating"));
        await Assert.ThrowsAsync<FileNotFoundException>(() => resources.ReadResourceTextAsync("Help/symlinkda/nothing-here.md"));
        await Assert.ThrowsAsync<FileNotFoundException>(() => resources.ReadResourceTextAsync("../AlvaNor.sln"));
    }

    [Fact]
    public void A_project_file_given_with_a_template_option_is_taken_from_the_command_line()
    {
        using var state = new AppState(["AlvaNor.exe", "/home/u/projekt.lccxml", "--template", "BØ01"], null!, null!);
        Assert.Equal("/home/u/projekt.lccxml", state.CmdFileName);
        Assert.Equal("BØ01", state.CmdTemplateName);
    }
}
