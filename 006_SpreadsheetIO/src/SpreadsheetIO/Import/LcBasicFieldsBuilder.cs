using System;
using System.Collections.Generic;
using System.Linq;
using LcModel;

namespace SpreadsheetIO.Import
{
    // Builds LcBasicFields rows from the analysed spreadsheet and the selected column mapping:
    // cost fields ("acquire", "maintain", "restore"), lifetime and the GWP values per module.
    //
    // One data row with a name in the spreadsheet gives one result row;
    // rows that are skipped or fail to convert are reported in the messages
    public static class LcBasicFieldsBuilder
    {
        // Montering, Vedligehold, Genopretning
        public const string RowType = "acquiremaintainrestore";

        // Appended to the name of imported rows; the label keeps the original text
        public const string UserSuffix = " (user)";


        // Mapping of the spreadsheet columns to type 'LcModel.cs'
        //     from existing analysis and selected mapping
        public static LcBasicFieldsImportResult Build(
            ImportAnalysis analysis,
            IReadOnlyDictionary<int, ImportTarget> mapping,
            ImportOptions options)
        {
            var result = new LcBasicFieldsImportResult();
            if (analysis.IsEmpty)
            {
                return result;
            }

            var byTarget = mapping
                .Where(kv => kv.Value is not ImportTarget.Ignored && kv.Key >= 0 && kv.Key < analysis.ColumnCount)
                .GroupBy(kv => kv.Value)
                .ToDictionary(g => g.Key, g => g.First().Key);
            if (!byTarget.ContainsKey(ImportTarget.Name))
            {
                return result;
            }

            var horizonYears = options.GwpHorizonYears <= 0 ? 1 : options.GwpHorizonYears;
            var gwp50PerYear = 50m / horizonYears;
            var gwpHorizon = (decimal)horizonYears;

            var rowNumber = analysis.HasHeader != false ? 1 : 0;
            foreach (var row in analysis.DataRows)
            {
                rowNumber++;
                string? Text(ImportTarget target) =>
                    byTarget.TryGetValue(target, out var c) && !string.IsNullOrWhiteSpace(row[c])
                        ? row[c].Trim()
                        : null;

                var parseOk = true;
                decimal? Num(ImportTarget target)
                {
                    if (!byTarget.TryGetValue(target, out var c))
                    {
                        return null;
                    }
                    if (NumberFormatDetector.TryParse(row[c], analysis.Decimal, out var parsed))
                    {
                        return parsed;
                    }
                    parseOk = false;
                    return null;
                }

                var name = Text(ImportTarget.Name);
                if (name is null)
                {
                    result.Messages.Add(new[] { rowNumber.ToString(), LcBasicFieldsImportResult.MessageInfo, LcBasicFieldsImportResult.SkippedBecauseNameIsMissing });
                    continue;
                }

                var basic = new LcBasicFields
                {
                    Label = name,
                    Name = name + UserSuffix,
                    Type = RowType,
                    Description = Text(ImportTarget.Description),
                    Group = Text(ImportTarget.Group),
                    Material = Text(ImportTarget.Material),
                    Task = Text(ImportTarget.Task),
                    SfBCode = Text(ImportTarget.SfBCode),
                    BIMTypeCode = Text(ImportTarget.BIMTypeCode),
                    BBRCode = Text(ImportTarget.BBRCode),
                    Units = Text(ImportTarget.Units),
                    Amount = Num(ImportTarget.Amount),
                    UnitPrice = Num(ImportTarget.UnitPrice),
                    Maintenance = Num(ImportTarget.Maintenance),
                    Restore = Num(ImportTarget.Restore),
                };

                var lifetime = Num(ImportTarget.Lifetime);
                if (lifetime is not null)
                {
                    basic.Lifetime = Math.Round(lifetime.Value, 0);
                }

                // GWP conversion to the selected time horizon
                var gwpA1A3 = Num(ImportTarget.Gwp_A1_A3);
                if (gwpA1A3 is not null) basic.Gwp_A1_A3 = gwpA1A3 * gwp50PerYear;
                basic.Gwp_B2 = Num(ImportTarget.Gwp_B2); // Maintenance:                  as given
                var gwpB4 = Num(ImportTarget.Gwp_B4);
                if (gwpB4 is not null) basic.Gwp_B4 = gwpB4.Value / gwpHorizon; // Replacement:                CO2 per year
                var gwpC3 = Num(ImportTarget.Gwp_C3);
                if (gwpC3 is not null) basic.Gwp_C3 = gwpC3.Value / gwpHorizon; // Waste processing:            CO2 per year
                var gwpC4 = Num(ImportTarget.Gwp_C4);
                if (gwpC4 is not null) basic.Gwp_C4 = gwpC4.Value / gwpHorizon; // Disposal at waste processing: CO2 per year
                basic.Gwp_D = Num(ImportTarget.Gwp_D); // Recycling & reuse:           as given

                if (!parseOk)
                {
                    result.Messages.Add(new[] { rowNumber.ToString(), LcBasicFieldsImportResult.MessageError, LcBasicFieldsImportResult.CouldNotConvertToValue });
                    continue;
                }

                result.Rows.Add(basic);
            }

            return result;
        }
    }
}
