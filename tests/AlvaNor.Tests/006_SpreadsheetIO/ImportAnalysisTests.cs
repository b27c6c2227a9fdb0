using LcModel;
using SpreadsheetIO.Import;

namespace AlvaNor.Tests.SpreadsheetIO;

public class ImportAnalysisTests
{
    const string DanishPaste =
        "Bygningsdel;Mængde;Enh.;Pris\n" +
        "Vinduer;12;stk;1.234,50\n" +
        "Tagpap;250,5;m2;189,00\n" +
        "Facadetegl;80;m2;17985,80 kr\n";

    static ImportTarget TargetOf(ImportAnalysis a, int column) => a.Columns.Single(c => c.Index == column).Target;

    [Fact]
    public async Task DanishPaste_IsAnalysedAndBuiltIntoRows()
    {
        var analysis = await new ImportAnalyzer(Array.Empty<IImportMappingAdvisor>()).AnalyzeAsync(DanishPaste, ImportOptions.Auto, "da");

        Assert.Equal(DelimiterKind.Semicolon, analysis.Delimiter);
        Assert.Equal(DecimalStyle.CommaDecimal, analysis.Decimal);
        Assert.True(analysis.HasHeader);
        Assert.Equal(3, analysis.DataRowCount);
        Assert.Equal(new[] { ImportTarget.Name, ImportTarget.Amount, ImportTarget.Units, ImportTarget.UnitPrice },
            analysis.Columns.OrderBy(c => c.Index).Select(c => c.Target));
        Assert.Equal(ReasonKind.HeaderExact, analysis.Columns[0].Reasons[0].Kind);

        var result = LcBasicFieldsBuilder.Build(analysis, analysis.Mapping, ImportOptions.Auto);
        Assert.Empty(result.Messages);
        Assert.Equal(3, result.Rows.Count);
        var vinduer = result.Rows[0];
        Assert.Equal("Vinduer (user)", vinduer.Name);
        Assert.Equal("Vinduer", vinduer.Label);
        Assert.Equal(12m, vinduer.Amount);
        Assert.Equal("stk", vinduer.Units);
        Assert.Equal(1234.50m, vinduer.UnitPrice);
        Assert.Equal(250.5m, result.Rows[1].Amount);
        Assert.Equal(17985.80m, result.Rows[2].UnitPrice);
    }

    [Theory]
    [InlineData("Name\tAmount\tPrice\nDoor\t2\t1,234.56\nWall\t10\t99.5\n", DelimiterKind.Tab, DecimalStyle.DotDecimal)]
    [InlineData("name,amount,price\n\"Door, oak\",2,1234.56\nWall,10,99.5\n", DelimiterKind.Comma, DecimalStyle.Plain)]
    [InlineData("Navn|Antal|Pris\nDør|2|1.234,56\nVæg|10|99,5\n", DelimiterKind.Pipe, DecimalStyle.CommaDecimal)]
    public async Task Delimiter_And_DecimalStyle_AreDetected(string text, DelimiterKind delimiter, DecimalStyle style)
    {
        var analysis = await new ImportAnalyzer().AnalyzeAsync(text, ImportOptions.Auto, "da");
        Assert.Equal(delimiter, analysis.Delimiter);
        Assert.Equal(style, analysis.Decimal);
        Assert.Equal(3, analysis.ColumnCount);
        Assert.Equal(ImportTarget.Name, TargetOf(analysis, 0));
        Assert.Equal(ImportTarget.UnitPrice, TargetOf(analysis, 2));
    }

    [Fact]
    public async Task QuotedField_KeepsItsDelimiter()
    {
        var analysis = await new ImportAnalyzer().AnalyzeAsync("name,amount,price\n\"Door, oak\",2,1234.56\nWall,10,99.5\n");
        Assert.Equal("Door, oak", analysis.DataRows.First()[0]);
    }

    [Fact]
    public async Task Headerless_Paste_IsMappedByContent()
    {
        var text = "Vindue nord\t(31)4\tstk\t40\n" +
                   "Vindue syd\t(31)4\tstk\t40\n" +
                   "Hoveddør\t(32)1\tstk\t60\n" +
                   "Kælderdør\t(32)1\tstk\t30\n";
        var analysis = await new ImportAnalyzer().AnalyzeAsync(text);

        Assert.False(analysis.HasHeader);
        Assert.Equal(4, analysis.DataRowCount);
        Assert.Equal(ImportTarget.Name, TargetOf(analysis, 0));
        Assert.Equal(ImportTarget.SfBCode, TargetOf(analysis, 1));
        Assert.Equal(ImportTarget.Units, TargetOf(analysis, 2));
        Assert.Equal(ImportTarget.Lifetime, TargetOf(analysis, 3));
    }

    [Fact]
    public async Task Mojibake_IsRepaired_UnlessTheUserTurnsRepairOff()
    {
        var broken = "Bygningsdel;MÃ¦ngde\nGulvbelÃ¦gning;12\n";
        var repaired = await new ImportAnalyzer().AnalyzeAsync(broken);
        Assert.True(repaired.MojibakeDetected);
        Assert.Equal("Ã¦ → æ", repaired.MojibakeExample);
        Assert.Equal("Gulvbelægning", repaired.DataRows.First()[0]);
        Assert.Equal(ImportTarget.Amount, TargetOf(repaired, 1));

        var kept = await new ImportAnalyzer().AnalyzeAsync(broken, new ImportOptions(RepairMojibake: false));
        Assert.True(kept.MojibakeDetected);
        Assert.Equal("GulvbelÃ¦gning", kept.DataRows.First()[0]);
    }

