/*
 * Builds the application shell. The constructor asks the service container for AppState,
 * LcProjectService and IFileSaver, then shows the resolved MainPage inside a NavigationPage.
 * CreateWindow gives AppState a callback that retitles the new window. The static GetService
 * resolves types through the WinUI application's service provider.
 */
using BaseDocumentsBundle;
using NorriLor.Models;
using NorriLor.Services;
using CommunityToolkit.Maui.Storage;
using AlvaNor.Services;
using SolvaVel.UtilityClasses;
using LcInterfaces;
using LcModel.Models.De.Lcc.Comic;
using LcModel.Models.Json;
using LcServices;
using SolvaVel.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.Devices.Sensors;
using System.Diagnostics;
using System.Text.Json;

namespace AlvaNor
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // These services are requested before the main page is resolved, and the returned
            // instances are discarded.
            GetService<AppState>();
            GetService<LcProjectService>();
            GetService<IFileSaver>();
            MainPage = new NavigationPage(GetService<MainPage>());
        }

        protected override Window CreateWindow(IActivationState? activationState)
        {
            string versionString = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion;

            Window window = base.CreateWindow(activationState);
            AppState appState = GetService<AppState>()!;
            // The lambda captures this window, so later title updates through AppState reach it;
            // it must be assigned before the UpdateWindowTitle call below uses it.
            appState.SetWindowTitle = (title) =>
            {
                window.Title = title;
            };
            appState.UpdateWindowTitle(null);

            return window;
        }

        public static TService? GetService<TService>()
        {
            // Yields default, which is null for reference types, when no provider is available.
            var x = Current?.GetService<TService>();
            return x;
        }

        public static IServiceProvider? Current
        {
            get
            {
                return MauiWinUIApplication.Current.Services;
            }
        }
    }
}
