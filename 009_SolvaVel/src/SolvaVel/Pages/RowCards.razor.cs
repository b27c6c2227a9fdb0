/*
 * Code-behind for a Blazor component that lays out detail cards for one LcNode row. Assigning
 * TheRow rebuilds the list of child nodes shown as cards and then decides which panels start open.
 * MultiExpansion, ExpandAll and CollapseAll share the component's General and Description flags
 * and each card node's IsExpanded. ActiveIndex maps the row's SelectedNode to a 1-based card
 * position. Card edits are passed up through OnValueChanged, and module deletion or empty-module
 * setup runs inside a Memento batch on the row.
 */
using LcModel;
using LcServices;
using AlvaNor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Diagnostics.CodeAnalysis;
using SolvaVel.Resources.ResourceFiles;



namespace LcComponents;
public partial class RowCards
{
    #region Services

    [Inject] private AppState appState { get; set; }
    [Inject] private IStringLocalizer<AppResources> localizer { get; set; }

    [Inject]
    ISnackbar Snackbar { get; set; }

    [Inject] ConverterService converters { get; set; }
    [Inject] ILcFactoryService factoryService { get; set; }
    [Inject] LcProjectService projectService { get; set; }
    [Inject] NavigationManager NavigationManager { get; set; }

    #endregion

    private bool DescriptionOpen = false;
    private MudExpansionPanels panels;
    private bool ShowGwp = false;
    private bool GeneralIsExpanded = true;
    private bool DescriptionIsExpanded = true;
    private LcNode _therow;
    private bool _multiexpantion = true;
    private List<LcNode> SubNodes = new List<LcNode>();

    private void SetUpCards()
    {
        // A group only considers flats less than one level deeper than itself, any other row up to
        // nine levels deeper. For example, a row at Depth 2 admits flats below depth 3 if it is a
        // group, otherwise flats below depth 12.
        int maxdepth = (TheRow is LcGroup) ? 1 : 10;
        var TheFlats = TheRow.Flats.Where(f => f.Depth < TheRow.Depth + maxdepth);

        // Cleared first so that assigning TheRow again does not add cards twice. Each type adds at
        // most its first match, and the order of these checks is the card order. LcMaintain is the
        // exception and adds every match.
        SubNodes.Clear();
        if (TheFlats.Where(x => x is LcAcquire).Count() > 0) SubNodes.Add(TheFlats.Where(x => x is LcAcquire).First());
        if (TheFlats.Where(x => x is LcNonRecurringIncome).Count() > 0) SubNodes.Add(TheFlats.Where(x => x is LcNonRecurringIncome).First());
        if (TheFlats.Where(x => x is LcNonrecurringCost).Count() > 0) SubNodes.Add(TheFlats.Where(x => x is LcNonrecurringCost).First());
        if (TheFlats.Where(x => x is LcIncome).Count() > 0) SubNodes.Add(TheFlats.Where(x => x is LcIncome).First());
        if (TheFlats.Where(x => x is LcManage).Count() > 0) SubNodes.Add(TheFlats.Where(x => x is LcManage).First());
        if (TheFlats.Where(x => x is LcCleaning).Count() > 0) SubNodes.Add(TheFlats.Where(x => x is LcCleaning).First());

        foreach (var o in TheFlats.Where(x => x is LcMaintain))
            SubNodes.Add(o);

        if (TheFlats.Where(x => x is LcRestore).Count() > 0) SubNodes.Add(TheFlats.Where(x => x is LcRestore).First());
        if (TheFlats.Where(x => x is LcSupply).Count() > 0) SubNodes.Add(TheFlats.Where(x => x is LcSupply).First());
        if (TheFlats.Where(x => x is LcEndOfLife).Count() > 0) SubNodes.Add(TheFlats.Where(x => x is LcEndOfLife).First());

    }




    private void Init()
    {
        // The GWP section is shown only for these two Type strings.
        ShowGwp = TheRow.Type == "acquiremaintainrestore" || TheRow.Type == "supply";

        SetUpCards();
        // With fewer than three cards, or in read-only mode, everything starts open. Otherwise
        // Description starts closed. If a card was already expanded, General closes so that card
        // stays in view.
        if (SubNodes.Count < 3 || ReadOnly)
        {
            MultiExpansion = true;
            ExpandAll();
        }
        else
        {
            DescriptionIsExpanded = false;
            if (SubNodes.Where(s => s.IsExpanded == true).Any())
            {
                GeneralIsExpanded = false;
            }
            else
            {
                // Setting MultiExpansion to false runs CollapseAll, which also closes General when
                // there are three or more cards, so General is reopened on the next line.
                MultiExpansion = false;
                GeneralIsExpanded = true;
            }
        }

    }


