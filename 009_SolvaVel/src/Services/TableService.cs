/*
 * Turns a table type key and a set of version nodes into a list of LcSelection objects for one
 * table. For most keys it collects precomputed results from each node's Results. Some keys give
 * one selection per node; others give a single selection with one named row per node. For the two
 * per-year keys it rebuilds one row per index from the node's unsummed totals arrays, using zero
 * for any cost type that is missing. The key "prerequisites" and any unknown key return null
 * rather than an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using LcModel;
namespace AlvaNor.Services;
public class TableService
{
    //Returns selection of postings or totals postings
    public List<LcSelection> MakeSelections(string tableType, string tabletitle, IEnumerable<LcNode> versions)
    {
        List<LcSelection> selections = new();
        switch (tableType)
        {
            case "costsbyrows":
                foreach (LcNode n in versions)
                {
                    selections.Add(n.Results.CostbyRowsResults);
                }
                return selections;
            case "netpresentvalues":
                // Each version adds one row, a copy of its LCC postings record made with a with
                // expression and named after the version label, so the record stored on the node
                // keeps its own name.
                selections.Add(new LcSelection(versions.Select(v => v.Results.PostingsLcc with { Name = v.Label })));
                return selections;
            case "gwp":
                selections.Add(new LcSelection(versions.Select(v => new LcaPostingsWithName(v.Label, v.Results.PostingsLca))));
                return selections;
            case "gwpbycode":
                foreach (LcNode n in versions)
                {
                    selections.Add(n.Results.GwpByCodeResults);
                }
                return selections;
            case "costsbygroup":
                foreach (LcNode n in versions)
                {
                    selections.Add(n.Results.CostByGroupResults);
                }
                return selections;
            case "costsbycode":
                foreach (LcNode n in versions)
                {
                    selections.Add(n.Results.CostByCodeResults);
                }
                return selections;
            case "prerequisites":
                return null;
            case "perareaunit":
            // Both keys share this body and give one selection of each version's cost-by-area
            // postings, relabelled with the version label.
            case "versionscompare":
                selections.Add(new LcSelection(versions.Select(v => v.Results.CostByAreaPostings with { Name = v.Label })));
                return selections;
            case "gwpmodulesperyear":
                foreach (LcNode n in versions)
                {
                    // These are the node's GWP totals, with one cost entry per life-cycle module
                    // type, each holding an UnsummedValues array.
                    LcResultValues r = n.Totals.GetByType(LcNewTotals.TotalsType.GWPtotals);
                    List<LcaPostingsWithName> rlist = new();
                    // Levetidscyklus CO2
                    // Find A1-A3
                    var gwpA1_A3 = r.Costs.FirstOrDefault(x => x.CostType == "gwpimpactA1_3");
                    var gwpB2 = r.Costs.FirstOrDefault(x => x.CostType == "gwpimpactB2");
                    var gwpB4 = r.Costs.FirstOrDefault(x => x.CostType == "gwpimpactB4");
                    var gwpB6 = r.Costs.FirstOrDefault(x => x.CostType == "gwpimpactB6");
                    var gwpB7 = r.Costs.FirstOrDefault(x => x.CostType == "gwpimpactB7");
                    var gwpC1 = r.Costs.FirstOrDefault(x => x.CostType == "gwpimpactC1");
                    var gwpC2 = r.Costs.FirstOrDefault(x => x.CostType == "gwpimpactC2");
                    var gwpC3 = r.Costs.FirstOrDefault(x => x.CostType == "gwpimpactC3");
                    var gwpC4 = r.Costs.FirstOrDefault(x => x.CostType == "gwpimpactC4");
                    var gwpD = r.Costs.FirstOrDefault(x => x.CostType == "gwpimpactD");
                    // If no A1-A3 entry exists, the loop is skipped and the node still gets a
                    // selection with no rows. Otherwise the row count follows the length of the
                    // A1-A3 array, and every other entry that is present is read at the same
                    // index, so it must be at least that long.
                    if (gwpA1_A3 != null)
                        for (int i1 = 0; i1 < gwpA1_A3.UnsummedValues.Length; i1++)
                        {
                            LcaPostings pp = new LcaPostings(gwpA1_A3 != null ? gwpA1_A3.UnsummedValues[i1] : 0m, gwpB2 != null ? gwpB2.UnsummedValues[i1] : 0m, gwpB4 != null ? gwpB4.UnsummedValues[i1] : 0m, gwpB6 != null ? gwpB6.UnsummedValues[i1] : 0m, gwpB7 != null ? gwpB7.UnsummedValues[i1] : 0m, gwpC1 != null ? gwpC1.UnsummedValues[i1] : 0m, gwpC2 != null ? gwpC2.UnsummedValues[i1] : 0m, gwpC3 != null ? gwpC3.UnsummedValues[i1] : 0m, gwpC4 != null ? gwpC4.UnsummedValues[i1] : 0m, gwpD != null ? gwpD.UnsummedValues[i1] : 0m);
                            // Each row is named by its index, for example "0", "1" and "2".
                            rlist.Add(new LcaPostingsWithName(i1.ToString(), pp));
                        }
                    // This selection is named with n.Name, whereas the single-selection cases
                    // above use each version's Label.
                    LcSelection select = new LcSelection(rlist) { Name = n.Name };
                    selections.Add(select);
                }
                return selections;
            case "costtypesperyear":
                foreach (LcNode n in versions)
                {
                    LcResultValues r = n.Totals.GetByType(LcNewTotals.TotalsType.Maintotals);
                    List<LccPostings> rlist = new();
                    var acquire = r.Costs.FirstOrDefault(x => x.CostType == "acquire");
                    var cleaning = r.Costs.FirstOrDefault(x => x.CostType == "cleaning");
                    var income = r.Costs.FirstOrDefault(x => x.CostType == "income");
                    var maintain = r.Costs.FirstOrDefault(x => x.CostType == "maintain");
                    var manage = r.Costs.FirstOrDefault(x => x.CostType == "manage");
                    var noneconomicImpacts = r.Costs.FirstOrDefault(x => x.CostType == "nonrecurringcost");
                    var noneconomyIncomes = r.Costs.FirstOrDefault(x => x.CostType == "nonrecurringincome");
                    var restore = r.Costs.FirstOrDefault(x => x.CostType == "restore");
                    var endOfLife = r.Costs.FirstOrDefault(x => x.CostType == "endoflife");
                    var supply = r.Costs.FirstOrDefault(x => x.CostType == "supply");
                    var residual = r.Costs.FirstOrDefault(x => x.CostType == "residual");
                    var CO2Price = r.Costs.FirstOrDefault(x => x.CostType == "gwpprice");
                    // This looks up the development set named by the node's DevelopmentSet among
                    // the project's development sets. The casts require the container to be an
                    // LcNode and the child that is found to be an LcDevelopmentSet.
                    LcDevelopmentSet dset = (LcDevelopmentSet)((LcNode)n.Project.DevelopmentSets).GetChildByName(n.DevelopmentSet);
                    int maxPeriods = 120;
                    // The factors are requested for 120 periods, and annuities[i1] is read for
                    // every index up to n.End, so the returned array must reach that index.
                    decimal[] annuities = dset.Annuityfactors(maxPeriods);
                    // The bound includes n.End: with End = 30 the loop builds 31 rows named "0" to
                    // "30", and every cost entry that is present needs at least End + 1 values.
                    for (int i1 = 0; i1 < n.End + 1; i1++)
                    {
                        // The annuity factor always comes from dset. Each of the other twelve
                        // series falls back to zero when its cost type is missing from the main
                        // totals.
                        rlist.Add(new LccPostings(acquire != null ? acquire.UnsummedValues[i1] : 0m, cleaning != null ? cleaning.UnsummedValues[i1] : 0m, income != null ? income.UnsummedValues[i1] : 0m, maintain != null ? maintain.UnsummedValues[i1] : 0m, manage != null ? manage.UnsummedValues[i1] : 0m, noneconomicImpacts != null ? noneconomicImpacts.UnsummedValues[i1] : 0m, noneconomyIncomes != null ? noneconomyIncomes.UnsummedValues[i1] : 0m, restore != null ? restore.UnsummedValues[i1] : 0m, endOfLife != null ? endOfLife.UnsummedValues[i1] : 0m, supply != null ? supply.UnsummedValues[i1] : 0m, residual != null ? residual.UnsummedValues[i1] : 0m, annuities[i1], CO2Price != null ? CO2Price.UnsummedValues[i1] : 0m) { Name = i1.ToString() });
                    }
                    LcSelection select = new LcSelection(rlist) { Name = n.Name };
                    selections.Add(select);
                }
                return selections;
            default:
                return null;
        }
    }
}
