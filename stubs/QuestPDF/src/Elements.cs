// A stand-in for QuestPDF (not served by the package registry): the element tree the fluent calls build.
// Each container holds one child; modifiers wrap the rest of the chain. Rendering/MigraDocLayout.cs lays it out.
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

internal abstract class Element
{
}

/// <summary>A slot with at most one child; the modifiers below are slots that also carry a setting.</summary>
internal class Container : Element, IContainer
{
    public Element? Child { get; set; }

    public T Set<T>(T child) where T : Element
    {
        Child = child;
        return child;
    }
}

internal sealed class PaddingNode : Container
{
    public float Left, Top, Right, Bottom;
}

internal sealed class BorderNode : Container
{
    public float Left, Top, Right, Bottom;
    public string Color = "#000000";
}

internal enum HorizontalAlignment { Left, Center, Right }

internal sealed class AlignmentNode : Container
{
    public HorizontalAlignment Alignment;
}

internal sealed class SizeNode : Container
{
    public float? Width, Height, MaxHeight;
}

/// <summary>Start on a new page when less than <see cref="MinHeight"/> is left.</summary>
internal sealed class EnsureSpaceNode : Container
{
    public float MinHeight;
}

/// <summary>Keep the child whole on one page.</summary>
internal sealed class ShowEntireNode : Container
{
}

internal enum SpanKind { Text, PageNumber, TotalPages }

internal sealed record TextSpan(SpanKind Kind, string Text);

internal sealed class TextElement : Element
{
    public TextStyle Style = TextStyle.Default;
    public readonly List<TextSpan> Spans = [];
}

internal enum ImageScaling { FitWidth, FitHeight, FitArea }

internal sealed class ImageElement : Element
{
    public required byte[] Bytes { get; init; }
    public ImageScaling Scaling = ImageScaling.FitWidth;
    public int? RasterDpi;
}

internal sealed class ColumnElement : Element
{
    public float Spacing;
    public readonly List<Container> Items = [];
}

internal sealed class RowElement : Element
{
    public readonly List<(float Size, Container Item)> Items = [];
}

internal sealed class TableElement : Element
{
    public readonly List<float> Columns = [];
    public readonly List<Container> HeaderCells = [];
    public readonly List<Container> Cells = [];
}
