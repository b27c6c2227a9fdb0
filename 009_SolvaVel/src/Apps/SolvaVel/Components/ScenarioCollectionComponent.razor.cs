/*
 * Renders one MudBlazor card per child of the DevSets node, letting the user rename each set, edit
 * the year and GWP or value figures of its rate and values entries, and clone or delete the set.
 * Edits flow through ValueChanged callbacks straight onto the LcNode objects, so the node tree is
 * the only state and there is no separate save step here. Entries whose parent has several
 * children fill a groupable grid, and sole children fill a second grid. Each help-bubble anchor id
 * goes to one card per render, and opening the component clears the shared AppState's active
 * memento.
 */
using SolvaVel.Resources.ResourceFiles;
using LcModel;
using AlvaNor.Services;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents;

public partial class ScenarioCollectionComponent : ComponentBase
{

    #region Parameters

    /// <summary>
    /// Root node whose Children are rendered, one card each. While it is null, BuildRenderTree
    /// emits nothing at all.
    /// </summary>
    [Parameter]
    public LcNode? DevSets { get; set; }

    #endregion


    #region Dependencies

    /// <summary>
    /// Shared application state; only OnInitializedAsync touches it, clearing ActiveMemento. It is
    /// read with the null-forgiving operator, so it has to be injected by the time initialization
    /// runs.
    /// </summary>
    [Inject]
    AppState? appState { get; set; }

    /// <summary>
    /// Supplies Clone for CloneDevset and AddPlainItem. The returned copy is the node that gets
    /// mutated and inserted; the source node is left as it was.
    /// </summary>
    [Inject]
    ILcFactoryService? factoryService { get; set; }

    [Inject]
    LcProjectService? projectService { get; set; }
    /// <summary>
    /// Resolves the column titles Name, Year, Gwp and Units, and the fallback label prefix used
    /// when a cloned set's label holds nothing but digits and spaces.
    /// </summary>
    [Inject]
    IStringLocalizer<AppResources>? localizer { get; set; }
    #endregion

