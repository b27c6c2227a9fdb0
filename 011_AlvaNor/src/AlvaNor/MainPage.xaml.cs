/*
 * Hosts the Blazor UI in a BlazorWebView that can be thrown away and rebuilt at any time: from the
 * constructor, from the reload and show buttons, or when the WebView2 process fails. Each rebuild
 * unhooks the old view's initialization handler, removes it from TheLayout and adds a fresh view
 * rooted at LcComponents.Main. On process failure, AppState.CmdInitialRoute is also set to the
 * navigation service's current location. PromptForClose decides whether quitting may go ahead, and
 * callers then kill the process outright.
 */
using CommunityToolkit.Maui.Storage;
using AlvaNor.Services;
using LcComponents;
using LcModel.Grundlag.Bsmojp;
using LcServices;
using AlvaNor;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.Platform;
using Microsoft.UI.Windowing;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Windows.Input;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using NorriLor;
using Microsoft.Maui.Devices;

namespace AlvaNor
{
    public partial class MainPage : ContentPage
    {
        BlazorWebView _blazorWebView;
        readonly AppState appstate;
        readonly AppNavigationService appNavigationService;
        readonly LcProjectService projectService;

        public ICommand HideWebViewCommand { get; set; }
        public ICommand ShowWebViewCommand { get; set; }
        public IStringLocalizer<AppResources> localizer { get; }

        public MainPage(AppViewModel appViewModel, AppState appstate, AppNavigationService appNavigationService, LcProjectService projectService, IFileSaver fileSaver, IStringLocalizer<AppResources> localizer)
        {
            InitializeComponent();
            CreateOrReplaceBlazorWebView();
            BindingContext = appViewModel;
            this.appstate = appstate;
            this.appNavigationService = appNavigationService;
            this.projectService = projectService;

            this.localizer = localizer;
        }
        /// <summary>
        /// Creates a new BlazorWebView, replacing the current one if any, and adds it to the layout.
        /// </summary>
        void CreateOrReplaceBlazorWebView()
        {
            // Detach old instance if any
            if (_blazorWebView != null)
            {
                // Unhooking before removal stops the discarded view from still running
                // OnBlazorWebViewInitialized.
                _blazorWebView.BlazorWebViewInitialized -= OnBlazorWebViewInitialized;
                TheLayout.Children.Remove(_blazorWebView);
            }

            _blazorWebView = new BlazorWebView
            {
                HostPage = "wwwroot/index.html"
            };

            _blazorWebView.RootComponents.Add(new RootComponent
            {
                Selector = "#app",
                ComponentType = typeof(LcComponents.Main)
            });

            // The handler is attached before the view joins the layout, so it is in place before
            // the view can initialize.
            _blazorWebView.BlazorWebViewInitialized += OnBlazorWebViewInitialized;

            TheLayout.Children.Add(_blazorWebView);
        }

        async void OnBlazorWebViewInitialized(object sender, BlazorWebViewInitializedEventArgs e)
        {
            // The failure handler goes on the native WebView2 control, so a crashed browser
            // process triggers a rebuild of the whole BlazorWebView.
            e.WebView.CoreProcessFailed += WebView2_CoreProcessFailed;

            await e.WebView.EnsureCoreWebView2Async();
        }


        /// <summary>
        /// Exceptions from recovery are written to the console and swallowed, so nothing propagates
        /// back out of the WebView2 event.
        /// </summary>
        private void WebView2_CoreProcessFailed(Microsoft.UI.Xaml.Controls.WebView2 sender,
            Microsoft.Web.WebView2.Core.CoreWebView2ProcessFailedEventArgs args)
        {
            try
            {
                AttemtRecovery();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        void AttemtRecovery()
        {
            // The route is read from the navigation service after the rebuild and stored for the
            // new instance.
            try
            {
                // Recreate the BlazorWebView from scratch.
                CreateOrReplaceBlazorWebView();

                // Start the new instance at the location the user was at.
                appstate.CmdInitialRoute = appNavigationService.CurrentLocation;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }


        /// <summary>
        /// Unlike crash recovery, a manual reload rebuilds the view without storing the current
        /// route.
        /// </summary>
        private void ReloadButtonPressed(object sender, EventArgs e)
        {
            CreateOrReplaceBlazorWebView();
        }


        public void OnHideWebView()
        {
        }

        public void OnShowWebView()
        {
            CreateOrReplaceBlazorWebView();
        }


        /// <summary>
        /// A true result from PromptForClose ends the process with Kill, with no normal shutdown.
        /// </summary>
        async void OnQuitApp()
        {
            if (await PromptForClose())
            { 
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Returns true when closing may proceed: with no project open, or with an open project
        /// that is not dirty, the user is not asked; only a dirty project shows the prompt.
        /// </summary>
        public async Task<bool> PromptForClose()
        {
            if (!projectService.HasProject)
                return true;

            if (!projectService.Project.ProjectDirty)
                return true;

            // The accept button ("Yes") yields true and the cancel button ("No") yields false.
            return await DisplayAlert(localizer["LCCbyg"],
                                      localizer["Prompt_CloseProject"],
                                      localizer["Yes"],
                                      localizer["No"]);
        }

        protected override void OnNavigatedTo(NavigatedToEventArgs args)
        {
            base.OnNavigatedTo(args);
        }

        void HideWebView_Button_Clicked(object sender, EventArgs e) { }
        /// <summary>
        /// Rebuilds the view, the same as OnShowWebView.
        /// </summary>
        void ShowWebView_Button_Clicked(object sender, EventArgs e) { CreateOrReplaceBlazorWebView(); }
    }
}
