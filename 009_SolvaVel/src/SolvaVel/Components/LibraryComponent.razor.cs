/*
 * Shows a browsable, searchable library of nodes taken from the project service, with one "All"
 * tab plus one tab per selected source. OnInitialized must call MakeSelectedSources first, because
 * Reinit and RegisterSearchCollection both read SelectedSources. Reinit builds a pool of nodes,
 * unique by Depth plus Name, from either the filter node or every source, and limits it by
 * rowtypes; FilterPool then narrows that pool by unit filters and search text into FilteredPool.
 * Setting SearchString does that substring filtering at once and also starts a debounced hybrid
 * search, which streams ranked snapshots into HybridMatches. Events and callbacks tell the parent
 * and descendants about searches, group requests and button actions.
 */
using NorriLor.Core;
using AlvaNor.Services;
using LcModel;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using LcComponents;
using LcServices;
using Humanizer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using MudBlazor.Utilities;
using SpreadsheetIO;

namespace LcComponents;

/// <summary>
/// The route fills librarymode from the first segment, optionally rowtypes from the second, and
/// puts every remaining segment into filters through the catch-all parameter.
/// </summary>
[Route("/libraryOLD/{librarymode}/{rowtypes?}/{*filters}")]
public class LibraryComponent : ComponentBase
{
    /// <summary>
    /// Lazy query built by Reinit and null until Reinit has run with a project, which is why the
    /// SearchString setter checks it before filtering; each enumeration re-runs the grouping.
    /// </summary>
    IEnumerable<LcNode> pool;
    /// <summary>
    /// When set, Reinit draws the pool only from this node's descendants instead of from all
    /// selected sources.
    /// </summary>
    private LcNode? _filterNode;
    /// <summary>
    /// Backing field for SearchString; RunHybridSearch compares its captured query against this
    /// field to drop snapshots that belong to an older query.
    /// </summary>
    private string? _searchString;
    [Inject] private CollectionSearchService collectionSearch { get; set; }
    /// <summary>
    /// Stays null until RegisterSearchCollection runs; while it is null, ScheduleHybridSearch
    /// returns at once, so a typed query only gets the substring filter.
    /// </summary>
    private LibrarySearchCollection? _searchCollection;
    /// <summary>
    /// Raised with the current text when the search is cleared, and again for each hybrid snapshot
    /// that is applied.
    /// </summary>
    public event Action<string?>? OnSearchStringChanged;
    /// <summary>
    /// Raised with the raw enum name chosen in the row-type selector; this component does not apply
    /// that choice to rowtypes itself.
    /// </summary>
    public event Action<string?>? OnRowtypeFilterSelected;
    /// <summary>
    /// Raised by TrySetFilterNode after it has found the node inside one of the selected sources
    /// and switched to that source's tab.
    /// </summary>
    public event Action<LcNode>? OnGroupRequested;
    /// <summary>
    /// Created on first use as a one-shot 250 ms timer; every new keystroke restarts it.
    /// </summary>
    private System.Timers.Timer? _hybridDebounce;
    /// <summary>
    /// Token source of the latest hybrid run; starting a new run cancels the previous one through
    /// this field.
    /// </summary>
    private CancellationTokenSource? _hybridCts;
    public double SplitterLocation { get; set; } = 25;

    

    private int _activeTabIndex;
    /// <summary>
    /// Backs SelectedIndex, which is two-way bound to the active tab: 0 is the "All" tab and n is
    /// SelectedSources[n - 1].
    /// </summary>
    private int _selectedIndex;
    [Inject] IDialogService DialogService { get; set; }
    [Inject] private ConverterService converters { get; set; }

    [Inject] private ISnackbar Snackbar { get; set; }

    [Inject] ILcFileHandlingService fileHandling { get; set; }

    [Inject] ILcFactoryService factoryService { get; set; }
    [Inject] ISpreadsheetService spreadsheetService { get; set; }

