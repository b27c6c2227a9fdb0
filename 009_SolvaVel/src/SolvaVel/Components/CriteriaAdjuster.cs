/*
 * Renders a list with one list item per child node of Version.Criteria, and each item holds a
 * Critereon component bound to that child. Version and its Criteria must be set before rendering.
 */
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace LcComponents
{
    public class CriteriaAdjuster : ComponentBase
    {
        [Parameter] public LcVersion Version { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudList<LcNode>>(0);
            builder.AddComponentParameter(1, "Class", "ma-0 pa-0");
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(listBuilder =>
            {
                // Each pass reuses sequence numbers 3 to 7 for its item, so the diff matches items
                // by position in Children. A null Version or Criteria throws here.
                foreach (LcNode crit in Version.Criteria.Children)
                {
                    listBuilder.OpenComponent<MudListItem<LcNode>>(3);
                    listBuilder.AddComponentParameter(4, "Class", "ma-0 pa-0");
                    listBuilder.AddComponentParameter(5, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<Critereon>(6);
                        itemBuilder.AddComponentParameter(7, "Node", crit);
                        itemBuilder.CloseComponent();
                    }));
                    listBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
    }
}
