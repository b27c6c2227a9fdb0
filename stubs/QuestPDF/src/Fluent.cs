// A stand-in for QuestPDF (not served by the package registry): the fluent members 014_PdfMaker calls,
// written from those calls. They build an element tree; Document.GeneratePdf hands it to MigraDocCore + PdfSharpCore.
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using QuestPDF.Rendering;

namespace QuestPDF.Fluent;

/// <summary>Stand-in for QuestPDF's Document.</summary>
public sealed class Document : IDocumentContainer
{
    private readonly Action<IDocumentContainer> _content;
    private readonly List<PageDescriptor> _pages = [];

    private Document(Action<IDocumentContainer> content) => _content = content;

    public static Document Create(Action<IDocumentContainer> handler) => new(handler);

    void IDocumentContainer.Page(Action<PageDescriptor> handler)
    {
        PageDescriptor page = new();
        handler(page);
        _pages.Add(page);
    }

    public void GeneratePdf(Stream stream)
    {
        _pages.Clear();
        _content(this);
        MigraDocLayout.Render(_pages, stream);
    }
}

/// <summary>Stand-in for QuestPDF's page set: size, margins, default text style and the three slots.</summary>
public sealed class PageDescriptor
{
    internal PageSize PageSize = PageSizes.A4;
    internal float MarginLeft, MarginTop, MarginRight, MarginBottom;
    internal TextStyle TextStyle = TextStyle.Default;
    internal readonly Container HeaderSlot = new(), ContentSlot = new(), FooterSlot = new();

    public void Size(PageSize pageSize) => PageSize = pageSize;

    public void Margin(float value, Unit unit = Unit.Point) =>
        MarginLeft = MarginTop = MarginRight = MarginBottom = value.ToPoints(unit);

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => TextStyle = handler(TextStyle);

    public IContainer Header() => HeaderSlot;
    public IContainer Content() => ContentSlot;
    public IContainer Footer() => FooterSlot;
}

/// <summary>Stand-in for QuestPDF's vertical stack.</summary>
public sealed class ColumnDescriptor
{
    internal readonly ColumnElement Column = new();

    public void Spacing(float value, Unit unit = Unit.Point) => Column.Spacing = value.ToPoints(unit);

    public IContainer Item()
    {
        Container item = new();
        Column.Items.Add(item);
        return item;
    }
}

/// <summary>Stand-in for QuestPDF's horizontal row of relatively sized items.</summary>
public sealed class RowDescriptor
{
    internal readonly RowElement Row = new();

    public IContainer RelativeItem(float size = 1)
    {
        Container item = new();
        Row.Items.Add((size, item));
        return item;
    }
}

/// <summary>Stand-in for QuestPDF's table: relative columns, a header repeated on each page, cells placed row by row.</summary>
public sealed class TableDescriptor
{
    internal readonly TableElement Table = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(Table));

    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(Table.HeaderCells));

    public IContainer Cell()
    {
        Container cell = new();
        Table.Cells.Add(cell);
        return cell;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly TableElement _table;

    internal TableColumnsDefinitionDescriptor(TableElement table) => _table = table;

    public void RelativeColumn(float width = 1) => _table.Columns.Add(width);
}

public sealed class TableCellDescriptor
{
    private readonly List<Container> _cells;

    internal TableCellDescriptor(List<Container> cells) => _cells = cells;

    public IContainer Cell()
    {
        Container cell = new();
        _cells.Add(cell);
        return cell;
    }
}

/// <summary>Stand-in for QuestPDF's rich text: spans and page-number fields.</summary>
public sealed class TextDescriptor
{
    internal readonly TextElement Text = new();

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Text.Style = handler(Text.Style);

    public void Span(string? text) => Text.Spans.Add(new TextSpan(SpanKind.Text, text ?? string.Empty));

    public void CurrentPageNumber() => Text.Spans.Add(new TextSpan(SpanKind.PageNumber, string.Empty));

    public void TotalPages() => Text.Spans.Add(new TextSpan(SpanKind.TotalPages, string.Empty));
}

/// <summary>Stand-in for QuestPDF's single-style text block.</summary>
public sealed class TextBlockDescriptor
{
    private readonly TextElement _text;

    internal TextBlockDescriptor(TextElement text) => _text = text;

    public TextBlockDescriptor FontSize(float value) { _text.Style = _text.Style with { Size = value }; return this; }
    public TextBlockDescriptor FontColor(string color) { _text.Style = _text.Style with { Color = color }; return this; }
    public TextBlockDescriptor Bold() { _text.Style = _text.Style with { IsBold = true }; return this; }
    public TextBlockDescriptor Italic() { _text.Style = _text.Style with { IsItalic = true }; return this; }
}

