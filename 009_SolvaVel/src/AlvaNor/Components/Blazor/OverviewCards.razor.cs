/*
 * Renders a responsive grid of clickable navigation cards from the Items list, building the render
 * tree in code instead of markup. BuildRenderTree wraps each Card in a MudItem and passes it to
 * RenderCard. RenderCard draws the outlined card and an optional note for disabled cards, and
 * hands the icon, title and description to RenderCardBody. A click on any card goes to Open, which
 * navigates to the card's Href only when the card is enabled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace LcComponents;

/// <summary>
/// Overview navigation card grid
/// </summary>
public class  OverviewCards :  ComponentBase
{

    /// <summary>
    /// Brug program navigationsmanager
    /// </summary>
    [Inject] NavigationManager nav { get; set; }

    // ── Parameter ──────────────────────────────────
    [Parameter, EditorRequired]
    public IReadOnlyList<OverviewCards.Card> Items { get; set; } = [];

    // ── Layout ─────────────────────────────────────
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers belong to source positions, not to items, so every card in the loop
        // reuses 4 to 8. Blazor's diffing depends on these numbers staying fixed for each
        // position.
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Class", "px-4");
        builder.AddComponentParameter(2, "Spacing", 3);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(grid =>
        {
            foreach (Card card in Items)
            {
                grid.OpenComponent<MudItem>(4);
                // Column spans out of 12: one card per row on extra-small screens, two from sm (12
                // / 6 = 2) and three from md (12 / 4 = 3).
                grid.AddComponentParameter(5, "xs", 12);
                grid.AddComponentParameter(6, "sm", 6);
                grid.AddComponentParameter(7, "md", 4);
                // Each loop iteration has its own card variable, so each fragment draws the card
                // it was created for.
                grid.AddAttribute(8, "ChildContent", (RenderFragment)(item => RenderCard(item, card)));
                grid.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void RenderCard(RenderTreeBuilder builder, Card card)
    {
        builder.OpenComponent<MudCard>(9);
        builder.AddComponentParameter(10, "Outlined", true);
        builder.AddComponentParameter(11, "Class", "h-100 d-flex flex-column");
        builder.AddComponentParameter(12, "data-help-field", card.Title);
        // A disabled card differs here only in style: it is dimmed to half opacity and loses the
        // pointer cursor.
        builder.AddComponentParameter(13, "Style", card.Enabled ? "cursor:pointer" : "opacity:.5");
        // The click handler is attached to every card, including disabled ones. Open checks
        // Enabled, so clicking a disabled card does nothing.
        builder.AddComponentParameter(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(card)));
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudCardContent>(16);
            content.AddComponentParameter(17, "Class", "flex-grow-1");
            content.AddAttribute(18, "ChildContent", (RenderFragment)(body => RenderCardBody(body, card)));
            content.CloseComponent();

            // The note appears only on a disabled card whose DisabledNote has non-whitespace text.
            // An enabled card never shows its note.
            if (!card.Enabled && !string.IsNullOrWhiteSpace(card.DisabledNote))
            {
                // Numbers 35 to 42 continue after RenderCardBody's 19 to 34, so no two source
                // positions share a number.
                content.OpenComponent<MudCardActions>(35);
                content.AddAttribute(36, "ChildContent", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<MudText>(37);
                    actions.AddComponentParameter(38, "Typo", Typo.caption);
                    actions.AddComponentParameter(39, "Class", "px-2");
                    // Lets a long note wrap, breaking inside words if needed, so it stays within
                    // the card width.
                    actions.AddComponentParameter(40, "Style", "white-space:normal;overflow-wrap:anywhere;");
                    actions.AddAttribute(41, "ChildContent", (RenderFragment)(text => text.AddContent(42, card.DisabledNote)));
                    actions.CloseComponent();
                }));
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Static because it uses only the card passed in. It draws an icon and title row, then the
    /// optional description below it.
    /// </summary>
    private static void RenderCardBody(RenderTreeBuilder builder, Card card)
    {
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "d-flex align-center gap-2 mb-1");
        builder.OpenComponent<MudIcon>(21);
        builder.AddComponentParameter(22, "Size", Size.Small);
        // The icon uses the secondary color when the card is enabled and the default color when it
        // is disabled.
        builder.AddComponentParameter(23, "Color", card.Enabled ? Color.Secondary : Color.Default);
        builder.AddComponentParameter(24, "Icon", card.Icon);
        builder.CloseComponent();
        builder.AddMarkupContent(25, "\n                        ");
        builder.OpenComponent<MudText>(26);
        builder.AddComponentParameter(27, "Typo", Typo.subtitle1);
        builder.AddAttribute(28, "ChildContent", (RenderFragment)(text => text.AddContent(29, card.Title)));
        builder.CloseComponent();
        builder.CloseElement();

        // The description is left out when it is null, empty or whitespace, so the card then shows
        // only the title row.
        if (!string.IsNullOrWhiteSpace(card.Description))
        {
            builder.OpenComponent<MudText>(30);
            builder.AddComponentParameter(31, "Typo", Typo.body2);
            builder.AddComponentParameter(32, "Class", "mud-text-secondary");
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(text => text.AddContent(34, card.Description)));
            builder.CloseComponent();
        }
    }

    // ── Metoder ────────────────────────────────────
    private void Open(Card card) { if (card.Enabled) nav.NavigateTo(card.Href); }

    /// <summary>
    /// Represents a navigation card.
    /// </summary>
    /// <param name="Title">Title of the card.</param>
    /// <param name="Href">Target URL of the card.</param>
    /// <param name="Icon">Icon shown on the card.</param>
    /// <param name="Description">Optional descriptive text.</param>
    /// <param name="Enabled">Indicates if the card is active.</param>
    /// <param name="DisabledNote">Optional note for disabled cards.</param>
    /// <remarks>Immutable record.</remarks>
    public sealed record Card(
        string Title,
        string Href,
        string Icon,
        string? Description = null,
        bool Enabled = true,
        string? DisabledNote = null);
}
