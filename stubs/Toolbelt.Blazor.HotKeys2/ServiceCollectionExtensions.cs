// Stand-in for Toolbelt.Blazor.HotKeys2 (not served by any registry here): its service registration.
using Microsoft.Extensions.DependencyInjection;
using Toolbelt.Blazor.HotKeys2;

namespace Toolbelt.Blazor.Extensions.DependencyInjection;

public static class HotKeys2ServiceCollectionExtensions
{
    /// <summary>Registers the <see cref="HotKeys"/> service (one per circuit).</summary>
    public static IServiceCollection AddHotKeys2(this IServiceCollection services)
    {
        services.AddScoped<HotKeys>();
        return services;
    }
}
