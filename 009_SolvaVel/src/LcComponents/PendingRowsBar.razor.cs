/*
 * Renders a wrapping, scrollable strip of chips, one per pending LcNode. Clicking a chip passes
 * its node to OnShow, and closing it passes its position in Items to OnRemove. Only the first
 * MaxChips chips appear until a trailing toggle chip expands the strip. The private _expanded flag
 * survives re-renders and only that toggle flips it.
 */
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
namespace LcComponents;


public class PendingRowsBar : ComponentBase
{
    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; }
    [Parameter] public IReadOnlyList<LcNode> Items { get; set; } = Array.Empty<LcNode>();
    [Parameter] public int MaxChips { get; set; } = 6;
    [Parameter] public EventCallback<int> OnRemove { get; set; }
    [Parameter] public EventCallback<LcNode> OnShow { get; set; }
    /// <summary>
    /// Starts false, so the strip opens collapsed, and it is never reset when Items changes.
    /// </summary>
    private bool _expanded;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Items.Count > 0)
        {
            // With 9 items and MaxChips 6, the collapsed strip shows 6 chips and the expanded
            // strip shows all 9.
            var shown = _expanded ? Items.Count : Math.Min(Items.Count, MaxChips);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-wrap align-center gap-1");
            builder.AddAttribute(2, "style", "min-width:0;max-height:30vh;overflow-y:auto;");
            for (int i = 0; i < shown; i++)
            {
                // Copy of the loop counter for the close handler; capturing i directly would give
                // every chip the counter's final value.
                var index = i;
                var node = Items[index];
                builder.OpenComponent<MudChip<string>>(3);
                builder.AddComponentParameter(4, "Size", (Size?)Size.Small);
                builder.AddComponentParameter(5, "Color", (Color?)Color.Primary);
                builder.AddComponentParameter(6, "Variant", (Variant?)Variant.Outlined);
                builder.AddComponentParameter(7, "Text", ChipText(node));
                builder.AddComponentParameter(8, "title", ChipText(node));
                builder.AddComponentParameter(9, "Style", "max-width:260px;");
                builder.AddComponentParameter(10, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OnShow.InvokeAsync(node)));
                builder.AddComponentParameter(11, "OnClose",
                    EventCallback.Factory.Create<MudChip<string>>(this, _ => OnRemove.InvokeAsync(index)));
                builder.CloseComponent();
            }
            // The toggle appears only when items exceed MaxChips. With 9 items and MaxChips 6 it
            // reads +3 followed by the localized PendingMore text, or ShowFewer once expanded.
            if (Items.Count > MaxChips)
            {
                builder.OpenComponent<MudChip<string>>(12);
                builder.AddComponentParameter(13, "Size", (Size?)Size.Small);
                builder.AddComponentParameter(14, "Variant", (Variant?)Variant.Text);
                builder.AddComponentParameter(15, "Color", (Color?)Color.Primary);
                builder.AddComponentParameter(16, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => { _expanded = !_expanded; }));
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(content =>
                    content.AddContent(18, _expanded
                        ? localizer["ShowFewer"].ToString()
                        : $"+{Items.Count - MaxChips} {localizer["PendingMore"]}")));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Shows the label alone when the variant is blank or equals the label ignoring case in the
    /// current culture, otherwise label · variant. Label Pump with Variant pump gives Pump, and
    /// with Variant B gives Pump · B.
    /// </summary>
    private static string ChipText(LcNode node)
    {
        var v = node.Variant;
        return (string.IsNullOrWhiteSpace(v) || string.Equals(v, node.Label, StringComparison.CurrentCultureIgnoreCase))
            ? node.Label
            : node.Label + " · " + v;
    }
}
