/*
 * Turns LCA export nodes into LcBasicFields lines. AddLcaExNodeChild takes one node along with the
 * lines built so far. It returns a group line for super-category nodes, a costed line for
 * construction nodes, and null for any other type. For a construction node it finds the node's
 * results by id, flattens them into a module-keyed dictionary, and reads each module's GWP from
 * the "9999" set. A product node instead raises the lifetime of its nearest construction
 * ancestor's line, so that line must already be in the list when the product arrives.
 */
using LccByg3.Utils;
using LcModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LccByg3.Utils
{
    public static class LcaLineFactory
    {
        /// <summary>
        /// A null result means the node produces no new line; product, model, stage and unknown
        /// types all end here.
        /// </summary>
        public static LcBasicFields? AddLcaExNodeChild(List<LcBasicFields> lines, LcaExNode child, LcaExProject exProject)
        {
            // These fixed values are copied into every construction line's Maintenance and Restore
            // fields.
            int maintenance = 1;
            int restore = 125;
            switch (child.node_type)
            {
                case "ElementSuperCategoryInstance":
                    return new LcBasicFields
                    {
                        Group = child.GetName(),
                        Name = child.GetName(),
                        Type = "group",
                        Id = child.id
                    };
                case "ConstructionInstance":
                    // The unit is lower-cased first, so both "PCS" and "pcs" become "stk"; a
                    // missing unit stays null.
                    string? unit = child.construction_amount_unit?.ToLower();
                    if (unit == "pcs")
                        unit = "stk";
                    var faseSets = GetResults(child, exProject);
                    // When the results have no B4 module, the B4C4 value is used instead. A node
                    // with only B4C4 = 12.5 therefore gets 12.5 in both Gwp_B4 and Gwp_B4_C4.
                    var modB4 = GetGwp(faseSets, "B4");
                    if (!modB4.HasValue)
                        modB4 = GetGwp(faseSets, "B4C4");
                    // Module names that MakeModules never adds, such as A1 or B1, give null.
                    // Lifetime starts as the construction node's own lifespan, and product nodes
                    // below it can only raise it.
                    return new LcBasicFields
                    {
                        Gwp_A1_A3 = GetGwp(faseSets, "A1to3"),
                        Gwp_B4_C4 = GetGwp(faseSets, "B4C4"),
                        Gwp_A1 = GetGwp(faseSets, "A1"),
                        Gwp_A2 = GetGwp(faseSets, "A2"),
                        Gwp_A3 = GetGwp(faseSets, "A3"),
                        Gwp_A4 = GetGwp(faseSets, "A4"),
                        Gwp_A5 = GetGwp(faseSets, "A5"),
                        Gwp_B1 = GetGwp(faseSets, "B1"),
                        Gwp_B2 = GetGwp(faseSets, "B2"),
                        B2_Units = "peryear",
                        Gwp_B3 = GetGwp(faseSets, "B3"),
                        B3_Units = "peryear",
                        Gwp_B4 = modB4,
                        B4_Units = "peryear",
                        Gwp_B5 = GetGwp(faseSets, "B5"),
                        B5_Units = "peryear",
                        Gwp_B6 = GetGwp(faseSets, "B6"),
                        B6_Units = "peryear",
                        Gwp_C1 = GetGwp(faseSets, "C1"),
                        C1_Units = "peryear",
                        Gwp_C2 = GetGwp(faseSets, "C2"),
                        C2_Units = "peryear",
                        Gwp_C3 = GetGwp(faseSets, "C3"),
                        C3_Units = "peryear",
                        Gwp_C4 = GetGwp(faseSets, "C4"),
                        C4_Units = "peryear",
                        Gwp_D = GetGwp(faseSets, "D"),
                        Id = child.id,
                        Type = "acquiremaintainrestore",
                        Name = child.GetName(),
                        Amount = child.construction_amount,
                        Units = unit,
                        Lifetime = child.product_lifespan,
                        Maintenance = maintenance,
                        Restore = restore
                    };
                case "ProductInstance":
                    //set lifetime on construction
                    var ancestor = GetAncestor(child, exProject, "ConstructionInstance");
                    // Only lines already in the list can be found, so a product handled before its
                    // construction line changes nothing.
                    var ancestorLine = lines.Where(x => x.Id == ancestor.id).FirstOrDefault();
                    if(ancestorLine != null)
                    {
                        var lifespan = child.product_lifespan;
                        // Keeps the larger value: a line at 30 that meets product lifespans of 50
                        // and then 20 ends at 50.
                        if(lifespan > ancestorLine.Lifetime)
                        {
                            ancestorLine.Lifetime = lifespan;
                        }
                    }
                    break;
                case "ElementModelInstance":
                    break;
                case "StageInstance":
                    break;
            }
            return null;
        }
        static LcaExNode GetAncestor(LcaExNode node, LcaExProject exProject, string ancestortype)
        {
            // The walk moves to the parent before testing, so the starting node is never returned,
            // even when it has the wanted type.
            do
            {
                // First throws if no model node has the parent id.
                node = exProject.Model.Where(x => x.id == node.parent).First();
            }
            while (node != null && node.node_type != ancestortype);
            return node;
        }

        static decimal? GetGwp(Dictionary<string,LcaExFaseSet>? dic, string modulename)
        {
            if (dic == null)
                return null;
            // A missing key leaves res null, and the method returns null instead of zero, so an
            // absent module stays distinct from a zero value.
            dic.TryGetValue(modulename, out var res);
            if (res == null)
                return null;
            // Only the "9999" set is read. Convert.ToDecimal keeps at most seven significant
            // digits of the float.
            return Convert.ToDecimal(res._9999.GWP);
        }

        static Dictionary<string,LcaExFaseSet> MakeModules(LcaExResult res)
        {
            // The keys match the JSON property names, so GetGwp looks modules up by the same
            // strings. Each key is added at most once, and null modules are left out rather than
            // stored.
            Dictionary<string, LcaExFaseSet> modules = new();
            if (res.SumEx != null)
                modules.Add("SumEx", res.SumEx);
            if(res.Sum != null)
                modules.Add("Sum", res.Sum);
            if (res.SumD != null)
                modules.Add("SumD", res.SumD);
            if(res.SumNew != null)
                modules.Add("SumNew", res.SumNew);
            if(res.D != null)
                modules.Add("D", res.D);
            if(res.B4C4 !=null) 
                modules.Add("B4C4", res.B4C4);
            if(res.A4 != null)
                modules.Add("A4", res.A4);
            if(res.C4 != null)
                modules.Add("C4", res.C4);
            if(res.B4 != null)
                modules.Add("B4", res.B4);
            if(res.A5 != null)
                modules.Add("A5", res.A5);
            if(res.A1to3 != null)
                modules.Add("A1to3", res.A1to3);
            return modules;
        }

        static Dictionary<string, LcaExFaseSet>? GetResults(LcaExNode child, LcaExProject exProject)
        {
            LcaExResult? results;
            // Results are keyed by node id. A node with no entry gets null, which makes every
            // GetGwp call for it return null.
            exProject.Results.TryGetValue(child.id, out results);
            if (results != null)
                return MakeModules(results);
            return null;
        }
    }
}
