/*
 * Builds a landscape A4 PDF report from a list of report blocks and returns it as a stream
 * positioned at the start. Make resolves the culture, lays out the page with an optional
 * letterhead image, a content column and a footer, and passes each block to Add. Add picks the
 * layout by the block's runtime type and recurses into sections and into the TableResult overload,
 * which lays out a grid whose cells are formatted by Format. The Breaks helpers decide how much
 * room a section or table needs before it starts, or whether a chart must stay whole on one page.
 */
using System.Globalization;
using LcViews;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace PdfMaker;

public static class NewReportPdf
{
    /// <summary>
    /// Image widths are computed as a share of this value, so it must change together with the page
    /// size and margin set in Make.
    /// </summary>
    private const float ContentWidthCm = 26.7f; // A4 landscape 29.7 cm − 1.5 cm margins on each side
    
    /// <summary>
    /// Sets the QuestPDF license once, before any document is generated through this class.
    /// </summary>
    static NewReportPdf()
    {
        QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Professional;
    }

    public static Stream Make(IReadOnlyList<ReportBlock> blocks, IReadOnlyList<string> footer, string locale,
        byte[]? headerImage = null, string? headerAlignment = null, string? madeWith = null)
    {
        CultureInfo culture;

        // An unknown locale name falls back to the invariant culture instead of failing the
        // report, so numbers then use invariant grouping.
        try { culture = CultureInfo.GetCultureInfo(locale); }
        catch (CultureNotFoundException) { culture = CultureInfo.InvariantCulture; }

        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4.Landscape());
                page.Margin(1.5f, Unit.Centimetre);
                page.DefaultTextStyle(style => style.FontSize(9));

                /* ---- Letterhead, repeated on every page ---- */
                if (headerImage is not null)
                {
                    // The header is fixed at 2 cm high and FitHeight scales the image to that
                    // height, so the alignment only shows when the scaled image is narrower than
                    // the page.
                    IContainer slot = page.Header()
                                          .BorderBottom(1)
                                          .BorderColor(Colors.Grey.Darken1)
                                          .PaddingBottom(4)
                                          .Height(2, Unit.Centimetre);

                    // Any value other than "left" or "right", null included, centres the
                    // letterhead.
                    slot = headerAlignment switch
                    {
                        "left" => slot.AlignLeft(),
                        "right" => slot.AlignRight(),
                        _ => slot.AlignCenter()
                    };

                    slot.Image(headerImage).FitHeight();
                }

                // The extra top padding is added only with a letterhead, to keep the content clear
                // of the header's bottom border.
                page.Content().PaddingTop(headerImage is null ? 0 : 12).Column(column =>
                {
                    column.Spacing(6);

                    foreach (var block in blocks)
                        Add(column, block, culture);

                    // The note is placed after the last block in the content flow, not in the
                    // footer.
                    if (!string.IsNullOrWhiteSpace(madeWith))
                        column.Item().PaddingTop(14).Text(madeWith).FontSize(7.5f).FontColor(Colors.Grey.Darken1);
                });

