/*
 * Runs the life-cycle calculation for a project and serves the results to the frontend as cached
 * DataSets and posting collections. Calculate clears both caches through UpdateNode and builds an
 * input snapshot from the project and its rate book. It then evaluates the leaves, writes their
 * results and the yearly plan-maintenance lines back, and rolls the versions up. GetPostings and
 * GetDataSet build their output lazily from the project given to the constructor and keep it until
 * the next UpdateNode. Concurrency is static, so all instances share it.
 */
using System.Data;
using System.Collections.ObjectModel;
using LcModel;
using LcCalculation;
using LcInterfaces;
using System.Collections.Concurrent;
using System.Linq;

namespace LcServices;

public class LcCalulationService : ICalulationService
{
    private LcProject? _project;
    /// <summary>
    /// Cache of built DataSets keyed by dataset name; it is emptied by UpdateNode.
    /// </summary>
    private ConcurrentDictionary<string, DataSet> dataSets = new ConcurrentDictionary<string, DataSet>();
    /// <summary>
    /// Cache of posting collections keyed by the names GetPostings accepts; it is emptied by
    /// UpdateNode.
    /// </summary>
    private ConcurrentDictionary<string, ObservableCollection<LcNode>> postingCollections = new ConcurrentDictionary<string, ObservableCollection<LcNode>>();

    /// <summary>
    /// Tunable parallelism for the calculation engine. Defaults to
    /// <see cref="ParallelCalcConcurrency"/>; assign directly to override.
    /// </summary>
    public static ICalcConcurrency Concurrency { get; set; } = new ParallelCalcConcurrency();

    public LcCalulationService(LcProject project)
    {
        _project = project;
        // The scheduler gets a lambda rather than the current value, so a later assignment to
        // Concurrency reaches scheduled recalculations too.
        project.RecalcScheduler = new RecalcScheduler(project, () => Concurrency);
    }

    /// <summary>
    /// The order matters: caches are dropped first, leaf results are written before the plan lines,
    /// and the roll-up runs last so that sums see every written value.
    /// </summary>
    public void Calculate(LcProject project)
    {
        // Only empties the DataSet and posting caches, so that the next Get call rebuilds from the
        // fresh results.
        UpdateNode(project);

        // Inputs snapshot.
        RateBook book = RateBook.FromProject(project);
        LeafSnapshotBuilder.Snapshot snapshot = LeafSnapshotBuilder.Build(project, book);

        // Leaf evaluation, then the sequential apply step writes the results.
        LeafResult[] results = LccCalculator.Calculate(snapshot, Concurrency);
        LeafResultApplier.Apply(snapshot, results);

        // Every version's plan-maintenance line is reset to null first, so a version that gets no
        // plan input this run does not keep last run's line.
        var versions = project.Versions?.Children?.OfType<LcVersion>() ?? Enumerable.Empty<LcVersion>();
        foreach (var v in versions)
            v.PlanMaintenanceLine = null;

        // One yearly line is computed per plan input in the snapshot, in the same order, and
        // ApplyPlanMaintenance writes them back against that snapshot.
        var planYears = snapshot.PlanInputs
            .Select(MaintenancePlanCalculator.YearlyLine)
            .ToArray();
        LeafResultApplier.ApplyPlanMaintenance(snapshot, planYears);

        // Roll the results up bottom-up.
        project.Versions?.CalculateThenSum();
    }
    