    [Inject] IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; }

    [Inject] IStringLocalizer<AppResources> localizer { get; set; } 

    [Inject] LcProjectService projectService { get; set; }

    [Inject] AppState appState { get; set; }

    [Inject] NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Compared as a string with the enum name "Edit": Edit mode renders closable dynamic tabs with
    /// an import button, and any other value renders a title and plain tabs. It also serves as a
    /// localization key in MakeTitle.
    /// </summary>
    [Parameter]
    public string LibraryActionmode { get; set; } = LibraryActionModes.Edit.ToString();

    /// <summary>
    /// Matched against LibraryModes names with a case-sensitive switch; the default "MainLibraries"
    /// matches no case name ("mainlibraries" differs in case), so it takes the default branch in
    /// every method that switches on it.
    /// </summary>
    [Parameter]
    public string librarymode { get; set; } = "MainLibraries";

    [Parameter]
    public bool IsEmbedded { get; set; } = true;

    /// <summary>
    /// Groups rows by Depth concatenated with Name, the same key Reinit and SearchPool use to
    /// remove duplicates; groups start collapsed.
    /// </summary>
    TableGroupDefinition<LcNode> _groupDefinition = new TableGroupDefinition<LcNode>()
    {
        GroupName = "Name",
        Indentation = false,
        Expandable = true,
        IsInitiallyExpanded = false,
        Selector = e => e.Depth.ToString() + e.Name
    };

    /// <summary>
    /// Returns the label alone when the node has neither material nor task; otherwise it returns
    /// FirstCodeAndLabel, a dash, and material and task joined with no separator.
    /// </summary>
    string NodeCodeAndNodeName(LcNode x)
    {
        if (x == null) return string.Empty;
        if (x.Material == null && x.Task == null)
        {
            // A null label gives an empty string, not the text "null".
            return $"{x.Label??""}";
        }
        else
        {
            // A null part interpolates as empty: Material "Brick" with Task null gives
            // "{FirstCodeAndLabel} - Brick".
            return $"{x.FirstCodeAndLabel} - {x.Material}{x.Task}";
        }
    }

    /// <summary>
    /// Like NodeCodeAndNodeName, but it starts with the label and uses the localized "General" text
    /// when the node has neither material nor task.
    /// </summary>
    string NodeMaterialOrTask(LcNode x)
    {
        if (x == null) return string.Empty;
        if (x.Material == null && x.Task == null)
        {
            return $"{x.Label} - {localizer["General"]}";
        }
        else
        {
            return $"{x.Label} - {x.Material}{x.Task}";
        }
    }

    /// <summary>
    /// Returns only the material and task part, or the localized "General" when both are null; a
    /// null node gives an empty string.
    /// </summary>
    string OnlyMaterialOrTask(LcNode x)
    {
        if (x == null) return string.Empty;
        if (x.Material == null && x.Task == null)
        {
            return localizer["General"];
        }
        else
        {
            return $"{x.Material}{x.Task}";
        }
    }


    /// <summary>
    /// Besides any button, this flag makes MakeTitle put the localized library mode first in the
    /// heading.
    /// </summary>
    [Parameter]
    public bool ShowInsertSingleButton { get; set; } = false;

    [Parameter]
    public bool ShowAddToShoppingCartButton { get; set; } = false;
    [Parameter]
    public EventCallback<LcNode> OnAddToCart { get; set; }
    [Parameter]
    public EventCallback<LcNode> OnInsertSingle { get; set; }
    /// <summary>
    /// Starts the parent's OnAddToCart callback with the node and does not wait for it to finish.
    /// </summary>
    public void AddToCart(LcNode node)
    {
        OnAddToCart.InvokeAsync(node);
    }

    /// <summary>
    /// Starts the parent's OnInsertSingle callback with the node and does not wait for it to
    /// finish.
    /// </summary>
    public void InsertSingle(LcNode node)
    {
        OnInsertSingle.InvokeAsync(node);
    }

    /// <summary>
    /// The node the library acts on; MakeTitle builds the heading from its type, label, material
    /// and task.
    /// </summary>
    [Parameter]
    public LcNode? Target { get; set; }

    [Parameter]
    public string? scaletypes { get; set; } = null;

    /// <summary>
    /// Comma-separated row types, for example "acquire,manage"; Reinit keeps only nodes whose Type
    /// equals one entry exactly. Null or empty means no row-type limit.
    /// </summary>
    [Parameter]
    public string? rowtypes { get; set; } = null;

    /// <summary>
    /// Comma-separated units, for example "m2,st"; FilterPool keeps nodes whose Units equals one
    /// entry, and the toolbar shows one chip per entry.
    /// </summary>
    [Parameter]
    public string? filters { get; set; } = null;


    /// <summary>
    /// Materialized result of FilterPool, rebuilt each time Reinit runs or SearchString changes
    /// while a pool exists.
    /// </summary>
    public List<LcNode> FilteredPool { get; set; }

    public bool NoRowsWithThisFilter => !FilteredPool.Any();


    /// <summary>
    /// Clears the filter node so the complete library is used
    /// </summary>
    void ShowCompleteLibray()
    {
        // Writes the field and not FilterNode, so the source tabs are not collapsed; only the pool
        // is rebuilt, now over all sources.
        _filterNode = null;
        Reinit();
    }

    // If I colapse foreach source, something is wrong
    // Do this to make the root coloapse as a workaround
    /// <summary>
    /// Colapse all the items of the mudtabs as a workaround for not
    /// being able to get the active MudTab itemds
    /// </summary>
    private void ClosePopUps()
    {
        // Collapses every source node by clearing IsExpanded; it reads SelectedSources, so it must
        // not run before MakeSelectedSources.
        foreach (var source in SelectedSources!)
        {
            source.IsExpanded = false;
        }
    }


    /// <summary>
    /// Takes a clicked node and forwards that SOURCE 
    /// Called from item content when clicked item represents an entry point or link to a node
    /// The item content has no intelligence about the current Activetab
    /// </summary>
    /// <param name="source"></param>
    void ShowSource(LcNode source)
    {
        // Collapses the sources, then goes through the FilterNode setter, which collapses them
        // again and rebuilds the pool from this node alone.
        ClosePopUps();
        FilterNode = source; 
    }

    public void SetSearchState(string text)
    {
        // Clearing the filter node first rebuilds the pool over all sources, so the search that
        // follows covers the whole library.
        FilterNode = null;
        SearchString = text;
    }

    public void TrySetFilterCodes(string filtercodes)
    {
        // Sets the search text and then always shows the "All" tab; the setter already does this
        // for non-blank text, and this line also covers blank text.
        SearchString = filtercodes;
        SelectedIndex = 0;
    }


    public void TrySetFilterNode(LcNode node)
    {

        // First path: look for a row with the same Name and Material in each source's FlatRows;
        // both strings must match exactly, and the earliest source that has a match wins.
        LcNode? rowFound = null;
        foreach (var source in SelectedSources)
        {
            rowFound = source.FlatRows.Where(r => r.Name == node.Name && r.Material == node.Material).FirstOrDefault();
            if (rowFound != null)
            {
                break;
            }
        }

        // Second path, when no source holds the row: build a search phrase from codes, name,
        // material and task, and show the "All" tab.
        if (rowFound == null)
        {
            // The " (user)" suffix is removed so the name part can still match the library row it
            // came from.
            var namepart = node.Name.Replace(" (user)", "");
            List<string> filterLabels = new List<string>() { namepart, node.Material, node.Task };

            // Cover nodes without an SfB code in the attributes:
            var code1 = node.Attributes?.GetChildCodeByName("SfB");
            var code2 = node.Attributes?.GetChildCodeByName("BIMTypeCode");
            // The BIMTypeCode is used to form an SfB-style code only when no SfB code exists and
            // the BIMTypeCode has at least two characters.
            if (code1 == null && code2 != null && code2.Length >= 2)
            {
                // Puts a dot before the last character: BIMTypeCode "211" has length 3, so the dot
                // goes in at index 2, giving "21.1".
                code1 = code2.Insert(code2.Length - 1, ".");
            }

            // add code first if it is there:
            if (code1 != null)
            {
                // Each insert goes at index 0, so code2 ends up ahead of code1: "211", "21.1",
                // then name, material, task.
                filterLabels.Insert(0, code1);
            }
            if (code2 != null)
            {
                filterLabels.Insert(0, code2);
            }

            // string.Join writes null entries as empty text: name "Wall (user)", material "Brick",
            // task null, SfB null, BIMTypeCode "211" gives "211 21.1 Wall Brick " with a trailing
            // space.
            SearchString = string.Join(" ", filterLabels);
            SelectedIndex = 0; // so the actual search tab is shown and the source tab is no
        }
        else
        {
            // The row was found: locate its source node among SelectedSources and open the tab at
            // that position plus one, because tab 0 is "All"; if the third source holds it,
            // SelectedIndex becomes 3.
            var parent = rowFound.GetSourceNode();
            int count = 1;
            foreach (var source in SelectedSources)
            {
                if (parent == source)
                {
                    // Clearing the search empties HybridMatches and notifies listeners, so the
                    // chosen tab shows its rows without a text filter.
                    SearchString = null;
                    SelectedIndex = count;

                    // ensures keeping the complete hiearchy in one go
                    OnGroupRequested?.Invoke(node);

                    break;
                }
                count++;
            }
        }
    }


    /// <summary>
    /// Setting this stores the node, collapses the source tabs and rebuilds the pool; null returns
    /// to all sources.
    /// </summary>
    public LcNode FilterNode
    {
        get => _filterNode;
        set
        {
            _filterNode = value;

            // Fallback solution due to not being able to get the MudTab.
            ClosePopUps();
            Reinit();
        }
    }

    private void FilterPool()
    {
        // Always starts again from the unfiltered pool, so filters never stack over earlier
        // results.
        IEnumerable<LcNode> currentPool = pool;

        // Filter on Units (if set)
        var filterList = !string.IsNullOrEmpty(filters) ? filters.Split(",").ToList() : null;
        // List.Contains compares exactly and case-sensitively, so a unit "M2" does not match a
        // filter "m2".
        if (filterList != null)
        {
            currentPool = currentPool.Where(n => filterList.Contains(n.Units));
        }

        // Filter on search text (case-insensitive substring match)
        var trimmedSearch = !string.IsNullOrEmpty(SearchString) ? SearchString.Trim() : null;
        
        // Surrounding whitespace is trimmed first: "  brick " searches for "brick". A
        // whitespace-only search trims to empty and adds no text filter, and null fields count as
        // empty strings.
        if (!string.IsNullOrEmpty(trimmedSearch))
        {
            currentPool = currentPool.Where(n => 
                        (n.Label ?? "").Contains(trimmedSearch, StringComparison.OrdinalIgnoreCase) ||
                        (n.Code ?? "").Contains(trimmedSearch, StringComparison.OrdinalIgnoreCase) ||
                        (n.Material  ?? "").Contains(trimmedSearch, StringComparison.OrdinalIgnoreCase) ||
                        (n.Task ?? "").Contains(trimmedSearch, StringComparison.OrdinalIgnoreCase)||              
                        (n.AttributeCodes  ?? "").Contains(trimmedSearch, StringComparison.OrdinalIgnoreCase)
            );
        }

        // ToList fixes the result; because pool is a lazy query, each call re-runs the source
        // flattening and grouping.
        FilteredPool = currentPool.ToList();
    }

    /// <summary>
    /// Bound to the search box and settable by the parent; the setter filters the pool at once and
    /// then either clears the hybrid results for blank text or opens the "All" tab and schedules
    /// the debounced hybrid search.
    /// </summary>
    [Parameter]
    public string? SearchString
    {
        get => _searchString;
        set
        {
            _searchString = value;
            if (pool != null) FilterPool();

            if (string.IsNullOrWhiteSpace(value))
            {
                // On blank text the hybrid results are dropped and listeners are told right away,
                // because no search will run later to notify them.
                HybridMatches = null;
                OnSearchStringChanged?.Invoke(_searchString);
                return;
            }

            SelectedIndex = 0;
            ScheduleHybridSearch();
        }
    }

    /// <summary>
    /// Nodes from the latest hybrid snapshot in ranked order; null while the search text is blank.
    /// </summary>
    public IReadOnlyList<LcNode>? HybridMatches { get; private set; }
    /// <summary>
    /// True while the snapshot shown is not final; RunHybridSearch clears it when its run ends.
    /// </summary>
    public bool SemanticPending { get; private set; }

    /// <summary>
    /// Key for the registered collection, for example "library-gwplibraries"; a null mode gives
    /// "library-".
    /// </summary>
    private string SearchCollectionId => $"library-{(librarymode ?? "").ToLowerInvariant()}";

    /// <summary>
    /// Registers the collection only when sources exist; it hands over the SearchPool method, not a
    /// fixed list, and sends a chosen result to TrySetFilterNode, which completes at once.
    /// </summary>
    private void RegisterSearchCollection()
    {
        if (SelectedSources is null) return;
        _searchCollection = new LibrarySearchCollection(
            sourceId: SearchCollectionId,
            rows: SearchPool,
            openRow: node =>
            {
                TrySetFilterNode(node);
                return Task.CompletedTask;
            });
        collectionSearch.Register(_searchCollection);
    }

    /// <summary>
    /// Same set as Reinit builds over all sources, but with no filter node and no row-type limit:
    /// each source plus its descendants, only LcCriterion in criteria mode or LcRow otherwise, with
    /// the first node kept for each Depth-plus-Name key.
    /// </summary>
    private IEnumerable<LcNode> SearchPool()
    {
        if (SelectedSources is null) return Array.Empty<LcNode>();

        return librarymode switch
        {
            nameof(LibraryModes.criterialibraries) => SelectedSources
                .Where(c => c?.Children != null)
                .SelectMany(x => new[] { x }.Concat(x.Flats))
                .Where(f => f is LcCriterion)
                .GroupBy(r => r.Depth.ToString() + r.Name)
                .Select(g => g.First()),
            _ => SelectedSources
                .Where(c => c?.Children != null)
                .SelectMany(x => new[] { x }.Concat(x.FlatRows))
                .Where(f => f is LcRow)
                .GroupBy(r => r.Depth.ToString() + r.Name)
                .Select(g => g.First())
        };
    }

    /// <summary>
    /// Debounce: keystrokes 100 ms apart for "b", "br", "bri" restart the timer each time, so a
    /// single search runs 250 ms after "bri".
    /// </summary>
    private void ScheduleHybridSearch()
    {
        if (_searchCollection is null) return;
        if (_hybridDebounce is null)
        {
            _hybridDebounce = new System.Timers.Timer(250) { AutoReset = false };
            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
            // RunHybridSearch updates the UI through InvokeAsync.
            _hybridDebounce.Elapsed += async (_, _) => await RunHybridSearch();
        }
        _hybridDebounce.Stop();
        _hybridDebounce.Start();
    }

    private async Task RunHybridSearch()
    {
        // Cancels any run still streaming and installs a fresh token, so only the newest query
        // keeps writing HybridMatches.
        _hybridCts?.Cancel();
        var cts = _hybridCts = new CancellationTokenSource();
        try
        {
            // The query is captured once; the loop compares it against the live field to stop when
            // the user has typed something else.
            var query = _searchString;
            if (string.IsNullOrWhiteSpace(query)) return;

            await foreach (var snapshot in HybridRowFilter.RankedNodesStreamAsync(
                               collectionSearch, _searchCollection, query, cts.Token))
            {
                // Stops before applying a snapshot if this run was cancelled or the text changed,
                // so older results never replace newer ones.
                if (cts.IsCancellationRequested || query != _searchString) break;
                HybridMatches = snapshot.Nodes;
                SemanticPending = !snapshot.Final;
                OnSearchStringChanged?.Invoke(_searchString);
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (OperationCanceledException) { }
        catch { }
        finally
        {
            // Only the run that is still the latest clears the pending flag; a newer run owns the
            // flag otherwise. Any exception, cancellation included, ends the run quietly and
            // leaves the last matches in place.
            if (cts == _hybridCts && SemanticPending)
            {
                SemanticPending = false;
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    /// <summary>
    /// Built by MakeSelectedSources and null before that; rendering shows "NoSourceFound" while it
    /// is null. Tab positions follow its order.
    /// </summary>
    List<LcNode> SelectedSources {get;set;}
    
    public void MakeSelectedSources()
    {
        // ToList gives this component its own list, so removing a tab here leaves the project's
        // child collection alone until DeleteChild is called.
        switch (librarymode)
        {
            case nameof(LibraryModes.criterialibraries):
                SelectedSources = projectService.CriteriaLibrary.Children.ToList();
                break;
            case nameof(LibraryModes.gwplibraries):
                SelectedSources = projectService.GwpLibrary.Children.ToList();
                break;
            case nameof(LibraryModes.userlibraries):
                // User libraries keep only sources whose Locked is not true, so null and false are
                // both kept.
                SelectedSources = projectService.Project.CostDataBreakdowns.Children.Where(c => c.Locked != true).ToList();
                break;
            default: // nameof(LibraryModes.MainLibraries):
                // The default branch, which also serves "MainLibraries", keeps every cost data
                // breakdown child except those of Type "MCDA".
                SelectedSources = projectService.Project.CostDataBreakdowns.Children.Where(s => s.Type != "MCDA").ToList();
                break;
        }
    }

    /// <summary>
    /// Builds the Pool of items used for this component. It is taken
    /// from the filter node or from all selected sources, narrowed by rowTypes.
    /// </summary>
    public void Reinit()
    {
        // Rebuilds the pool: nothing happens without a project; otherwise it takes the filter
        // node's descendants or every source plus its descendants, keeps the node type for the
        // mode, removes Depth-plus-Name duplicates and applies rowtypes before FilterPool.
        if (!projectService.HasProject)
            return;

        // Always notice rowtypes if any

        var rowtypesList = !string.IsNullOrEmpty(rowtypes) ? rowtypes.Split(",").ToList() : null;

        if (_filterNode != null)
        {
            // With a filter node, the node itself is not added to the pool, only its flattened
            // descendants, whereas the all-sources branch also offers each source itself to the
            // type filter.
            if (librarymode == nameof(LibraryModes.criterialibraries))
            {
                pool = _filterNode
                    .Flats
                    .Where(f => f is LcCriterion)
                    .GroupBy(r => r.Depth.ToString() + r.Name)
                    .Select(g => g.First());
            }
            else
            {
                pool = _filterNode
                    .FlatRows
                    .Where(f => f is LcRow)
                    .GroupBy(r => r.Depth.ToString() + r.Name)
                    .Select(g => g.First());
            }
        }
        else
        {
            if (librarymode == nameof(LibraryModes.criterialibraries))
            {
                pool = SelectedSources
                    .Where(c => c?.Children != null)
                    .SelectMany(x => new[] { x }.Concat(x.Flats))
                    .Where(f => f is LcCriterion)
                    .GroupBy(r => r.Depth.ToString() + r.Name)
                    .Select(g => g.First());
            }
            else
            {
                pool = SelectedSources
                    .Where(c => c?.Children != null)
                    .SelectMany(x => new[] { x }.Concat(x.FlatRows))
                    .Where(f => f is LcRow)
                    .GroupBy(r => r.Depth.ToString() + r.Name)
                    .Select(g => g.First());
            }
        }

        // Exact, case-sensitive membership on Type, applied after duplicates are removed.
        if (rowtypesList != null)
            pool = pool.Where(n => rowtypesList.Contains(n.Type));
        FilterPool();
    }


    /// <summary>
    /// Without a project nothing is built and SelectedSources stays null, so the render shows the
    /// no-source text instead of tabs.
    /// </summary>
    protected override void OnInitialized()
    {
        if (!projectService.HasProject)
            return;
        // This order matters: Reinit and RegisterSearchCollection both read the sources that this
        // call sets.
        MakeSelectedSources();
        Reinit();
        RegisterSearchCollection();
    }

    /// <summary>
    /// Depth-first flattening that lists each child before its own descendants and skips null
    /// children and children whose Children is null; the node itself is left out. For A with child
    /// B, which has child C, it yields B then C.
    /// </summary>
    public IEnumerable<LcNode> MakeFlats(LcNode node)
    {
        return node.Children.Where(c => c?.Children != null).SelectMany(x => new[] { x }.Concat(MakeFlats(x)));
    }
    
    private HashSet<LcNode> MakeTreeItemsFromCollection(IEnumerable<LcNode> sources)
    {
        // A null collection logs "No context" and returns null rather than an empty set.
        if (sources == null)
        {
            Console.WriteLine("No context");
            return null;
        }
        // The set drops entries that are equal, so a node listed twice appears once.
        HashSet<LcNode> hashset = new HashSet<LcNode>();
        foreach (var group in sources)
            hashset.Add(group);

        return hashset;
    }
    
    /// <summary>
    /// Same as MakeTreeItemsFromCollection but reads the source's Groups; a null source also gives
    /// null.
    /// </summary>
    private HashSet<LcNode> MakeTreeItems(LcNode source)
    {
        if (source == null)
        {
            Console.WriteLine("No context");
            return null;
        }
        HashSet<LcNode> hashset = new HashSet<LcNode>();
        foreach (var group in source.Groups)
            hashset.Add(group);

        return hashset;
    }

    private int ActiveTabIndex
    {
        get => _activeTabIndex;
        set
        {
            _activeTabIndex = value;
        }
    }


    /// <summary>
    /// Renders the no-source text when SelectedSources is null; otherwise a named cascading value
    /// wraps a style block, a toolbar and a tab set. The integer in each builder call is a sequence
    /// number that Blazor's diff uses to match frames between renders, so each must stay fixed at
    /// its call site.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
    if (SelectedSources is null)
    {
        __builder.AddContent(0, localizer["NoSourceFound"]);
    }
    else
    {
    // Descendants receive this component instance only if they ask for the cascading value by the
    // name "LibraryComponent".
    __builder.OpenComponent<CascadingValue<LibraryComponent>>(1);
    __builder.AddAttribute(2, "Value", this);
    __builder.AddAttribute(3, "Name", "LibraryComponent");

    __builder.AddAttribute(4, "ChildContent", (RenderFragment)((__builder2) =>
    {
        // Inline CSS that defines the fixed-height flex container and the scrolling column
        // classes; it is emitted again on each render.
        __builder2.AddMarkupContent(5, "<style>\r\n\r\n        html, body {\r\n            height: 100%;\r\n        }\r\n\r\n        .fixit {\r\n            margin: 0px;\r\n            padding: 0px;\r\n            height: calc(100vh - var(--mud-appbar-height) - 148px);\r\n            overflow: hidden;\r\n            display: flex;\r\n        }\r\n\r\n        .scrollingcol {\r\n            height: 100%;\r\n            width: 100%;\r\n            overflow-x: hidden;\r\n            overflow-y: scroll;\r\n        }\r\n\r\n        .scrollingcolA {\r\n            height: 100%;\r\n            width: 30%;\r\n            overflow-x: hidden;\r\n            overflow-y: scroll;\r\n            /* background-color: #ffffff; */\r\n        }\r\n\r\n        .scrollingcolB {\r\n            height: 100%;\r\n            width: 70%;\r\n            overflow-x: hidden;\r\n            overflow-y: scroll;\r\n            /* background-color: #ffffff; */\r\n        }\r\n\r\n        .scrollingcolC {\r\n            width: 100%;\r\n            /* background-color: #ffffff; */\r\n        }\r\n\r\n        /*\r\n                                                                    .mud-expand-panel-header {\r\n                                                                        width: 100%;\r\n                                                                        align-items: center;\r\n                                                                        display: none !important;\r\n                                                                        background-color: red;\r\n                                                                        height: 1px !important;\r\n                                                                    }\r\n                                                                    */\r\n\r\n    </style>\r\n\r\n\r\n\r\n    ");

        __builder2.OpenComponent<MudToolBar>(6);

        __builder2.AddAttribute(7, "ChildContent", (RenderFragment)((__builder3) =>
        {
            // The heading from MakeTitle appears only outside Edit mode.
            if (LibraryActionmode != LibraryActionModes.Edit.ToString())
            {
                __builder3.OpenComponent<MudText>(8);
                __builder3.AddComponentParameter(9, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Typo.h3));
                __builder3.AddAttribute(10, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.AddContent(11, MakeTitle());
                }
                ));
                __builder3.CloseComponent();
            }

            // One small chip per unit in filters, split exactly as FilterPool splits it.
            if (!string.IsNullOrEmpty(filters))
            {
                var filterList = filters.Split(",").ToList();
                foreach (var unit in filterList)
                {
                    __builder3.OpenComponent<MudChip<string>>(12);
                    __builder3.AddComponentParameter(13, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(unit));
                    __builder3.AddComponentParameter(14, "CloseIcon", "true");
                    __builder3.AddComponentParameter(15, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size?>(MudBlazor.Size.Small));
                    __builder3.AddComponentParameter(16, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color?>(MudBlazor.Color.Success));
                    __builder3.CloseComponent();
                }

            }

            // The three spacers take up the free toolbar width and push the row-type selector and
            // search box toward the end.
            __builder3.OpenComponent<MudSpacer>(17);
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(18, "\r\n        ");
            __builder3.OpenComponent<MudSpacer>(19);
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(20, "\r\n        ");
            __builder3.OpenComponent<MudSpacer>(21);
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(22, "\r\n        ");

            // The labels are localized and the values are raw enum names, so a choice passes a
            // name such as "acquire" to RowtypeFilterSelected.
            __builder3.OpenComponent<FilterSelector>(23);

            __builder3.AddComponentParameter(24, "Label", (string)localizer["Rowtype"]);
            __builder3.AddComponentParameter(25, "Labels", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<string>>(Enum.GetNames(typeof(RowTypes)).Select(x => (string)localizer[x])));
            __builder3.AddComponentParameter(26, "Values", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<string>>(Enum.GetNames(typeof(RowTypes))));
            __builder3.AddComponentParameter(27, "OnItemSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>(this, RowtypeFilterSelected)));
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(28, "\r\n\r\n\r\n\r\n\r\n\r\n\r\n        ");

            // Immediate makes every keystroke assign SearchString, which filters the pool at once
            // and restarts the hybrid debounce.
            __builder3.OpenComponent<MudTextField<string>>(29);

            __builder3.AddAttribute(30, "Class", "align-self-center");
            __builder3.AddAttribute(31, "Immediate", true);
            __builder3.AddAttribute(32, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(Variant.Outlined));
            __builder3.AddAttribute(33, "Clearable", true);
            __builder3.AddAttribute(34, "Adornment", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Adornment>(Adornment.End));
            __builder3.AddAttribute(35, "AdornmentIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>");
            __builder3.AddAttribute(36, "Value", SearchString);
            __builder3.AddAttribute(37, "ValueChanged", EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => SearchString = __value, SearchString)));
            __builder3.CloseComponent();

            // The close button appears only when ShowCloseButton is set, and a click invokes
            // OnCloseReqeusted.
            if (ShowCloseButton)
            {
                __builder3.OpenComponent<MudButton>(38);
                __builder3.AddComponentParameter(39, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>(this, SendCloseRequest)));

                __builder3.AddAttribute(40, "ChildContent", (RenderFragment)((__builder4) => {
                    __builder4.AddContent(41, localizer["Close"]);
                }
                ));
                __builder3.CloseComponent();
            }


        }
        ));
        __builder2.CloseComponent();

        // Edit mode uses dynamic tabs: the close icon removes and deletes a source through
        // CloseTabCallback, and the add button imports a spreadsheet as a new source.
        if (LibraryActionmode == "Edit")
        {
            __builder2.OpenComponent<MudDynamicTabs>(42);
            __builder2.AddComponentParameter(43, "Outlined", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            __builder2.AddComponentParameter(44, "Position", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Position>(Position.Bottom));
            __builder2.AddComponentParameter(45, "Rounded", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            __builder2.AddComponentParameter(46, "Border", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            __builder2.AddComponentParameter(47, "ApplyEffectsToContainer", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            __builder2.AddComponentParameter(48, "Class", "mt-0");
            __builder2.AddComponentParameter(49, "PanelClass", "pa-0");
            __builder2.AddComponentParameter(50, "KeepPanelsAlive", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            __builder2.AddComponentParameter(51, "CloseTab", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MudTabPanel>>(EventCallback.Factory.Create<MudTabPanel>(this, CloseTabCallback)));
            __builder2.AddComponentParameter(52, "AddTab", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, ImportFromSpreadSheet)));
            __builder2.AddComponentParameter(53, "AddTabIcon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm5 11h-4v4h-2v-4H7v-2h4V7h2v4h4v2z\"/>"));
            __builder2.AddComponentParameter(54, "IconColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Secondary));
            // Active panel and SelectedIndex are bound both ways, which lets TrySetFilterNode and
            // the search setter switch tabs in code.
            __builder2.AddComponentParameter(55, "ActivePanelIndex", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(SelectedIndex));
            __builder2.AddComponentParameter(56, "ActivePanelIndexChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<int>>(EventCallback.Factory.Create<int>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => SelectedIndex = __value, SelectedIndex))));

            __builder2.AddAttribute(57, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<MudTabPanel>(58);
                __builder3.AddComponentParameter(59, "Text", (string)localizer["All"]);
                __builder3.AddComponentParameter(60, "ShowCloseIcon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(false));

                // This is the tab label
                __builder3.AddAttribute(61, "TabContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<MudStack>(62);
                    __builder4.AddComponentParameter(63, "Row", true);
                    __builder4.AddAttribute(64, "ChildContent", (RenderFragment)((__builder5) =>
                    {


                        __builder5.OpenComponent<MudText>(65);

                        __builder5.AddAttribute(66, "ChildContent", (RenderFragment)((__builder6) =>
                        {
                            __builder6.AddContent(67, localizer["All"]);
                        }
                        ));
                        __builder5.CloseComponent();
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));


                // This is the tab content
                __builder3.AddAttribute(68, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    // The "All" panel passes every selected source to one LibraryPage.
                    __builder4.OpenComponent<LibraryPage>(69);
                    __builder4.AddComponentParameter(70, "Sources", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(SelectedSources));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();

                // Panels follow SelectedSources order right after "All", which is the index
                // mapping that TrySetFilterNode and DeleteSource rely on.
                foreach (var source in SelectedSources!)
                {
                    // In Edit mode the CO2 badge appears only if some LcModule among the source's
                    // descendants has a non-null GWP.
                    if (source.Flats.Where((c) => c is LcModule).Where(m => m.GWP != null).Any())
                    {

                        // Add extra informatin to tab:

                        __builder3.OpenComponent<MudTabPanel>(71);
                        // A null Locked gives default(bool), which is false; false gives true;
                        // true gives false. So only explicitly unlocked sources show a close icon.
                        __builder3.AddComponentParameter(72, "ShowCloseIcon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(source.Locked == null ? default : !source.Locked.GetValueOrDefault()));
                        // The source node serves as the panel ID, so CloseTabCallback can find
                        // which source a closed tab belongs to.
                        __builder3.AddComponentParameter(72, "ID", source);
                        __builder3.AddComponentParameter(73, "BadgeData", (object)"CO2 ");
                        __builder3.AddComponentParameter(74, "BadgeColor", MudBlazor.Color.Info);
                        __builder3.AddComponentParameter(75, "Class", "mr-4");

                        // This is the tab label
                        __builder3.AddAttribute(76, "TabContent", (RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<MudStack>(77);
                            __builder4.AddComponentParameter(78, "Row", true);
                            __builder4.AddAttribute(79, "ChildContent", (RenderFragment)((__builder5) =>
                            {
                                __builder5.OpenComponent<NodeInfoButton>(80);
                                __builder5.AddComponentParameter(81, "Node", source);
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(82, "\r\n                                    ");

                                __builder5.OpenComponent<MudText>(83);

                                __builder5.AddAttribute(84, "ChildContent", (RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddContent(85, source.Label);
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                        ));


                        // This is the tab content
                        __builder3.AddAttribute(86, "ChildContent", (RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<LibraryPage>(87);
                            // Each source panel shows only that source's direct children.
                            __builder4.AddComponentParameter(88, "Sources", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(source.Children));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    else
                    {
                        // No extra information

                        __builder3.OpenComponent<MudTabPanel>(89);
                        // Same close-icon rule as the badge panel: an icon appears only when
                        // Locked is explicitly false.
                        __builder3.AddComponentParameter(90, "ShowCloseIcon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(source.Locked == null ? default : !source.Locked.GetValueOrDefault()));
                        __builder3.AddComponentParameter(90, "ID", source);

                        // This is the tab label
                        __builder3.AddAttribute(91, "TabContent", (RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<MudStack>(92);
                            __builder4.AddComponentParameter(93, "Row", true);
                            __builder4.AddAttribute(94, "ChildContent", (RenderFragment)((__builder5) =>
                            {
                                __builder5.OpenComponent<NodeInfoButton>(95);
                                __builder5.AddComponentParameter(96, "Node", source);
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(97, "\r\n                                    ");

                                __builder5.OpenComponent<MudText>(98);

                                __builder5.AddAttribute(99, "ChildContent", (RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddContent(100, source.Label);
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                        ));


                        // This is the tab content
                        __builder3.AddAttribute(101, "ChildContent", (RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<LibraryPage>(102);
                            __builder4.AddComponentParameter(103, "Sources", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(source.Children));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                }
            }
            ));


            __builder2.CloseComponent();
        }
        else
        {
            // Outside Edit mode plain tabs are used, with no close or add handlers, though the
            // close-icon value is still passed to each panel.
            __builder2.OpenComponent<MudTabs>(104);
            __builder2.AddComponentParameter(105, "KeepPanelsAlive", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            __builder2.AddComponentParameter(106, "Position", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Position>(Position.Bottom));
            __builder2.AddComponentParameter(107, "Rounded", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            __builder2.AddComponentParameter(108, "Border", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            __builder2.AddComponentParameter(109, "ApplyEffectsToContainer", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            __builder2.AddComponentParameter(110, "Class", "ma-0");
            __builder2.AddComponentParameter(111, "PanelClass", "pa-0");
            __builder2.AddComponentParameter(112, "ActivePanelIndex", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(SelectedIndex));
            __builder2.AddComponentParameter(113, "ActivePanelIndexChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<int>>(EventCallback.Factory.Create<int>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => SelectedIndex = __value, SelectedIndex))));

            __builder2.AddAttribute(114, "ChildContent", (RenderFragment)((__builder3) => {
                __builder3.OpenComponent<MudTabPanel>(115);
                __builder3.AddComponentParameter(116, "Text", (string)localizer["All"]);

                __builder3.AddAttribute(117, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<LibraryPage>(118);
                    __builder4.AddComponentParameter(119, "Sources", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(SelectedSources));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
                foreach (var source in SelectedSources!)
                {
                    // Here the CO2 badge needs only some LcModule among the descendants, whatever
                    // its GWP.
                    if (source.Flats.Where((c) => c is LcModule).Any())
                    {
                        __builder3.OpenComponent<MudTabPanel>(120);
                        __builder3.AddComponentParameter(121, "ShowCloseIcon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(source.Locked == null ? default : !source.Locked.GetValueOrDefault()));
                        __builder3.AddComponentParameter(121, "ID", source);
                        __builder3.AddComponentParameter(122, "BadgeData", (object)"CO2 ");
                        __builder3.AddComponentParameter(123, "BadgeColor", MudBlazor.Color.Info);
                        __builder3.AddComponentParameter(124, "Class", "mr-4 pr-8");

                        // This is the tab label
                        __builder3.AddAttribute(125, "TabContent", (RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<MudStack>(126);
                            __builder4.AddComponentParameter(127, "Row", true);
                            __builder4.AddAttribute(128, "ChildContent", (RenderFragment)((__builder5) =>
                            {
                                __builder5.OpenComponent<NodeInfoButton>(129);
                                __builder5.AddComponentParameter(130, "Node", source);
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(131, "\r\n                                    ");

                                __builder5.OpenComponent<MudText>(132);

                                __builder5.AddAttribute(133, "ChildContent", (RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddContent(134, source.Label);
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                        ));


                        // This is the tab content
                        __builder3.AddAttribute(135, "ChildContent", (RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<LibraryPage>(136);
                            __builder4.AddComponentParameter(137, "Sources", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(source.Children));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    else
                    {
                        __builder3.OpenComponent<MudTabPanel>(138);
                        __builder3.AddComponentParameter(139, "ShowCloseIcon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(source.Locked == null ? default : !source.Locked.GetValueOrDefault()));
                        __builder3.AddComponentParameter(139, "ID", source);

                        // This is the tab label
                        __builder3.AddAttribute(140, "TabContent", (RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<MudStack>(141);
                            __builder4.AddComponentParameter(142, "Row", true);
                            __builder4.AddAttribute(143, "ChildContent", (RenderFragment)((__builder5) =>
                            {
                                __builder5.OpenComponent<NodeInfoButton>(144);
                                __builder5.AddComponentParameter(145, "Node", source);
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(146, "\r\n                                    ");

                                __builder5.OpenComponent<MudText>(147);

                                __builder5.AddAttribute(148, "ChildContent", (RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddContent(149, source.Label);
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                        ));


                        // This is the tab content
                        __builder3.AddAttribute(150, "ChildContent", (RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<LibraryPage>(151);
                            __builder4.AddComponentParameter(152, "Sources", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(source.Children));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                }
            }));
            __builder2.CloseComponent();
        }
    }));
        __builder.CloseComponent();
    }

        // Rendered after and apart from the branch above, so this text can appear together with
        // the no-source text.
        if (projectService.Project == null)
        {
            __builder.OpenComponent<MudText>(153);
            __builder.AddAttribute(154, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(155, "No project loaded");
            }
            ));
            __builder.CloseComponent();
        }
    }

    [Parameter]
    public bool ShowCloseButton { get; set; }

    [Parameter]
    public EventCallback OnCloseReqeusted { get; set; }

    private void SendCloseRequest()
    {
        // Starts the parent's close callback and does not wait for it.
        OnCloseReqeusted.InvokeAsync();
    }

    private void CloseTabCallback(MudTabPanel panel)
    {
        // Finds the source by the reference stored as the panel ID, then removes it from the tab
        // list and deletes it from its parent node; tabs after it move down one index.
        var selectedSource = SelectedSources.Where(x => x == panel.ID).FirstOrDefault();
        if (selectedSource != null)
        {
            SelectedSources.Remove(selectedSource);
            selectedSource.Parent!.DeleteChild(selectedSource);

        }
    }

    private int SelectedIndex
    {
        get { return _selectedIndex; }
        set 
        {
            _selectedIndex = value;
        }
    }

    private string? SelectedRowType { get; set; }

    private string? SelectedScaleType { get; set; }

    /// <summary>
    /// Copies the chosen scale type into scaletypes and rebuilds the pool.
    /// </summary>
    private void ScaleFilterChanged()
    {
        scaletypes = SelectedScaleType;
        Reinit();
    }

    /// <summary>
    /// Replaces the whole rowtypes list with the single chosen value, where null removes the limit,
    /// then rebuilds the pool.
    /// </summary>
    private void RowtypeFilterChanged()
    {
        rowtypes = SelectedRowType;
        Reinit();
    }

    void RemoveRowTypeFilter(string rowtypename)
    {
        // Removes every exact match: "acquire,manage" without "acquire" becomes "manage", and
        // removing the last entry leaves "", which Reinit treats as no limit.
        var newRows = rowtypes.Split(",").Where(x => x != rowtypename);
        rowtypes = String.Join(",", newRows);
        Reinit();
    }

    private void ScaletypeFilterSelected(string scaletypename)
    {
    }

    // a event callback sends the change to this component
    private void RowtypeFilterSelected(string rowtypename)
    {
        // Only forwards the name to listeners; rowtypes and the pool stay as they are.
        OnRowtypeFilterSelected?.Invoke(rowtypename);
    }

    private string MakeTitle()
    {
        // Builds parts joined by " > ": an optional localized mode, then the action and target,
        // then the target's material and task when they are non-empty.
        List<string> arr = new List<string>();

        if (ShowInsertSingleButton)
        {
            arr.Add(localizer[librarymode]);
        }

        if (Target is LcGroup g)
        {
            // For a group target one part reads "{action} {ToTheGroup} {label}": Target label
            // "Walls", action "AddTo", material "Brick" gives "{AddTo} {ToTheGroup} Walls > Brick"
            // using the localized texts.
            arr.Add($"{localizer[LibraryActionmode]} {localizer["ToTheGroup"]} {Target.Label}");
        }
        else if (Target != null)
        {
            // For other targets the localized action is a separate part and is skipped when the
            // action mode is empty.
            if (!String.IsNullOrEmpty(LibraryActionmode))
            {
                arr.Add(localizer[LibraryActionmode]);
            }
            arr.Add(Target.Label);
        }

        if (!String.IsNullOrEmpty(Target?.Material))
        {
            arr.Add(Target.Material);
        }
        if (!String.IsNullOrEmpty(Target?.Task))
        {
            arr.Add(Target.Task);
        }

        var text = String.Join(" > ", arr);
        // Humanizer's sentence-case transform is applied to the whole joined heading.
        return text.Transform(To.SentenceCase);
    }


    // Helper: Truncate text to a maximum length
    private string TruncateText(string text, int maxLength)
    {
        // Null or empty gives "". ("Concrete wall", 8) gives "Concrete...", and text exactly
        // maxLength long comes back unchanged.
        if (string.IsNullOrEmpty(text)) return "";
        return text.Length > maxLength ? text.Substring(0, maxLength) + "..." : text;
    }

    void DeleteSource()
    {
        // Maps the active tab to a source index by subtracting one for the "All" tab; the clamp
        // makes tab 0 delete the first source.
        var selIndex = Math.Max(0, SelectedIndex - 1);
        var source = SelectedSources[selIndex];
        SelectedSources.Remove(source);
        Snackbar.Add($"{source.Label} {localizer["Info_WasDeleted"]}");
        // Removal runs in two steps: first from this component's list, then from the model through
        // the source's parent.
        source.Parent!.DeleteChild(source);
    }

    private async void ImportFromSpreadSheet()
    {
        // Offers only .xlsx files; a null result means the user chose no file.
        var file = await fileHandling.OpenBytesAsync([".xlsx"]);
        if (file == null)
        {
            Snackbar.Add(localizer["NoFileSelected"]);
            return;
        }

        string filename = file.Name;
        LcNode? import;

        try
        {
            // The file bytes are wrapped in a memory stream, and the extension taken from the file
            // name tells the spreadsheet service the format.
            using var ms = new MemoryStream(file.Data);
            import = spreadsheetService.Import(ms, Path.GetExtension(filename), null, projectService.Project);
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key, so messages without a resource
            // entry are shown by key.
            Snackbar.Add($"{filename} {localizer[ex.Message]}");
            return;
        }

        if (import == null)
        {
            Snackbar.Add($"{filename} {localizer["Info_CouldNotLoad"]}");
            return;
        }

        import.Locked = false;
        // The import is first marked unlocked so its tab gets a close icon; calculation is
        // suspended while the child is added and resumed right after.
        projectService.Project.SuspendCalculation();
        projectService.Project.CostDataBreakdowns.AddChild(import);
        projectService.Project.ResumeCalculation();

        Snackbar.Add($"{filename} {localizer["Info_FileWasImported"]}");
        // Reloading the current address with forceLoad starts the page fresh, so the new source
        // shows up once the sources are built again.
        NavigationManager.NavigateTo(NavigationManager.Uri, true);
    }

    /// <summary>
    /// Names are compared with librarymode through nameof in every switch, so they must match the
    /// route text exactly, including case.
    /// </summary>
    public enum LibraryModes
    {
        mainlibraries,
        gwplibraries,
        userlibraries,
        criterialibraries
    }

    /// <summary>
    /// Names act both as values of LibraryActionmode and as localization keys in MakeTitle.
    /// </summary>
    public enum LibraryActionModes
    {
        AddTo, Replace, Edit
    }

    /// <summary>
    /// Names fill the row-type selector's values, and their localized forms fill its labels.
    /// </summary>
    public enum RowTypes
    {
        acquire, nonrecurringcost, acquiremaintainrestore, manage, supply, cleaning, income, nonrecurringincome
    }
    public enum ScaleTypes
    {
        estate, building, buildingpart, element, product
    }
}
