using System.Collections.Generic;

namespace NorriLor.Core;

/// <summary>
/// Navnene i en guides frontmatter og i <see cref="GuideStep"/>'s kodedel i hvert <c>##</c>-afsnit.
/// Nøgler og værdier er på engelsk; danske synonymer oversættes via <see cref="KeyAliases"/>
/// og <see cref="Values.Aliases"/>.
/// </summary>
public static class GuideKeys
{
    // --------------------------------------------------------------------------
    // Frontmatter
    // --------------------------------------------------------------------------

    /// <summary>Dokumenttypen; <c>guide</c> for en guide.</summary>
    public const string Type = "type";
    public const string TypeGuide = "guide";
    /// <summary>Guidens titel: <c>title</c>.</summary>
    public const string Title = "title";
    /// <summary>Hvilken side guiden begynder fra: <c>start</c>.</summary>
    public const string Start = "start";
    /// <summary>Hvad guiden kræver (none, project, new-project): <c>requires</c>.</summary>
    public const string Requires = "requires";
    /// <summary>Projektnavnet ved requires: new-project: <c>project</c>.</summary>
    public const string Project = "project";
    /// <summary>En kort beskrivelse af guiden: <c>description</c>.</summary>
    public const string Description = "description";

    // --------------------------------------------------------------------------
    // Trinkoder
    // --------------------------------------------------------------------------

    /// <summary>Siden trinnet står på: <c>page</c>.</summary>
    public const string Page = "page";
    /// <summary>Trinnets placering (fx top-right): <c>placement</c>.</summary>
    public const string Placement = "placement";
    /// <summary>Handlingen på ankeret (click, type, select): <c>action</c>.</summary>
    public const string Action = "action";
    /// <summary>Feltet trinnet gælder: <c>field</c>.</summary>
    public const string Field = "field";
    /// <summary>Værdien til <c>type</c>/<c>select</c>: <c>value</c>.</summary>
    public const string Value = "value";
    /// <summary>Hvad trinnet venter på (<c>click</c>/<c>value</c>/<c>page=...</c>): <c>wait</c>.</summary>
    public const string Wait = "wait";
    /// <summary>Maskering (dim eller none): <c>mask</c>.</summary>
    public const string Mask = "mask";

    // --------------------------------------------------------------------------
    // Trinnøgler og synonymer
    // --------------------------------------------------------------------------

    /// <summary>De nøgler et trin kan have; andre giver et problem.</summary>
    public static readonly IReadOnlySet<string> StepKeys =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            Page, Placement, Action, Field, Value, Wait, Mask,
        };

    /// <summary>Danske synonymer for nøglerne.</summary>
    public static readonly IReadOnlyDictionary<string, string> KeyAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["side"] = Page,
        ["placering"] = Placement,
        ["handling"] = Action,
        ["felt"] = Field,
        ["vaerdi"] = Value,
        ["værdi"] = Value,
        ["vent"] = Wait,
        ["maske"] = Mask,
        ["kraever"] = Requires,
        ["kræver"] = Requires,
        ["projekt"] = Project,
        ["beskrivelse"] = Description,
    };

    /// <summary>Oversætter en nøgle til det engelske navn.</summary>
    public static string CanonicalKey(string key)
    {
        // Aliases are matched after trimming and ignoring case. Other keys are returned
        // lower-cased, so "Page" and "page" are the same key.
        key = key.Trim();
        return KeyAliases.TryGetValue(key, out string? canonical) ? canonical : key.ToLowerInvariant();
    }

    /// <summary>Værdierne koderne kan have.</summary>
    public static class Values
    {
        /// <summary>
        /// Several codes share "none", so one alias such as "ingen" serves requires, action, wait
        /// and mask alike. Within one code the values must stay distinct, because they are case
        /// labels in the same switch.
        /// </summary>
        public const string RequiresNewProject = "new-project";
        public const string RequiresProject = "project";
        public const string RequiresNone = "none";

        public const string ActionClick = "click";
        public const string ActionType = "type";
        public const string ActionSelect = "select";
        public const string ActionNone = "none";

        /// <summary>
        /// The aliases "vaerdi" and "side" map to the outer Value and Page, which equal these
        /// strings, so "wait: side=Design/Table" is read as a page wait.
        /// </summary>
        public const string WaitClick = "click";
        public const string WaitValue = "value";
        public const string WaitPage = "page";
        public const string WaitNone = "none";

        /// <summary>
        /// PlacementAuto is also the name written for unknown placements.
        /// </summary>
        public const string PlacementAuto = "auto";
        public const string MaskDim = "dim";
        public const string MaskNone = "none";

        /// <summary>Danske synonymer for værdierne.</summary>
        public static readonly IReadOnlyDictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["nyt-projekt"] = RequiresNewProject,
            ["projekt"] = RequiresProject,
            ["intet"] = RequiresNone,
            ["ingen"] = RequiresNone,
            ["klik"] = ActionClick,
            ["skriv"] = ActionType,
            ["vaelg"] = ActionSelect,
            ["vælg"] = ActionSelect,
            ["vaerdi"] = Value,
            ["værdi"] = Value,
            ["side"] = Page,
        };

        /// <summary>Oversætter en værdi til den engelske form.</summary>
        public static string Canonical(string value)
        {
            // Values that are not aliases are lower-cased, so "Click" matches "click". Aliases
            // match in any case.
            value = value.Trim();
            return Aliases.TryGetValue(value, out string? canonical) ? canonical : value.ToLowerInvariant();
        }
    }
}
