/*
 * Shows a node's description and its information section in a scrollable MudBlazor dialog, with
 * Cancel and OK buttons only when IsEditable is set. On initialization it remembers the node's
 * current Label and, in edit mode, retitles the dialog with a localized string. OK copies the HTML
 * from the captured InformationSection back onto the node, creating a NodeBlock first if the node
 * had none and there is text to store. An XmlException from that assignment is shown in a
 * snackbar, and the dialog stays open. Cancel writes the remembered Label back before dismissing,
 * so any change made to Label while the dialog was open is undone.
 */
using System.Threading.Tasks;
using LcModel;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents
{
    public class NodeInfoDialog : ComponentBase
    {
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }
        [Inject] private IStringLocalizer<AppResources> localizer { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Parameter] public LcNode Node { get; set; }
        [Parameter] public bool IsEditable { get; set; } = false;
        [Parameter] public bool ShowTitle { get; set; } = true;

        /// <summary>
        /// Set by the reference capture during rendering; Submit reads its HtmlString, which relies
        /// on the section having rendered before OK can be clicked.
        /// </summary>
        private InformationSection informationSection;
        private string oldTitle = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddComponentParameter(1, "DefaultFocus", (DefaultFocus?)DefaultFocus.FirstChild);
            builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudContainer>(3);
                content.AddComponentParameter(4, "Style", "max-height: 500px; overflow-y: scroll");
                content.AddAttribute(5, "ChildContent", (RenderFragment)(container =>
                {
                    container.OpenComponent<MudText>(6);
                    container.AddAttribute(7, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(8, Node.Description);
                    }));
                    container.CloseComponent();
                    container.AddMarkupContent(9, "\r\n            ");
                    container.OpenComponent<InformationSection>(10);
                    container.AddComponentParameter(11, "Node", Node);
                    container.AddComponentParameter(12, "IsEditable", IsEditable);
                    container.AddComponentParameter(13, "ShowTitle", ShowTitle);
                    container.AddComponentReferenceCapture(14, value => informationSection = (InformationSection)value);
                    container.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(15, "DialogActions", (RenderFragment)(actions =>
            {
                // In read-only mode this fragment renders nothing, so the dialog shows no buttons
                // at all.
                if (IsEditable)
                {
                    actions.OpenComponent<MudButton>(16);
                    actions.AddComponentParameter(17, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    actions.AddAttribute(18, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(19, localizer["Cancel"].Value);
                    }));
                    actions.CloseComponent();
                    actions.AddMarkupContent(20, "\r\n            ");
                    actions.OpenComponent<MudButton>(21);
                    actions.AddComponentParameter(22, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                    actions.AddAttribute(23, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(24, localizer["Ok"].Value);
                    }));
                    actions.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        private void Submit()
        {
            // A block is created only when there is something to store, so a node without
            // Information stays null when the edited HTML is empty.
            if (Node.Information == null && !string.IsNullOrEmpty(informationSection.HtmlString))
            {
                Node.Information = new NodeBlock();
            }
            if (Node.Information != null)
            {
                try
                {
                    Node.Information.HtmlString = informationSection.HtmlString;
                }
                catch (System.Xml.XmlException ex)
                {
                    // Returning here skips the Close call, so the dialog remains open with the
                    // error message shown and the user can correct the text.
                    Snackbar.Add(ex.Message, Severity.Error);
                    return;
                }
            }
            MudDialog.Close(DialogResult.Ok(true));
        }

        private void Cancel()
        {
            Node.Label = oldTitle;
            MudDialog.Cancel();
        }
        protected override async Task OnInitializedAsync()
        {
            // The label is captured once, before any editing, so Cancel restores it to the value
            // it had when the dialog opened.
            oldTitle = Node.Label;
            if (IsEditable)
                await MudDialog.SetTitleAsync(localizer["EditInformation"]);
        }
    }
}
