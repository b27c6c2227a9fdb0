using System.Collections.Generic;

/// <summary>
/// Constants shared by the model and its hosts: the application version and the cost line names.
/// (Global namespace; 004 imports it with <c>using static LcConstants;</c>.)
/// </summary>
public static class LcConstants
{
    /// <summary>Version written as the project's generator (newest project format is 4.1).</summary>
    public const string AppVersion = "4.1.0";

    public const string AppNameAndVersion = "AlvaNor " + AppVersion;

    /// <summary>The kinds of row the factory can create (stored as the row's Type).</summary>
    public enum LcRowtypeEnum
    {
        acquiremaintainrestore,
        Rim
    }

    /// <summary>Names of the result (cost) lines and the lists of them used by totals, charts and tables.</summary>
    public static class CostTypes
    {
        /// <summary>Name of the summed lines in a version's totals.</summary>
        public const string DefaultCostlineName = "total";

        /// <summary>The GWP impact lines, one per life-cycle module.</summary>
        public static List<string> GWPSummeryList => new()
        {
            "gwpimpactA1_3", "gwpimpactB2", "gwpimpactB4", "gwpimpactB6", "gwpimpactB7",
            "gwpimpactC1", "gwpimpactC2", "gwpimpactC3", "gwpimpactC4", "gwpimpactD"
        };

        /// <summary>Module labels, in the order of <see cref="GWPSummeryList"/>.</summary>
        public static List<string> LCAModuleList => new()
        {
            "A1-3", "B2", "B4", "B6", "B7", "C1", "C2", "C3", "C4", "D"
        };

        /// <summary>The GWP lines summed over the years.</summary>
        public static List<string> GWPTotalOnlyList => GWPSummeryList;

        /// <summary>The cost lines of the LCC calculation.</summary>
        public static List<string> DefaultList => new()
        {
            "acquire", "maintain", "restore", "manage", "supply", "cleaning", "income",
            "nonrecurringcost", "nonrecurringincome", "endoflife", "gwpprice", "residual"
        };

        public static List<string> DefaultListWithNpvWR => new(DefaultList) { "netpresentvalue" };

        public static List<string> DefaultListWithNpvWOR => new(DefaultList.Where(c => c != "residual")) { "netpresentvaluewithoutresidual" };

        public static List<string> NetPresentValuesWithoutResidualOnlyList => new() { "netpresentvaluewithoutresidual" };

        public static List<string> ShortMasterList => new(DefaultList) { "netpresentvalue" };

        public static List<string> MasterList => new(DefaultList)
        {
            "netpresentvalue", "netpresentvaluewithoutresidual",
            "annuityvalue", "annuitywhitoutresidualvalue",
            "npvpersquaremeter", "npvpersquaremeterwithoutresidual",
            "annuityvaluepersquaremeter", "annuityvaluepersquaremeterwithoutresidual"
        };
    }
}
