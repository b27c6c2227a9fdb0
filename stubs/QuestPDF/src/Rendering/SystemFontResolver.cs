// A stand-in for QuestPDF (not served by the package registry). QuestPDF ships its own fonts; the stand-in does not:
// it picks a sans-serif family that exists on the machine (DejaVu Sans on Linux) and hands its files to PdfSharpCore.
using PdfSharpCore.Fonts;

namespace QuestPDF.Rendering;

internal sealed class SystemFontResolver : IFontResolver
{
    /// <summary>The family name the layout asks for; every family request resolves to the faces found below.</summary>
    public const string Family = "DejaVu Sans";

    // File-name stems of families to try, best first, and the suffixes of their faces.
    private static readonly string[] Stems = ["DejaVuSans", "LiberationSans", "Arial", "arial", "NotoSans", "FreeSans", "OpenSans"];
    private static readonly string[] Regular = ["", "-Regular", "-Book"];
    private static readonly string[] Bold = ["-Bold", "bd"];
    private static readonly string[] Italic = ["-Oblique", "-Italic", "i"];
    private static readonly string[] BoldItalic = ["-BoldOblique", "-BoldItalic", "bi"];

    // Declared after the tables above: static fields start in the order they are written.
    public static readonly SystemFontResolver Instance = new();

    private readonly Dictionary<string, string> _faces = new(StringComparer.Ordinal);

    public string DefaultFontName => Family;

    private SystemFontResolver()
    {
        Dictionary<string, string> files = new(StringComparer.Ordinal);

        foreach (string folder in FontFolders().Where(Directory.Exists))
            foreach (string file in Directory.EnumerateFiles(folder, "*.ttf", SearchOption.AllDirectories).Order(StringComparer.Ordinal))
                files.TryAdd(Path.GetFileNameWithoutExtension(file), file);

        foreach (string stem in Stems)
        {
            if (Find(files, stem, Regular) is not { } regular)
                continue;

            _faces["regular"] = regular;
            AddFace(files, stem, Bold, "bold");
            AddFace(files, stem, Italic, "italic");
            AddFace(files, stem, BoldItalic, "bolditalic");
            return;
        }

        // No known family: any TrueType file will do.
        if (files.Count > 0)
            _faces["regular"] = files.Values.Order(StringComparer.Ordinal).First();
    }

    private void AddFace(Dictionary<string, string> files, string stem, string[] suffixes, string face)
    {
        if (Find(files, stem, suffixes) is { } file)
            _faces[face] = file;
    }

    private static string? Find(Dictionary<string, string> files, string stem, string[] suffixes) =>
        suffixes.Select(suffix => files.GetValueOrDefault(stem + suffix)).FirstOrDefault(file => file is not null);

    private static IEnumerable<string> FontFolders()
    {
        string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        yield return "/usr/share/fonts";
        yield return "/usr/local/share/fonts";
        yield return Path.Combine(home, ".local/share/fonts");
        yield return Path.Combine(home, ".fonts");
        yield return "/Library/Fonts";
        yield return "/System/Library/Fonts";
        yield return Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
    }

    public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
    {
        if (_faces.Count == 0)
            throw new InvalidOperationException("No TrueType font was found on this machine (looked in the usual font folders).");

        string face = (isBold, isItalic) switch
        {
            (true, true) => "bolditalic",
            (true, false) => "bold",
            (false, true) => "italic",
            _ => "regular"
        };

        if (_faces.ContainsKey(face))
            return new FontResolverInfo(face);

        // The face is missing: simulate it from the nearest one.
        if (face == "bolditalic" && _faces.ContainsKey("bold"))
            return new FontResolverInfo("bold", false, true);

        return new FontResolverInfo("regular", isBold, isItalic);
    }

    public byte[] GetFont(string faceName) => File.ReadAllBytes(_faces[faceName]);
}
