using Bunit;
using LcComponents;
using MudBlazor;
using NPOI.XSSF.UserModel;

namespace AlvaNor.Tests.ViewsReports;

public class ResultTablesTests
{
    [Theory]
    [InlineData("costsbyrows")]
    [InlineData("netpresentvalues")]
    [InlineData("gwp")]
    [InlineData("gwpbycode")]
    [InlineData("costsbygroup")]
    [InlineData("costsbycode")]
    [InlineData("perareaunit")]
    [InlineData("versionscompare")]
    [InlineData("gwpmodulesperyear")]
    [InlineData("costtypesperyear")]
    public async Task A_result_table_is_shown_exported_to_a_spreadsheet_and_copied_as_tsv(string tableType)
    {
        await using var f = new ViewsReportsFixture();
        var cut = f.Render<ResultTables>(("tableType", tableType));
        Assert.NotEmpty(cut.FindAll("table tbody tr"));

        cut.FindComponents<MudIconButton>().First(b => b.Instance.Icon.Contains("M9 16h6v-6h4l-7-7-7 7h4z")).Find("button").Click();
        var xlsx = Assert.Single(f.Files.Saved, s => s.Name.EndsWith("_" + tableType + ".xlsx"));
        using var book = new XSSFWorkbook(new MemoryStream(xlsx.Data));
        Assert.True(book.GetSheetAt(0).LastRowNum > 0);

        cut.FindComponents<MudIconButton>().First(b => b.Instance.Icon == Icons.Material.Outlined.ContentCopy).Find("button").Click();
        var tsv = Assert.Single(f.Clipboard());
        Assert.Contains('\t', tsv);
        Assert.True(tsv.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length > 1);
    }

    [Fact]
    public async Task The_prerequisites_table_lists_each_alternatives_rates_and_is_exported()
    {
        await using var f = new ViewsReportsFixture();
        var cut = f.Render<ResultTables>(("tableType", "prerequisites"));
        Assert.Equal(f.Project.Versions.Children.Count, cut.FindAll("table tbody tr").Count);

        cut.FindComponents<MudIconButton>().First(b => b.Instance.Icon.Contains("M9 16h6v-6h4l-7-7-7 7h4z")).Find("button").Click();
        using var book = new XSSFWorkbook(new MemoryStream(Assert.Single(f.Files.Saved).Data));
        Assert.Equal(f.Project.Versions.Children.Count, book.GetSheetAt(0).LastRowNum);
    }

    [Fact]
    public async Task A_rate_missing_from_an_alternatives_development_set_leaves_its_cell_empty_under_its_own_header()
    {
        await using var f = new ViewsReportsFixture();
        var sets = f.Project.DevelopmentSets;
        var used = sets.Children[0].Children.First(c => f.Project.Versions.FlatsUnfiltered.Any(x => x.Indexdevelopment == c.Name));
        var other = sets.Children[1];
        f.Project.Versions.Children[0].DevelopmentSet = other.Name;
        other.DeleteChild(other.GetChildByName(used.Name)!, true);

        var cut = f.Render<ResultTables>(("tableType", "prerequisites"));
        var headers = cut.FindAll("table thead th").Count;
        Assert.All(cut.FindAll("table tbody tr"), tr => Assert.Equal(headers, tr.QuerySelectorAll("td").Length));
    }
}
