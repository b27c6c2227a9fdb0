namespace NorriLor.Core;

/// <summary>
/// Guide storage as plain files in a given directory (<c>guide-{context}.md</c>
/// plus its entry in <c>helptree.json</c>).
/// </summary>
public sealed class FileGuideStore : IGuideStore
{
    /// <summary>
    /// Both values are kept as given; the directory is only created on the first save.
    /// </summary>
    public FileGuideStore(string directory, string groupTitle = "Guides")
    {
        _directory = directory;
        _groupTitle = groupTitle;
    }

    public async Task<string?> ReadAsync(string context, CancellationToken ct = default)
    {
        var path = Path.Combine(_directory, HelpDocumentParser.NormalizeContext(context) + ".md");

        // A guide with no file yields null rather than throwing.
        return File.Exists(path) ? await File.ReadAllTextAsync(path, ct).ConfigureAwait(false) : null;
    }

    public async Task SaveAsync(GuideDocument guide, CancellationToken ct = default)
    {
        // This does nothing if the directory already exists, but the first save needs it before
        // the write.
        Directory.CreateDirectory(_directory);

        await File.WriteAllTextAsync(
            Path.Combine(_directory, guide.FileName), guide.ToMarkdown(), ct).ConfigureAwait(false);

        // Add the tree entry the first time — re-saving the same guide never duplicates
        // it, and a guide already placed keeps its position.
        var treePath = Path.Combine(_directory, "helptree.json");

        // A tree that FromJson returns null for is handled like a missing file, so the save starts
        // from an empty tree.
        var tree = File.Exists(treePath)
            ? HelpTreeFile.FromJson(await File.ReadAllTextAsync(treePath, ct).ConfigureAwait(false))
              ?? new HelpTreeFile()
            : new HelpTreeFile();

        // The tree file is rewritten only when AddToTree reports a change, so saving an unchanged
        // guide leaves it untouched.
        if (AddToTree(tree, guide, _groupTitle))
        {
            await File.WriteAllTextAsync(treePath, tree.ToJson() + "\n", ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Put a guide in a named group of the tree, creating the group if need be. A
    /// context already present is left where it is — and its title refreshed — rather
    /// than moved.
    /// </summary>
    public static bool AddToTree(HelpTreeFile tree, GuideDocument guide, string groupTitle)
    {
        // Group titles match case-insensitively, so "guides" reuses "Guides". A new group keeps
        // the casing passed in.
        var group = tree.Groups.FirstOrDefault(
            g => string.Equals(g.Title, groupTitle, StringComparison.OrdinalIgnoreCase));

        if (group is null)
        {
            group = new HelpTreeFile.Group { Title = groupTitle };
            tree.Groups.Add(group);
        }

        var existing = tree.FindContext(guide.Context);

        if (existing is not null)
        {
            // Ordinal comparison: a title that differs only in casing still counts as a change and
            // is written.
            if (existing.Title == guide.Title)
            {
                return false;
            }

            existing.Title = guide.Title;

            return true;
        }

        group.Items.Add(new HelpTreeFile.Item { Context = guide.Context, Title = guide.Title });

        return true;
    }

    /// <summary>
    /// A missing directory gives an empty list. Names are lowercased without extension and sorted
    /// ordinally, e.g. "Guide-Setup.md" becomes "guide-setup".
    /// </summary>
    public Task<IReadOnlyList<string>> ListAsync(CancellationToken ct = default) =>
        Task.FromResult<IReadOnlyList<string>>(
            Directory.Exists(_directory)
                ? Directory.GetFiles(_directory, "guide-*.md")
                    .Select(p => Path.GetFileNameWithoutExtension(p).ToLowerInvariant())
                    .OrderBy(c => c, StringComparer.Ordinal)
                    .ToList()
                : new List<string>());

    private readonly string _directory;
    private readonly string _groupTitle;
}
