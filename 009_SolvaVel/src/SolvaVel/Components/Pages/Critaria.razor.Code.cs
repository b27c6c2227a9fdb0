using AlvaNor.Services;
using LcModel;
using LcServices;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Toolbelt.Blazor.HotKeys2;

namespace LcComponents {

    /// <summary>
    /// Blazor page for managing project criteria: browsing the criteria library, assigning
    /// weight levels to criteria in the current project version, and editing/deleting criteria.
    /// </summary>
    [Route("/criteria")]
    public class Critaria : ComponentBase {

        /// <summary>
        /// When <see langword="true"/>, the page renders a sticky toolbar with the
        /// localized page title and Cancel/Close buttons in addition to the inner
        /// "Choose and weight criteria" header.
        /// </summary>
        [Parameter] public bool ShowSessionToolbar { get; set; }

        /// <summary>
        /// Invoked when the user clicks the Close button in the page toolbar.
        /// Ignored unless <see cref="ShowSessionToolbar"/> is <see langword="true"/>.
        /// </summary>
        [Parameter] public EventCallback OnClose { get; set; }

        /// <summary>
        /// Invoked when the user clicks the Cancel button in the page toolbar.
        /// Ignored unless <see cref="ShowSessionToolbar"/> is <see langword="true"/>.
        /// </summary>
        [Parameter] public EventCallback OnCancel { get; set; }

        [Inject] private AppState appState { get; set; }

        [Inject] private IStringLocalizer<AppResources> localizer { get; set; }

        [Inject] private ILcFactoryService factoryService { get; set; }

        [Inject] private LcProjectService projectService { get; set; }

        /// <summary>
        /// Reference to the root element so <see cref="FocusAsync"/> can move keyboard
        /// focus into the criteria page when it becomes visible.
        /// </summary>
        private ElementReference _root;

        /// <summary>
        /// Moves keyboard focus onto the root element so its key-up handler
        /// (used for Escape-to-cancel) becomes active. Hosts that show the page
        /// conditionally should call this once the page has been rendered.
        /// </summary>
        public ValueTask FocusAsync() => _root.FocusAsync();

        /// <summary>
        /// Cancels the session via <see cref="OnCancel"/> when Escape is pressed
        /// on the page toolbar, but only while the toolbar is visible.
        /// </summary>
        private Task SessionKeyUp(KeyboardEventArgs args) {
            if (!ShowSessionToolbar || args.Key != "Escape") {
                return Task.CompletedTask;
            }
            return OnCancel.InvokeAsync();
        }

        /// <summary>
        /// Create a string representation of the criteria importance scale based on the given level.
        /// </summary>
        /// <param name="level">The importance level to generate the scale for.</param>
        private string GetImportanceScaleLabel(int level) => level switch {
            1 => localizer["CriteriaImportance1"],
            2 => localizer["CriteriaImportance2"],
            3 => localizer["CriteriaImportance3"],
            4 => localizer["CriteriaImportance4"],
            5 => localizer["CriteriaImportance5"],
            _ => string.Empty
        };

        /// <summary>
        /// Syncs an updated LcNode with its clone.
        /// Cloned criteria only save a single point in time instance of its source.
        /// </summary>
        /// <param name="node">Changed node</param>
        private void InformationWasUpdated(LcNode node) {
            foreach (var critversion in node.Project.Versions.Children.OfType<LcVersion>()) {
                foreach (var crit in critversion.Criteria.Flats.Where(c => c is LcCriterion && c != node && c.Name == node.Name).OfType<LcCriterion>()) {
                    crit.Label = node.Label;
                    crit.Description = node.Description;
                    crit.Information ??= new();
                    crit.Information.HtmlString = node.Information?.HtmlString;
                }
            }
        }

        /// <summary>
        /// Localized text for the criteria-library confirm action, including the
        /// current draft count and the singular/plural of "criterion".
        /// </summary>
        private string ConfirmLibraryText =>
            $"{localizer["Insert"]} {pendingCriteria.Count} {(pendingCriteria.Count == 1 ? localizer["Criterion"] : localizer["Criteria"]).ToString().ToLower()}";

        /// <summary>
        /// Percentage labels for a slider.
        /// </summary>
        private string[] sliderLabels = ["10%", "20%", "30%", "40%", "50%", "60%", "70%", "80%", "90%", "100%"];

        /// <summary>
        /// Opens the library drawer, clearing any selections left over from a prior session
        /// (cancelled or previously-confirmed).
        /// </summary>
        private void AddCriteria() {
            pendingCriteria.Clear();
            criteriaPoolOpen = true;
        }