    /// <summary>
    /// For the frontend graphs
    /// </summary>
    public ObservableCollection<LcNode> GetPostings(string name)
    {
        // A cached collection is returned as the same instance, so UI bindings that hold it stay
        // attached until UpdateNode clears the cache.
        if (postingCollections.TryGetValue(name, out ObservableCollection<LcNode>? coll))
        {
            return coll;
        }
        else
        {
            coll = new ObservableCollection<LcNode>();
        }

        // Some names add one entry per version, such as "costsbyrows". Others, such as
        // "perareaunit", add one LcSelection that spans all versions. A name not listed here
        // yields an empty collection, and that empty collection is cached too.
        switch (name)
        {
            case "costsbyrows":
                foreach (var v in _project!.Versions!.Children!)
                {
                   coll.Add(v.Results.CostbyRowsResults);
                }
                break;
            case "perareaunit":
                    coll.Add(new LcSelection(_project!.Versions!.Children!.Select(v=>v.Results.CostByAreaPostings)));
                break;
            case "netpresentvalues":
                // The with expression copies each version's LCC postings under the version label,
                // so the stored postings keep their own Name.
                coll.Add(new LcSelection(_project!.Versions!.Children!.Select(v => v.Results.PostingsLcc with {Name = v.Label})));
                break;
            case "costsbygroup":
                foreach (var v in _project!.Versions!.Children!)
                {
                   coll.Add(v.Results.CostByGroupResults);
                }
                break;
            case "costsbyprimary":
                foreach (var v in _project!.Versions!.Children!)
                {
                   coll.Add(v.Results.CostByPrimaryResults);
                }
                break;
            case "costsbysecondary":
                foreach (var v in _project!.Versions!.Children!)
                {
                   coll.Add(v.Results.CostBySecondaryResults);
                }
                break;
            case "costsbycode":
                foreach (var v in _project!.Versions!.Children!)
                {
                   coll.Add(v.Results.CostByCodeResults);
                }
                break;
            case "gwp":
                    coll.Add(new LcSelection(_project!.Versions!.Children!.Select(v => new LcaPostingsWithName(v.Label, v.Results.PostingsLca))));
                break;
            case "gwpbycode":
                foreach (var v in _project!.Versions!.Children!)
                {
                   coll.Add(v.Results.GwpByCodeResults);
                }
                break;
        }
        // If another thread cached this name first, TryAdd fails and the caller gets its own
        // uncached collection rather than the stored one.
        postingCollections.TryAdd(name, coll);
        return coll;
    }

    /// <summary>
    /// The node argument is not read; any call clears both caches completely.
    /// </summary>
    public void UpdateNode(INode node)
    {
        dataSets.Clear();
        postingCollections.Clear();
    }

    public DataSet? GetDataSet(string datasetname)
    {
        if (dataSets.TryGetValue(datasetname, out DataSet? ds))
        {
            return ds;
        }
        // Returns null without caching when LcDataSet.Create yields nothing, so the next call for
        // that name tries to build it again.
        ds = LcDataSet.Create(_project!, datasetname);
        if (ds == null)
        {
            return null;
        }
        ds.DataSetName = datasetname;
        dataSets.AddOrUpdate(datasetname, ds, (string key, DataSet oldValue) => ds);
        // Rounding and renaming happen after the set is cached, but they change the same instance,
        // so the cached copy ends up rounded and renamed too.
        RoundValues(ds);
        FixColumnamesForBinding(ds);
        return ds;
    }

    /// <summary>
    /// Each value in a decimal column is parsed from its string form and replaced by Decimal.Round,
    /// which rounds halves to even: 2.5 becomes 2 and 3.5 becomes 4. DBNull turns into an empty
    /// string, which fails the parse, so empty cells stay empty.
    /// </summary>
    private void RoundValues(DataSet ds)
    {
        foreach (DataTable dt in ds.Tables)
        {
            foreach (DataRow dr in dt.Rows)
            {
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    if (dt.Columns[i].DataType == typeof(decimal) && decimal.TryParse(dr[i].ToString(), out decimal dec))
                    {
                        dr[i] = Decimal.Round(dec);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Gives any table whose name is shorter than two characters the name "Table_" plus its index,
    /// for example "Table_0".
    /// </summary>
    private void NameTables(DataSet? ds)
    {
        if (ds == null)
        {
            return;
        }
        for (int i = 0; i < ds.Tables.Count; i++)
        {
            if (ds.Tables[i].TableName.Length < 2)
            {
                ds.Tables[i].TableName = "Table_" + i;
            }
        }
    }

    /// <summary>
    /// Replaces ( ) [ ] / \ and . with '-' in every column name. For example "Cost (SEK)" becomes
    /// "Cost -SEK-". If the new name is already taken in the same table, "1" is appended until it
    /// is unique, so "a.b" next to an existing "a-b" becomes "a-b1".
    /// </summary>
    private static void FixColumnamesForBinding(DataSet? ds)
    {
        if (ds == null)
        {
            return;
        }
        foreach (DataTable dt in ds.Tables)
        {
            foreach (DataColumn dc in dt.Columns)
            {
                string orgColumn = dc.ColumnName;
                string targetColumn = orgColumn.Replace('(', '-');
                targetColumn = targetColumn.Replace(')', '-');
                targetColumn = targetColumn.Replace('[', '-');
                targetColumn = targetColumn.Replace(']', '-');
                targetColumn = targetColumn.Replace('/', '-');
                targetColumn = targetColumn.Replace('\\', '-');
                targetColumn = targetColumn.Replace('.', '-');

                if (targetColumn != orgColumn)
                {
                    while (dt.Columns.Contains(targetColumn))
                    {
                        targetColumn += "1";
                    }
                }
                dc.ColumnName = targetColumn;
            }
        }
    }
}
