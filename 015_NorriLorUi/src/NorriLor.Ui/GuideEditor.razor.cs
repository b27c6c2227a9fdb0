/*
 * Lets a user build a guide, which is an ordered list of steps tied to anchors or made of plain
 * text, then play it, save it through an optional store, or copy it as markdown or as an authoring
 * prompt. Steps come from recording clicks and typing in the running app, or from editing the
 * form. The draft lives on the injected GuideState rather than in the component, so edits outlive
 * closing and reopening the editor, and each form field writes straight into that draft or its
 * step objects. OnInitializedAsync picks or replaces the draft, fills the route and context lists
 * from the help tree, and validates. Recording hands a .NET reference to the JS side, which calls
 * OnRecorded for each captured event; playing, closing and disposing each turn recording off
 * first.
 */
using System.Text;
using NorriLor.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using MudBlazor;

namespace NorriLor.Ui;

/// <summary>
/// Redigeringsside for guides: optag (klik på elementer med anker, eller skriv i felter) eller skriv
/// trinnene, afspil, og gem som fil.
/// </summary>
public class GuideEditor : ComponentBase, IAsyncDisposable
{
    /// <summary>Sentinel i start-dropdown'en: "ingen eksplicit start" → Draft.Start = null (der hvor brugeren står).</summary>
    private const string NoStart = "\0none";

    /// <summary>
    /// Used only to look up IGuideStore with GetService, which returns null when none is
    /// registered, so the editor still works without a store.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private NorriLorJs Js { get; set; } = null!;
    [Inject] private HelpAnchorRegistry Registry { get; set; } = null!;
    [Inject] private HelpLibrary Library { get; set; } = null!;
    [Inject] private GuideState Guide { get; set; } = null!;
    /// <summary>
    /// Guide to open. It replaces the current draft only when no draft exists or when its context
    /// differs from the draft's.
    /// </summary>
    [Parameter] public GuideDocument? Initial { get; set; }
    /// <summary>
    /// Raised by CloseAsync after any running recording has been stopped.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Null when no IGuideStore is registered. In that case the Save button is disabled and
    /// SaveAsync returns at once.
    /// </summary>
    private IGuideStore? _store;
    /// <summary>
    /// Title and route of each help tree item that has a route and whose context does not start
    /// with "guide-". These feed the start-page dropdown.
    /// </summary>
    private List<(string Title, string Route)> _routes = [];
    /// <summary>
    /// Normalized, distinct contexts without the "guide-" ones. These feed the per-step Page and
    /// WaitPage dropdowns.
    /// </summary>
    private List<string> _contexts = [];
    private bool _recording;
    /// <summary>
    /// The single status line under the toolbar. _noteIsError picks its error or success colour.
    /// </summary>
    private string? _note;
    private bool _noteIsError;
    private List<GuideProblem> _problems = [];
    /// <summary>
    /// Created on the first recording and reused for later ones. It is released in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<GuideEditor>? _selfRef;
    /// <summary>
    /// Together with _lastRecordedKey, this lets OnRecorded merge repeated typing into one field
    /// into the previous step instead of adding a new one.
    /// </summary>
    private DateTime _lastRecorded;
    private string? _lastRecordedKey;

    /// <summary>
    /// Creates an empty draft on the shared GuideState the first time it is read, so rendering and
    /// every handler can assume a non-null draft.
    /// </summary>
    private GuideDraft Draft => Guide.Draft ??= new();