                /* ---- Footer with the detail lines and a right-aligned page number ---- */
                page.Footer()
                    .PaddingTop(12)
                    .Row(row =>
                    {
                        // Each footer line takes an equal relative column, plus one more for the
                        // page number, so three lines each get a quarter of the width.
                        foreach (var line in footer)
                            row.RelativeItem().Text(line).FontSize(7).FontColor(Colors.Grey.Darken1);

                        row.RelativeItem().AlignRight().Text(text =>
                        {
                            text.DefaultTextStyle(style => style.FontSize(7).FontColor(Colors.Grey.Darken1));
                            text.CurrentPageNumber();
                            text.Span(" / ");
                            text.TotalPages();
                        });
                    });
            });
        });

        // The position is reset so the caller reads from the start; the stream is returned open
        // and not disposed here.
        MemoryStream stream = new();
        document.GeneratePdf(stream);
        stream.Position = 0;

        return stream;
    }

    static void Add(ColumnDescriptor column, ReportBlock block, CultureInfo culture)
    {
        // A block of any type not matched below adds nothing to the column.
        switch (block)
        {
            case SectionBlock section:
                // Each section asks for 140 points of remaining space before it starts, then
                // recurses so nested blocks render inside its own column.
                column.Item().Element(Breaks.Section).PaddingBottom(14).Column(inner =>
                {
                    inner.Spacing(6);

                    foreach (var child in section.Blocks)
                        Add(inner, child, culture);
                });

                break;

            // Level 1 is the largest and gets no top padding; level 4 or any other value falls to
            // 10 pt with 12 pt above.
            case HeadingBlock heading:
                (float size, float above) = heading.Level switch
                {
                    1 => (20f, 0f),
                    2 => (14f, 10f),
                    3 => (11f, 8f),
                    _ => (10f, 12f)
                };

                column.Item().PaddingTop(above).Text(heading.Text).FontSize(size).Bold();
                break;

            case ParagraphBlock paragraph:
                column.Item().PaddingBottom(3).Text(paragraph.Text);
                break;

            // Each row adds a property cell and then a value cell, so the two equal columns fill
            // left to right, one pair per line.
            case KeyValueBlock key:
                column.Item().Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn();
                        columns.RelativeColumn();
                    });

                    foreach ((string property, string value) in key.Rows)
                    {
                        table.Cell().Element(KeyValueCell).Text(property);
                        table.Cell().Element(KeyValueCell).Text(value);
                    }
                });

                break;

            case ImageBlock image:
                // The percentage is clamped to 10..100: 50 gives 26.7 × 50 / 100 = 13.35 cm, 5
                // becomes 10 and gives 2.67 cm, 150 becomes 100 and gives the full 26.7 cm.
                float widthCm = ContentWidthCm * Math.Clamp(image.ScalePercent, 10, 100) / 100f;
                
                // ShowEntire keeps the image and its caption together, moving them to the next
                // page when they do not fit.
                column.Item().Element(Breaks.Chart).Column(inner =>
                {
                    inner.Spacing(4);

                    inner.Item()
                         .MaxHeight(14, Unit.Centimetre)
                         .AlignCenter()
                         .Width(widthCm, Unit.Centimetre)
                         .AlignCenter()
                         .Image(image.Bytes)
                         .FitArea()
                         .WithRasterDpi(300);

                    if (!string.IsNullOrWhiteSpace(image.Caption))
                        inner.Item().AlignCenter().Text(image.Caption).Italic().FontSize(8);
                });

                break;
            
            case TableBlock table:
                column.Item().Element(Breaks.Table).Column(inner =>
                {
                    inner.Spacing(4);

                    if (table.Title is not null)
                        inner.Item().PaddingTop(4).Text(table.Title).FontSize(9.5f).Bold();

                    // Resolves to the TableResult overload below, which draws the grid under the
                    // title.
                    Add(inner, table.Table, culture);
                });
                break;

            case ChartBlock chart:
                column.Item().Element(Breaks.Chart).Column(inner =>
                {
                    inner.Spacing(4);

                    if (chart.Title is not null)
                        inner.Item().PaddingTop(4).Text(chart.Title).FontSize(9.5f).Bold();

                    // The chart is capped at 12.5 cm high and FitArea scales it into the available
                    // box while keeping its aspect ratio.
                    inner.Item().AlignCenter().MaxHeight(12.5f, Unit.Centimetre).Image(chart.Png).FitArea();
                });
                break;
        }
    }

    /// <summary>The result grid.</summary>
    static void Add(ColumnDescriptor column, TableResult result, CultureInfo culture)
    {
        // With no columns no grid is drawn, though a table title added by the caller still
        // appears.
        if (result.Columns.Count == 0)
            return;

        column.Item().Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // Text columns get twice the share of others: one text and two numeric columns
                // split the width 50%, 25%, 25%.
                foreach (ResultColumn rc in result.Columns)
                    columns.RelativeColumn(rc.Kind == ColumnKind.Text ? 2 : 1);
            });

            table.Header(header =>
            {
                foreach (ResultColumn rc in result.Columns)
                    header.Cell().BorderBottom(1).BorderColor(Colors.Grey.Darken1).Padding(3).AlignRight(rc.Kind != ColumnKind.Text)
                          .Text(rc.Header).Bold();
            });

            foreach (object?[] row in result.Rows)
                for (int index = 0; index < result.Columns.Count; index++)
                {
                    // Rows shorter than the column list get empty cells; values beyond the column
                    // count are ignored.
                    string text = Format(index < row.Length ? row[index] : null, result.Columns[index].Kind, culture);

                    table.Cell().BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).Padding(3).AlignRight(result.Columns[index].Kind != ColumnKind.Text)
                         .Text(text);
                }
        });
    }

    /// <summary>Numbers are right-aligned; dates too.</summary>
    static IContainer AlignRight(this IContainer cell, bool numeric) => numeric ? cell.AlignRight() : cell;

    /// <summary>
    /// Decimals outside text columns use N0, so 1234.56 in en-US prints "1,235"; ints in Year
    /// columns skip grouping, so 1999 does not become "1,999"; decimals in text columns fall
    /// through to the culture's default format.
    /// </summary>
    static string Format(object? cell, ColumnKind kind, CultureInfo culture) => cell switch
    {
        decimal number when kind != ColumnKind.Text => number.ToString("N0", culture),
        int integer when kind == ColumnKind.Year => integer.ToString(culture),
        int integer => integer.ToString("N0", culture),
        null => string.Empty,
        IFormattable formattable => formattable.ToString(null, culture),
        _ => cell.ToString() ?? string.Empty
    };

    /// <summary>
    /// Unlike the result grid's bottom-only rules, key-value cells get a full border on all sides.
    /// </summary>
    internal static IContainer KeyValueCell(IContainer cell) => cell.Border(0.5f).BorderColor(Colors.Grey.Lighten2).Padding(3);
    
    private static class Breaks
    {
        /// <summary>
        /// If fewer than 140 points remain on the page, the section starts on the next page
        /// instead.
        /// </summary>
        public static IContainer Section(IContainer c) => c.EnsureSpace(140f);

        public static IContainer Chart(IContainer c) => c.ShowEntire();
        
        public static IContainer Table(IContainer c) => c.EnsureSpace(110f); 
    }
}
