using System.Text;
using System.Text.RegularExpressions;

namespace NorriLor.Core;

/// <summary>
/// En vejledning (guide) — interaktiv hjælp hvor appen selv viser hvor det er.
///
/// Guiden læses fra et hjælpedokument: frontmatter angiver udgangspunktet (<c>start:</c>), hvad
/// guiden kræver (<c>requires:</c>) og evt. projekt og beskrivelse; hvert <c>##</c>-afsnit er et trin
/// med et valgfrit anker i overskriften, koder øverst (<c>page:</c>, <c>placement:</c>, <c>action:</c>,
/// <c>field:</c>, <c>value:</c>, <c>wait:</c>, <c>mask:</c>) og brødtekst under.
/// </summary>
/// <param name="Context">Context-id afledt af filnavnet — filnavnet skal starte med <see cref="ContextPrefix"/>.</param>
/// <param name="Title">Titlen fra hjælpedokumentet.</param>
/// <param name="Intro">Brødteksten over trinene.</param>
/// <param name="Description">"description" fra frontmatter. Null betyder guiden står uden.</param>
/// <param name="Start">Frontmatterens <c>start:</c>: sti uden rod ("Design/Table") eller tom streng for forsiden. Null hvis den mangler.</param>
/// <param name="StartContext"><see cref="Start"/> omregnet til et kontekst-id, eller null når <see cref="Start"/> er det.</param>
/// <param name="Requires">Hvad guiden kræver: <see cref="GuideRequirement.None"/>, <see cref="GuideRequirement.NewProject"/> eller <see cref="GuideRequirement.Project"/>; ukendt værdi giver et problem.</param>
/// <param name="Steps">Trinene i rækkefølge — hvert et <c>##</c>-afsnit.</param>
/// <param name="Problems">Det der er gået galt da filen blev læst (ukendte koder, ugyldige værdier); guiden returneres uanset.</param>
public sealed partial record GuideDocument(
    string Context,
    string Title,
    string Intro,
    string? Description,
    string? Start,
    string? StartContext,
    GuideRequirement Requires,
    IReadOnlyList<GuideStep> Steps,
    IReadOnlyList<GuideProblem> Problems)
{
    /// <summary>Præfikset som en guides filnavn skal starte med.</summary>
        public const string ContextPrefix = "guide-";

    /// <summary>Filnavn i mappen.</summary>
    public string FileName => Context + ".md";

    /// <summary>Projektnavnet fra <c>project:</c> i frontmatter; virker kun sammen med <c>requires: new-project</c>.</summary>
    public string? Project { get; init; }

    /// <summary>Om dokumentet er en guide.</summary>
    public static bool IsGuide(HelpDocument document) => document.IsGuide;

    /// <summary>Bygger guiden ud fra en guides markdown. <c>null</c> når dokumentet ikke er en guide.</summary>
    /// <param name="contextFromRoute">
    /// Omregner en side-sti ("Design/Table") til et kontekst-id. Anvendes på <c>start:</c>, <c>page:</c>
    /// og <c>wait: page=</c>; uden den bruges stien selv.
    /// </param>
    public static GuideDocument? Parse(
        string context, string markdown, Func<string, string>? contextFromRoute = null)
        => Parse(HelpDocumentParser.Parse(context, markdown), contextFromRoute);

    /// <summary>Som <see cref="Parse(string,string,Func{string,string})"/> — når hjælpen allerede er læst.</summary>
    public static GuideDocument? Parse(
        HelpDocument document, Func<string, string>? contextFromRoute = null)
    {
        // Only documents marked as guides are parsed. Anything else returns null without recording
        // any problems.
        if (!document.IsGuide)
        {
            return null;
        }

        List<GuideProblem> problems = [];
        string id = document.Context;
        // A wrong prefix is only recorded as a problem. Parsing continues and the guide is still
        // returned.
        if (!id.StartsWith(ContextPrefix, StringComparison.Ordinal))
        {
            problems.Add(new GuideProblem(id, null, "name",
                $"Guidens filnavn skal starte med '{ContextPrefix}'."));
        }

        // Frontmatter-nøglerne normaliseres til de engelske navne (danske synonymer er tilladt).
        // start: kan være tom (= forsiden), derfor et opslag der skelner tom fra fravær.
        Dictionary<string, string> front = new(StringComparer.OrdinalIgnoreCase);

        foreach ((string key, string value) in document.FrontMatter)
        {
            // Keys are canonicalised before they are stored, so a Danish and an English spelling
            // of the same key collide and the one enumerated last wins. For example, "kræver" and
            // "requires" both land on "requires".
            front[GuideKeys.CanonicalKey(key)] = value;
        }

        String? Field(string key) => front.GetValueOrDefault(key);

        // Leading slashes are stripped, so "/" and "" both mean the front page, while a missing
        // key stays null.
        string? start = Field(GuideKeys.Start)?.Trim().TrimStart('/');
        if (start is { Length: 0 })
        {
            start = "";
        }

        // StartContext is null exactly when start: is absent. An empty start is still converted.
        string? startContext = start is null ? null : ToContext(start, contextFromRoute);

        GuideRequirement requires = GuideRequirement.None;
        {
            string? raw = Field(GuideKeys.Requires);
            // A blank requires: is treated like an absent one and gives no problem.
            if (raw is not null && raw.Trim().Length > 0)
            {
                // Danish aliases are mapped first, e.g. "nyt-projekt" to "new-project". The result
                // is then matched exactly against the lower-case constants.
                switch (GuideKeys.Values.Canonical(raw))
                {
                    case GuideKeys.Values.RequiresNone:
                        // requires: none er det samme som at udelade den.
                        break;
                    case GuideKeys.Values.RequiresNewProject:
                        requires = GuideRequirement.NewProject;
                        break;
                    case GuideKeys.Values.RequiresProject:
                        requires = GuideRequirement.Project;
                        break;
                    default:
                        problems.Add(new GuideProblem(id, null, "invalid-value",
                            $"Ukendt værdi for {GuideKeys.Requires}: '{raw}' " +
                            $"(brug {GuideKeys.Values.RequiresNewProject}, {GuideKeys.Values.RequiresProject} " +
                            $"eller {GuideKeys.Values.RequiresNone})."));
                        break;
                }
            }
        }

        // An empty project: counts as absent.
        string? project = Field(GuideKeys.Project)?.Trim();
        project = project is { Length: > 0 } ? project : null;
        // Requires must be settled before this check. The project is kept even when the problem is
        // reported.
        if (project is not null && requires is not GuideRequirement.NewProject)
        {
            problems.Add(new GuideProblem(id, null, "project-without-new-project",
                $"{GuideKeys.Project} virker kun sammen med requires: {GuideKeys.Values.RequiresNewProject}."));
        }

        List<GuideStep> steps = [];
        // Den side guiden står på; et trin skifter den med sin egen side (page:)
        // eller ved at vente på en ny side (wait: page=).
        string? at = startContext;
        foreach (HelpSection section in document.Sections)
        {
            int index = steps.Count;
            // This is the step number, not a source line. Index always equals the section's
            // position, because every section adds exactly one step.
            int line = index + 1; // trinnummeret (1-baseret) til problemerne
            // Only anchors written in the heading count. An anchor derived from the title is
            // ignored, and the anchor checks below rely on that.
            string? anchor = section.ExplicitAnchor ? section.Anchor : null;
            (Dictionary<string, string> codes, string markdown) = SplitCodes(section.Markdown);

            // Unknown keys can only appear when the section has at least one real step key, since
            // SplitCodes otherwise returns no codes.
            foreach (string unknown in codes.Keys.Where(k => !GuideKeys.StepKeys.Contains(k)))
            {
                problems.Add(new GuideProblem(id, line, "unknown-key", $"Ukendt kode '{unknown}'."));
            }

            string? page = null;
            // An empty value is treated as if the code were absent, here and in the codes below.
            if (codes.TryGetValue(GuideKeys.Page, out string? raw) && raw.Length > 0)
            {
                page = ToContext(raw, contextFromRoute);
            }

            GuidePlacement placement = GuidePlacement.Auto;
            if (codes.TryGetValue(GuideKeys.Placement, out raw) && raw.Length > 0)
            {
                if (TryParsePlacement(raw, out GuidePlacement parsed))
                {
                    placement = parsed;
                }
                else
                {
                    problems.Add(new GuideProblem(id, line, "invalid-value",
                        $"Ukendt {GuideKeys.Placement}: '{raw}'."));
                }
            }

            GuideAction action = GuideAction.None;
            if (codes.TryGetValue(GuideKeys.Action, out raw) && raw.Length > 0)
            {
                switch (GuideKeys.Values.Canonical(raw))
                {
                    case GuideKeys.Values.ActionNone:
                        break;
                    case GuideKeys.Values.ActionClick:
                        action = GuideAction.Click;
                        break;
                    case GuideKeys.Values.ActionType:
                        action = GuideAction.Type;
                        break;
                    case GuideKeys.Values.ActionSelect:
                        action = GuideAction.Select;
                        break;
                    default:
                        problems.Add(new GuideProblem(id, line, "invalid-value",
                            $"Ukendt {GuideKeys.Action}: '{raw}'."));
                        break;
                }
            }

            string? field = codes.TryGetValue(GuideKeys.Field, out string? rawField) && rawField.Length > 0
                ? rawField
                : null;
            string? value = codes.TryGetValue(GuideKeys.Value, out string? rawValue) && rawValue.Length > 0
                ? rawValue
                : null;

            GuideWait wait = GuideWait.None;
            string? waitPage = null;
            if (codes.TryGetValue(GuideKeys.Wait, out raw) && raw.Length > 0)
            {
                // Only the first '=' splits the code, so "page=Design/Table" gives kind "page" and
                // target "Design/Table". Text after '=' is used only by the page kind.
                int eq = raw.IndexOf('=');
                string kind = GuideKeys.Values.Canonical(eq < 0 ? raw : raw[..eq]);
                switch (kind)
                {
                    case GuideKeys.Values.WaitNone:
                        break;
                    case GuideKeys.Values.WaitClick:
                        wait = GuideWait.Click;
                        break;
                    case GuideKeys.Values.WaitValue:
                        wait = GuideWait.Value;
                        break;
                    case GuideKeys.Values.WaitPage:
                        string here = (eq < 0 ? "" : raw[(eq + 1)..]).Trim();
                        // A missing target leaves wait at None, so the step does not move the
                        // guide to another page.
                        if (here.Length == 0)
                        {
                            problems.Add(new GuideProblem(id, line, "wait-page-missing",
                                "'wait: page=' mangler siden efter '='."));
                            break;
                        }
                        wait = GuideWait.Page;
                        waitPage = ToContext(here, contextFromRoute);
                        break;
                    default:
                        problems.Add(new GuideProblem(id, line, "invalid-value",
                            $"Ukendt {GuideKeys.Wait}: '{raw}'."));
                        break;
                }
            }

            // Masking is on unless mask: none is given. Dim is the default.
            bool mask = true;
            if (codes.TryGetValue(GuideKeys.Mask, out raw) && raw.Length > 0)
            {
                string candidate = GuideKeys.Values.Canonical(raw);
                switch (candidate)
                {
                    case GuideKeys.Values.MaskDim: break;
                    case GuideKeys.Values.MaskNone: mask = false; break;
                    default:
                        problems.Add(new GuideProblem(id, line, "invalid-value",
                            $"Ukendt {GuideKeys.Mask}: '{raw}' (brug {GuideKeys.Values.MaskDim} eller {GuideKeys.Values.MaskNone})."));
                        break;
                }
            }

            // Koder der kræver et anker i overskriften:
            if (anchor is null)
            {
                // These problems do not drop the step; it is added with the values as read.
                if (wait is GuideWait.Click or GuideWait.Value)
                {
                    problems.Add(new GuideProblem(id, line, "wait-without-anchor",
                        $"'{GuideKeys.Wait}: {WaitName(wait)}' kræver et anker i overskriften."));
                }

                if (field is not null)
                {
                    problems.Add(new GuideProblem(id, line, "field-without-anchor",
                        $"'{GuideKeys.Field}' kræver et anker i overskriften."));
                }

                if (action is not GuideAction.None)
                {
                    problems.Add(new GuideProblem(id, line, "action-without-anchor",
                        $"'{GuideKeys.Action}' kræver et anker i overskriften."));
                }
            }

            // This reads as (action is Type or Select) && value is null.
            if (action is GuideAction.Type or GuideAction.Select && value is null)
            {
                problems.Add(new GuideProblem(id, line, "missing-value",
                    $"'{GuideKeys.Action}: {ActionName(action)}' kræver en '{GuideKeys.Value}'."));
            }

            // A step without page: inherits the page the guide is on, and after the step the guide
            // is on the wait target if there is one. Example: with start "Design", a step 1 with
            // wait: page=Design/Table and a step 2 without page:, step 2 gets the Design/Table
            // context as its effective page.
            string? effective = page ?? at;
            at = waitPage ?? effective;

            steps.Add(new GuideStep(index, section.Title, anchor, page, effective, placement, action, field, value, wait, waitPage, markdown, mask));
        }

        // A guide without steps is still returned, together with a problem.
        if (steps.Count == 0)
        {
            problems.Add(new GuideProblem(id, null, "no-steps",
                "Guiden har ingen trin (ingen '## Titel'-sektioner)."));
        }

        // Project is an init property outside the positional parameters, so it is set after
        // construction. An empty description becomes null.
        return new GuideDocument(id, document.Title, document.Intro, Field(GuideKeys.Description) is { Length: > 0 } d ? d : null,
            start, startContext, requires, steps, problems) { Project = project };
    }

    /// <summary>Skriver guiden tilbage som markdown med frontmatter og ét afsnit pr. trin.</summary>
    public string ToMarkdown()
    {
        StringBuilder builder = new();
        // Lines always end with '\n', whatever the platform.
        void Line(string text) => builder.Append(text).Append('\n');

        Line("---");
        // Double quotes in the title become single quotes so the quoted value stays closed. Such a
        // title does not round-trip exactly.
        Line("title: \"" + Title.Replace("\"", "'") + "\"");
        Line($"{GuideKeys.Type}: {GuideKeys.TypeGuide}");
        if (Start is not null)
        {
            // An empty start is written as "" so it reads back as the front page rather than as
            // absent.
            Line(Start.Length == 0 ? "start: \"\"" : $"{GuideKeys.Start}: {Start}");
        }
        // requires is always written, also when it is none.
        Line($"{GuideKeys.Requires}: {RequiresName(Requires)}");
        if (Project is not null)
        {
            Line($"{GuideKeys.Project}: {Project}");
        }
        if (Description is not null)
        {
            Line($"{GuideKeys.Description}: {Description}");
        }
        Line("---");

        if (!string.IsNullOrWhiteSpace(Intro))
        {
            builder.Append('\n');
            Line(Intro.Trim());
        }

        foreach (GuideStep step in Steps)
        {
            builder.Append('\n');
            // Parse keeps only explicit anchors, so writing them back as {#anchor} keeps them
            // explicit.
            Line(step.Anchor is null ? "## " + step.Title : $"## {step.Title} {{#{step.Anchor}}}");

            List<string> codeLines = [.. step.CodeLines()];
            foreach (string codeLine in codeLines)
            {
                Line(codeLine);
            }

            if (!string.IsNullOrWhiteSpace(step.Markdown))
            {
                // The blank line ends the code block when the file is read back. Without it, a
                // first body line such as "Note: ..." would match the code pattern and be taken as
                // a code.
                if (codeLines.Count > 0)
                {
                    builder.Append('\n');
                }

                Line(step.Markdown.Trim());
            }
        }

        return builder.ToString();
    }

    /// <summary>Skabelonen til en ny guide-fil.</summary>
    public static string Skeleton(HelpTreeFile.Item item) =>
        $"---\n" +
        $"{GuideKeys.Title}: \"{item.Title}\"\n" +
        $"{GuideKeys.Type}: {GuideKeys.TypeGuide}\n" +
        $"{GuideKeys.Requires}: {GuideKeys.Values.RequiresNone}\n" +
        "---\n" +
        "\n" +
        "<!-- TODO: forfattes efter AUTHORING.md (kapitlet Guides) — indledning,\n" +
        "     derefter \"## Trintitel {#anker}\" pr. trin med koder øverst og brødtekst under. -->\n";

    // ---- Opbygning ---------------------------------------------------------------

    /// <summary>En side-sti i en guide er en sti uden rod; den omregnes til et kontekst-id.</summary>
    private static string ToContext(string routeOrContext, Func<string, string>? contextFromRoute)
    {
        // Surrounding whitespace and leading slashes are removed both from the route handed to
        // contextFromRoute and from the fallback. The result is always normalised.
        string route = routeOrContext.Trim().TrimStart('/');
        return HelpDocumentParser.NormalizeContext(
            contextFromRoute is null ? route : contextFromRoute(route));
    }

    /// <summary>
    /// Keys are letters, '_' or '-' only, so a line with digits or spaces before ':' ends the code
    /// block. The value may be empty.
    /// </summary>
    [GeneratedRegex(@"^\s*(?<key>[\p{L}_-]+)\s*:\s*(?<value>.*)$")]
    private static partial Regex CodeLine();

    /// <summary>
    /// Deler et afsnit i de indledende <c>nøgle: værdi</c>-linjer og brødteksten resten.
    /// Kun hvis mindst én nøgle er en trinnøgle — ellers er hele afsnittet brødtekst
    /// (en linje som <c>Bemærk: Det var...</c> skal forblive tekst).
    /// </summary>
    internal static (Dictionary<string, string> Codes, string Markdown) SplitCodes(string sectionMarkdown)
    {
        // CRLF is normalised so the body is joined again with '\n' only.
        string[] lines = sectionMarkdown.Replace("\r\n", "\n").Split('\n');
        // The section text may begin with its heading line. It is skipped so it is read neither as
        // a code nor as body.
        int start = lines.Length > 0 && lines[0].StartsWith('#') ? 1 : 0;
        int index = start;

        Dictionary<string, string> codes = new(StringComparer.OrdinalIgnoreCase);

        // Codes are read only from the lines directly after the heading. The first line that does
        // not match, including a blank one, ends them.
        while (index < lines.Length)
        {
            Match match = CodeLine().Match(lines[index]);
            if (!match.Success)
            {
                break;
            }

            // A repeated key, also via an alias such as "side" after "page", overwrites the
            // earlier value.
            codes[GuideKeys.CanonicalKey(match.Groups["key"].Value)] = match.Groups["value"].Value.Trim();
            index++;
        }

        // If no key is a step key, the lines were ordinary text and all become body again. If at
        // least one is a step key, every leading key line counts as a code, and the others are
        // reported as unknown by Parse.
        if (!codes.Keys.Any(GuideKeys.StepKeys.Contains))
        {
            codes.Clear();
            index = start;
        }

        // The body is trimmed, so blank lines between the codes and the text disappear.
        string markdown = string.Join('\n', lines.Skip(index)).Trim();
        return (codes, markdown);
    }

    // ---- Kodenavne ----------------------------------------------------------------

    /// <summary>Læser en placering (fx <c>top-right</c>); <c>_</c> tolkes som <c>-</c>.</summary>
    public static bool TryParsePlacement(string text, out GuidePlacement placement)
    {
        // On failure the placement is Auto.
        placement = GuidePlacement.Auto;
        // "Top_Right" becomes "top-right". Danish value aliases are not applied here.
        string key = text.Trim().ToLowerInvariant().Replace('_', '-');

        // Names come from PlacementName, so parsing and writing share one spelling.
        foreach (GuidePlacement candidate in Enum.GetValues<GuidePlacement>())
        {
            if (PlacementName(candidate) == key)
            {
                placement = candidate;
                return true;
            }
        }

        return false;
    }

    public static string PlacementName(GuidePlacement placement) => placement switch
    {
        GuidePlacement.Auto => GuideKeys.Values.PlacementAuto,
        GuidePlacement.TopLeft => "top-left",
        GuidePlacement.Top => "top",
        GuidePlacement.TopRight => "top-right",
        GuidePlacement.Left => "left",
        GuidePlacement.Center => "center",
        GuidePlacement.Right => "right",
        GuidePlacement.BottomLeft => "bottom-left",
        GuidePlacement.Bottom => "bottom",
        GuidePlacement.BottomRight => "bottom-right",
        _ => GuideKeys.Values.PlacementAuto,
    };

    /// <summary>
    /// None and unknown values are written as none.
    /// </summary>
    public static string ActionName(GuideAction action) => action switch
    {
        GuideAction.Click => GuideKeys.Values.ActionClick,
        GuideAction.Type => GuideKeys.Values.ActionType,
        GuideAction.Select => GuideKeys.Values.ActionSelect,
        _ => GuideKeys.Values.ActionNone,
    };

    public static string WaitName(GuideWait wait) => wait switch
    {
        GuideWait.Click => GuideKeys.Values.WaitClick,
        GuideWait.Value => GuideKeys.Values.WaitValue,
        GuideWait.Page => GuideKeys.Values.WaitPage,
        _ => GuideKeys.Values.WaitNone,
    };

    /// <summary>
    /// Any value other than Project and NewProject is written as none.
    /// </summary>
    public static string RequiresName(GuideRequirement requirement) => requirement switch
    {
        GuideRequirement.Project => GuideKeys.Values.RequiresProject,
        GuideRequirement.NewProject => GuideKeys.Values.RequiresNewProject,
        _ => GuideKeys.Values.RequiresNone,
    };
}