        /// <summary>
        /// Session-local selection for the “Add criteria” drawer only.
        /// </summary>
        private readonly List<LcNode> pendingCriteria = [];

        /// <summary>
        /// Whether the criteria library drawer is open.
        /// </summary>
        private bool criteriaPoolOpen;

        /// <summary>
        /// Criteria library root from the open project.
        /// </summary>
        private LcNode CriteriaSource;

        /// <summary>
        /// The project version whose criteria are weighted on this page.
        /// </summary>
        private LcVersion TemplateVersion;

        /// <summary>
        /// Component for the criteria library tree used in this page.
        /// </summary>
        private LibraryTest library;

        /// <summary>
        /// Adds a criterion to the pending selection unless it is already there or in the project.
        /// </summary>
        private void AddPendingCriterion(LcNode crit) {
            if (!pendingCriteria.Contains(crit) && TemplateVersion.Criteria.GetChildByName(crit.Name) == null) {
                pendingCriteria.Add(crit);
            }
        }

        /// <summary>
        /// Removes a criterion from the pending selection.
        /// </summary>
        private void RemovePendingCriterion(LcNode crit) {
            pendingCriteria.Remove(crit);
        }

        /// <summary>
        /// Removes the queued criterion at <paramref name="index"/> from the draft list and
        /// refreshes bound UI. Out-of-range indices are ignored.
        /// </summary>
        private void RemovePendingAt(int index) {
            if (index >= 0 && index < pendingCriteria.Count) {
                pendingCriteria.RemoveAt(index);
            }
        }

        /// <summary>
        /// Reveals the given criterion in the library tree. Driven by the Eye button in
        /// <see cref="PendingRowsBar"/>; does nothing while the library is not rendered.
        /// </summary>
        private Task ShowPending(LcNode crit) => library?.Reveal(crit) ?? Task.CompletedTask;

        /// <summary>
        /// Keyboard shortcuts inside the library drawer: Enter confirms the staged draft,
        /// Escape cancels it (clears the draft and closes the drawer) without otherwise
        /// mutating the project.
        /// </summary>
        private void LibraryKeyUp(KeyboardEventArgs args) {
            switch (args.Key) {
                case "Enter":
                case "NumpadEnter":
                    ConfirmLibrary();
                    break;
                case "Escape":
                    CancelLibrary();
                    break;
            }
        }

        /// <summary>
        /// Closes the library drawer without committing the current draft. The draft is
        /// cleared so subsequent reopens start from a clean slate.
        /// </summary>
        private void CancelLibrary() {
            pendingCriteria.Clear();
            criteriaPoolOpen = false;
        }

        /// <summary>
        /// Clones every staged criterion into the current template version, closes the
        /// drawer and clears the draft. No-op when the draft is empty.
        /// </summary>
        private void ConfirmLibrary() {
            if (!pendingCriteria.Any()) {
                return;
            }

            foreach (var pending in pendingCriteria) {
                InsertCriterion(pending);
            }
            pendingCriteria.Clear();
            criteriaPoolOpen = false;
        }

        /// <summary>
        /// Currently does nothing.
        /// </summary>
        private void UpdateOrder() {
        }

        /// <summary>
        /// Clones the given criterion into the current template version.
        /// Copies the lock state, appends the path of parent groups to the description
        /// and gives the clone the highest importance.
        /// </summary>
        /// <param name="crit">The actually criterion from the library that is inserted into the project session.</param>
        private void InsertCriterion(LcNode crit) {
            LcNode clone = factoryService.Clone(crit);
            LcNode parent = crit.Parent;
            clone.Locked = crit.Locked;

            Stack<string> parents = new();
            while (parent is LcGroup grp) {
                parents.Push(grp.Label);
                parent = parent.Parent; // Go up to parent's parent
            }
            string parentlist = string.Join(" > ", parents);
            clone.Description += parentlist;
            clone.Value = 5; // Set default importance scale value for the new criterion.

            TemplateVersion.Criteria.AddChild(clone);
        }

        /// <summary>
        /// Deletes a criterion from the current project.
        /// </summary>
        /// <param name="crit">A clone of item in the criteria library that should be deleted if it has been cloned into the weighting scale.</param>
        private void RemoveCritereon(LcNode crit) {
            TemplateVersion.Criteria.DeleteChild(crit, true);
        }

