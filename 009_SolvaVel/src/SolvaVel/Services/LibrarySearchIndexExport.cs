/*
 * Builds search index files for the master library and, if present, the criteria library, and
 * copies shipped indexes into the local cache. ExportAsync registers each collection with a search
 * service that writes to outDir, waits for each index in turn, and logs progress and then the file
 * sizes. SeedCache copies each complete pair of .index.json and .index.bin files into the cache
 * when the cached copy is missing or older. SeedCache catches and logs every exception, so a
 * failed copy leaves the index to be built at warm-up.
 */
using System.Diagnostics;
using NorriLor.Core;
using NorriLor.Onnx;
using LcModel;
using LcServices;
using Microsoft.Extensions.Logging;
using Typecodes;

namespace SolvaVel.Services
{
    public static class LibrarySearchIndexExport
    {
        /// <summary>
        /// Per-user cache folder under the local application data folder.
        /// </summary>
        public static string DefaultCacheDir =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "norrilor", "index-cache");

        public static async Task ExportAsync(
            string modelDir,
            string outDir,
            TextWriter log,
            CancellationToken ct = default)
        {
            Directory.CreateDirectory(outDir);

            // Two providers from the same model: one for passages (library rows), one for queries.
            var doc = new NorriLor.Onnx.OnnxEmbeddingProvider(modelDir, EmbeddingPrefix.Passage);
            var query = new NorriLor.Onnx.OnnxEmbeddingProvider(modelDir, EmbeddingPrefix.Query);
            var search = new CollectionSearchService(query, doc, outDir);

            var projects = new LcProjectService(new LcDocumentService(), new TypecodeService());
            var master = projects.MasterProject;

            var ids = new List<string>();

            search.Register(new LibrarySearchCollection(
                sourceId: "library-master",
                rows: () => LibrarySearchCollection.MasterLibraryRows(master),
                openRow: _ => Task.CompletedTask));
            ids.Add("library-master");

            // The criteria library is optional; its id is only added when it exists, so it is only
            // waited on then.
            if (projects.CriteriaLibrary is { } criteria)
            {
                search.Register(new LibrarySearchCollection(
                    sourceId: "library-criteria",
                    rows: () => LibrarySearchCollection.CriteriaLibraryRows(criteria),
                    openRow: _ => Task.CompletedTask));
                ids.Add("library-criteria");
            }

            var watch = Stopwatch.StartNew();
            foreach (var id in ids)
            {
                var task = search.WaitForIndexAsync(id, ct);
                while (!task.IsCompleted)
                {
                    // Wakes at least once a second to log progress, even while the index task is
                    // still running.
                    await Task.WhenAny(task, Task.Delay(1000, ct)).ConfigureAwait(false);
                    var progress = search.GetIndexProgress(id);
                    // Progress is logged only once Total is above zero, so nothing is printed
                    // before counting starts.
                    if (progress is { Total: > 0 })
                        log.WriteLine($"  {id}: {progress.Done:n0} / {progress.Total:n0}");
                }
                await task.ConfigureAwait(false);
                log.WriteLine($"{id}: {(search.SemanticReady(id) ? "klar" : "IKKE semantisk - se loggen")} efter {watch.Elapsed.TotalSeconds:n0} s");
            }

            foreach (var file in Directory.GetFiles(outDir))
                log.WriteLine($"  {Path.GetFileName(file)}  {new FileInfo(file).Length / 1024:n0} KB");
        }

        private static readonly string[] Suffixes = [ ".index.json", ".index.bin" ];

        public static void SeedCache(
            string shippedDir,
            Microsoft.Extensions.Logging.ILogger? logger = null,
            string? cacheDir = null)
        {
            try
            {
                if (!Directory.Exists(shippedDir))
                    return;
                cacheDir ??= DefaultCacheDir;

                var seeded = 0;
                foreach (var index in Directory.GetFiles(shippedDir, "*.index.json"))
                {
                    // Strips the suffix, so "kb.index.json" gives "kb", from which both pair paths
                    // are built.
                    var name = Path.GetFileName(index)[..^".index.json".Length];
                    var pair = Suffixes.Select(s => Path.Combine(shippedDir, name + s)).ToArray();
                    // A json file without its matching bin file is skipped, so a half pair is
                    // never copied.
                    if (!pair.All(File.Exists))
                        continue;

                    var target = Path.Combine(cacheDir, name + ".index.json");
                    // Only the json file's timestamp is compared; if the cached copy is as new or
                    // newer, the pair is left alone.
                    if (File.Exists(target) && File.GetLastWriteTimeUtc(target) >= File.GetLastWriteTimeUtc(index))
                        continue;

                    Directory.CreateDirectory(cacheDir);
                    foreach (var file in pair)
                        File.Copy(file, Path.Combine(cacheDir, Path.GetFileName(file)), overwrite: true);
                    seeded++;
                }

                if (seeded > 0)
                    logger?.LogInformation(
                        "[lcc-load] Bibliotekssøgning: {Count} medsendt(e) indeks lagt i cachen fra {Dir}", seeded, shippedDir);
            }
            catch (Exception ex)
            {
                // The index is then built at warm-up instead.
                logger?.LogWarning(ex,
                    "[lcc-load] Kunne ikke lægge det medsendte søgeindeks i cachen - det bygges ved opvarmningen i stedet");
            }
        }
    }
}
