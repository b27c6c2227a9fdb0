/*
 * Confirms inserting or replacing rows. Submit closes the cascaded dialog with an Ok result
 * carrying true, and pressing either Enter key does the same.
 */
using LcModel;
using LcServices;
using AlvaNor.Services;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Collections.Generic;

namespace LcComponents {
    public partial class InsertRowsDialog : ComponentBase {
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }
        [Parameter] public List<LcNode> Rows { get; set; } = new List<LcNode>();
        [Parameter] public bool Replace { get; set; }

        private void Submit() {
            MudDialog.Close(DialogResult.Ok(true));
        }

        private void OnKeyUp(KeyboardEventArgs args) {
            // Both names are checked because the numpad Enter can report its own Key value. Any
            // other key leaves the dialog open.
            if (args.Key is "Enter" or "NumpadEnter") {
                Submit();
            }
        }

        [Inject] private IAppColorService colorService { get; set; }
        [Inject] private LcProjectService projectService { get; set; }
        [Inject] private IStringLocalizer<AppResources> localizer { get; set; }
    }
}
