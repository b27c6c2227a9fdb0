/*
 * Renders one row card for a cost node by filling RowCardDetailTemplate with the node's localized
 * cost-type title, its included module children and a grid of numeric fields. In read-only mode it
 * shows two fields, interval in years and percent of acquisition, each bound straight to
 * properties of the Node parameter. In edit mode it shows three fields, interval, percentage and
 * occurrence cost, each with a start adornment whose icon and color come from the node's inherited
 * flags and source values. Edits and adornment clicks write into Node and then notify the cascaded
 * RowCards ancestor. The node object is therefore the state shared between this card, the template
 * and that ancestor.
 */
using AlvaNor.Services;
using LcCalculation;
using LcModel;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Svg;
using System.ComponentModel;
using System.Data;
using LcServices;
using Microsoft.JSInterop;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;

namespace LcComponents
{
   /// <summary>
   /// The component keeps no state of its own. Every render reads Node again, so values changed
   /// elsewhere on the same node appear the next time this card renders.
   /// </summary>
   public class RowCardRestore : ComponentBase
   {
         /// <summary>
         /// Filled from an ancestor that cascades a value named "RowCards". With no such ancestor
         /// it stays null, and every change notification below is skipped through the
         /// null-conditional call, while the node is still updated.
         /// </summary>
         [CascadingParameter(Name = "RowCards")]
         private RowCards? rowCards { get; set; }

         /// <summary>
         /// Needed for every render: the title, the module list and every field dereference Node,
         /// so a null Node throws while rendering. Edits are assigned to properties of this same
         /// instance, not to a copy held by the card.
         /// </summary>
         [Parameter]
         public LcNode Node { get; set; }

         /// <summary>
         /// Chooses which branch of the child content is built. True gives the two plain fields;
         /// false gives the three fields with clear-on-click adornments. The flag is also passed on
         /// to the template and to each field.
         /// </summary>
         [Parameter] public bool ReadOnly { get; set; }

         /// <summary>
         /// Maps the node's inherited flags and source values to the text style, adornment color
         /// and adornment icon of each field.
         /// </summary>
         [Inject]
         private IAppColorService colorService { get; set; }

