/*
 * Turns a project into flat number records. Each version under the project's Versions node is
 * walked depth-first, and every recognised node that has ResultValues becomes one LeafInput. After
 * the walk, a version may also yield one MaintenancePlanInput. NodeMap is shared state: each
 * captured leaf or plan stores its own map index (map.Count - 1 right after the add), so a result
 * can be written back to its node through that index. Walk runs before CapturePlan for each
 * version, so a version's plan index always comes after the indices of its leaves.
 */
using LcModel;

namespace LcCalculation;

/// <summary>
/// One-time snapshot of a project's leaf nodes for the GPU calculation path.
///
/// Nothing GPU-facing reads nodes, properties or files live — this is captured
/// once here, then everything downstream works from plain numbers.
/// </summary>
public static class LeafSnapshotBuilder
{
    /// <param name="NodeMap">Snapshot index → node.</param>
    public sealed record Snapshot(IReadOnlyList<LeafInput> Leaves,
                                  IReadOnlyList<LcNode> NodeMap,
                                  IReadOnlyList<MaintenancePlanInput> PlanInputs);
    /// <summary>
    /// A null Versions node yields a snapshot with three empty lists.
    /// </summary>
    public static Snapshot Build(LcProject project, RateBook rates)
    {
        var leaves = new List<LeafInput>();
        var map = new List<LcNode>();
        var plans = new List<MaintenancePlanInput>();

        // OfType drops any child of Versions that is not an LcVersion, so such children are never
        // walked.
        foreach (var version in project.Versions?.Children.OfType<LcVersion>() ?? Enumerable.Empty<LcVersion>())
        {
            Walk(version, rates, leaves, map);
            CapturePlan(project, version, rates, plans, map);
        }
        return new Snapshot(leaves, map, plans);
    }

    private static void CapturePlan(LcProject project, LcVersion version,
                                    RateBook rates,
                                    List<MaintenancePlanInput> plans, List<LcNode> map)
    {
        // A plan exists only when the version names a calculation type, and that name equals the
        // Name of a prerequisite child. FirstOrDefault picks the first child on a duplicate name.
        if (string.IsNullOrEmpty(version.MaintenanceCalculationType)) return;

        var chosen = project.MaintenancePrerequisites?.Children
            .FirstOrDefault(c => c.Name == version.MaintenanceCalculationType);
        if (chosen is null) return;

        // Order is LOW, MID, HIGH.
        var tiers = chosen.Children.ToList();
        // With fewer than three tiers nothing is added, not even the version's NodeMap entry.
        // Tiers after the third are ignored.
        if (tiers.Count < 3) return;

        // Answers are the questions among the flattened leaves of the version's
        // Knowledge node.
        var flats = version.Knowledge?.Flats.OfType<LcQuestions>() ?? Enumerable.Empty<LcQuestions>();

        // The version is mapped only here. For example, if Walk mapped five nodes (indices 0 to
        // 4), the version gets index 5, and VersionNodeId is 5.
        map.Add(version);
        plans.Add(new MaintenancePlanInput(
            VersionNodeId: map.Count - 1,      // index the value is written back through
            EndYear: version.End ?? 0,
            GrossFloorArea: version.GrossFloorArea ?? 0,
            PriceLow: (double)(tiers[0].Unitprice ?? 0),
            PriceCenter: (double)(tiers[1].Unitprice ?? 0),
            PriceHigh: (double)(tiers[2].Unitprice ?? 0),
            OverallScore: LcQuestions.OverallNormalizedScore(flats),
            EscalateDiscountFactors: rates.EscalateDiscountFactors(version.DevelopmentSet,
                                                       version.Indexdevelopment)));
    }

    private static void Walk(LcNode node, RateBook rates, List<LeafInput> leaves, List<LcNode> map)
    {
        var kind = Classify(node);
        // A node of a known kind that has no ResultValues is neither mapped nor captured, but the
        // recursion below still reaches its children.
        if (kind is not null && node.ResultValues is not null)
        {
            map.Add(node);
            leaves.Add(Capture(node, kind.Value, map.Count - 1, rates));
        }
        // Children are walked either way.
        foreach (var child in node.Children) Walk(child, rates, leaves, map);
    }

    /// <summary>
    /// Type-pattern arms are tested in order, so a type that derives from an earlier arm's type
    /// takes that earlier kind. LcProduct is captured as Inert and keeps only the base fields set
    /// in Capture.
    /// </summary>
    private static LeafKind? Classify(LcNode node) => node switch
    {
        LcAcquire              => LeafKind.Acquire,
        LcRestore              => LeafKind.Restore,
        LcMaintain             => LeafKind.Maintain,
        LcCleaning             => LeafKind.Cleaning,
        LcSupply               => LeafKind.Supply,
        LcManage               => LeafKind.Manage,
        LcIncome               => LeafKind.Income,
        LcNonrecurringCost     => LeafKind.NonrecurringCost,
        LcNonRecurringIncome   => LeafKind.NonRecurringIncome,
        LcEndOfLife            => LeafKind.EndOfLife,
        LcModule               => LeafKind.Module,
        LcProduct              => LeafKind.Inert,
        _                      => null,
    };

