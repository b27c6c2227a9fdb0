// A stand-in for QuestPDF (not served by the package registry): lays the element tree the fluent calls built out
// as a MigraDocCore document and renders it with PdfSharpCore. Paging, the repeated table header and the
// "page / total" fields are MigraDoc's. ShowEntire becomes keep-together / keep-with-next; EnsureSpace becomes a
// page break where a laid-out pass shows too little room left (see BreakWhereSpaceIsShort).
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Fonts;
using PdfSharpCore.Utils;
using QuestPDF.Elements;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using MigraDocument = MigraDocCore.DocumentObjectModel.Document;
using PageDescriptor = QuestPDF.Fluent.PageDescriptor;
using Picture = SixLabors.ImageSharp.Image;
using TextStyle = QuestPDF.Infrastructure.TextStyle;

namespace QuestPDF.Rendering;

internal static class MigraDocLayout
{
    /// <summary>Line height of DejaVu Sans (ascent + descent) as a share of the font size, for height estimates.</summary>
    private const float LineFactor = 1.17f;

    /// <summary>Average advance of a character as a share of the font size, for line-count estimates.</summary>
    private const float CharFactor = 0.56f;

    /// <summary>QuestPDF's defaults where a style leaves a value unset.</summary>
    private static readonly TextStyle Defaults = new() { Size = 12, Color = "#000000", IsBold = false, IsItalic = false };

    static MigraDocLayout()
    {
        try
        {
            GlobalFontSettings.FontResolver = SystemFontResolver.Instance;
        }
        catch (InvalidOperationException)
        {
            // PdfSharpCore already resolved fonts with another resolver in this process; that one stays.
        }

        ImageSource.ImageSourceImpl ??= new ImageSharpImageSource<Rgba32>();
    }

    public static void Render(IReadOnlyList<PageDescriptor> pages, Stream stream)
    {
        MigraDocument document = new();
        document.Styles[StyleNames.Normal].Font.Name = SystemFontResolver.Family;

        List<SpaceMarker> markers = [];

        foreach (PageDescriptor page in pages)
            AddSection(document, page, markers);

        BreakWhereSpaceIsShort(document, markers);

        PdfDocumentRenderer renderer = new(true) { Document = document };
        renderer.RenderDocument();
        renderer.PdfDocument.Save(stream, false);
    }

    private static void AddSection(MigraDocument document, PageDescriptor page, List<SpaceMarker> spaceMarkers)
    {
        Section section = document.AddSection();
        TextStyle style = Defaults.Under(page.TextStyle);
        float width = page.PageSize.Width - page.MarginLeft - page.MarginRight;

        List<SpaceMarker> markers = [];
        List<Block> header = Layout(page.HeaderSlot, new Context(width, style, markers));
        EmitWrapped(section.Headers.Primary.Elements, header, width);

        List<Block> footer = Layout(page.FooterSlot, new Context(width, style, markers));
        EmitWrapped(section.Footers.Primary.Elements, footer, width);

        // The content's own outer padding applies on every page: it widens the margins.
        Element? content = page.ContentSlot.Child;
        float left = 0, top = 0, right = 0, bottom = 0;

        while (content is PaddingNode padding)
        {
            (left, top, right, bottom) = (left + padding.Left, top + padding.Top, right + padding.Right, bottom + padding.Bottom);
            content = padding.Child;
        }

        Emit(section.Elements, Layout(content, new Context(width - left - right, style, markers)));

        PageSetup setup = section.PageSetup;
        setup.PageWidth = Pt(page.PageSize.Width);
        setup.PageHeight = Pt(page.PageSize.Height);
        setup.LeftMargin = Pt(page.MarginLeft + left);
        setup.RightMargin = Pt(page.MarginRight + right);
        setup.HeaderDistance = Pt(page.MarginTop);
        setup.TopMargin = Pt(page.MarginTop + Height(header) + top);
        setup.FooterDistance = Pt(page.MarginBottom);
        setup.BottomMargin = Pt(page.MarginBottom + Height(footer) + bottom);

        spaceMarkers.AddRange(markers.Select(marker => marker with { Section = section }));
    }

