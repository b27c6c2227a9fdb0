using NorriLor.Core;

namespace NorriLor.Ui;

/// <summary>
/// One guided conversation being authored — the steps in an order that can change (ADR 0016).
/// The tool keeps this rather than a document because the tool's rule is that it edits his
/// Markdown and must never lose it: the draft writes its own Markdown through
/// <see cref="ToMarkdown"/> on every save, and the Markdown is what survives.
/// </summary>
public sealed class GuideDraft
{
    public string Title { get; set; } = "";
    public string Slug { get; set; } = "";
    /// <summary>none | project | new-project — which launch points the guide may belong to (ADR 0016 § 3).</summary>
    public string Requires { get; set; } = "none";
    /// <summary>The project this belongs to, when it was fixed at authoring time; empty otherwise.</summary>
    public string? Project { get; set; }
    public string Description { get; set; } = "";
    public string Intro { get; set; } = "";
    public List<GuideStepDraft> Steps { get; } = [];

    /// <summary>Where the launch control places the running guide; empty before any page has been opened.</summary>
    public string? Start { get; set; }

    /// <summary>
    /// An empty Slug falls back to the slug of the Title. Until a slug is set, the context follows
    /// every title edit, and so does the identity of the saved guide.
    /// </summary>
    public string Context => "guide-" + (Slug.Length > 0 ? Slug : HelpDocumentParser.Slugify(Title));

    public static GuideDraft From(GuideDocument guide)
    {
        // Slug strips the "guide-" prefix that Context adds back. A context "guide-x" loads as
        // Slug "x" and saves as "guide-x" again. A context without the prefix gains it on the next
        // save.
        var draft = new GuideDraft
        {
            Title = guide.Title,
            Slug = guide.Context.StartsWith("guide-", StringComparison.Ordinal) ? guide.Context["guide-".Length..] : guide.Context,
            Start = guide.Start,
            Requires = GuideDocument.RequiresName(guide.Requires),
            Project = guide.Project,
            Description = guide.Description ?? "",
            Intro = guide.Intro,
        };
        // Steps keep document order, and ToMarkdown numbers them by list position.
        foreach (var step in guide.Steps)
            draft.Steps.Add(GuideStepDraft.From(step));
        return draft;
    }

    /// <summary>
    /// The guided version of a fragment: the same authored document, with the steps and the
    /// conversation fields around it. A fragment has neither field, so none of this shows
    /// for an ordinary help fragment.
    /// </summary>
    public string ToMarkdown()
    {
        // Any value that does not canonicalise to project or new-project saves as None rather than
        // failing the save.
        var requires = GuideKeys.Values.Canonical(Requires) switch
        {
            "new-project" => GuideRequirement.NewProject,
            "project" => GuideRequirement.Project,
            _ => GuideRequirement.None,
        };
        // A blank title falls back to the context, and a blank description becomes null. Steps are
        // renumbered from their list position, so reordering Steps is what reorders the guide.
        return new GuideDocument(
            Context, string.IsNullOrWhiteSpace(Title) ? Context : Title.Trim(),
            Intro, string.IsNullOrWhiteSpace(Description) ? null : Description.Trim(), Start, null,
            requires, Steps.Select((s, i) => s.ToStep(i)).ToList(), [])
        { Project = Project }.ToMarkdown();
    }

    /// <summary>
    /// Reads the draft back into the document it holds. Throws with the document's own
    /// reason when a step or the structure is wrong — the tool shows that to the author
    /// instead of saving a conversation the conductor will treat as absent.
    /// </summary>
    public GuideDocument ToDocument(Func<string, string?> contextFromRoute)
        => GuideDocument.Parse(Context, ToMarkdown(), contextFromRoute);
}

/// <summary>One row of the conversation as the tool keeps it while it is being edited.</summary>
public sealed class GuideStepDraft
{
    public string Title { get; set; } = "";
    public string Anchor { get; set; } = "";
    public string Placement { get; set; } = "auto";
    /// <summary>none | click | type | select — what the guide does at the anchor (ADR 0016 Layer 4).</summary>
    public string Action { get; set; } = "none";
    /// <summary>
    /// The address this step lives at (ADR 0016 § 4). Null means the conversation's
    /// <see cref="GuideDraft.Start"/> — a guide that never moves needs none recorded.
    /// </summary>
    public string? Page { get; set; }
    public string Field { get; set; } = "";
    public string Value { get; set; } = "";
    /// <summary>none | click | value | page — the "then" condition of an active step; none makes it passive.</summary>
    public string Wait { get; set; } = "none";
    public string WaitPage { get; set; } = "";
    public string Markdown { get; set; } = "";
    public bool Mask { get; set; } = true;

    /// <summary>
    /// Whitespace counts as no anchor, matching ToStep, which turns such an anchor into null.
    /// </summary>
    public bool IsPlain => string.IsNullOrWhiteSpace(Anchor);

    public static GuideStepDraft From(GuideStep step) => new()
    {
        Title = step.Title,
        Anchor = step.Anchor ?? "",
        Page = step.Page,
        Placement = GuideDocument.PlacementName(step.Placement),
        Action = GuideDocument.ActionName(step.Action),
        Field = step.Field ?? "",
        Value = step.Value ?? "",
        Wait = GuideDocument.WaitName(step.Wait),
        WaitPage = step.WaitPage ?? "",
        Markdown = step.Markdown,
        Mask = step.Mask,
    };

    public GuideStep ToStep(int index)
    {
        // A placement that does not parse keeps the enum's default instead of rejecting the step.
        GuidePlacement p = default;
        if (GuideDocument.TryParsePlacement(Placement, out GuidePlacement parsed)) p = parsed;
        var action = Action.Trim().ToLowerInvariant() switch
        {
            "click" => GuideAction.Click,
            "type" => GuideAction.Type,
            "select" => GuideAction.Select,
            _ => GuideAction.None,
        };
        // A page wait with a blank WaitPage is downgraded to None, which makes the step passive
        // rather than waiting on no address.
        var wait = Wait.Trim().ToLowerInvariant() switch
        {
            "click" => GuideWait.Click,
            "value" => GuideWait.Value,
            "page" when WaitPage.Trim().Length > 0 => GuideWait.Page,
            _ => GuideWait.None,
        };
        // Anchors are stored trimmed and lower-cased. A blank one becomes null, which makes a
        // plain step.
        var anchor = Anchor.Trim().ToLowerInvariant();
        // The title falls back to the anchor, then to a number counted from one: index 0 becomes
        // "Trin 1". Field is trimmed but Value is not, since its spaces are what gets typed.
        // WaitPage is kept only for a page wait.
        return new GuideStep(index, string.IsNullOrWhiteSpace(Title) ? (anchor.Length > 0 ? anchor : $"Trin {index + 1}") : Title.Trim(),
            anchor.Length > 0 ? anchor : null, string.IsNullOrWhiteSpace(Page) ? null : Page.Trim(),
            null, p, action, Field.Trim().Length > 0 ? Field.Trim() : null,
            Value.Length > 0 ? Value : null, wait, wait == GuideWait.Page ? WaitPage.Trim() : null,
            Markdown.Trim(), Mask);
    }
}