/// <summary>Stand-in for QuestPDF's image scaling choices.</summary>
public sealed class ImageDescriptor
{
    private readonly ImageElement _image;

    internal ImageDescriptor(ImageElement image) => _image = image;

    public ImageDescriptor FitHeight() { _image.Scaling = ImageScaling.FitHeight; return this; }
    public ImageDescriptor FitArea() { _image.Scaling = ImageScaling.FitArea; return this; }
    public ImageDescriptor WithRasterDpi(int dpi) { _image.RasterDpi = dpi; return this; }
}

public static class TextStyleExtensions
{
    public static TextStyle FontSize(this TextStyle style, float value) => style with { Size = value };
    public static TextStyle FontColor(this TextStyle style, string color) => style with { Color = color };
}

/// <summary>Stand-in for QuestPDF's container extensions: each wraps the rest of the chain.</summary>
public static class ContainerExtensions
{
    private static Container Slot(IContainer container) => (Container)container;

    private static IContainer Border(IContainer container, float left, float top, float right, float bottom) =>
        Slot(container).Set(new BorderNode { Left = left, Top = top, Right = right, Bottom = bottom });

    public static IContainer Border(this IContainer container, float value) => Border(container, value, value, value, value);
    public static IContainer BorderBottom(this IContainer container, float value) => Border(container, 0, 0, 0, value);

    /// <summary>Colours the border just set; on another slot it adds a colour-only border.</summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        if (container is BorderNode border)
        {
            border.Color = color;
            return border;
        }

        return Slot(container).Set(new BorderNode { Color = color });
    }

    private static IContainer Padding(IContainer container, float left, float top, float right, float bottom) =>
        Slot(container).Set(new PaddingNode { Left = left, Top = top, Right = right, Bottom = bottom });

    public static IContainer Padding(this IContainer container, float value, Unit unit = Unit.Point)
    {
        float points = value.ToPoints(unit);
        return Padding(container, points, points, points, points);
    }

    public static IContainer PaddingTop(this IContainer container, float value, Unit unit = Unit.Point) => Padding(container, 0, value.ToPoints(unit), 0, 0);
    public static IContainer PaddingBottom(this IContainer container, float value, Unit unit = Unit.Point) => Padding(container, 0, 0, 0, value.ToPoints(unit));

    public static IContainer Height(this IContainer container, float value, Unit unit = Unit.Point) => Slot(container).Set(new SizeNode { Height = value.ToPoints(unit) });
    public static IContainer Width(this IContainer container, float value, Unit unit = Unit.Point) => Slot(container).Set(new SizeNode { Width = value.ToPoints(unit) });
    public static IContainer MaxHeight(this IContainer container, float value, Unit unit = Unit.Point) => Slot(container).Set(new SizeNode { MaxHeight = value.ToPoints(unit) });

    public static IContainer AlignLeft(this IContainer container) => Slot(container).Set(new AlignmentNode { Alignment = HorizontalAlignment.Left });
    public static IContainer AlignCenter(this IContainer container) => Slot(container).Set(new AlignmentNode { Alignment = HorizontalAlignment.Center });
    public static IContainer AlignRight(this IContainer container) => Slot(container).Set(new AlignmentNode { Alignment = HorizontalAlignment.Right });

    public static IContainer EnsureSpace(this IContainer container, float minHeight = 150) => Slot(container).Set(new EnsureSpaceNode { MinHeight = minHeight });
    public static IContainer ShowEntire(this IContainer container) => Slot(container).Set(new ShowEntireNode());

    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        ColumnDescriptor descriptor = new();
        handler(descriptor);
        Slot(container).Set(descriptor.Column);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        RowDescriptor descriptor = new();
        handler(descriptor);
        Slot(container).Set(descriptor.Row);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        TableDescriptor descriptor = new();
        handler(descriptor);
        Slot(container).Set(descriptor.Table);
    }

    public static TextBlockDescriptor Text(this IContainer container, string? text)
    {
        TextElement element = Slot(container).Set(new TextElement());
        element.Spans.Add(new TextSpan(SpanKind.Text, text ?? string.Empty));
        return new TextBlockDescriptor(element);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        TextDescriptor descriptor = new();
        handler(descriptor);
        Slot(container).Set(descriptor.Text);
    }

    public static ImageDescriptor Image(this IContainer container, byte[] imageData) =>
        new(Slot(container).Set(new ImageElement { Bytes = imageData }));
}
