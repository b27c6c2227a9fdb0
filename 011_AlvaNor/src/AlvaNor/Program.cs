// The web start: what MauiProgram.CreateMauiApp does for the desktop, done for a Blazor Server host.
// The SolvaVel UI (LcComponents.Main → MainLayout → the pages) runs interactively on the server; the
// host interfaces get their browser implementations (SolvaVel.Services.Web), which call js/lcc.js.
using AlvaNor;
using AlvaNor.Components;
using AlvaNor.Services;
using LcComponents;

// Apply the active culture before any Blazor render — see LccCulture.
AlvaNor.Services.LccCulture.Set("da-DK");

// Capture exceptions thrown INSIDE the app's own model/component code at the
// FIRST-CHANCE point — before any try/catch can swallow them — and log the
// throwing stack to a file.
string errorLog = Path.Combine(Path.GetTempPath(), "lccbyg-errors.log");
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

var builder = WebApplication.CreateBuilder(args);
// Serve the packages' and the referenced projects' wwwroot (_content/...) from a plain build in any
// environment, not only in Development (a published program has them in its own wwwroot).
builder.WebHost.UseStaticWebAssets();

// Tag the load diagnostics with the host name.
LcServices.LcLoadDiagnostics.HostName = "Web";

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents(options =>
    {
        options.DetailedErrors = builder.Environment.IsDevelopment();
        // The file pickers and save dialogs wait on the user (the default is one minute).
        options.JSInteropDefaultCallTimeout = TimeSpan.FromMinutes(10);
    })
    // A project file comes back from the browser as base64 in one message (the default is 32 KB).
    .AddHubOptions(options => options.MaximumReceiveMessageSize = 64 * 1024 * 1024);

builder.Services.AddLccbygWeb(builder.Environment.ContentRootPath);

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(IShellControl).Assembly);

// Warm the library search index on a background worker after a short delay,
// so startup rendering isn't disturbed.
SolvaVel.Services.LibrarySearchWarmUp.StartInBackground(app.Services, TimeSpan.FromSeconds(4),
    app.Services.GetService<ILoggerFactory>()?.CreateLogger("LibrarySearchWarmUp"));

app.Run();
