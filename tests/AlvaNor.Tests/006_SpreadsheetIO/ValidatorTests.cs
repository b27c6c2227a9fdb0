using LcModel;
using LccByg3.Utils;
using NPOI.XSSF.UserModel;

namespace AlvaNor.Tests.SpreadsheetIO;

public class ValidatorTests
{
    [Theory]
    [InlineData(new[] { "Type", "Name" }, "")]
    [InlineData(new[] { "Name" }, "ERR_COLUMN_MISSING_TYPE")]
    [InlineData(new[] { "UUID", "Type" }, "ERR_COLUMN_MISSING_NAME")]
    public void ColumnHeaders_NeedTypeAndName(string[] headers, string expected)
    {
        var result = new ColumnHeadersValidator().Validate(headers.Select((h, i) => (h, i)).ToDictionary(x => x.h, x => x.i));
        Assert.Equal(expected, result.ToString("~"));
    }

    [Theory]
    [InlineData("Group", true)]
    [InlineData("acquiremaintainrestore", true)]
    [InlineData("endoflife", true)]
    [InlineData("rows", false)]
    [InlineData("", false)]
    public void RowType_MustBeAKnownType(string type, bool valid)
    {
        var sheet = new XSSFWorkbook().CreateSheet();
        var row = sheet.CreateRow(1);
        row.CreateCell(2).SetCellValue(type);
        var result = new SpreadSheetRowValidator().Validate((row, new Dictionary<string, int> { ["Type"] = 2 }));
        Assert.Equal(valid, result.IsValid);
        if (!valid)
            Assert.StartsWith(type == "" ? "ERR_ROW_MISSING_TYPE at row 2, col 3" : "ERR_ROW_UNKNOWN_TYPE: 'rows' at row 2", result.ToString("~"));
    }

    [Fact]
    public void RowWithoutTypeColumn_IsRefused()
    {
        var row = new XSSFWorkbook().CreateSheet().CreateRow(0);
        var result = new SpreadSheetRowValidator().Validate((row, new Dictionary<string, int>()));
        Assert.StartsWith("ERR_COLUMN_MISSING_TYPE", result.ToString("~"));
    }

    [Fact]
    public void Guid_And_Name_Existence()
    {
        var taken = Guid.NewGuid();
        Assert.Equal("ERR_GUID_EXISTS", new GuidCollisionValidator().Validate((taken, new[] { Guid.NewGuid(), taken })).ToString("~"));
        Assert.True(new GuidCollisionValidator().Validate((Guid.NewGuid(), new[] { taken })).IsValid);

        var names = new StringExistsValidator(new[] { "Generel", "El" });
        Assert.True(names.Validate("El").IsValid);
        Assert.Equal("ERR_STRING_NOTFOUND", names.Validate("el").ToString("~"));
    }

    [Fact]
    public void EmptyMaintain_IsEmptyOnlyWithoutAnyValue()
    {
        var validator = new EmptyMaintainValidator();
        Assert.True(validator.Validate(new LcMaintain()).IsValid);
        Assert.False(validator.Validate(new LcMaintain { Maintenance = 2m }).IsValid);
        Assert.False(validator.Validate(new LcMaintain { MaintenanceInterval = 5 }).IsValid);
        Assert.False(validator.Validate(new LcMaintain { Label = "Maling" }).IsValid);
        Assert.False(validator.Validate(new LcMaintain { Description = "x" }).IsValid);
    }
}
