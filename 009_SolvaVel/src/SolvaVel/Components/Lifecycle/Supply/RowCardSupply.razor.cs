/*
 * Renders a node's supply cost row through RowCardDetailTemplate. Every module that is not
 * excluded is passed, sorted by code, under the node's localized cost-type title.
 */
using System.Collections.Generic;
using System.Linq;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace LcComponents;
public class RowCardSupply : ComponentBase
{
    [Parameter]
    public LcNode Node { get; set; }

    [Parameter]
    public bool ReadOnly { get; set; }

    [Inject]
    private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Unlike the single-year card, there is no code-prefix filter. The query is deferred and
        // is re-evaluated each time the template enumerates it.
        IEnumerable<LcNode> modules = Node.Flats
            .Where(f => f is LcModule && !f.Exclude)
            .OrderBy(m => m.Code);

        builder.OpenComponent<RowCardDetailTemplate>(0);
        builder.AddComponentParameter(1, "ReadOnly", ReadOnly);
        builder.AddComponentParameter(2, "Node", Node);
        builder.AddComponentParameter(3, "LccTitle", localizer[Node.CostType].Value);
        builder.AddComponentParameter(4, "Modules", modules);
        builder.CloseComponent();
    }
}
