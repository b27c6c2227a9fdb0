/*
 * Renders an editing panel for the first child of a group, with fields for amount, maintenance
 * cost and percent of gross floor area, built directly in BuildRenderTree. Amount and percent stay
 * in step: setting the amount recomputes a cached percent, and setting the percent writes a new
 * amount into the first child. OnParametersSet re-derives the percent whenever parameters arrive.
 * Gross floor area comes from the group's version when it is positive, otherwise from the project
 * service. Each field reports edits through a debounced callback that ends in OnValueChanged for
 * the parent.
 */
using SolvaVel.Resources.ResourceFiles;
using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public class GroupProperties : ComponentBase
{
    [Inject]
    private LcProjectService projectService { get; set; } = default!;

    [Inject]
    private IStringLocalizer<AppResources> localizer { get; set; } = default!;

    [Parameter]
    public LcGroup? Group { get; set; }

    [Parameter]
    public EventCallback OnValueChanged { get; set; }

    /// <summary>
    /// The setter does nothing when there is no first child or the value is unchanged.
    /// UpdatePercentFromAmount writes the backing field, not the PercentOfGrossFloorArea setter, so
    /// an amount edit never writes a new amount back.
    /// </summary>
    private decimal? GroupAmount
    {
        get => Group?.FirstChild?.Amount;
        set
        {
            if (Group?.FirstChild != null && Group.FirstChild.Amount != value)
            {
                Group.FirstChild.Amount = value;
                UpdatePercentFromAmount();
            }
        }
    }

    private decimal? GroupMaintenanceCost
    {
        get => Group?.FirstChild?.OccurrenceCost;
        set
        {
            if (Group?.FirstChild != null && Group.FirstChild.OccurrenceCost != value)
                Group.FirstChild.OccurrenceCost = value;
        }
    }

    /// <summary>
    /// Takes units only from the first row of NewRows. It falls back to "m²" when that row is
    /// missing or has empty Units, and returns an empty string when there is no group.
    /// </summary>
    private string GroupUnits
    {
        get
        {
            if (Group == null) return string.Empty;

            var firstRow = Group.NewRows.FirstOrDefault();
            return firstRow != null && !string.IsNullOrEmpty(firstRow.Units) ? firstRow.Units : "m²";
        }
    }

    /// <summary>
    /// The percent is not stored on the model. It lives only here and is rebuilt from the amount in
    /// OnParametersSet, so a new Group does not show the previous group's percent.
    /// </summary>
    private decimal? _percentOfGrossFloorArea;
    /// <summary>
    /// With a percent of 25 and an area of 400, UpdateAmountFromPercent sets the first child's
    /// Amount to 100. It assigns Amount directly, bypassing GroupAmount, so the percent just typed
    /// is not recomputed.
    /// </summary>
    private decimal? PercentOfGrossFloorArea
    {
        get => _percentOfGrossFloorArea;
        set
        {
            if (_percentOfGrossFloorArea != value)
            {
                _percentOfGrossFloorArea = value;
                UpdateAmountFromPercent();
            }
        }
    }

    /// <summary>
    /// A version area of zero or null falls through to the project's area, which may itself be
    /// null.
    /// </summary>
    private decimal? GrossFloorArea
    {
        get
        {
            var version = Group?.GetVersion();
            if (version?.GrossFloorArea != null && version.GrossFloorArea > 0)
                return version.GrossFloorArea;

            return projectService?.Project?.GrossFloorArea;
        }
    }

    /// <summary>
    /// Mirrors the amount that UpdateAmountFromPercent writes. For example, 12.5 percent of 800
    /// gives 100. It is null unless both inputs are known.
    /// </summary>
    private decimal? CalculatedAmount
    {
        get
        {
            if (PercentOfGrossFloorArea == null || GrossFloorArea == null)
                return null;

            return (PercentOfGrossFloorArea.Value / 100m) * GrossFloorArea.Value;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-4");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderPaperContent);
        builder.CloseComponent();
    }

    private void RenderPaperContent(RenderTreeBuilder builder)
    {
        // With no group the paper still renders, but it stays empty.
        if (Group == null)
            return;

        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "GutterBottom", true);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(textBuilder =>
            textBuilder.AddContent(0, localizer["GroupProperties"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderGridContent);
        builder.CloseComponent();
    }

    private void RenderGridContent(RenderTreeBuilder builder)
    {
        // The amount and maintenance fields notify the parent directly. The percent field goes
        // through OnPercentChanged, which ends in the same callback.
        RenderNumericItem(builder, 0, localizer["Amount"].Value, 0.01m, "N2", GroupUnits,
            EventCallback.Factory.Create<string>(this, OnValueChanged),
            GroupAmount, value => GroupAmount = value);

        RenderNumericItem(builder, 1, localizer["MaintenanceCost"].Value, 1m, "N0", null,
            EventCallback.Factory.Create<string>(this, OnValueChanged),
            GroupMaintenanceCost, value => GroupMaintenanceCost = value);

        RenderNumericItem(builder, 2, localizer["PercentOfGrossFloorArea"].Value, 0.1m, "N2", "%",
            EventCallback.Factory.Create<string>(this, OnPercentChanged),
            PercentOfGrossFloorArea, value => PercentOfGrossFloorArea = value);

        // The summary alert appears only while both the percent and the gross floor area are
        // known.
        if (CalculatedAmount.HasValue)
        {
            builder.OpenComponent<MudItem>(3);
            builder.AddComponentParameter(4, "xs", 12);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderCalculatedAmount);
            builder.CloseComponent();
        }
    }

    private void RenderNumericItem(RenderTreeBuilder builder, int sequence, string label, decimal step, string format,
        string? adornmentText, EventCallback<string> onDebounceIntervalElapsed, decimal? value, Action<decimal?> setValue)
    {
        // The region gives each call its own sequence space, so the inner numbers 0 to 12 repeated
        // across the three fields do not clash.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "md", 4);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<LccNumericField<decimal?>>(0);
            itemBuilder.AddComponentParameter(1, "Label", label);
            itemBuilder.AddComponentParameter(2, "Variant", Variant.Outlined);
            itemBuilder.AddComponentParameter(3, "Margin", Margin.Dense);
            itemBuilder.AddComponentParameter(4, "Step", (decimal?)step);
            itemBuilder.AddComponentParameter(5, "Format", format);
            // Maintenance cost passes null here, so it gets no end adornment.
            if (adornmentText != null)
            {
                itemBuilder.AddComponentParameter(6, "Adornment", Adornment.End);
                itemBuilder.AddComponentParameter(7, "AdornmentText", adornmentText);
            }
            // Immediate pushes ValueChanged on each keystroke, so the model updates while typing.
            // The parent is told only after input pauses for 500 ms.
            itemBuilder.AddComponentParameter(8, "OnDebounceIntervalElapsed", onDebounceIntervalElapsed);
            itemBuilder.AddComponentParameter(9, "DebounceInterval", 500d);
            itemBuilder.AddComponentParameter(10, "Immediate", true);
            itemBuilder.AddComponentParameter(11, "Value", value);
            // The lambda runs the matching property setter. Because the callback targets this
            // component, the component re-renders afterwards and the alert picks up the new value.
            itemBuilder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, setValue));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderCalculatedAmount(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudAlert>(0);
        builder.AddComponentParameter(1, "Severity", Severity.Info);
        builder.AddComponentParameter(2, "Dense", true);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(alertBuilder =>
        {
            alertBuilder.AddContent(0, localizer["CalculatedAmount"].Value);
            alertBuilder.AddContent(1, ": ");
            alertBuilder.OpenElement(2, "strong");
            alertBuilder.AddContent(3, CalculatedAmount?.ToString("N2"));
            alertBuilder.AddContent(4, " ");
            alertBuilder.AddContent(5, GroupUnits);
            alertBuilder.CloseElement();
            alertBuilder.AddContent(6, " (");
            alertBuilder.AddContent(7, PercentOfGrossFloorArea?.ToString("N2"));
            alertBuilder.AddContent(8, "% ");
            alertBuilder.AddContent(9, localizer["Of"].Value);
            alertBuilder.AddContent(10, " ");
            alertBuilder.AddContent(11, GrossFloorArea?.ToString("N2"));
            // The area's unit text is fixed here and does not follow GroupUnits.
            alertBuilder.AddContent(12, " m²)");
        }));
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        UpdatePercentFromAmount();
    }

    private void UpdatePercentFromAmount()
    {
        // A zero area clears the percent instead of dividing by zero. For example, an amount of
        // 100 over 400 gives 25.
        if (GroupAmount != null && GrossFloorArea != null && GrossFloorArea.Value != 0)
            _percentOfGrossFloorArea = (GroupAmount.Value / GrossFloorArea.Value) * 100m;
        else
            _percentOfGrossFloorArea = null;
    }

    private void UpdateAmountFromPercent()
    {
        // Clearing the percent to null leaves the stored amount as it was.
        if (PercentOfGrossFloorArea != null && GrossFloorArea != null)
        {
            var newAmount = (PercentOfGrossFloorArea.Value / 100m) * GrossFloorArea.Value;
            if (Group?.FirstChild != null)
                Group.FirstChild.Amount = newAmount;
        }
    }

    private async Task OnPercentChanged()
    {
        await OnValueChanged.InvokeAsync();
    }
}
