/*
 * Renders a chip that holds a drop-down menu for picking one entry from two parallel lists, one of
 * display labels and one of values, and reports each pick or clearing to the parent through
 * OnItemSelected. BuildRenderTree chooses between two chip layouts by HasValue, and both use
 * RenderActivator for the clickable text and RenderMenuItems for the entries. Picking an entry
 * runs ItemSelected and closing the chip runs ClearSelection. Both callbacks use this component as
 * receiver, so Blazor re-renders it after each handler and the chip switches layout.
 */
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;
public class FilterSelector : ComponentBase
{
    [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;
    
    [Parameter] public string Label { get; set; } = null!;
    /// <summary>
    /// Paired by position with Values: the label shown for an entry and the value sent to the
    /// parent share the same index.
    /// </summary>
    [Parameter] public IEnumerable<string> Labels { get; set; } = null!;
    [Parameter] public IEnumerable<string> Values { get; set; } = null!;
    [Parameter] public Color Color { get; set; } = Color.Secondary;


    /// <summary>
    /// Receives the chosen value after a pick, and null after the chip is closed.
    /// </summary>
    [Parameter] public EventCallback<string> OnItemSelected { get; set; }
    
    private EventCallback OnClearSelectionCallback { get; set; }


    private string selectedLabel = null!;
    private string selectedValue = null!;
    private bool HasValue { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (HasValue)
        {
            // Sequence numbers 0–5 in this branch and 10–14 in the other differ, so the renderer's
            // diff treats the two chips as separate structure instead of patching one into the
            // other.
            builder.OpenComponent<MudChip<string>>(0);
            builder.AddComponentParameter(1, "Size", Size.Medium);
            builder.AddComponentParameter(2, "Color", Color);
            // Only the selected layout gets OnClose, so the chip shows a close control only while
            // a value is chosen.
            builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create<MudChip<string>>(this, ClearSelection));
            builder.AddComponentParameter(4, "Class", "align-self-center");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(menuBuilder =>
            {
                menuBuilder.OpenComponent<MudMenu>(0);
                menuBuilder.AddComponentParameter(1, "T", "string");
                menuBuilder.AddAttribute(2, "ActivatorContent", (RenderFragment<MenuContext>)(context => activatorBuilder =>
                    RenderActivator(activatorBuilder, context, Label + " : " + selectedLabel)));
                menuBuilder.AddAttribute(3, "ChildContent", (RenderFragment)RenderMenuItems);
                menuBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudChip<string>>(10);
        builder.AddComponentParameter(11, "Size", Size.Medium);
        builder.AddComponentParameter(12, "Color", Color);
        builder.AddComponentParameter(13, "Class", "align-self-center");
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(menuBuilder =>
        {
            menuBuilder.OpenComponent<MudMenu>(0);
            menuBuilder.AddAttribute(1, "ActivatorContent", (RenderFragment<MenuContext>)(context => activatorBuilder =>
                RenderActivator(activatorBuilder, context, Label ?? "")));
            menuBuilder.AddAttribute(2, "ChildContent", (RenderFragment)RenderMenuItems);
            menuBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderActivator(RenderTreeBuilder builder, MenuContext context, string text)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "cursor:pointer");
        // Clicking the text opens or closes the menu through the MudMenu's own context.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, context.ToggleAsync));
        builder.OpenComponent<MudText>(3);
        builder.AddComponentParameter(4, "Typo", Typo.inherit);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderMenuItems(RenderTreeBuilder builder)
    {
        // Zip stops at the shorter sequence, so three labels with two values give two menu items.
        foreach (var (label, value) in Labels.Zip(Values))
        {
            builder.OpenComponent<MudMenuItem>(0);
            // Each lambda captures its own label and value, so a clicked item reports its own
            // pair.
            builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ItemSelected(label, value)));
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(0, label)));
            builder.CloseComponent();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();


    }

    private void ClearSelection()
    {
        selectedLabel = null!;
        selectedValue = null!;  
        HasValue    = false;
        // Notifies the parent with null, because selectedValue was just cleared.
        OnItemSelected.InvokeAsync(selectedValue);
    }
    private void ItemSelected(string label, string value)
    {
        selectedLabel = label;
        selectedValue = value;  
        HasValue    = true;
        OnClearSelectionCallback = EventCallback.Factory.Create(this, ClearSelection);
        OnItemSelected.InvokeAsync(selectedValue);
    }    
}
