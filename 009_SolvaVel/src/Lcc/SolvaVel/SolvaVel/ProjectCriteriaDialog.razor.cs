/*
 * Shows the Critaria component inside a MudBlazor dialog whose only action is a localized Close
 * button. The button ends the dialog through the dialog instance that MudBlazor cascades in when
 * this component is opened as a dialog.
 */
using LcComponents;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public partial class ProjectCriteriaDialog : ComponentBase
{
	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudBlazor.MudDialog>(0);
		builder.AddAttribute(1, "DialogContent", (Microsoft.AspNetCore.Components.RenderFragment)((builder) => {
			builder.OpenComponent<Critaria>(2);
			builder.CloseComponent();
		}
		));
		builder.AddAttribute(3, "DialogActions", (Microsoft.AspNetCore.Components.RenderFragment)((builder) => {
			builder.OpenComponent<MudBlazor.MudButton>(4);
			// Close() rather than Cancel() ends the dialog with an OK result instead of a
			// cancelled one.
			builder.AddComponentParameter(5, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => MudDialog.Close())));
			builder.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((builder) => {
				builder.AddContent(7, localizer["Close"]);
			}
			));
			builder.CloseComponent();
		}
		));
		builder.CloseComponent();
	}
	/// <summary>
	/// Supplied by the enclosing MudDialog cascade, so the component only works when it is shown as
	/// a dialog.
	/// </summary>
	[CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
	[Inject] private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; } = null!;
}
