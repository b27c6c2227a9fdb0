using LcModel;
using LccByg3.Utils;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using SpreadsheetIO;

namespace AlvaNor.Tests.SpreadsheetIO;

public class NativeWorkbookTests
{
    static LcBaseNode Wrap(LcNode inner, Action<LcBaseNode>? setBase = null)
    {
        var b = new LcBaseNode();
        setBase?.Invoke(b);
        b.AddChild(inner);
        return b;
    }

    static LcBaseNode Module(string code, decimal gwp) => Wrap(new LcModule { Code = code }, b => b.GWP = gwp);

    // A version row as a calculated project holds it: every module wrapped in a basis node that carries the library values.
    static LcVersion MakeVersion()
    {
        var acquire = new LcAcquire { Amount = 12m, Unitprice = 2300m };
        acquire.AddChild(Module("A1_3", 45.5m));
        var maintain = new LcMaintain();
        maintain.AddChild(Module("B2", 0.4m));
        acquire.AddChild(Wrap(maintain, b => { b.Maintenance = 1.5m; b.MaintenanceInterval = 1; }));
        var maintain2 = new LcMaintain { Label = "Maling" };
        maintain2.AddChild(Module("B2", 1.2m));
        acquire.AddChild(Wrap(maintain2, b => { b.Maintenance = 3m; b.MaintenanceInterval = 10; }));
        var restore = new LcRestore();
        restore.AddChild(Module("B4", 44m));
        restore.AddChild(Module("C3", 2m));
        restore.AddChild(Module("C4", 1m));
        acquire.AddChild(Wrap(restore, b => { b.Restore = 100m; b.RestoreInterval = 30; }));
        var eol = new LcEndOfLife();
        eol.AddChild(Module("D", -3m));
        acquire.AddChild(Wrap(eol));

        var row = new LcRow { Name = "Vinduer", Type = "acquiremaintainrestore", Units = "stk", Information = new NodeBlock { HtmlString = "<p>Udskiftes <b>2030</b></p>" } };
        row.AddChild(Wrap(acquire, b => { b.Unitprice = 2500m; b.Lifetime = 30; }));
        var group = new LcGroup { Name = "Facader" };
        group.AddChild(row);
        var version = new LcVersion { Name = "Forslag A" };
        version.AddChild(group);
        return version;
    }

    static LcProject MakeProject()
    {
        var project = new LcProject();
        project.AddChild(new LcSources());
        return project;
    }

    static LcNode Row(LcNode tree) => tree.Flats.Single(n => n is LcRow);

    static decimal? Gwp(LcNode row, string code, int index = 0) =>
        row.Flats.Where(n => n is LcModule && n.Code == code).ElementAt(index).GWP;

    [Fact]
    public void VersionExport_ImportsBackIntoAVersionAndAsALibrary()
    {
        var service = new SpreadsheetService();
        byte[] xlsx;
        using (var exported = service.Export(MakeVersion()))
        using (var copy = new MemoryStream())
        {
            exported.CopyTo(copy);
            xlsx = copy.ToArray();
        }

        var version = service.Import(new MemoryStream(xlsx), ".xlsx", null, MakeProject(), SpreadsheetService.ImportTargetType.Version)!;
        var group = version.Flats.OfType<LcGroup>().Single();
        Assert.Equal("Facader", group.Name);
        var row = Row(version);
        Assert.Same(group, row.Parent);
        Assert.Equal("Vinduer", row.Name);
        Assert.Equal("stk", row.Units);
        Assert.Equal("<p>Udskiftes <b>2030</b></p>", row.Information!.HtmlString);
        var acquire = row.Flats.OfType<LcAcquire>().Single();
        Assert.Equal(12m, acquire.Amount);
        Assert.Equal(2300m, acquire.Unitprice);
        Assert.Equal(2500m, ((LcNode)acquire.Parent!).Unitprice);
        Assert.Equal(30, acquire.Lifetime);
        var maintains = row.Flats.OfType<LcMaintain>().ToList();
        Assert.Equal(2, maintains.Count);
        Assert.Equal(1.5m, maintains[0].Maintenance);
        Assert.Equal(3m, maintains[1].Maintenance);
        Assert.Equal("Maling", maintains[1].Label);
        Assert.Equal(100m, row.Flats.OfType<LcRestore>().Single().Restore);
        Assert.Equal(45.5m, Gwp(row, "A1_3"));
        Assert.Equal(0.4m, Gwp(row, "B2"));
        Assert.Equal(1.2m, Gwp(row, "B2", 1));
        Assert.Equal(44m, Gwp(row, "B4"));
        Assert.Equal(2m, Gwp(row, "C3"));
        Assert.Equal(1m, Gwp(row, "C4"));
        Assert.Equal(-3m, Gwp(row, "D"));

        // As a library the basis values are taken, unwrapped.
        var library = service.Import(new MemoryStream(xlsx), ".xlsx", null, MakeProject())!;
        var libRow = Row(library);
        Assert.DoesNotContain(libRow.FlatsUnfiltered, n => n is LcBaseNode);
        var libAcquire = libRow.Flats.OfType<LcAcquire>().Single();
        Assert.Equal(2500m, libAcquire.Unitprice);
        Assert.Equal(30, libAcquire.Lifetime);
        Assert.Equal(45.5m, Gwp(libRow, "A1_3"));
        Assert.Equal(1.2m, Gwp(libRow, "B2", 1));
        Assert.Equal(-3m, Gwp(libRow, "D"));
    }