    /// <summary>What the slots above an element set: room, style, padding, border, alignment, size.</summary>
    private sealed class Context(float width, TextStyle style, List<SpaceMarker> markers)
    {
        public float Width = width;
        public TextStyle Style = style;
        public readonly List<SpaceMarker> Markers = markers;

        /// <summary>The table cell whose own slot chain this is: borders go to the cell.</summary>
        public Cell? Cell;

        public float OuterLeft, OuterTop, OuterRight, OuterBottom; // padding outside a border (or with none)
        public float InnerLeft, InnerTop, InnerRight, InnerBottom; // padding inside a border or a cell
        public BorderNode? Border;
        public HorizontalAlignment? Alignment;
        public float? Height, MaxHeight;

        public Context Clone() => (Context)MemberwiseClone();

        /// <summary>For the children of a column, row or table: the room and style, none of the decoration.</summary>
        public Context Fresh(float? width = null, Cell? cell = null) => new(width ?? Width, Style, Markers) { Cell = cell };
    }

    /// <summary>An EnsureSpace: the paragraph it starts with, the object it ends with, and the room it needs.</summary>
    private sealed record SpaceMarker(Section Section, Paragraph First, DocumentObject Last, float MinHeight);

    /// <summary>One laid-out paragraph or table, with the spacing and paging hints still to apply.</summary>
    private sealed class Block(DocumentObject item, float height)
    {
        public readonly DocumentObject Item = item;
        public readonly float Height = height; // estimated, without Before/After
        public float Before, After, IndentLeft, IndentRight;
        public float Framing; // border and its distance, drawn inside the paragraph
        public HorizontalAlignment? Alignment;
        public bool KeepWithNext, KeepTogether;
        public float[] RowHeights = [];
        public int HeadingRows;
    }

    private static List<Block> Layout(Element? element, Context context)
    {
        Context inner = context.Clone();

        switch (element)
        {
            case PaddingNode padding:
                if (context.Border is null && context.Cell is null)
                    (inner.OuterLeft, inner.OuterTop, inner.OuterRight, inner.OuterBottom) =
                        (inner.OuterLeft + padding.Left, inner.OuterTop + padding.Top, inner.OuterRight + padding.Right, inner.OuterBottom + padding.Bottom);
                else
                    (inner.InnerLeft, inner.InnerTop, inner.InnerRight, inner.InnerBottom) =
                        (inner.InnerLeft + padding.Left, inner.InnerTop + padding.Top, inner.InnerRight + padding.Right, inner.InnerBottom + padding.Bottom);

                inner.Width -= padding.Left + padding.Right;
                return Layout(padding.Child, inner);

            case BorderNode border:
                if (context.Cell is { } cell)
                    SetBorders(cell.Borders, border);
                else
                    inner.Border = border;

                inner.Width -= border.Left + border.Right;
                return Layout(border.Child, inner);

            case AlignmentNode alignment:
                inner.Alignment = alignment.Alignment;
                return Layout(alignment.Child, inner);

            case SizeNode size:
                if (size.Width is { } width)
                    inner.Width = Math.Min(width, inner.Width);
                if (size.Height is { } height)
                    inner.Height = height;
                if (size.MaxHeight is { } maxHeight)
                    inner.MaxHeight = Math.Min(maxHeight, inner.MaxHeight ?? maxHeight);

                return Layout(size.Child, inner);

            case EnsureSpaceNode ensureSpace:
                List<Block> kept = Layout(ensureSpace.Child, context);
                KeepSpace(kept, ensureSpace.MinHeight, context.Markers);
                return kept;

            case ShowEntireNode showEntire:
                List<Block> whole = Layout(showEntire.Child, context);
                KeepWhole(whole);
                return whole;

            case Container container:
                return Layout(container.Child, context);

            case TextElement text:
                return Decorate([Text(text, context)], context);

            case ImageElement image:
                return Decorate([Image(image, context)], context);

            case ColumnElement column:
                return Decorate(Column(column, context), context);

            case RowElement row:
                return Decorate([Row(row, context)], context);

            case TableElement table:
                return table.Columns.Count == 0 ? [] : Decorate([Table(table, context)], context);

            default:
                return [];
        }
    }

