/*
 * Builds and reshapes life-cycle node trees: it clones templates into parents, creates and merges
 * rows, and flattens trees into templates. It also copies rows into new alternatives and swaps the
 * GWP modules under a row. Most operations clone their source before attaching it, so the source
 * tree stays as it was. ReplaceGwpModules suspends the target version's calculation, clears old
 * modules through DeleteGwpModules, and copies the matching source modules into the acquire,
 * maintain, restore, supply and end-of-life nodes. AddEmptyGwpModules and CreateRow supply the
 * starting node shapes that these operations fill.
 */
using System;
using System.IO.Compression;
using System.Numerics;
using static LcConstants;
using LcElementReplacer;
using LcInterfaces;
using LcModel;

namespace LcServices;
public class LcFactoryService : ILcFactoryService
{

    /// <summary>
    /// Each template is cloned and cast to LcRow, so a template whose clone is not an LcRow throws
    /// InvalidCastException.
    /// </summary>
    public void AddFromTemplates(LcNode target, IEnumerable<LcNode> templates)
    {
        foreach (LcNode template in templates)
        {
            LcNode clone = (LcRow)template.Clone()!;

            target.AddChild(clone);
        }
    }

    public LcNode Clone(LcNode source)
    {
        LcNode? copy;
        copy = (LcNode?)source.Clone();
 
        return copy!;
    }

    /// <summary>
    /// Any negative index is passed on as -1, so -5 and -1 behave the same. Zero and above insert
    /// at that position.
    /// </summary>
    public LcNode AddCloneToParent(LcNode source, LcNode parent, int index = -1)
    {
        LcNode? copy;
        copy = (LcNode?)source.Clone();
        if (index >= 0)
        {
            parent.AddChild(copy!, index);
        }
        else
        {
            parent.AddChild(copy!, -1);
        }
 
        return copy!;
    }

    /// <summary>
    /// If the target has no version, it returns before anything is deleted. Otherwise existing
    /// modules are removed and source modules are copied into the first matching phase node, with
    /// calculation suspended until all copies are in place.
    /// </summary>
    public void ReplaceGwpModules(LcNode source, LcNode target)
    {
        LcNode? s = source.GetSourceNode();
        // Copies are named after the source plus its source node's label, for example "Concrete -
        // (Wall)". If there is no source node, the label part is empty.
        string name = source.Name + " - (" + s?.Label + ")";


        LcVersion? version = target.GetVersion();
        if (version == null)
        {
            return;
        }
        version.SuspendCalculation();
        DeleteGwpModules(target);

        string description = s != null ? s.Label : source.Label;

        string[] maintainCodes = ["b2", "b3"];
        string[] restoreCodes = ["b4", "b5", "c3", "c4"];
        string[] supplyCodes = ["b6", "b7"];
        string[] eolCodes = ["d"];
        (LcNode? Parent, Func<LcNode, bool> Matches, bool ScaleForKwh)[] groupSpecs =
        [
            (target.Flats.FirstOrDefault(f => f is LcModel.LcAcquire), m => m.Code.ToLower().StartsWith("a"), false),
            (target.Flats.FirstOrDefault(f => f is LcModel.LcMaintain), m => maintainCodes.Contains(m.Code.ToLower()), false),
            (target.Flats.FirstOrDefault(f => f is LcModel.LcRestore), m => restoreCodes.Contains(m.Code.ToLower()), false),
            (target.Flats.FirstOrDefault(f => f is LcModel.LcSupply), m => supplyCodes.Contains(m.Code.ToLower()), true),
            (target.Flats.FirstOrDefault(f => f is LcModel.LcEndOfLife), m => eolCodes.Contains(m.Code.ToLower()), false),
        ];
        foreach ((LcNode? parent, Func<LcNode, bool> matches, bool scaleForKwh) in groupSpecs)
        {
            // A phase node missing from the target is skipped, so the modules for that phase are
            // dropped.
            if (parent is null) { continue; }
            // Module codes are compared in lower case, so "A1_3" matches the acquire rule, which
            // checks for a leading "a", and "B6" matches the supply codes.
            foreach (LcModel.LcModule module in source.Flats.Where(f => f is LcModel.LcModule && matches(f)).Cast<LcModel.LcModule>())
            {
                LcNode copy = (LcNode)module.Clone()!;
                copy.Name = name;
                copy.Description = description;
                // RefUUID links each copy back to the node it was taken from.
                copy.RefUUID = source.UUID.ToString();

                // Only supply modules are rescaled, and only from MWh to kWh, for example a GWP of
                // 200 per MWh becomes 0.2 per kWh. Other unit pairs are copied unchanged.
                if (scaleForKwh)
                {
                    if ((source.Units?.ToLower() == "mwh") )
                    {
                        if (target.Units?.ToLower() == "kwh") 
                        {copy.GWP = copy.GWP * 0.001M;}
                    }
                }

                parent.AddChild(copy);
            }
        }
        version.ResumeCalculation();
    }


