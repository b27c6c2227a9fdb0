/*
 * Sorts a project's cost data libraries into user and system libraries. A library is an account
 * plan or cost data breakdown node. A system library is locked or listed in SystemLibraryIds, and
 * a user library sits under an LcSources parent, unlocked and unlisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LcServices.UserLibraries {
    public static class UserLibraryRules {
        public static bool IsLibrary(LcModel.LcNode node) {
            return node is LcModel.LcAccountplan || node is LcModel.LcCostdataBreakdown;

        }

        public static bool IsMasterLibrary(LcModel.LcNode node) {
            // A node with an empty UUID is never a master library, even if the set holds
            // Guid.Empty.
            return node != null && node.UUID != Guid.Empty && SystemLibraryIds.Contains(node.UUID);
        }

        /// <summary>Returns true if the library is user library.</summary>
        /// <param name="node">Tested library.</param>
        public static bool IsUserLibrary(LcModel.LcNode? node) {
            // IsLibrary returns false for null, so the null-forgiving dereference is never reached
            // with a null node.
            return IsLibrary(node) && node!.Parent is LcModel.LcSources && node.Locked != true && !IsMasterLibrary(node);
        }


        public static bool IsSystemLibrary(LcModel.LcNode node) {
            return IsLibrary(node) && (node.Locked == true || IsMasterLibrary(node));
        }


        public static IEnumerable<LcModel.LcNode> UserLibraries(LcModel.LcProject project) {
            // A null project or missing children gives an empty sequence, never null.
            return project?.CostDataBreakdowns?.Children?.Where(IsUserLibrary) ?? Array.Empty<LcModel.LcNode>();
        }

        public static IEnumerable<LcModel.LcNode> SystemLibraries(LcModel.LcProject project) {
            return project?.CostDataBreakdowns?.Children?.Where(IsSystemLibrary) ?? Array.Empty<LcModel.LcNode>();
        }

        public static bool IsInUserLibrary(LcModel.LcNode? node) {
            return node != null && (IsUserLibrary(node) || IsUserLibrary(node.GetSourceNode()));
        }


        /// <summary>
        /// The set starts empty, so IsMasterLibrary returns false until this shared static set is
        /// assigned.
        /// </summary>
        public static IReadOnlySet<Guid> SystemLibraryIds { get; set; } = new HashSet<Guid>();
    }
}