    /// <summary>Applies the padding, border and alignment the slots above set to what their content became.</summary>
    private static List<Block> Decorate(List<Block> blocks, Context context)
    {
        if (blocks.Count == 0)
            return blocks;

        float top = context.OuterTop + context.InnerTop, bottom = context.OuterBottom + context.InnerBottom;

        if (context is { Border: { } border, Cell: null } && blocks is [{ Item: Paragraph paragraph } single])
        {
            // A border around one paragraph, with the inner padding between it and the content.
            Borders borders = paragraph.Format.Borders;
            SetBorders(borders, border);
            borders.DistanceFromTop = Pt(context.InnerTop);
            borders.DistanceFromBottom = Pt(context.InnerBottom);
            borders.DistanceFromLeft = Pt(context.InnerLeft);
            borders.DistanceFromRight = Pt(context.InnerRight);
            (top, bottom) = (context.OuterTop, context.OuterBottom);
            single.Framing = border.Top + border.Bottom + context.InnerTop + context.InnerBottom;
        }

        blocks[0].Before += top;
        blocks[^1].After += bottom;

        foreach (Block block in blocks)
        {
            block.IndentLeft += context.OuterLeft + context.InnerLeft;
            block.IndentRight += context.OuterRight + context.InnerRight;
            block.Alignment ??= context.Alignment;
        }

        return blocks;
    }

    private static Block Text(TextElement text, Context context)
    {
        TextStyle style = context.Style.Under(text.Style);
        Paragraph paragraph = new();
        SetFont(paragraph.Format.Font, style);

        System.Text.StringBuilder plain = new();

        foreach (TextSpan span in text.Spans)
            switch (span.Kind)
            {
                case SpanKind.PageNumber:
                    paragraph.AddPageField();
                    plain.Append("00");
                    break;

                case SpanKind.TotalPages:
                    paragraph.AddNumPagesField();
                    plain.Append("00");
                    break;

                default:
                    string[] lines = span.Text.Replace("\r\n", "\n").Split('\n');

                    for (int index = 0; index < lines.Length; index++)
                    {
                        if (index > 0)
                            paragraph.AddLineBreak();
                        if (lines[index].Length > 0)
                            paragraph.AddText(lines[index]);
                    }

                    plain.Append(span.Text);
                    break;
            }

        float size = style.Size!.Value;
        float perLine = Math.Max(1, context.Width / (size * CharFactor * (style.IsBold == true ? 1.1f : 1f)));
        int count = plain.ToString().Split('\n').Sum(line => Math.Max(1, (int)Math.Ceiling(line.Length / perLine)));

        return new Block(paragraph, count * size * LineFactor);
    }

    private static Block Image(ImageElement image, Context context)
    {
        SixLabors.ImageSharp.IImageInfo info = Picture.Identify(image.Bytes)
            ?? throw new ArgumentException("The image data is not in a known format.");

        float aspect = info.Width / (float)info.Height;
        float room = context.Height ?? context.MaxHeight ?? float.MaxValue;
        (float width, float height) = (context.Width, context.Width / aspect);

        if (image.Scaling == ImageScaling.FitHeight)
        {
            height = room < float.MaxValue ? room : info.Height * 0.75f;
            width = height * aspect;
        }

        if (width > context.Width || (image.Scaling != ImageScaling.FitWidth && height > room))
        {
            (width, height) = (context.Width, context.Width / aspect);
            if (height > room)
                (width, height) = (room * aspect, room);
        }

        byte[] bytes = image.RasterDpi is { } dpi ? Downsample(image.Bytes, info.Width, width, dpi) : image.Bytes;

        Paragraph paragraph = new();
        paragraph.Format.Font.Size = 1; // the line is as high as the picture
        var shape = paragraph.AddImage(ImageSource.FromBinary($"{Guid.NewGuid():N}.png", () => bytes));
        shape.LockAspectRatio = false;
        shape.Width = Pt(width);
        shape.Height = Pt(height);

        return new Block(paragraph, height) { KeepTogether = true };
    }

