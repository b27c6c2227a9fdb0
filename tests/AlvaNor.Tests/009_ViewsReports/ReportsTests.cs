using Bunit;
using Bunit.Rendering;
using LcComponents;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using SolvaVel.Services;
using System.Text.RegularExpressions;

namespace AlvaNor.Tests.ViewsReports;

public class ReportsTests
{
    private static List<LcReport> Reports(ViewsReportsFixture f) => ((LcNode)f.Project.Reports).Children.OfType<LcReport>().ToList();

    private static IRenderedComponent<HtmlReportSection> Section(IRenderedComponent<ContainerFragment> cut, string name)
        => cut.FindComponents<HtmlReportSection>().Last(s => s.Instance.Section.Name == name);

    [Fact]
    public async Task A_report_is_made_from_a_template_its_sections_switched_a_text_and_an_image_added_and_saved_as_pdf()
    {
        await using var f = new ViewsReportsFixture();
        var cut = f.Render<Rapporter>();
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindComponents<HtmlReportSection>()));

        // New report from the short template, named in the dialog.
        cut.Find(".mud-menu button").Click();
        cut.FindAll(".mud-menu-item").First(i => i.TextContent.Contains("Kort rapport")).Click();
        cut.WaitForElement(".mud-dialog input").Input("Min rapport");
        cut.FindAll(".mud-dialog button").Last(b => b.TextContent.Trim() == "Ok").Click();
        cut.WaitForAssertion(() => Assert.Contains(Reports(f), r => r.Label == "Min rapport"));
        var report = Reports(f).Single(r => r.Label == "Min rapport");
        var uri = f.Ctx.Services.GetRequiredService<NavigationManager>().Uri;
        Assert.EndsWith(ProjectRoutes.Report(report).TrimStart('/'), uri);
        var page = cut.FindComponent<Rapporter>();
        page.Render(p => p.Add(x => x.ReportId, uri.Split('/').Last()));
        cut.WaitForAssertion(() => Assert.Contains(cut.FindComponents<HtmlReportSection>(), s => s.Instance.Section.Name == "table_netpresentvalues" && s.Instance.IsOn));

        // A table section on, then off again; the template's chart section shows its chart.
        Section(cut, "table_keyfigures").Find("input[type=checkbox]").Change(true);
        cut.WaitForAssertion(() => Assert.NotEmpty(Section(cut, "table_keyfigures").FindComponents<ResultGrid>()));
        Assert.True(report.Children.Single(c => c.Name == "table_keyfigures").Include);
        Section(cut, "table_keyfigures").Find("input[type=checkbox]").Change(false);
        cut.WaitForAssertion(() => Assert.False(report.Children.Single(c => c.Name == "table_keyfigures").Include));
        Assert.NotEmpty(Section(cut, "chart_summednetpresentvalues").FindComponents<EChart>());

        // A text and an image.
        cut.FindAll("button").First(b => b.TextContent.Contains("AddTextSection")).Click();
        cut.WaitForAssertion(() => Assert.Contains(cut.FindComponents<HtmlReportSection>(), s => s.Instance.Section.Name == "Text"));
        Section(cut, "Text").FindAll("input:not([type=checkbox]), textarea").First().Change("Indledning");
        cut.FindAll("button").First(b => b.TextContent.Contains("AddImageSection")).Click();
        cut.WaitForAssertion(() => Assert.Contains(cut.FindComponents<HtmlReportSection>(), s => s.Instance.Section.Name == "Illustration"));
        f.Files.NextOpen = new FileBytes("foto.png", Convert.FromBase64String(ViewsReportsFixture.Png.Split(',')[1]));
        Section(cut, "Illustration").FindAll("button").First(b => b.TextContent.Contains("SelectImage")).Click();
        cut.WaitForAssertion(() => Assert.NotEmpty(Section(cut, "Illustration").FindAll("img")));
        Assert.Equal("Indledning", report.Children.Single(c => c.Name == "Text").Children[0].Text);
        Assert.NotNull(report.Children.Single(c => c.Name == "Illustration").Children.OfType<LcReportImageSubSection>().Single().BitmapBytes);

        // The compare dashboard on; the PDF harvests the charts off-screen.
        cut.Find("div[data-help-field='Compares'] input").Change(true);
        cut.FindComponents<MudIconButton>().First(b => b.Instance.Icon == Icons.Material.Filled.PictureAsPdf).Find("button").Click();
        cut.WaitForAssertion(() => Assert.Contains(f.Files.Saved, s => s.Name.EndsWith(".pdf")), TimeSpan.FromSeconds(20));
        var pdf = f.Files.Saved.Single(s => s.Name.EndsWith(".pdf")).Data;
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
        Assert.NotEmpty(f.Chart.Invocations["picture"]);
        // The chart, the dashboard rendered to PNG and the added image.
        Assert.True(Regex.Matches(System.Text.Encoding.Latin1.GetString(pdf), @"/Subtype\s*/Image").Count >= 3);
    }

    [Fact]
    public async Task The_html_report_page_shows_the_html_of_its_card()
    {
        await using var f = new ViewsReportsFixture();
        f.Ctx.JSInterop.Setup<string>("getComponentHtml", "component-container").SetResult("<div class=\"kort\">Alternativ 1</div>");
        var cut = f.Render<HtmlReport>();
        Assert.NotEmpty(cut.FindComponents<AlternativeCard>());

        cut.Find("button").Click();

        cut.WaitForAssertion(() => Assert.Equal("<div class=\"kort\">Alternativ 1</div>", cut.Find("pre").TextContent), TimeSpan.FromSeconds(10));
        Assert.NotEmpty(cut.FindAll("div.kort"));
    }
}
