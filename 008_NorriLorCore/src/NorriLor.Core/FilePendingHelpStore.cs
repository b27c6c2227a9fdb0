using System.Text;

namespace NorriLor.Core;

/// <summary>
/// Pending-question inbox as plain files: one markdown file per question
/// (<c>yyyyMMdd-HHmmss-&lt;slug&gt;.md</c>) with the question, model, time and sources
/// in its frontmatter and the answer as its body, for the editors to turn into FAQ entries.
/// </summary>
public sealed class FilePendingHelpStore : IPendingHelpStore
{
    private readonly string _directory;

    public FilePendingHelpStore(string directory) => _directory = directory;

    public async Task SaveAsync(PendingQuestion question, CancellationToken ct = default)
    {
        Directory.CreateDirectory(_directory);

        var slug = HelpDocumentParser.Slugify(question.Question);
        if (slug.Length > 40) slug = slug[..40].TrimEnd('-');
        var stem = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + (slug.Length > 0 ? "-" + slug : "");
        var path = Path.Combine(_directory, stem + ".md");
        for (var n = 2; File.Exists(path); n++)
            path = Path.Combine(_directory, $"{stem}-{n}.md");

        var text = new StringBuilder();
        text.Append("---\n");
        text.Append("question: \"").Append(question.Question.Replace("\"", "'").Replace('\n', ' ')).Append("\"\n");
        text.Append("asked: ").Append(question.Asked).Append('\n');
        text.Append("model: ").Append(question.Model).Append('\n');
        text.Append("sources: ").Append(string.Join(", ", question.Sources)).Append('\n');
        text.Append("---\n\n");
        text.Append(question.Answer.Trim()).Append('\n');

        await File.WriteAllTextAsync(path, text.ToString(), ct).ConfigureAwait(false);
    }
}