    /// <summary>Reads the engine's base-level inputs for one leaf.</summary>
    private static LeafInput Capture(LcNode node, LeafKind kind, int nodeId, RateBook rates)
    {
        // A missing End becomes year 0. Factors are read once per leaf from the node's own
        // development set and index development.
        int end = node.End ?? 0;
        decimal[] factors = rates.EscalateDiscountFactors(node.DevelopmentSet, node.Indexdevelopment);

        // Modules skip the base record. Their cost type is fixed to "gwpprice", and their start is
        // the first Row child's Start plus ModuleStartOffset. GwpTotal uses lifted decimal?
        // multiplication, so a null amount or null GWP gives 0. PerYear is true when there are no
        // event years or when the units are "peryear".
        if (kind == LeafKind.Module)
        {
            var m = (LcModule)node;
            string code = m.Code ?? "";
            decimal? amount = m.FactoredAmount, factor = m.GWP;
            var l = new LeafInput
            {
                NodeId = nodeId, Kind = kind,
                CostTypeName = "gwpprice", GwpLineName = m.GWPCostType,
                Excluded = m.Exclude, EndYear = end, Start = (node.Row?.FirstChild?.Start ?? 0) + ModuleStartOffset(code),
                GwpTotal = amount * factor ?? 0M,
                PerYear = m.EventYears is null || m.Units == "peryear",
                EventYears = m.EventYears?.ToArray() ?? [],
                EscalateDiscountFactors = factors,
                EmissionFactors = m.GetEmmisionFactors(m.ImpactScenario, m.ImpactDevelopment, "gwpimpact")?.ToArray(),
                Shadowprices = m.GetShadowprices(m.ShadowpriceScenario)?.ToArray(),
            };
            return l;
        }

        // Base record for every non-module kind. The switch below adds only that kind's cost
        // fields to it through with-expressions.
        var leaf = new LeafInput { NodeId = nodeId, Kind = kind, CostTypeName = node.CostType,
                                   Excluded = false, EndYear = end, Start = node.Start ?? 0,
                                   EscalateDiscountFactors = factors };
        switch (kind)
        {
            case LeafKind.Acquire:
            {
                // Residual end is one year before the descendant Restore's start,
                // or 119 when there is none.
                var lr = (LcRestore?)node.GetDecendantOfType<LcRestore>();
                // A missing Restore, or a Restore with a null Start, falls back to 120, which
                // gives 119. A Restore starting at year 30 gives 29.
                int resStart = (lr?.Start ?? 120) - 1;
                // Min caps the residual end at the leaf's end. With end 25 and a Restore starting
                // at year 30, ResidualEndYear is 25.
                return leaf with { AcquisitionCost = node.AcquisitionCost ?? 0, Lifetime = node.Lifetime,
                                   ResidualEndYear = Math.Min(resStart, end) };
            }
            case LeafKind.Restore:
                return leaf with { Cost = node.OccurrenceCost ?? 0,
                                   AcquisitionCost = node.AcquisitionCost ?? 0,
                                   Lifetime = node.Lifetime,
                                   EventYears = node.EventYears?.ToArray() ?? [],
                                   HasImpact = node.HasImpactOnCalculation };
            case LeafKind.Maintain:
                return leaf with { Cost = node.OccurrenceCost ?? 0,
                                   EventYears = node.EventYears?.ToArray() ?? [] };
            case LeafKind.Cleaning:
                return leaf with { Cost = node.CleaningCost ?? 0 };
            case LeafKind.Supply:
                return leaf with { Cost = node.SupplyCost ?? 0 };
            case LeafKind.Manage:
                return leaf with { Cost = node.ManageCost ?? 0 };
            case LeafKind.Income:
                return leaf with { Cost = node.Income ?? 0 };
            case LeafKind.NonrecurringCost:
            // Nonrecurring cost and nonrecurring income both carry their amount in
            // AcquisitionCost, not in Cost.
            case LeafKind.NonRecurringIncome:
                return leaf with { AcquisitionCost = node.AcquisitionCost ?? 0 };
            case LeafKind.EndOfLife:
                return leaf with { Cost = node.OccurrenceCost ?? 0 };
            // Inert, and any kind without its own case, returns the base record unchanged.
            default:
                return leaf;
        }
    }

    /// <summary>Module start offset: a code holding 6, 7, d or a starts
    /// immediately, every other module waits one year.</summary>
    private static int ModuleStartOffset(string code) =>
        code.Contains('6', StringComparison.OrdinalIgnoreCase) ? 0
      : code.Contains('7', StringComparison.OrdinalIgnoreCase) ? 0
      : code.Contains('d', StringComparison.OrdinalIgnoreCase) ? 0
      : code.Contains('a', StringComparison.OrdinalIgnoreCase) ? 0
      : 1;
}
