// A stand-in for QuestPDF (not served by the package registry): only the members 014_PdfMaker calls.
namespace QuestPDF.Helpers;

/// <summary>Stand-in for QuestPDF's page size, in points.</summary>
public sealed record PageSize(float Width, float Height)
{
    public PageSize Landscape() => new(Math.Max(Width, Height), Math.Min(Width, Height));
}

/// <summary>Stand-in for QuestPDF's named page sizes.</summary>
public static class PageSizes
{
    public static PageSize A4 => new(595.4f, 842f);
}

/// <summary>Stand-in for QuestPDF's material palette (the shades the callers use).</summary>
public static class Colors
{
    public static class Grey
    {
        public const string Darken1 = "#757575";
        public const string Lighten2 = "#E0E0E0";
    }
}
