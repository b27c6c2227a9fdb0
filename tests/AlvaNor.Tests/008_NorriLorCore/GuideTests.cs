using NorriLor.Core;

namespace AlvaNor.Tests.NorriLorCore;

public class GuideTests
{
    private const string Guide = """
        ---
        title: "Ny beregning"
        type: guide
        start: /Projekt
        kræver: nyt-projekt
        projekt: Tomt
        beskrivelse: Lav en beregning
        ---
        Sådan kommer du i gang.

        ## Åbn menuen {#fil-menu}
        vent: klik
        placering: top-right

        Klik på **Filer**.

        ## Skriv navn {#navn}
        side: alternativ
        handling: skriv
        værdi: Hus
        vent: værdi

        ## Færdig
        Bemærk: du er færdig.
        """;

    private static GuideDocument Parse() => GuideDocument.Parse("guide-ny-beregning", Guide, r => r.ToLowerInvariant())!;

    [Fact]
    public void Parses_front_matter_and_steps_with_danish_aliases()
    {
        var guide = Parse();

        Assert.Empty(guide.Problems);
        Assert.Equal(("Ny beregning", GuideRequirement.NewProject, "Tomt", "Lav en beregning", "projekt"),
            (guide.Title, guide.Requires, guide.Project, guide.Description, guide.StartContext));
        Assert.Equal(3, guide.Steps.Count);

        var (open, type, done) = (guide.Steps[0], guide.Steps[1], guide.Steps[2]);
        Assert.Equal(("fil-menu", GuideWait.Click, GuidePlacement.TopRight, "projekt", true), (open.Anchor, open.Wait, open.Placement, open.EffectivePage, open.MustClick));
        Assert.Equal("Klik på **Filer**.", open.Markdown);
        Assert.Equal((GuideAction.Type, "Hus", GuideWait.Value, "alternativ"), (type.Action, type.Value, type.Wait, type.EffectivePage));
        Assert.True(done.IsPlain);
        Assert.Equal("alternativ", done.EffectivePage);
        Assert.Equal("Bemærk: du er færdig.", done.Markdown);

        // Written back and read again, the guide is the same.
        var again = GuideDocument.Parse(guide.Context, guide.ToMarkdown(), r => r.ToLowerInvariant())!;
        Assert.Empty(again.Problems);
        Assert.Equal(guide.Steps, again.Steps);
        Assert.Equal((guide.Start, guide.Requires, guide.Project), (again.Start, again.Requires, again.Project));
    }

    [Fact]
    public void Reports_problems_of_a_bad_guide_and_validator_flags_unknown_page()
    {
        var bad = GuideDocument.Parse("bad", """
            ---
            type: guide
            requires: altid
            ---
            ## Uden anker
            vent: klik
            farve: rød

            ## Med anker {#knap}
            side: ukendt-side
            handling: hop
            """)!;

        Assert.Equal(["name", "invalid-value", "unknown-key", "wait-without-anchor", "invalid-value"],
            bad.Problems.Select(p => p.Code));
        Assert.Equal([null, null, 1, 1, 2], bad.Problems.Select(p => p.Step));

        var problems = GuideValidator.Validate(Parse(), new GuideValidationContext(
            new HashSet<string> { "fil-menu", "navn" },
            new HashSet<string> { "projekt" },
            new HashSet<string> { "Projekt" }));
        var unknown = Assert.Single(problems);
        Assert.Equal(("unknown-page", 2), (unknown.Code, unknown.Step));
    }

    [Fact]
    public void Runner_walks_the_guide_as_pages_and_anchors_appear()
    {
        var guide = Parse();
        var runner = new GuideRunner();
        var revealed = new List<string>();
        GuideDocument? completed = null;
        runner.RevealRequested += revealed.Add;
        runner.Completed += g => completed = g;

        runner.Start(guide, "Projekt", new HashSet<string>());
        Assert.Equal(GuidePhase.WaitingForAnchor, runner.Phase);

        runner.OnAnchorsChanged(new HashSet<string> { "fil-menu" });
        Assert.Equal(GuidePhase.ShowingStep, runner.Phase);
        runner.OnTargetClicked("andet-anker");
        Assert.Equal(0, runner.StepIndex);
        runner.OnTargetClicked("Fil-Menu");

        Assert.Equal((1, GuidePhase.WaitingForPage, true), (runner.StepIndex, runner.Phase, runner.StepOnOtherPage));
        runner.OnContextChanged("alternativ");
        Assert.Equal(GuidePhase.WaitingForAnchor, runner.Phase);
        runner.OnAnchorsChanged(new HashSet<string> { "navn" });
        runner.OnTargetValueChanged("navn", "Hus");

        Assert.Equal((2, GuidePhase.ShowingStep), (runner.StepIndex, runner.Phase));
        runner.Back();
        Assert.Equal(1, runner.StepIndex);
        runner.Next();
        runner.Next();

        Assert.Same(guide, completed);
        Assert.Equal(GuidePhase.Idle, runner.Phase);
        Assert.Equal(["fil-menu", "navn", "navn"], revealed);
    }

    [Fact]
    public async Task File_store_writes_guide_and_adds_it_to_helptree_once()
    {
        var dir = Path.Combine(Path.GetTempPath(), "norrilor-guides-" + Guid.NewGuid().ToString("N"));
        try
        {
            var store = new FileGuideStore(dir, "Vejledninger");
            var guide = Parse();

            await store.SaveAsync(guide);
            await store.SaveAsync(guide);

            Assert.Equal(guide.ToMarkdown(), await store.ReadAsync("guide-ny-beregning"));
            Assert.Equal(["guide-ny-beregning"], await store.ListAsync());
            var tree = HelpTreeFile.FromJson(await File.ReadAllTextAsync(Path.Combine(dir, "helptree.json")))!;
            var group = Assert.Single(tree.Groups);
            Assert.Equal("Vejledninger", group.Title);
            Assert.Equal("Ny beregning", Assert.Single(group.Items).Title);
            Assert.Equal("Ny beregning", tree.FindContext("Guide-Ny-Beregning")!.Title);
        }
        finally
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }
}
