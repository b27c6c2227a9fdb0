using AlvaNor.Services;

using LcComponents;

using Microsoft.JSInterop;

using SolvaVel;
using SolvaVel.Services;
using SolvaVel.Services.Web;

namespace AlvaNor
{
    /// <summary>
    /// The services of the web start (MauiProgram's registrations, for a browser host): the SolvaVel core
    /// per circuit, and the browser implementation of each host interface.
    /// </summary>
    public static class WebHostServices
    {
        public static IServiceCollection AddLccbygWeb(this IServiceCollection services, string contentRoot)
        {
            // One settings store for the process (MAUI: Preferences). LocalStorageUiPrefsStore cannot read
            // synchronously on Blazor Server, so the UI preferences go through the settings store as on the desktop.
            services.AddSingleton<IPersistanceService, InMemoryPersistanceService>();
            services.AddSingleton<IUiPrefsStore, PersistanceUiPrefsStore>();
            services.AddSingleton<ICultureSwitcher, InProcessCultureSwitcher>();
            // Per circuit: one user's project, state and JS-bound services.
            services.AddLccbygCore(ServiceLifetime.Scoped);
            services.AddScoped<ILcFileHandlingService, BrowserFileHandlingService>();
            services.AddScoped<IProjectSnapshotStore, BrowserProjectSnapshotStore>();
            services.AddSingleton<LcInterfaces.IFileService, StubFileService>();
            services.AddScoped<LcInterfaces.IFileDialogService, BrowserFileDialogService>();
            services.AddScoped<LcInterfaces.ILauncherService, BrowserLauncherService>();
            services.AddSingleton<LcInterfaces.IAppResourceService>(new WebResourceService(contentRoot));
            services.AddScoped(serviceProvider =>
            {
                var persistanceService = serviceProvider.GetRequiredService<IPersistanceService>();
                var js = serviceProvider.GetRequiredService<IJSRuntime>();
                // The browser tab shows the title AppState composes (MAUI: App.CreateWindow sets the window's title).
                return new AppState(Array.Empty<string>(), persistanceService, serviceProvider.GetRequiredService<IUiPrefsStore>())
                {
                    SetWindowTitle = title => _ = js.InvokeVoidAsync("lccSetWindowTitle", title)
                };
            });

            string baseUri = "https://help-docs.example/lccbyg-docs/help/36/da/";
            services.AddSingleton(serviceProvider => new HttpClient()
            {
                BaseAddress = new Uri(baseUri)
            });

            services.AddScoped<IClipboardService, BrowserClipboardService>();
            services.AddScoped<IAppCommands, BrowserAppCommands>();
            return services;
        }
    }
}
