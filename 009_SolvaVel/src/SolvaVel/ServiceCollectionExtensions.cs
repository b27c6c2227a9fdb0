/*
 * Registers the UI's dependency-injection services in one call and configures the in-app help.
 * AddLccbygCore sets up localization, MudBlazor components, hot keys, help, Markdown and search
 * services, import analysis and the project and library services, giving per-user services the
 * caller's lifetime. TryFindHelpModelDir is called separately for help, search and import, so each
 * gets embeddings only when model files are found. FindDocsHelpDir searches ancestor directories
 * of the app for a help docs folder. Both probes swallow exceptions and return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NorriLor.Onnx;
using AlvaNor.Services;
using LcModel;
using LcServices;
using SolvaVel.Resources.ResourceFiles;
using SolvaVel.Services;
using SolvaVel.Services.Import;
using Markdig;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;
using MudBlazor.Services;
using MudExtensions.Services;
using SpreadsheetIO;
using SpreadsheetIO.Import;
using Toolbelt.Blazor.Extensions.DependencyInjection;

namespace SolvaVel;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the UI's services. Per-user services get <paramref name="userScope"/> as their lifetime.
    /// </summary>
    public static IServiceCollection AddLccbygCore(this IServiceCollection services, ServiceLifetime userScope = ServiceLifetime.Singleton)
    {
        // Uses Add, not TryAdd, so registering a service twice keeps both descriptors, and
        // resolving a single instance returns the last one.
        void AddUserScoped<TService, TImplementation>() where TService : class where TImplementation : class, TService
            => services.Add(new ServiceDescriptor(typeof(TService), typeof(TImplementation), userScope));

        services.AddLocalization();
        // TryAdd keeps any implementation a host registered before this call and falls back to
        // these defaults otherwise.
        services.TryAddSingleton<LcComponents.IHostCapabilities>(new LcComponents.HostCapabilities());
        services.TryAddSingleton<IOnlineUsersService, NullOnlineUsersService>();
        // Added after AddLocalization, so this factory is the last registration and wins when one
        // factory is resolved.
        services.AddSingleton<IStringLocalizerFactory, CaseInsensitiveResourceManagerStringLocalizerFactory>();
        // Replace swaps the open generic localizer registration so every IStringLocalizer<T>
        // becomes an LccStringLocalizer<T>.
        services.Replace(ServiceDescriptor.Singleton(typeof(IStringLocalizer<>), typeof(LccStringLocalizer<>)));

        var modelTexts = new LccStringLocalizer<AppResources>();
        // Static hook shared by all nodes, overwritten on each call. A missing key falls back to
        // the key itself, so an unknown "Foo" shows as "Foo".
        LcNode.Localizer = key =>
        {
            var text = modelTexts[key];
            return text.ResourceNotFound ? key : text.Value;
        };

        // Snackbars appear top-center with the newest on top, stay 3000 ms, fade in and out over
        // 200 ms, and identical messages are not merged.
        services.AddMudServices(config =>
        {
            config.SnackbarConfiguration.PositionClass = "mud-snackbar-location-top-center";
            config.SnackbarConfiguration.PreventDuplicates = false;
            config.SnackbarConfiguration.NewestOnTop = true;
            config.SnackbarConfiguration.ShowCloseIcon = true;
            config.SnackbarConfiguration.VisibleStateDuration = 3000;
            config.SnackbarConfiguration.HideTransitionDuration = 200;
            config.SnackbarConfiguration.ShowTransitionDuration = 200;
            config.SnackbarConfiguration.SnackbarVariant = Variant.Filled;
        });
        services.AddMudMarkdownServices();
        services.AddMudExtensions();
        services.AddHotKeys2();

        services.AddNorriLor(help =>
        {
            help.Title = "Hjælp";
            help.Language = "da";
            help.Version = "44";
            help.Strings = _ => NorriLor.Core.HelpStrings.Danish with
            {
                Title = help.Title,
                GuideDisclaimer = "Guide funktionerne er eksperimentelle og kan være misvisende og måske få LCCbyg til at gå ned."
            };
            help.ContentSource = _ => new EmbeddedHelpContentSource("da");
            help.Contexts.Add("shared");
            // A blank route maps to "start". Otherwise the first segment of the help topic picks
            // the context, so "rapporter/x" gives "rapporter" and "library/y" gives
            // "library-mainlibraries". Any other topic is returned whole.
            help.ContextFromRoute = route =>
            {
                if (string.IsNullOrWhiteSpace(route)) return "start";
                var topic = ProjectRoutes.HelpTopic(route);
                return topic.Split('/')[0] switch
                {
                    "visning"   => "visning",
                    "rapporter" => "rapporter",
                    "library"   => "library-mainlibraries",
                    _           => topic
                };
            };
            help.EditPageUrl = (context, anchor) =>
                "https://help-docs.example/docs/help/44/da/" + context + ".md#" + anchor;
            help.Guides = true;

            // Without model files no embedding provider is set.
            string? modelDir = TryFindHelpModelDir();
            if (modelDir != null)
                help.EmbeddingProvider = _ => new OnnxEmbeddingProvider(modelDir, EmbeddingPrefix.Query);

            // The pending store is only configured when a docs folder is found next to or above
            // the app.
            string? docsDir = FindDocsHelpDir();
            if (docsDir != null)
                help.PendingStore = _ => new NorriLor.Core.FilePendingHelpStore(Path.Combine(docsDir, "pending"));

            // Resolved from the provider passed in, so the four services below must be registered;
            // they are, further down in this method.
            help.GuideHost = sp => new LccGuideHost(
                sp.GetRequiredService<LcProjectService>(),
                sp.GetRequiredService<ProjectOpenFlow>(),
                sp.GetRequiredService<TemplateCatalogService>(),
                sp.GetRequiredService<AppState>());
            help.GuideProgressStore = sp => new UiPrefsGuideProgressStore(sp.GetRequiredService<IUiPrefsStore>());
        });

        services.AddScoped(_ => new MarkdownPipelineBuilder().UseAdvancedExtensions().Build());
        // One search service per scope. Without a model all three arguments are null. With one,
        // query and passage providers are built from the same directory.
        services.AddScoped(_ =>
        {
            string? dir = TryFindHelpModelDir();
            if (dir == null)
                return new NorriLor.Core.CollectionSearchService(null, null, null);
            return new NorriLor.Core.CollectionSearchService(
                new OnnxEmbeddingProvider(dir, EmbeddingPrefix.Query),
                new OnnxEmbeddingProvider(dir, EmbeddingPrefix.Passage),
                null);
        });

        string? importModelDir = TryFindHelpModelDir();
        // When no model is found no advisor is registered, and GetServices below yields an empty
        // sequence, so ImportAnalyzer gets zero or one advisor.
        if (importModelDir != null)
            services.AddSingleton<IImportMappingAdvisor>(_ =>
                new EmbeddingImportMappingAdvisor(new OnnxEmbeddingProvider(importModelDir, EmbeddingPrefix.Query)));
        services.AddSingleton(sp => new ImportAnalyzer(sp.GetServices<IImportMappingAdvisor>()));

        // These and AppNavigationService follow userScope; the rest have fixed lifetimes.
        AddUserScoped<LcProjectService, LcProjectService>();
        AddUserScoped<ProjectStateService, ProjectStateService>();
        AddUserScoped<UserLibraryService, UserLibraryService>();
        AddUserScoped<LibrarySearchReadiness, LibrarySearchReadiness>();
        AddUserScoped<SnapshotLog, SnapshotLog>();
        AddUserScoped<ILcFactoryService, LcFactoryService>();
        services.AddScoped<LcInOut.LcInOutService>();
        services.AddSingleton<ILcDocumentService, LcDocumentService>();
        services.AddSingleton<Typecodes.ITypeCodeService, Typecodes.TypecodeService>();
        services.AddSingleton<ISpreadsheetService, SpreadsheetService>();
        services.AddSingleton<iSvgService, AlvaNor.Services.SvgService>();
        services.AddSingleton<AlvaNor.Services.IDashboardService, AlvaNor.Services.DashboardService>();
        services.AddSingleton<AlvaNor.Services.IHelpService, AlvaNor.Services.HelpService>();
        services.AddSingleton<IAppColorService, AppColorService>();
        services.AddTransient<TableService>();
        services.AddScoped<ViewCatalogService>();
        services.AddTransient<ConverterService>();
        services.AddTransient<ExportAndOpenHelper>();
        services.AddScoped<SmartLocalizationService>();
        services.AddScoped<TemplateCatalogService>();
        services.AddScoped<ProjectOpenFlow>();
        services.AddSingleton<LcInterfaces.ILocalizationService, LccByg3.OldServices.LcLocalizationService>();
        AddUserScoped<AppNavigationService, AppNavigationService>();
        return services;
    }

    /// <summary>The first directory that holds the help embedding model, or null when none is found.</summary>
    public static string? TryFindHelpModelDir()
    {
        // Any exception during probing counts as "not found".
        try
        {
            foreach (var dir in ModelDirCandidates())
            {
                if (!string.IsNullOrWhiteSpace(dir) && OnnxEmbeddingProvider.ModelFilesExist(dir))
                    return dir;
            }
        }
        catch
        {
        }
        return null;
    }

    /// <summary>
    /// Candidates are probed in this order and produced lazily, so probing stops at the first hit.
    /// The environment variable may be unset, which is why the caller skips null or blank entries.
    /// </summary>
    private static IEnumerable<string?> ModelDirCandidates()
    {
        yield return Environment.GetEnvironmentVariable("NORRILOR_MODEL_DIR");
        yield return Path.Combine(AppContext.BaseDirectory, "norrilor-model");
        yield return OnnxEmbeddingProvider.DefaultModelDir;
        yield return OnnxEmbeddingProvider.DirFor("multilingual-e5-small");
    }

    /// <summary>Walks up from the app directory looking for the help docs folder; null when not found.</summary>
    internal static string? FindDocsHelpDir()
    {
        try
        {
            // Checks the base directory first, then each parent up to the root, where Parent is
            // null and the loop ends. For a base of /a/bin it tries /a/bin/lccbyg-docs/..., then
            // /a/lccbyg-docs/..., then /lccbyg-docs/....
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, "lccbyg-docs", "docs", "help", "44", "da");
                if (Directory.Exists(candidate))
                    return candidate;
            }
        }
        catch
        {
        }
        return null;
    }
}
