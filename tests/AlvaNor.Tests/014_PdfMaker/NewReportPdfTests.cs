using System.Text;
using System.Text.RegularExpressions;
using LcViews;
using PdfMaker;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace AlvaNor.Tests.Pdf;

public class NewReportPdfTests
{
    [Fact]
    public void Make_LaysOutEveryBlockOverSeveralNumberedPages()
    {
        var columns = new[] { ResultColumn.Text("part", "Bygningsdel"), ResultColumn.Year("year", "År"), ResultColumn.Number("cost", "Omkostning", "kr") };
        var rows = Enumerable.Range(1, 120).Select(i => new object?[] { $"Væg {i}", 2024 + i, 1234567.89m * i }).ToList();
        ReportBlock[] blocks =
        [
            new SectionBlock([
                new HeadingBlock(1, "Levetidsomkostninger"),
                new ParagraphBlock("Resultaterne for skolen med CO₂ og æøå."),
                new KeyValueBlock([("Projekt", "Skolen"), ("Ejer", "Kommunen")]),
                new ImageBlock(Png(800, 600), "Facade", 50)
            ]),
            new SectionBlock([new TableBlock("Omkostninger", new TableResult(columns, rows))]),
            new SectionBlock([new ChartBlock("GWP over tid", Png(1200, 500))])
        ];

        using Stream stream = NewReportPdf.Make(blocks, ["10-12-2026", "Kommunen"], "da-DK", Png(600, 150), "right", "Lavet med AlvaNor");
        byte[] pdf = ((MemoryStream)stream).ToArray();

        Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
        List<string> pages = PageTexts(pdf);
        Assert.True(pages.Count >= 4, $"{pages.Count} pages");
        string all = string.Join("\n", pages);
        Assert.Contains("Levetidsomkostninger", pages[0]);
        Assert.Contains("CO₂ og æøå", all);
        Assert.Contains("Kommunen", all);
        Assert.Contains("Væg 120", all);
        Assert.Contains("2144", all);            // a year: no digit grouping
        Assert.Contains("148.148.147", all);     // 120 × 1 234 567,89 in N0, Danish
        Assert.Contains("Lavet med AlvaNor", pages[^1]);

        for (int page = 0; page < pages.Count; page++)
        {
            Assert.Contains($"{page + 1} / {pages.Count}", pages[page]);
            if (pages[page].Contains("Væg "))
                Assert.Contains("Bygningsdel", pages[page]); // the header row repeats on each page of the table
        }
    }

    [Fact]
    public void Make_FormatsWithTheInvariantCultureWhenTheLocaleIsUnknown()
    {
        var table = new TableResult([ResultColumn.Number("cost", "Omkostning")], [[1234567.89m]]);

        using Stream stream = NewReportPdf.Make([new TableBlock("T", table)], [], "??");

        Assert.Contains("1,234,568", PageTexts(((MemoryStream)stream).ToArray())[0]);
    }

    static byte[] Png(int width, int height)
    {
        using Image<Rgba32> image = new(width, height, new Rgba32(30, 100, 160));
        using MemoryStream stream = new();
        image.SaveAsPng(stream);
        return stream.ToArray();
    }

    /// <summary>The text of each page: the shown glyphs mapped back through each font's ToUnicode table.</summary>
    static List<string> PageTexts(byte[] pdf)
    {
        using PdfDocument document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.ReadOnly);
        List<string> pages = [];

        foreach (PdfPage page in document.Pages)
        {
            Dictionary<string, Dictionary<int, string>> fonts = [];
            PdfDictionary? fontTable = page.Resources.Elements.GetDictionary("/Font");

            foreach (string name in fontTable?.Elements.Keys ?? [])
                fonts[name] = ToUnicode(fontTable!.Elements.GetDictionary(name)!);

            StringBuilder text = new();
            Dictionary<int, string> font = [];
            Walk(ContentReader.ReadContent(page));
            pages.Add(Regex.Replace(text.ToString(), @"\s+", " "));

            void Walk(CSequence sequence)
            {
                foreach (CObject item in sequence)
                {
                    if (item is not COperator op)
                        continue;

                    if (op.OpCode.Name == "Tf" && op.Operands[0] is CName fontName)
                        font = fonts.GetValueOrDefault(fontName.Name, []);
                    else if (op.OpCode.Name is "Tj" or "'" && op.Operands[^1] is CString shown)
                        Show(shown);
                    else if (op.OpCode.Name == "TJ" && op.Operands[0] is CArray parts)
                        foreach (CObject part in parts)
                            if (part is CString piece)
                                Show(piece);
                            else if (part is CNumber { } gap && Convert.ToDouble(gap is CInteger i ? i.Value : ((CReal)gap).Value) < -200)
                                text.Append(' ');

                    if (op.OpCode.Name is "Td" or "TD" or "T*" or "Tm")
                        text.Append(' '); // MigraDoc places each word on its own
                }
            }

            void Show(CString shown)
            {
                string raw = shown.Value;
                for (int index = 0; index + 1 < raw.Length; index += 2)
                    text.Append(font.GetValueOrDefault((raw[index] << 8) | raw[index + 1], "?"));
            }
        }

        return pages;
    }

    static Dictionary<int, string> ToUnicode(PdfDictionary font)
    {
        Dictionary<int, string> map = [];

        if (font.Elements.GetDictionary("/ToUnicode") is not { Stream: { } stream })
            return map;

        string cmap = Encoding.ASCII.GetString(stream.UnfilteredValue);

        foreach (Match section in Regex.Matches(cmap, @"beginbfrange(.*?)endbfrange", RegexOptions.Singleline))
            foreach (Match match in Regex.Matches(section.Groups[1].Value, @"<([0-9A-Fa-f]+)>[ \t]*<([0-9A-Fa-f]+)>[ \t]*<([0-9A-Fa-f]+)>"))
            {
                int first = Convert.ToInt32(match.Groups[1].Value, 16), last = Convert.ToInt32(match.Groups[2].Value, 16);
                int code = Convert.ToInt32(match.Groups[3].Value, 16);
                for (int glyph = first; glyph <= last; glyph++)
                    map[glyph] = char.ConvertFromUtf32(code + glyph - first);
            }

        foreach (Match section in Regex.Matches(cmap, @"beginbfchar(.*?)endbfchar", RegexOptions.Singleline))
            foreach (Match match in Regex.Matches(section.Groups[1].Value, @"<([0-9A-Fa-f]+)>[ \t]*<([0-9A-Fa-f]+)>"))
                map[Convert.ToInt32(match.Groups[1].Value, 16)] = char.ConvertFromUtf32(Convert.ToInt32(match.Groups[2].Value, 16));

        return map;
    }
}
