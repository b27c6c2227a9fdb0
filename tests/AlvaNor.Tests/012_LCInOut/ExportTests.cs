using AlvaNor.Tests.LcCalculation;
using LcInOut;
using LcModel;

namespace AlvaNor.Tests.LCInOut;

public class ExportTests
{
    [Theory]
    [InlineData(LcInOutService.OutputMode.Everything, 23)]
    [InlineData(LcInOutService.OutputMode.LCCbygLibrary, 6)]
    [InlineData(LcInOutService.OutputMode.LCCbygDataEntires, 6)]
    public void The_export_writes_a_line_per_group_and_row_with_the_modes_columns(LcInOutService.OutputMode mode, int columns)
    {
        var version = TestProjects.Project(("A", 1000m)).Versions.Children[0];

        var csv = new LcInOutService().ExportAsCsv(version, mode, ";", addBom: false);

        var lines = csv.Split('\n');
        Assert.Equal(3, lines.Length);   // header, the group, the row
        Assert.All(lines, l => Assert.Equal(columns, l.Split(';').Length));
    }

    [Fact]
    public void The_classification_columns_come_from_the_rows_facets()
    {
        var version = TestProjects.Project(("A", 1000m)).Versions.Children[0];

        var lines = new LcInOutService().ExportAsCsv(version, LcInOutService.OutputMode.Everything, ";", addBom: false).Split('\n');

        var header = lines[0].Split(';').ToList();
        var row = lines.Single(l => l.Contains("Vinduer")).Split(';');
        Assert.Equal("(21)", row[header.IndexOf("SfB")]);
        Assert.Equal("FK-7", row[header.IndexOf("FK")]);
    }

    [Fact]
    public void The_lifetimes_table_renames_and_copies_materials_and_adds_an_undefined_one()
    {
        var project = TestProjects.Project();
        var version = project.Versions.AddChild(new LcVersion { Name = "A", End = 50, DevelopmentSet = "std", Indexdevelopment = "inflationgeneral" });
        var group = version.AddChild(new LcGroup { Name = "Bærende", Code = "#2" });
        var row = group.AddChild(new LcRow { Name = "Vægge", Material = "Beton, terrazzo og cementmørtel", Type = "acquiremaintainrestore" });
        row.AddChild(new LcAcquire { Name = "Acquire", Amount = 1m, Unitprice = 100m, Lifetime = 80 });

        var csv = new LcInOutService().ExportAsCsv(version, LcInOutService.OutputMode.LifetimesTable, ";", addBom: false);

        var lines = csv.Split('\n');
        var header = lines[0].Split(';').ToList();
        var materials = lines.Skip(1).Select(l => l.Split(';'))
            .Select(c => (c[header.IndexOf("Materiale")], c[header.IndexOf("OBS")], c[header.IndexOf("Levetid")])).ToList();
        Assert.Contains(("Beton", "Omdøbt", "80"), materials);
        Assert.Contains(("Terrazzo", "Kopi af Beton", "80"), materials);
        Assert.Contains(("Cementmørtel ", "Kopi af Beton", "80"), materials);
        Assert.Contains(materials, m => m.Item1 == LcInOutService.UNDEFMAT && m.Item2 == "Ny udefineret");
        Assert.Equal(4, materials.Count);
    }
}
