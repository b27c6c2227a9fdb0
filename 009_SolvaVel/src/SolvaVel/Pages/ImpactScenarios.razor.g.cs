namespace LcComponents
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using MudBlazor;
    using LcModel;
    using LcServices;
    using Microsoft.AspNetCore.Components;
    using SolvaVel.Resources.ResourceFiles;
    using Microsoft.Extensions.Localization;

    public partial class ImpactScenarios : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (projectService.HasProject)
            {
                __builder.OpenComponent<HelpBubble>(0);
                __builder.AddComponentParameter(1, "Id", (object?)("miljoescenarier"));
                __builder.AddComponentParameter(2, "Title", "Miljøpåvirkningsscenarier");
                __builder.AddAttribute(3, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.OpenComponent<ScenarioCollectionComponent>(4);
                    __builder2.AddComponentParameter(5, "DevSets", (object?)(projectService.Project.ImpactScenarios));
                    __builder2.AddComponentParameter(6, "DoGrouping", (object?)(true));
                    __builder2.AddComponentParameter(7, "GroupedAnchorId", "miljoe-fremskrivning");
                    __builder2.AddComponentParameter(8, "GroupedAnchorTitle", "Fremskrevne emissionsfaktorer");
                    __builder2.AddComponentParameter(9, "ValuesAnchorId", "miljoe-faktorer");
                    __builder2.AddComponentParameter(10, "ValuesAnchorTitle", "Faktorerne");
                    __builder2.AddComponentParameter(11, "ActionsAnchorId", "miljoe-handlinger");
                    __builder2.AddComponentParameter(12, "ActionsAnchorTitle", "Kopiér og slet");
                    __builder2.CloseComponent();
                }
                ));
                __builder.CloseComponent();
            }
        }
    }
}
