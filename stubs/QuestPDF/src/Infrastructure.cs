// A stand-in for QuestPDF (not served by the package registry): only the members 014_PdfMaker calls.
// The layout and rendering are handed on to MigraDocCore + PdfSharpCore (see Rendering/MigraDocLayout.cs).
namespace QuestPDF
{
    using QuestPDF.Infrastructure;

    /// <summary>Stand-in for QuestPDF.Settings: a plain setting, nothing is checked.</summary>
    public static class Settings
    {
        public static LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    /// <summary>Stand-in for QuestPDF's licence kinds (only the one the callers name).</summary>
    public enum LicenseType
    {
        Professional
    }

    /// <summary>Stand-in for QuestPDF's length units.</summary>
    public enum Unit
    {
        Point,
        Centimetre,
        Millimetre,
        Inch
    }

    internal static class UnitExtensions
    {
        public static float ToPoints(this float value, Unit unit) => unit switch
        {
            Unit.Centimetre => value * 72f / 2.54f,
            Unit.Millimetre => value * 72f / 25.4f,
            Unit.Inch => value * 72f,
            _ => value
        };
    }

    /// <summary>Stand-in for QuestPDF's slot that takes one child element.</summary>
    public interface IContainer
    {
    }

    /// <summary>Stand-in for QuestPDF's document container: a document is a list of page sets.</summary>
    public interface IDocumentContainer
    {
        void Page(Action<QuestPDF.Fluent.PageDescriptor> handler);
    }

    /// <summary>Stand-in for QuestPDF's TextStyle; unset values fall back to the enclosing style.</summary>
    public sealed record TextStyle
    {
        internal float? Size { get; init; }
        internal string? Color { get; init; }
        internal bool? IsBold { get; init; }
        internal bool? IsItalic { get; init; }

        internal static readonly TextStyle Default = new();

        /// <summary>This style with the values set in <paramref name="over"/> taking precedence.</summary>
        internal TextStyle Under(TextStyle over) => new()
        {
            Size = over.Size ?? Size,
            Color = over.Color ?? Color,
            IsBold = over.IsBold ?? IsBold,
            IsItalic = over.IsItalic ?? IsItalic
        };
    }
}
