/*
 * Blazor component that adds content under the Target node in one of two ways: a batch of checked
 * standard groups, or a single building group built around a gross area. Initialization fills
 * OftenUsedGroups and preselects part of it into SelectedItems, which InsertGroups later reads.
 * Both insert paths add to Target and then raise OnAction.
 */
using LcModel;
using LcServices;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace LcComponents
{
    public partial class GroupWizardsContainer : ComponentBase
    {
        [Parameter]
        public EventCallback OnAction { get; set; }
        [Inject] IStringLocalizer<AppResources> localizer { get; set; }
        [Inject] ILcFactoryService factoryService { get; set; }
        [Parameter]
        public LcNode Target { get; set; }
        public List<LcGroup> OftenUsedGroups { get; set; }

        private void InsertGroups()
        {
            // Wrapping the loop in BeginBatch/EndBatch groups every AddChild into one memento
            // batch; null entries in SelectedItems are skipped.
            Target.Memento.BeginBatch();
            foreach (var item in SelectedItems.Where(c => c != null))
            {                
                Target.AddChild(item);
            }
            Target.Memento.EndBatch();
            OnAction.InvokeAsync();
        }

        #region Group wizard

        /// <summary>
        /// Gross area entered for the building wizard; a null value is passed through unchanged as
        /// the row's Amount.
        /// </summary>
        private decimal? grossArea { get; set; }

        /// <summary>
        /// Unlike InsertGroups, this single AddChild is not wrapped in a memento batch.
        /// </summary>
        private void InsertBuilding()
        {
            var newNode = MakeBuildingWithGwpGroup(grossArea);
            Target.AddChild(newNode);
            OnAction.InvokeAsync();
        }

        protected override Task OnInitializedAsync()
        {
            MakeOftenUsedGroups();

            return base.OnInitializedAsync();
        }

        /// <summary>
        /// Initialized here so it exists before OnInitializedAsync preselects groups into it; being
        /// a set, adding the same node twice keeps one entry.
        /// </summary>
        public HashSet<LcNode> SelectedItems { get; set; } = new HashSet<LcNode>();

        /// <summary>
        /// Builds a group holding exactly one Rim row, named from the localizer, with Amount set to
        /// the gross area and empty GWP modules added for "generic".
        /// </summary>
        private LcGroup MakeBuildingWithGwpGroup(decimal? grossArea)
        {
            var newNode = new LcGroup() { Name = localizer["BuildingWithGwp"] };
            var row = factoryService.CreateRow(LcConstants.LcRowtypeEnum.Rim, true);
            row.Amount = grossArea;
            row.Name = localizer["Building"];
            factoryService.AddEmptyGwpModules(row, "generic");
            newNode.AddChild(row);

            return newNode;
        }
        #endregion
        private void MakeOftenUsedGroups()
        {
            OftenUsedGroups = new List<LcGroup>();
            OftenUsedGroups.Add(new LcGroup { Label = localizer["Grund, rådgivning og bygherre"] });
            OftenUsedGroups.Add(new LcGroup { Label = localizer["Terræn og bygning"] });
            OftenUsedGroups.Add(new LcGroup { Label = localizer["Forvaltning"] });
            OftenUsedGroups.Add(new LcGroup { Label = localizer["Forsyning"] });
            OftenUsedGroups.Add(new LcGroup { Label = localizer["Renhold"] });
            // Only the five groups added so far are preselected, skipping any with Exclude set;
            // the three added after the loop start unselected.
            foreach (var lcGroup in OftenUsedGroups)
            {
                if (!lcGroup.Exclude) SelectedItems.Add(lcGroup);
            }
            OftenUsedGroups.Add(new LcGroup { Label = localizer["Existing"] });
            OftenUsedGroups.Add(new LcGroup { Label = localizer["Demolition"] });
            OftenUsedGroups.Add(new LcGroup { Label = localizer["Construction"] });
            
        }

    }
}
