/*
 * Builds the MAUI application. It first applies the stored UI culture and installs a first-chance
 * exception logger, then registers services and copies the packaged embedding model into a
 * writable cache. On Windows, closing a window is routed through MainPage.PromptForClose. After
 * the build it schedules a delayed background warm-up of the library search index.
 */
using AlvaNor.Services;
using LcComponents;
using SolvaVel;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using CommunityToolkit.Maui;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using System.Diagnostics;
using System.Security.Cryptography;
using LcModel.Grundlag;
using Microsoft.Maui.Platform;
using Microsoft.UI.Windowing;
using Microsoft.UI;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Components;
using LcModel.Logging;
using LcModel.Utilities;

namespace AlvaNor
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            // Apply the active culture before any Blazor render — see LccCulture.
            AlvaNor.Services.LccCulture.Set(Microsoft.Maui.Storage.Preferences.Default.Get<string>(
                "lccbygguilanguage", "da-DK"));

            // Capture exceptions thrown INSIDE the app's own model/component code at the
            // FIRST-CHANCE point — before any try/catch can swallow them — and log the
            // throwing stack to a file.
            string errorLog = Path.Combine(Path.GetTempPath(), "lccbyg-errors.log");
            // FirstChanceException fires for every thrown exception, even ones caught later.
            // Cancellations are skipped, and only stack traces mentioning one of the listed names
            // are logged. For example, an exception thrown in LcModel code has "LcModel" in its
            // trace and is appended with a timestamp. A null trace becomes "" and is not logged.
            // The empty catch keeps a failed write from escaping into the code that threw.
            AppDomain.CurrentDomain.FirstChanceException += (_, e) =>
            {
                if (e.Exception is OperationCanceledException) return;
                string st = e.Exception.StackTrace ?? "";
                if (!st.Contains("LcModel") && !st.Contains("LcComponents") && !st.Contains("LcServices")
                    && !st.Contains("MudBlazor") && !st.Contains("LcCalculation")) return;
                try
                {
                    File.AppendAllText(errorLog,
                        $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] FIRSTCHANCE {e.Exception}{Environment.NewLine}{Environment.NewLine}");
                }
                catch { }
            };

            var builder = MauiApp.CreateBuilder();

            // Tag the load diagnostics with the host name.
            LcServices.LcLoadDiagnostics.HostName = "Maui";

            builder
                .UseMauiApp<App>()
                .UseMauiCommunityToolkit()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                });

            // The factory registered below resolves this persistence service and the UI prefs
            // store when it builds AppState.
            builder.Services.AddScoped<IPersistanceService, MAUIPersistanceService>();
            builder.Services.AddSingleton<IUiPrefsStore, PersistanceUiPrefsStore>();
            builder.Services.AddSingleton<ICultureSwitcher, InProcessCultureSwitcher>();
            // Runs synchronously during registration, before the core services are added.
            CopyHelpModelFromPackage();
            builder.Services.AddLccbygCore();
            builder.Services.AddSingleton<ILcFileHandlingService, MauiFileHandlingService>();
            builder.Services.AddSingleton<IProjectSnapshotStore, NullProjectSnapshotStore>();
            builder.Services.AddSingleton<LcInterfaces.IFileService, DesktopFileService>();
            builder.Services.AddSingleton<LcInterfaces.IFileDialogService, MauiFileDialogService>();
            builder.Services.AddSingleton<LcInterfaces.ILauncherService, DesktopLauncherService>();
            builder.Services.AddSingleton<LcInterfaces.IAppResourceService, MauiResourceService>();
            // AppState is built once, on first request, from the process command-line arguments
            // plus the persistence and UI prefs services.
            builder.Services.AddSingleton(serviceProvider =>
            {
                var commandLineArgs = Environment.GetCommandLineArgs();
                var persistanceService = serviceProvider.GetRequiredService<IPersistanceService>();
                return new AppState(commandLineArgs, persistanceService, serviceProvider.GetRequiredService<IUiPrefsStore>());
            });

            string baseUri = "https://help-docs.example/lccbyg-docs/help/36/da/";
            // One shared HttpClient carries the help base address. Because the base ends in a
            // slash, a relative request such as "page.html" resolves inside the final "da/" folder
            // rather than replacing it.
            builder.Services.AddSingleton(serviceProvider => new HttpClient()
            {
                BaseAddress = new Uri(baseUri)
            });

            builder.Services.AddMauiBlazorWebView();

            // add services for XF/maui app startup
            builder.Services.AddSingleton(CommunityToolkit.Maui.Storage.FileSaver.Default);
            builder.Services.AddSingleton<IClipboardService, ClipboardService>();
            builder.Services.AddSingleton<AppViewModel>();
            builder.Services.AddSingleton<IAppCommands, MauiAppCommands>();
            // MainPage is a singleton, so the window-closing handler gets the same page instance
            // that the app displays.
            builder.Services.AddSingleton<MainPage>();

            builder.Services.AddTransient<App>();

            builder.ConfigureLifecycleEvents(events =>
            {
                // To be used on Windows only
                events.AddWindows(windowsLifecycleBuilder =>
                {
                    windowsLifecycleBuilder.OnWindowCreated(window =>
                    {
                        var id = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(WinRT.Interop.WindowNative.GetWindowHandle(window));
                        var nativeWindow = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(id);
                        // The close is always cancelled first, because the handler returns to the
                        // caller at the first await. If PromptForClose then returns true, the
                        // process is killed; otherwise the window stays open.
                        nativeWindow.Closing += async (s, e) => 
                        { 
                            e.Cancel = true;
                            var mainPage = App.Current.GetService<MainPage>();
                            if (await mainPage.PromptForClose())
                            { 
                                Process.GetCurrentProcess().Kill();
                            }
                        };
                    });
                });
            });

            var app = builder.Build();

            // Warm the library search index on a background worker after a short delay,
            // so startup rendering isn't disturbed.
            SolvaVel.Services.LibrarySearchWarmUp.StartInBackground(app.Services, TimeSpan.FromSeconds(4),
                app.Services.GetService<ILoggerFactory>()?.CreateLogger("LibrarySearchWarmUp"));

            return app;
        }

        /// <summary>
        /// Ekstraherer den applikations-medfølgende embedding model (model.id + filer) til
        /// den lokale cache, hvis den ikke allerede findes der. Read-only
        /// app-pakken er kilden; cache-mappen er skrivbar.
        /// </summary>
        static void CopyHelpModelFromPackage()
        {
            // Skipped entirely on Windows.
            if (OperatingSystem.IsWindows()) return;
            try
            {
                // A missing or unreadable model.id gives null, and a blank one gives an empty
                // string; either way nothing is copied.
                string? id = ReadPackagedText("norrilor-model/model.id")?.Trim();
                if (string.IsNullOrWhiteSpace(id)) return;
                string dir = NorriLor.Onnx.OnnxEmbeddingProvider.DirFor(id);
                // If the model files are already in the cache directory, nothing is copied.
                if (NorriLor.Onnx.OnnxEmbeddingProvider.ModelFilesExist(dir)) return; // allerede tilgængelig
                Directory.CreateDirectory(dir);
                // A failure to copy the required model file propagates to the outer catch and is
                // ignored there; in that case the two optional files are not attempted.
                CopyPackagedFile(dir, "model_int8.onnx", required: true);
                CopyPackagedFile(dir, "sentencepiece.bpe.model", required: false);
                CopyPackagedFile(dir, "vocab.txt", required: false);
            }
            catch { /* model-kopien er valgfri. */ }
        }

        static string? ReadPackagedText(string packagePath)
        {
            try
            {
                using Stream s = FileSystem.OpenAppPackageFileAsync(packagePath).GetAwaiter().GetResult();
                using var r = new StreamReader(s);
                return r.ReadToEnd();
            }
            catch { return null; }
        }

        static void CopyPackagedFile(string targetDir, string name, bool required)
        {
            string target = Path.Combine(targetDir, name);
            // An existing target file is kept as is and never overwritten.
            if (File.Exists(target)) return;
            try
            {
                using Stream src = FileSystem.OpenAppPackageFileAsync("norrilor-model/" + name).GetAwaiter().GetResult();
                using var dst = File.Create(target);
                src.CopyTo(dst);
            }
            catch when (!required) { /* valgfrie filer. */ }
        }
    }
}
