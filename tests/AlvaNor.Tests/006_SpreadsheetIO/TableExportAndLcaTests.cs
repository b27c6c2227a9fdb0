using System.Data;
using System.Text;
using LcModel;
using LcaBygHelpers;
using NPOI.XSSF.UserModel;
using SpreadsheetIO;

namespace AlvaNor.Tests.SpreadsheetIO;

public class TableExportAndLcaTests
{
    static string Localize(string key) => "L:" + key;

    [Fact]
    public void ExportSelections_WritesOneSheetPerSelection_WithLocalizedHeaders()
    {
        var lcc = new LcSelection(new LccPostings { Name = "Vinduer", Acquire = 1234.5678m }) { Label = "Resultat: LCC" };
        var area = new LcSelection(new object[] { new LcAreaPostings { Name = "Bolig", Area = 120m } }) { Label = "Arealer" };

        using var stream = new SpreadsheetService().ExportSelections(new[] { lcc, area }, Localize);
        var wb = new XSSFWorkbook(stream);

        Assert.Equal(2, wb.NumberOfSheets);
        Assert.Equal("Resultat- LCC", wb.GetSheetName(0));
        Assert.Equal("Arealer", wb.GetSheetName(1));
        var header = wb.GetSheetAt(0).GetRow(0).Cells.Select(c => c.StringCellValue).ToList();
        Assert.Contains("L:Name", header);
        var acquireCol = header.IndexOf("L:Acquire");
        Assert.Equal(1234.57, wb.GetSheetAt(0).GetRow(1).GetCell(acquireCol).NumericCellValue, 6);
    }

    [Fact]
    public void ExportTables_GivesLongSimilarNamesUniqueSheetNames()
    {
        DataTable Table(string name)
        {
            var t = new DataTable(name);
            t.Columns.Add("Value", typeof(decimal));
            t.Rows.Add(1.005m);
            return t;
        }
        var longName = "Nutidsværdi pr. bygningsdel: alternativ ";
        using var stream = new SpreadsheetService().ExportTables(new[] { Table(longName + "A"), Table(longName + "B") }, Localize);
        var wb = new XSSFWorkbook(stream);

        var names = new[] { wb.GetSheetName(0), wb.GetSheetName(1) };
        Assert.All(names, n => Assert.True(n.Length <= 31 && !n.Contains(':')));
        Assert.NotEqual(names[0], names[1]);
        Assert.Equal("L:Value", wb.GetSheetAt(1).GetRow(0).GetCell(0).StringCellValue);
    }

    [Fact]
    public void ExportSelections_SameLabelTwice_GivesTwoSheets()
    {
        var a = new LcSelection(new LccPostings { Name = "Vinduer", Acquire = 1m }) { Label = "Resultat" };
        var b = new LcSelection(new LccPostings { Name = "Døre", Acquire = 2m }) { Label = "Resultat" };

        using var stream = new SpreadsheetService().ExportSelections(new[] { a, b }, Localize);
        var wb = new XSSFWorkbook(stream);

        Assert.Equal(new[] { "Resultat", "Resultat_2" }, new[] { wb.GetSheetName(0), wb.GetSheetName(1) });
    }

    [Fact]
    public void ExportSelections_SlashInLabel_BecomesADash()
    {
        var sel = new LcSelection(new LccPostings { Name = "Vinduer", Acquire = 1m }) { Label = "Tag/Facade" };

        using var stream = new SpreadsheetService().ExportSelections(new[] { sel }, Localize);

        Assert.Equal("Tag-Facade", new XSSFWorkbook(stream).GetSheetName(0));
    }

    const string LcaJson = """
    {
      "model": [
        { "node_type": "ElementSuperCategoryInstance", "id": "cat1", "name": { "Danish": "Ydervægge", "English": "External walls" } },
        { "node_type": "ConstructionInstance", "id": "con1", "parent": "cat1", "name": { "Danish": "Teglvæg" },
          "construction_amount": 120, "construction_amount_unit": "m2", "product_lifespan": 60 },
        { "node_type": "ProductInstance", "id": "p1", "parent": "con1", "product_lifespan": 120 },
        { "node_type": "ProductInstance", "id": "p2", "parent": "con1", "product_lifespan": 40 },
        { "node_type": "ConstructionInstance", "id": "con2", "parent": "cat1", "name": "Vindue",
          "construction_amount": 4, "construction_amount_unit": "Pcs" }
      ],
      "results": {
        "con1": { "A1to3": { "9999": { "GWP": 42.5 } }, "B4": { "9999": { "GWP": 3.25 } }, "C4": { "9999": { "GWP": 1.5 } }, "D": { "9999": { "GWP": -2 } } },
        "con2": { "A1to3": { "9999": { "GWP": 7 } }, "B4C4": { "9999": { "GWP": 0.5 } } }
      }
    }
    """;

    [Fact]
    public void LcaBygResults_BecomeAGroupAndRowsWithGwpPerModule()
    {
        var lines = LcaBygResultsJsonReader.ReadResultsJson(new MemoryStream(Encoding.UTF8.GetBytes(LcaJson)));

        Assert.Equal(new[] { "group", "acquiremaintainrestore", "acquiremaintainrestore" }, lines.Select(l => l.Type));
        Assert.Equal("Ydervægge", lines[0].Name);
        var wall = lines[1];
        Assert.Equal("Teglvæg", wall.Name);
        Assert.Equal(120m, wall.Amount);
        Assert.Equal(120m, wall.Lifetime); // raised to its longest-lived product
        Assert.Equal(42.5m, wall.Gwp_A1_A3);
        Assert.Equal(3.25m, wall.Gwp_B4);
        Assert.Equal(1.5m, wall.Gwp_C4);
        Assert.Equal(-2m, wall.Gwp_D);
        Assert.Equal("stk", lines[2].Units);
        Assert.Equal(0.5m, lines[2].Gwp_B4); // B4C4 when there is no B4
    }

    [Fact]
    public void LcaBygResults_ImportThroughTheSpreadsheetService()
    {
        var project = new LcProject();
        project.AddChild(new LcSources());
        var tree = new SpreadsheetService().Import(new MemoryStream(Encoding.UTF8.GetBytes(LcaJson)), ".json", null, project,
            SpreadsheetService.ImportTargetType.Version)!;

        var group = tree.Children.OfType<LcGroup>().Single();
        Assert.Equal("Ydervægge", group.Name);
        Assert.Equal(new[] { "Teglvæg", "Vindue" }, group.Children.Select(r => r.Name));
        Assert.Equal(42.5m, group.Children[0].Flats.Single(n => n is LcModule && n.Code == "A1_3").GWP);
    }
}
