/*
 * Shows two small text buttons, DA and EN, for the cultures "da-DK" and "en-US". The button
 * matching Value gets the lcc-lang-valgt class. A click reports the new culture through
 * ValueChanged. The component never changes Value itself, so the parent has to pass the chosen
 * culture back in for the highlight to move.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace LcComponents;

/// <summary>Two-button culture chooser.</summary>
public class LanguageSelector : ComponentBase
{
    /// <summary>
    /// Defaults to "da-DK"; any value other than the two known cultures highlights neither button.
    /// </summary>
    [Parameter] public string Value { get; set; } = "da-DK";
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public bool Disabled { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "lcc-lang");
        builder.OpenComponent<MudButton>(2);
        builder.AddComponentParameter(3, "Size", Size.Small);
        builder.AddComponentParameter(4, "Variant", Variant.Text);
        builder.AddComponentParameter(5, "Class", Value == "da-DK" ? "lcc-lang-valgt" : null);
        // Disabled applies to both buttons at once.
        builder.AddComponentParameter(6, "Disabled", Disabled);
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select("da-DK")));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(9, "DA")));
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\n    ");
        builder.OpenComponent<MudButton>(11);
        builder.AddComponentParameter(12, "Size", Size.Small);
        builder.AddComponentParameter(13, "Variant", Variant.Text);
        builder.AddComponentParameter(14, "Class", Value == "en-US" ? "lcc-lang-valgt" : null);
        builder.AddComponentParameter(15, "Disabled", Disabled);
        builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select("en-US")));
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(content => content.AddContent(18, "EN")));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Clicking the culture already selected does nothing; any other choice raises ValueChanged.
    /// </summary>
    private Task Select(string culture) =>
        culture == Value ? Task.CompletedTask : ValueChanged.InvokeAsync(culture);
}