    /// <summary>No more pixels than <paramref name="dpi"/> needs at the printed width.</summary>
    private static byte[] Downsample(byte[] bytes, int pixelWidth, float widthPoints, int dpi)
    {
        int wanted = (int)Math.Ceiling(widthPoints / 72f * dpi);

        if (pixelWidth <= wanted)
            return bytes;

        using Picture picture = Picture.Load(bytes);
        picture.Mutate(operation => operation.Resize(wanted, 0));

        using MemoryStream stream = new();
        picture.Save(stream, new SixLabors.ImageSharp.Formats.Png.PngEncoder());
        return stream.ToArray();
    }

    private static List<Block> Column(ColumnElement column, Context context)
    {
        List<Block> all = [];

        foreach (Container item in column.Items)
        {
            List<Block> blocks = Layout(item, context.Fresh());

            if (blocks.Count == 0)
                continue;

            if (all.Count > 0)
                blocks[0].Before += column.Spacing;

            all.AddRange(blocks);
        }

        return all;
    }

    private static Block Row(RowElement row, Context context)
    {
        float total = row.Items.Sum(item => item.Size);
        Table table = NewTable(row.Items.Select(item => item.Size / total * context.Width));
        Row line = table.AddRow();
        float height = 0;

        for (int index = 0; index < row.Items.Count; index++)
        {
            Cell cell = line.Cells[index];
            List<Block> blocks = Layout(row.Items[index].Item, context.Fresh((float)table.Columns[index].Width.Point, cell));
            Emit(cell.Elements, blocks);
            height = Math.Max(height, Height(blocks));
        }

        return new Block(table, height) { RowHeights = [height] };
    }

    private static Block Table(TableElement definition, Context context)
    {
        float total = definition.Columns.Sum();
        float[] widths = definition.Columns.Select(column => column / total * context.Width).ToArray();
        Table table = NewTable(widths);
        List<float> heights = [];

        AddCells(definition.HeaderCells, heading: true);
        AddCells(definition.Cells, heading: false);

        int headingRows = (definition.HeaderCells.Count + widths.Length - 1) / widths.Length;
        return new Block(table, heights.Sum()) { RowHeights = heights.ToArray(), HeadingRows = headingRows };

        // Cells are placed left to right, a new row when the last one is full; header rows repeat on each page.
        void AddCells(List<Container> cells, bool heading)
        {
            Row? row = null;

            for (int index = 0; index < cells.Count; index++)
            {
                int column = index % widths.Length;

                if (column == 0)
                {
                    row = table.AddRow();
                    row.HeadingFormat = heading;
                    heights.Add(0);
                }

                Cell cell = row!.Cells[column];
                List<Block> blocks = Layout(cells[index], context.Fresh(widths[column], cell));
                Emit(cell.Elements, blocks);
                heights[^1] = Math.Max(heights[^1], Height(blocks));
            }
        }
    }

    private static Table NewTable(IEnumerable<float> widths)
    {
        Table table = new() { LeftPadding = 0, RightPadding = 0, TopPadding = 0, BottomPadding = 0 };

        foreach (float width in widths)
            table.AddColumn(Pt(width));

        return table;
    }

