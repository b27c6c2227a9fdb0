/*
 * Formats result cells for a grid using the culture named by Locale. When Locale is null or
 * unknown, it falls back to the application culture.
 */
using LcViews;
using Microsoft.AspNetCore.Components;

namespace LcComponents;

public partial class ResultGrid : ComponentBase {

    [Parameter]
    public TableResult Result { get; set; }

    /// <summary>Kultur til tallene (tusindtalsseparatorer).</summary>
    [Parameter]
    public string Locale { get; set; }

    [Parameter]
    public string Height { get; set; } = "";

    /// <summary>Teksten, hvis opstillingen ingenting returnerer.</summary>
    [Parameter]
    public string EmptyText { get; set; } = "Ingen data i denne visning.";

    /// <summary>
    /// The culture is resolved again on each access, so an unrecognised locale name does not throw
    /// but uses the default.
    /// </summary>
    private System.Globalization.CultureInfo Culture {
        get {
            if (Locale == null) {
                return AlvaNor.Services.LccCulture.Culture;
            }
            try {
                return System.Globalization.CultureInfo.GetCultureInfo(Locale);
            } catch (System.Globalization.CultureNotFoundException) {
                return AlvaNor.Services.LccCulture.Culture;
            }
        }
    }

    /// <summary>
    /// Decimals outside text columns and ints outside year columns are rounded to whole numbers
    /// with group separators. For example, 1234567 gives "1,234,567" in en-US, while a year of 2024
    /// stays "2024". Other values use ToString, and null gives an empty string.
    /// </summary>
    private string Format(object cell, ColumnKind kind) => cell switch {
        decimal d when kind != ColumnKind.Text => d.ToString("N0", Culture),
        int n when kind == ColumnKind.Year => n.ToString(Culture),
        int n => ((decimal)n).ToString("N0", Culture),
        _ => cell?.ToString() ?? string.Empty
    };
}