    #region Render
    /// <summary>
    /// Builds the whole card grid by hand on the render tree builder. Each integer passed to a
    /// builder call is a sequence number bound to that call site, and Blazor's diff matches frames
    /// by it between renders, so numbers must stay constant and distinct per call site when this
    /// method is edited. The nested lambdas (__builder2, __builder3 and deeper) are child-content
    /// render fragments that run when the child component renders. They capture locals such as
    /// devset, the anchors and the two item queries, and read them at that time.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // A null DevSets yields an empty render; this check also guards the DevSets.Children loop
        // below.
        if (DevSets != null)
        {
            __builder.OpenComponent<MudGrid>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
            {
                // These three flags live outside the per-set loop, so each help anchor id is given
                // to one card only. Example: with set A holding only plain entries and set B
                // holding grouped and plain ones, A gets the values and actions anchors and B gets
                // the grouped anchor.
                bool anchorAssigned = false;
                bool valuesAnchorAssigned = false;
                bool actionsAnchorAssigned = false;

                // One card per child. Nothing inside the loop adds or removes children; clone and
                // delete only run later, from click handlers.
                foreach (var devset in DevSets.Children)
                {
                    // Chooses the third column of both grids for this card: a nullable GWP column
                    // when the set's first child is LcFactors, otherwise a Value column titled by
                    // ValueLabel. A set with no children gives null from FirstOrDefault and falls
                    // to the Value column.
                    bool isGwpFactor = devset.Children.FirstOrDefault() is LcFactors;
                    // Deferred query over the set's flattened nodes: rate and values entries whose
                    // parent has more than one child. For a node with a null parent the lifted
                    // comparison null > 1 is false, so it lands in neither list. The query re-runs
                    // each time it is enumerated, including inside the data grid. Example: a
                    // parent with three LcRate children puts all three here.
                    var GroupedItems = devset.Flats
                        .Where(f => (f is LcRate || f is LcValues) && f.Parent?.Children.Count() > 1);

                    // Counterpart of GroupedItems: entries that are the only child of their
                    // parent, such as a parent holding a single LcValues. A count cannot be both 1
                    // and above 1, so no entry appears in both grids.
                    var plainItems = devset.Flats
                        .Where(f => (f is LcRate || f is LcValues) && f.Parent?.Children.Count() == 1);

                    // These stay empty unless this card wins an anchor below. In that case the
                    // matching HelpBubble receives an empty Id.
                    string groupedAnchor = "";
                    string valuesAnchor = "";
                    string actionsAnchor = "";

                    // Only the first set with grouped entries gets the grouped anchor; later sets
                    // keep the empty string even if they have grouped entries too.
                    if (GroupedItems.Any() && !anchorAssigned)
                    {
                        groupedAnchor = GroupedAnchorId;
                        anchorAssigned = true;
                    }
                    // Same rule for the plain-values anchor, tracked independently of the grouped
                    // one, so the two anchors can land on different cards.
                    if (plainItems.Any() && !valuesAnchorAssigned)
                    {
                        valuesAnchor = ValuesAnchorId;
                        valuesAnchorAssigned = true;
                    }
                    // Every card has an actions row, so this branch fires on the first iteration
                    // and never again.
                    if (!actionsAnchorAssigned)
                    {
                        actionsAnchor = ActionsAnchorId;
                        actionsAnchorAssigned = true;
                    }

                    // Cards take half of MudGrid's 12-column row from the md breakpoint up, and
                    // the full row on extra-small screens.
                    __builder2.OpenComponent<MudItem>(2);
                    __builder2.AddComponentParameter(3, "md", 6);
                    __builder2.AddComponentParameter(4, "xs", 12);
                    __builder2.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                    {
                        __builder3.OpenComponent<MudCard>(6);
                        // Full height keeps cards that share a row equally tall, whatever their
                        // grid sizes.
                        __builder3.AddComponentParameter(7, "Style", "height:100%;");
                        __builder3.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 =>
                        {
                            __builder4.OpenComponent<MudCardHeader>(9);
                            // Tags the header with the set label for help lookup. After a rename,
                            // the attribute carries the new label on the next render.
                            __builder4.AddComponentParameter(10, "data-help-field", devset.Label);
                            __builder4.AddAttribute(11, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder5 =>
                            {
                                __builder5.OpenComponent<MudStack>(12);
                                __builder5.AddAttribute(13, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder6 =>
                                {
                                    __builder6.OpenComponent<MudStack>(14);
                                    __builder6.AddComponentParameter(15, "Row", true);
                                    __builder6.AddComponentParameter(16, "Justify", MudBlazor.Justify.SpaceBetween);
                                    __builder6.AddAttribute(17, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder7 =>
                                    {
                                        // Formatted once per header render in the current
                                        // culture's short date format; a set without a date shows
                                        // an empty string.
                                        var datestring = devset.Date.HasValue ? devset.Date.Value.ToShortDateString() : "";

                                        __builder7.OpenComponent<MudTextField<string>>(18);
                                        // Locked is nullable, and only an explicit true disables
                                        // editing; null counts as unlocked. The same test gates
                                        // both grids' ReadOnly and the delete button.
                                        __builder7.AddComponentParameter(19, "Disabled", devset.Locked.HasValue && devset.Locked.Value);
                                        __builder7.AddComponentParameter(20, "Style", "font-size: 1.5rem; font-weight: 400;");
                                        __builder7.AddComponentParameter(21, "Value", devset.Label);
                                        // Two-way binding written out in full: the callback
                                        // assigns the new label straight onto the node, so
                                        // renaming edits the model in place. Because the callback
                                        // is created with this as receiver, the component
                                        // re-renders after it runs.
                                        __builder7.AddComponentParameter(22, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => devset.Label = __value, devset.Label)));
                                        __builder7.CloseComponent();

                                        __builder7.OpenComponent<MudText>(23);
                                        __builder7.AddComponentParameter(24, "Typo", Typo.body2);
                                        __builder7.AddComponentParameter(25, "Color", Color.Dark);
                                        __builder7.AddAttribute(26, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder8 =>
                                        {
                                            __builder8.AddContent(27, datestring);
                                        }
                                        ));
                                        __builder7.CloseComponent();
                                    }
                                    ));
                                    __builder6.CloseComponent();
                                    // Whitespace text node between the name/date row and the
                                    // description; it only affects rendered spacing.
                                    __builder6.AddMarkupContent(28, "\n                            ");
                                    __builder6.OpenComponent<MudText>(29);
                                    __builder6.AddComponentParameter(30, "Typo", Typo.body1);
                                    __builder6.AddAttribute(31, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder7 =>
                                    {
                                        // Description is plain read-only text under the name and
                                        // date row; nothing here edits it.
                                        __builder7.AddContent(32, devset.Description);
                                    }
                                    ));
                                    __builder6.CloseComponent();
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                            ));
                            __builder4.CloseComponent();
                            __builder4.AddMarkupContent(33, "\n                    ");
                            // Card body: a MudList with one non-rippling item that hosts the
                            // grouped grid and then the plain grid.
                            __builder4.OpenComponent<MudCardContent>(34);
                            __builder4.AddAttribute(35, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder5 =>
                            {
                                __builder5.OpenComponent<MudList<LcNode>>(36);
                                __builder5.AddAttribute(37, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder6 =>
                                {
                                    __builder6.OpenComponent<MudListItem<LcNode>>(38);
                                    __builder6.AddComponentParameter(39, "Ripple", false);
                                    __builder6.AddAttribute(40, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder7 =>
                                    {
                                        // GroupedItems is a Where query rather than an array, so
                                        // the ToArray fallback runs and materialises it just for
                                        // this emptiness test, while the grid below still receives
                                        // the lazy query. The grouped grid and its help bubble are
                                        // skipped entirely for sets without grouped entries.
                                        if ((GroupedItems as LcNode[] ?? GroupedItems.ToArray()).Any())
                                        {
                                            __builder7.OpenComponent<HelpBubble>(41);
                                            // groupedAnchor is empty on every card except the
                                            // first one that has grouped entries.
                                            __builder7.AddComponentParameter(42, "Id", groupedAnchor);
                                            __builder7.AddComponentParameter(43, "Title", GroupedAnchorTitle);
                                            __builder7.AddAttribute(44, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder8 =>
                                            {
                                                __builder8.OpenComponent<MudDataGrid<LcNode>>(45);
                                                // Only the grouped grid gets a bottom margin, which
                                                // spaces it from the plain grid that may follow.
                                                __builder8.AddComponentParameter(46, "Class", "mb-8");
                                                __builder8.AddComponentParameter(47, "Groupable", true);
                                                // Groups start collapsed, so with DoGrouping the
                                                // rows are hidden until a group header is opened.
                                                __builder8.AddComponentParameter(48, "GroupExpanded", false);
                                                __builder8.AddComponentParameter(49, "Items", GroupedItems);
                                                __builder8.AddComponentParameter(50, "Dense", true);
                                                // Form edit mode edits a row in a form that renders
                                                // each column's EditTemplate. The GWP and Value
                                                // fields there carry AutoFocus, and the form is
                                                // blocked when ReadOnly is set for locked sets.
                                                __builder8.AddComponentParameter(51, "EditMode", MudBlazor.DataGridEditMode.Form);
                                                __builder8.AddComponentParameter(52, "ReadOnly", devset.Locked.HasValue && devset.Locked.Value);
                                                __builder8.AddAttribute(53, "Columns", (Microsoft.AspNetCore.Components.RenderFragment)(__builder9 =>
                                                {
                                                    // DoGrouping picks the name column's behaviour:
                                                    // grouped by parent label with blank cells, so the
                                                    // name shows only in group headers, or a plain
                                                    // column repeating the name on each row.
                                                    if (DoGrouping)
                                                    {
                                                        __builder9.OpenComponent<MudBlazor.PropertyColumn<LcNode, string>>(54);
                                                        // x.Parent is non-null for every row here, because
                                                        // the grouped filter only admits nodes whose parent
                                                        // reports more than one child.
                                                        __builder9.AddComponentParameter(55, "Property", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<LcNode, string>>>(x => x.Parent.Label));
                                                        __builder9.AddComponentParameter(56, "Title", localizer!["Name"].Value);
                                                        __builder9.AddComponentParameter(57, "Grouping", true);
                                                        __builder9.AddComponentParameter(58, "Editable", false);
                                                        // Empty cell and edit templates hide the parent
                                                        // label on each row and in the edit form; the group
                                                        // header below is the only place it appears.
                                                        __builder9.AddComponentParameter(59, "CellTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)(context => (__builder10) =>
                                                        {
                                                        }
                                                        ));
                                                        __builder9.AddComponentParameter(60, "EditTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)(context => (__builder10) =>
                                                        {
                                                        }
                                                        ));
                                                        __builder9.AddComponentParameter(61, "GroupTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.GroupDefinition<LcNode>>)(context => (__builder10) =>
                                                        {
                                                            __builder10.OpenElement(62, "span");
                                                            __builder10.AddAttribute(63, "style", "font-weight:400");
                                                            // Group headers carry the parent label as their help
                                                            // key, the same data-help-field convention the card
                                                            // header uses.
                                                            __builder10.AddAttribute(64, "data-help-field", context.Grouping.Key);
                                                            __builder10.AddContent(65, context.Grouping.Key);
                                                            __builder10.CloseElement();
                                                        }
                                                        ));
                                                        __builder9.CloseComponent();
                                                    }
                                                    else
                                                    {
                                                        // Ungrouped variant: a read-only column reading the
                                                        // parent label on every row.
                                                        __builder9.OpenComponent<MudBlazor.PropertyColumn<LcNode, string>>(66);
                                                        __builder9.AddComponentParameter(67, "Property", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<LcNode, string>>>(x => x.Parent.Label));
                                                        __builder9.AddComponentParameter(68, "Title", localizer!["Name"].Value);
                                                        __builder9.AddComponentParameter(69, "Editable", false);
                                                        __builder9.CloseComponent();
                                                    }

                                                    // Year column shared by both name-column branches.
                                                    // Each cell is an editable numeric field even
                                                    // outside edit mode, so years can be changed inline
                                                    // without opening the form.
                                                    __builder9.OpenComponent<MudBlazor.PropertyColumn<LcNode, int?>>(70);
                                                    __builder9.AddComponentParameter(71, "Property", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<LcNode, int?>>>(x => x.Year));
                                                    __builder9.AddComponentParameter(72, "Title", localizer!["Year"].Value);
                                                    __builder9.AddComponentParameter(73, "CellTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)(context =>
                                                    {
                                                        return (__builder10) =>
                                                        {
                                                            __builder10.OpenComponent<LccNumericField<int?>>(74);
                                                            __builder10.AddComponentParameter(75, "Min", new int?(0));
                                                            __builder10.AddComponentParameter(76, "HideSpinButtons", true);
                                                            __builder10.AddComponentParameter(77, "Variant", MudBlazor.Variant.Text);
                                                            // Tab order follows the node's Index, so tabbing
                                                            // walks the year fields in that order; nodes with
                                                            // equal Index share a tab position.
                                                            __builder10.AddComponentParameter(78, "TabIndex", new int?(context.Item.Index));
                                                            __builder10.AddComponentParameter(79, "Value", context.Item.Year);
                                                            // Writes the entered year directly onto the node, as
                                                            // every ValueChanged in these grids does.
                                                            __builder10.AddComponentParameter(80, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Item.Year = __value, context.Item.Year)));
                                                            __builder10.CloseComponent();
                                                        };
                                                    }
                                                    ));
                                                    __builder9.CloseComponent();
                                                    // GWP sets show the nullable GWP figure instead of
                                                    // Value; isGwpFactor was fixed per card, so a set
                                                    // never shows both columns.
                                                    if (isGwpFactor)
                                                    {
                                                        __builder9.OpenComponent<MudBlazor.TemplateColumn<LcNode>>(81);
                                                        __builder9.AddComponentParameter(82, "Title", localizer!["Gwp"].Value);
                                                        __builder9.AddComponentParameter(83, "CellTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)(context =>
                                                        {
                                                            return (__builder10) =>
                                                            {
                                                                __builder10.OpenComponent<LccNumericField<decimal?>>(84);
                                                                __builder10.AddComponentParameter(85, "Min", new decimal?(0m));
                                                                __builder10.AddComponentParameter(86, "HideSpinButtons", true);
                                                                __builder10.AddComponentParameter(87, "Variant", MudBlazor.Variant.Text);
                                                                // N4 shows four decimal places with group
                                                                // separators; for example, 1234.5 displays as
                                                                // 1,234.5000 under an en-US culture.
                                                                __builder10.AddComponentParameter(88, "Format", "N4");
                                                                __builder10.AddComponentParameter(89, "Value", context.Item.GWP);
                                                                __builder10.AddComponentParameter(90, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Item.GWP = __value, context.Item.GWP)));
                                                                __builder10.CloseComponent();
                                                            };
                                                        }
                                                        ));
                                                        // The edit form repeats the cell field, adding
                                                        // AutoFocus so the form opens with the cursor in
                                                        // this field.
                                                        __builder9.AddComponentParameter(91, "EditTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)(context =>
                                                        {
                                                            return (__builder10) =>
                                                            {
                                                                __builder10.OpenComponent<LccNumericField<decimal?>>(92);
                                                                __builder10.AddComponentParameter(93, "Min", new decimal?(0m));
                                                                __builder10.AddComponentParameter(94, "HideSpinButtons", true);
                                                                __builder10.AddComponentParameter(95, "AutoFocus", true);
                                                                __builder10.AddComponentParameter(96, "Variant", MudBlazor.Variant.Text);
                                                                __builder10.AddComponentParameter(97, "Format", "N4");
                                                                __builder10.AddComponentParameter(98, "Value", context.Item.GWP);
                                                                __builder10.AddComponentParameter(99, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Item.GWP = __value, context.Item.GWP)));
                                                                __builder10.CloseComponent();
                                                            };
                                                        }
                                                        ));
                                                        __builder9.CloseComponent();
                                                    }
                                                    else
                                                    {
                                                        // Non-GWP sets edit the non-nullable Value, titled
                                                        // by the ValueLabel parameter, which is "%" unless
                                                        // the parent component overrides it.
                                                        __builder9.OpenComponent<MudBlazor.TemplateColumn<LcNode>>(100);
                                                        __builder9.AddComponentParameter(101, "Title", ValueLabel);
                                                        __builder9.AddComponentParameter(102, "CellTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)(context =>
                                                        {
                                                            return (__builder10) =>
                                                            {
                                                                // Unlike GWP, this field is typed decimal rather
                                                                // than decimal?, so the bound Value is never null.
                                                                // Its minimum, default(decimal), is 0.
                                                                __builder10.OpenComponent<LccNumericField<decimal>>(103);
                                                                __builder10.AddComponentParameter(104, "Min", default(decimal));
                                                                __builder10.AddComponentParameter(105, "HideSpinButtons", true);
                                                                __builder10.AddComponentParameter(106, "Variant", MudBlazor.Variant.Text);
                                                                // N2 gives two decimal places; for example, 12.5
                                                                // displays as 12.50.
                                                                __builder10.AddComponentParameter(107, "Format", "N2");
                                                                __builder10.AddComponentParameter(108, "Value", context.Item.Value);
                                                                __builder10.AddComponentParameter(109, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Item.Value = __value, context.Item.Value)));
                                                                __builder10.CloseComponent();
                                                            };
                                                        }
                                                        ));
                                                        __builder9.AddComponentParameter(110, "EditTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)(context =>
                                                        {
                                                            return (__builder10) =>
                                                            {
                                                                __builder10.OpenComponent<LccNumericField<decimal>>(111);
                                                                __builder10.AddComponentParameter(112, "Min", default(decimal));
                                                                __builder10.AddComponentParameter(113, "HideSpinButtons", true);
                                                                __builder10.AddComponentParameter(114, "AutoFocus", true);
                                                                __builder10.AddComponentParameter(115, "Variant", MudBlazor.Variant.Text);
                                                                __builder10.AddComponentParameter(116, "Format", "N2");
                                                                __builder10.AddComponentParameter(117, "Value", context.Item.Value);
                                                                __builder10.AddComponentParameter(118, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Item.Value = __value, context.Item.Value)));
                                                                __builder10.CloseComponent();
                                                            };
                                                        }
                                                        ));
                                                        __builder9.CloseComponent();
                                                    }
                                                    // Units is read-only and its column is omitted
                                                    // entirely when ShowUnits is false.
                                                    if (ShowUnits)
                                                    {
                                                        __builder9.OpenComponent<MudBlazor.PropertyColumn<LcNode, string>>(119);
                                                        __builder9.AddComponentParameter(120, "Property", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<LcNode, string>>>(x => x.Units));
                                                        __builder9.AddComponentParameter(121, "Title", localizer!["Units"].Value);
                                                        __builder9.AddComponentParameter(122, "Editable", false);
                                                        __builder9.CloseComponent();
                                                    }
                                                }
                                                ));
                                                __builder8.CloseComponent();
                                            }
                                            ));
                                            __builder7.CloseComponent();
                                        }
                                        // Same materialise-and-test as for the grouped grid; the
                                        // plain grid is omitted for sets where every entry has
                                        // siblings under its parent.
                                        if ((plainItems as LcNode[] ?? plainItems.ToArray()).Any())
                                        {
                                            __builder7.OpenComponent<HelpBubble>(123);
                                            __builder7.AddComponentParameter(124, "Id", valuesAnchor);
                                            __builder7.AddComponentParameter(125, "Title", ValuesAnchorTitle);
                                            __builder7.AddAttribute(126, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder8 =>
                                            {
                                                __builder8.OpenComponent<MudDataGrid<LcNode>>(127);
                                                // Plain grid: same settings as the grouped grid
                                                // except for the margin class and the name column,
                                                // which here is never grouped.
                                                __builder8.AddComponentParameter(128, "Groupable", true);
                                                __builder8.AddComponentParameter(129, "GroupExpanded", false);
                                                __builder8.AddComponentParameter(130, "Items", plainItems);
                                                __builder8.AddComponentParameter(131, "Dense", true);
                                                __builder8.AddComponentParameter(132, "EditMode", MudBlazor.DataGridEditMode.Form);
                                                __builder8.AddComponentParameter(133, "ReadOnly", devset.Locked.HasValue && devset.Locked.Value);
                                                __builder8.AddAttribute(134, "Columns", (Microsoft.AspNetCore.Components.RenderFragment)(__builder9 =>
                                                {
                                                    // Name is drawn by templates reading Parent.Label in
                                                    // both the cell and the edit form, and is not
                                                    // editable. Parent exists for each row because the
                                                    // filter requires it to report exactly one child.
                                                    __builder9.OpenComponent<MudBlazor.TemplateColumn<LcNode>>(135);
                                                    __builder9.AddComponentParameter(136, "Property", "x => x.Parent.Label");
                                                    __builder9.AddComponentParameter(137, "Title", localizer!["Name"].Value);
                                                    __builder9.AddComponentParameter(138, "Editable", false);
                                                    __builder9.AddComponentParameter(139, "CellTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)(context => (__builder10) =>
                                                    {
                                                        __builder10.OpenComponent<MudBlazor.MudText>(140);
                                                        __builder10.AddAttribute(141, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder11 =>
                                                        {
                                                            __builder11.AddContent(142, context.Item.Parent.Label);
                                                        }
                                                        ));
                                                        __builder10.CloseComponent();
                                                    }
                                                    ));
                                                    __builder9.AddComponentParameter(143, "EditTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)(context => (__builder10) =>
                                                    {
                                                        __builder10.OpenComponent<MudBlazor.MudText>(144);
                                                        __builder10.AddAttribute(145, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder11 =>
                                                        {
                                                            __builder11.AddContent(146, context.Item.Parent.Label);
                                                        }
                                                        ));
                                                        __builder10.CloseComponent();
                                                    }
                                                    ));
                                                    __builder9.CloseComponent();
                                                    __builder9.AddMarkupContent(147, "\n\n\n                                            ");
                                                    // The year, value and units columns below mirror the
                                                    // grouped grid, each with its own sequence numbers.
                                                    __builder9.OpenComponent<MudBlazor.PropertyColumn<LcNode, int?>>(148);
                                                    __builder9.AddComponentParameter(149, "Property", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<LcNode, int?>>>(x => x.Year));
                                                    __builder9.AddComponentParameter(150, "Title", localizer!["Year"].Value);
                                                    __builder9.AddComponentParameter(151, "CellTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)(context =>
                                                    {
                                                        return (__builder10) =>
                                                        {
                                                            __builder10.OpenComponent<LccNumericField<int?>>(152);
                                                            __builder10.AddComponentParameter(153, "Min", new int?(0));
                                                            __builder10.AddComponentParameter(154, "HideSpinButtons", true);
                                                            __builder10.AddComponentParameter(155, "Variant", MudBlazor.Variant.Text);
                                                            __builder10.AddComponentParameter(156, "TabIndex", new int?(context.Item.Index));
                                                            __builder10.AddComponentParameter(157, "Value", context.Item.Year);
                                                            __builder10.AddComponentParameter(158, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Item.Year = __value, context.Item.Year)));
                                                            __builder10.CloseComponent();
                                                        };
                                                    }
                                                    ));
                                                    __builder9.CloseComponent();
                                                    // Same GWP-or-Value choice as in the grouped grid,
                                                    // driven by the same per-card isGwpFactor.
                                                    if (isGwpFactor)
                                                    {
                                                        __builder9.OpenComponent<MudBlazor.TemplateColumn<LcNode>>(159);
                                                        __builder9.AddComponentParameter(160, "Title", localizer!["Gwp"].Value);
                                                        __builder9.AddComponentParameter(161, "CellTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)(context =>
                                                        {
                                                            return (__builder10) =>
                                                            {
                                                                __builder10.OpenComponent<LccNumericField<decimal?>>(162);
                                                                __builder10.AddComponentParameter(163, "Min", new decimal?(0m));
                                                                __builder10.AddComponentParameter(164, "HideSpinButtons", true);
                                                                __builder10.AddComponentParameter(165, "Variant", MudBlazor.Variant.Text);
                                                                __builder10.AddComponentParameter(166, "Format", "N4");
                                                                __builder10.AddComponentParameter(167, "Value", context.Item.GWP);
                                                                __builder10.AddComponentParameter(168, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Item.GWP = __value, context.Item.GWP)));
                                                                __builder10.CloseComponent();
                                                            };
                                                        }
                                                        ));
                                                        __builder9.AddComponentParameter(169, "EditTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)(context =>
                                                        {
                                                            return (__builder10) =>
                                                            {
                                                                __builder10.OpenComponent<LccNumericField<decimal?>>(170);
                                                                __builder10.AddComponentParameter(171, "Min", new decimal?(0m));
                                                                __builder10.AddComponentParameter(172, "HideSpinButtons", true);
                                                                __builder10.AddComponentParameter(173, "AutoFocus", true);
                                                                __builder10.AddComponentParameter(174, "Variant", MudBlazor.Variant.Text);
                                                                __builder10.AddComponentParameter(175, "Format", "N4");
                                                                __builder10.AddComponentParameter(176, "Value", context.Item.GWP);
                                                                __builder10.AddComponentParameter(177, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Item.GWP = __value, context.Item.GWP)));
                                                                __builder10.CloseComponent();
                                                            };
                                                        }
                                                        ));
                                                        __builder9.CloseComponent();
                                                    }
                                                    else
                                                    {
                                                        __builder9.OpenComponent<MudBlazor.TemplateColumn<LcNode>>(178);
                                                        __builder9.AddComponentParameter(179, "Title", ValueLabel);
                                                        __builder9.AddComponentParameter(180, "CellTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)(context =>
                                                        {
                                                            return (__builder10) =>
                                                            {
                                                                __builder10.OpenComponent<LccNumericField<decimal>>(181);
                                                                __builder10.AddComponentParameter(182, "Min", default(decimal));
                                                                __builder10.AddComponentParameter(183, "HideSpinButtons", true);
                                                                __builder10.AddComponentParameter(184, "Variant", MudBlazor.Variant.Text);
                                                                __builder10.AddComponentParameter(185, "Format", "N2");
                                                                __builder10.AddComponentParameter(186, "Value", context.Item.Value);
                                                                __builder10.AddComponentParameter(187, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Item.Value = __value, context.Item.Value)));
                                                                __builder10.CloseComponent();
                                                            };
                                                        }
                                                        ));
                                                        __builder9.AddComponentParameter(188, "EditTemplate", (Microsoft.AspNetCore.Components.RenderFragment<MudBlazor.CellContext<LcNode>>)(context =>
                                                        {
                                                            return (__builder10) =>
                                                            {
                                                                __builder10.OpenComponent<LccNumericField<decimal>>(189);
                                                                __builder10.AddComponentParameter(190, "Min", default(decimal));
                                                                __builder10.AddComponentParameter(191, "HideSpinButtons", true);
                                                                __builder10.AddComponentParameter(192, "AutoFocus", true);
                                                                __builder10.AddComponentParameter(193, "Variant", MudBlazor.Variant.Text);
                                                                __builder10.AddComponentParameter(194, "Format", "N2");
                                                                __builder10.AddComponentParameter(195, "Value", context.Item.Value);
                                                                __builder10.AddComponentParameter(196, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.Item.Value = __value, context.Item.Value)));
                                                                __builder10.CloseComponent();
                                                            };
                                                        }
                                                        ));
                                                        __builder9.CloseComponent();
                                                    }
                                                    // Units column again, under the same ShowUnits
                                                    // switch as in the grouped grid.
                                                    if (ShowUnits)
                                                    {
                                                        __builder9.OpenComponent<MudBlazor.PropertyColumn<LcNode, string>>(197);
                                                        __builder9.AddComponentParameter(198, "Property", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<LcNode, string>>>(x => x.Units));
                                                        __builder9.AddComponentParameter(199, "Title", localizer!["Units"].Value);
                                                        __builder9.AddComponentParameter(200, "Editable", false);
                                                        __builder9.CloseComponent();
                                                    }
                                                }
                                                ));
                                                __builder8.CloseComponent();
                                            }
                                            ));
                                            __builder7.CloseComponent();
                                        }
                                    }
                                    ));
                                    __builder6.CloseComponent();
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                            ));
                            __builder4.CloseComponent();
                            // Whitespace text node before the actions row; it only affects
                            // spacing.
                            __builder4.AddMarkupContent(201, "\n\n                    ");
                            __builder4.OpenComponent<MudCardActions>(202);
                            __builder4.AddAttribute(203, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder5 =>
                            {
                                // Help bubble around the clone and delete buttons; actionsAnchor
                                // is non-empty on the first card only.
                                __builder5.OpenComponent<HelpBubble>(204);
                                __builder5.AddComponentParameter(205, "Id", actionsAnchor);
                                __builder5.AddComponentParameter(206, "Title", ActionsAnchorTitle);
                                __builder5.AddAttribute(207, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder6 =>
                                {
                                    __builder6.OpenComponent<MudIconButton>(208);
                                    __builder6.AddComponentParameter(209, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>");
                                    __builder6.AddComponentParameter(210, "Color", MudBlazor.Color.Default);
                                    // Clone stays enabled on locked sets. The lambda captures this
                                    // iteration's devset, so each card's button acts on its own
                                    // set.
                                    __builder6.AddComponentParameter(211, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => CloneDevset(devset)));
                                    __builder6.CloseComponent();
                                    __builder6.AddMarkupContent(212, "\n                        ");
                                    __builder6.OpenComponent<MudIconButton>(213);
                                    // Delete is disabled for locked sets, using the same Locked
                                    // test as the read-only grids.
                                    __builder6.AddComponentParameter(214, "Disabled", devset.Locked.HasValue && devset.Locked.Value);
                                    __builder6.AddComponentParameter(215, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
                                    __builder6.AddComponentParameter(216, "Color", MudBlazor.Color.Default);
                                    // Removes the set through its parent. The component re-renders
                                    // afterwards because this component is the callback's
                                    // receiver.
                                    __builder6.AddComponentParameter(217, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DeleteDevset(devset)));
                                    __builder6.CloseComponent();
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                }
            }
            ));
            __builder.CloseComponent();
        }
    }
    #endregion


    #region Callbacks

    /// <summary>
    /// Clears the shared ActiveMemento each time this component is initialised, before the base
    /// implementation runs. If AppState was not injected, the null-forgiving access throws
    /// NullReferenceException.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        appState!.ActiveMemento = null;
        return base.OnInitializedAsync();
    }

    #endregion

    #region DevSetButtons

    /// <summary>
    /// Copies a set through the factory, stamps the copy with the current local time, derives a
    /// unique label and adds the copy to the source's parent.
    /// </summary>
    void CloneDevset(LcNode devset)
    {
        var newDevset = factoryService!.Clone(devset);
        // The copy's header therefore shows the clone time, not the source's date.
        newDevset.Date = DateTime.Now;
        // The prefix is the source label with every digit removed and outer spaces trimmed. For
        // example, "Case 3b" becomes "Case b" and "Run 2" becomes "Run".
        string newDevsetPrefix = new string(devset.Label.Where(c => !char.IsDigit(c)).ToArray()).Trim();
        // A label of only digits and spaces, such as "2030", leaves an empty prefix, so the
        // localized "Development" text is used instead.
        if (string.IsNullOrEmpty(newDevsetPrefix)) newDevsetPrefix = localizer!["Development"];
        // Uniqueness is checked against the source's parent, the same node the copy is added to on
        // the next line, before the copy becomes its child.
        newDevset.Label = LcNode.MakeLabelUnique(devset.Parent, newDevset, newDevsetPrefix);
        // Throws NullReferenceException when the source set has no parent; -1 is passed as
        // AddChild's position argument.
        devset.Parent!.AddChild(newDevset, -1);
    }

    /// <summary>
    /// Deletes the set from its parent; a parentless set throws at the null-forgiving access.
    /// </summary>
    void DeleteDevset(LcNode devset)
    {
        devset.Parent!.DeleteChild(devset, true);
    }
    #endregion

    #region datagrid

    #region Lines
    /// <summary>
    /// Removes one entry but returns early when its parent holds fewer than two children, so a
    /// parent never loses its last entry. Example: with one child nothing happens, and with three
    /// children one is removed. A null parent makes the comparison false, and the conditional call
    /// then does nothing.
    /// </summary>
    void DeleteLine(LcNode node)
    {
        if (node.Parent?.Children.Count() < 2) return;
        node.Parent?.DeleteChild(node, true);
    }

    /// <summary>
    /// Removes the entry's whole parent from the grandparent, returning early when the grandparent
    /// has fewer than two children, so one group always remains. A missing parent or grandparent
    /// makes both lines no-ops.
    /// </summary>
    void DeleteGroup(LcNode node)
    {
        if (node.Parent?.Parent?.Children.Count() < 2) return;
        node.Parent?.Parent?.DeleteChild(node.Parent);
    }

    /// <summary>
    /// Adds a new group by cloning the parent of the last plain entry and shifting each cloned
    /// child's Year forward by one. Example: an entry with Year 2030 yields a copy with 2031, and a
    /// null Year stays null because int? addition is lifted. An empty sequence throws from Last(),
    /// and a deferred query is evaluated once per Last() call.
    /// </summary>
    void AddPlainItem(IEnumerable<LcNode> plainItems)
    {
        var newNode = factoryService!.Clone(plainItems.Last().Parent!);
        foreach (var newItem in newNode.Children!) newItem.Year = newItem.Year + 1;
        // The copy goes under the grandparent, beside the group it was cloned from.
        plainItems.Last().Parent!.Parent!.AddChild(newNode, -1);
    }

    #endregion Lines
    #endregion

    #region Parameters
    /// <summary>
    /// Title of the Value column shown for sets whose first child is not LcFactors.
    /// </summary>
    [Parameter]
    public string ValueLabel { get; set; } = "%";

    /// <summary>
    /// True groups the grouped grid by parent label, showing names only in collapsed group headers;
    /// false shows the name on every row.
    /// </summary>
    [Parameter]
    public bool DoGrouping { get; set; } = true;

    /// <summary>
    /// When true, adds a read-only Units column to both grids.
    /// </summary>
    [Parameter]
    public bool ShowUnits { get; set; } = true;

    /// <summary>
    /// Id of the help bubble around the first card's grouped grid. The default is empty, which is
    /// also what every other card receives.
    /// </summary>
    [Parameter]
    public string GroupedAnchorId { get; set; } = "";

    [Parameter]
    public string GroupedAnchorTitle { get; set; } = "";

    /// <summary>
    /// Id of the help bubble around the first card that has plain entries; other cards get an empty
    /// Id.
    /// </summary>
    [Parameter]
    public string ValuesAnchorId { get; set; } = "";

    [Parameter]
    public string ValuesAnchorTitle { get; set; } = "";

    /// <summary>
    /// Id of the actions-row help bubble, always placed on the first card.
    /// </summary>
    [Parameter]
    public string ActionsAnchorId { get; set; } = "";

    [Parameter]
    public string ActionsAnchorTitle { get; set; } = "";
    #endregion


    #region CallBacks
    /// <summary>
    /// Returns the group key as text; a null key yields null despite the null-forgiving operator.
    /// </summary>
    private string GroupClassFunc(GroupDefinition<LcNode> item) => item.Grouping.Key?.ToString()!;

    #endregion
}