    [Fact]
    public async Task Options_OverrideTheDetection()
    {
        var analysis = await new ImportAnalyzer().AnalyzeAsync(DanishPaste,
            new ImportOptions(Delimiter: DelimiterKind.Comma, Decimal: DecimalStyle.Plain, HasHeader: false));
        Assert.Equal(DelimiterKind.Comma, analysis.Delimiter);
        Assert.Equal(DecimalStyle.Plain, analysis.Decimal);
        Assert.False(analysis.HasHeader);
        Assert.Equal(4, analysis.DataRowCount);
    }

    sealed class FixedAdvisor(bool available) : IImportMappingAdvisor
    {
        public string Name => "fixed";
        public double Weight => 1.0;
        public bool IsAvailable => available;
        public Task<IReadOnlyList<ColumnSuggestion>> SuggestAsync(ImportAdviceRequest request, CancellationToken ct) =>
            Task.FromResult<IReadOnlyList<ColumnSuggestion>>(new[]
            {
                new ColumnSuggestion(1, new[] { new TargetScore(ImportTarget.Gwp_A1_A3, 0.9, new MappingReason(ReasonKind.Semantic, "Gwp_A1_A3", 88)) }),
            });
    }

    [Theory]
    [InlineData(true, ImportTarget.Gwp_A1_A3)]
    [InlineData(false, ImportTarget.Ignored)]
    public async Task Advisor_MapsAColumnTheSynonymsDoNotKnow(bool available, ImportTarget expected)
    {
        var text = "Bygningsdel;Klimabelastning ved fremstilling\nVæg;12,5\nTag;30\n";
        var analysis = await new ImportAnalyzer(new[] { new FixedAdvisor(available) }).AnalyzeAsync(text);
        Assert.Equal(expected, TargetOf(analysis, 1));
    }

    [Fact]
    public void ResolveUniqueness_KeepsTheMostConfidentColumnPerTarget()
    {
        var columns = new List<ColumnGuess>
        {
            new() { Index = 0, Target = ImportTarget.Name, Confidence = 0.6 },
            new() { Index = 1, Target = ImportTarget.Name, Confidence = 1.0 },
            new() { Index = 2, Target = ImportTarget.Amount, Confidence = 0.8 },
        };
        ImportMappingPipeline.ResolveUniqueness(columns);
        Assert.Equal(ImportTarget.Ignored, columns[0].Target);
        Assert.Equal(new MappingReason(ReasonKind.DuplicateMoved, "Name", null, 1), columns[0].Reasons.Single());
        Assert.Equal(ImportTarget.Name, columns[1].Target);
        Assert.Equal(ImportTarget.Amount, columns[2].Target);
    }

    [Fact]
    public async Task RememberedMapping_IsFoundAgainForTheSameLayout()
    {
        var analyzer = new ImportAnalyzer();
        var first = await analyzer.AnalyzeAsync(DanishPaste);
        first.Columns[3].Target = ImportTarget.Maintenance; // the user's choice
        var store = new ImportMemoryStore();
        ImportMemory.Remember(store, ImportMemoryEntry.From(first, first.Mapping, ImportOptions.Auto with { GwpHorizonYears = 50 }));

        var store2 = System.Text.Json.JsonSerializer.Deserialize<ImportMemoryStore>(System.Text.Json.JsonSerializer.Serialize(store))!;
        var again = await analyzer.AnalyzeAsync(DanishPaste.Replace(";", "\t"));
        var entry = ImportMemory.Find(store2, again.Signature);
        Assert.NotNull(entry);
        Assert.Equal(50, entry.GwpHorizonYears);
        ImportMemory.Apply(again, entry);
        Assert.True(again.RememberedMappingApplied);
        Assert.Equal(ImportTarget.Maintenance, TargetOf(again, 3));

        ImportMemory.Forget(store2, again.Signature);
        Assert.Null(ImportMemory.Find(store2, again.Signature));
    }

    [Theory]
    [InlineData(1, 1500)]   // per year: A1-A3 x 50
    [InlineData(50, 30)]
    public void Builder_ConvertsGwpToTheHorizon(int horizon, decimal expectedA1A3)
    {
        var analysis = new ImportAnalysis
        {
            HasHeader = true, ColumnCount = 3, Decimal = DecimalStyle.CommaDecimal,
            Cells = new[] { new[] { "Navn", "A1-A3", "C4" }, new[] { "Væg", "30", "10" }, new[] { "", "1", "1" }, new[] { "Tag", "x", "1" } },
            Columns = new[]
            {
                new ColumnGuess { Index = 0, Target = ImportTarget.Name },
                new ColumnGuess { Index = 1, Target = ImportTarget.Gwp_A1_A3 },
                new ColumnGuess { Index = 2, Target = ImportTarget.Gwp_C4 },
            },
        };
        var result = LcBasicFieldsBuilder.Build(analysis, analysis.Mapping, new ImportOptions(GwpHorizonYears: horizon));
        var row = Assert.Single(result.Rows);
        Assert.Equal(expectedA1A3, row.Gwp_A1_A3);
        Assert.Equal(10m / horizon, row.Gwp_C4);
        Assert.Equal(new[] { "3", LcBasicFieldsImportResult.MessageInfo, LcBasicFieldsImportResult.SkippedBecauseNameIsMissing }, result.Messages[0]);
        Assert.Equal(new[] { "4", LcBasicFieldsImportResult.MessageError, LcBasicFieldsImportResult.CouldNotConvertToValue }, result.Messages[1]);
    }
}
