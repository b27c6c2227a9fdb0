namespace LcComponents;

/// <summary>
/// The Home-page showing the start page
/// </summary>
[Microsoft.AspNetCore.Components.Route("/")]
public class Home : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// The start page is rendered without parameters.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<StartPage>(0);
        __builder.CloseComponent();
    }
}
