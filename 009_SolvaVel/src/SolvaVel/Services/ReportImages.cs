using LcModel;

namespace SolvaVel.Services;

/// <summary>
/// Rendering a user report image: the node holds base64 data plus a bitmap header naming the format,
/// so the <c>&lt;img&gt;</c> source is a data URL.
/// </summary>
public static class ReportImages
{
    public static string? Src(LcNode node)
    {
        if (string.IsNullOrEmpty(node.ImageBase64Data))
        {
            return null;
        }
        var header = node.Bitmapheader ?? string.Empty;
        // Ordinal, case-sensitive substring checks, with svg tried first. A header that matches
        // none of these is served as PNG.
        var mime = header.Contains("svg")
            ? "image/svg+xml"
            : (header.Contains("jpg") || header.Contains("jpeg") || header.Contains("jfif"))
                ? "image/jpeg"
                : header.Contains("gif") ? "image/gif" : "image/png";
        try
        {
            // Decoding and re-encoding rejects malformed base64 before it reaches the img tag. A
            // FormatException yields null, the same result as having no image.
            return $"data:{mime};base64,{Convert.ToBase64String(Convert.FromBase64String(node.ImageBase64Data))}";
        }
        catch (FormatException)
        {
            return null;
        }
    }

    /// <summary>Picked image file to a data URL - the inverse of <see cref="Src"/>.</summary>
    public static string DataUrl(string fileName, byte[] data)
    {
        // Lower-cased first, so ".JPG" maps to jpeg. A missing or unknown extension maps to PNG.
        var mime = Path.GetExtension(fileName).ToLowerInvariant() switch
        {
            ".jpg" or ".jpeg" or ".jfif" => "image/jpeg",
            ".gif" => "image/gif",
            ".svg" => "image/svg+xml",
            _ => "image/png",
        };
        return $"data:{mime};base64,{Convert.ToBase64String(data)}";
    }
}
