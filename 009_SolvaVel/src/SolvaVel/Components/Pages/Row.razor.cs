/*
 * Shows one row of a project: it resolves the version, group and row from the route, lists the
 * row's cost and CO2 sub-nodes as cards, and offers actions on the row's modules. On each
 * parameter change, OnParametersSet calls ResolveRoute. ResolveRoute stores the selection in the
 * project service, rebuilds the breadcrumb trail, and fills SubNodes in a fixed order before
 * BuildRenderTree reads them. The render tree is built by hand and holds a results ticker placed
 * in the shell's bottom section, a library drawer, a toolbar with a row picker and two buttons,
 * and a grid of one card per sub-node. Each edit to the row's modules runs inside a
 * BeginBatch/EndBatch pair on the row's memento, and the page sets that memento as the app's
 * active one.
 */
using MudBlazor;
using SolvaVel.Services;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SolvaVel.Resources.ResourceFiles;
using LcServices;
using AlvaNor.Services;

namespace LcComponents
{
    /// <summary>
    /// The three route segments bind to the VersionId, GroupId and RowId parameters. Moving to
    /// another row keeps this component instance and runs OnParametersSet again with the new RowId.
    /// </summary>
    [Route("/alternative/{VersionId}/group/{GroupId}/row/{RowId}")]
    public class Row : ComponentBase
    {
        [Inject] private AppState appState { get; set; } = null!;

        [Inject] private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; } = null!;
        [Inject] private ISnackbar Snackbar { get; set; } = null!;

        [Inject] private ConverterService converters { get; set; } = null!;

        [Inject] private ILcFactoryService factoryService { get; set; } = null!;
        [Inject] private LcProjectService projectService { get; set; } = null!;

        /// <summary>
        /// The same list instance is handed to MudBreadcrumbs on every render; ResolveRoute clears
        /// and refills it rather than replacing it.
        /// </summary>
        private List<BreadcrumbItem> _breadcrumbItems = new List<BreadcrumbItem>();
        /// <summary>
        /// Cards to show, in display order, rebuilt by SetUpCards whenever the route resolves to a
        /// row.
        /// </summary>
        private List<LcNode> SubNodes = new List<LcNode>();
        [Inject] NavigationManager NavigationManager { get; set; } = null!;

        /// <summary>
        /// Emitted as raw markup on each render: fixit fills the viewport below the app bar and
        /// hides overflow, scrollingcol scrolls vertically inside it, and stickyhead keeps the
        /// toolbar paper pinned at the top while the cards scroll.
        /// </summary>
        private const string PageStyle = "<style>\n\n    html, body {\n        height: 100%;\n    }\n\n    .fixit {\n        margin: 0px;\n        padding: 0px;\n        height: calc(100vh - var(--mud-appbar-height) - 12px);\n        overflow: hidden;\n    }\n\n    .scrollingcol {\n        height: 100%;\n        overflow-y: scroll;\n        overflow-x: hidden;\n    }\n\n\n    .stickyhead {\n        position: sticky;\n        top: 0;\n        background-color: var(mud-theme-surface);\n        z-index: 100;\n    }\n\n</style>\n\n\n\n\n";

        /// <summary>
        /// Raw SVG path markup handed to MudFab as the StartIcon of the reset button.
        /// </summary>
        private const string ResetIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

        /// <summary>
        /// Raw SVG path markup handed to MudFab as the StartIcon of the insert button.
        /// </summary>
        private const string InsertIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M13 7h-2v4H7v2h4v4h2v-4h4v-2h-4V7zm-1-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z\"/>";

        /// <summary>
        /// Sequence numbers are fixed per call site, and loops reuse the same numbers for each
        /// item, so Blazor's diff can match repeated cards and select items across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // SelectedRow is null when ResolveRoute found no row for RowId; returning here keeps
            // the later code, which dereferences SelectedRow, from running.
            if (projectService.SelectedRow is null)
            {
                builder.OpenComponent<NotFoundNotice>(0);
                builder.AddComponentParameter(1, "What", localizer["Row"].Value);
                builder.AddComponentParameter(2, "BackTo", "alternatives");
                builder.AddComponentParameter(3, "BackLabel", localizer["Alternatives"].Value);
                builder.CloseComponent();
                return;
            }

