/*
 * Injects the shared AppState for use by this component's markup.
 */
using AlvaNor.Services;
using Microsoft.AspNetCore.Components;


namespace LcComponents;

public partial class ThemeSelector
{
    [Inject]
    private AppState appState { get; set; }
}