         /// <summary>
         /// Supplies the card title and the field labels. With a standard IStringLocalizer a
         /// missing key comes back as the key text itself, so an unknown CostType still shows a
         /// title instead of failing.
         /// </summary>
         [Inject]
         private IStringLocalizer<AppResources> localizer { get; set; }
        /// <summary>
        /// Builds the render tree frame by frame. The integer passed with each frame is its
        /// sequence number, which Blazor uses to diff successive renders. Each number must stay
        /// fixed to its place in the code and be unique within the method. The read-only and edit
        /// branches use separate ranges, so a change of ReadOnly removes one set of fields and
        /// inserts the other instead of patching them in place.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<LcComponents.RowCardDetailTemplate>(0);
            __builder.AddComponentParameter(1, "ReadOnly", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(ReadOnly));
            __builder.AddComponentParameter(2, "Node", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<LcModel.LcNode>(Node));
            // The title is the localized text for the node's CostType key, looked up again on
            // every render.
            __builder.AddComponentParameter(3, "LccTitle", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)localizer[Node.CostType]));
            // Only Flats entries that are LcModule instances and not excluded are passed, sorted
            // by Code ascending. For example, flats with codes B (module), A (excluded module) and
            // C (not a module) yield just B. The query is deferred, so it runs again each time the
            // template enumerates it.
            __builder.AddComponentParameter(4, "Modules", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::LcModel.LcNode>>(Node.Flats
                .Where(f => f is LcModule && !f.Exclude)
                .OrderBy(m => m.Code)));
            // The child content is a fragment, so the branch below runs when the template renders
            // it and reads ReadOnly and Node at that moment.
            __builder.AddAttribute(5, "LccChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                // Read-only branch: two fields without adornments, and their ValueChanged only
                // assigns to Node without notifying rowCards. The return at the end keeps the edit
                // fields out of the tree.
                if (ReadOnly)
                {
                    __builder2.OpenComponent<MudBlazor.MudItem>(6);
                    // On MudBlazor's 12-column grid, md 4 and xs 12 make each field a third of the
                    // row on medium and wider screens and full width on small ones. Every field
                    // item in this card uses the same pair.
                    __builder2.AddComponentParameter(7, "md", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(4));
                    __builder2.AddComponentParameter(8, "xs", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(12));
                    __builder2.AddAttribute(9, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<LcComponents.LccNumericField<global::System.Nullable<System.Int32>>>(10);
                        // Step is 0 for every field in this card. The decimal fields get it as
                        // default(decimal), which is also 0.
                        __builder3.AddComponentParameter(11, "Step", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<System.Int32>>(new global::System.Nullable<System.Int32>(0)));
                        __builder3.AddComponentParameter(12, "ReadOnly", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(ReadOnly));
                        __builder3.AddComponentParameter(13, "Label", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>((string)localizer["IntervalInYears"]));
                        // The style comes from IntervalIsInherited, the same flag the interval
                        // field uses in edit mode.
                        __builder3.AddComponentParameter(14, "Style", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(colorService.IsInheritedForgroundColorStyle(Node.IntervalIsInherited)));
                        __builder3.AddComponentParameter(15, "Class", (object)"alignright");
                        __builder3.AddComponentParameter(16, "Variant", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Outlined));
                        __builder3.AddComponentParameter(17, "Margin", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Margin>(global::MudBlazor.Margin.Dense));
                        __builder3.AddComponentParameter(18, "HideSpinButtons", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                        __builder3.AddComponentParameter(19, "Value", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(Node.Interval));
                        // Two-way binding: ValueChanged writes the new value to Node.Interval. The
                        // current value is passed as well so that the callback's value type can be
                        // inferred.
                        __builder3.AddComponentParameter(20, "ValueChanged", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.Nullable<System.Int32>>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Nullable<System.Int32>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Node.Interval = __value, Node.Interval))));
                        __builder3.CloseComponent();
                    }));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(21, "\n        ");
                    __builder2.OpenComponent<MudBlazor.MudItem>(22);
                    __builder2.AddComponentParameter(23, "md", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(4));
                    __builder2.AddComponentParameter(24, "xs", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(12));
                    __builder2.AddAttribute(25, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<LcComponents.LccNumericField<global::System.Nullable<System.Decimal>>>(26);
                        __builder3.AddComponentParameter(27, "Step", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<System.Decimal>>(new global::System.Nullable<System.Decimal>(default(global::System.Decimal))));
                        __builder3.AddComponentParameter(28, "ReadOnly", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(ReadOnly));
                        __builder3.AddComponentParameter(29, "Label", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>((string)localizer["PercentOfAcquire"]));
                        // In read-only mode the percentage style uses PercentageIsInherited. In
                        // edit mode the same field is styled from
                        // PercentageAndOccurrenceCostIsInherited.
                        __builder3.AddComponentParameter(30, "Style", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(colorService.IsInheritedForgroundColorStyle(Node.PercentageIsInherited)));
                        __builder3.AddComponentParameter(31, "Class", (object)"alignright");
                        // N2 shows two decimal places, so 12.5 displays as 12.50. Group and
                        // decimal separators follow the current culture.
                        __builder3.AddComponentParameter(32, "Format", (object)"N2");
                        __builder3.AddComponentParameter(33, "Variant", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Outlined));
                        __builder3.AddComponentParameter(34, "Margin", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Margin>(global::MudBlazor.Margin.Dense));
                        __builder3.AddComponentParameter(35, "HideSpinButtons", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                        __builder3.AddComponentParameter(36, "Value", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(Node.CalulatedPercentage));
                        // Assigns to Node.CalulatedPercentage only; unlike the edit branch,
                        // nothing is passed up to rowCards.
                        __builder3.AddComponentParameter(37, "ValueChanged", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.Nullable<System.Decimal>>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Nullable<System.Decimal>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Node.CalulatedPercentage = __value, Node.CalulatedPercentage))));
                        __builder3.CloseComponent();
                    }));
                    __builder2.CloseComponent();
                    // Ends the fragment after the read-only fields, so the edit-mode items below
                    // are never added alongside them.
                    return;
                }
                // Edit branch: interval, percentage and occurrence cost, each in its own grid
                // item, all with a start adornment that clears the value.
                __builder2.OpenComponent<MudBlazor.MudItem>(38);
                __builder2.AddComponentParameter(39, "md", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(4));
                __builder2.AddComponentParameter(40, "xs", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(12));
                __builder2.AddAttribute(41, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<LcComponents.LccNumericField<global::System.Nullable<System.Int32>>>(42);
                    __builder3.AddComponentParameter(43, "Step", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<System.Int32>>(new global::System.Nullable<System.Int32>(0)));
                    __builder3.AddComponentParameter(44, "ReadOnly", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(ReadOnly));
                    __builder3.AddComponentParameter(45, "Label", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>((string)localizer["IntervalInYears"]));
                    __builder3.AddComponentParameter(46, "Style", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(colorService.IsInheritedForgroundColorStyle(Node.IntervalIsInherited)));
                    // Clicking the start adornment sets Node.Interval to null and then notifies
                    // rowCards, if present. The null-forgiving operator only silences the nullable
                    // warning; the property still receives null.
                    __builder3.AddComponentParameter(47, "OnAdornmentClick", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => { Node.Interval = null!; rowCards?.ChildCardValueChanged(); })));
                    __builder3.AddComponentParameter(48, "Adornment", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Adornment>(global::MudBlazor.Adornment.Start));
                    __builder3.AddComponentParameter(49, "IconSize", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(global::MudBlazor.Size.Small));
                    // Adornment color follows IntervalIsInherited, and the icon is chosen from
                    // IntervalSource. Both are looked up again on every render, so clearing or
                    // editing the value updates them on the next render.
                    __builder3.AddComponentParameter(50, "AdornmentColor", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(colorService.IsInheritedColor(Node.IntervalIsInherited)));
                    __builder3.AddComponentParameter(51, "AdornmentIcon", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(colorService.IsInheritedIcon(Node.IntervalSource)));
                    __builder3.AddComponentParameter(52, "Class", (object)"alignright");
                    __builder3.AddComponentParameter(53, "Variant", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Outlined));
                    __builder3.AddComponentParameter(54, "Margin", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Margin>(global::MudBlazor.Margin.Dense));
                    __builder3.AddComponentParameter(55, "HideSpinButtons", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                    __builder3.AddComponentParameter(56, "Value", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(Node.Interval));
                    // The bind setter assigns the new value first and then awaits Task.Delay(0).
                    // That task is already complete, so execution continues at once, in the same
                    // call.
                    __builder3.AddComponentParameter(57, "ValueChanged", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.Nullable<System.Int32>>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Nullable<System.Int32>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(async __value => { Node.Interval = __value;
         await Task.Delay(0);
// The notification stays after the assignment. If it were moved above it, it would run before Node
// holds the new interval.
rowCards?.ChildCardValueChanged(); 
 },Node.Interval), Node.Interval))));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(58, "\n            ");
                __builder2.OpenComponent<MudBlazor.MudItem>(59);
                __builder2.AddComponentParameter(60, "md", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(4));
                __builder2.AddComponentParameter(61, "xs", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(12));
                __builder2.AddAttribute(62, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    // Percentage field. Its style, adornment color and icon come from the combined
                    // PercentageAndOccurrenceCost flag and source, the same ones the occurrence
                    // cost field uses, so both fields always show the same inherited state.
                    __builder3.OpenComponent<LcComponents.LccNumericField<global::System.Nullable<System.Decimal>>>(63);
                    __builder3.AddComponentParameter(64, "Step", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<System.Decimal>>(new global::System.Nullable<System.Decimal>(default(global::System.Decimal))));
                    __builder3.AddComponentParameter(65, "ReadOnly", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(ReadOnly));
                    __builder3.AddComponentParameter(66, "Label", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>((string)localizer["PercentOfAcquire"]));
                    __builder3.AddComponentParameter(67, "Style", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(colorService.IsInheritedForgroundColorStyle(Node.PercentageAndOccurrenceCostIsInherited)));
                    // The adornment click clears CalulatedPercentage only. OccurrenceCost keeps
                    // its value even though both fields share the inherited indicator.
                    __builder3.AddComponentParameter(68, "OnAdornmentClick", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => { Node.CalulatedPercentage = null!; rowCards?.ChildCardValueChanged(); })));
                    __builder3.AddComponentParameter(69, "Adornment", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Adornment>(global::MudBlazor.Adornment.Start));
                    __builder3.AddComponentParameter(70, "IconSize", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(global::MudBlazor.Size.Small));
                    __builder3.AddComponentParameter(71, "AdornmentColor", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(colorService.IsInheritedColor(Node.PercentageAndOccurrenceCostIsInherited)));
                    __builder3.AddComponentParameter(72, "AdornmentIcon", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(colorService.IsInheritedIcon(Node.PrecentageAndOccurrenceCostSource)));
                    __builder3.AddComponentParameter(73, "Class", (object)"alignright");
                    // Two decimal places, matching the read-only percentage field.
                    __builder3.AddComponentParameter(74, "Format", (object)"N2");
                    __builder3.AddComponentParameter(75, "Variant", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Outlined));
                    __builder3.AddComponentParameter(76, "Margin", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Margin>(global::MudBlazor.Margin.Dense));
                    __builder3.AddComponentParameter(77, "HideSpinButtons", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                    __builder3.AddComponentParameter(78, "Value", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(Node.CalulatedPercentage));
                    // Same order as the interval setter: assign CalulatedPercentage, await the
                    // completed Task.Delay(0), then notify rowCards.
                    __builder3.AddComponentParameter(79, "ValueChanged", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.Nullable<System.Decimal>>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Nullable<System.Decimal>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(async __value => { Node.CalulatedPercentage = __value;
         await Task.Delay(0);
rowCards?.ChildCardValueChanged(); 
 },Node.CalulatedPercentage), Node.CalulatedPercentage))));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                // Occurrence cost field, present only in edit mode. Its third of the grid row
                // completes the md 4 layout of the three items.
                __builder2.OpenComponent<MudBlazor.MudItem>(80);
                __builder2.AddComponentParameter(81, "md", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(4));
                __builder2.AddComponentParameter(82, "xs", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(12));
                __builder2.AddAttribute(83, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<LcComponents.LccNumericField<global::System.Nullable<System.Decimal>>>(84);
                    __builder3.AddComponentParameter(85, "Step", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<System.Decimal>>(new global::System.Nullable<System.Decimal>(default(global::System.Decimal))));
                    __builder3.AddComponentParameter(86, "ReadOnly", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(ReadOnly));
                    // The label key OccurrenceCost is looked up through the same localizer as the
                    // other labels.
                    __builder3.AddComponentParameter(87, "Label", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>((string)localizer["OccurrenceCost"]));
                    __builder3.AddComponentParameter(88, "Style", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(colorService.IsInheritedForgroundColorStyle(Node.PercentageAndOccurrenceCostIsInherited)));
                    // Clears only OccurrenceCost, leaving CalulatedPercentage untouched, then
                    // notifies rowCards, if present.
                    __builder3.AddComponentParameter(89, "OnAdornmentClick", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => { Node.OccurrenceCost = null!; rowCards?.ChildCardValueChanged(); })));
                    __builder3.AddComponentParameter(90, "Adornment", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Adornment>(global::MudBlazor.Adornment.Start));
                    __builder3.AddComponentParameter(91, "IconSize", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(global::MudBlazor.Size.Small));
                    __builder3.AddComponentParameter(92, "AdornmentColor", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(colorService.IsInheritedColor(Node.PercentageAndOccurrenceCostIsInherited)));
                    __builder3.AddComponentParameter(93, "AdornmentIcon", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(colorService.IsInheritedIcon(Node.PrecentageAndOccurrenceCostSource)));
                    __builder3.AddComponentParameter(94, "Class", (object)"alignright");
                    // N0 shows no decimal places, so 1234.56 displays as 1,235 under an en-US
                    // style culture.
                    __builder3.AddComponentParameter(95, "Format", (object)"N0");
                    __builder3.AddComponentParameter(96, "Variant", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Outlined));
                    __builder3.AddComponentParameter(97, "Margin", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Margin>(global::MudBlazor.Margin.Dense));
                    __builder3.AddComponentParameter(98, "HideSpinButtons", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                    __builder3.AddComponentParameter(99, "Value", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(Node.OccurrenceCost));
                    // Assigns OccurrenceCost and then notifies rowCards, in the same order as the
                    // other two setters, so the notification always sees the stored value.
                    __builder3.AddComponentParameter(100, "ValueChanged", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.Nullable<System.Decimal>>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Nullable<System.Decimal>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(async __value => { Node.OccurrenceCost = __value;
         await Task.Delay(0);
rowCards?.ChildCardValueChanged(); 
 },Node.OccurrenceCost), Node.OccurrenceCost))));
                    __builder3.CloseComponent();
                }));
                // Closes the last grid item. Each Open in the fragments above is matched by a
                // Close in the same fragment, which Blazor needs to build a valid tree.
                __builder2.CloseComponent();
            }));
            // Closes the template component opened at the start, after all its parameters and the
            // child content fragment have been added.
            __builder.CloseComponent();
        }
   }
}
