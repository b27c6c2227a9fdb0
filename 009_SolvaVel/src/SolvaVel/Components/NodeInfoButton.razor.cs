/*
 * Shows a button that opens NodeInfoDialog for a node and a right-click menu offering a
 * spreadsheet export of that node. With Content set it renders a text button with a start icon;
 * otherwise it renders an icon-only button. Both variants share the disabled rule, the icon choice
 * and the two handlers. The icon switches between the two SVG path constants depending on whether
 * the node is locked or the component is read-only. The menu instance is captured during rendering
 * into _contextMenu, which the right-click handler then opens at the cursor. When the dialog
 * closes without being cancelled, InformationWasUpdated is raised with the node.
 */
using SolvaVel.Resources.ResourceFiles;

using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;

namespace LcComponents
{
    public class NodeInfoButton : ComponentBase
    {
        /// <summary>
        /// SVG path markup passed as the button icon whenever the node is locked or ReadOnly is
        /// true.
        /// </summary>
        private const string InfoIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 7h2v2h-2zm0 4h2v6h-2zm1-9C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z\"/>";
        /// <summary>
        /// SVG path markup used when the node is unlocked and ReadOnly is false, which is the only
        /// case where the dialog is opened as editable.
        /// </summary>
        private const string EditIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14.06 9.02l.92.92L5.92 19H5v-.92l9.06-9.06M17.66 3c-.25 0-.51.1-.7.29l-1.83 1.83 3.75 3.75 1.83-1.83c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.2-.2-.45-.29-.71-.29zm-3.6 3.19L3 17.25V21h3.75L17.81 9.94l-3.75-3.75z\"/>";


        [Parameter] public string? Content { get; set; }

        [Parameter] public EventCallback<LcNode> InformationWasUpdated { get; set; }
        [Parameter] public LcNode? Node { get; set; }
        [Parameter] public bool ShowTitle { get; set; } = true;

        [Parameter] public string? Class { get; set; } = "pa-0";

        /// <summary>
        /// Defaults to true, so editing needs an explicit ReadOnly="false" from the parent.
        /// </summary>
        [Parameter] public bool ReadOnly { get; set; } = true;

        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; }

        [Inject] private IStringLocalizer<AppResources> localizer { get; set; }

        /// <summary>
        /// Set by the reference capture during rendering, so it holds a value only after the first
        /// render.
        /// </summary>
        private MudMenu _contextMenu;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content != null)
            {
                builder.OpenComponent<MudButton>(0);
                builder.AddComponentParameter(1, "Class", Class);
                builder.AddComponentParameter(2, "Style", "align-self-center;");
                // The button is disabled only when the node is locked and has no local
                // information. Locked is compared with true, so only a true value counts as
                // locked.
                builder.AddComponentParameter(3, "Disabled", !Node.HasLocalInformation && Node.Locked == true);
                builder.AddComponentParameter(4, "StartIcon", Node.Locked == true || ReadOnly ? InfoIcon : EditIcon);
                builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenInfo));
                // Right-click goes to OpenContextMenu instead of OnClick, so both buttons open the
                // same menu.
                builder.AddComponentParameter(6, "oncontextmenu", new Func<MouseEventArgs, Task>(OpenContextMenu));
                builder.AddAttribute(7, "ChildContent", (RenderFragment)(buttonContent =>
                {
                    buttonContent.AddContent(8, Content);
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudIconButton>(9);
                builder.AddComponentParameter(10, "Class", Class);
                builder.AddComponentParameter(11, "Style", "aspect-ratio:1;align-self-center;");
                builder.AddComponentParameter(12, "Disabled", !Node.HasLocalInformation && Node.Locked == true);
                builder.AddComponentParameter(13, "Icon", Node.Locked == true || ReadOnly ? InfoIcon : EditIcon);
                builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenInfo));
                builder.AddComponentParameter(15, "oncontextmenu", new Func<MouseEventArgs, Task>(OpenContextMenu));
                builder.CloseComponent();
            }

            // The menu renders no activator of its own; it is opened only through _contextMenu
            // from the buttons' right-click handler.
            builder.OpenComponent<MudMenu>(16);
            builder.AddComponentParameter(17, "PositionAtCursor", true);
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(menuContent =>
            {
                menuContent.OpenComponent<MudMenuItem>(19);
                menuContent.AddAttribute(20, "ChildContent", (RenderFragment)(itemContent =>
                {
                    itemContent.OpenComponent<MudStack>(21);
                    itemContent.AddComponentParameter(22, "Row", true);
                    itemContent.AddComponentParameter(23, "AlignItems", (AlignItems?)AlignItems.Center);
                    itemContent.AddComponentParameter(24, "Justify", (Justify?)Justify.Center);
                    itemContent.AddAttribute(25, "ChildContent", (RenderFragment)(stackContent =>
                    {
                        stackContent.OpenComponent<MudText>(26);
                        stackContent.AddAttribute(27, "ChildContent", (RenderFragment)(textContent =>
                        {
                            textContent.AddContent(28, (string)tooltipLocalizer["ExportToSpreadsheet"]);
                        }));
                        stackContent.CloseComponent();
                        stackContent.AddMarkupContent(29, "\r\n            ");
                        // The exporter receives the same Node as the button, so the export and the
                        // dialog act on one object.
                        stackContent.OpenComponent<NodeToSpreadsheetExporter>(30);
                        stackContent.AddComponentParameter(31, "Node", Node);
                        stackContent.CloseComponent();
                    }));
                    itemContent.CloseComponent();
                }));
                menuContent.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(32, value => _contextMenu = (MudMenu)value);
            builder.CloseComponent();
        }

        private async Task OpenInfo()
        {
            var options = new DialogOptions { MaxWidth = MaxWidth.ExtraExtraLarge, FullWidth = true, CloseButton = true, CloseOnEscapeKey = true };



            var parameters = new DialogParameters();
            parameters.Add("Node", Node);
            parameters.Add("ShowTitle", ShowTitle);
            // IsEditable is added only when ReadOnly is false and Locked is not true; otherwise
            // the dialog gets no IsEditable parameter at all.
            if (!ReadOnly)
            {
                if (Node.Locked != true)
                {
                    parameters.Add("IsEditable", true);
                }
            }

            // The node's label becomes the dialog title; the call waits until the user closes the
            // dialog.
            var dialog = await DialogService.ShowAsync<NodeInfoDialog>(Node.Label, parameters, options);

            var result = await dialog.Result;

            // Only a non-cancelled close notifies the parent, and it passes the same Node instance
            // that the dialog received.
            if (!result.Canceled)
            {
                await InformationWasUpdated.InvokeAsync(Node);
            }
        }


        private async Task OpenContextMenu(MouseEventArgs args)
        {
            // The mouse event is forwarded so that, with PositionAtCursor set, the menu opens
            // where the user right-clicked.
            await _contextMenu.OpenMenuAsync(args);

        }
    }
}