    /// <summary>
    /// Walks up from the node and joins parent names with " - ", stopping below the tree. For tree
    /// T &gt; A &gt; B &gt; row the result is "A - B". A row directly under T gets T's name, and a
    /// node without a parent gets its own name.
    /// </summary>
    private static string MakeNodeGroupname(LcNode tree, LcNode node)
    {
        if (node.Parent == null)
        {
            return node.Name;
        }
        if (node.Parent == tree)
        {
            return tree.Name;
        }
        var name = "";
        // The non-short-circuit & evaluates all three comparisons each time; none of them
        // dereferences node.Parent, so a null parent ends the loop without an exception.
        while (node.Parent != null & node != tree & node.Parent != tree)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = node.Parent.Name;
            }
            else
            {
                name = node.Parent.Name + " - " + name;
            }
            node = node.Parent;
        }
        return name;
    }

    public void DeleteGwpModules(LcNode subject)
    {
        // The matches are copied with ToList before any deletion, so removing children does not
        // alter the sequence being walked.
        foreach (LcNode f in subject.Flats.Where(f => (f is LcModel.LcModule) || (f is LcModel.LcContruction)).ToList()) {
            LcNode? parent = f.Parent;
            // A module wrapped in an LcBaseNode is removed together with its wrapper by deleting
            // the wrapper from its parent.
            if (parent is LcBaseNode)
            {parent!.Parent!.DeleteChild(parent, true);}
            else
            {f.Parent?.DeleteChild(f, true);}
        }
    }
   

    public void AddEmptyGwpModules(LcNode subject, string description)
    {
        DeleteGwpModules(subject);
        string[] codes;
        // Picks the module codes by row type: eight codes for acquiremaintainrestore, three for
        // supply, and three for any other type.
        switch (subject.Type)
        {
            case "acquiremaintainrestore":
                 codes = ["A1_3", "B1", "B2", "B3", "B4", "C3", "C4", "D"];
                break;
            case "supply":
                codes = ["B6", "B7", "D"];
                break;
            default:
                codes = ["B1", "B2", "B3", "D"];
                break;
        }
        // The modules are collected under a temporary "Generic" node, so ReplaceGwpModules can
        // copy them into the subject as if they came from a real source.
        var fakeTreeSource = new LcNode() { Name = "Generic" };
        foreach (string code in codes)
        {
            var bn = new LcBaseNode();

            LcModel.LcModule n = new LcModel.LcModule() { Code = code, Name = description };
            if (subject.Type == "supply")
            {
                // Supply modules are given per-year units.
                n.Units = "peryear";
            }

            fakeTreeSource.AddChild(n);
        }

        ReplaceGwpModules(fakeTreeSource, subject);
        subject.SetParent(subject.Parent);
    }

    /// <summary>
    /// Since we don't allow for subgroups inside the factories we have to flatten the nodetree to get templates for the factory, based on criterions 
    /// </summary>
    public LcNode FlattenNodetreeForUseInInput(LcNode tree)
    {
        // Rows and criteria that share a path name are gathered under one new parent. The key
        // prefix keeps a criteria set and a group with the same path apart.
        Dictionary<string, LcNode> nodes = new Dictionary<string, LcNode>();
        foreach (LcNode row in tree.Flats.Where(c => (c is LcRow) || (c is LcCriterion)))
        {
            Console.WriteLine(row.Name);
            string nodename = MakeNodeGroupname(tree, row);
            string key = (row is LcCriterion ? "criteria:" : "group:") + nodename;
            if (!nodes.TryGetValue(key, out LcNode? parent))
            {
                if (row is LcCriterion)
                {
                    parent = new LcCriteria() { Name = nodename };
                }
                else
                {
                    parent = new LcGroup() { Name = nodename };
                    // A new group takes its schedule and interval fields from the row's original
                    // parent group. Only groups directly under the tree also take its label, code,
                    // texts and attributes.
                    if (row.Parent is LcGroup)
                    {
                        parent.Start = row.Parent.Start;
                        parent.End = row.Parent.End;
                        parent.MaintenanceInterval = row.Parent.MaintenanceInterval;
                        parent.RestoreInterval = row.Parent.RestoreInterval;
                        if (row.Parent.Parent == tree)
                        {
                            CopyGroupFields(row.Parent, parent);
                        }
                    }
                }
                nodes.Add(key, parent);
            }
            // A clone is attached, so the input tree keeps its rows.
            parent.AddChild((LcNode)row.Clone()!);
        }
        LcNode file = new LcNode() { Name = tree.Name };
        foreach (var item in nodes.Values)
        {
            file.AddChild(item);
        }
        return file;
    }

    /// <summary>
    /// Copy the fields set on a group onto its replacement.
    /// The label is only copied when it is not inherited.
    /// </summary>
    private static void CopyGroupFields(LcNode source, LcNode group)
    {
        if (!source.LabelIsInherited)
        {
            group.Label = source.Label;
        }
        if (!string.IsNullOrEmpty(source.Code)) { group.Code = source.Code; }
        if (!string.IsNullOrEmpty(source.Description)) { group.Description = source.Description; }
        if (!string.IsNullOrEmpty(source.Indexdevelopment)) { group.Indexdevelopment = source.Indexdevelopment; }
        if (!string.IsNullOrEmpty(source.ImpactDevelopment)) { group.ImpactDevelopment = source.ImpactDevelopment; }
        if (source.Attributes is not null)
        {
            group.AddChild((LcNode)source.Attributes.Clone()!);
        }
    }

    /// <summary>
    /// Only acquiremaintainrestore rows get children. With wrapping the shape is Row &gt; BaseNode
    /// &gt; Acquire &gt; (BaseNode &gt; Maintain, BaseNode &gt; Restore); without it, Row &gt;
    /// Acquire &gt; (Maintain, Restore). Other types return an empty row.
    /// </summary>
    public LcRow CreateRow(LcRowtypeEnum rowtype, bool wrapinbasenode)
    {
        LcRow row = new LcRow() { Type = rowtype.ToString() };
        if (rowtype == LcRowtypeEnum.acquiremaintainrestore)
        {


            LcNode temp = new LcAcquire() { Name = "Acquire" };
            LcNode maintain = new LcMaintain() { Name = "Maintain" };
            LcNode restore = new LcRestore() { Name = "Restore" };
            if (wrapinbasenode)
            {
                maintain = WrapInBaseNode(maintain);
                restore = WrapInBaseNode(restore);
                temp.AddChild(maintain);
                temp.AddChild(restore);
                temp = WrapInBaseNode(temp);
            }
            else
            {
                temp.AddChild(maintain);
                temp.AddChild(restore);
            }
            row.AddChild(temp);
        }
        return row;
    }

    private static LcNode WrapInBaseNode(LcNode child)
    {
        LcNode temp = new LcBaseNode();
        temp.AddChild(child);
        return temp;
    }

    /// <summary>
    /// Returns null for an empty pool. Otherwise it builds one acquiremaintainrestore row that
    /// stands for the whole pool, and writes values on the base node wrapper when there is one.
    /// </summary>
    public LcNode MergeRows(string newname, IEnumerable<LcNode> pool, bool wrapInBaseNode)
    {
        int demoMaintenance = 1;
        int demoRestore = 125;
        LcNode? p = pool.FirstOrDefault();
        if (p == null)
        {
            return null;
        }


        // Falls back to the version's End when it has no Lifetime; this value is used only when no
        // acquire node has a lifetime.
        int? lifetime = p.GetVersion()!.Lifetime ?? p.GetVersion()!.End;
        List<LcNode>? flats = pool.SelectMany(p => p.Flats).ToList();
        LcNode row = CreateRow(LcRowtypeEnum.acquiremaintainrestore, wrapInBaseNode);
        row.Name = newname;
        row.FirstChild!.Amount = demoMaintenance;
        LcNode acquire = row.Flats.Where(f => f is LcAcquire).FirstOrDefault()!;
        LcNode? baseNode = acquire.Parent as LcBaseNode ?? acquire;
        // Averages the acquire lifetimes and rounds halves to even: lifetimes 20 and 25 give 22.5,
        // which becomes 22.
        baseNode!.Lifetime = (int)Math.Round(flats.Where(f => f is LcAcquire).Average(f => f.Lifetime) ?? lifetime!.Value);
        // Sums amount times unit price of each pool row's first child: amounts 2 at 100 and 1 at
        // 50 give 250.
        baseNode!.Unitprice = pool.Sum(p => p.FirstChild!.Amount * p.FirstChild.Unitprice);
        
        decimal? maintenance = flats.Where(f => f is LcMaintain).Average(f => f.Maintenance);
        LcNode? m = row.Flats.Where(f => f is LcMaintain).FirstOrDefault();
        (m!.Parent as LcBaseNode ?? m).Maintenance = maintenance ?? 2;
        LcNode? r = row.Flats.Where(f => f is LcRestore).FirstOrDefault();
        (r!.Parent as LcBaseNode ?? r).Restore = demoRestore;


        return row;
    }


    /// <summary>
    /// Each pool node is cloned into its own new version, which copies the scenario, period and
    /// floor-area settings of the node's current version. The clone sits inside a group named after
    /// the row label. An empty pool returns an empty list.
    /// </summary>
    public IEnumerable<LcVersion> CopyRowsToNewAlternatives(IEnumerable<LcNode> pool)
    {

        List<LcVersion> output = [];
        if (!pool.Any())
        {
            return output;
        }
        foreach (var p in pool)
        {
            LcNode row = (LcNode)p.Clone()!;
            LcVersion? alt = p.GetVersion();
            LcVersion newversion = new ()
            {
                Name = p.Label,
                Indexdevelopment = alt!.Indexdevelopment,
                ImpactScenario = alt.ImpactScenario,
                ShadowpriceScenario = alt.ShadowpriceScenario,
                Start = alt.Start,
                End = alt.End,
                GrossFloorArea = alt.GrossFloorArea,
                Description = p.Information?.InnerTextsFiltered
            };
            LcGroup group = new()
            {
                Name = row.Label,

            };
            newversion.AddChild(group);
            group.AddChild(row);
            output.Add(newversion);
        }
        return output;
    }


}