            builder.AddMarkupContent(4, PageStyle);

            // The section content renders in the shell's BottomRow outlet, not inline, so the
            // ticker for the current row's Results sits in the shell's bottom bar.
            builder.OpenComponent<Microsoft.AspNetCore.Components.Sections.SectionContent>(5);
            builder.AddComponentParameter(6, "SectionId", LcShell.BottomRow);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(barBuilder =>
            {
                barBuilder.OpenComponent<HelpBubble>(11);
                barBuilder.AddComponentParameter(12, "Id", "resultat-ticker");
                barBuilder.AddComponentParameter(13, "Title", "Resultat-ticker");
                barBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(tickerBuilder =>
                {
                    tickerBuilder.OpenComponent<ResultsTicker>(15);
                    tickerBuilder.AddComponentParameter(16, "FocusResults", projectService.SelectedRow.Results);
                    tickerBuilder.CloseComponent();
                }));
                barBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(17, "\n\n");

            // The drawer stays closed until SelectKeyData sets the flag. OpenChanged writes the
            // new state back, so a close by AutoClose or the overlay updates the field; otherwise
            // the next render would pass true again and reopen it.
            builder.OpenComponent<MudDrawer>(18);
            builder.AddComponentParameter(19, "DisableOverlay", false);
            builder.AddComponentParameter(20, "Variant", DrawerVariant.Temporary);
            builder.AddComponentParameter(21, "Anchor", Anchor.End);
            builder.AddComponentParameter(22, "Height", "90vh");
            builder.AddComponentParameter(23, "DarkBackground", true);
            builder.AddComponentParameter(24, "AutoClose", true);
            builder.AddComponentParameter(25, "Open", GwpLibraryDrawerOpen);
            builder.AddComponentParameter(26, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => GwpLibraryDrawerOpen = value));
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(drawerBuilder =>
            {
                drawerBuilder.OpenComponent<MudDrawerContainer>(28);
                drawerBuilder.AddComponentParameter(29, "Class", "ma-6");
                drawerBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(containerBuilder =>
                {
                    containerBuilder.OpenComponent<MudContainer>(31);
                    containerBuilder.AddComponentParameter(32, "MaxWidth", MaxWidth.Large);
                    containerBuilder.AddAttribute(33, "ChildContent", (RenderFragment)(libraryBuilder =>
                    {
                        // The library lists GWP entries filtered by units compatible with the row
                        // and by the row's type. Picking one raises OnInsertSingle, which is
                        // handled by OnGwpNodeSelected.
                        libraryBuilder.OpenComponent<LibraryComponent>(34);
                        libraryBuilder.AddComponentParameter(35, "librarymode", "gwplibraries");
                        libraryBuilder.AddComponentParameter(36, "filters", CompatibleUnits);
                        libraryBuilder.AddComponentParameter(37, "rowtypes", projectService.SelectedRow.Type);
                        libraryBuilder.AddComponentParameter(38, "OnInsertSingle", EventCallback.Factory.Create<LcNode>(this, OnGwpNodeSelected));
                        libraryBuilder.AddComponentParameter(39, "ShowInsertSingleButton", true);
                        libraryBuilder.AddComponentReferenceCapture(40, value => library = (LibraryComponent)value);
                        libraryBuilder.CloseComponent();
                    }));
                    containerBuilder.CloseComponent();
                }));
                drawerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(41, "\n\n\n");

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "fixit");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "scrollingcol");

            builder.OpenComponent<MudPaper>(46);
            builder.AddComponentParameter(47, "Class", "stickyhead mb-2");
            builder.AddComponentParameter(48, "Elevation", 1);
            builder.AddAttribute(49, "ChildContent", (RenderFragment)(paperBuilder =>
            {
                paperBuilder.OpenComponent<MudBreadcrumbs>(50);
                paperBuilder.AddComponentParameter(51, "Items", (IReadOnlyList<BreadcrumbItem>)_breadcrumbItems);
                paperBuilder.AddComponentParameter(52, "Separator", ">");
                paperBuilder.CloseComponent();
                paperBuilder.AddMarkupContent(53, "\n    \n\n            ");

                paperBuilder.OpenComponent<MudToolBar>(54);
                paperBuilder.AddComponentParameter(55, "Class", "mb-4");
                paperBuilder.AddAttribute(56, "ChildContent", (RenderFragment)(toolBuilder =>
                {
                    toolBuilder.OpenComponent<HelpBubble>(57);
                    toolBuilder.AddComponentParameter(58, "Id", "raekke-vaelger");
                    toolBuilder.AddComponentParameter(59, "Title", "Skift række");
                    toolBuilder.CloseComponent();
                    toolBuilder.AddMarkupContent(60, "\n                ");

                    // Picking another row here does not change the selection directly. GoToRow
                    // navigates, and the new route parameters drive ResolveRoute, so the URL and
                    // the selection stay in step.
                    toolBuilder.OpenComponent<MudSelect<LcNode>>(61);
                    toolBuilder.AddComponentParameter(62, "Label", localizer["Row"].Value);
                    toolBuilder.AddComponentParameter(63, "Value", projectService.SelectedRow);
                    toolBuilder.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<LcNode>(this, GoToRow));
                    toolBuilder.AddComponentParameter(65, "DisableUnderLine", true);
                    toolBuilder.AddComponentParameter(66, "HelperTextOnFocus", true);
                    toolBuilder.AddComponentParameter(67, "HelperText", localizer["ChooseRowToShowDetailsFrom"].Value);
                    toolBuilder.AddComponentParameter(68, "Variant", Variant.Text);
                    toolBuilder.AddComponentParameter(69, "Color", Color.Secondary);
                    toolBuilder.AddComponentParameter(70, "ToStringFunc", converters.NodeToLabelConverter);
                    toolBuilder.AddAttribute(71, "ChildContent", (RenderFragment)(selectBuilder =>
                    {
                        // The options are the children of the version's selected node, which are
                        // the current row and its siblings. This relies on SelectedVersion being
                        // set whenever a row is selected.
                        foreach (var sibling in projectService.SelectedVersion!.SelectedNode.Children)
                        {
                            selectBuilder.OpenComponent<MudSelectItem<LcNode>>(72);
                            selectBuilder.AddComponentParameter(73, "Typo", "Typo.h4");
                            selectBuilder.AddComponentParameter(74, "Value", sibling);
                            selectBuilder.CloseComponent();
                        }
                    }));
                    toolBuilder.CloseComponent();
                    toolBuilder.AddMarkupContent(75, "\n\n                ");

                    // The spacers push the help bubble and the two action buttons after them
                    // toward the far end of the toolbar.
                    toolBuilder.OpenComponent<MudSpacer>(76);
                    toolBuilder.CloseComponent();
                    toolBuilder.AddMarkupContent(77, "\n                ");
                    toolBuilder.OpenComponent<MudSpacer>(78);
                    toolBuilder.CloseComponent();
                    toolBuilder.AddMarkupContent(79, "\n                ");
                    toolBuilder.OpenComponent<MudSpacer>(80);
                    toolBuilder.CloseComponent();
                    toolBuilder.AddMarkupContent(81, "\n                ");
                    toolBuilder.OpenComponent<MudSpacer>(82);
                    toolBuilder.CloseComponent();
                    toolBuilder.AddMarkupContent(83, "\n\n\n\n                ");

                    toolBuilder.OpenComponent<HelpBubble>(84);
                    toolBuilder.AddComponentParameter(85, "Id", "nulstil-moduler");
                    toolBuilder.AddComponentParameter(86, "Title", "Nulstil CO2-moduler");
                    toolBuilder.AddAttribute(87, "ChildContent", (RenderFragment)(fabBuilder =>
                    {
                        // Resets the row's modules to empty user-data modules through
                        // InitWithEmpties.
                        fabBuilder.OpenComponent<MudFab>(88);
                        fabBuilder.AddComponentParameter(89, "StartIcon", ResetIcon);
                        fabBuilder.AddComponentParameter(90, "Label", localizer["InitModules"].Value);
                        fabBuilder.AddComponentParameter(91, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, InitWithEmpties));
                        fabBuilder.AddComponentParameter(92, "Color", Color.Secondary);
                        fabBuilder.AddComponentParameter(93, "Size", Size.Small);
                        fabBuilder.AddComponentParameter(94, "DisableElevation", true);
                        fabBuilder.CloseComponent();
                    }));
                    toolBuilder.CloseComponent();
                    toolBuilder.AddMarkupContent(95, "\n                ");

                    toolBuilder.OpenComponent<HelpBubble>(96);
                    toolBuilder.AddComponentParameter(97, "Id", "indsaet-moduler");
                    toolBuilder.AddComponentParameter(98, "Title", "Indsæt CO2-moduler");
                    toolBuilder.AddAttribute(99, "ChildContent", (RenderFragment)(fabBuilder =>
                    {
                        // This button only opens the library drawer; the modules are replaced
                        // later, when a library entry is chosen.
                        fabBuilder.OpenComponent<MudFab>(100);
                        fabBuilder.AddComponentParameter(101, "StartIcon", InsertIcon);
                        fabBuilder.AddComponentParameter(102, "Label", localizer["ReplaceModules"].Value);
                        fabBuilder.AddComponentParameter(103, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectKeyData));
                        fabBuilder.AddComponentParameter(104, "Color", Color.Secondary);
                        fabBuilder.AddComponentParameter(105, "Size", Size.Small);
                        fabBuilder.AddComponentParameter(106, "DisableElevation", true);
                        fabBuilder.CloseComponent();
                    }));
                    toolBuilder.CloseComponent();
                }));
                paperBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(107, "\n\n\n        ");

            builder.OpenComponent<MudContainer>(108);
            builder.AddAttribute(109, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                containerBuilder.OpenComponent<HelpBubble>(110);
                containerBuilder.AddComponentParameter(111, "Id", "omkostningskort");
                containerBuilder.AddComponentParameter(112, "Title", "Omkostningskortene");
                containerBuilder.CloseComponent();
                containerBuilder.AddMarkupContent(113, "\n            ");

                containerBuilder.OpenComponent<MudGrid>(114);
                containerBuilder.AddAttribute(115, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    // Each node gets a card type by its runtime class, so no matching happens by
                    // name. Nodes with no dedicated card, for example an LcIncome or LcSupply
                    // node, fall through to RowCardDefault. Every card type listed must accept a
                    // Node parameter, because it is set by name below.
                    foreach (var node in SubNodes)
                    {
                        Type cardType = node switch
                        {
                            LcAcquire => typeof(RowCardAcquire),
                            LcCleaning => typeof(RowCardCleaning),
                            LcMaintain => typeof(RowCardMaintain),
                            LcRestore => typeof(RowCardRestore),
                            LcEndOfLife => typeof(RowCardEndOfLife),
                            _ => typeof(RowCardDefault)
                        };
                        gridBuilder.OpenComponent<MudItem>(116);
                        gridBuilder.AddComponentParameter(117, "xs", 12);
                        gridBuilder.AddAttribute(118, "ChildContent", (RenderFragment)(cardBuilder =>
                        {
                            cardBuilder.OpenComponent(119, cardType);
                            cardBuilder.AddComponentParameter(120, "Node", node);
                            cardBuilder.CloseComponent();
                        }));
                        gridBuilder.CloseComponent();
                    }
                    gridBuilder.OpenComponent<MudItem>(146);
                    gridBuilder.AddComponentParameter(147, "md", 8);
                    gridBuilder.CloseComponent();
                }));
                containerBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// kWh and MWh rows are treated as interchangeable for library filtering. A row in "MWh"
        /// yields "kWh,MWh", while a row in any other unit, for example "m2", yields just that
        /// unit. The comparison is case-sensitive, so "kwh" is passed through unchanged.
        /// </summary>
        private string CompatibleUnits
        {
            get
            {
                if (projectService.SelectedRow!.Units == "kWh") return "kWh,MWh";
                if (projectService.SelectedRow!.Units == "MWh") return "kWh,MWh";
                return projectService.SelectedRow!.Units;
            }
        }
        /// <summary>
        /// The delete call runs inside one batch on the row's memento, so its changes are recorded
        /// together.
        /// </summary>
        private void DeleteModules()
        {
            projectService.SelectedRow!.Memento.BeginBatch();
            factoryService.DeleteGwpModules(projectService.SelectedRow);
            projectService.SelectedRow!.Memento.EndBatch();
        }
        /// <summary>
        /// Adds empty GWP modules to the row, labelled with the localized UserData text, inside one
        /// memento batch. It then reports the result in a snackbar prefixed with the row's label.
        /// </summary>
        private void InitWithEmpties()
        {
            projectService.SelectedRow!.Memento.BeginBatch();
            factoryService.AddEmptyGwpModules(projectService.SelectedRow, localizer["UserData"]);
            projectService.SelectedRow!.Memento.EndBatch();
            Snackbar.Add($"{projectService.SelectedRow.Label} {localizer["ModulesInittedWithEmpties"]}", MudBlazor.Severity.Normal);
        }

        /// <summary>
        /// Bound to the drawer's Open parameter; set true by SelectKeyData and false by
        /// OnGwpNodeSelected or by the drawer itself through OnChanged.
        /// </summary>
        private bool GwpLibraryDrawerOpen;
        /// <summary>
        /// Assigned by the reference capture when the library component is first rendered inside
        /// the drawer.
        /// </summary>
        private LibraryComponent library = null!;

        private void SelectKeyData()
        {
            GwpLibraryDrawerOpen = true;
        }

        /// <summary>
        /// The flag is cleared first; because the handler is an EventCallback on this component,
        /// the re-render that follows closes the drawer. The source node's modules then replace the
        /// target row's modules inside one memento batch, and the snackbar names the source node.
        /// </summary>
        private void OnGwpNodeSelected(LcNode source)
        {
            GwpLibraryDrawerOpen = false;
            var target = projectService.SelectedRow!;
            target.Memento.BeginBatch();
            factoryService.ReplaceGwpModules(source, target);
            target.Memento.EndBatch();
            Snackbar.Add($"{source.Label} {localizer["ModulesAdded"]}", MudBlazor.Severity.Normal);
        }

        [CascadingParameter(Name = "MainLayout")]
        private IShellControl? mainLayout { get; set; }

        /// <summary>
        /// The URL is built from the selected version, that version's selected node and the chosen
        /// row, and navigating to it re-enters OnParametersSet with the new RowId.
        /// </summary>
        private void GoToRow(LcNode row) => NavigationManager.NavigateTo(ProjectRoutes.Row(projectService.SelectedVersion!, projectService.SelectedVersion!.SelectedNode, row));

        /// <summary>
        /// Compares strings case-insensitively by lowering both sides. A null or empty string on
        /// either side is never equal to anything, even to another empty string. GetHashCode lowers
        /// in the same way, so strings that differ only in case hash alike.
        /// </summary>
        private class HeadersEqualityComparer : IEqualityComparer<string>
        {
#nullable disable
            public bool Equals(string a, string b)
            {
                if (string.IsNullOrEmpty(a)) return false;
                if (string.IsNullOrEmpty(b)) return false;
                return a.ToLower() == b.ToLower();
            }

            public int GetHashCode(string bx)
            {
                return bx.ToLower().GetHashCode();
            }
        }

        /// <summary>
        /// Builds the card list in a fixed order: acquire, non-recurring income, non-recurring
        /// cost, income, manage, cleaning, every maintain node, restore, supply, end of life. Only
        /// the first node of each type is kept, except LcMaintain, where all are kept in their
        /// original order. For example, Flats holding two LcAcquire and three LcMaintain nodes give
        /// the first acquire node followed by all three maintain nodes. Nodes of any other type are
        /// not shown.
        /// </summary>
        private void SetUpCards()
        {

            var unsortedNodes = projectService.SelectedRow!.Flats;
            SubNodes.Clear();
            if (unsortedNodes.Where(x => x is LcAcquire).Any()) SubNodes.Add(unsortedNodes.Where(x => x is LcAcquire).First());
            if (unsortedNodes.Where(x => x is LcNonRecurringIncome).Any()) SubNodes.Add(unsortedNodes.Where(x => x is LcNonRecurringIncome).First());
            if (unsortedNodes.Where(x => x is LcNonrecurringCost).Any()) SubNodes.Add(unsortedNodes.Where(x => x is LcNonrecurringCost).First());
            if (unsortedNodes.Where(x => x is LcIncome).Any()) SubNodes.Add(unsortedNodes.Where(x => x is LcIncome).First());
            if (unsortedNodes.Where(x => x is LcManage).Any()) SubNodes.Add(unsortedNodes.Where(x => x is LcManage).First());
            if (unsortedNodes.Where(x => x is LcCleaning).Any()) SubNodes.Add(unsortedNodes.Where(x => x is LcCleaning).First());
            foreach (var m in unsortedNodes.Where(x => x is LcMaintain))
            {
                SubNodes.Add(m);

            }
            if (unsortedNodes.Where(x => x is LcRestore).Any()) SubNodes.Add(unsortedNodes.Where(x => x is LcRestore).First());
            if (unsortedNodes.Where(x => x is LcSupply).Any()) SubNodes.Add(unsortedNodes.Where(x => x is LcSupply).First());
            if (unsortedNodes.Where(x => x is LcEndOfLife).Any()) SubNodes.Add(unsortedNodes.Where(x => x is LcEndOfLife).First());
            // Makes the row's memento the app-wide active one; ResolveRoute sets it to null when
            // no row matches.
            appState.ActiveMemento = projectService.SelectedRow.Memento;
        }
        [Parameter] public string? VersionId { get; set; }
        [Parameter] public string? GroupId { get; set; }
        [Parameter] public string? RowId { get; set; }

        /// <summary>
        /// Runs before each render that follows a parameter change, so SelectedRow, SubNodes and
        /// the breadcrumbs are current when BuildRenderTree reads them.
        /// </summary>
        protected override void OnParametersSet()
        {
            ResolveRoute();
        }

        /// <summary>
        /// Resolves the route level by level and records the result in the project service, even
        /// when the row is missing. The breadcrumbs are cleared before the null check, so the
        /// not-found view leaves an empty trail. When a row is found, the trail runs from project
        /// to version to group; the row itself is shown in the toolbar picker instead of the trail.
        /// </summary>
        private void ResolveRoute()
        {
            var version = ProjectRoutes.FindVersion(projectService.Project!, VersionId);
            var group = ProjectRoutes.FindGroup(version!, GroupId);
            var row = ProjectRoutes.FindRow(group!, RowId);
            projectService.SetRouteSelection(version, group!, row!, null);
            _breadcrumbItems.Clear();
            if (row is null)
            {
                appState.ActiveMemento = null;
                return;
            }
            SetUpCards();
            _breadcrumbItems.Add(new BreadcrumbItem(projectService.Project!.Label, "alternatives"));
            _breadcrumbItems.Add(new BreadcrumbItem(version!.Label, ProjectRoutes.Alternative(version)));
            _breadcrumbItems.Add(new BreadcrumbItem(group!.Label, ProjectRoutes.Group(version, group)));
        }
    }
}