    /// <summary>Marks where an EnsureSpace starts and ends; <see cref="BreakWhereSpaceIsShort"/> acts on it once laid out.</summary>
    private static void KeepSpace(List<Block> blocks, float minHeight, List<SpaceMarker> markers)
    {
        if (blocks.Count == 0)
            return;

        if (blocks[0].Item is not Paragraph)
            blocks.Insert(0, new Block(Spacer(0.1f, true), 0));

        markers.Add(new SpaceMarker(null!, (Paragraph)blocks[0].Item, blocks[^1].Item, minHeight));
    }

    /// <summary>
    /// QuestPDF's EnsureSpace: content that does not fit where it starts moves to a new page when less than the room it
    /// asks for is left there. MigraDoc has no such rule, so the document is laid out, the first such place gets a page
    /// break, and the layout is done again until every place is settled.
    /// </summary>
    private static void BreakWhereSpaceIsShort(MigraDocument document, List<SpaceMarker> markers)
    {
        List<SpaceMarker> open = [.. markers];

        while (open.Count > 0)
        {
            DocumentRenderer renderer = new(document);
            renderer.PrepareDocument();

            Dictionary<DocumentObject, (int Page, double Top, bool FirstOnPage)> starts = new(ReferenceEqualityComparer.Instance);
            Dictionary<DocumentObject, int> endPages = new(ReferenceEqualityComparer.Instance);

            for (int page = 1; page <= renderer.FormattedDocument.PageCount; page++)
            {
                RenderInfo[] infos = renderer.GetRenderInfoFromPage(page);

                for (int index = 0; index < infos.Length; index++)
                {
                    DocumentObject item = infos[index].DocumentObject;
                    starts.TryAdd(item, (page, infos[index].LayoutInfo.ContentArea.Y.Point, index == 0));
                    endPages[item] = page;
                }
            }

            // In reading order: a break moves only what follows it, so what comes before is settled.
            List<(SpaceMarker Marker, (int Page, double Top, bool FirstOnPage) Start)> placed = open
                .Where(marker => starts.ContainsKey(marker.First))
                .Select(marker => (marker, starts[marker.First]))
                .OrderBy(entry => entry.Item2.Page).ThenBy(entry => entry.Item2.Top)
                .ToList();

            int late = placed.FindIndex(entry =>
                !entry.Start.FirstOnPage &&
                endPages.GetValueOrDefault(entry.Marker.Last, entry.Start.Page) != entry.Start.Page &&
                Bottom(entry.Marker.Section) - entry.Start.Top < entry.Marker.MinHeight);

            if (late < 0)
                return;

            placed[late].Marker.First.Format.PageBreakBefore = true;
            open = placed.Skip(late + 1).Where(entry => entry.Start != placed[late].Start).Select(entry => entry.Marker).ToList();
        }
    }

    private static double Bottom(Section section) => section.PageSetup.PageHeight.Point - section.PageSetup.BottomMargin.Point;

    /// <summary>Keeps the first <paramref name="rows"/> rows on one page. MigraDoc counts the rows a heading row keeps
    /// with as part of the repeated heading, so the hint goes on the first body row (the heading stays with it).</summary>
    private static void KeepRows(Table table, int headingRows, int rows)
    {
        if (rows - headingRows > 1)
            table.Rows[headingRows].KeepWith = Math.Max(table.Rows[headingRows].KeepWith, rows - headingRows - 1);
    }

    private static void KeepWhole(List<Block> blocks)
    {
        for (int index = 0; index < blocks.Count; index++)
        {
            blocks[index].KeepTogether = true;
            blocks[index].KeepWithNext |= index < blocks.Count - 1;

            if (blocks[index].Item is Table table)
                KeepRows(table, blocks[index].HeadingRows, table.Rows.Count);
        }
    }