    /// <summary>
    /// Renders the header, the guide metadata fields, the toolbar, the recording hint, the status
    /// note, the problem list and one card per step. The sequence numbers are fixed per call site,
    /// as Blazor's diffing expects, so loop bodies reuse the same numbers on every iteration.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-center gap-2 mb-2");
        builder.OpenComponent<MudIcon>(2);
        builder.AddComponentParameter(3, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 3 1 9l4 2.18v6L12 21l7-3.82v-6l2-1.09V17h2V9L12 3zm6.82 6L12 12.72 5.18 9 12 5.28 18.82 9zM17 15.99l-5 2.73-5-2.73v-3.72L12 15l5-2.73v3.72z\"/>");
        builder.AddComponentParameter(4, "Color", Color.Primary);
        builder.AddComponentParameter(5, "Size", Size.Small);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(7);
        builder.AddComponentParameter(8, "Typo", Typo.subtitle1);
        builder.AddComponentParameter(9, "Class", "mr-auto");
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(b => b.AddContent(11, "Guide-editor")));
        builder.CloseComponent();
        builder.OpenComponent<MudIconButton>(13);
        builder.AddComponentParameter(14, "Size", Size.Small);
        builder.AddComponentParameter(15, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>");
        builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddComponentParameter(17, "title", "Luk editoren");
        builder.CloseComponent();
        builder.CloseElement();

        // Two-way binding by hand: Value shows the draft property and ValueChanged writes the edit
        // back. The same pattern is used for each field below.
        builder.OpenComponent<MudTextField<string>>(19);
        builder.AddComponentParameter(20, "Label", "Titel");
        builder.AddComponentParameter(21, "Variant", Variant.Outlined);
        builder.AddComponentParameter(22, "Margin", Margin.Dense);
        builder.AddComponentParameter(23, "Class", "mb-2");
        builder.AddComponentParameter(24, "Value", Draft.Title);
        builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Draft.Title = v));
        builder.CloseComponent();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "d-flex gap-2 mb-2");
        builder.OpenComponent<MudTextField<string>>(29);
        builder.AddComponentParameter(30, "Label", "Filnavn");
        builder.AddComponentParameter(31, "Adornment", Adornment.Start);
        builder.AddComponentParameter(32, "AdornmentText", "guide-");
        // The helper text shows the draft's Context plus ".md" as the resulting file name. The
        // "guide-" adornment is only displayed in front of the slug input.
        builder.AddComponentParameter(33, "HelperText", Draft.Context + ".md");
        builder.AddComponentParameter(34, "Variant", Variant.Outlined);
        builder.AddComponentParameter(35, "Margin", Margin.Dense);
        builder.AddComponentParameter(36, "Style", "flex:1");
        builder.AddComponentParameter(37, "Value", Draft.Slug);
        builder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Draft.Slug = v));
        builder.CloseComponent();
        // The Requires dropdown offers exactly three stored strings: "none", "project" and
        // "new-project".
        builder.OpenComponent<MudSelect<string>>(40);
        builder.AddComponentParameter(41, "Label", "Kræver");
        builder.AddComponentParameter(42, "Variant", Variant.Outlined);
        builder.AddComponentParameter(43, "Margin", Margin.Dense);
        builder.AddComponentParameter(44, "Style", "flex:1");
        builder.AddComponentParameter(45, "Value", Draft.Requires);
        builder.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Draft.Requires = v));
        builder.AddAttribute(47, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudSelectItem<string>>(48);
            b.AddComponentParameter(49, "Value", "none");
            b.AddAttribute(50, "ChildContent", (RenderFragment)(c => c.AddContent(51, "intet")));
            b.CloseComponent();
            b.OpenComponent<MudSelectItem<string>>(53);
            b.AddComponentParameter(54, "Value", "project");
            b.AddAttribute(55, "ChildContent", (RenderFragment)(c => c.AddContent(56, "åbent projekt")));
            b.CloseComponent();
            b.OpenComponent<MudSelectItem<string>>(58);
            b.AddComponentParameter(59, "Value", "new-project");
            b.AddAttribute(60, "ChildContent", (RenderFragment)(c => c.AddContent(61, "nyt tomt projekt")));
            b.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudSelect<string>>(63);
        // The select holds strings, so a null Start is shown as the NoStart sentinel and mapped
        // back to null on change. A sentinel is used instead of "" because an empty route is a
        // real choice, the front page.
        builder.AddComponentParameter(64, "Value", Draft.Start ?? NoStart);
        builder.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Draft.Start = v == NoStart ? null : v));
        builder.AddComponentParameter(66, "Label", "Start på siden");
        builder.AddComponentParameter(67, "Variant", Variant.Outlined);
        builder.AddComponentParameter(68, "Margin", Margin.Dense);
        builder.AddComponentParameter(69, "Class", "mb-2");
        builder.AddAttribute(70, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudSelectItem<string>>(71);
            b.AddComponentParameter(72, "Value", NoStart);
            b.AddAttribute(73, "ChildContent", (RenderFragment)(c => c.AddContent(74, "(ingen — der hvor brugeren står)")));
            b.CloseComponent();
            // One option per help route, labelled with the title followed by the route in
            // parentheses.
            foreach (var route in _routes)
            {
                b.OpenComponent<MudSelectItem<string>>(75);
                b.AddComponentParameter(76, "Value", route.Route);
                b.AddAttribute(77, "ChildContent", (RenderFragment)(c =>
                {
                    c.AddContent(78, route.Title);
                    c.AddContent(79, " (");
                    // An empty route is the front page, so it is labelled "forsiden" rather than
                    // showing empty parentheses.
                    c.AddContent(80, route.Route.Length == 0 ? "forsiden" : route.Route);
                    c.AddContent(81, ")");
                }));
                b.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(83);
        builder.AddComponentParameter(84, "Label", "Beskrivelse (én linje)");
        builder.AddComponentParameter(85, "Variant", Variant.Outlined);
        builder.AddComponentParameter(86, "Margin", Margin.Dense);
        builder.AddComponentParameter(87, "Class", "mb-2");
        builder.AddComponentParameter(88, "Value", Draft.Description);
        builder.AddComponentParameter(89, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Draft.Description = v));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(91);
        builder.AddComponentParameter(92, "Label", "Indledning");
        builder.AddComponentParameter(93, "Lines", 3);
        builder.AddComponentParameter(94, "Variant", Variant.Outlined);
        builder.AddComponentParameter(95, "Margin", Margin.Dense);
        builder.AddComponentParameter(96, "Class", "mb-3");
        builder.AddComponentParameter(97, "Value", Draft.Intro);
        builder.AddComponentParameter(98, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Draft.Intro = v));
        builder.CloseComponent();

        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "d-flex flex-wrap gap-1 mb-2");
        builder.OpenComponent<MudButton>(102);
        // The record button's variant, colour, icon and text all follow _recording, so the same
        // button both starts and stops recording.
        builder.AddComponentParameter(103, "Variant", _recording ? Variant.Filled : Variant.Outlined);
        builder.AddComponentParameter(104, "Color", _recording ? Color.Warning : Color.Default);
        builder.AddComponentParameter(105, "Size", Size.Small);
        builder.AddComponentParameter(106, "StartIcon", _recording
            ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 6h12v12H6z\"/>"
            : "<path d=\"M24 24H0V0h24v24z\" fill=\"none\"/><circle cx=\"12\" cy=\"12\" r=\"8\"/>");
        builder.AddComponentParameter(107, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleRecordAsync));
        builder.AddAttribute(108, "ChildContent", (RenderFragment)(b => b.AddContent(109, _recording ? "Stop optagelse" : "Optag")));
        builder.CloseComponent();
        builder.OpenComponent<MudButton>(111);
        builder.AddComponentParameter(112, "Variant", Variant.Outlined);
        builder.AddComponentParameter(113, "Size", Size.Small);
        builder.AddComponentParameter(114, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
        builder.AddComponentParameter(115, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddStep));
        builder.AddAttribute(116, "ChildContent", (RenderFragment)(b => b.AddContent(117, "Tilføj trin")));
        builder.CloseComponent();
        builder.OpenComponent<MudButton>(119);
        builder.AddComponentParameter(120, "Variant", Variant.Outlined);
        builder.AddComponentParameter(121, "Size", Size.Small);
        builder.AddComponentParameter(122, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M8 5v14l11-7z\"/>");
        // Playing is disabled when there are no steps. This button always starts at step index 0;
        // each step card has its own play-from-here button.
        builder.AddComponentParameter(123, "Disabled", Draft.Steps.Count == 0);
        builder.AddComponentParameter(124, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PlayAsync(0)));
        builder.AddAttribute(125, "ChildContent", (RenderFragment)(b => b.AddContent(126, "Afspil guide")));
        builder.CloseComponent();
        builder.OpenComponent<MudButton>(128);
        builder.AddComponentParameter(129, "Variant", Variant.Filled);
        builder.AddComponentParameter(130, "Color", Color.Primary);
        builder.AddComponentParameter(131, "Size", Size.Small);
        builder.AddComponentParameter(132, "StartIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm2 16H5V5h11.17L19 7.83V19zm-7-7c-1.66 0-3 1.34-3 3s1.34 3 3 3 3-1.34 3-3-1.34-3-3-3zM6 6h9v4H6z\"/>");
        // Disabled when no store is registered, which matches the early return in SaveAsync.
        builder.AddComponentParameter(133, "Disabled", _store is null);
        builder.AddComponentParameter(134, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddAttribute(135, "ChildContent", (RenderFragment)(b => b.AddContent(136, "Gem")));
        builder.CloseComponent();
        builder.OpenComponent<MudButton>(138);
        builder.AddComponentParameter(139, "Variant", Variant.Outlined);
        builder.AddComponentParameter(140, "Size", Size.Small);
        builder.AddComponentParameter(141, "StartIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>");
        builder.AddComponentParameter(142, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyMarkdownAsync));
        builder.AddAttribute(143, "ChildContent", (RenderFragment)(b => b.AddContent(144, "Kopiér markdown")));
        builder.CloseComponent();
        builder.OpenComponent<MudButton>(146);
        builder.AddComponentParameter(147, "Variant", Variant.Outlined);
        builder.AddComponentParameter(148, "Size", Size.Small);
        builder.AddComponentParameter(149, "StartIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\" x=\"0\"/></g><g><g><polygon points=\"19,9 20.25,6.25 23,5 20.25,3.75 19,1 17.75,3.75 15,5 17.75,6.25\"/><polygon points=\"19,15 17.75,17.75 15,19 17.75,20.25 19,23 20.25,20.25 23,19 20.25,17.75\"/><path d=\"M11.5,9.5L9,4L6.5,9.5L1,12l5.5,2.5L9,20l2.5-5.5L17,12L11.5,9.5z M9.99,12.99L9,15.17l-0.99-2.18L5.83,12l2.18-0.99 L9,8.83l0.99,2.18L12.17,12L9.99,12.99z\"/></g></g>");
        builder.AddComponentParameter(150, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyPromptAsync));
        builder.AddAttribute(151, "ChildContent", (RenderFragment)(b => b.AddContent(152, "Kopiér forfatter-prompt")));
        builder.CloseComponent();
        builder.CloseElement();

        // Shown only while recording, as a reminder that each click or field entry becomes a step.
        if (_recording)
        {
            builder.OpenComponent<MudText>(153);
            builder.AddComponentParameter(154, "Typo", Typo.caption);
            builder.AddComponentParameter(155, "Color", Color.Warning);
            builder.AddComponentParameter(156, "Class", "d-block mb-2");
            builder.AddAttribute(157, "ChildContent", (RenderFragment)(b =>
                b.AddContent(158, "Optager: klik på elementer med anker, eller skriv i felter — hvert klik/felt bliver et trin.")));
            builder.CloseComponent();
        }

        // The note from the last play, save or copy action. ToggleRecordAsync clears it.
        if (_note is not null)
        {
            builder.OpenComponent<MudText>(159);
            builder.AddComponentParameter(160, "Typo", Typo.caption);
            builder.AddComponentParameter(161, "Color", _noteIsError ? Color.Error : Color.Success);
            builder.AddComponentParameter(162, "Class", "d-block mb-2");
            builder.AddAttribute(163, "ChildContent", (RenderFragment)(b => b.AddContent(164, _note)));
            builder.CloseComponent();
        }

        // Each GuideProblem goes on its own line in a block span. AddContent renders the problem's
        // string form.
        if (_problems.Count > 0)
        {
            builder.OpenComponent<MudText>(165);
            builder.AddComponentParameter(166, "Typo", Typo.caption);
            builder.AddComponentParameter(167, "Color", Color.Warning);
            builder.AddComponentParameter(168, "Class", "d-block mb-2");
            builder.AddAttribute(169, "ChildContent", (RenderFragment)(b =>
            {
                foreach (var problem in _problems)
                {
                    b.OpenElement(170, "span");
                    b.AddAttribute(171, "class", "d-block");
                    b.AddContent(172, problem);
                    b.CloseElement();
                }
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudText>(173);
        builder.AddComponentParameter(174, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(175, "Class", "mb-1");
        builder.AddAttribute(176, "ChildContent", (RenderFragment)(b =>
        {
            b.AddContent(177, "Trin (");
            b.AddContent(178, Draft.Steps.Count);
            b.AddContent(179, ")");
        }));
        builder.CloseComponent();

        // The loop variable is copied into index because a C# for-loop variable is shared across
        // iterations. Without the copy, every step's move, play and delete lambdas would see the
        // final count.
        for (var i = 0; i < Draft.Steps.Count; i++)
        {
            var index = i;
            var step = Draft.Steps[index];
            builder.OpenComponent<MudPaper>(180);
            builder.AddComponentParameter(181, "Outlined", true);
            builder.AddComponentParameter(182, "Class", "pa-2 mb-2");
            builder.AddAttribute(183, "ChildContent", (RenderFragment)(b => BuildStep(b, index, step)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Renders one step card. Every input writes directly to the given step object, and the buttons
    /// act on the step's position as it was at render time.
    /// </summary>
    private void BuildStep(RenderTreeBuilder b, int index, GuideStepDraft step)
    {
        b.OpenElement(184, "div");
        b.AddAttribute(185, "class", "d-flex align-center gap-1 mb-1");
        b.OpenComponent<MudText>(186);
        b.AddComponentParameter(187, "Typo", Typo.caption);
        b.AddComponentParameter(188, "Class", "mr-auto");
        b.AddAttribute(189, "ChildContent", (RenderFragment)(c =>
        {
            c.OpenElement(190, "b");
            c.AddContent(191, index + 1);
            c.CloseElement();
            c.AddContent(192, " ");
            // A plain step has no anchor, so its header shows "tekst-trin" instead of an anchor
            // id.
            c.AddContent(193, step.IsPlain ? "tekst-trin" : step.Anchor);
        }));
        b.CloseComponent();
        b.OpenComponent<MudIconButton>(195);
        b.AddComponentParameter(196, "Size", Size.Small);
        b.AddComponentParameter(197, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M8 5v14l11-7z\"/>");
        b.AddComponentParameter(198, "title", "Afspil fra dette trin");
        b.AddComponentParameter(199, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PlayAsync(index)));
        b.CloseComponent();
        b.OpenComponent<MudIconButton>(201);
        b.AddComponentParameter(202, "Size", Size.Small);
        b.AddComponentParameter(203, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4 12l1.41 1.41L11 7.83V20h2V7.83l5.58 5.59L20 12l-8-8-8 8z\"/>");
        // Up is disabled on the first step and down on the last. Move also ignores out-of-range
        // targets.
        b.AddComponentParameter(204, "Disabled", index == 0);
        b.AddComponentParameter(205, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(index, -1)));
        b.CloseComponent();
        b.OpenComponent<MudIconButton>(207);
        b.AddComponentParameter(208, "Size", Size.Small);
        b.AddComponentParameter(209, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 12l-1.41-1.41L13 16.17V4h-2v12.17l-5.58-5.59L4 12l8 8 8-8z\"/>");
        b.AddComponentParameter(210, "Disabled", index == Draft.Steps.Count - 1);
        b.AddComponentParameter(211, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(index, 1)));
        b.CloseComponent();
        b.OpenComponent<MudIconButton>(213);
        b.AddComponentParameter(214, "Size", Size.Small);
        b.AddComponentParameter(215, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M16 9v10H8V9h8m-1.5-6h-5l-1 1H5v2h14V4h-3.5l-1-1zM18 7H6v12c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7z\"/>");
        b.AddComponentParameter(216, "Color", Color.Error);
        // Removes by the index captured at render time. The rerender after the click renumbers the
        // remaining cards.
        b.AddComponentParameter(217, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Draft.Steps.RemoveAt(index)));
        b.CloseComponent();
        b.CloseElement();

        b.OpenComponent<MudTextField<string>>(219);
        b.AddComponentParameter(220, "Label", "Titel");
        b.AddComponentParameter(221, "Variant", Variant.Outlined);
        b.AddComponentParameter(222, "Margin", Margin.Dense);
        b.AddComponentParameter(223, "Class", "mb-1");
        b.AddComponentParameter(224, "Value", step.Title);
        b.AddComponentParameter(225, "ValueChanged", EventCallback.Factory.Create<string>(this, v => step.Title = v));
        b.CloseComponent();

        b.OpenElement(227, "div");
        b.AddAttribute(228, "class", "d-flex gap-1 mb-1");
        // Suggestions come from the anchors registered on the current page. With CoerceValue the
        // typed text is kept even if it is not in the list, and clearing the text resets the
        // value, which turns the step into a text step.
        b.OpenComponent<MudAutocomplete<string>>(229);
        b.AddComponentParameter(230, "Label", "Anker (tomt = tekst-trin)");
        b.AddComponentParameter(231, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(SearchAnchorsAsync));
        b.AddComponentParameter(232, "CoerceValue", true);
        b.AddComponentParameter(233, "CoerceText", false);
        b.AddComponentParameter(234, "Clearable", true);
        b.AddComponentParameter(235, "ResetValueOnEmptyText", true);
        b.AddComponentParameter(236, "Variant", Variant.Outlined);
        b.AddComponentParameter(237, "Margin", Margin.Dense);
        b.AddComponentParameter(238, "Dense", true);
        b.AddComponentParameter(239, "Style", "flex:2");
        b.AddComponentParameter(240, "Value", step.Anchor);
        b.AddComponentParameter(241, "ValueChanged", EventCallback.Factory.Create<string>(this, v => step.Anchor = v));
        b.CloseComponent();
        b.OpenComponent<MudSelect<string>>(243);
        // A null Page is shown as "", the "(arves)" option meaning the page is inherited. Choosing
        // that option writes null back, so an empty string is never stored.
        b.AddComponentParameter(244, "Value", step.Page ?? "");
        b.AddComponentParameter(245, "ValueChanged", EventCallback.Factory.Create<string>(this, v => step.Page = v.Length == 0 ? null : v));
        b.AddComponentParameter(246, "Label", "Side");
        b.AddComponentParameter(247, "Variant", Variant.Outlined);
        b.AddComponentParameter(248, "Margin", Margin.Dense);
        b.AddComponentParameter(249, "Dense", true);
        b.AddComponentParameter(250, "Style", "flex:1");
        b.AddAttribute(251, "ChildContent", (RenderFragment)(c =>
        {
            c.OpenComponent<MudSelectItem<string>>(252);
            c.AddComponentParameter(253, "Value", "");
            c.AddAttribute(254, "ChildContent", (RenderFragment)(d => d.AddContent(255, "(arves)")));
            c.CloseComponent();
            foreach (var context in _contexts)
            {
                c.OpenComponent<MudSelectItem<string>>(256);
                c.AddComponentParameter(257, "Value", context);
                c.AddAttribute(258, "ChildContent", (RenderFragment)(d => d.AddContent(259, context)));
                c.CloseComponent();
            }
        }));
        b.CloseComponent();
        b.CloseElement();

        b.OpenElement(261, "div");
        b.AddAttribute(262, "class", "d-flex gap-1 mb-1");
        b.OpenComponent<MudSelect<string>>(263);
        b.AddComponentParameter(264, "Label", "Handling");
        b.AddComponentParameter(265, "Variant", Variant.Outlined);
        b.AddComponentParameter(266, "Margin", Margin.Dense);
        b.AddComponentParameter(267, "Dense", true);
        b.AddComponentParameter(268, "Style", "flex:1");
        // Allowed actions are "none", "click", "type" and "select".
        b.AddComponentParameter(269, "Value", step.Action);
        b.AddComponentParameter(270, "ValueChanged", EventCallback.Factory.Create<string>(this, v => step.Action = v));
        b.AddAttribute(271, "ChildContent", (RenderFragment)(c =>
        {
            c.OpenComponent<MudSelectItem<string>>(272);
            c.AddComponentParameter(273, "Value", "none");
            c.AddAttribute(274, "ChildContent", (RenderFragment)(d => d.AddContent(275, "ingen")));
            c.CloseComponent();
            c.OpenComponent<MudSelectItem<string>>(277);
            c.AddComponentParameter(278, "Value", "click");
            c.AddAttribute(279, "ChildContent", (RenderFragment)(d => d.AddContent(280, "klik")));
            c.CloseComponent();
            c.OpenComponent<MudSelectItem<string>>(282);
            c.AddComponentParameter(283, "Value", "type");
            c.AddAttribute(284, "ChildContent", (RenderFragment)(d => d.AddContent(285, "skriv")));
            c.CloseComponent();
            c.OpenComponent<MudSelectItem<string>>(287);
            c.AddComponentParameter(288, "Value", "select");
            c.AddAttribute(289, "ChildContent", (RenderFragment)(d => d.AddContent(290, "vælg")));
            c.CloseComponent();
        }));
        b.CloseComponent();
        b.OpenComponent<MudSelect<string>>(292);
        b.AddComponentParameter(293, "Label", "Vent på");
        b.AddComponentParameter(294, "Variant", Variant.Outlined);
        b.AddComponentParameter(295, "Margin", Margin.Dense);
        b.AddComponentParameter(296, "Dense", true);
        b.AddComponentParameter(297, "Style", "flex:1");
        // Allowed wait modes are "none" (the Next button), "click" on the target, "value" (a new
        // field value) and "page" (arrival on a page).
        b.AddComponentParameter(298, "Value", step.Wait);
        b.AddComponentParameter(299, "ValueChanged", EventCallback.Factory.Create<string>(this, v => step.Wait = v));
        b.AddAttribute(300, "ChildContent", (RenderFragment)(c =>
        {
            c.OpenComponent<MudSelectItem<string>>(301);
            c.AddComponentParameter(302, "Value", "none");
            c.AddAttribute(303, "ChildContent", (RenderFragment)(d => d.AddContent(304, "Næste-knappen")));
            c.CloseComponent();
            c.OpenComponent<MudSelectItem<string>>(306);
            c.AddComponentParameter(307, "Value", "click");
            c.AddAttribute(308, "ChildContent", (RenderFragment)(d => d.AddContent(309, "klik på målet")));
            c.CloseComponent();
            c.OpenComponent<MudSelectItem<string>>(311);
            c.AddComponentParameter(312, "Value", "value");
            c.AddAttribute(313, "ChildContent", (RenderFragment)(d => d.AddContent(314, "ny værdi i feltet")));
            c.CloseComponent();
            c.OpenComponent<MudSelectItem<string>>(316);
            c.AddComponentParameter(317, "Value", "page");
            c.AddAttribute(318, "ChildContent", (RenderFragment)(d => d.AddContent(319, "ankomst til side")));
            c.CloseComponent();
        }));
        b.CloseComponent();
        b.OpenComponent<MudSelect<string>>(321);
        b.AddComponentParameter(322, "Label", "Placering");
        b.AddComponentParameter(323, "Variant", Variant.Outlined);
        b.AddComponentParameter(324, "Margin", Margin.Dense);
        b.AddComponentParameter(325, "Dense", true);
        b.AddComponentParameter(326, "Style", "flex:1");
        // One option per GuidePlacement member. The stored value and the shown label are both
        // PlacementName of that member.
        b.AddComponentParameter(327, "Value", step.Placement);
        b.AddComponentParameter(328, "ValueChanged", EventCallback.Factory.Create<string>(this, v => step.Placement = v));
        b.AddAttribute(329, "ChildContent", (RenderFragment)(c =>
        {
            foreach (var placement in Enum.GetValues<GuidePlacement>())
            {
                c.OpenComponent<MudSelectItem<string>>(330);
                c.AddComponentParameter(331, "Value", GuideDocument.PlacementName(placement));
                c.AddAttribute(332, "ChildContent", (RenderFragment)(d => d.AddContent(333, GuideDocument.PlacementName(placement))));
                c.CloseComponent();
            }
        }));
        b.CloseComponent();
        b.CloseElement();

        b.OpenComponent<MudCheckBox<bool>>(335);
        b.AddComponentParameter(336, "Dense", true);
        b.AddComponentParameter(337, "Size", Size.Small);
        b.AddComponentParameter(338, "Label", "Mørk maske om resten af siden");
        b.AddComponentParameter(339, "Class", "mb-1");
        b.AddComponentParameter(340, "Value", step.Mask);
        b.AddComponentParameter(341, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => step.Mask = v));
        b.CloseComponent();

        // The wait-page picker only appears for page waits. WaitPage keeps its value when the mode
        // changes, and PageOf only reads it when Wait is "page".
        if (step.Wait == "page")
        {
            b.OpenComponent<MudSelect<string>>(342);
            b.AddComponentParameter(343, "Label", "Siden der ventes på");
            b.AddComponentParameter(344, "Variant", Variant.Outlined);
            b.AddComponentParameter(345, "Margin", Margin.Dense);
            b.AddComponentParameter(346, "Dense", true);
            b.AddComponentParameter(347, "Class", "mb-1");
            b.AddComponentParameter(348, "Value", step.WaitPage);
            b.AddComponentParameter(349, "ValueChanged", EventCallback.Factory.Create<string>(this, v => step.WaitPage = v));
            b.AddAttribute(350, "ChildContent", (RenderFragment)(c =>
            {
                foreach (var context in _contexts)
                {
                    c.OpenComponent<MudSelectItem<string>>(351);
                    c.AddComponentParameter(352, "Value", context);
                    c.AddAttribute(353, "ChildContent", (RenderFragment)(d => d.AddContent(354, context)));
                    c.CloseComponent();
                }
            }));
            b.CloseComponent();
        }

        // Field and Value stay visible when either already holds text, even after the action is
        // set back to "none", so existing data can still be seen and cleared.
        if (step.Action != "none" || step.Field.Length > 0 || step.Value.Length > 0)
        {
            b.OpenElement(355, "div");
            b.AddAttribute(356, "class", "d-flex gap-1 mb-1");
            b.OpenComponent<MudTextField<string>>(357);
            b.AddComponentParameter(358, "Label", "Felt (label/knaptekst/nr.)");
            b.AddComponentParameter(359, "Variant", Variant.Outlined);
            b.AddComponentParameter(360, "Margin", Margin.Dense);
            b.AddComponentParameter(361, "Style", "flex:1");
            b.AddComponentParameter(362, "Value", step.Field);
            b.AddComponentParameter(363, "ValueChanged", EventCallback.Factory.Create<string>(this, v => step.Field = v));
            b.CloseComponent();
            b.OpenComponent<MudTextField<string>>(365);
            b.AddComponentParameter(366, "Label", "Værdi");
            b.AddComponentParameter(367, "Variant", Variant.Outlined);
            b.AddComponentParameter(368, "Margin", Margin.Dense);
            b.AddComponentParameter(369, "Style", "flex:1");
            b.AddComponentParameter(370, "Value", step.Value);
            b.AddComponentParameter(371, "ValueChanged", EventCallback.Factory.Create<string>(this, v => step.Value = v));
            b.CloseComponent();
            b.CloseElement();
        }

        b.OpenComponent<MudTextField<string>>(372);
        b.AddComponentParameter(373, "Label", "Tekst (markdown)");
        b.AddComponentParameter(374, "Lines", 2);
        b.AddComponentParameter(375, "Variant", Variant.Outlined);
        b.AddComponentParameter(376, "Margin", Margin.Dense);
        b.AddComponentParameter(377, "Value", step.Markdown);
        b.AddComponentParameter(378, "ValueChanged", EventCallback.Factory.Create<string>(this, v => step.Markdown = v));
        b.CloseComponent();
    }

    /// <summary>
    /// Order matters here: the draft must be settled before the lists load, and Validate runs last
    /// against the final draft.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _store = Services.GetService<IGuideStore>();
        // Keeps the current draft unless there is none or Initial belongs to another context. For
        // example, reopening guide A keeps unsaved edits to A, opening guide B replaces them, and
        // a null Initial never replaces an existing draft.
        if (Guide.Draft is null || (Initial is not null && Guide.Draft.Context != Initial.Context))
        {
            Guide.Draft = Initial is null ? new GuideDraft() : GuideDraft.From(Initial);
        }

        // When the tree is null, both lists stay empty and the dropdowns show only their fixed
        // options.
        var tree = await Library.GetTreeAsync();
        if (tree is not null)
        {
            // Guide entries are left out so a guide cannot be picked as its own start page. The
            // null-forgiving operator is backed by the Route filter.
            _routes = tree.AllItems()
                .Where(i => i.Route is not null && !i.Context.StartsWith("guide-"))
                .Select(i => (i.Title, i.Route!))
                .ToList();
            // Contexts are normalized before filtering and Distinct, so spellings that normalize
            // the same way collapse into one option.
            _contexts = tree.AllItems()
                .Select(i => HelpDocumentParser.NormalizeContext(i.Context))
                .Where(c => !c.StartsWith("guide-")).Distinct().ToList();
        }

        // Fills _problems so the first render already lists the draft's issues.
        Validate();
    }

    /// <summary>
    /// Converts the draft with the library's context resolver and keeps its Problems list. If the
    /// conversion throws, the list becomes one "error" problem carrying the exception message, so
    /// the editor shows the failure instead of crashing. It runs on init, after every recorded
    /// event, and before play and save.
    /// </summary>
    private void Validate()
    {
        try
        {
            _problems = Draft.ToDocument(Library.Options.ResolveContext).Problems.ToList();
        }
        catch (Exception ex)
        {
            _problems = [new GuideProblem(Draft.Context, null, "error", ex.Message)];
        }
    }

    /// <summary>
    /// Anchor ids registered on the current page, sorted ordinally. Blank or whitespace text
    /// returns all of them; otherwise the trimmed text is matched case-insensitively anywhere in
    /// the id. For example, " Save " matches "toolbar-save".
    /// </summary>
    private Task<IEnumerable<string>> SearchAnchorsAsync(string? text, CancellationToken ct)
    {
        var all = Registry.Current.Select(a => a.Id).OrderBy(id => id, StringComparer.Ordinal);
        IEnumerable<string> hits = string.IsNullOrWhiteSpace(text)
            ? all
            : all.Where(id => id.Contains(text!.Trim(), StringComparison.OrdinalIgnoreCase));
        return Task.FromResult(hits);
    }

    /// <summary>
    /// New steps start with Page null, meaning they inherit the page of the steps before them.
    /// </summary>
    private void AddStep() => Draft.Steps.Add(new GuideStepDraft { Page = null });

    /// <summary>
    /// Swaps the step with its neighbour. A move past either end is a no-op; for example, index 0
    /// with delta -1 gives to = -1 and returns.
    /// </summary>
    private void Move(int index, int delta)
    {
        var to = index + delta;
        if (to < 0 || to >= Draft.Steps.Count) return;
        (Draft.Steps[index], Draft.Steps[to]) = (Draft.Steps[to], Draft.Steps[index]);
    }

    /// <summary>
    /// The flag is flipped before awaiting JS, so the rerender shows the new state. Starting passes
    /// the cached reference to the recorder; stopping tells the JS side to stop.
    /// </summary>
    private async Task ToggleRecordAsync()
    {
        _recording = !_recording;
        _note = null;
        if (_recording)
        {
            _selfRef ??= DotNetObjectReference.Create(this);
            await Js.GuideRecordAsync(_selfRef);
        }
        else
        {
            await Js.GuideRecordOffAsync();
        }
    }

    /// <summary>
    /// Called from JS for each recorded click or field entry. InvokeAsync moves the work onto the
    /// renderer's context, and StateHasChanged is needed because this is not a Blazor event
    /// handler.
    /// </summary>
    [JSInvokable]
    public Task OnRecorded(string kind, string anchor, string label, string value) => InvokeAsync(() =>
    {
        // The context of the page the user is on now, used as the new step's page when it differs
        // from the inherited one.
        var rendered = Library.Options.ResolveContext(CurrentRoute());
        var key = $"{kind}|{anchor}|{label}";
        var isType = kind == "type";
        // Repeated typing is merged: a "type" event with the same kind, anchor and label as the
        // last event, within 30 seconds, overwrites the last step's Value. For example, "a" then
        // "ab" in the same field 5 s later leaves one step with Value "ab". The timestamp is
        // refreshed on each event, so steady typing keeps merging.
        if (isType && key == _lastRecordedKey && DateTime.UtcNow - _lastRecorded < TimeSpan.FromSeconds(30) && Draft.Steps.Count > 0)
        {
            var last = Draft.Steps[^1];
            last.Value = value ?? "";
        }
        else
        {
            // The page the new step would inherit: the effective page of the last step, or the
            // resolved Start for the first step, or null. If it equals the current page the step
            // stores null. For example, if Start resolves to X and the first click is on X, Page
            // is null; a later click on Y stores Y.
            var prevPage = Draft.Steps.Count > 0 ? PageOf(Draft.Steps.Count - 1) : Draft.Start is null ? null : Library.Options.ResolveContext(Draft.Start);
            Draft.Steps.Add(new GuideStepDraft
            {
                Title = string.IsNullOrWhiteSpace(label) ? anchor : label,
                Anchor = anchor,
                Page = prevPage == rendered ? null : rendered,
                Action = isType ? "type" : "click",
                Field = isType && !string.IsNullOrWhiteSpace(label) ? label : "",
                Value = isType ? value ?? "" : "",
                Wait = isType ? "value" : "click"
            });
        }

        // Updated on every event, including merged ones, so the merge window is measured from the
        // latest keystroke.
        _lastRecordedKey = key;
        _lastRecorded = DateTime.UtcNow;
        Validate();
        StateHasChanged();
    });

    /// <summary>
    /// Walks back from index to find the page a step runs on. Within one step, a page wait with a
    /// WaitPage wins over that step's Page. For example, with steps [Page "a"], [Wait "page",
    /// WaitPage "b"] and [Page null], PageOf(2) returns "b". With no match it falls back to the
    /// resolved Start, or null.
    /// </summary>
    private string? PageOf(int index)
    {
        for (var i = index; i >= 0; i--)
        {
            var s = Draft.Steps[i];
            if (s.Wait == "page" && s.WaitPage.Length > 0) return s.WaitPage;
            if (s.Page is not null) return s.Page;
        }

        return Draft.Start is null ? null : Library.Options.ResolveContext(Draft.Start);
    }

    /// <summary>
    /// Recording is turned off first so playback does not run with the recorder active. Validate
    /// refreshes the problem list before the draft is converted again for playback. A false result
    /// from StartAsync or an exception is shown as an error note; a successful start leaves the
    /// note unchanged.
    /// </summary>
    private async Task PlayAsync(int startAt)
    {
        if (_recording) await ToggleRecordAsync();
        Validate();
        try
        {
            var doc = Draft.ToDocument(Library.Options.ResolveContext);
            if (!await Guide.StartAsync(doc, startAt))
            {
                _note = Guide.Message;
                _noteIsError = true;
            }
        }
        catch (Exception ex)
        {
            _note = $"Kunne ikke afspille: {ex.Message}";
            _noteIsError = true;
        }
    }

    /// <summary>
    /// Saves the converted draft through the store, then calls Library.Invalidate. The note reports
    /// the file name and the guides group title and reminds the user to run the index command. Any
    /// failure in conversion or saving is shown as an error note.
    /// </summary>
    private async Task SaveAsync()
    {
        if (_store is null) return;
        Validate();
        try
        {
            var doc = Draft.ToDocument(Library.Options.ResolveContext);
            await _store.SaveAsync(doc);
            Library.Invalidate();
            _note = $"Gemt som {doc.FileName} og tilføjet træets \"{Library.Options.GuidesGroupTitle}\". Kør norrilor index for at opdatere kataloget.";
            _noteIsError = false;
        }
        catch (Exception ex)
        {
            _note = $"Kunne ikke gemme: {ex.Message}";
            _noteIsError = true;
        }
    }

    /// <summary>
    /// Copies the current draft as markdown to the clipboard through the JS helper.
    /// </summary>
    private async Task CopyMarkdownAsync()
    {
        await Js.CopyTextAsync(Draft.ToMarkdown());
        _note = "Markdown kopieret.";
        _noteIsError = false;
    }

    /// <summary>
    /// Builds a plain-text authoring brief: the file and group to use, the step format, the anchors
    /// registered on the current page, the current markdown in a fenced block, any known problems,
    /// and the task. The result is copied to the clipboard.
    /// </summary>
    private async Task CopyPromptAsync()
    {
        var sb = new StringBuilder();
        sb.AppendLine("Forfatteropgave: skriv/ret en GUIDE (interaktiv rundvisning) i hjælpen — følg kapitlet \"Guides\" i AUTHORING.md i indholdsmappen.");
        sb.AppendLine($"Fil: {Draft.Context}.md (skal stå i helptree.json under gruppen \"{Library.Options.GuidesGroupTitle}\").");
        sb.AppendLine("Hvert trin er en \"## Titel {#anker}\"-sektion med koder øverst (page, placement, action, field, value, wait) og 1-3 sætningers brødtekst under en blank linje; en overskrift uden anker er et tekst-trin.");
        var anchors = Registry.Current;
        sb.AppendLine(anchors.Count == 0 ? "Ingen ankre registreret på den aktuelle side." : $"Ankre på den aktuelle side ({Library.Options.ResolveContext(CurrentRoute())}): {string.Join(", ", anchors.Select(a => a.Id))}");
        sb.AppendLine();
        sb.AppendLine("Nuværende kladde (markdown):");
        sb.AppendLine("```markdown");
        sb.Append(Draft.ToMarkdown());
        sb.AppendLine("```");
        if (_problems.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine("Kendte problemer i kladden:");
            foreach (var p in _problems) sb.AppendLine($"- {p}");
        }

        sb.AppendLine();
        sb.AppendLine("Opgave: Gør guiden færdig — korte, konkrete trin i du-form, rigtige ankre (tjek appens .razor-kode), wait: page=… på trin der skifter side. Kør derefter norrilor validate --source <SolvaVel> og norrilor index.");

        await Js.CopyTextAsync(sb.ToString());
        _note = "Prompt kopieret — sæt den ind i Claude Code.";
        _noteIsError = false;
    }

    /// <summary>
    /// Returns the base-relative path without its query or fragment, in the same form the route
    /// list uses. For example, "orders/12?tab=2#top" gives "orders/12", and the base URL itself
    /// gives "", the front page.
    /// </summary>
    private string CurrentRoute()
    {
        var rel = Nav.ToBaseRelativePath(Nav.Uri);
        var i = rel.IndexOfAny(['?', '#']);
        return i >= 0 ? rel[..i] : rel;
    }

    /// <summary>
    /// Stops recording through the normal toggle, so state and JS agree, before telling the parent
    /// to close.
    /// </summary>
    private async Task CloseAsync()
    {
        if (_recording) await ToggleRecordAsync();
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Turns the JS recorder off directly instead of toggling, since the component is going away,
    /// and then disposes the reference so JS can no longer call OnRecorded.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_recording) await Js.GuideRecordOffAsync();
        _selfRef?.Dispose();
    }
}
