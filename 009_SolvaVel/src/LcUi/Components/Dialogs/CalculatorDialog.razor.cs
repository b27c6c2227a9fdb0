/*
 * Modal dialog that edits a nullable decimal: it seeds Expression from the caller's GetValue, and
 * on Enter or Submit it parses the text, hands the result to SetValue and closes with Ok; Escape
 * cancels without writing back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace LcComponents;

public partial class CalculatorDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Parameter] public Func<decimal?> GetValue { get; set; } = null!;
    [Parameter] public Action<decimal?> SetValue { get; set; } = null!;
    
    // Internal state for the expression string
    private string Expression { get; set; } = null!;

    protected override void OnInitialized()
    {
        // Initialize with current value from the caller
        Expression = GetValue()?.ToString() ?? "";
    }

    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await Submit();
        }
        else if (e.Key == "Escape")
        {
            Cancel();
        }
    }

    private decimal? Evaluate()
    {
        try 
        {
            // Only text that decimal.TryParse accepts in the current culture counts, so "12.5"
            // gives 12.5 while "2+3" or empty text gives null.
            if (decimal.TryParse(Expression, out var result)) return result;
        }
        catch { }
        
        return null;
    }

    private async Task Submit()
    {
        var val = Evaluate();
        // Unparsable text writes nothing and leaves the dialog open.
        if (val != null)
        {
            SetValue(val);
            MudDialog.Close(DialogResult.Ok(val.Value));
        }
    }

    private void Cancel() => MudDialog.Cancel();
}
