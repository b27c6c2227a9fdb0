/*
 * Holds the text for a help interface as one immutable record, with Danish wording as the property
 * defaults and an English set built by overriding those defaults. Callers take the static English
 * or Danish instance, or derive a variant from one with a with-expression, because init-only
 * properties cannot change after construction. Entries whose names end in Format carry
 * composite-format placeholders, so formatting them with fewer arguments than placeholders makes
 * string.Format throw.
 */
namespace NorriLor.Core
{
    /// <summary>
    /// Being a record, two instances with identical text compare equal by value, and
    /// with-expressions copy every string while replacing only the named ones.
    /// </summary>
    public sealed record HelpStrings
    {
        /// <summary>
        /// Title and HomeCrumb hold the same text in both languages but stay separate properties,
        /// so either can be overridden on its own.
        /// </summary>
        public string Title { get; init; } = "Hjælp";
        public string HomeCrumb { get; init; } = "Hjælp";
        public string OverlayToggle { get; init; } = "Vis hjælpepunkter på siden";
        public string SearchPlaceholder { get; init; } = "Søg i hjælpen …";
        public string Back { get; init; } = "Tilbage";
        public string ReadMore { get; init; } = "Læs mere";
        public string HelpForThisPage { get; init; } = "Hjælp til denne side";
        public string Contents { get; init; } = "Indhold";
        public string Other { get; init; } = "Øvrigt";
        public string FaqHeading { get; init; } = "Ofte stillede spørgsmål";
        public string PageChip { get; init; } = "Side";
        public string FaqChip { get; init; } = "FAQ";
        /// <summary>
        /// {0} takes one argument; for the query export this yields Ingen emner matcher "export".,
        /// and the escaped quotes stay in the output as literal quote marks.
        /// </summary>
        public string NoMatchesFormat { get; init; } = "Ingen emner matcher \"{0}\".";
        public string SearchLexicalSemantic { get; init; } = "Leksikalsk + semantisk søgning";
        public string SearchLexicalOnly { get; init; } = "Leksikalsk søgning (semantik kræver embedding-adgang)";
        public string ShowMeWhere { get; init; } = "Vis mig hvor";
        /// <summary>
        /// The leading space is part of the value, so the suffix can be appended straight after a
        /// label without adding a separator.
        /// </summary>
        public string OpensPageSuffix { get; init; } = " (åbner siden)";
        public string AiGenerated { get; init; } = "AI-genereret — ikke gennemset";
        public string Asking { get; init; } = "Spørger AI …";
        public string AskAi { get; init; } = "Spørg AI";
        public string OrPickTopic { get; init; } = "eller vælg et emne herunder";
        public string AnswerSaved { get; init; } = "Spørgsmål og svar er sendt til redaktionen — godkendte svar bliver til nye FAQ-punkter.";
        public string AnswerNotSaved { get; init; } = "Svaret er ikke gemt (ingen indbakke konfigureret i denne udgave).";
        public string AiUnavailable { get; init; } = "AI-tjenesten svarede ikke — prøv igen om lidt.";
        public string GuidesHeading { get; init; } = "Guides";
        public string GuideStart { get; init; } = "Start guide";
        public string GuideRestart { get; init; } = "Start forfra";
        public string GuideNext { get; init; } = "Næste";
        public string GuideAbort { get; init; } = "Afbryd";
        public string GuideShowMe { get; init; } = "Vis mig";
        public string GuidePlayAll { get; init; } = "Afspil alt";
        public string GuideDone { get; init; } = "Gennemført";
        public string GuideDoneTitle { get; init; } = "Guiden er gennemført";
        public string GuideDoneText { get; init; } = "Du er igennem alle trin.";
        public string GuideClose { get; init; } = "Luk";
        public string GuideStepsHeading { get; init; } = "Trin";
        /// <summary>
        /// Both languages use the same two-placeholder pattern; formatting it with 3 and 7 gives
        /// "3/7".
        /// </summary>
        public string GuideCounterFormat { get; init; } = "{0}/{1}";
        public string GuideNeedsProject { get; init; } = "Guiden kræver et åbent projekt.";
        public string GuideNeedsHost { get; init; } = "Guiden kan ikke startes i denne udgave.";
        /// <summary>
        /// {0} takes a single value placed before the ellipsis, and the English text keeps the same
        /// single placeholder.
        /// </summary>
        public string GuideGoingToPageFormat { get; init; } = "Guiden går til siden {0} …";
        /// <summary>
        /// Same single placeholder as the previous entry, embedded mid-sentence in both languages.
        /// </summary>
        public string GuideWaitingForPageFormat { get; init; } = "Trinnet hører til siden {0} — gå derhen, så fortsætter guiden.";
        public string GuideWaitingForElement { get; init; } = "Elementet vises, når siden er klar …";
        public string GuideNewProjectCancelled { get; init; } = "Guiden blev ikke startet.";
        /// <summary>
        /// GuideDisclaimer has no initializer and the English set does not assign it, so it is null
        /// in both static instances unless supplied through a with-expression.
        /// </summary>
        public string GuideDisclaimer { get; init; }

        /// <summary>
        /// Assigns every property except GuideDisclaimer. A property later added with a Danish
        /// default but left out of this initializer would show Danish text in the English set.
        /// </summary>
        public static HelpStrings English { get; } = new HelpStrings
        {
            Title = "Help",
            HomeCrumb = "Help",
            OverlayToggle = "Show help markers on the page",
            SearchPlaceholder = "Search the help …",
            Back = "Back",
            ReadMore = "Read more",
            HelpForThisPage = "Help for this page",
            Contents = "Contents",
            Other = "Other",
            FaqHeading = "Frequently asked questions",
            PageChip = "Page",
            FaqChip = "FAQ",
            NoMatchesFormat = "No topics match \"{0}\".",
            SearchLexicalSemantic = "Lexical + semantic search",
            SearchLexicalOnly = "Lexical search (semantic search needs embedding access)",
            ShowMeWhere = "Show me where",
            OpensPageSuffix = " (opens the page)",
            AiGenerated = "AI-generated — not reviewed",
            Asking = "Asking AI …",
            AskAi = "Ask AI",
            OrPickTopic = "or pick a topic below",
            AnswerSaved = "The question and answer have been sent to the editors — approved answers become new FAQ entries.",
            AnswerNotSaved = "The answer was not saved (no inbox configured in this edition).",
            AiUnavailable = "The AI service did not respond — please try again shortly.",
            GuidesHeading = "Guides",
            GuideStart = "Start guide",
            GuideRestart = "Start over",
            GuideNext = "Next",
            GuideAbort = "Cancel",
            GuideShowMe = "Show me",
            GuidePlayAll = "Play all",
            GuideDone = "Completed",
            GuideDoneTitle = "Guide completed",
            GuideDoneText = "You have been through every step.",
            GuideClose = "Close",
            GuideStepsHeading = "Steps",
            GuideCounterFormat = "{0}/{1}",
            GuideNeedsProject = "This guide needs an open project.",
            GuideNeedsHost = "This guide cannot be started in this edition.",
            GuideGoingToPageFormat = "Taking you to the page {0} …",
            GuideWaitingForPageFormat = "This step belongs to the page {0} — go there and the guide continues.",
            GuideWaitingForElement = "The element appears when the page is ready …",
            GuideNewProjectCancelled = "The guide was not started."
        };

        /// <summary>
        /// Relies entirely on the property initializers, so Danish compares equal to any freshly
        /// constructed HelpStrings.
        /// </summary>
        public static HelpStrings Danish { get; } = new HelpStrings();
    }
}
