/*
 * Wizard page whose caller supplies the body, title (default "Untitled") and action text; DoAction
 * forwards the button press to OnAction without awaiting it.
 */
using Microsoft.AspNetCore.Components;

namespace LcComponents
{
    public partial class WizardPage : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public string ActionText { get; set; }
        [Parameter] public EventCallback OnAction { get; set; }
        [Parameter] public string Title { get; set; } = "Untitled";

        private void DoAction()
        {
            OnAction.InvokeAsync();
        }
    }
}
