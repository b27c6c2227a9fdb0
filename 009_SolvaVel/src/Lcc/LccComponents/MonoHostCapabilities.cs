using System;

namespace LcComponents
{
    /// <summary>Host capabilities: reports on; snapshot debounce 20 s, maximum staleness 120 s.</summary>
    public sealed class HostCapabilities : IHostCapabilities
    {
        /// <summary>
        /// Defaults apply unless set in an object initializer; values cannot change afterwards.
        /// </summary>
        public bool ReportsEnabled { get; init; } = true;

        public TimeSpan SnapshotDebounce { get; init; } = TimeSpan.FromSeconds(20);

        public TimeSpan SnapshotMaxStaleness { get; init; } = TimeSpan.FromSeconds(120);
    }
}
