using LcModel;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Runtime.CompilerServices;

namespace LcComponents;

/// <summary>
/// One tab of <see cref="LibraryComponent"/>: its groups to browse by (<see cref="LibraryGroup"/>) and the rows of
/// the component's pool that lie under <see cref="Sources"/> - narrowed by the chosen group, the row type picked in
/// the component's toolbar and its search. Each row has the insert and cart buttons the component asks for; under a
/// <see cref="LibraryTest"/> the rows it holds as pending are marked and can be dropped again.
/// </summary>
public class LibraryPage : ComponentBase, IDisposable
{
    private const int PageSize = 100;

    [CascadingParameter(Name = "LibraryComponent")] private LibraryComponent Library { get; set; } = null!;
    [CascadingParameter(Name = "LibraryTest")] private LibraryTest? Host { get; set; }

    /// <summary>The libraries (the "All" tab) or the top groups of one library.</summary>
    [Parameter] public IEnumerable<LcNode> Sources { get; set; } = [];

    [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;

    /// <summary>What the tab pages of one library share: the pages, the row type chosen and the row shown.</summary>
    private sealed class Shared
    {
        public List<LibraryPage> Pages { get; } = [];
        public string? Rowtype { get; set; }
        public LcNode? Revealed { get; set; }
    }

    // Per library: a change made on one page (a group or a row type chosen) is shown by all of them.
    private static readonly ConditionalWeakTable<LibraryComponent, Shared> Libraries = new();

    private Shared State => Libraries.GetOrCreateValue(Library);
    private int _shown = PageSize;

    protected override void OnInitialized()
    {
        if (Library.FilteredPool == null)
        {
            Library.Reinit();
        }
        State.Pages.Add(this);
        Library.OnSearchStringChanged += SearchStringChanged;
        Library.OnRowtypeFilterSelected += RowtypeFilterSelected;
        Library.OnGroupRequested += GroupRequested;
    }

    public void Dispose()
    {
        State.Pages.Remove(this);
        Library.OnSearchStringChanged -= SearchStringChanged;
        Library.OnRowtypeFilterSelected -= RowtypeFilterSelected;
        Library.OnGroupRequested -= GroupRequested;
    }

    private void SearchStringChanged(string? text)
    {
        _shown = PageSize;
        InvokeAsync(StateHasChanged);
    }

    private void RowtypeFilterSelected(string? rowtype)
    {
        State.Rowtype = string.IsNullOrEmpty(rowtype) ? null : rowtype;
        _shown = PageSize;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>The component found the node's library: open the group the row lies in, if it lies here.</summary>
    private void GroupRequested(LcNode node)
    {
        var row = Sources.SelectMany(s => s.IsRow ? new[] { s } : s.FlatRows.AsEnumerable())
            .FirstOrDefault(r => r.Name == node.Name && r.Material == node.Material);
        if (row == null)
        {
            return;
        }
        State.Revealed = row;
        Library.FilterNode = row.Parent;
        RefreshAll();
    }

    private void GroupSelected(LcNode? group)
    {
        _shown = PageSize;
        Library.FilterNode = group;
        RefreshAll();
    }

    private void RefreshAll() => Refresh(Library);

    /// <summary>Shows the library's current state on all its tab pages.</summary>
    internal static void Refresh(LibraryComponent library)
    {
        foreach (var page in Libraries.GetOrCreateValue(library).Pages.ToList())
        {
            page.InvokeAsync(page.StateHasChanged);
        }
    }

    private static bool InScope(LcNode node, HashSet<LcNode> sources)
    {
        for (var p = node; p != null; p = p.Parent)
        {
            if (sources.Contains(p))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>The rows of this tab: the pool's, then the search's further hits.</summary>
    private List<LcNode> Rows()
    {
        IEnumerable<LcNode> rows = Library.FilteredPool ?? [];
        if (!string.IsNullOrWhiteSpace(Library.SearchString) && Library.HybridMatches != null)
        {
            // The search's hits from the whole library: those of the chosen group, when there is one.
            var group = Library.FilterNode is { } filterNode ? new HashSet<LcNode> { filterNode } : null;
            rows = rows.Concat(Library.HybridMatches.Where(r => group == null || InScope(r, group))).Distinct();
        }
        var sources = Sources.ToHashSet();
        rows = rows.Where(r => InScope(r, sources));
        if (State.Rowtype is { } rowtype)
        {
            rows = rows.Where(r => r.Type == rowtype);
        }
        return rows.ToList();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Groups to browse by
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-wrap align-center gap-1 pa-2");
        foreach (var node in Sources.Where(s => s is LcGroup || s.Groups.Any()))
        {
            builder.OpenComponent<LibraryGroup>(2);
            builder.SetKey(node);
            builder.AddComponentParameter(3, "group", node);
            builder.AddComponentParameter(4, "OnGroupSelected", EventCallback.Factory.Create<LcNode>(this, GroupSelected));
            builder.CloseComponent();
        }
        if (Library.FilterNode != null)
        {
            builder.OpenComponent<MudChip<string>>(5);
            builder.AddComponentParameter(6, "Color", Color.Primary);
            builder.AddComponentParameter(7, "Text", Library.FilterNode.Label);
            builder.AddComponentParameter(8, "OnClose", EventCallback.Factory.Create<MudChip<string>>(this, () => GroupSelected(null)));
            builder.CloseComponent();
        }
        builder.CloseElement();

        if (Library.SemanticPending)
        {
            builder.OpenComponent<MudProgressLinear>(9);
            builder.AddComponentParameter(10, "Indeterminate", true);
            builder.AddComponentParameter(11, "Color", Color.Secondary);
            builder.CloseComponent();
        }

        var rows = Rows();
        if (rows.Count == 0)
        {
            builder.OpenComponent<MudText>(12);
            builder.AddComponentParameter(13, "Class", "pa-4");
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, localizer["NoRowsWithThisFilter"].Value)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudSimpleTable>(16);
        builder.AddComponentParameter(17, "Dense", true);
        builder.AddComponentParameter(18, "Hover", true);
        builder.AddComponentParameter(19, "Elevation", 0);
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(table =>
        {
            table.OpenElement(21, "thead");
            table.OpenElement(22, "tr");
            foreach (var title in new[] { "", localizer["Name"].Value, localizer["Units"].Value, localizer["Lifetime"].Value, localizer["Unitprice"].Value, "" })
            {
                table.OpenElement(23, "th");
                table.AddContent(24, title);
                table.CloseElement();
            }
            table.CloseElement();
            table.CloseElement();

            table.OpenElement(25, "tbody");
            foreach (var row in rows.Take(_shown))
            {
                table.OpenRegion(26);
                RenderRow(table, row);
                table.CloseRegion();
            }
            table.CloseElement();
        }));
        builder.CloseComponent();

        if (rows.Count > _shown)
        {
            builder.OpenComponent<MudButton>(27);
            builder.AddComponentParameter(28, "Variant", Variant.Text);
            builder.AddComponentParameter(29, "Color", Color.Primary);
            builder.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _shown += PageSize));
            builder.AddAttribute(31, "ChildContent", (RenderFragment)(text => text.AddContent(32, $"{localizer["ShowMore"].Value} ({rows.Count - _shown})")));
            builder.CloseComponent();
        }
    }

    private void RenderRow(RenderTreeBuilder builder, LcNode row)
    {
        var revealed = row == State.Revealed || row == Host?.Revealed;
        var pending = Host?.IsPending(row) == true;

        builder.OpenElement(0, "tr");
        builder.SetKey(row);
        builder.AddAttribute(1, "class", "library-row");
        if (revealed || pending)
        {
            builder.AddAttribute(2, "style", revealed ? "background-color:var(--mud-palette-secondary-hover);" : "background-color:var(--mud-palette-primary-hover);");
        }

        builder.OpenElement(3, "td");
        builder.OpenComponent<NodeInfoButton>(4);
        builder.AddComponentParameter(5, "Node", row);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(6, "td");
        builder.OpenComponent<MudText>(7);
        builder.AddComponentParameter(8, "Typo", Typo.body2);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, row.Label)));
        builder.CloseComponent();
        if (!string.IsNullOrEmpty(row.Material) || !string.IsNullOrEmpty(row.Task) || !string.IsNullOrEmpty(row.Code))
        {
            builder.OpenComponent<MudText>(11);
            builder.AddComponentParameter(12, "Typo", Typo.caption);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(text =>
            {
                if (!string.IsNullOrEmpty(row.Code))
                {
                    // A click on the code searches the library for it.
                    text.OpenComponent<MudLink>(0);
                    text.AddComponentParameter(1, "Typo", Typo.caption);
                    text.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Library.SetSearchState(row.Code)));
                    text.AddAttribute(3, "ChildContent", (RenderFragment)(link => link.AddContent(4, row.Code)));
                    text.CloseComponent();
                    text.AddContent(5, " ");
                }
                text.AddContent(6, $"{row.Material}{row.Task}");
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(14, "td");
        builder.AddContent(15, row.Units);
        builder.CloseElement();

        builder.OpenElement(16, "td");
        builder.AddContent(17, row.FirstLifetime);
        builder.CloseElement();

        builder.OpenElement(18, "td");
        builder.AddContent(19, row.FirstUnitprice?.ToString("N2"));
        builder.CloseElement();

        builder.OpenElement(20, "td");
        builder.AddAttribute(21, "style", "white-space:nowrap;text-align:right;");
        if (!string.IsNullOrWhiteSpace(Library.SearchString))
        {
            // A hit of the search: show it among its neighbours in its library.
            RenderButton(builder, 22, Icons.Material.Filled.AccountTree, localizer["ShowInLibrary"].Value,
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Library.TrySetFilterNode(row)));
        }
        if (Library.ShowInsertSingleButton)
        {
            RenderButton(builder, 23, Icons.Material.Filled.AddCircleOutline, localizer["Insert"].Value,
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Library.InsertSingle(row)));
        }
        if (Library.ShowAddToShoppingCartButton)
        {
            if (pending && Host?.AllowDuplicates == false)
            {
                RenderButton(builder, 24, Icons.Material.Filled.CheckCircle, localizer["Remove"].Value,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Host.RemoveRow(row)));
            }
            else
            {
                RenderButton(builder, 25, Icons.Material.Filled.AddCircleOutline, localizer["Add"].Value,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Library.AddToCart(row)));
            }
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private static void RenderButton(RenderTreeBuilder builder, int sequence, string icon, string title, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", icon);
        builder.AddComponentParameter(2, "Size", Size.Small);
        builder.AddComponentParameter(3, "Color", Color.Secondary);
        builder.AddComponentParameter(4, "title", title);
        builder.AddComponentParameter(5, "aria-label", title);
        builder.AddComponentParameter(6, "OnClick", onClick);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
