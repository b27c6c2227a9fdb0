/*
 * Builds the help system's dependency injection registrations from options the host fills in
 * through one callback. The options object is configured once, checked for a content source and
 * registered as a singleton. Every other service is scoped, and most are built per scope by
 * factory delegates read from the options. Optional providers are registered only when their
 * delegate is set. The search and ask services are built by hand with GetService, so they receive
 * null for any provider that was left out.
 */
using NorriLor.Core;
using Microsoft.Extensions.DependencyInjection;

namespace NorriLor.Ui;

/// <summary>
/// Per-host DI-opsætning: <c>services.AddNorriLor(o =&gt; { … })</c>. Kun
/// <see cref="HelpOptions.ContentSource"/> er påkrævet — resten er valgfrit
/// (ingen AI-lag, ingen pending-kø, ingen guides).
/// </summary>
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddNorriLor(
        this IServiceCollection services, Action<HelpOptions> configure)
    {
        var options = new HelpOptions();
        // The callback runs right away, before any registration, so the null checks below see its
        // final settings.
        configure(options);

        // This check runs before anything is added, so a missing source leaves the collection
        // untouched.
        if (options.ContentSource is null)
        {
            throw new InvalidOperationException(
                "HelpOptions.ContentSource skal sættes — fx new FileHelpContentSource(sti) eller en DelegateHelpContentSource over værtens ressource-service.");
        }

        // Options som singleton; de øvrige tjenester er scoped.
        services.AddSingleton(options);

        // The lambda captures the options instance, so the delegate is called once per scope, not
        // at registration time.
        services.AddScoped<IHelpContentSource>(sp => options.ContentSource(sp));
        services.AddScoped(options.ResolveStrings);
        services.AddScoped<HelpLibrary>();
        services.AddScoped<HelpAnchorRegistry>();
        services.AddScoped<HelpState>();
        services.AddScoped<NorriLorJs>();

        // AI-laget er valgfrit.
        if (options.EmbeddingProvider is not null)
            services.AddScoped<IEmbeddingProvider>(sp => options.EmbeddingProvider(sp));

        services.AddScoped(sp => new HelpSearchService(
            sp.GetRequiredService<HelpLibrary>(),
            sp.GetRequiredService<IHelpContentSource>(),
            sp.GetService<IEmbeddingProvider>()));

        if (options.ChatProvider is not null)
            services.AddScoped<IChatProvider>(sp => options.ChatProvider(sp));
        if (options.PendingStore is not null)
            services.AddScoped<IPendingHelpStore>(sp => options.PendingStore(sp));
        if (options.GuideHost is not null)
            services.AddScoped<IGuideHost>(sp => options.GuideHost(sp));
        if (options.GuideProgressStore is not null)
            services.AddScoped<IGuideProgressStore>(sp => options.GuideProgressStore(sp));
        if (options.GuideStore is not null)
            services.AddScoped<IGuideStore>(sp => options.GuideStore(sp));
        services.AddScoped<GuideState>();

        // Spørgetjenesten fungerer også uden chat- og pending-laget.
        services.AddScoped(sp => new HelpAskService(
            sp.GetRequiredService<HelpLibrary>(),
            sp.GetRequiredService<HelpSearchService>(),
            sp.GetService<IChatProvider>(),
            sp.GetService<IPendingHelpStore>()));

        // The same collection is returned so that calls can be chained.
        return services;
    }
}
