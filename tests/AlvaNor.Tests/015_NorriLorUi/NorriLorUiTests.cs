using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using NorriLor.Core;
using NorriLor.Ui;

namespace AlvaNor.Tests.NorriLorUi;

/// <summary>Help files held in memory, as a content source.</summary>
internal sealed class UiHelpSource(Dictionary<string, string> files) : IHelpContentSource
{
    public Task<string?> ReadTextAsync(string relativePath, CancellationToken ct = default) =>
        Task.FromResult(files.TryGetValue(relativePath, out var text) ? text : null);

    public Task<byte[]?> ReadBytesAsync(string relativePath, CancellationToken ct = default) =>
        Task.FromResult(files.TryGetValue(relativePath, out var text) ? System.Text.Encoding.UTF8.GetBytes(text) : null);
}

/// <summary>The app side of a guide's <c>requires</c>.</summary>
internal sealed class TestGuideHost(bool hasProject) : IGuideHost
{
    public bool HasProject { get; private set; } = hasProject;
    public string? Prepared { get; private set; }
    public Task<bool> PrepareNewProjectAsync(CancellationToken ct = default) { Prepared = ""; HasProject = true; return Task.FromResult(true); }
    public Task<bool> PrepareNewProjectAsync(string project, CancellationToken ct = default) { Prepared = project; HasProject = true; return Task.FromResult(true); }
}

public class NorriLorUiTests
{
    private const string GuideContext = "guide-kom-godt-i-gang";

    private static readonly Dictionary<string, string> Files = new()
    {
        ["helptree.json"] = """
            {"groups":[
              {"title":"Sider","items":[{"context":"start","title":"Forsiden","route":""},{"context":"project","title":"Projekt","route":"project"}]},
              {"title":"Guides","items":[{"context":"guide-kom-godt-i-gang","title":"Kom godt i gang"}]}]}
            """,
        ["start.md"] = "---\ntitle: Forsiden\n---\nVelkommen.\n\n## Hovedmenuen {#hovedmenu}\nMenuen i venstre side fører til alle sider.\n",
        ["project.md"] = "---\ntitle: Projekt\n---\n## Projektdata {#projektdata}\nui: projekt-navn\n\nHer skriver du projektets navn og adresse.\n",
        [GuideContext + ".md"] = "---\ntitle: Kom godt i gang\ntype: guide\nstart: \"\"\nrequires: none\n---\nEn kort rundtur.\n\n"
            + "## Menuen {#hovedmenu}\nSe menuen til venstre.\n\n## Projektnavn {#projekt-navn}\npage: project\n\nSkriv projektets navn.\n",
    };

