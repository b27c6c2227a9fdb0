/*
 * Renders the libraries page as a grid of four cards. Each card has a title, a scrollable
 * description and a button that navigates to that library's page. When no project is loaded, it
 * draws only a landing card with a localized message. OnInitializedAsync picks the key data
 * library once, and BuildRenderTree reads it on every render; the project service supplies the GWP
 * library directly. BuildLibraryCard builds each card by hand, and the four navigation methods are
 * passed to it as click handlers.
 */
using LcModel;

using AlvaNor.Services;

using LcServices;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using MudBlazor;

using System;
using System.Threading.Tasks;

using SolvaVel.Resources.ResourceFiles;


namespace LcComponents
{


    [Route("/libraries")]
    public class Libraries : ComponentBase
    {
        /// <summary>
        /// Inline SVG markup used as the icon of every card's open button.
        /// </summary>
        private const string OpenLibraryIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M22,12c0-5.52-4.48-10-10-10C6.48,2,2,6.48,2,12s4.48,10,10,10C17.52,22,22,17.52,22,12z M4,12c0-4.42,3.58-8,8-8 c4.42,0,8,3.58,8,8s-3.58,8-8,8C7.58,20,4,16.42,4,12z M16,12l-4,4l-1.41-1.41L12.17,13H8v-2h4.17l-1.59-1.59L12,8L16,12z\"/></g>";

        [Inject] IStringLocalizer<AppResources> localizer { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }

        [Inject] AppState appState { get; set; }

        [Inject] LcProjectService projectService { get; set; }
        /// <summary>
        /// Set once in OnInitializedAsync; BuildRenderTree reads its Label directly, so it must be
        /// set whenever HasProject is true.
        /// </summary>
        private LcNode KeyDataLibrary;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Without a project there is nothing to list, so the grid and style block are skipped
            // entirely.
            if (!projectService.HasProject)
            {
                LandingCard.NoProject(builder, localizer["NoProjectLoaded"].Value);
                return;
            }

            // Defines the ScrollableDescription class used by every card's description container,
            // so long descriptions scroll inside 300px instead of stretching the card.
            builder.AddMarkupContent(0, "<style>\r\n    .ScrollableDescription\r\n    {\r\n        height:300px;\r\n        overflow:scroll;\r\n    \r\n    }\r\n </style>\r\n\r\n\r\n\r\n\r\n");
            builder.OpenComponent<MudGrid>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<HelpBubble>(3);
                grid.AddComponentParameter(4, "Id", "Libraries");
                grid.CloseComponent();

                // BuildLibraryCard restarts its sequence numbers at 0, so each call gets its own
                // region to keep the four cards' frames from clashing during diffing.
                grid.OpenRegion(5);
                // The description HTML is cast to MarkupString so it renders as markup rather than
                // escaped text; a null Information gives a null description.
                BuildLibraryCard(grid, KeyDataLibrary.Label, (MarkupString)KeyDataLibrary.Information?.HtmlString, GoToMainLibrary, null);
                grid.CloseRegion();

                grid.OpenRegion(6);
                BuildLibraryCard(grid, projectService.GwpLibrary.Label, (MarkupString)projectService.GwpLibrary.Information?.HtmlString, GoToGwpLibrary, null);
                grid.CloseRegion();

                grid.OpenRegion(7);
                // The last two cards take their titles from the localizer, but their descriptions
                // are fixed text.
                BuildLibraryCard(grid, localizer["UserLibraries"], (MarkupString)"Her kan du tilføje dine egne kilder", GoToUserLibrary, null);
                grid.CloseRegion();

                grid.OpenRegion(8);
                // Only the criteria card passes a style, fixing its grid item at 300px high; the
                // others pass null and get no Style parameter.
                BuildLibraryCard(grid, localizer["Criteria"], (MarkupString)"En samling af målsætninger projekter kan søge at opfylde", GoToCritariaLibrary, "height:300px;");
                grid.CloseRegion();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits one MudItem spanning 6 of 12 columns from the md breakpoint up. It holds a MudCard
        /// with an h3 title, an icon button that calls onOpen, and the description inside the
        /// scrolling container.
        /// </summary>
        private void BuildLibraryCard(RenderTreeBuilder builder, string title, MarkupString description, Action onOpen, string style)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "md", 6);
            if (style != null)
            {
                builder.AddComponentParameter(2, "Style", style);
            }
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCard>(4);
                item.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardHeader>(6);
                    card.AddAttribute(7, "CardHeaderContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<MudText>(8);
                        header.AddComponentParameter(9, "Typo", Typo.h3);
                        header.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, title)));
                        header.CloseComponent();
                    }));
                    card.AddAttribute(12, "CardHeaderActions", (RenderFragment)(actions =>
                    {
                        actions.OpenComponent<MudIconButton>(13);
                        actions.AddComponentParameter(14, "Icon", OpenLibraryIcon);
                        actions.AddComponentParameter(15, "Size", Size.Large);
                        actions.AddComponentParameter(16, "Color", Color.Secondary);
                        // Using this as the receiver makes the page re-render after the click; the
                        // mouse event arguments are discarded because onOpen takes none.
                        actions.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onOpen));
                        actions.CloseComponent();
                    }));
                    card.CloseComponent();

                    card.OpenComponent<MudCardContent>(18);
                    card.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudContainer>(20);
                        content.AddComponentParameter(21, "Class", "ScrollableDescription");
                        content.AddAttribute(22, "ChildContent", (RenderFragment)(container =>
                        {
                            container.OpenComponent<MudText>(23);
                            container.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddContent(25, description)));
                            container.CloseComponent();
                        }));
                        content.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void GoToCritariaLibrary() 
        {
            // forceLoad false and replace false give a client-side navigation that adds a history
            // entry; the relative path resolves against the base URI.
            NavigationManager.NavigateTo("library/criterialibraries",false, false);
        }

        private void GoToMainLibrary()
        {
            NavigationManager.NavigateTo("library/mainlibraries",false, false);
        }
        private void GoToGwpLibrary()
        {
            NavigationManager.NavigateTo("library/gwplibraries",false, false);
        }
        private void GoToUserLibrary()
        {
            NavigationManager.NavigateTo("library/userlibraries",false, false);
        }

        protected override Task OnInitializedAsync()
        {
            // Only Project is null-guarded, so with no project the field stays null; index 0
            // requires the breakdown to have at least one child.
            KeyDataLibrary = projectService.Project?.CostDataBreakdowns.Children[0];



            // All work above is synchronous, so the base's completed task is returned.
            return base.OnInitializedAsync();
        }

    }
}
