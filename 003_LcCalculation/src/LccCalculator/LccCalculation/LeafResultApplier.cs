using LcModel;

namespace LcCalculation;

public static class LeafResultApplier
{
    /// <summary>
    /// Applies computed line values back onto the model.
    /// </summary>
    public static void Apply(
        LeafSnapshotBuilder.Snapshot snapshot,
        IReadOnlyList<LeafResult> results)
    {
        foreach (var result in results)
        {
            var node = snapshot.NodeMap[result.NodeId];
            // Nodes without LcResultValues are skipped and keep their old values.
            if (node.ResultValues is not LcResultValues resultValues)
                continue;

            // Replace all cost lines with newly computed values.
            foreach (var line in resultValues.Costs)
            {
                // A null CostType matches a line stored under the empty-string key.
                var key = line.CostType ?? "";
                if (result.Lines.TryGetValue(key, out var values))
                {
                    // The result array itself is assigned, so the node and the result share it.
                    line.Values = values;
                }
                else
                {
                    // Cost lines with no computed values are zeroed.
                    line.Values = new decimal[121];
                }
                line.UnsummedValues = new decimal[121];
            }

            // Add any lines that aren't in Costs (e.g. "residual").
            foreach (var (costType, values) in result.Lines)
            {
                var line = resultValues.GetLine(costType, 120);
                // Skips lines whose Values the first loop has already set to this same array.
                if (!ReferenceEquals(line.Values, values))
                    line.Values = values;
            }
        }
    }

    /// <summary>
    /// Applies plan maintenance values onto version nodes.
    /// </summary>
    public static void ApplyPlanMaintenance(
        LeafSnapshotBuilder.Snapshot snapshot,
        IReadOnlyList<decimal[]> planLines)
    {
        for (var i = 0; i < snapshot.PlanInputs.Count; i++)
        {
            // Assumes each plan node is an LcVersion and that planLines is in the same order as
            // PlanInputs.
            var version = (LcVersion)snapshot.NodeMap[snapshot.PlanInputs[i].VersionNodeId];
            version.PlanMaintenanceLine = planLines[i];
        }
    }
}
