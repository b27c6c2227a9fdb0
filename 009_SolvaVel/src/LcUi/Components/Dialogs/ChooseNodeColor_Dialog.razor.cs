/*
 * Dialog that edits a node's color through a local copy: Node.Color is read on init and written
 * back only on Submit, which closes with Ok(true), while Cancel leaves the node unchanged.
 */
using LcModel;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace LcComponents;

public partial class ChooseNodeColor_Dialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
   
    [Parameter] public LcNode Node { get; set; } = null!;
    
    private string? colorValue;
    protected override Task OnInitializedAsync()
    {
        colorValue = Node.Color;
        return base.OnInitializedAsync();
    }
    private void Submit()
    {
        Node.Color = colorValue;
        MudDialog.Close(DialogResult.Ok(true));
    }
   
    private void Cancel() => MudDialog.Cancel();
}
