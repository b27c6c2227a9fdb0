namespace NorriLor.Core;

/// <summary>
/// What a guide is checked against: the anchors in the App's source, and the
/// contexts and routes of the App's helptree.json.
/// </summary>
public sealed record GuideValidationContext(
    IReadOnlySet<string> SourceAnchors,
    IReadOnlySet<string> TreeContexts,
    IReadOnlySet<string> TreeRoutes);

/// <summary>
/// Checks a guide against the App's source and its tree. Returns a list, never
/// throws, so a stale guide is reported instead of silently producing no guide
/// at all.
///
/// A null field on the context disables that check.
/// </summary>
public static class GuideValidator
{
    public static IReadOnlyList<GuideProblem> Validate(GuideDocument guide, GuideValidationContext context)
    {
        // Problems already recorded on the document come first.
        var problems = new List<GuideProblem>(guide.Problems);

        // A guide without a start is never flagged. A null route set skips the check.
        if (context.TreeRoutes is { } routes
            && guide.Start is not null
            && !routes.Contains(guide.Start))
        {
            // A null step number marks a problem with the guide as a whole.
            problems.Add(new GuideProblem(
                guide.Context,
                null,
                "unknown-start",
                $"'start: {guide.Start}' er ikke en rute i helptree.json."));
        }

        foreach (var step in guide.Steps)
        {
            // Steps without an anchor are not checked against the source.
            if (context.SourceAnchors is { } anchors
                && step.Anchor is not null
                && !anchors.Contains(step.Anchor))
            {
                problems.Add(new GuideProblem(
                    guide.Context,
                    step.Number,
                    "unknown-anchor",
                    $"Ankeret '{step.Anchor}' findes ikke i appens kildekode (HelpAnchor/HelpBubble Id)."));
            }

            if (context.TreeContexts is { } contexts)
            {
                if (step.Page is not null && !contexts.Contains(step.Page))
                {
                    problems.Add(new GuideProblem(
                        guide.Context,
                        step.Number,
                        "unknown-page",
                        $"'page: {step.Page}' er ikke en side i helptree.json."));
                }

                // Both page checks report "unknown-page"; only the message tells a page from a
                // wait page.
                if (step.WaitPage is not null && !contexts.Contains(step.WaitPage))
                {
                    problems.Add(new GuideProblem(
                        guide.Context,
                        step.Number,
                        "unknown-page",
                        $"'wait: page={step.WaitPage}' er ikke en side i helptree.json."));
                }
            }
        }

        return problems;
    }
}
