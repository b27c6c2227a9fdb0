using System.Collections.Generic;
using LcModel;

namespace LcServices.UserLibraries
{
    /// <summary>
    /// Result of partitioning imported user libraries by the kind of GUID clash they cause.
    /// </summary>
    public sealed record GuidPartition(
        LcNode LockedClash,
        LcNode UserClashLibrary,
        IReadOnlyList<LcNode> AmbiguousUserLibraries,
        LcNode NameClashLibrary = null)
    {
        /// <summary>
        /// True only when nothing clashes; AmbiguousUserLibraries must not be null.
        /// </summary>
        public bool IsNew =>
            LockedClash == null &&
            UserClashLibrary == null &&
            AmbiguousUserLibraries.Count == 0 &&
            NameClashLibrary == null;

        /// <summary>
        /// The GUID clash takes precedence over the name clash; null when neither is set.
        /// </summary>
        public LcNode ExistingUserLibrary => UserClashLibrary ?? NameClashLibrary;
    };
}
