/*
 * Renders an edit card for one LcNode group and writes each edit straight back into that node. The
 * card can open with a header that holds a colour button and a name field. Below come four numeric
 * fields for start year, end year, maintenance interval and restore interval, and then a
 * description box. Every value handler first sets the matching property on Group and then calls
 * CardValueChanged, so the parent's OnCardValueChanged callback sees the new value. The colour
 * button opens ChooseNodeColor_Dialog and passes the same node object to it.
 */
using System;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents
{
    public class GroupDetails : ComponentBase
    {
        [Parameter] public LcNode Group { get; set; }
        [Parameter] public bool ShowHeader { get; set; }
        [Parameter] public EventCallback OnCardValueChanged { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Inline SVG markup passed as the start adornment of every numeric field built by
            // NumericField.
            const string calculatorIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M19,3H5C3.9,3,3,3.9,3,5v14c0,1.1,0.9,2,2,2h14c1.1,0,2-0.9,2-2V5C21,3.9,20.1,3,19,3z M19,19H5V5h14V19z\"/><rect height=\"1.5\" width=\"5\" x=\"6.25\" y=\"7.72\"/><rect height=\"1.5\" width=\"5\" x=\"13\" y=\"15.75\"/><rect height=\"1.5\" width=\"5\" x=\"13\" y=\"13.25\"/><polygon points=\"8,18 9.5,18 9.5,16 11.5,16 11.5,14.5 9.5,14.5 9.5,12.5 8,12.5 8,14.5 6,14.5 6,16 8,16\"/><polygon points=\"14.09,10.95 15.5,9.54 16.91,10.95 17.97,9.89 16.56,8.47 17.97,7.06 16.91,6 15.5,7.41 14.09,6 13.03,7.06 14.44,8.47 13.03,9.89\"/></g></g>";

            // Builds one numeric field fragment. value is read when BuildRenderTree runs, and
            // setValue is the lambda that stores the edit on Group. Sequence numbers restart at 0
            // because each fragment has its own sequence scope.
            RenderFragment NumericField(string labelKey, int? value, Action<int?> setValue) => fieldBuilder =>
            {
                fieldBuilder.OpenComponent<LccNumericField<int?>>(0);
                // Min 0 keeps the field from going below zero, while null stays allowed because
                // the type is int?.
                fieldBuilder.AddComponentParameter(1, "Min", (int?)0);
                fieldBuilder.AddComponentParameter(2, "Adornment", Adornment.Start);
                fieldBuilder.AddComponentParameter(3, "AdornmentIcon", calculatorIcon);
                fieldBuilder.AddComponentParameter(4, "AdornmentColor", Color.Transparent);
                fieldBuilder.AddComponentParameter(5, "Class", "alignright");
                fieldBuilder.AddComponentParameter(6, "Label", (string)localizer[labelKey]);
                fieldBuilder.AddComponentParameter(7, "ShowCounter", true);
                fieldBuilder.AddComponentParameter(8, "Value", value);
                // setValue runs before CardValueChanged, so the parent is notified only after
                // Group already holds the new value.
                fieldBuilder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<int?>(this, newValue =>
                {
                    setValue(newValue);
                    CardValueChanged();
                }));
                fieldBuilder.CloseComponent();
            };

            builder.OpenComponent<MudGrid>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                // With ShowHeader false, sequence numbers 2 to 28 are skipped. The fixed numbers
                // 29 and up still let the diff match the remaining grid items across renders.
                if (ShowHeader)
                {
                    gridBuilder.OpenComponent<MudItem>(2);
                    gridBuilder.AddComponentParameter(3, "xs", 12);
                    gridBuilder.AddComponentParameter(4, "ChildContent", (RenderFragment)(headerBuilder =>
                    {
                        headerBuilder.OpenComponent<MudStack>(5);
                        headerBuilder.AddComponentParameter(6, "Row", true);
                        headerBuilder.AddComponentParameter(7, "AlignItems", (AlignItems?)AlignItems.Center);
                        headerBuilder.AddComponentParameter(8, "StretchItems", (StretchItems?)StretchItems.End);
                        headerBuilder.AddComponentParameter(9, "ChildContent", (RenderFragment)(stackBuilder =>
                        {
                            stackBuilder.OpenComponent<MudTooltip>(10);
                            stackBuilder.AddComponentParameter(11, "Text", (string)tooltipLocalizer["SelectGroupColor"]);
                            // appState.TootltipDelay is cast to double because the tooltip's Delay
                            // parameter is a double.
                            stackBuilder.AddComponentParameter(12, "Delay", (double)appState.TootltipDelay);
                            stackBuilder.AddComponentParameter(13, "ChildContent", (RenderFragment)(tooltipBuilder =>
                            {
                                tooltipBuilder.OpenComponent<MudPaper>(14);
                                tooltipBuilder.AddComponentParameter(15, "Elevation", 0);
                                tooltipBuilder.AddComponentParameter(16, "Class", "d-inline-flex");
                                // Background colour comes from Group.Color, for example "#ff0000"
                                // gives "background-color: #ff0000; ".
                                tooltipBuilder.AddComponentParameter(17, "Style", GroupColorStyle(Group));
                                tooltipBuilder.AddComponentParameter(18, "ChildContent", (RenderFragment)(paperBuilder =>
                                {
                                    paperBuilder.OpenComponent<MudIconButton>(19);
                                    // ConverterService chooses the icon from the group node.
                                    paperBuilder.AddComponentParameter(20, "Icon", converters.AggregatedTypeToIcon(Group));
                                    paperBuilder.AddComponentParameter(21, "Color", Color.Default);
                                    paperBuilder.AddComponentParameter(22, "Style", "border: 1px solid var(--mud-palette-secondary); padding: 5px;");
                                    // Group is read when the click happens, not at render time, so
                                    // the dialog gets whatever node the parameter holds then.
                                    paperBuilder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenColorPickerDialog(Group)));
                                    paperBuilder.CloseComponent();
                                }));
                                tooltipBuilder.CloseComponent();
                            }));
                            stackBuilder.CloseComponent();

                            stackBuilder.OpenComponent<MudTextField<string>>(24);
                            stackBuilder.AddComponentParameter(25, "Label", (string)localizer["Name"]);
                            stackBuilder.AddComponentParameter(26, "Variant", Variant.Text);
                            // Name has no Immediate flag, so the handler fires when the field
                            // commits its value rather than on every keystroke, unlike Description
                            // below.
                            stackBuilder.AddComponentParameter(27, "Value", Group.Name);
                            stackBuilder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, newValue =>
                            {
                                Group.Name = newValue;
                                CardValueChanged();
                            }));
                            stackBuilder.CloseComponent();
                        }));
                        headerBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                }

                gridBuilder.OpenComponent<MudItem>(29);
                gridBuilder.AddComponentParameter(30, "xs", 12);
                gridBuilder.AddComponentParameter(31, "md", 6);
                // Each numeric item takes half the width from md up and full width below it. Its
                // setter lambda writes back to the property it was read from, Start here.
                gridBuilder.AddComponentParameter(32, "ChildContent", NumericField("StartYear", Group.Start, v => Group.Start = v));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<MudItem>(33);
                gridBuilder.AddComponentParameter(34, "xs", 12);
                gridBuilder.AddComponentParameter(35, "md", 6);
                gridBuilder.AddComponentParameter(36, "ChildContent", NumericField("EndYear", Group.End, v => Group.End = v));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<MudItem>(37);
                gridBuilder.AddComponentParameter(38, "xs", 12);
                gridBuilder.AddComponentParameter(39, "md", 6);
                gridBuilder.AddComponentParameter(40, "ChildContent", NumericField("MaintenanceInterval", Group.MaintenanceInterval, v => Group.MaintenanceInterval = v));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<MudItem>(41);
                gridBuilder.AddComponentParameter(42, "xs", 12);
                gridBuilder.AddComponentParameter(43, "md", 6);
                gridBuilder.AddComponentParameter(44, "ChildContent", NumericField("RestoreInterval", Group.RestoreInterval, v => Group.RestoreInterval = v));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<MudItem>(45);
                gridBuilder.AddComponentParameter(46, "xs", 12);
                // md 12 keeps the description full width at every breakpoint.
                gridBuilder.AddComponentParameter(47, "md", 12);
                gridBuilder.AddComponentParameter(48, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<MudTextField<string>>(49);
                    itemBuilder.AddComponentParameter(50, "Label", (string)localizer["Description"]);
                    itemBuilder.AddComponentParameter(51, "AutoGrow", true);
                    itemBuilder.AddComponentParameter(52, "MaxLines", 7);
                    // Immediate makes each keystroke update Group.Description and notify the
                    // parent.
                    itemBuilder.AddComponentParameter(53, "Immediate", true);
                    itemBuilder.AddComponentParameter(54, "Value", Group.Description);
                    itemBuilder.AddComponentParameter(55, "ValueChanged", EventCallback.Factory.Create<string>(this, newValue =>
                    {
                        Group.Description = newValue;
                        CardValueChanged();
                    }));
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The task from InvokeAsync is not awaited, so the value handlers return without waiting
        /// for the parent's callback to finish.
        /// </summary>
        private void CardValueChanged()
        {
            OnCardValueChanged.InvokeAsync();
        }

        private string GroupColorStyle(LcNode group)
        {
            // Plain concatenation, so a null Color produces "background-color: ; ".
            return "background-color: " + group.Color + "; ";
        }

        /// <summary>
        /// Passes the node to the dialog under the "Node" key and lets Escape close it. The method
        /// waits for the dialog to close, but the DialogResult is not read afterwards.
        /// </summary>
        private async void OpenColorPickerDialog(LcNode node)
        {
            var parameters = new DialogParameters { ["Node"] = node };

            DialogOptions options = new DialogOptions { CloseOnEscapeKey = true };
            // Open dialog and wait for result
            IDialogReference result =
                await DialogService.ShowAsync<ChooseNodeColor_Dialog>(localizer["ChooseColor"],
                                                                      parameters,
                                                                      options);
            DialogResult dialogResult = await result.Result;

        }

        /// <summary>
        /// Injected services are set before the first render, and every one that BuildRenderTree
        /// and the dialog method use must be registered.
        /// </summary>
        [Inject] private AlvaNor.Services.ConverterService converters { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private AlvaNor.Services.AppState appState { get; set; }
        [Inject] private IStringLocalizer<SolvaVel.Resources.ResourceFiles.TooltipResources> tooltipLocalizer { get; set; }
        /// <summary>
        /// Resolves the label keys used in this card, such as "Name", "StartYear" and
        /// "Description".
        /// </summary>
        [Inject] private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; }
        [Inject] private LcServices.LcProjectService projectService { get; set; }
    }
}
