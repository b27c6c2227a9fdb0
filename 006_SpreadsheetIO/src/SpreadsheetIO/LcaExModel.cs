using System.Text.Json;
using System.Text.Json.Serialization;

namespace LccByg3.Utils
{
    /// <summary>
    /// An LCAbyg results export (json): the building model as a flat list of nodes linked by
    /// <see cref="LcaExNode.parent"/>, and the results (per life-cycle module) keyed by node id.
    /// </summary>
    public class LcaExProject
    {
        [JsonPropertyName("model")]
        public List<LcaExNode> Model { get; set; } = new();

        [JsonPropertyName("results")]
        public Dictionary<string, LcaExResult> Results { get; set; } = new();
    }

    /// <summary>
    /// One node of the LCAbyg model (element category, construction, product, ...).
    /// </summary>
    public class LcaExNode
    {
        public string? node_type { get; set; }
        public string id { get; set; } = "";
        public string? parent { get; set; }
        /// <summary>The name: a plain string or an object with one text per language ("Danish", "English", ...).</summary>
        public JsonElement name { get; set; }
        public decimal? construction_amount { get; set; }
        public string? construction_amount_unit { get; set; }
        public decimal? product_lifespan { get; set; }

        /// <summary>
        /// The node's name: the Danish text where there is one, else English, else the first text, else the id.
        /// </summary>
        public string GetName()
        {
            switch (name.ValueKind)
            {
                case JsonValueKind.String:
                    return name.GetString() ?? id;
                case JsonValueKind.Object:
                    foreach (var language in new[] { "Danish", "da", "English", "en" })
                    {
                        if (name.TryGetProperty(language, out var text) && text.ValueKind == JsonValueKind.String && !string.IsNullOrEmpty(text.GetString()))
                            return text.GetString()!;
                    }
                    foreach (var property in name.EnumerateObject())
                    {
                        if (property.Value.ValueKind == JsonValueKind.String && !string.IsNullOrEmpty(property.Value.GetString()))
                            return property.Value.GetString()!;
                    }
                    break;
            }
            return id;
        }
    }
}
