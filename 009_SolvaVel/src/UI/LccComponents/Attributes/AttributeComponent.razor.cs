/*
 * Renders one attribute node as a small clickable chip coloured by the attribute's name. The chip
 * is either full ("Name:Code") or minified, which makes it an outlined chip with a shortened code
 * inside a tooltip. OnInitialized builds both inline style strings from one colour lookup, and
 * BuildRenderTree picks one by Minify. A click runs OpenAttributeDialog, which expands the tree
 * path to the current code and lets the user pick a new one. The choice is written onto the same
 * node, and OnSelect is then raised with that node.
 */
using SolvaVel.Resources.ResourceFiles;
using LcModel;
using LcServices;
using AlvaNor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Linq;
using System.Threading.Tasks;

namespace LcComponents;

public class AttributeComponent : ComponentBase
{
    private string chipstyle;
    private string minifychipstyle;

    /// <summary>
    /// Styles are built once here from Attrib.Name, so a later change of Attrib or its Name does
    /// not recolour the chip.
    /// </summary>
    protected override void OnInitialized()
    {
        var colorHex = appColorService.GetHexColorForName(Attrib.Name);
        chipstyle = $"background-color: {colorHex}; color: white";
        minifychipstyle = $"background-color: transparent; border-style:solid; border-width:1px;border-color: {colorHex}; color: {colorHex};";
    }
    [Inject]
    private IDialogService DialogService { get; set; }
    [Inject]
    private AppState appState { get; set; }
    [Inject]
    private IStringLocalizer<AppResources> localizer { get; set; }
    [Inject]
    private IAppColorService appColorService { get; set; }
    [Inject]
    private LcProjectService projectService {  get; set; }
    [Parameter]
    public bool Minify { get; set; }
    [Parameter]
    public EventCallback<LcNode> OnSelect { get; set; }
    [Parameter]
    public int AttribIndex { get; set; }
    [Parameter]
    public LcNode Attrib { get; set; }
    [Parameter]
    public bool ReadOnly { get; set; }

    /// <summary>
    /// Nothing happens when ReadOnly is set or when the project service returns no system for the
    /// node's Name, so no dialog opens in those cases.
    /// </summary>
    private async System.Threading.Tasks.Task OpenAttributeDialog(LcNode node)
    {
        if (ReadOnly) return;
        var root = projectService.GetSystemByName(node.Name);
        if (root is null) return;
        var target = root.Flats.FirstOrDefault(x => x.Code == node.Code);
        if (target != null)
        {
            // Every flat in the system is collapsed first, so only the path to the current code
            // ends up expanded.
            foreach (var system in root.Flats)
            {
                system.IsExpanded = false;
            }
            // Walks up from the matching node, expanding it and each parent, and stops at the
            // first LcSystem ancestor or at a null parent, so the system node itself is not
            // flagged.
            while (target is not null && target is not LcSystem)
            {
                target.IsExpanded = true;
                target = target.Parent;
            }
        }
        var parameters = new DialogParameters { ["Root"] = root };
        var options = new DialogOptions {CloseOnEscapeKey=true, MaxWidth = MaxWidth.Large, CloseButton = true };

        var title = $"{root.Label} : {node.Row.Label} ({node.Code}) ";
        var dialog = await DialogService.ShowAsync<NodeChooserDialog>(title, parameters,options);
        var result = await dialog.Result;

        if (!result.Canceled)
        {
            // The chosen code replaces the node's Code in place, and `as string` gives null if the
            // dialog returns anything other than a string.
            node.Code = result.Data as string;
            await OnSelect.InvokeAsync(node);
        }
    }
    /// <summary>
    /// Returns text cut to exactly maxLength characters, with the last three replaced by "...". For
    /// example, "ABCDEFGH" with 6 gives "ABC...", while "ABCDEF" comes back unchanged. When text is
    /// longer than maxLength, maxLength must be at least 3, since the range end is maxLength - 3.
    /// </summary>
    public static string TruncateWithEllipsis(string text, int maxLength)
    {
        if (string.IsNullOrEmpty(text) || maxLength <= 0)
            return string.Empty;

        if (text.Length <= maxLength)
            return text;

        return text[..(maxLength - 3)] + "...";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Minify)
        {
            builder.OpenComponent<MudTooltip>(0);
            builder.AddComponentParameter(1, "Text", Attrib.Name + " : " + Attrib.Code);
            builder.AddComponentParameter(2, "Delay", appState.TootltipDelay);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(tooltipBuilder =>
            {
                tooltipBuilder.OpenComponent<MudChip<string>>(4);
                tooltipBuilder.AddComponentParameter(5, "Size", Size.Small);
                tooltipBuilder.AddComponentParameter(6, "Style", minifychipstyle);
                tooltipBuilder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAttributeDialog(Attrib)));
                tooltipBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(chipBuilder => chipBuilder.AddContent(9, TruncateWithEllipsis(Attrib.Code, 6))));
                tooltipBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudChip<string>>(10);
        builder.AddComponentParameter(11, "Size", Size.Small);
        builder.AddComponentParameter(12, "Style", chipstyle);
        builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAttributeDialog(Attrib)));
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(chipBuilder =>
        {
            chipBuilder.AddContent(15, Attrib.Name);
            chipBuilder.AddContent(16, ":");
            chipBuilder.AddContent(17, Attrib.Code);
        }));
        builder.CloseComponent();
    }
}