    /// <summary>Adds the blocks to a MigraDoc body, header, footer or cell; gaps next to tables go to a neighbour paragraph.</summary>
    private static void Emit(DocumentElements target, List<Block> blocks)
    {
        float pending = 0;
        Paragraph? previous = null;
        float previousAfter = 0;

        foreach (Block block in blocks)
        {
            switch (block.Item)
            {
                case Paragraph paragraph:
                    ParagraphFormat format = paragraph.Format;
                    format.SpaceBefore = Pt(pending + block.Before);
                    format.SpaceAfter = Pt(block.After);
                    format.LeftIndent = Pt(block.IndentLeft);
                    format.RightIndent = Pt(block.IndentRight);
                    format.Alignment = ToAlignment(block.Alignment);
                    format.KeepWithNext = block.KeepWithNext;
                    format.KeepTogether = block.KeepTogether;
                    target.Add(paragraph);
                    (previous, previousAfter, pending) = (paragraph, block.After, 0);
                    break;

                case Table table:
                    float gap = pending + block.Before;

                    if (gap > 0 && previous is not null)
                        previous.Format.SpaceAfter = Pt(previousAfter + gap);
                    else if (gap > 0)
                        target.Add(Spacer(gap, block.KeepWithNext));

                    table.Rows.LeftIndent = Pt(block.IndentLeft);
                    if (block.Alignment is HorizontalAlignment.Center or HorizontalAlignment.Right)
                        table.Rows.Alignment = block.Alignment == HorizontalAlignment.Center ? RowAlignment.Center : RowAlignment.Right;

                    target.Add(table);
                    (previous, pending) = (null, block.After);
                    break;
            }
        }

        if (pending > 0)
            target.Add(Spacer(pending, false));
    }

    /// <summary>
    /// For a header or footer: MigraDocCore draws every element of one at the same height, so the blocks go into the
    /// single cell of a table, where they are laid out one below the other.
    /// </summary>
    private static void EmitWrapped(DocumentElements target, List<Block> blocks, float width)
    {
        if (blocks.Count == 0)
            return;

        Table wrapper = NewTable([width]);
        Emit(wrapper.AddRow().Cells[0].Elements, blocks);
        target.Add(wrapper);
    }

    private static Paragraph Spacer(float height, bool keepWithNext)
    {
        Paragraph spacer = new();
        spacer.Format.Font.Size = 1;
        spacer.Format.LineSpacingRule = LineSpacingRule.Exactly;
        spacer.Format.LineSpacing = Pt(height);
        spacer.Format.KeepWithNext = keepWithNext;
        return spacer;
    }

    private static float Height(List<Block> blocks) => blocks.Sum(block => block.Before + block.Framing + block.Height + block.After);

    private static void SetFont(Font font, TextStyle style)
    {
        font.Name = SystemFontResolver.Family;
        font.Size = style.Size!.Value;
        font.Bold = style.IsBold == true;
        font.Italic = style.IsItalic == true;
        font.Color = ToColor(style.Color!);
    }

    private static void SetBorders(Borders borders, BorderNode border)
    {
        Color color = ToColor(border.Color);

        foreach ((Border side, float width) in new[] { (borders.Left, border.Left), (borders.Top, border.Top), (borders.Right, border.Right), (borders.Bottom, border.Bottom) })
        {
            if (width <= 0)
                continue;

            side.Width = Pt(width);
            side.Color = color;
        }
    }

    private static ParagraphAlignment ToAlignment(HorizontalAlignment? alignment) => alignment switch
    {
        HorizontalAlignment.Center => ParagraphAlignment.Center,
        HorizontalAlignment.Right => ParagraphAlignment.Right,
        _ => ParagraphAlignment.Left
    };

    /// <summary>"#RRGGBB" (or "#AARRGGBB") to a MigraDoc colour.</summary>
    private static Color ToColor(string hex)
    {
        string digits = hex.TrimStart('#');
        uint value = Convert.ToUInt32(digits, 16);
        return digits.Length == 8
            ? new Color((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value)
            : new Color((byte)(value >> 16), (byte)(value >> 8), (byte)value);
    }

    private static MigraDocCore.DocumentObjectModel.Unit Pt(float points) => MigraDocCore.DocumentObjectModel.Unit.FromPoint(points);
}
