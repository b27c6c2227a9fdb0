/*
 * Renders one maintenance row card for an LcNode. When the node's MaintenanceCalculationType is
 * non-empty, an info alert appears first and the card is dimmed. The card itself is a
 * RowCardDetailTemplate that receives the node, a localized title, the node's non-excluded modules
 * sorted by code, and a field area built by BuildFields. BuildFields wraps each numeric field in a
 * grid item through AddItem. In read-only mode it shows interval and percentage. In editable mode
 * it also shows occurrence cost and adds adornment clicks that set values to null. Editable
 * changes write to Node and then notify the cascading RowCards.
 */
using LcComponents;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SolvaVel.Resources.ResourceFiles;
using AlvaNor.Services;


namespace LcComponents
{
    /// <summary>
    /// Builds its markup by hand in BuildRenderTree instead of Razor markup, so every sequence
    /// number below is a literal that must stay stable and unique within its builder for diffing to
    /// work.
    /// </summary>
    public class RowCardMaintain() : ComponentBase
    {
        /// <summary>
        /// Optional cascading parent; every notification uses ?. so edits still update Node when no
        /// RowCards is cascaded, just without telling a parent.
        /// </summary>
        [CascadingParameter(Name = "RowCards")] private RowCards? rowCards { get; set; }
        [Inject] private IAppColorService colorService { get; set; } = null!;
        [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;
        /// <summary>
        /// Required. BuildRenderTree reads Node without a null check, so a missing Node fails on
        /// the first render.
        /// </summary>
        [Parameter] public LcNode Node { get; set; } = null!;
        [Parameter] public bool ReadOnly { get; set; } = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Any non-null, non-empty calculation type triggers the alert and the 0.55 opacity
            // wrapper. Null or "" renders the card normally.
            bool excludedByPlan = !string.IsNullOrEmpty(Node.MaintenanceCalculationType);
            if (excludedByPlan)
            {
                builder.OpenComponent<MudAlert>(0);
                builder.AddComponentParameter(1, "Severity", Severity.Info);
                builder.AddComponentParameter(2, "Dense", true);
                builder.AddComponentParameter(3, "Class", "mb-1");
                // The alert body is a nested fragment, but its sequence number 5 continues the
                // outer numbering, so 0 to 13 stay distinct across this method.
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(5, localizer["MaintainRowExcludedPlanActive"].Value);
                }));
                builder.CloseComponent();
            }

            builder.OpenElement(6, "div");
            // A null string attribute value is omitted by Blazor, so an unaffected card gets no
            // style attribute at all.
            builder.AddAttribute(7, "style", excludedByPlan ? "opacity:0.55;" : null);
            builder.OpenComponent<RowCardDetailTemplate>(8);
            builder.AddComponentParameter(9, "ReadOnly", ReadOnly);
            builder.AddComponentParameter(10, "Node", Node);
            builder.AddComponentParameter(11, "LccTitle", localizer[Node.CostType].Value);
            // The deferred query keeps only LcModule entries whose Exclude is false and sorts them
            // by Code, so modules with codes C, A and an excluded B arrive as A then C.
            builder.AddComponentParameter(12, "Modules", Node.Flats.Where(f => f is LcModule && !f.Exclude).OrderBy(m => m.Code));
            // The method group becomes the fragment the template renders for its field area, so
            // BuildFields runs inside the template's render, not here.
            builder.AddAttribute(13, "LccChildContent", (RenderFragment)BuildFields);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildFields(RenderTreeBuilder builder)
        {
            // The read-only branch renders two fields with no adornments and never calls
            // ChildCardValueChanged. The percentage style here follows PercentageIsInherited
            // rather than the combined flag used in editable mode.
            if (ReadOnly)
            {
                // AddItem consumes sequence numbers 14 through 17, so the inner field starts at
                // 18. Each block reserves its base plus four: 30→34, 46→50, 67→71, 88→92.
                AddItem(builder, 14, field =>
                {
                    field.OpenComponent<LccNumericField<int?>>(18);
                    field.AddComponentParameter(19, "Step", (int?)0);
                    field.AddComponentParameter(20, "ReadOnly", ReadOnly);
                    field.AddComponentParameter(21, "Label", localizer["IntervalInYears"].Value);
                    field.AddComponentParameter(22, "Style", colorService.IsInheritedForgroundColorStyle(Node.IntervalIsInherited));
                    field.AddComponentParameter(23, "Class", "alignright");
                    field.AddComponentParameter(24, "Variant", Variant.Outlined);
                    field.AddComponentParameter(25, "Margin", Margin.Dense);
                    field.AddComponentParameter(26, "HideSpinButtons", true);
                    field.AddComponentParameter(27, "Value", Node.Interval);
                    // Value plus ValueChanged form a two-way binding. Creating the callback with
                    // this as receiver makes this component re-render after the write.
                    field.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<int?>(this, value =>
                    {
                        Node.Interval = value;
                    }));
                    field.CloseComponent();
                });
                AddItem(builder, 30, field =>
                {
                    field.OpenComponent<LccNumericField<decimal?>>(34);
                    field.AddComponentParameter(35, "Step", (decimal?)0m);
                    field.AddComponentParameter(36, "ReadOnly", ReadOnly);
                    field.AddComponentParameter(37, "Label", localizer["PercentOfAcquire"].Value);
                    field.AddComponentParameter(38, "Style", colorService.IsInheritedForgroundColorStyle(Node.PercentageIsInherited));
                    field.AddComponentParameter(39, "Class", "alignright");
                    field.AddComponentParameter(40, "Format", "N2");
                    field.AddComponentParameter(41, "Variant", Variant.Outlined);
                    field.AddComponentParameter(42, "Margin", Margin.Dense);
                    field.AddComponentParameter(43, "HideSpinButtons", true);
                    field.AddComponentParameter(44, "Value", Node.CalulatedPercentage);
                    field.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value =>
                    {
                        Node.CalulatedPercentage = value;
                    }));
                    field.CloseComponent();
                });
                // Returning here keeps the editable field set from being rendered as well.
                return;
            }

            AddItem(builder, 46, field =>
            {
                field.OpenComponent<LccNumericField<int?>>(50);
                field.AddComponentParameter(51, "Step", (int?)0);
                field.AddComponentParameter(52, "ReadOnly", ReadOnly);
                field.AddComponentParameter(53, "Label", localizer["IntervalInYears"].Value);
                field.AddComponentParameter(54, "Style", colorService.IsInheritedForgroundColorStyle(Node.IntervalIsInherited));
                // Clicking the start adornment clears Interval to null and notifies the parent,
                // the same path a typed edit takes through ValueChanged.
                field.AddComponentParameter(55, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    Node.Interval = null;
                    rowCards?.ChildCardValueChanged();
                }));
                field.AddComponentParameter(56, "Adornment", Adornment.Start);
                field.AddComponentParameter(57, "IconSize", Size.Small);
                // Color and icon come from the inheritance flag and the source, so the adornment
                // reflects where the current interval value came from.
                field.AddComponentParameter(58, "AdornmentColor", colorService.IsInheritedColor(Node.IntervalIsInherited));
                field.AddComponentParameter(59, "AdornmentIcon", colorService.IsInheritedIcon(Node.IntervalSource));
                field.AddComponentParameter(60, "Class", "alignright");
                field.AddComponentParameter(61, "Variant", Variant.Outlined);
                field.AddComponentParameter(62, "Margin", Margin.Dense);
                field.AddComponentParameter(63, "HideSpinButtons", true);
                field.AddComponentParameter(64, "Value", Node.Interval);
                field.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<int?>(this, value =>
                {
                    // The write to Node happens before the notification, so the parent sees the
                    // new value when ChildCardValueChanged runs.
                    Node.Interval = value;
                    rowCards?.ChildCardValueChanged();
                }));
                field.CloseComponent();
            });
            AddItem(builder, 67, field =>
            {
                field.OpenComponent<LccNumericField<decimal?>>(71);
                field.AddComponentParameter(72, "Step", (decimal?)0m);
                field.AddComponentParameter(73, "ReadOnly", ReadOnly);
                field.AddComponentParameter(74, "Label", localizer["PercentOfAcquire"].Value);
                // Percentage and occurrence cost share one inheritance flag and one source, so
                // both fields always show the same style, color and icon.
                field.AddComponentParameter(75, "Style", colorService.IsInheritedForgroundColorStyle(Node.PercentageAndOccurrenceCostIsInherited));
                field.AddComponentParameter(76, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    // Only the percentage is cleared here. The occurrence cost keeps its value
                    // even though both share the inheritance indicators.
                    Node.CalulatedPercentage = null;
                    rowCards?.ChildCardValueChanged();
                }));
                field.AddComponentParameter(77, "Adornment", Adornment.Start);
                field.AddComponentParameter(78, "IconSize", Size.Small);
                field.AddComponentParameter(79, "AdornmentColor", colorService.IsInheritedColor(Node.PercentageAndOccurrenceCostIsInherited));
                field.AddComponentParameter(80, "AdornmentIcon", colorService.IsInheritedIcon(Node.PrecentageAndOccurrenceCostSource));
                field.AddComponentParameter(81, "Class", "alignright");
                // Percentage displays with two decimals (N2), while occurrence cost below uses N0
                // with no decimals.
                field.AddComponentParameter(82, "Format", "N2");
                field.AddComponentParameter(83, "Variant", Variant.Outlined);
                field.AddComponentParameter(84, "Margin", Margin.Dense);
                field.AddComponentParameter(85, "HideSpinButtons", true);
                field.AddComponentParameter(86, "Value", Node.CalulatedPercentage);
                field.AddComponentParameter(87, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value =>
                {
                    Node.CalulatedPercentage = value;
                    rowCards?.ChildCardValueChanged();
                }));
                field.CloseComponent();
            });
            // This third field appears only in editable mode; the read-only branch has no
            // occurrence cost field.
            AddItem(builder, 88, field =>
            {
                field.OpenComponent<LccNumericField<decimal?>>(92);
                field.AddComponentParameter(93, "Step", (decimal?)0m);
                field.AddComponentParameter(94, "ReadOnly", ReadOnly);
                field.AddComponentParameter(95, "Label", localizer["OccurrenceCost"].Value);
                field.AddComponentParameter(96, "Style", colorService.IsInheritedForgroundColorStyle(Node.PercentageAndOccurrenceCostIsInherited));
                field.AddComponentParameter(97, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    Node.OccurrenceCost = null;
                    rowCards?.ChildCardValueChanged();
                }));
                field.AddComponentParameter(98, "Adornment", Adornment.Start);
                field.AddComponentParameter(99, "IconSize", Size.Small);
                field.AddComponentParameter(100, "AdornmentColor", colorService.IsInheritedColor(Node.PercentageAndOccurrenceCostIsInherited));
                field.AddComponentParameter(101, "AdornmentIcon", colorService.IsInheritedIcon(Node.PrecentageAndOccurrenceCostSource));
                field.AddComponentParameter(102, "Class", "alignright");
                // N0 affects display only. The bound decimal keeps whatever precision the field
                // parses.
                field.AddComponentParameter(103, "Format", "N0");
                field.AddComponentParameter(104, "Variant", Variant.Outlined);
                field.AddComponentParameter(105, "Margin", Margin.Dense);
                field.AddComponentParameter(106, "HideSpinButtons", true);
                field.AddComponentParameter(107, "Value", Node.OccurrenceCost);
                field.AddComponentParameter(108, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value =>
                {
                    // Like the other editable fields, the value is stored on Node first and the
                    // parent is notified second.
                    Node.OccurrenceCost = value;
                    rowCards?.ChildCardValueChanged();
                }));
                field.CloseComponent();
            });
        }

        /// <summary>
        /// Wraps content in a MudItem that spans all 12 grid columns on extra-small screens and 4
        /// from medium up, so three fields fit per row. It uses sequence through sequence+3, so
        /// callers must leave a gap of four.
        /// </summary>
        private static void AddItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenComponent<MudItem>(sequence);
            builder.AddComponentParameter(sequence + 1, "md", 4);
            builder.AddComponentParameter(sequence + 2, "xs", 12);
            builder.AddAttribute(sequence + 3, "ChildContent", content);
            builder.CloseComponent();
        }
    }
}
