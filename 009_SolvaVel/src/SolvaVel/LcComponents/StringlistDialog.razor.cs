using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;


namespace LcComponents
{
    public partial class StringlistDialog : ComponentBase
    {

        /// <summary>
        /// Mudblazor creates this when it creates the element. You may not create it.
        /// </summary>
        [CascadingParameter] MudBlazor.IMudDialogInstance? MudDialog { get; set; }

        void Submit() => MudDialog!.Close(DialogResult.Ok(true));
        void Cancel() => MudDialog!.Cancel();

        /// <summary>
        /// May be null.
        /// </summary>
        [Parameter]
        public IEnumerable<string[]>? StringList { get; set; }

        /// <summary>
        /// Ten "-" placeholders are used when the caller passes no headers.
        /// </summary>
        [Parameter]
        public string[] Headers { get; set; } = new string[] { "-", "-", "-", "-", "-", "-", "-", "-", "-", "-" };
    }
}
