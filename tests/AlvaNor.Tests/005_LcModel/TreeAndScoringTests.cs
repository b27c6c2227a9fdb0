using System.Linq;
using LcModel;

namespace AlvaNor.Tests.LcModelTests;

[Collection("LcModel")]
public class TreeAndScoringTests
{
    [Fact]
    public void Cloning_a_leaf_wraps_the_copy_in_a_base_node()
    {
        var project = TestProject.Load();
        var acquire = TestProject.Row(project, "r1").FirstChild;

        var copy = Assert.IsType<LcBaseNode>(acquire.Clone());

        var inner = Assert.IsType<LcAcquire>(Assert.Single(copy.Children));
        Assert.NotSame(acquire, inner);
        Assert.Equal(10m, inner.Amount);
        Assert.Equal(2, inner.Children.Count);
    }

    [Fact]
    public void Names_are_made_unique_among_siblings_and_found_by_name()
    {
        var project = TestProject.Load();
        var version = TestProject.Version(project);
        var group = version.Children[0];

        Assert.Equal("r1 1", LcNode.MakeNameUnique(group, new LcRow(), "r1"));
        Assert.Equal("r3", LcNode.MakeNameUnique(group, new LcRow(), "r3"));

        Assert.Same(TestProject.Row(project, "r1"), group.GetOrCreateRowByName("r1"));
        var created = group.GetOrCreateRowByName("r9");
        Assert.Same(group, created.Parent);

        var second = version.AddChild(new LcGroup { Name = "g1" });
        Assert.NotEqual("g1", second.Name);                   // groups of a version have unique names
    }

    private static LcQuestion Question(string name, int chosen, params decimal[] answerValues)
    {
        var q = new LcQuestion { Name = name };
        for (int i = 0; i < answerValues.Length; i++)
        {
            var a = new LcAnswer { Name = name + i, Value = answerValues[i] };
            if (i == chosen) a.Amount = 1;
            q.AddChild(a);
        }
        return q;
    }

    [Fact]
    public void A_questionnaire_is_scored_by_the_rank_of_the_chosen_answers()
    {
        var first = new LcQuestions { Name = "tag" };
        first.AddChild(Question("q1", chosen: 2, 0m, 5m, 10m));     // worst-ranked (highest value) answer: +1
        first.AddChild(Question("q2", chosen: -1, 0m, 5m, 10m));    // unanswered
        var skipped = Question("q3", chosen: 0, 0m, 5m, 10m);
        skipped.Exclude = true;
        first.AddChild(skipped);

        var second = new LcQuestions { Name = "facade" };
        second.AddChild(Question("q4", chosen: 0, 0m, 5m, 10m));    // best-ranked answer: -1
        second.AddChild(Question("q5", chosen: 1, 0m, 5m, 10m));    // middle answer: 0

        var summary = first.Summarize();
        Assert.Equal(2, summary.Total);
        Assert.Equal(1, summary.Answered);
        Assert.True(summary.AnyUnanswered);
        Assert.Equal(1.0, first.NormalizedScore);
        Assert.Equal(-0.5, second.NormalizedScore);
        Assert.Equal(0.25, LcQuestions.OverallNormalizedScore(new[] { first, second }));
        Assert.Equal(0.0, LcQuestions.OverallNormalizedScore(new[] { new LcQuestions() }));
    }

    [Fact]
    public void Updating_criteria_removes_those_the_first_version_lacks()
    {
        var project = TestProject.Load(TestProject.Xml.Replace("</versions>",
            """<version name="v2" label="Alternativ 2"><criteria><criterion name="Ekstra" amount="3" /><criterion name="Andet" amount="2" /></criteria></version></versions>"""));
        project.Initialize();
        var second = (LcVersion)project.Versions.Children[1];

        second.UpdateCriteria();

        Assert.Empty(second.Criteria.Children);
    }

    [Fact]
    public void The_versions_report_output_escapes_labels_and_descriptions()
    {
        var project = TestProject.Load(TestProject.Xml
            .Replace("label=\"Alternativ 1\"", "label=\"Bolig &amp; erhverv\" description=\"a &lt; b\"")
            .Replace("</project>", """<reportsections name="rs"><reportsection name="alts" label="Alternativer"><output name="versions"><div><p>%label%</p><p>%description%</p></div></output></reportsection></reportsections></project>"""));
        project.Initialize();
        var output = project.Flats.OfType<LcReportOutputSubSection>().Single();

        var html = output.CreateMyInformation()!.HtmlString;

        Assert.Contains("<p>Bolig &amp; erhverv</p>", html);
        Assert.Contains("<p>a &lt; b</p>", html);
    }
}
