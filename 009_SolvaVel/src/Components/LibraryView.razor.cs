/*
 * Maps /library/{librarymode}/{rowtypes?}/{*filters} to a LibraryTest component inside a padded
 * div 200px high. The three route values are passed straight through, together with fixed
 * TopMargin and PaneHeight strings.
 */
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Svg;
using static LcComponents.LibraryTest;

namespace LcComponents;

[Route("/library/{librarymode}/{rowtypes?}/{*filters}")]
public class LibraryView : ComponentBase
{
	[Parameter] public LcNode? Target { get; set; }
	[Parameter] public string LibraryActionmode { get; set; } = LibraryActionModes.Edit.ToString();
	[Parameter] public string librarymode { get; set; } = nameof(LibraryModes.MainLibraries);
	/// <summary>
	/// rowtypes and filters stay null when the URL omits them; the filters catch-all can hold
	/// several slash-separated segments.
	/// </summary>
	[Parameter] public string? rowtypes { get; set; } = null;
	[Parameter] public string? filters { get; set; } = null;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "style", "height:200px;padding:10px;");
		builder.OpenComponent<LibraryTest>(2);
		builder.AddComponentParameter(3, "librarymode", librarymode);
		builder.AddComponentParameter(4, "rowtypes", rowtypes);
		builder.AddComponentParameter(5, "filters", filters);
		builder.AddComponentParameter(6, "TopMargin", "200");
		// A CSS expression that never lets the pane height fall below 260px.
		builder.AddComponentParameter(7, "PaneHeight", "max(260px, calc(100vh - 250px))");
		builder.CloseComponent();
		builder.CloseElement();
	}
}
