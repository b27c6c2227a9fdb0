using System.Text.Json;
using LccByg3.Utils;
using LcModel;

namespace LcaBygHelpers
{
    /// <summary>
    /// Reads an LCAbyg results file (json) into <see cref="LcBasicFields"/> lines: a group line per
    /// element category and an acquiremaintainrestore line per construction with its GWP per module
    /// (see <see cref="LcaLineFactory"/>).
    /// </summary>
    public static class LcaBygResultsJsonReader
    {
        static readonly JsonSerializerOptions Options = new()
        {
            PropertyNameCaseInsensitive = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString,
        };

        public static List<LcBasicFields> ReadResultsJson(string filename)
        {
            using var stream = File.OpenRead(filename);
            return ReadResultsJson(stream);
        }

        public static List<LcBasicFields> ReadResultsJson(Stream stream)
        {
            var project = JsonSerializer.Deserialize<LcaExProject>(stream, Options) ?? new LcaExProject();
            var lines = new List<LcBasicFields>();
            // Products raise the lifetime of their construction, so the constructions must be read first.
            foreach (var node in project.Model.OrderBy(n => n.node_type == "ProductInstance" ? 1 : 0))
            {
                var line = LcaLineFactory.AddLcaExNodeChild(lines, node, project);
                if (line != null)
                    lines.Add(line);
            }
            return lines;
        }
    }
}