        /// <summary>
        /// Initializes the page
        /// </summary>
        protected override Task OnInitializedAsync() {

            if (!ShowSessionToolbar) {
                appState.ActiveMemento = null;
            }

            if (!projectService.HasProject) {
                return Task.CompletedTask;
            }

            // Set up template and criteria
            CriteriaSource = projectService.CriteriaLibrary;
            foreach (var c in CriteriaSource.Children.Take(4)) {
                c.IsExpanded = true;
            }

            if (projectService.Project.Versions.Children.Any()) {
                TemplateVersion = projectService.Project.Versions.Children[0] as LcVersion;
            }

            if (TemplateVersion == null) {
                return Task.CompletedTask;
            }

            foreach (var c in TemplateVersion.Criteria.Children) {
                c.Value = Math.Clamp(c.Value, 1, 5); // Clamp initial criterion values to the 1-5 range;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Renders the page: the optional session toolbar, the header, the weighting scale
        /// with the criteria grouped by importance level, and the criteria library drawer.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<HelpBubble>(0);
            builder.AddComponentParameter(1, "Id", "maalsaetninger");
            builder.AddComponentParameter(2, "Title", (string)localizer["ProjectCriteria"]);
            builder.CloseComponent();

            // The focusable root enables Escape-to-cancel when ShowSessionToolbar is true.
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "tabindex", "0");
            builder.AddAttribute(5, "style", "outline:none;");
            builder.AddAttribute(6, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, SessionKeyUp));
            builder.AddElementReferenceCapture(7, value => _root = value);

            // -------------------------------------------- Session toolbar (optional) --------------------------------------------
            if (ShowSessionToolbar) {
                builder.OpenComponent<MudToolBar>(8);
                builder.AddComponentParameter(9, "Style", "position:sticky;top:0;z-index:2;background-color:var(--mud-palette-surface);");
                builder.AddAttribute(10, "ChildContent", (RenderFragment)RenderSessionToolbar);
                builder.CloseComponent();
            }

