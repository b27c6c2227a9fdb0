// Stand-in for CodeBeam.MudBlazor.Extensions (namespace MudExtensions; not served by any registry here):
// only AddMudExtensions, which SolvaVel calls. No MudExtensions component is used, so it registers nothing.
using Microsoft.Extensions.DependencyInjection;

namespace MudExtensions.Services;

public static class ExtensionMethods
{
    public static IServiceCollection AddMudExtensions(this IServiceCollection services) => services;
}
