using System.Globalization;
using System.Text;
using AlvaNor.Services;
using LcViews;

namespace SolvaVel.Services;

/// <summary>
/// Serialises a computed report table as tab-separated values (TSV) for the clipboard / Excel: a header row of
/// column headers, then one row per result row. Numbers are rendered in the requested locale, falling back to
/// <see cref="LccCulture.Culture"/>, so a paste keeps the displayed decimals instead of a machine-culture
/// invariant re-parse; other cell types fall back to their plain string. Tabs or line breaks inside a cell
/// would break the grid, so they are flattened to a space. No I/O - the caller hands the string to the
/// platform clipboard.
/// </summary>
public static class TableResultClipboard
{
    public static string ToTsv(TableResult table,
        string? locale)
    {
        var culture = CultureFor(locale);
        var sb = new StringBuilder();
        // Lines end with a bare '\n' rather than CRLF. The header row always has one cell per
        // column, even when there are no rows.
        sb.Append(string.Join('\t', table.Columns.Select(c => Clean(c.Header)))).Append('\n');
        foreach (var row in table.Rows)
        {
            for (var c = 0; c < table.Columns.Count; c++)
            {
                if (c > 0)
                {
                    sb.Append('\t');
                }
                // A row shorter than the column list is padded with empty cells, so every line has
                // the same number of tabs.
                sb.Append(Format(c < row.Length ? row[c] : null, table.Columns[c].Kind, culture));
            }
            sb.Append('\n');
        }
        return sb.ToString();
    }

    public static CultureInfo CultureFor(string? locale)
    {
        // Without a locale, the app culture is used. An unrecognised culture name also falls back
        // to it instead of throwing.
        if (locale == null)
        {
            return LccCulture.Culture;
        }

        try
        {
            return CultureInfo.GetCultureInfo(locale);
        }
        catch (CultureNotFoundException)
        {
            return LccCulture.Culture;
        }
    }

    private static string Format(object? cell,
        ColumnKind kind,
        CultureInfo culture)
    {
        // Keep the displayed decimals (0.00 for costs) rather than the machine's full precision.
        return cell switch
        {
            decimal d when kind != ColumnKind.Year => d.ToString("0.00", culture),
            int i when kind == ColumnKind.Number => i.ToString(culture),
            int i => i.ToString(culture),
            null => string.Empty,
            _ => Clean(cell.ToString() ?? string.Empty)
        };
    }

    private static string Clean(string text) => text.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
}