            // -------------------------------------------- Page Body --------------------------------------------
            builder.OpenComponent<MudPaper>(11);
            builder.AddComponentParameter(12, "Elevation", 0);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)RenderHeader);
            builder.CloseComponent();

            // Container with selected criteria grouped by importance level
            if (TemplateVersion?.Criteria?.Children != null) {
                builder.OpenComponent<MudContainer>(14);
                builder.AddAttribute(15, "ChildContent", (RenderFragment)RenderScale);
                builder.CloseComponent();
            }

            builder.CloseElement();

            // -------------------------------------------- Drawer: library --------------------------------------------
            builder.OpenComponent<MudDrawer>(16);
            builder.AddComponentParameter(17, "DisableOverlay", "false");
            builder.AddComponentParameter(18, "Variant", DrawerVariant.Temporary);
            builder.AddComponentParameter(19, "Anchor", Anchor.End);
            builder.AddComponentParameter(20, "Height", "90vh");
            builder.AddComponentParameter(21, "DarkBackground", "true");
            builder.AddComponentParameter(22, "AutoClose", "true");
            builder.AddComponentParameter(23, "Open", criteriaPoolOpen);
            builder.AddComponentParameter(24, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => criteriaPoolOpen = value));
            builder.AddAttribute(25, "ChildContent", (RenderFragment)RenderLibraryDrawer);
            builder.CloseComponent();
        }

        /// <summary>
        /// Page title with Cancel and Close buttons.
        /// </summary>
        private void RenderSessionToolbar(RenderTreeBuilder builder) {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(2, (string)localizer["ProjectCriteria"])));
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(3);
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(4);
            builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCancel.InvokeAsync()));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, (string)localizer["Cancel"])));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(8);
            builder.AddComponentParameter(9, "Color", Color.Primary);
            builder.AddComponentParameter(10, "Variant", Variant.Filled);
            builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, (string)localizer["Close"])));
            builder.CloseComponent();
        }

        /// <summary>
        /// Header toolbar with the "Add criteria" button.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder) {
            builder.OpenComponent<MudToolBar>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(toolbar => {
                toolbar.OpenComponent<MudText>(2);
                toolbar.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, (string)localizer["ChooseAndWeightCriteria"])));
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudSpacer>(5);
                toolbar.CloseComponent();

                // Add criteria from the library
                toolbar.OpenComponent<HelpBubble>(6);
                toolbar.AddComponentParameter(7, "Id", "tilfoej-maalsaetning");
                toolbar.AddComponentParameter(8, "Title", (string)localizer["AddCriteria"]);
                toolbar.AddAttribute(9, "ChildContent", (RenderFragment)(bubble => {
                    bubble.OpenComponent<MudFab>(10);
                    bubble.AddComponentParameter(11, "StartIcon", Icons.Material.Filled.AddCircleOutline);
                    bubble.AddComponentParameter(12, "Label", (string)localizer["AddCriteria"]);
                    bubble.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddCriteria));
                    bubble.AddComponentParameter(14, "Color", Color.Secondary);
                    bubble.AddComponentParameter(15, "Size", Size.Small);
                    bubble.CloseComponent();
                }));
                toolbar.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// One paper per importance level, from the highest to the lowest.
        /// </summary>
        private void RenderScale(RenderTreeBuilder builder) {
            for (var lambdalevel = 5; lambdalevel > 0; lambdalevel--) {
                var level = lambdalevel; // local variable for closure
                builder.OpenComponent<MudPaper>(0);
                builder.AddComponentParameter(1, "Elevation", -1);
                builder.AddComponentParameter(2, "Style", "background-color:var(--mud-palette-background-gray);");
                builder.AddComponentParameter(3, "Class", " mb-4 pa-4 border-solid border-1 mud-border-primary pa-4 justify-center ");
                builder.AddComponentParameter(4, "data-help-field", GetImportanceScaleLabel(level));
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(paper => RenderImportanceLevel(paper, level)));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudGrid>(6);
            builder.CloseComponent();
        }

        /// <summary>
        /// Level heading and the criteria that currently have this importance.
        /// </summary>
        private void RenderImportanceLevel(RenderTreeBuilder builder, int level) {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.h3);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(3, GetImportanceScaleLabel(level))));
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(4);
            builder.AddComponentParameter(5, "Elevation", 0);
            builder.AddComponentParameter(6, "Style", "background-color:var(--mud-palette-background-gray);");
            builder.AddComponentParameter(7, "Class", "d-flex flex-wrap gap-4 mb-4 pa-4  pa-4 justify-center rounded-10");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => {
                foreach (var criterion in TemplateVersion.Criteria.Children.Where(c => c.Value == level)) {
                    RenderCriterion(content, criterion);
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// A single criterion with its importance, information and delete buttons.
        /// </summary>
        private void RenderCriterion(RenderTreeBuilder builder, LcNode criterion) {
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Class", "border-solid border-2 mud-border-primary");
            builder.AddComponentParameter(2, "Elevation", 0);
            builder.AddComponentParameter(3, "Style", "opacity:1;");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(paper => {
                paper.OpenComponent<MudStack>(5);
                paper.AddAttribute(6, "ChildContent", (RenderFragment)(stack => {
                    RenderTooltip(stack, 7, localizer["IncreseImportance"], button => {
                        button.OpenComponent<MudButton>(0);
                        button.AddComponentParameter(1, "Disabled", criterion.Value >= 5);
                        button.AddComponentParameter(2, "StartIcon", Icons.Material.Filled.ArrowUpward);
                        button.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => criterion.Value++));
                        button.CloseComponent();
                    });

                    // ---------------------------------------------- Criterion -----------------------------------------------
                    stack.OpenComponent<MudPaper>(8);
                    stack.AddComponentParameter(9, "Class", "border-bt-1 border-solid mud-border-primary pa-0");
                    stack.AddComponentParameter(10, "Style", "opacity:1;");
                    stack.AddAttribute(11, "ChildContent", (RenderFragment)(info => {
                        info.OpenComponent<NodeInfoButton>(12);
                        info.AddComponentParameter(13, "Class", "pa-4");
                        info.AddComponentParameter(14, "Node", criterion);
                        info.AddComponentParameter(15, "ReadOnly", false);
                        info.AddComponentParameter(16, "Content", criterion.Label);
                        info.AddComponentParameter(17, "InformationWasUpdated", EventCallback.Factory.Create<LcNode>(this, InformationWasUpdated));
                        info.CloseComponent();
                    }));
                    stack.CloseComponent();

                    // ---------------------------------------------- Editing buttons -----------------------------------------------
                    stack.OpenComponent<MudStack>(18);
                    stack.AddComponentParameter(19, "Row", true);
                    stack.AddComponentParameter(20, "Spacing", 4);
                    stack.AddAttribute(21, "ChildContent", (RenderFragment)(row => {
                        RenderTooltip(row, 22, localizer["DecreseImportance"], button => {
                            button.OpenComponent<MudButton>(0);
                            button.AddComponentParameter(1, "Disabled", criterion.Value <= 1);
                            button.AddComponentParameter(2, "FullWidth", true);
                            button.AddComponentParameter(3, "StartIcon", Icons.Material.Filled.ArrowDownward);
                            button.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => criterion.Value--));
                            button.CloseComponent();
                        });
                        RenderTooltip(row, 23, localizer["Delete"], button => {
                            button.OpenComponent<MudButton>(0);
                            button.AddComponentParameter(1, "FullWidth", true);
                            button.AddComponentParameter(2, "StartIcon", Icons.Material.Outlined.Delete);
                            button.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveCritereon(criterion)));
                            button.CloseComponent();
                        });
                    }));
                    stack.CloseComponent();
                }));
                paper.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps the given content in a tooltip using the application's tooltip delay.
        /// </summary>
        private void RenderTooltip(RenderTreeBuilder builder, int sequence, string text, RenderFragment content) {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTooltip>(0);
            builder.AddComponentParameter(1, "Text", text);
            builder.AddComponentParameter(2, "Delay", appState.TootltipDelay);
            builder.AddAttribute(3, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Drawer content: the pending selection toolbar and the criteria library tree.
        /// </summary>
        private void RenderLibraryDrawer(RenderTreeBuilder builder) {
            builder.OpenComponent<MudDrawerContainer>(0);
            builder.AddComponentParameter(1, "Class", "ma-6");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(drawer => {
                drawer.OpenComponent<MudContainer>(3);
                drawer.AddComponentParameter(4, "MaxWidth", MaxWidth.Medium);
                drawer.AddAttribute(5, "ChildContent", (RenderFragment)(container => {
                    container.OpenElement(6, "div");
                    container.AddAttribute(7, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, LibraryKeyUp));
                    container.AddEventStopPropagationAttribute(8, "onkeyup", true);

                    // -------------------------------------------- Toolbar --------------------------------------------
                    container.OpenComponent<MudToolBar>(9);
                    container.AddComponentParameter(10, "Style", "position:sticky;top:0;z-index:2;background-color:var(--mud-palette-surface);");
                    container.AddAttribute(11, "ChildContent", (RenderFragment)RenderLibraryToolbar);
                    container.CloseComponent();

                    // -------------------------------------------- Library tree --------------------------------------------
                    container.OpenComponent<LibraryTest>(12);
                    container.AddComponentParameter(13, "librarymode", "criterialibraries");
                    container.AddComponentParameter(14, "ShowAddButton", true);
                    container.AddComponentParameter(15, "OnAddRow", EventCallback.Factory.Create<LcNode>(this, AddPendingCriterion));
                    container.AddComponentParameter(16, "PendingSources", (IReadOnlyCollection<LcNode>)pendingCriteria);
                    container.AddComponentParameter(17, "AllowDuplicates", false);
                    container.AddComponentParameter(18, "OnRemoveRow", EventCallback.Factory.Create<LcNode>(this, RemovePendingCriterion));
                    container.AddComponentReferenceCapture(19, value => library = (LibraryTest)value);
                    container.CloseComponent();

                    container.CloseElement();
                }));
                drawer.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Pending rows, Cancel and the confirm button of the library drawer.
        /// </summary>
        private void RenderLibraryToolbar(RenderTreeBuilder builder) {
            builder.OpenComponent<PendingRowsBar>(0);
            builder.AddComponentParameter(1, "Items", (IReadOnlyList<LcNode>)pendingCriteria);
            builder.AddComponentParameter(2, "OnRemove", EventCallback.Factory.Create<int>(this, RemovePendingAt));
            builder.AddComponentParameter(3, "OnShow", EventCallback.Factory.Create<LcNode>(this, ShowPending));
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(4);
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(5);
            builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelLibrary));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(8, (string)localizer["Cancel"])));
            builder.CloseComponent();

            builder.OpenComponent<HelpBubble>(9);
            builder.AddComponentParameter(10, "Id", "maalsaetning-indsaet");
            builder.AddComponentParameter(11, "Title", "Indsæt målsætningerne");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(bubble => {
                bubble.OpenComponent<MudButton>(13);
                bubble.AddComponentParameter(14, "Color", Color.Primary);
                bubble.AddComponentParameter(15, "Variant", Variant.Filled);
                bubble.AddComponentParameter(16, "Disabled", !pendingCriteria.Any());
                bubble.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmLibrary));
                bubble.AddAttribute(18, "ChildContent", (RenderFragment)(text => text.AddContent(19, ConfirmLibraryText)));
                bubble.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
