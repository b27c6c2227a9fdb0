/*
 * Backs the /impactscenarios page, which renders the project's impact scenarios in a grouped
 * collection only when a project is loaded.
 */
using LcComponents;
using LcModel;
using LcServices;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace LcComponents
{
    [Route("/impactscenarios")]
    public partial class ImpactScenarios
    {
        [Inject] private LcProjectService projectService { get; set; } = null!;
    }
}
