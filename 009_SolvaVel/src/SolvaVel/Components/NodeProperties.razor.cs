/*
 * Renders a scrollable property panel for an LcNode by building the Blazor render tree in code.
 * BuildRenderTree wraps BuildPaperContent in a MudPaper. That content shows the node's label,
 * variant and attributes. For LcRow nodes only, it then adds either input fields (BuildEditFields)
 * or a read-only table (BuildReadOnlyRows), followed by any module entries, and it ends with an
 * InformationSection. The Acquire, Maintain, Restore and Cleaning properties locate the nodes
 * whose values those fields and rows show. The helper methods wrap their output in regions so
 * their own sequence numbers can restart at zero.
 */
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SolvaVel.Resources.ResourceFiles;
using MudBlazor;
using System;
using System.Linq;

namespace LcComponents;

public partial class NodeProperties : ComponentBase
{
    [Inject] IStringLocalizer<AppResources> localizer { get; set; }
    [Parameter] public LcNode Node { get; set; }
    [Parameter] public bool Editable { get; set; }
    /// <summary>
    /// Concatenated directly into the paper's CSS height, so it must be a valid CSS length such as
    /// the default.
    /// </summary>
    [Parameter] public string Height { get; set; } = "70vh";

    /// <summary>
    /// Looks for an LcAcquire descendant first; failing that, it falls back to the first child. If
    /// that child is an LcCleaning, or there is no first child (the var arm also matches null), the
    /// result is null.
    /// </summary>
    private LcNode Acquire => Node?.GetDecendantOfType<LcAcquire>() ?? (Node?.FirstChild switch { LcCleaning => null, var centerpiece => centerpiece });
    private LcNode Maintain => Node?.GetDecendantOfType<LcMaintain>();
    private LcNode Restore => Node?.GetDecendantOfType<LcRestore>();
    private LcNode Cleaning => Node?.GetDecendantOfType<LcCleaning>();
    /// <summary>
    /// A localized label with a percent sign appended, shared by the edit field and the table row
    /// so both read the same.
    /// </summary>
    private string MaintenancePercentLabel => localizer[nameof(AppResources.maintenance)] + " %";
    private string RestorePercentLabel => localizer[nameof(AppResources.restore)] + " %";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no node, nothing is rendered, not even the paper. BuildPaperContent reads
        // Node.Attributes without a null check and is reached only through here.
        if (Node == null)
            return;

        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Style", "height:" + Height + ";overflow-y:scroll;");
        // The method group becomes the paper's child content, so BuildPaperContent runs when
        // MudPaper renders it, with a fresh builder whose sequence numbers start again at 0.
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildPaperContent);
        builder.CloseComponent();
    }

    private void BuildPaperContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Class", "pl-3");
        builder.AddComponentParameter(2, "Typo", Typo.body1);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(b => b.AddContent(0, Node?.Label)));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(4);
        builder.AddComponentParameter(5, "Class", "pl-3");
        builder.AddComponentParameter(6, "Typo", Typo.body2);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(b => b.AddContent(0, Node?.Variant)));
        builder.CloseComponent();

        builder.OpenComponent<Attributes>(8);
        builder.AddComponentParameter(9, "Collection", Node.Attributes);
        builder.CloseComponent();

        // The editable and read-only branches use distinct sequence ranges (10–14 and 15–22), so
        // toggling Editable is diffed as replacing one subtree with another. Nodes that are not
        // LcRow get neither branch.
        if (Node is LcRow && Editable)
        {
            builder.OpenComponent<MudStack>(10);
            builder.AddComponentParameter(11, "Class", "px-3 mt-2 mb-4");
            builder.AddComponentParameter(12, "Spacing", 1);
            builder.AddComponentParameter(13, "ChildContent", (RenderFragment)BuildEditFields);
            builder.CloseComponent();
            // AddModules opens its own region at this sequence and may emit nothing.
            AddModules(builder, 14);
        }
        else if (Node is LcRow)
        {
            builder.OpenComponent<MudSimpleTable>(15);
            builder.AddComponentParameter(16, "Dense", true);
            builder.AddComponentParameter(17, "Bordered", true);
            builder.AddComponentParameter(18, "Striped", true);
            builder.AddComponentParameter(19, "Style", "overflow-x: auto;");
            builder.AddComponentParameter(20, "Class", "mt-2 mb-4");
            builder.AddComponentParameter(21, "ChildContent", (RenderFragment)BuildReadOnlyRows);
            builder.CloseComponent();
            AddModules(builder, 22);
        }

        builder.OpenComponent<MudContainer>(23);
        builder.AddComponentParameter(24, "Class", "pl-3");
        builder.AddComponentParameter(25, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<InformationSection>(0);
            b.AddComponentParameter(1, "Node", Node);
            b.AddComponentParameter(2, "IsEditable", Editable);
            b.AddComponentParameter(3, "ShowTitle", false);
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildEditFields(RenderTreeBuilder builder)
    {
        // Each setter writes straight into the node; the callbacks built in AddTextField make the
        // panel re-render after every change.
        AddTextField(builder, 0, localizer["Name"], Node.Name, value => Node.Name = value);
        AddTextField(builder, 1, localizer["Material"], Node.Material, value => Node.Material = value);
        AddTextField(builder, 2, localizer["Task"], Node.Task, value => Node.Task = value);
        AddTextField(builder, 3, localizer["Units"], Node.Units, value => Node.Units = value);

        // The node is read into a local once, because the property repeats the descendant search
        // on every access and the setter lambdas must capture this same node.
        var acquire = Acquire;
        if (acquire != null)
        {
            // The type argument fixes both MudNumericField<T> and the setter's parameter type, so
            // it must match the node property's type.
            AddNumericField<int?>(builder, 4, localizer["Lifetime"], acquire.Lifetime, value => acquire.Lifetime = value);
            AddNumericField<decimal?>(builder, 5, localizer["UnitPrice"], acquire.Unitprice, value => acquire.Unitprice = value);
        }

        var maintain = Maintain;
        if (maintain != null)
        {
            AddNumericField<decimal?>(builder, 6, MaintenancePercentLabel, maintain.Maintenance, value => maintain.Maintenance = value);
            AddNumericField<int?>(builder, 7, localizer["maintenanceinterval"], maintain.MaintenanceInterval, value => maintain.MaintenanceInterval = value);
        }

        var restore = Restore;
        if (restore != null)
        {
            AddNumericField<decimal?>(builder, 8, RestorePercentLabel, restore.Restore, value => restore.Restore = value);
            AddNumericField<int?>(builder, 9, localizer["RestoreInterval"], restore.RestoreInterval, value => restore.RestoreInterval = value);
        }

        var cleaning = Cleaning;
        if (cleaning != null)
        {
            // Cleaning contributes only a frequency field, which takes sequence 10, the last slot
            // in this builder.
            AddNumericField<decimal?>(builder, 10, localizer["Frequency"], cleaning.Frequency, value => cleaning.Frequency = value);
        }
    }

    private void BuildReadOnlyRows(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "tbody");
        AddTableRow(builder, 1, localizer["Units"], Node.Units);
        // Shows the label form of the index development when one is set, otherwise its raw value.
        AddTableRow(builder, 2, localizer["Label_Indexdevelopment"], Node.IndexdevelopmentLabel ?? Node.Indexdevelopment);

        // The optional sections follow the edit form's order, but the table omits Name, Material
        // and Task and adds the index development row.
        var a = Acquire;
        if (a != null)
        {
            AddTableRow(builder, 3, localizer["Lifetime"], a.Lifetime);
            AddTableRow(builder, 4, localizer["UnitPrice"], a.Unitprice);
        }

        var b = Maintain;
        if (b != null)
        {
            AddTableRow(builder, 5, MaintenancePercentLabel, b.Maintenance);
            AddTableRow(builder, 6, localizer["maintenanceinterval"], b.MaintenanceInterval);
        }

        var c = Restore;
        if (c != null)
        {
            AddTableRow(builder, 7, RestorePercentLabel, c.Restore);
            AddTableRow(builder, 8, localizer["RestoreInterval"], c.RestoreInterval);
        }

        var d = Cleaning;
        if (d != null)
        {
            AddTableRow(builder, 9, localizer["Frequency"], d.Frequency);
        }
        builder.CloseElement();
    }

    private void AddModules(RenderTreeBuilder builder, int sequence)
    {
        // Returns without opening a region when Flats holds no LcModule, so LcaModules is never
        // rendered with nothing to show.
        if (!Node.Flats.Where(c => c is LcModule).Any())
            return;

        builder.OpenRegion(sequence);
        builder.OpenComponent<LcaModules>(0);
        // The filter query itself is passed, so it is evaluated again each time LcaModules
        // enumerates it.
        builder.AddComponentParameter(1, "Modules", Node.Flats.Where(c => c is LcModule));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setValue)
    {
        // The region gives this field its own sequence space, so every call reuses 0–5 internally
        // while the caller's sequence keeps the fields distinct.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "Value", value);
        // Created with this component as receiver, so after setValue runs the panel re-renders and
        // shows the updated node values.
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void AddNumericField<T>(RenderTreeBuilder builder, int sequence, string label, T value, Action<T> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudNumericField<T>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "HideSpinButtons", true);
        // Value and ValueChanged form a manual two-way binding: the field shows the value captured
        // at render time and reports edits through setValue.
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Emits one table row with a label cell and a value cell, each inside its own region.
    /// </summary>
    private static void AddTableRow(RenderTreeBuilder builder, int sequence, string label, object value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "tr");
        builder.OpenElement(1, "td");
        builder.AddContent(2, label);
        builder.CloseElement();
        builder.OpenElement(3, "td");
        // The value arrives boxed as object and is rendered through ToString; a null value leaves
        // the cell empty.
        builder.AddContent(4, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
