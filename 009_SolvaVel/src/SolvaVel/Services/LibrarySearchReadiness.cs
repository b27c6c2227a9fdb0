using NorriLor.Core;
using LcModel;
using LcServices;
using LcServices.UserLibraries;

namespace SolvaVel.Services
{
    /// <summary>
    /// Hvor langt bibliotekssøgningen er — til statusindikatoren.
    ///
    /// Den følger de to bøger OG brugerens egne biblioteker, og den skelner indeksering fra
    /// indlæsning af modellen, for før den første række er talt, er der endnu intet at vise.
    /// </summary>
    public sealed class LibrarySearchReadiness : IDisposable
    {
        /// <summary>
        /// ModelLoading is true while indexing has started but nothing has been counted yet.
        /// MasterReady and OwnReady report whether semantic search is ready per collection.
        /// </summary>
        public sealed record State(bool Available, bool Indexing, bool ModelLoading, int Done, int Total, bool MasterReady, bool OwnReady);

        private readonly CollectionSearchService _search;
        private readonly LcProjectService _projects;
        private readonly ProjectStateService _state;
        private readonly object _gate = new();
        private CancellationTokenSource? _watch;
        private string? _userId;                 // id for den sidst registrerede samling af brugerens biblioteker
        private bool _started, _disposed;

        public LibrarySearchReadiness(CollectionSearchService search, LcProjectService projects, ProjectStateService state)
        {
            _search = search;
            _projects = projects;
            _state = state;
            _state.ProjectChanged += OnProjectChanged;
        }

        /// <summary>Om der er en embedding-model, så semantisk søgning er mulig.</summary>
        public bool SemanticAvailable => _search.SemanticAvailable;
        public event Action? Changed;

        public State Snapshot()
        {
            if (!_search.SemanticAvailable)
                return new State(Available: false, Indexing: false, ModelLoading: false, Done: 0, Total: 0, MasterReady: false, OwnReady: false);

            var done = 0;
            var total = 0;
            var indexing = false;
            // Only collections that are indexing right now add to Done and Total, so finished ones
            // drop out. With master finished and the user collection at 50 of 200, the result is
            // 50 / 200.
            foreach (var id in WatchedIds())
            {
                if (!_search.IsIndexing(id))
                    continue;
                indexing = true;
                var p = _search.GetIndexProgress(id);
                if (p is not null)
                {
                    done += p.Done;
                    total += p.Total;
                }
            }

            // Total er 0 mens der indekseres, men endnu intet er talt —
            // det regnes som indlæsning af modellen.
            var userId = _userId;
            return new State(
                Available: true,
                Indexing: indexing,
                ModelLoading: indexing && total == 0,
                Done: done,
                Total: total,
                MasterReady: _search.SemanticReady("library-master"),
                OwnReady: userId is null || _search.SemanticReady(userId));
        }

        public void EnsureStarted()
        {
            // Only the first call registers. Later changes come through UserLibrariesChanged or
            // ProjectChanged.
            lock (_gate)
            {
                if (_started)
                    return;
                _started = true;
            }
            RegisterInBackground();
        }

        /// <summary>Kald når brugeren har tilmeldt, tilbagekaldt eller arkiveret et bibliotek.</summary>
        public void UserLibrariesChanged() => RegisterInBackground();

        private void OnProjectChanged() => RegisterInBackground();

        private void RegisterInBackground()
        {
            if (_disposed || !_search.SemanticAvailable)
                return;
            // Registration runs off the caller's thread, so project events and UI calls never wait
            // on it.
            Task.Run(() =>
            {
                try
                {
                    Register();
                    StartWatching();
                }
                catch
                {
                    // Statusindikatoren er kosmetik — den må ikke vælte noget.
                }
            });
        }

        /// <summary>
        /// Masterbogen og brugerens egne biblioteker. Kriteriebogen registreres ikke her.
        /// </summary>
        private void Register()
        {
            if (_projects.MasterProject is { } master)
            {
                _search.Register(new LibrarySearchCollection(
                    sourceId: "library-master",
                    rows: () => LibrarySearchCollection.MasterLibraryRows(master),
                    openRow: _ => Task.CompletedTask));
            }

            var own = UserLibraryRules.UserLibraries(_state.Project).ToList();
            var id = LibrarySearchCollection.UserCollectionId(own);
            // Set before the null check, so when the user has no libraries, Snapshot and
            // WatchedIds stop following the previous user collection.
            _userId = id;
            if (id is null)
                return;

            // Rækkerne tages som et øjebliksbillede af projektet, før indekseringen starter.
            var rows = own.SelectMany(l => l.FlatRows).ToList();
            // The rows are a fixed list. Later edits to the project reach the index only through a
            // new registration.
            _search.Register(new LibrarySearchCollection(id, () => rows, _ => Task.CompletedTask));
        }

        private IEnumerable<string> WatchedIds()
        {
            yield return "library-master";
            // Criteria is watched even though it is not registered here, so its indexing from the
            // warm-up still shows in the status.
            yield return "library-criteria";
            if (_userId is { } id)
                yield return id;
        }

        private bool IndexingAny()
        {
            foreach (var id in WatchedIds())
                if (_search.IsIndexing(id)) return true;
            return false;
        }

        private void StartWatching()
        {
            CancellationTokenSource cts;
            lock (_gate)
            {
                // Cancels the previous watcher, so only one loop raises Changed at a time.
                _watch?.Cancel();
                cts = _watch = new CancellationTokenSource();
            }
            _ = Task.Run(async () =>
            {
                try
                {
                    // Raised right away so the indicator sees indexing start before the first 400
                    // ms poll.
                    Changed?.Invoke();
                    while (!cts.IsCancellationRequested && IndexingAny())
                    {
                        await Task.Delay(400, cts.Token).ConfigureAwait(false);
                        Changed?.Invoke();
                    }
                    if (!cts.IsCancellationRequested)
                        Changed?.Invoke();               // også når den nye status er "færdig"
                }
                catch (OperationCanceledException) { /* en ny overvågning har afløst denne */ }
                catch { }
            });
        }

        public void Dispose()
        {
            _disposed = true;
            _state.ProjectChanged -= OnProjectChanged;
            lock (_gate) { _watch?.Cancel(); }
        }
    }
}
