using System.Text.Json;
using System.Text.Json.Serialization;

namespace NorriLor.Core;

/// <summary>
/// The help tree (<c>helptree.json</c>): groups of pages, each page a context with its
/// title and the app route it belongs to (a blank route is the front page).
/// </summary>
public sealed class HelpTreeFile
{
    public List<Group> Groups { get; set; } = new();

    public sealed class Group
    {
        public string Title { get; set; } = "";
        public List<Item> Items { get; set; } = new();
    }

    public sealed class Item
    {
        public string Context { get; set; } = "";
        public string Title { get; set; } = "";
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Route { get; set; }
    }

    /// <summary>Every page of every group, in order.</summary>
    public IEnumerable<Item> AllItems() => Groups.SelectMany(g => g.Items);

    /// <summary>The page of a context (compared normalised), or null.</summary>
    public Item? FindContext(string context)
    {
        var key = HelpDocumentParser.NormalizeContext(context);
        return AllItems().FirstOrDefault(i => HelpDocumentParser.NormalizeContext(i.Context) == key);
    }

    /// <summary>Null when the text is not a help tree.</summary>
    public static HelpTreeFile? FromJson(string json)
    {
        try
        {
            var tree = JsonSerializer.Deserialize<HelpTreeFile>(json, Json);
            if (tree is null) return null;
            tree.Groups ??= new();
            foreach (var g in tree.Groups) g.Items ??= new();
            return tree;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public string ToJson() => JsonSerializer.Serialize(this, Json);

    internal static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        WriteIndented = true,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };
}