    protected override async Task OnInitializedAsync()
    {

    }
    /// <summary>
    /// The setter has side effects: true expands every panel and false collapses them.
    /// </summary>
    public bool MultiExpansion
    {
        get { return _multiexpantion; }
        set
        {
            _multiexpantion = value;
            if (_multiexpantion)
            {
                ExpandAll();
            }
            else
            {
                CollapseAll();
            }
        }
    }

    public async Task ExpandAll()
    {
        GeneralIsExpanded = true;
        DescriptionIsExpanded = true;
        foreach (var subnode in SubNodes)
        {
            subnode.IsExpanded = true;
        }
    }

    public async Task CollapseAll()
    {
        foreach (var subnode in SubNodes)
        {
            subnode.IsExpanded = false;
        }
        // With fewer than three cards, collapsing leaves General and Description open.
        if (SubNodes.Count >= 3)
        {
            DescriptionIsExpanded = false;
            GeneralIsExpanded = false;
        }
    }

    [Parameter] public EventCallback OnValueChanged { get; set; }
    [Parameter] public EventCallback<string> OnShowHelp { get; set; }

    public void ChildCardValueChanged()
    {
        // Notifies the parent first, then re-renders this component.
        OnValueChanged.InvokeAsync();
        StateHasChanged();
    }
    [Parameter] public bool ReadOnly { get; set; }

    [Parameter] public EventCallback OnCloseDetails { get; set; }
    private void CloseDetails()
    {
        // The row is marked as collapsed before the parent is told to close the details.
        TheRow.IsExpanded = false;
        OnCloseDetails.InvokeAsync();
    }
    [Parameter]
    public LcNode TheRow
    {
        get { return _therow; }

        set
        {
            // Init runs on every assignment, so each time this parameter is set the cards and
            // expansion state are rebuilt.
            _therow = value;
            Init();
        }
    }




    /// <summary>
    /// 0 means nothing is selected, 1 to Count is a card, and Count+1 is the row itself. With three
    /// cards, selecting the second card gives 2, and selecting the row gives 4. The setter reverses
    /// this, so any value above Count selects the row.
    /// </summary>
    private int ActiveIndex
    {
        get
        {
            for (int i = 0; i < SubNodes.Count; i++)
            {
                if (SubNodes[i] == TheRow.SelectedNode)
                    return i + 1;
            }
            if (TheRow.SelectedNode == TheRow)
                return SubNodes.Count() + 1;
            return 0;
        }
        set
        {
            if (value == 0)
                TheRow.SelectedNode = null;
            else if (value > SubNodes.Count())
                TheRow.SelectedNode = TheRow;
            else
                TheRow.SelectedNode = SubNodes[value - 1];
        }
    }

    private string CompatibleUnits
    {
        get
        {
            // kWh and MWh are offered as interchangeable; any other unit is returned unchanged.
            if (TheRow.Units == "kWh") return "kWh,MWh";
            if (TheRow.Units == "MWh") return "kWh,MWh";
            return TheRow.Units;
        }
    }

    private void DeleteModules()
    {
        // Begin and EndBatch bracket the factory call so its changes are grouped into one batch in
        // the row's Memento.
        TheRow.Memento.BeginBatch();

        factoryService.DeleteGwpModules(TheRow);
        TheRow.Memento.EndBatch();
    }

    private void InitWithEmpties()
    {
        TheRow.Memento.BeginBatch();
        factoryService.AddEmptyGwpModules(TheRow,localizer["UserData"]);
        TheRow.Memento.EndBatch();
        // The message is built from the row label and a localized text after the batch has closed.
        Snackbar.Add(TheRow.Label + " " + localizer["ModulesInittedWithEmpties"], Severity.Normal);
    }
    private class HeadersEqualityComparer : IEqualityComparer<string>
    {
        public bool Equals(string? a, string? b)
        {
            // Matches strings while ignoring case. A null or empty string never equals anything,
            // not even another empty string.
            if (String.IsNullOrEmpty(a)) return false;
            if (String.IsNullOrEmpty(b)) return false;

            return a.ToLower() == b.ToLower();
        }

        public int GetHashCode([DisallowNull] string bx)
        {
            return bx.GetHashCode();
        }
    }
}
