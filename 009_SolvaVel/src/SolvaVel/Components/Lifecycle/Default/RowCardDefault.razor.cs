/*
 * Code-behind for a row card that shows one lifecycle node, needing only localized strings and no
 * cascading RowCards value.
 */
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace LcComponents;

public partial class RowCardDefault : ComponentBase
{
    [Inject]
    IStringLocalizer<AppResources> localizer { get; set; } = default!;
    [Parameter]
    public LcModel.LcNode Node { get; set; } = default!;
    [Parameter]
    public bool ReadOnly { get; set; } = false;
}