    private static BunitContext NewContext(IGuideHost? host = null)
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddMudServices();
        var progress = new MemoryGuideProgressStore();
        ctx.Services.AddNorriLor(o =>
        {
            o.ContentSource = _ => new UiHelpSource(Files);
            o.ContextFromRoute = route => route.Length == 0 ? "start" : null;
            o.Contexts.Add("start");
            o.Contexts.Add("project");
            o.Guides = true;
            o.GuideProgressStore = _ => progress;
            if (host is not null) o.GuideHost = _ => host;
        });
        return ctx;
    }

    private static GuideDocument Guide(string requires, string? project = null) => GuideDocument.Parse(GuideContext,
        $"---\ntitle: G\ntype: guide\nrequires: {requires}\n{(project is null ? "" : "project: " + project + "\n")}---\n## Trin\nTekst.\n")!;

    [Fact]
    public async Task HelpPanel_ShowsContentsTree_AndOpensTopicWithItsText()
    {
        await using var ctx = NewContext();
        var state = ctx.Services.GetRequiredService<HelpState>();
        var cut = ctx.Render<HelpPanel>();

        await cut.InvokeAsync(state.OpenToc);
        cut.WaitForAssertion(() =>
        {
            var links = cut.FindAll(".norrilor-toc-item .norrilor-tree-link").Select(e => e.TextContent).ToList();
            Assert.Contains("Forsiden", links);
            Assert.Contains("Projekt", links);
            Assert.Contains("Kom godt i gang", cut.Markup);   // the guide, with its start button
        });

        await cut.InvokeAsync(() => state.OpenTopic("project#projektdata"));
        cut.WaitForAssertion(() =>
        {
            Assert.Contains("Her skriver du projektets navn", cut.Find(".norrilor-markdown").TextContent);
            Assert.Equal("Projektdata", cut.Find(".norrilor-crumb-leaf").TextContent);
        });
    }

    [Fact]
    public async Task HelpPanel_SearchListsTheMatchingTopic()
    {
        await using var ctx = NewContext();
        var state = ctx.Services.GetRequiredService<HelpState>();
        var cut = ctx.Render<HelpPanel>();
        await cut.InvokeAsync(state.OpenToc);

        cut.Find(".norrilor-search input").Input("Projektdata");

        cut.WaitForAssertion(() =>
            Assert.Contains("Projektdata", cut.FindAll(".norrilor-hit .norrilor-tree-link").Select(e => e.TextContent)),
            TimeSpan.FromSeconds(5));
        cut.Find(".norrilor-hit .norrilor-tree-link").Click();
        cut.WaitForAssertion(() => Assert.Contains("Her skriver du projektets navn", cut.Markup));
    }

    [Fact]
    public async Task HelpAnchor_RegistersWhileRendered_AndOverlayNumbersIt()
    {
        await using var ctx = NewContext();
        ctx.JSInterop.Setup<AnchorRect[]>("norriLor.measure", _ => true)
            .SetResult([new AnchorRect("hovedmenu", 10, 20, 100, 30)]);
        var registry = ctx.Services.GetRequiredService<HelpAnchorRegistry>();
        var state = ctx.Services.GetRequiredService<HelpState>();
        var overlay = ctx.Render<HelpOverlayHost>();

        var anchor = ctx.Render<HelpAnchor>(p => p.Add(a => a.Id, "Hovedmenu").Add(a => a.Title, "Sidemenuen").AddChildContent("<nav>menu</nav>"));
        Assert.Equal(["hovedmenu"], registry.Current.Select(a => a.Id));

        await overlay.InvokeAsync(() => state.OverlayVisible = true);
        overlay.WaitForAssertion(() =>
        {
            var badge = overlay.Find(".norrilor-badge");
            Assert.Equal("1", badge.TextContent);
            Assert.Equal("Sidemenuen", badge.GetAttribute("title"));
        }, TimeSpan.FromSeconds(3));

        anchor.Render(p => p.Add(a => a.Id, "andet"));
        Assert.Equal(["andet"], registry.Current.Select(a => a.Id));
    }

    [Fact]
    public async Task StartingAGuide_ShowsItsFirstStep_AndNextMovesOn()
    {
        await using var ctx = NewContext();
        var guides = ctx.Services.GetRequiredService<GuideState>();
        var library = ctx.Services.GetRequiredService<HelpLibrary>();
        var cut = ctx.Render<GuideHost>();

        var guide = await library.GetGuideAsync(GuideContext);
        Assert.True(await cut.InvokeAsync(() => guides.StartAsync(guide!, 0)));
        cut.WaitForAssertion(() =>
        {
            Assert.Contains("Menuen", cut.Find(".norrilor-guide-header").TextContent);
            Assert.Contains("1/2", cut.Find(".norrilor-guide-header").TextContent);
        });

        cut.FindAll(".norrilor-guide-actions button").Single(b => b.TextContent.Contains("Næste")).Click();
        cut.WaitForAssertion(() =>
        {
            Assert.Contains("Projektnavn", cut.Find(".norrilor-guide-header").TextContent);
            Assert.Contains("2/2", cut.Find(".norrilor-guide-header").TextContent);
        });
    }

    [Fact]
    public async Task GuideState_WalksThePages_RevealsAnchors_AndSavesProgress()
    {
        await using var ctx = NewContext();
        var guides = ctx.Services.GetRequiredService<GuideState>();
        var registry = ctx.Services.GetRequiredService<HelpAnchorRegistry>();
        var state = ctx.Services.GetRequiredService<HelpState>();
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        var progress = ctx.Services.GetRequiredService<IGuideProgressStore>();
        var guide = await ctx.Services.GetRequiredService<HelpLibrary>().GetGuideAsync(GuideContext);

        using var menu = registry.Register("hovedmenu", null);
        Assert.True(await guides.StartAsync(guide!));
        Assert.Equal(GuidePhase.ShowingStep, guides.Runner.Phase);
        Assert.Equal("hovedmenu", state.PendingHighlight);

        guides.Next();                                  // step 2 lives on the project page
        Assert.Equal(GuidePhase.WaitingForPage, guides.Runner.Phase);
        Assert.True(await guides.NavigateToStepPageAsync());
        Assert.EndsWith("/project", nav.Uri);
        Assert.Equal(GuidePhase.WaitingForAnchor, guides.Runner.Phase);
        using var name = registry.Register("projekt-navn", null);
        Assert.Equal(GuidePhase.ShowingStep, guides.Runner.Phase);

        guides.Next();
        Assert.False(guides.Runner.Active);
        Assert.Contains(GuideContext, progress.Completed);
    }

    [Fact]
    public async Task GuideState_RequiresIsCheckedThroughTheHost()
    {
        await using (var none = NewContext())
        {
            var guides = none.Services.GetRequiredService<GuideState>();
            Assert.False(await guides.StartAsync(Guide("project")));
            Assert.Equal(HelpStrings.Danish.GuideNeedsHost, guides.Message);
        }

        await using (var closed = NewContext(new TestGuideHost(hasProject: false)))
        {
            var guides = closed.Services.GetRequiredService<GuideState>();
            Assert.False(await guides.StartAsync(Guide("project")));
            Assert.Equal(HelpStrings.Danish.GuideNeedsProject, guides.Message);
            Assert.False(guides.Runner.Active);
        }

        var host = new TestGuideHost(hasProject: false);
        await using var fresh = NewContext(host);
        var started = fresh.Services.GetRequiredService<GuideState>();
        Assert.True(await started.StartAsync(Guide("new-project", "Eksempel")));
        Assert.Equal("Eksempel", host.Prepared);
        Assert.True(started.Runner.Active);
    }

    [Fact]
    public void HelpState_KeepsAHighlightPendingUntilItsAnchorIsThere()
    {
        var state = new HelpState();
        string? raised = null;
        state.HighlightRequested += a => raised = a;

        state.RequestHighlight("Grupper");

        Assert.Equal("grupper", raised);
        Assert.Null(state.TakePendingHighlight(_ => false));
        Assert.Equal("grupper", state.TakePendingHighlight(id => id == "grupper"));
        Assert.Null(state.PendingHighlight);
    }

    [Fact]
    public void HelpState_SuggestedTopicIsFollowedOnlyByAnOpenTopicView()
    {
        var state = new HelpState();
        state.SuggestTopic("alternative#grupper");
        Assert.False(state.PanelOpen);

        state.OpenDocument("alternative");
        state.SuggestTopic("alternative#vedligeholdsplan");
        Assert.Equal(HelpView.Topic, state.View);
        Assert.Equal("alternative#vedligeholdsplan", state.TopicId);
    }

    [Fact]
    public async Task GuideEditor_TurnsRecordedStepsIntoGuideMarkdown()
    {
        await using var ctx = NewContext();
        ctx.Render<MudPopoverProvider>();
        var guides = ctx.Services.GetRequiredService<GuideState>();
        var cut = ctx.Render<GuideEditor>();

        await cut.InvokeAsync(() => cut.Instance.OnRecorded("click", "hovedmenu", "Menuen", ""));
        await cut.InvokeAsync(() => cut.Instance.OnRecorded("type", "projekt-navn", "Navn", "Villa"));
        guides.Draft!.Title = "Optaget";

        var markdown = guides.Draft.ToMarkdown();
        Assert.Contains("## Menuen {#hovedmenu}", markdown);
        Assert.Contains("wait: click", markdown);
        Assert.Contains("value: Villa", markdown);
        var parsed = GuideDocument.Parse(guides.Draft.Context, markdown)!;
        Assert.Equal(["hovedmenu", "projekt-navn"], parsed.Steps.Select(s => s.Anchor));
        Assert.Empty(parsed.Problems);
    }
}
