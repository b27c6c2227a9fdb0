// Stand-in for MudBlazor.Markdown (not served by any registry here): its service registration. The
// stand-in's MudMarkdown needs no service, so there is nothing to register.
using Microsoft.Extensions.DependencyInjection;

namespace MudBlazor;

public static class MudMarkdownServiceCollectionExtensions
{
    public static IServiceCollection AddMudMarkdownServices(this IServiceCollection services) => services;
}
