/*
 * Renders a page at /librarytesting that shows a single h4 MudText reading "Hello"; it has no
 * parameters, services or state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using LcModel;
using Humanizer;
using LcServices;

namespace LcComponents;
[Route("/librarytesting")]
public class LibraryTest3 : ComponentBase
{
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudText>(0);
		builder.AddComponentParameter(1, "Typo", Typo.h4);
		builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(3, "Hello")));
		builder.CloseComponent();
	}
}
