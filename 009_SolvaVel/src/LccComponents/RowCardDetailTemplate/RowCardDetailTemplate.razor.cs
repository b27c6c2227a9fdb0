/*
 * Renders the detail area of a row card for one LcNode. The first grid holds optional start and
 * end year fields followed by caller-supplied content. A second grid lists Modules through
 * LcaModules. In edit mode a comments text field follows. Every edit writes straight into Node,
 * and year edits also call ChildCardValueChanged on the cascading RowCards so the parent card can
 * react.
 */
using AlvaNor.Services;
using LcModel;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public class RowCardDetailTemplate : ComponentBase
{
    /// <summary>
    /// SVG markup handed to each year field as its adornment icon.
    /// </summary>
    private const string CalendarIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19,4h-1V2h-2v2H8V2H6v2H5C3.89,4,3.01,4.9,3.01,6L3,20c0,1.1,0.89,2,2,2h14c1.1,0,2-0.9,2-2V6C21,4.9,20.1,4,19,4z M19,20 H5V10h14V20z M19,8H5V6h14V8z M9,14H7v-2h2V14z M13,14h-2v-2h2V14z M17,14h-2v-2h2V14z M9,18H7v-2h2V18z M13,18h-2v-2h2V18z M17,18 h-2v-2h2V18z\"/></g>";

    [Inject]
    private IStringLocalizer<AppResources> localizer { get; set; }

    [Inject]
    private IAppColorService colorService { get; set; }



    /// <summary>
    /// Cascading parent card. It can be absent, so every notification uses ?. and is skipped when
    /// no RowCards is cascaded.
    /// </summary>
    [CascadingParameter(Name = "RowCards")]
    private RowCards? rowCards { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public LcNode Node { get; set; }
    [Parameter]
    public string LccTitle { get; set; }

    [Parameter]
    public RenderFragment LccChildContent { get; set; }

    private IEnumerable<LcNode> _modules;
    /// <summary>
    /// The setter stores the new sequence and requests a rerender only when it has at least one
    /// element; an empty sequence is stored without calling StateHasChanged.
    /// </summary>
    [Parameter]
    public IEnumerable<LcNode> Modules
    {
        get => _modules;
        set
    {
            _modules = value;
            if (_modules.Any())
            {
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// ShowStart and ShowEnd default to true, but ReadOnly hides both fields regardless of these
    /// flags.
    /// </summary>
    [Parameter]
    public bool ShowStart { get; set; } = true;
    [Parameter]
    public bool ShowEnd { get; set; } = true;

    /// <summary>
    /// Sequence numbers are fixed literals per call site, so the diff matches frames across renders
    /// even when conditional blocks are skipped.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-grow-1 gap-4");

        builder.OpenComponent<MudGrid>(2);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(grid =>
        {
            // The start field needs ShowStart true and ReadOnly false. For example, with ShowStart
            // true and ReadOnly true nothing is rendered here.
            if (ShowStart && !ReadOnly)
            {
                grid.OpenComponent<MudItem>(4);
                grid.AddComponentParameter(5, "md", 3);
                grid.AddComponentParameter(6, "xs", 12);
                grid.AddComponentParameter(7, "ChildContent", (RenderFragment)(item =>
                    BuildYearField(item, localizer["StartYear"], Node.Start, Node.StartIsInherited, value => Node.Start = value)));
                grid.CloseComponent();
            }

            if (ShowEnd && !ReadOnly)
            {
                grid.OpenComponent<MudItem>(8);
                grid.AddComponentParameter(9, "md", 3);
                grid.AddComponentParameter(10, "xs", 12);
                grid.AddComponentParameter(11, "ChildContent", (RenderFragment)(item =>
                    BuildYearField(item, localizer["EndYear"], Node.End, Node.EndIsInherited, value => Node.End = value)));
                grid.CloseComponent();
            }

            // Caller content is appended inside the first MudGrid after the year fields, so
            // callers supply MudItem elements.
            grid.AddContent(12, LccChildContent);
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(13);
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(15);
            grid.AddComponentParameter(16, "md", 12);
            grid.AddComponentParameter(17, "xs", 12);
            grid.AddComponentParameter(18, "ChildContent", (RenderFragment)(item =>
            {
                // LcaModules is rendered only when Modules has elements, and it receives the same
                // sequence, which may be enumerated again there.
                if (Modules.Any())
                {
                    item.OpenComponent<LcaModules>(19);
                    item.AddComponentParameter(20, "ShowNames", true);
                    item.AddComponentParameter(21, "Modules", Modules);
                    item.AddComponentParameter(22, "Units", Node.Units);
                    item.AddComponentParameter(23, "ReadOnly", ReadOnly);
                    item.CloseComponent();
                }
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();

        // The comments field appears only in edit mode. With Immediate true, Node.Comment updates
        // as the user types, and this edit does not notify rowCards.
        if (!ReadOnly)
        {
            builder.OpenComponent<MudTextField<string>>(24);
            builder.AddComponentParameter(25, "Label", (string)localizer["Comments"]);
            builder.AddComponentParameter(26, "Lines", 3);
            builder.AddComponentParameter(27, "Variant", Variant.Outlined);
            builder.AddComponentParameter(28, "Immediate", true);
            builder.AddComponentParameter(29, "Value", Node.Comment);
            builder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Node.Comment = value));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Writes into the builder of a MudItem's own RenderFragment, so its sequence numbers restart
    /// at 0 independently of the outer tree.
    /// </summary>
    private void BuildYearField(RenderTreeBuilder builder, string label, int? value, bool isInherited, Action<int?> setValue)
    {
        builder.OpenComponent<LccNumericField<int?>>(0);
        builder.AddComponentParameter(1, "Min", (int?)0);
        builder.AddComponentParameter(2, "Class", "alignright");
        builder.AddComponentParameter(3, "Adornment", Adornment.Start);
        builder.AddComponentParameter(4, "AdornmentIcon", CalendarIcon);
        builder.AddComponentParameter(5, "AdornmentColor", Color.Surface);
        builder.AddComponentParameter(6, "HideSpinButtons", true);
        builder.AddComponentParameter(7, "Label", label);
        // The inherited flag decides the style string returned by colorService, marking values
        // taken from elsewhere.
        builder.AddComponentParameter(8, "Style", colorService.IsInheritedForgroundColorStyle(isInherited));
        builder.AddComponentParameter(9, "Variant", Variant.Outlined);
        builder.AddComponentParameter(10, "Immediate", true);
        builder.AddComponentParameter(11, "Value", value);
        // The value is written to Node through setValue before rowCards is notified, so the parent
        // already sees the new year when ChildCardValueChanged runs.
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<int?>(this, newValue =>
        {
            setValue(newValue);
            rowCards?.ChildCardValueChanged();
        }));
        builder.CloseComponent();
    }

}
