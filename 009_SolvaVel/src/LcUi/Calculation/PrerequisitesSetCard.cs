/*
 * Renders a single empty MudCard. The bound node parameter and the injected project and
 * localization services are not read anywhere in the render.
 */
using LcServices;

using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor;
using MudBlazor.State;


namespace LcComponents {
   public class PrerequisitesSetCard : ComponentBase {
      protected override void BuildRenderTree(RenderTreeBuilder __builder) {
         // The card is opened and closed with no attributes or child content.
         __builder.OpenComponent<MudCard>(0);
         __builder.CloseComponent();
      }
      /// <summary>Gets or sets the associated node</summary>
      [Parameter] public LcModel.LcNode  PrereqSet { get; set; }

      [Inject] private LcProjectService projectService { get; set; }
      [Inject] private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; }
   }
}
