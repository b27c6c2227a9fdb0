/*
 * Serves the /userlibrary route as a component whose only output is a fixed markup heading.
 */
using Microsoft.AspNetCore.Components;

namespace LcComponents;
[Route("/userlibrary")]
    public class UserLibrary : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h3>Brugers egne biblioteker indlæses her</h3>");
        }
    }
