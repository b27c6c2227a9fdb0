/*
 * Backs the /developmentsets page, which renders the project's development sets in a grouped
 * scenario collection only when a project is loaded.
 */
using LcComponents;
using LcModel;
using LcServices;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace LcComponents
{
    [Route("/developmentsets")]
    public partial class DevelopmentSets
    {
        /// <summary>
        /// Supplies the "Percent" label shown beside the values.
        /// </summary>
        [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;
        [Inject] private LcProjectService projectService { get; set; } = null!;
    }
}
