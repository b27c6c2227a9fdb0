/*
 * Shows one version's criteria in a tall dialog with an Ok button. The version label is the
 * heading, and each child of the version's criteria tree gets its own Critereon component inside a
 * scrolling paper. The Ok button closes the dialog with Ok(true), so the caller only learns that
 * the dialog was acknowledged. The component keeps no state of its own, and the whole view is
 * rebuilt from Version on every render.
 */
using System;
using System.Reflection.Metadata;
using NorriLor.Ui;
using AlvaNor.Services;
using SolvaVel.Resources.ResourceFiles;
using LcModel;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using PSC.Blazor.Components.MarkdownEditor;


namespace LcComponents;

public class CriteriaDialog : ComponentBase, IDisposable
{
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;


    /// <summary>
    /// The caller must supply this. BuildRenderTree reads Version.Label and
    /// Version.Criteria.Children with no null check, so a missing version fails on the first
    /// render.
    /// </summary>
    [Parameter] public LcVersion Version { get; set; } = null!;


    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "DefaultFocus", DefaultFocus.FirstChild);
        builder.AddComponentParameter(2, "Style", "height: 80vh");
        builder.AddAttribute(3, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(4);
            content.AddComponentParameter(5, "Typo", Typo.h2);
            content.AddAttribute(6, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(7, Version.Label);
            }));
            content.CloseComponent();

            content.OpenComponent<MudPaper>(9);
            // The paper gets the dialog's 80vh height less 10rem. This leaves room for the heading
            // and the action row, so only the criteria list scrolls.
            content.AddComponentParameter(10, "Style", "height:calc(80vh - 10rem);overflow:scroll");
            content.AddAttribute(11, "ChildContent", (RenderFragment)(paper =>
            {
                // Only the direct children of the criteria node are iterated here, in their stored
                // order, and each is passed whole as the Node parameter. An empty child list
                // renders an empty paper.
                foreach (LcNode node in Version.Criteria.Children)
                {
                    // Every pass through the loop reuses sequence number 12 and sets no key.
                    // Blazor's diff therefore matches Critereon instances by position, so
                    // inserting or removing a node reuses the components that follow it.
                    paper.OpenComponent<Critereon>(12);
                    paper.AddComponentParameter(13, "Node", node);
                    paper.CloseComponent();
                }
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(14, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(15);
            actions.AddComponentParameter(16, "Color", Color.Primary);
            actions.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddAttribute(18, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(19, "Ok");
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    //---------------------------

    private void Submit()
    {
        // The result carries only true. Nothing in this dialog is edited, so there is no data to
        // return.
        MudDialog.Close(DialogResult.Ok(true));
    }

    //---------------------------------------------
    [Inject] private AppState appState { get; set; } = null!;
    [Inject] private IAppColorService colorService { get; set; } = null!; 
    [Inject] private IStringLocalizer<AppResources> localizer { get; set; } = null!;


    protected override void OnInitialized()
    {

    }


    private void OnAppStateMessage(object? sender, AppMessageEventArgs args)
    {
        // Only RequestUpdate messages cause a re-render, and all other message types are ignored.
        if (args.Type == AppMessageType.RequestUpdate)
            this.StateHasChanged();
    }

    public void Dispose()
    {

    }

}
