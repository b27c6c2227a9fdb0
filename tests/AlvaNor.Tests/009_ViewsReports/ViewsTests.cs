using Bunit;
using Bunit.Rendering;
using LcComponents;
using LcViews;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using NPOI.XSSF.UserModel;
using SolvaVel.Services;

namespace AlvaNor.Tests.ViewsReports;

public class ViewsTests
{
    public static TheoryData<string> ViewIds => [.. Presets.All.Select(v => v.Id)];

    private static ViewCatalogService Catalog(ViewsReportsFixture f) => f.Ctx.Services.GetRequiredService<ViewCatalogService>();

    private static void Click(IRenderedComponent<ContainerFragment> cut, string iconPart)
        => cut.FindComponents<MudIconButton>().First(b => b.Instance.Icon?.Contains(iconPart) == true).Find("button").Click();

    [Fact]
    public async Task The_views_page_lists_every_preset_view_and_a_card_opens_it()
    {
        await using var f = new ViewsReportsFixture();
        var cut = f.Render<Views>();

        var cards = cut.FindAll(".mud-card");
        Assert.Equal(Presets.All.Count, cards.Count);

        var index = Presets.All.ToList().FindIndex(v => v.Id == "summednetpresentvalues");
        cards[index].Click();
        Assert.EndsWith("/visning/summednetpresentvalues", f.Ctx.Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Theory]
    [MemberData(nameof(ViewIds))]
    public async Task A_view_shows_its_panels_as_a_table_and_as_a_chart(string id)
    {
        await using var f = new ViewsReportsFixture();
        var view = Catalog(f).ById(id)!;
        var result = Catalog(f).Run(view, Catalog(f).ParameterOptions(view).FirstOrDefault());
        var cut = f.Render<ViewPage>(("Id", id));
        var toggle = cut.FindComponent<MudToggleGroup<ViewMode>>();

        foreach (var mode in new[] { ViewMode.Table, ViewMode.Chart }.Where(m => ViewModes.Rejection(view, m, result) is null))
        {
            await cut.InvokeAsync(() => toggle.Instance.ValueChanged.InvokeAsync(mode));
            Assert.Equal(mode == ViewMode.Table ? result.Panels.Count : 0, cut.FindComponents<ResultGrid>().Count);
            Assert.Equal(mode == ViewMode.Chart ? result.Panels.Count : 0, cut.FindComponents<EChart>().Count);
        }
    }

    [Fact]
    public async Task A_parameter_choice_runs_the_view_again_for_that_choice()
    {
        await using var f = new ViewsReportsFixture();
        var view = Catalog(f).ById("costsbytag")!;
        var options = Catalog(f).ParameterOptions(view);
        var cut = f.Render<ViewPage>(("Id", "costsbytag"));
        var select = cut.FindComponent<MudSelect<string>>();
        Assert.Equal(options[0], select.Find("input").GetAttribute("value"));

        await cut.InvokeAsync(() => select.Instance.ValueChanged.InvokeAsync(options[1]));

        var shown = cut.FindComponent<ResultGrid>().Instance.Result;
        Assert.Equal(Catalog(f).Run(view, options[1]).Table.Rows.Select(r => r[0]), shown.Rows.Select(r => r[0]));
        Assert.NotEqual(Catalog(f).Run(view, options[0]).Table.Rows.Select(r => r[0]), shown.Rows.Select(r => r[0]));
    }

    [Fact]
    public async Task A_chart_is_saved_as_png_and_the_panels_are_exported_to_a_spreadsheet()
    {
        await using var f = new ViewsReportsFixture();
        var panels = Catalog(f).Run(Catalog(f).ById("npvversionstacked")!).Panels;
        var cut = f.Render<ViewPage>(("Id", "npvversionstacked"));

        Click(cut, "file-png-box");
        var png = Assert.Single(f.Files.Saved, s => s.Name.EndsWith(".png"));
        Assert.Contains("npvversionstacked", png.Name);
        Assert.Equal(Convert.FromBase64String(ViewsReportsFixture.Png.Split(',')[1]), png.Data);

        Click(cut, "M9 16h6v-6h4l-7-7-7 7h4z");
        var xlsx = Assert.Single(f.Files.Saved, s => s.Name.EndsWith("npvversionstacked.xlsx"));
        using var book = new XSSFWorkbook(new MemoryStream(xlsx.Data));
        Assert.Equal(panels.Count, book.NumberOfSheets);
        Assert.Equal(panels[0].Table.Rows.Count, book.GetSheetAt(0).LastRowNum);
    }

    [Fact]
    public async Task The_quick_view_buttons_open_a_view_as_a_chart_in_a_dialog_that_saves_it_as_png()
    {
        await using var f = new ViewsReportsFixture();
        var version = f.Project.ActiveVersions.OfType<LcModel.LcVersion>().First();
        var cut = f.Render<QuickViewButtons>(("Version", version), ("Group", version.Groups.First()));

        Click(cut, "M21,5.47L12,12");
        var dialog = cut.FindComponent<ViewChartDialog>();
        Assert.Single(dialog.FindComponents<EChart>());

        dialog.FindComponents<MudIconButton>().First(b => b.Instance.Icon.Contains("file-png-box")).Find("button").Click();
        Assert.Contains(f.Files.Saved, s => s.Name.EndsWith("_summednetpresentvalues.png"));

        Click(cut, "M19 5v2h-4V5h4");
        cut.WaitForAssertion(() => Assert.Contains("<svg", cut.FindComponent<DashboardDialog>().Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task A_chart_the_module_cannot_draw_shows_its_reason_once_with_the_table_beside_it()
    {
        await using var f = new ViewsReportsFixture();
        f.Chart.Setup<string>("chart", _ => true).SetResult("Tabellen har ingen talkolonner at tegne.");
        var cut = f.Render<ViewPage>(("Id", "summednetpresentvalues"));

        Assert.Contains("Tabellen har ingen talkolonner at tegne.", cut.FindComponent<EChart>().Markup);
        Assert.Single(cut.FindComponents<ResultGrid>());
        Assert.Single(f.Chart.Invocations["chart"]);
    }

    [Fact]
    public async Task A_chart_is_drawn_again_for_new_figures_of_the_same_shape_but_not_for_the_same_colours_again()
    {
        await using var f = new ViewsReportsFixture();
        var view = Catalog(f).ById("summednetpresentvalues")!;
        var table = Catalog(f).Run(view).Panels[0].Table;
        var cut = f.Ctx.Render<EChart>(p => p.Add(c => c.Option, view.Option).Add(c => c.Result, table).Add(c => c.Colors, Catalog(f).ColorsFor(table)));

        cut.Render(p => p.Add(c => c.Colors, Catalog(f).ColorsFor(table)));
        Assert.Single(f.Chart.Invocations["chart"]);

        cut.Render(p => p.Add(c => c.Result, Catalog(f).Run(view).Panels[0].Table));
        Assert.Equal(2, f.Chart.Invocations["chart"].Count);
    }
}
