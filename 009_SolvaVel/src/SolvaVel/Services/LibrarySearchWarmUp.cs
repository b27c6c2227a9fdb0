using NorriLor.Core;
using LcModel;
using LcServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace SolvaVel.Services
{
    /// <summary>
    /// Registrerer bibliotekskollektionerne og indekserer dem.
    ///
    /// Kaldes i baggrunden efter en forsinkelse, så opvarmningen ikke konkurrerer med
    /// opstarten af appen.
    /// </summary>
    public static class LibrarySearchWarmUp
    {
        /// <summary>
        /// Never throws. Cancellation is quiet only when it comes from ct, and all other failures
        /// are logged as warnings.
        /// </summary>
        public static async Task RunAsync(IServiceProvider services, ILogger? logger, CancellationToken ct)
        {
            try
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                // Services are resolved from a scope that is disposed when the warm-up ends.
                using var scope = services.CreateScope();
                var search = scope.ServiceProvider.GetRequiredService<CollectionSearchService>();

                // Without a model, seeding is skipped as well, because the cached indexes would go
                // unused.
                if (!search.SemanticAvailable)
                {
                    // Uden model er der intet at varme op.
                    logger?.LogInformation("[lcc-load] Bibliotekssøgning: ingen embedding-model, ingen opvarmning");
                    return;
                }

                // Først: læg de medsendte indeks i cachen, så de ikke skal bygges forfra.
                LibrarySearchIndexExport.SeedCache(
                    Path.Combine(AppContext.BaseDirectory, "search-index"), logger);

                var projects = scope.ServiceProvider.GetRequiredService<LcProjectService>();
                var master = projects.MasterProject;
                search.Register(new LibrarySearchCollection(
                    sourceId: "library-master",
                    rows: () => LibrarySearchCollection.MasterLibraryRows(master),
                    openRow: _ => Task.CompletedTask));

                // Brugerens egne biblioteker indekseres først når de åbnes eller tilmeldes.
                if (projects.CriteriaLibrary is { } criteria)
                {
                    search.Register(new LibrarySearchCollection(
                        sourceId: "library-criteria",
                        rows: () => LibrarySearchCollection.CriteriaLibraryRows(criteria),
                        openRow: _ => Task.CompletedTask));
                }

                // Runs after both registrations, so the warm-up covers master and criteria but not
                // the user's own libraries.
                await search.WarmUpAsync(ct).ConfigureAwait(false);
                logger?.LogInformation(
                    "[lcc-load] Bibliotekssøgning varm efter {Ms} ms (semantisk klar: {Ready})",
                    sw.ElapsedMilliseconds, search.SemanticReady("library-master"));
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Forventet ved afbrydelse.
            }
            catch (Exception ex)
            {
                // Søgningen lander uden semantiske delresultater og arbejder videre leksikalsk.
                logger?.LogWarning(ex, "[lcc-load] Opvarmning af bibliotekssøgningen fejlede — søgningen er leksikalsk indtil videre");
            }
        }

        /// <summary>
        /// Fire-and-forget. The delay and the warm-up cannot be cancelled, because RunAsync gets
        /// CancellationToken.None.
        /// </summary>
        public static void StartInBackground(
            IServiceProvider services,
            TimeSpan delay,
            ILogger? logger = null)
        {
            _ = Task.Run(async () =>
            {
                await Task.Delay(delay).ConfigureAwait(false);
                await RunAsync(services, logger, CancellationToken.None).ConfigureAwait(false);
            });
        }
    }
}
