namespace LcComponents
{
    /// <summary>What the hosting app offers and how often the project snapshot is written.</summary>
    public interface IHostCapabilities
    {
        bool ReportsEnabled { get; }

        /// <summary>Quiet time after the last change before a snapshot is written.</summary>
        TimeSpan SnapshotDebounce { get; }

        /// <summary>Longest time a changed project may go without a snapshot while changes keep coming.</summary>
        TimeSpan SnapshotMaxStaleness { get; }
    }
}
