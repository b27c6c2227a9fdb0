/*
 * Renders a node's single-year cost row through RowCardDetailTemplate. It passes only the node's
 * included modules whose code starts with "a" in either case, sorted by code. The end column is
 * hidden and the child content is left empty.
 */
using System.Collections.Generic;
using System.Linq;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace LcComponents
{
   public class RowCardSingeYear : ComponentBase
    {
        [CascadingParameter(Name = "RowCards")]
        private RowCards rowCards { get; set; }

        [Parameter]
        public LcNode Node { get; set; }

        [Parameter]
        public bool ReadOnly { get; set; }

        [Inject]
        private AlvaNor.Services.IAppColorService colorService { get; set; }

        [Inject]
        private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The filter lowercases each code before the prefix test. For example, codes "B4",
            // "A1" and "a3" leave A1 and a3. The query is deferred, so it runs each time the
            // template enumerates it.
            IEnumerable<LcNode> modules = Node.Flats
                .Where(f => f is LcModule && !f.Exclude && f.Code.ToLower().StartsWith("a"))
                .OrderBy(m => m.Code);

            builder.OpenComponent<RowCardDetailTemplate>(0);
            // ShowEnd is false, so the template does not render its end column for single-year
            // rows.
            builder.AddComponentParameter(1, "ShowEnd", false);
            builder.AddComponentParameter(2, "ReadOnly", ReadOnly);
            builder.AddComponentParameter(3, "Node", Node);
            builder.AddComponentParameter(4, "LccTitle", localizer[Node.CostType].Value);
            builder.AddComponentParameter(5, "Modules", modules);
            // An empty fragment is passed, so the template's extra content area renders nothing.
            builder.AddAttribute(6, "LccChildContent", (RenderFragment)(childBuilder => { }));
            builder.CloseComponent();
        }
    }
}
