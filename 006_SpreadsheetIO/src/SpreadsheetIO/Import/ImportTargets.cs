/*
 * Classifies ImportTarget values: the IsNumeric extension marks the targets for amount, costs,
 * lifetime and GWP modules, and Mappable lists every target a column can be mapped to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SpreadsheetIO.Import
{
    // Classification of an ImportTarget
    public static class ImportTargets
    {
        // Markers of ImportTarget (numeric targets for amount, cost, lifetimes and GWP values)
        public static bool IsNumeric(this ImportTarget target) => target is
            ImportTarget.Amount or
            ImportTarget.UnitPrice or
            ImportTarget.Lifetime or
            ImportTarget.Maintenance or
            ImportTarget.Restore or
            ImportTarget.Gwp_A1_A3 or
            ImportTarget.Gwp_B2 or
            ImportTarget.Gwp_B4 or
            ImportTarget.Gwp_C3 or
            ImportTarget.Gwp_C4 or
            ImportTarget.Gwp_D;

        /// <summary>
        /// Built once from the enum in declaration order, leaving out only Ignored, so a newly
        /// added ImportTarget member appears here without any change.
        /// </summary>
        public static readonly IReadOnlyList<ImportTarget> Mappable = 
            Enum
                .GetValues<ImportTarget>()
                .Where(t => t != ImportTarget.Ignored)
                .ToArray();
    }
}
