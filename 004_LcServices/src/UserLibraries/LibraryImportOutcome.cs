namespace LcServices.UserLibraries {
    /// <summary>Represents the outcome of adding or replacing library.</summary>
    public enum LibraryImportOutcome {
        /// <summary>
        /// One value per LibraryImportMode member, in the same order.
        /// </summary>
        Added,
        Replaced,
        Updated
    }
}
