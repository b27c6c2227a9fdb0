/*
 * Builds the application shell directly with a RenderTreeBuilder: theme and MudBlazor providers, a
 * cascading reference to itself, the app bar, a mini side drawer, the page body inside a keyed
 * error boundary, a bottom-row section outlet and the help panel. OnInitialized subscribes to
 * navigation, help, app-state and project events, and Dispose removes most of those subscriptions
 * again. The handlers mostly end in StateHasChanged, called directly or through InvokeAsync. When
 * a project is opened or exchanged, _openProject is renewed; because it is the ErrorBoundary key,
 * the page body is rebuilt, and the calculation-completed subscription moves to the new project's
 * scheduler. Culture switching stays locked until two seconds after the first render, and then
 * either applies in place or flushes the snapshot and reloads.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NorriLor.Ui;
using SolvaVel.Resources.ResourceFiles;
using AlvaNor.Services;
using LcServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Toolbelt.Blazor.HotKeys2;

namespace LcComponents;

/// <summary>
/// The layout every page renders inside. Its public members (ShowBuzyOverlay, HideBuzyOverlay,
/// UpdateState, OverlayText, navMenu, UndoRedo) let other code drive the shell. The instance is
/// also cascaded to descendants under the name "MainLayout".
/// </summary>
public class MainLayout : LayoutComponentBase, IDisposable, IShellControl
{
    /// <summary>
    /// Text drawn between the alternative's link and the selected group node in the breadcrumb.
    /// </summary>
    private const string BREADCRUMBSEPERATOR = ">";

    /// <summary>
    /// Filled by a reference capture when the ErrorBoundary around Body renders. The error view's
    /// continue button calls Recover on it, and while it is still null that click does nothing.
    /// </summary>
    private ErrorBoundary? errorBoundary;

    #region C O N T E N T

    /// <summary>
    /// Root of the render tree. Sequence numbers are fixed literals per source position so the diff
    /// can match frames between renders. Nested parts are split into their own RenderFragment
    /// methods, each of which restarts numbering at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Centers text inside inputs carrying the text-centered class, which the pause overlay's
        // text field uses.
        builder.AddMarkupContent(0, "<style>\n    .text-centered input {\n        text-align: center !important;\n        text-decoration: none !important;\n    }\n</style>\n");

        builder.OpenElement(1, "div");
        // When the theme is not modern, the null value leaves the class attribute off the div
        // entirely.
        builder.AddAttribute(2, "class", appState.IsModernTheme ? "lcc-modern" : null);

        builder.OpenComponent<MudThemeProvider>(3);
        builder.AddComponentParameter(4, "Theme", appState.CurrentTheme);
        builder.AddComponentParameter(5, "IsDarkMode", appState.IsDarkMode);
        builder.CloseComponent();

        builder.OpenComponent<MudDialogProvider>(6);
        builder.CloseComponent();
        builder.OpenComponent<MudSnackbarProvider>(7);
        builder.CloseComponent();
        builder.OpenComponent<MudPopoverProvider>(8);
        builder.CloseComponent();

        // Passes this layout down to every descendant. The rest of the shell is rendered as the
        // cascading value's child content, so all of it can reach the layout.
        builder.OpenComponent<CascadingValue<MainLayout>>(9);
        builder.AddComponentParameter(10, "Name", "MainLayout");
        builder.AddComponentParameter(11, "Value", this);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)BuildShell);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// The keyed MudLayout holds the app bar, drawers and page. The busy overlay, HelpOverlayHost
    /// and GuideHost sit beside it, outside the key.
    /// </summary>
    private void BuildShell(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudLayout>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildLayout);
        // Keying by _culture means an in-place culture change yields a new key, so the whole
        // layout subtree is discarded and rebuilt, re-reading every localized string.
        builder.SetKey(_culture);
        builder.CloseComponent();

        // Overlay for stærk beregning
        builder.OpenComponent<MudOverlay>(2);
        builder.AddComponentParameter(3, "DarkBackground", true);
        builder.AddComponentParameter(4, "Absolute", false);
        builder.AddComponentParameter(5, "Style", "position:fixed; top:0; left:0; display:flex; align-items:center; justify-content:center;");
        // Visible is bound to BuzyOverlayVisible, and VisibleChanged writes back through its
        // setter, so the field stays in step if the overlay changes its own visibility.
        builder.AddComponentParameter(6, "Visible", BuzyOverlayVisible);
        builder.AddComponentParameter(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => BuzyOverlayVisible = value));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(0, "div");
            content.AddAttribute(1, "class", "d-flex flex-column align-center justify-center");

            content.OpenComponent<MudProgressCircular>(2);
            content.AddComponentParameter(3, "Color", Color.Primary);
            content.AddComponentParameter(4, "Indeterminate", true);
            content.AddComponentParameter(5, "Size", Size.Large);
            content.CloseComponent();

            content.OpenComponent<MudText>(6);
            content.AddComponentParameter(7, "Style", "letter-spacing: 1em;");
            content.AddComponentParameter(8, "Typo", Typo.body1);
            content.AddComponentParameter(9, "Class", "ma-8 text-center");
            // Shows whatever ShowBuzyOverlay stored. After HideBuzyOverlay, OverlayText is null
            // and the text is empty.
            content.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(0, OverlayText)));
            content.CloseComponent();

            content.CloseElement();
        }));
        builder.CloseComponent();

        // These two hosts sit outside the keyed MudLayout, so a culture change does not recreate
        // them.
        builder.OpenComponent<HelpOverlayHost>(9);
        builder.CloseComponent();

        builder.OpenComponent<GuideHost>(10);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the pause overlay, app bar, navigation drawer, page content, bottom drawer, layout
    /// CSS, help panel and snapshot host in that order.
    /// </summary>
    private void BuildLayout(RenderTreeBuilder builder)
    {
        // Overlay for pause
        builder.OpenComponent<MudOverlay>(0);
        builder.AddComponentParameter(1, "Style", "background-color:var(--mud-palette-primary);");
        builder.AddComponentParameter(2, "DarkBackground", true);
        // The high z-index puts the pause overlay above everything. With AutoClose off, a click
        // does not hide it; only TooglePauseOverlay (Shift+P) does.
        builder.AddComponentParameter(3, "ZIndex", 9999);
        builder.AddComponentParameter(4, "AutoClose", false);
        builder.AddComponentParameter(5, "Visible", PauseOverlayVisible);
        builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => PauseOverlayVisible = value));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildPauseOverlay);
        builder.CloseComponent();

        builder.OpenComponent<MudAppBar>(8);
        builder.AddComponentParameter(9, "Elevation", 0);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)BuildAppBar);
        builder.CloseComponent();

        // Mini navigation drawer that widens on hover. Its elevation and colour follow the
        // modern-theme flag, and its open state is the shared _drawerOpen field, which
        // DrawerToggle and OnHelpHighlightRequested also change.
        builder.OpenComponent<MudDrawer>(11);
        builder.AddComponentParameter(12, "ClipMode", DrawerClipMode.Always);
        builder.AddComponentParameter(13, "Variant", DrawerVariant.Mini);
        builder.AddComponentParameter(14, "OpenMiniOnHover", true);
        builder.AddComponentParameter(15, "Elevation", appState.IsModernTheme ? 0 : 1);
        builder.AddComponentParameter(16, "Color", appState.IsModernTheme ? Color.Default : Color.Primary);
        builder.AddComponentParameter(17, "Open", _drawerOpen);
        builder.AddComponentParameter(18, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => _drawerOpen = value));
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(drawer =>
            AddHelpBubble(drawer, 0, "hovedmenu", "Sidemenuen", bubble =>
            {
                bubble.OpenComponent<NavMenu>(0);
                // Kept so UpdateState and OnProjectChanged can refresh the menu directly.
                bubble.AddComponentReferenceCapture(1, value => navMenu = (NavMenu)value);
                bubble.CloseComponent();
            })));
        builder.CloseComponent();

        // PAGE Content
        builder.OpenComponent<MudMainContent>(20);
        builder.AddAttribute(21, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();

        // Always-open bottom strip that shows whatever pages put into the LcShell.BottomRow
        // section. Its height comes from the CSS variable defined just below.
        builder.OpenComponent<MudDrawer>(22);
        builder.AddComponentParameter(23, "Open", true);
        builder.AddComponentParameter(24, "Variant", DrawerVariant.Responsive);
        builder.AddComponentParameter(25, "Anchor", Anchor.Bottom);
        builder.AddComponentParameter(26, "Style", "height:var(--lcc-bottomrow-height);z-index:1350;background-color:var(--mud-palette-surface);");
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(drawer =>
        {
            drawer.OpenComponent<SectionOutlet>(0);
            drawer.AddComponentParameter(1, "SectionId", LcShell.BottomRow);
            drawer.CloseComponent();
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(28, @"<style>
            /* Bundrækkens højde — sat ét sted, fordi to komponenter regner efter den:
               bunddraweren ovenfor og venstremenuens højde (se NavMenu.razor). */
            :root {
                --lcc-bottomrow-height: 47px;
            }

            /* Hjælpen skal også kunne åbnes fra en dialog. MudBlazor lægger en drawer
               på 1100 og en dialog på 1400, så panelet ville ellers glide op BAG
               dialogen, og hjælpeknappen i fx rækkedetaljer så ud til ikke at virke. */
            .norrilor-drawer {
                z-index: 1450;
            }

            /* Men så dækker panelet til gengæld dialogen — og netop de knapper,
               hjælpen taler om og markerer. Dialogen rykker derfor med, som panelet
               i forvejen skubber sideindholdet: beholderen er fixed og fylder hele
               bredden, så vi trækker panelets bredde fra, og dialogen centrerer sig
               i det, der er tilbage. Bredden er NorriLors standard for panelet
               (HelpOptions.DrawerWidth), som appen ikke overskriver. */
            body:has(.norrilor-drawer.mud-drawer--open) .mud-dialog-container {
                width: calc(100% - 440px);
                transition: width .2s ease;
            }
        </style>

        ");

        // Panelet for hjælp
        builder.OpenComponent<HelpPanel>(29);
        builder.CloseComponent();

        builder.OpenComponent<ProjectSnapshotHost>(30);
        // Kept so SetCulture can flush the live snapshot before a reloading culture switch.
        builder.AddComponentReferenceCapture(31, value => snapshotHost = (ProjectSnapshotHost)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Contents of the pause overlay: a large fixed heading and a text field that starts out
    /// showing description. Text is passed one way only, so typing in the field does not change
    /// description.
    /// </summary>
    private void BuildPauseOverlay(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column align-center justify-center");
        builder.AddAttribute(2, "style", "height: 100%;");

        builder.OpenComponent<MudText>(3);
        builder.AddComponentParameter(4, "Class", "text-center ma-4");
        builder.AddComponentParameter(5, "Style", "font-size:5rem;font-weight:bold;color:white;");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(0, "LCCbyg 4.0")));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(7);
        builder.AddComponentParameter(8, "Style", "font-size:3rem;font-weight:bold;color:white;width:70vw;");
        builder.AddComponentParameter(9, "Class", "ma-4 pa-4 text-centered");
        builder.AddComponentParameter(10, "Text", description);
        builder.AddComponentParameter(11, "Variant", Variant.Text);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// App bar contents from left to right: drawer toggle, file menu, back/forward/up buttons,
    /// breadcrumb, then a spacer pushing undo/redo, theme, language, dark mode and help to the
    /// right. Each wrapper opens its own region, so inner sequence numbers never collide with the
    /// bar's.
    /// </summary>
    private void BuildAppBar(RenderTreeBuilder builder)
    {
        AddTooltip(builder, 0, tooltipLocalizer["HideAndShowMainMenu"], null, tip =>
        {
            tip.OpenComponent<MudIconButton>(0);
            tip.AddComponentParameter(1, "Icon", "<path d=\"M0,0h24v24H0V0z\" fill=\"none\"/><path d=\"M3,18h13v-2H3V18z M3,13h10v-2H3V13z M3,6v2h13V6H3z M21,15.59L17.42,12L21,8.41L19.59,7l-5,5l5,5L21,15.59z\"/>");
            tip.AddComponentParameter(2, "Color", Color.Secondary);
            tip.AddComponentParameter(3, "Edge", Edge.Start);
            tip.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => DrawerToggle()));
            tip.CloseComponent();
        });

        // A bubble with only an id and title and no child content. It marks the file menu next to
        // it rather than wrapping it.
        AddHelpBubble(builder, 1, "fil-menu", "Menuen", null);

        builder.OpenComponent<MudMenu>(2);
        builder.AddComponentParameter(3, "Dense", true);
        builder.AddComponentParameter(4, "AnchorOrigin", Origin.BottomLeft);
        builder.AddComponentParameter(5, "TransformOrigin", Origin.TopLeft);
        // The activator receives the MenuContext. The button's click calls context.ToggleAsync,
        // which opens or closes the menu whose items BuildFileMenu supplies.
        builder.AddAttribute(6, "ActivatorContent", (RenderFragment<MenuContext>)(context => activator =>
        {
            activator.OpenComponent<MudButton>(0);
            activator.AddComponentParameter(1, "StartIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 18h18v-2H3v2zm0-5h18v-2H3v2zm0-7v2h18V6H3z\"/>");
            activator.AddComponentParameter(2, "Color", Color.Tertiary);
            activator.AddAttribute(3, "ChildContent", (RenderFragment)(label => label.AddContent(0, localizer["Menu"].Value)));
            activator.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, context.ToggleAsync));
            activator.CloseComponent();
        }));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildFileMenu);
        builder.CloseComponent();

        AddHelpBubble(builder, 8, "navigation-pile", "Frem, tilbage og op", bubble =>
        {
            // When there is nothing to go back to, the same flag disables both the button and its
            // tooltip. The tooltip text is recomputed on every render from GoBackToolTipText.
            AddTooltip(bubble, 0, GoBackToolTipText, appNavigationService.CantGoBack, tip =>
            {
                tip.OpenComponent<MudIconButton>(0);
                tip.AddComponentParameter(1, "Disabled", appNavigationService.CantGoBack);
                tip.AddComponentParameter(2, "Size", Size.Large);
                tip.AddComponentParameter(3, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M2,12c0,5.52,4.48,10,10,10c5.52,0,10-4.48,10-10S17.52,2,12,2C6.48,2,2,6.48,2,12z M20,12c0,4.42-3.58,8-8,8 c-4.42,0-8-3.58-8-8s3.58-8,8-8C16.42,4,20,7.58,20,12z M8,12l4-4l1.41,1.41L11.83,11H16v2h-4.17l1.59,1.59L12,16L8,12z\"/></g>");
                tip.AddComponentParameter(4, "Color", Color.Secondary);
                tip.AddComponentParameter(5, "Edge", Edge.Start);
                tip.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => appNavigationService.GoBack(navigationManager)));
                tip.CloseComponent();
            });

            AddTooltip(bubble, 1, GoForwardToolTipText, appNavigationService.CantGoForward, tip =>
            {
                tip.OpenComponent<MudIconButton>(0);
                tip.AddComponentParameter(1, "Disabled", appNavigationService.CantGoForward);
                tip.AddComponentParameter(2, "Size", Size.Large);
                tip.AddComponentParameter(3, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M22,12c0-5.52-4.48-10-10-10C6.48,2,2,6.48,2,12s4.48,10,10,10C17.52,22,22,17.52,22,12z M4,12c0-4.42,3.58-8,8-8 c4.42,0,8,3.58,8,8s-3.58,8-8,8C7.58,20,4,16.42,4,12z M16,12l-4,4l-1.41-1.41L12.17,13H8v-2h4.17l-1.59-1.59L12,8L16,12z\"/></g>");
                tip.AddComponentParameter(4, "Color", Color.Secondary);
                tip.AddComponentParameter(5, "Edge", Edge.Start);
                tip.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => appNavigationService.GoForward(navigationManager)));
                tip.CloseComponent();
            });

            // Unlike back and forward, the up button is left out entirely rather than disabled
            // when there is no upward target.
            if (!appNavigationService.CantGoUp)
            {
                AddTooltip(bubble, 2, GoUpToolTipText, null, tip =>
                {
                    tip.OpenComponent<MudIconButton>(0);
                    tip.AddComponentParameter(1, "Size", Size.Large);
                    tip.AddComponentParameter(2, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M12,20c-4.41,0-8-3.59-8-8s3.59-8,8-8s8,3.59,8,8S16.41,20,12,20 M12,22c5.52,0,10-4.48,10-10c0-5.52-4.48-10-10-10 C6.48,2,2,6.48,2,12C2,17.52,6.48,22,12,22L12,22z M11,12l0,4h2l0-4h3l-4-4l-4,4H11z\"/></g>");
                    tip.AddComponentParameter(3, "Color", Color.Secondary);
                    tip.AddComponentParameter(4, "Edge", Edge.Start);
                    tip.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => appNavigationService.GoUp(navigationManager)));
                    tip.CloseComponent();
                });
            }
        });

        AddHelpBubble(builder, 9, "broedkrumme", "Hvor er du?", BuildBreadcrumb);

        builder.OpenComponent<MudSpacer>(10);
        builder.CloseComponent();

        AddHelpBubble(builder, 11, "fortryd-gendan", "Fortryd og gendan", bubble =>
        {
            bubble.OpenComponent<UndoRedoBar>(0);
            // After an undo or redo the bar invokes UpdateState, which refreshes the shell and the
            // nav menu.
            bubble.AddComponentParameter(1, "OnStateUpdated", EventCallback.Factory.Create(this, UpdateState));
            bubble.AddComponentReferenceCapture(2, value => UndoRedo = (UndoRedoBar)value);
            bubble.CloseComponent();
        });

        AddTooltip(builder, 12, tooltipLocalizer["SelectTheme"], null, tip =>
            AddHelpBubble(tip, 0, "Tema", null, bubble =>
            {
                bubble.OpenComponent<ThemeSelector>(0);
                bubble.CloseComponent();
            }));

        AddTooltip(builder, 13, tooltipLocalizer["SelectLanguage"], null, tip =>
            AddHelpBubble(tip, 0, "Sprog", null, bubble =>
            {
                bubble.OpenComponent<LanguageSelector>(0);
                // Disabled while _cultureSwitching is true. It starts true and is only cleared by
                // ReleaseCultureLockAsync, so the selector stays locked right after startup and
                // during a reloading switch.
                bubble.AddComponentParameter(1, "Value", _culture);
                bubble.AddComponentParameter(2, "Disabled", _cultureSwitching);
                bubble.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, SetCulture));
                bubble.CloseComponent();
            }));

        AddTooltip(builder, 14, tooltipLocalizer["ToggleDarkMode"], null, tip =>
            AddHelpBubble(tip, 0, "DarkMode", null, bubble =>
            {
                bubble.OpenComponent<MudIconButton>(0);
                bubble.AddComponentParameter(1, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 21c0 .55.45 1 1 1h4c.55 0 1-.45 1-1v-1H9v1zm3-19C8.14 2 5 5.14 5 9c0 2.38 1.19 4.47 3 5.74V17c0 .55.45 1 1 1h6c.55 0 1-.45 1-1v-2.26c1.81-1.27 3-3.36 3-5.74 0-3.86-3.14-7-7-7zm2.85 11.1l-.85.6V16h-4v-2.3l-.85-.6C7.8 12.16 7 10.63 7 9c0-2.76 2.24-5 5-5s5 2.24 5 5c0 1.63-.8 3.16-2.15 4.1z\"/>");
                bubble.AddComponentParameter(2, "Color", Color.Secondary);
                // Re-rendering after the toggle comes through the ThemeChanged event, handled by
                // OnThemeChanged.
                bubble.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => appState.ToggleDarkModeAsync()));
                bubble.CloseComponent();
            }));

        AddTooltip(builder, 15, tooltipLocalizer["ToggleHelpOverlay"], null, tip =>
            AddHelpBubble(tip, 0, "hjaelp", null, bubble =>
            {
                bubble.OpenComponent<MudIconButton>(0);
                bubble.AddComponentParameter(1, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 17h-2v-2h2v2zm2.07-7.75l-.9.92C13.45 12.9 13 13.5 13 15h-2v-.5c0-1.1.45-2.1 1.17-2.83l1.24-1.26c.37-.36.59-.86.59-1.41 0-1.1-.9-2-2-2s-2 .9-2 2H8c0-2.21 1.79-4 4-4s4 1.79 4 4c0 .88-.36 1.68-.93 2.25z\"/>");
                bubble.AddComponentParameter(2, "Color", Color.Secondary);
                // Same action as F1: closes the help panel when it is open, otherwise opens its
                // table of contents.
                bubble.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleHelp));
                bubble.CloseComponent();
            }));
    }

    /// <summary>
    /// File menu items. "New instance" and its divider appear only when the app commands allow
    /// another instance. Save is disabled when there is no project or when it is not dirty; Save As
    /// is disabled only without a project. For example, a freshly opened, unchanged project gives
    /// Save disabled and Save As enabled.
    /// </summary>
    private void BuildFileMenu(RenderTreeBuilder builder)
    {
        if (appCommands.CanOpenNewInstance)
        {
            AddMenuItem(builder, 0, localizer["Menu_File_NewInstance"], null, EventCallback.Factory.Create<MouseEventArgs>(this, NewAppInstance));
            builder.OpenComponent<MudDivider>(1);
            builder.CloseComponent();
        }

        AddMenuItem(builder, 2, localizer["Menu_File_OpenFile"], null, EventCallback.Factory.Create<MouseEventArgs>(this, OpenProject));
        AddMenuItem(builder, 3, localizer["Menu_File_SaveProject"], !projectService.HasProject || !projectService.Project.ProjectDirty, EventCallback.Factory.Create<MouseEventArgs>(this, SaveProject));
        AddMenuItem(builder, 4, localizer["Menu_File_SaveProjectAs"], !projectService.HasProject, EventCallback.Factory.Create<MouseEventArgs>(this, SaveProjectAs));

        builder.OpenComponent<MudDivider>(5);
        builder.CloseComponent();

        // Licences and About go through app-level ShowHelp messages, which OnAppStateMessage turns
        // into ShowHelp(topic).
        AddMenuItem(builder, 6, localizer["Menu_Licences"], null, EventCallback.Factory.Create<MouseEventArgs>(this, ShowLicences));
        AddMenuItem(builder, 7, localizer["Menu_About"], null, EventCallback.Factory.Create<MouseEventArgs>(this, ShowAbout));

        builder.OpenComponent<MudDivider>(8);
        builder.CloseComponent();

        builder.OpenComponent<RecentFilesMenu>(9);
        builder.CloseComponent();
    }

    /// <summary>
    /// Chooses the breadcrumb from the current path. "alternative/{id}" shows the selected
    /// version's label. "alternative/{id}/group/{id}" shows that label as a link, the separator,
    /// then the selected node's label. "alternatives" shows the friendly location followed by the
    /// version count, e.g. "(3)". Any other path shows only the friendly location.
    /// </summary>
    private void BuildBreadcrumb(RenderTreeBuilder builder)
    {
        // The base-relative path has no leading slash, which is why the checks below test
        // "alternative/" and "alternatives" without one.
        var relUri = navigationManager.ToBaseRelativePath(navigationManager.Uri).ToString();

        string friendlycount = "";
        var IsAlternativeMode = relUri.StartsWith("alternative/", StringComparison.OrdinalIgnoreCase);

        var IsGroupMode = IsAlternativeMode && relUri.Contains("/group/", StringComparison.OrdinalIgnoreCase);

        // With no project, the null-conditional chain yields null, which interpolates to an empty
        // string, so no count is shown.
        if (relUri == "alternatives") friendlycount = $"{(projectService.Project?.Versions.Children.Count())}";

        if (IsAlternativeMode && projectService.SelectedVersion != null)
        {
            if (IsGroupMode == false)
            {
                AddHeading(builder, 0, null, projectService.SelectedVersion.Label);
            }
            else
            {
                builder.OpenComponent<MudLink>(1);
                builder.AddComponentParameter(2, "Href", SolvaVel.Services.ProjectRoutes.Alternative(projectService.SelectedVersion));
                builder.AddComponentParameter(3, "Typo", Typo.h5);
                builder.AddComponentParameter(4, "Underline", Underline.Hover);
                builder.AddComponentParameter(5, "Style", "color: var(--mud-palette-text-primary)");
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(link => link.AddContent(0, projectService.SelectedVersion.Label)));
                builder.CloseComponent();

                AddHeading(builder, 7, "ml-4 mr-4", BREADCRUMBSEPERATOR);
            }
        }

        // Runs whether or not the version branch above ran. The null-conditional check skips the
        // node label when there is no selected version or node.
        if (IsGroupMode)
        {
            if (projectService.SelectedVersion?.SelectedNode != null)
            {
                AddHeading(builder, 8, null, projectService.SelectedVersion.SelectedNode.Label);
            }
        }

        // Outside alternative routes, the friendly location and the optional count from the
        // "alternatives" case are shown instead.
        if (IsAlternativeMode == false)
        {
            AddHeading(builder, 9, "ml-4 mr-4", appNavigationService.FriendlyLocation);
            if (string.IsNullOrEmpty(friendlycount) == false)
            {
                AddHeading(builder, 10, "ml-2", $"({friendlycount})");
            }
        }
    }

    /// <summary>
    /// Page area: a restore offer above a keyed ErrorBoundary that wraps the routed Body.
    /// </summary>
    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.ExtraLarge);
        builder.AddComponentParameter(2, "Class", "my-1 pt-2 mb-14 Tertiary");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(container =>
        {
            // Offers to resume an interrupted session. Sits above the error
            // boundary on purpose: it must work precisely when the page under it
            // failed, so it cannot live inside that page.
            container.OpenComponent<ProjectRestoreOffer>(0);
            container.CloseComponent();

            // Trick for forcing the reload of the body
            // https://github.com/dotnet/aspnetcore/issues/8569
            container.OpenComponent<ErrorBoundary>(1);
            container.AddAttribute(2, "ChildContent", (RenderFragment)(page => page.AddContent(0, Body)));
            container.AddAttribute(3, "ErrorContent", (RenderFragment<Exception>)BuildErrorContent);
            // Keying the boundary on _openProject means that when OnProjectChanged replaces the
            // object, the boundary and the page inside it are torn down and created anew, which
            // also clears any caught error.
            container.SetKey(_openProject);
            // Stores the boundary so the error view's continue button can call Recover on it.
            container.AddComponentReferenceCapture(4, value => errorBoundary = (ErrorBoundary)value);
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Error view for the boundary: a title, the full exception text and a continue button.
    /// LogAndDescribe runs while this fragment renders, so the log entry is written as part of
    /// showing the error.
    /// </summary>
    private RenderFragment BuildErrorContent(Exception exception) => builder =>
    {
        builder.OpenComponent<MudAlert>(0);
        builder.AddComponentParameter(1, "Severity", Severity.Error);
        builder.AddComponentParameter(2, "Class", "ma-4");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(alert =>
        {
            alert.OpenComponent<MudText>(0);
            alert.AddComponentParameter(1, "Typo", Typo.h6);
            alert.AddAttribute(2, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Uventet fejl (WS7 diagnostics)")));
            alert.CloseComponent();

            alert.OpenElement(3, "pre");
            alert.AddAttribute(4, "style", "white-space:pre-wrap;font-size:0.75rem;");
            alert.AddContent(5, LogAndDescribe(exception));
            alert.CloseElement();

            alert.OpenComponent<MudButton>(6);
            alert.AddComponentParameter(7, "Variant", Variant.Filled);
            alert.AddComponentParameter(8, "Color", Color.Primary);
            // Recover clears the boundary's error state and renders its child content again.
            alert.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => errorBoundary?.Recover()));
            alert.AddAttribute(10, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "Fortsæt")));
            alert.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Wraps content in a MudTooltip inside its own region, so the caller's sequence number keeps
    /// the inner 0–4 numbering apart. A null disabled leaves the Disabled parameter unset. The
    /// delay is read from app state each render and cast to double for the tooltip.
    /// </summary>
    private void AddTooltip(RenderTreeBuilder builder, int sequence, string text, bool? disabled, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", text);
        builder.AddComponentParameter(2, "Delay", (double)appState.TootltipDelay);
        if (disabled.HasValue) builder.AddComponentParameter(3, "Disabled", disabled.Value);
        builder.AddAttribute(4, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps optional content in a HelpBubble identified by id, inside its own region. A null title
    /// or content leaves that parameter unset, giving a bare marker bubble.
    /// </summary>
    private static void AddHelpBubble(RenderTreeBuilder builder, int sequence, string id, string? title, RenderFragment? content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<HelpBubble>(0);
        builder.AddComponentParameter(1, "Id", id);
        if (title != null) builder.AddComponentParameter(2, "Title", title);
        if (content != null) builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Adds a menu item inside its own region. A null disabled leaves the parameter unset, so the
    /// item keeps its default enabled state.
    /// </summary>
    private static void AddMenuItem(RenderTreeBuilder builder, int sequence, string text, bool? disabled, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudMenuItem>(0);
        if (disabled.HasValue) builder.AddComponentParameter(1, "Disabled", disabled.Value);
        builder.AddComponentParameter(2, "OnClick", onClick);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(label => label.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Adds h5 text in the primary text colour. A null cssClass leaves Class unset.
    /// </summary>
    private static void AddHeading(RenderTreeBuilder builder, int sequence, string? cssClass, string? text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        if (cssClass != null) builder.AddComponentParameter(1, "Class", cssClass);
        builder.AddComponentParameter(2, "Typo", Typo.h5);
        builder.AddComponentParameter(3, "Style", "color: var(--mud-palette-text-primary)");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    #endregion C O N T E N T

    /// <summary>
    /// Started in OnInitialized so the search is warmed up before first use.
    /// </summary>
    [Inject] private SolvaVel.Services.LibrarySearchReadiness searchReadiness { get; set; } = null!;
    [Inject] private SolvaVel.Services.ProjectStateService projectState { get; set; } = null!;
    [Inject] private HelpState norriLor { get; set; } = null!;
    [Inject] private AppNavigationService appNavigationService { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IAppCommands appCommands { get; set; } = null!;
    [Inject] private LcProjectService projectService { get; set; } = null!;

    /// <summary>
    /// Used only for its identity as the ErrorBoundary key. Each new object counts as a new key.
    /// </summary>
    object _openProject = new object();

    /// <summary>
    /// Opens a given help topic in the help panel and re-renders. It is reached through ShowHelp
    /// app messages, e.g. "licences" or "about".
    /// </summary>
    void ShowHelp(string topic)
        {
            norriLor.OpenDocument(topic);
            StateHasChanged();
        }

        /// <summary>
        /// Used by F1 (through the parameterless ShowHelp) and by the app bar's help button.
        /// </summary>
        void ToggleHelp()
        {
            if (norriLor.PanelOpen) norriLor.ClosePanel();
            else norriLor.OpenToc();
        }

        /// <summary>
        /// Opens the side menu when the help highlights the main menu or one of its items.
        /// </summary>
        private void OnHelpHighlightRequested(string anchor)
        {
            // Reacts to the NavMenu bubble id "hovedmenu" and to any anchor starting with "nav-".
            // This handler only ever opens the drawer, never closes it.
            if (anchor == "hovedmenu"
                || anchor.StartsWith("nav-", StringComparison.Ordinal))
            {
                // InvokeAsync routes the re-render through the component's dispatcher, whatever
                // thread raised the event.
                if (!_drawerOpen) { _drawerOpen = true; InvokeAsync(StateHasChanged); }
            }
        }


    /// <summary>
    /// Shared by the drawer's Open binding, DrawerToggle and OnHelpHighlightRequested. The drawer
    /// starts open.
    /// </summary>
    bool _drawerOpen = true;

    /// <summary>
    /// Replaced in OnInitialized by the normalized current UI culture. It also serves as the
    /// MudLayout key and the language selector's value.
    /// </summary>
    string _culture = "da-DK";       // aktiv kultur
    bool   _cultureSwitching = true; // klemmer rullen, indtil skiftet er helt pålagt

    /// <summary>
    /// Kulturlåsen udløses efter første render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the first render starts the lock release, so the culture selector unlocks exactly
        // once after startup.
        if (firstRender)
            await ReleaseCultureLockAsync();
    }

    /// <summary>
    /// A null path is ignored. Otherwise the app navigates back to the root.
    /// </summary>
    private void OnProjectFileSelected(string path)
    {
        if (path != null)
            appNavigationService.NavigateTo(navigationManager, "/", true);
    }


    /// <summary>
    /// Records the new page in the navigation history and re-renders, so the breadcrumb, tooltips
    /// and back/forward/up buttons reflect it. OnInitialized also calls it with nulls to record the
    /// starting page; the arguments are unused.
    /// </summary>
    private void LocationChanged(object? sender, LocationChangedEventArgs e)
    {
        appNavigationService.AddPageToHistory(navigationManager);
        StateHasChanged();
    }

    /// <summary>
    /// A theme change re-renders the layout. Project state is untouched.
    /// </summary>
    private void OnThemeChanged()
    {
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Undoes the subscriptions made in OnInitialized and in ResubscribeCalculationCompleted, then
    /// disposes the update helper and the hotkey bindings.
    /// </summary>
    public void Dispose()
    {
        navigationManager.LocationChanged -= LocationChanged;
        norriLor.HighlightRequested -= OnHelpHighlightRequested;

        projectState.ProjectChanged -= ResubscribeCalculationCompleted;
        projectState.ProjectChanged -= OnProjectChanged;
        if (_subscribedScheduler != null) _subscribedScheduler.CalculationCompleted -= OnCalculationCompleted;

        appState.OnMessage -= OnAppStateMessage;
        appState.ThemeChanged -= OnThemeChanged;

        _debouncedUpdater?.Dispose();

        hotKeysContext?.Dispose();
    }

    #region operational state



    /// <summary>
    /// Seeds the text shown in the pause overlay's field.
    /// </summary>
    public MainLayout()
    {
        description = "product-site.example";
    }


    /// <summary>
    /// Set by a reference capture when the undo/redo bar renders in the app bar.
    /// </summary>
    public UndoRedoBar UndoRedo;


    /// <summary>
    /// Hande messages from the AppState
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private void OnAppStateMessage(object sender, AppMessageEventArgs args)
    {



        // RequestUpdate is handed to _debouncedUpdater rather than re-rendering directly. Error,
        // Info, Success and Warning map to the snackbar severity of the same name. ShowHelp treats
        // the message as a help topic. Any other type shows a Normal snackbar.
        switch (args.Type)
        {
            case AppMessageType.RequestUpdate:
                _debouncedUpdater?.RequestUpdate();
                break;
            case AppMessageType.Error:
                Snackbar.Add(args.Message, Severity.Error);
                break;
            case AppMessageType.Info:
                Snackbar.Add(args.Message, Severity.Info);
                break;
            case AppMessageType.Success:
                Snackbar.Add(args.Message, Severity.Success);
                break;
            case AppMessageType.Warning:
                Snackbar.Add(args.Message, Severity.Warning);
                break;
            case AppMessageType.ShowHelp:
                ShowHelp(args.Message);
                break;
            default:
                Snackbar.Add(args.Message, Severity.Normal);
                break;
        }




    }


    const bool ShowRawUrlInAppBar = false;

    /// <summary>
    /// Text under the busy spinner. It is set by ShowBuzyOverlay and cleared by HideBuzyOverlay.
    /// </summary>
    public string OverlayText { get; set; }


    bool _buzyOverlayVisible = false;
    bool PauseOverlayVisible { get; set; } = false;
    /// <summary>
    /// The setter re-renders only when the value actually changes, so setting it to its current
    /// value costs nothing.
    /// </summary>
    bool BuzyOverlayVisible
        {
            get => _buzyOverlayVisible;
            set
            {
                var redraw = _buzyOverlayVisible != value;
                _buzyOverlayVisible = value;
                if (redraw) StateHasChanged();
            }
        }



        /// <summary>
        /// Stores the text first, then shows the overlay. The final StateHasChanged covers the case
        /// where the overlay was already visible and only the text changed, in which case the
        /// setter does not re-render.
        /// </summary>
        public void ShowBuzyOverlay(string overlayText)
        {
            OverlayText = overlayText;
            BuzyOverlayVisible = true;
            StateHasChanged();
        }


        /// <summary>
        /// Clears the text and hides the overlay, re-rendering once more in case it was already
        /// hidden.
        /// </summary>
        public void HideBuzyOverlay()
        {
            OverlayText = null;
            BuzyOverlayVisible = false;
            StateHasChanged();
        }

    /// <summary>
    /// Bound to Shift+P. This is the only way to hide the pause overlay, since it does not
    /// auto-close.
    /// </summary>
    private void TooglePauseOverlay()
    {
        PauseOverlayVisible = !PauseOverlayVisible;
    }

    /// <summary>
    /// "_openProject" is an object that is renewed every time a new project is
    /// opened, so the containing window is re-initialized
    /// </summary>
    void OnProjectChanged()
    {
        // Dispatched through InvokeAsync because the event is raised by the project state service.
        // The fresh object changes the ErrorBoundary key, so the page body is rebuilt for the new
        // project, and the nav menu is refreshed if it has been captured.
        InvokeAsync(() => {

            _openProject = new object();
            StateHasChanged();
            navMenu?.UpdateState();


        });


    }


    #endregion operational state

    #region USER INTERFACE


    [Inject] AlvaNor.Services.ConverterService converters { get; set; }
    [Inject] IDialogService DialogService { get; set; }




    #endregion USER INTERFACE

    #region Update control




    /// <summary>
    /// Re-renders the shell and asks the nav menu to refresh. It is used after undo/redo, after
    /// OpenProject and, through InvokeAsync, after each completed calculation.
    /// </summary>
    public void UpdateState()
    {
        StateHasChanged();
        navMenu.UpdateState();
    }
    #endregion Update control




    /// <summary>
    /// Turns a navigation target into a localized place name for the tooltips. GUID segments are
    /// removed, then known shapes are mapped to resource keys. For example,
    /// "alternative/{guid}/group/{guid}" becomes "alternative/group", which maps to "groups". A
    /// path containing "chart" becomes "Charts" before the table and dashboard checks run.
    /// </summary>
    private string CleanUpGoUri(string gouri)
    {

        if (string.IsNullOrEmpty(gouri)) gouri = "Projects";
        // Empty segments survive the split and join, so "/alternatives" stays "/alternatives".
        // That is why the comparison below keeps the leading slash.
        gouri = string.Join('/', gouri.Split('/').Where(p => Guid.TryParse(p, out _) == false));
        if (gouri.Equals("alternative", StringComparison.OrdinalIgnoreCase)) gouri = "groups";
        if (gouri.Equals("alternative/group", StringComparison.OrdinalIgnoreCase)) gouri = "groups";
        if (gouri.Equals("/alternatives", StringComparison.OrdinalIgnoreCase)) gouri = "alternatives";
        if (gouri.Equals("/", StringComparison.OrdinalIgnoreCase)) gouri = "Projects";
        // Catches paths made only of GUIDs, which become empty after the filter.
        if (string.IsNullOrEmpty(gouri)) gouri = "Projects";
        if (gouri.Contains("chart", StringComparison.OrdinalIgnoreCase)) gouri = "Charts";
        if (gouri.Contains("table", StringComparison.OrdinalIgnoreCase)) gouri = "Tables";
        if (gouri.Contains("dashboard", StringComparison.OrdinalIgnoreCase)) gouri = "Dashboards";


        return localizer[gouri];
    }

    #region HotKeys
    [Inject] HotKeys HotKeys { get; set; } = null!;

    /// <summary>
    /// No explicit re-render is needed here: the button's EventCallback is created with this
    /// component as receiver, so the component re-renders after the handler runs.
    /// </summary>
    void DrawerToggle()
        {
            _drawerOpen = !_drawerOpen;
        }

    /// <summary>
    /// Rebuilt by SetCulture because the key descriptions are localized. It is disposed in Dispose.
    /// </summary>
    HotKeysContext? hotKeysContext;

    string description;

    /// <summary>
    /// Created in OnInitialized with this component's StateHasChanged and InvokeAsync.
    /// </summary>
    private DebouncedStateUpdater? _debouncedUpdater;

    /// <summary>
    /// The order here matters. The update helper exists before OnMessage is subscribed, so
    /// RequestUpdate messages find it. The scheduler subscription is made once for any project
    /// already loaded and registered ahead of OnProjectChanged, so on a project change it moves to
    /// the new scheduler before the key is renewed. LocationChanged is called last to seed the
    /// navigation history.
    /// </summary>
    protected override void OnInitialized()
    {
        base.OnInitialized();

        // Opvarmer søgetilgangen i baggrunden, så første forespørgsel ikke betaler byggeomkostningen.
        searchReadiness.EnsureStarted();

        _debouncedUpdater = new DebouncedStateUpdater(StateHasChanged, InvokeAsync);

        navigationManager.LocationChanged += LocationChanged;
        norriLor.HighlightRequested += OnHelpHighlightRequested;
        appState.OnMessage += OnAppStateMessage;
        appState.ThemeChanged += OnThemeChanged;
        appState.ProjectFileSelectedCallback += OnProjectFileSelected;

        projectState.ProjectChanged += ResubscribeCalculationCompleted;
        ResubscribeCalculationCompleted();
        projectState.ProjectChanged += OnProjectChanged;

        hotKeysContext = BuildHotKeys();

        _culture = AlvaNor.Services.LccCulture.Normalize(AlvaNor.Services.LccCulture.UiCulture.Name);

        LocationChanged(null, null);



    }

    [Inject] IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; } = null!;


    /// <summary>
    /// Remembers the scheduler that was actually subscribed, so the handler can be removed from it
    /// even after projectService.Project has been replaced.
    /// </summary>
    private LcModel.IRecalcScheduler? _subscribedScheduler;

    /// <summary>Resubscribes so exchanging the project (restore, open, new) keeps the refresh going.</summary>
    private void ResubscribeCalculationCompleted()
    {
        // Leaves the old scheduler, then joins the current project's scheduler. With no project
        // the field becomes null and nothing is subscribed.
        if (_subscribedScheduler != null) _subscribedScheduler.CalculationCompleted -= OnCalculationCompleted;
        _subscribedScheduler = projectService.Project?.RecalcScheduler;
        if (_subscribedScheduler != null) _subscribedScheduler.CalculationCompleted += OnCalculationCompleted;
    }

    /// <summary>
    /// The recalc scheduler calls this when a calculation has completed.
    /// Dispatch onto the UI thread and refresh the shell.
    /// </summary>
    private void OnCalculationCompleted()
    {
        // Completion may be signalled from outside the dispatcher, so UpdateState is marshalled
        // through InvokeAsync.
        InvokeAsync(UpdateState);
    }



        /// <summary>
        /// Registers Shift+P (pause), Ctrl+N (new instance), F1 (help), Ctrl+S (save) and Ctrl+O
        /// (open). The exclude flags make the keys inactive while focus is in text inputs, non-text
        /// inputs or text areas. Descriptions come from the localizer, which is why SetCulture
        /// rebuilds this context.
        /// </summary>
        private HotKeysContext BuildHotKeys()
        {
        var exclude = Exclude.InputText | Exclude.InputNonText | Exclude.TextArea;

        return HotKeys.CreateContext()

        .Add(ModCode.Shift, Code.P, TooglePauseOverlay, localizer["Toggle"], exclude)
        .Add(ModCode.Ctrl, Code.N, NewAppInstance, localizer["Menu_File_NewInstance"], exclude)
            .Add(ModCode.None, Code.F1, ShowHelp, localizer["Help"], exclude)
            .Add(ModCode.Ctrl, Code.S, SaveProject, localizer["SaveProject"], exclude)
            .Add(ModCode.Ctrl, Code.O, OpenProject, localizer["OpenProject"], exclude);

        }


    /// <summary>
    /// Parameterless overload used by the F1 hotkey. It toggles the panel rather than opening a
    /// topic.
    /// </summary>
    private void ShowHelp()
        {
            ToggleHelp();
        }
        #endregion


    #region Operation

    /// <summary>
    /// Opens another project through the shared app commands.
    /// </summary>
    private async Task OpenProject()
    {
        // The shell and nav menu are refreshed once the open command has finished.
        await appCommands.OpenProjectAsync();
        UpdateState();
    }

    /// <summary>
    /// Saves the project through the shared app commands.
    /// </summary>
    private async Task SaveProject()
    {
        await appCommands.SaveProjectAsync();
    }

    /// <summary>
    /// Starts a new app instance through the shared app commands.
    /// </summary>
    void NewAppInstance()
    {
        appCommands.NewAppInstance();
    }

    #endregion



    private async Task SaveProjectAs()
    {

        await appCommands.SaveProjectAsAsync();

    }

    [Inject] private ICultureSwitcher cultureSwitcher { get; set; } = null!;

    /// <summary>
    /// Switches the UI culture. Ignored while a switch is in progress or when
    /// the culture is unchanged.
    /// </summary>
    private async Task SetCulture(string culture)
    {
        // Returns early while the lock is held or when the culture is unchanged. If the switcher
        // does not reload the app, the culture is applied in place: storing _culture changes the
        // MudLayout key so the layout rebuilds, and the hotkeys are recreated with translated
        // descriptions.
        if (_cultureSwitching || _culture == culture)
            return;

        if (!cultureSwitcher.ReloadsApp)
        {
            await cultureSwitcher.SwitchAsync(culture);
            _culture = culture;
            if (hotKeysContext != null)
                await hotKeysContext.DisposeAsync();
            hotKeysContext = BuildHotKeys();
            StateHasChanged();
            return;
        }

        // The lock is taken before any await, so a second selection arriving during the awaits
        // below returns at the first check.
        _cultureSwitching = true;
        _culture = culture;

        // Release the keyboard bindings from the element tree that is torn down.
        if (hotKeysContext != null)
        {
            // Unbinds the keys before the element tree they are attached to is torn down by the
            // reload.
            await hotKeysContext.DisposeAsync();
            hotKeysContext = null;
        }

        // Flush the live snapshot before the app reloads.
        if (snapshotHost != null)
            await snapshotHost.FlushAsync();

        // Leaves a marker in sessionStorage before calling SwitchAsync, because in this branch the
        // switch reloads the app.
        await JS.InvokeVoidAsync("sessionStorage.setItem", "lcc_sprogskifte", "1");
        await cultureSwitcher.SwitchAsync(culture);
    }

    private ProjectSnapshotHost? snapshotHost;

    /// <summary>
    /// Keeps the language selector disabled until two seconds after the first render, then unlocks
    /// it and re-renders.
    /// </summary>
    private async Task ReleaseCultureLockAsync()
    {
        await Task.Delay(2000);
        _cultureSwitching = false;
        // InvokeAsync: the delay continues outside Blazor's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    private void ShowLicences()
    {
        // ! use app level messages, because layouts DO NOT HANDLE onshow messages in a normal way
        appState.Message(AppMessageType.ShowHelp, "licences");
    }

    private void ShowAbout()
    {
        // ! use app level messages, because layouts DO NOT HANDLE onshow messages in a normal way
        appState.Message(AppMessageType.ShowHelp, "about");
    }


    /// <summary>
    /// Appends a timestamped entry to a log file in the temp folder and returns the full exception
    /// text for display. Any failure while writing the file is swallowed, so the error view still
    /// renders.
    /// </summary>
    private string LogAndDescribe(Exception exception)
    {
        var text = exception.ToString();
        try
        {
            System.IO.File.AppendAllText(
                System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lccbyg-errors.log"),
                $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {text}{Environment.NewLine}{Environment.NewLine}");
        }
        catch { }
        return text;
    }



    #region Navigation

    [Inject] AppState appState { get; set; }
    [Inject] NavigationManager navigationManager { get; set; }

    #endregion Navigation








    #region FOOTER - nav to nav menu from title bar
    /// <summary>
    /// Captured from the drawer's NavMenu. It stays null until that menu has rendered.
    /// </summary>
    public NavMenu? navMenu;

    /// <summary>
    /// Tooltip for the up button: the localized "GoUpTo" prefix followed by the cleaned target. A
    /// null target becomes "", which CleanUpGoUri maps to "Projects".
    /// </summary>
    string GoUpToolTipText
        {
            get
            {
                var ct = CleanUpGoUri(appNavigationService.GetGoUpUri() ?? "");
                return $"{tooltipLocalizer["GoUpTo"]} {ct}";
            }
        }

        string GoBackToolTipText
        {
            get
            {
                // A null or empty back target is passed straight through, and CleanUpGoUri maps it
                // to "Projects".
                var ct = CleanUpGoUri(appNavigationService.GetGoBackUri());
                return $"{tooltipLocalizer["GoBackTo"]} {ct}";
            }
        }

        string GoForwardToolTipText
        {
            get
            {
                var ct = CleanUpGoUri(appNavigationService.GetGoForwardUri());
                // Same construction as the back tooltip, using the forward target and the
                // "GoFOrwardTo" resource key.
                return $"{tooltipLocalizer["GoFOrwardTo"]} {ct}";
            }
        }



        #endregion

    #region AN OPETION
    /// <summary>
    /// Resource strings for the app bar tooltips and the navigation tooltip prefixes.
    /// </summary>
    [Inject] private IStringLocalizer<TooltipResources> tooltipLocalizer { get; set; }

    #endregion
}
