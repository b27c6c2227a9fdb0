namespace LcServices.UserLibraries {
    /// <summary>
    ///     Defines how a library should be imported as a user library.
    /// </summary>
    public enum LibraryImportMode {
        /// <summary>Adds a library copy with a new Id.</summary>
        Add,
        /// <summary>Replaces the existing user library (preserves Id).</summary>
        Replace,
        /// <summary>Replaces with upgraded library attributes and moved children</summary>
        Update
    }
}