    [Fact]
    public void Export_StartsWithTheTemplateSheets_AndGivesTypeADropDownFromVariables()
    {
        using var exported = new SpreadsheetService().Export(MakeVersion());
        var wb = new XSSFWorkbook(exported);
        var names = Enumerable.Range(0, wb.NumberOfSheets).Select(wb.GetSheetName).ToList();
        Assert.True(names.IndexOf("Variables") < names.IndexOf("Root"));
        Assert.Equal("Facader", names.Last());
        var variables = wb.GetSheet("Variables");
        Assert.Equal("acquiremaintainrestore", variables.GetRow(2).GetCell(5).StringCellValue);
        var validations = ((XSSFSheet)wb.GetSheet("Facader")).GetDataValidations();
        Assert.Contains(validations, v => v.ValidationConstraint.Formula1.Contains("Variables!$F$2:$F$13"));
    }

    [Fact]
    public void RowExport_WritesTheRowOnRoot_WithoutASheetForItsParts()
    {
        using var exported = new SpreadsheetService().Export(Row(MakeVersion()));
        var wb = new XSSFWorkbook(exported);
        var names = Enumerable.Range(0, wb.NumberOfSheets).Select(wb.GetSheetName).ToList();
        Assert.Equal("Root", names.Last());
        var root = wb.GetSheet("Root");
        Assert.Equal(1, root.LastRowNum);
        Assert.Contains(root.GetRow(1).Cells, c => c.CellType == CellType.String && c.StringCellValue == "Vinduer");
    }

    static byte[] ExportedWithCell(string column, string value)
    {
        using var exported = new SpreadsheetService().Export(MakeVersion());
        var wb = new XSSFWorkbook(exported);
        var sheet = wb.GetSheet("Facader");
        var col = sheet.GetRow(0).Cells.Last(c => c.StringCellValue == column).ColumnIndex;
        var row = sheet.GetRow(sheet.LastRowNum);
        (row.GetCell(col) ?? row.CreateCell(col)).SetCellValue(value);
        using var ms = new MemoryStream();
        wb.Write(ms, true);
        return ms.ToArray();
    }

    [Theory]
    [InlineData("Type", "bogustype", "ERR_ROW_UNKNOWN_TYPE")]
    [InlineData("IndexDevelopment", "Ukendt udvikling", "ERR_INDEXDEVELOPMENT_NOT_FOUND")]
    public void Import_RefusesASheetWithABadValue(string column, string value, string key)
    {
        var project = MakeProject();
        var sets = new LcDevelopmentSets();
        var set = new LcDevelopmentSet { Name = "Standard" };
        set.AddChild(new LcDevelopment { Name = "Generel" });
        sets.AddChild(set);
        project.AddChild(sets);

        var ex = Assert.Throws<Exception>(() =>
            new SpreadsheetService().Import(new MemoryStream(ExportedWithCell(column, value)), ".xlsx", null, project));
        Assert.Contains(key, ex.Message);
    }

