/*
 * Shows an outlined info alert saying that an item could not be found, with a text button that
 * navigates to BackTo. When a project is loaded, the message is the NotFoundInProject template
 * filled with What. Otherwise it is the NoProjectLoaded text. All three parameters default to
 * empty strings.
 */
using LcServices;
using SolvaVel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public class NotFoundNotice : ComponentBase  
{
	/// <summary>
	/// What we cannot find: variable, account, formula
	/// </summary>
	[Parameter, EditorRequired] public string What { get; set; } = "";

	/// <summary>
	/// Url to navigate to for "back"
	/// </summary>
	[Parameter, EditorRequired] public string BackTo { get; set; } = "";


	/// <summary>
	/// The text on the back button. For ex: "To the Accountview"
	/// </summary>
	[Parameter, EditorRequired] public string BackLabel { get; set; } = "";
	/// <summary>
	/// Used only to check HasProject, which chooses between the two message texts.
	/// </summary>
	[Inject] private LcProjectService projectService { get; set; } = null!;
	[Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;
	[Inject] private NavigationManager navigation { get; set; } = null!;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// The sequence numbers stay fixed and unique across the nested fragments, so Blazor can
		// diff the alert, stack, text and button between renders.
		builder.OpenComponent<MudAlert>(0);
		builder.AddComponentParameter(1, "Severity", Severity.Info);
		builder.AddComponentParameter(2, "Variant", Variant.Outlined);
		builder.AddComponentParameter(3, "Class", "ma-4");
		builder.AddAttribute(4, "ChildContent", (RenderFragment)(alertContent =>
		{
			alertContent.OpenComponent<MudStack>(5);
			alertContent.AddComponentParameter(6, "Row", true);
			alertContent.AddComponentParameter(7, "AlignItems", (AlignItems?)AlignItems.Center);
			alertContent.AddComponentParameter(8, "Justify", (Justify?)Justify.SpaceBetween);
			alertContent.AddComponentParameter(9, "Spacing", 4);
			alertContent.AddAttribute(10, "ChildContent", (RenderFragment)(stackContent =>
			{
				stackContent.OpenComponent<MudText>(11);
				stackContent.AddComponentParameter(12, "Typo", Typo.body2);
				stackContent.AddAttribute(13, "ChildContent", (RenderFragment)(textContent =>
				{
					// string.Format fills What into the placeholders of the localized template.
					// The other branch takes .Value so that both sides of the conditional are
					// strings.
					textContent.AddContent(14, projectService.HasProject
						? string.Format(localizer["NotFoundInProject"], What)
						: localizer["NoProjectLoaded"].Value);
				}));
				stackContent.CloseComponent();

				stackContent.OpenComponent<MudButton>(15);
				stackContent.AddComponentParameter(16, "Variant", Variant.Text);
				stackContent.AddComponentParameter(17, "Color", Color.Primary);
				// The click reads BackTo at the moment of the click, so later parameter updates
				// take effect without a re-render.
				stackContent.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => navigation.NavigateTo(BackTo)));
				stackContent.AddAttribute(19, "ChildContent", (RenderFragment)(buttonContent =>
				{
					buttonContent.AddContent(20, BackLabel);
				}));
				stackContent.CloseComponent();
			}));
			alertContent.CloseComponent();
		}));
		builder.CloseComponent();
	}
}
