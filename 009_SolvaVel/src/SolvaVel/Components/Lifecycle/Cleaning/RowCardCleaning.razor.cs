/*
 * Code-behind for a Blazor row card that shows one lifecycle node with localized text and takes no
 * color service.
 */
using Microsoft.AspNetCore.Components;

namespace LcComponents;

public partial class RowCardCleaning : ComponentBase
{
    [CascadingParameter(Name = "RowCards")]
    RowCards rowCards { get; set; } = default!;
    [Inject]
    Microsoft.Extensions.Localization.IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; } = default!;
    /// <summary>
    /// The `default!` initializer only silences nullability warnings, so the parent must set this
    /// parameter.
    /// </summary>
    [Parameter]
    public LcModel.LcNode Node { get; set; } = default!;
    [Parameter]
    public bool ReadOnly { get; set; } = false;
}