    [Fact]
    public void Import_AsLibrary_RefusesAUuidOfALockedSource()
    {
        var version = MakeVersion();
        var row = Row(version);
        row.UUID = Guid.NewGuid();
        var project = MakeProject();
        var locked = new LcCostdataBreakdown { Locked = true };
        var lockedRow = new LcRow { Name = "Låst", UUID = row.UUID };
        locked.AddChild(lockedRow);
        project.CostDataBreakdowns.AddChild(locked);

        using var exported = new SpreadsheetService().Export(version);
        var ex = Assert.Throws<Exception>(() => new SpreadsheetService().Import(exported, ".xlsx", null, project));
        Assert.Equal("ERR_GUID_EXISTS", ex.Message);
    }

    [Fact]
    public void BasicFields_ImportIntoAVersion_GroupsRowsUnderTheirGroup()
    {
        var lines = new[]
        {
            new LcBasicFields { Name = "Tegl (user)", Label = "Tegl", Type = "acquiremaintainrestore", Group = "Tag", Amount = 120m, UnitPrice = 450m, Lifetime = 60m, Units = "m2", Gwp_A1_A3 = 30m },
            new LcBasicFields { Name = "Rygning (user)", Label = "Rygning", Type = "acquiremaintainrestore", Group = "Tag", Amount = 20m, UnitPrice = 90m },
            new LcBasicFields { Name = "Vinduer (user)", Label = "Vinduer", Type = "acquiremaintainrestore", Group = "Facade", Amount = 12m },
        };
        var tree = new SpreadsheetService().Import(Stream.Null, null, lines, MakeProject(), SpreadsheetService.ImportTargetType.Version)!;

        var groups = tree.Children.OfType<LcGroup>().ToList();
        Assert.Equal(new[] { "Tag", "Facade" }, groups.Select(g => g.Name));
        Assert.Equal(new[] { "Tegl (user)", "Rygning (user)" }, groups[0].Children.Select(r => r.Name));
        var tegl = groups[0].Children[0];
        var acquire = tegl.Flats.OfType<LcAcquire>().Single();
        Assert.Equal(120m, acquire.Amount);
        Assert.Equal(450m, acquire.Unitprice);
        Assert.Equal(60, acquire.Lifetime);
        Assert.Equal(30m, Gwp(tegl, "A1_3"));
    }

    [Fact]
    public void VersionExport_RowAfterANestedGroup_ImportsBackIntoItsOwnGroup()
    {
        var version = MakeVersion();
        var facader = version.Children.OfType<LcGroup>().Single();
        var tag = new LcGroup { Name = "Tag" };
        facader.AddChild(tag);
        tag.AddChild(new LcRow { Name = "Tegl", Type = "acquire" });
        facader.AddChild(new LcRow { Name = "Døre", Type = "acquire" });

        using var exported = new SpreadsheetService().Export(version);
        var tree = new SpreadsheetService().Import(exported, ".xlsx", null, MakeProject(), SpreadsheetService.ImportTargetType.Version)!;

        var groups = tree.Flats.OfType<LcGroup>().ToList();
        Assert.Equal(new[] { "Vinduer", "Tag", "Døre" }, groups[0].Children.Select(c => c.Name));
        Assert.Equal(new[] { "Tegl" }, groups.Single(g => g.Name == "Tag").Children.Select(c => c.Name));
    }

    [Fact]
    public void Import_TextFormulaInAnAmountCell_LeavesTheAmountEmpty()
    {
        using var exported = new SpreadsheetService().Export(MakeVersion());
        var wb = new XSSFWorkbook(exported);
        var sheet = wb.GetSheet("Facader");
        var col = sheet.GetRow(0).Cells.Last(c => c.StringCellValue == "Amount").ColumnIndex;
        var row = sheet.GetRow(sheet.LastRowNum);
        (row.GetCell(col) ?? row.CreateCell(col)).SetCellFormula("\"ca. 12\"");
        using var ms = new MemoryStream();
        wb.Write(ms, true);

        var tree = new SpreadsheetService().Import(new MemoryStream(ms.ToArray()), ".xlsx", null, MakeProject(), SpreadsheetService.ImportTargetType.Version)!;
        Assert.Null(Row(tree).Flats.OfType<LcAcquire>().Single().Amount);
    }
}
