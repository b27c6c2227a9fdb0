/*
 * Exports a tree of LcNode objects as delimiter-separated text. ExportAsCsv picks the LcRow and
 * LcGroup nodes from the tree and wraps each in an LcTablifiedNode, which flattens values from the
 * node, its ancestors, its first child and its maintain/restore descendants into one flat record.
 * It then renders those records through the column set that GetColumns returns for the chosen
 * OutputMode. In LifetimesTable mode it first inserts undefined-material rows into the caller's
 * tree itself, then renames and duplicates materials and fills in GUIDs on the records; Csv and
 * Num format single fields.
 */
using LcModel;
using System.Text.Json;

namespace LcInOut;

public class LcInOutService
{
    /// <summary>
    /// Selects which column set GetColumns produces; ExportAsCsv also runs its extra tree and
    /// record processing only for LifetimesTable.
    /// </summary>
    public enum OutputMode
    {
        Everything,            // All columns
        LifetimesTable,        // LifetimesTable columns
        LCCbygLibrary,         // LCCbyg Library columns
        LCCbygDataEntires,     // LCCbyg Data Entries columns
        /// <summary>
        /// Shares the numeric value of Everything, so the two cannot be told apart and both fall to
        /// the default arm in GetColumns.
        /// </summary>
        Semicolon = Everything // All columns, as the tablified export asks for them
    }

    public LcInOutService()
    {
    }

    /// <summary>
    /// Copies by serializing to JSON and back with System.Text.Json, so only what that serializer
    /// writes and reads survives in the copy; a null source returns default(T).
    /// </summary>
    public static T Clone<T>(T source)
    {
        if (source == null) return default;

        // Serialize the source object to a JSON string
        var jsonString = JsonSerializer.Serialize(source);

        // Deserialize the JSON string back to a new object of type T
        return JsonSerializer.Deserialize<T>(jsonString);
    }

    /// <summary>
    /// Builds one header line plus one line per selected node, joined by "\n" with no trailing
    /// newline; an empty selection yields just the header, and a null node yields an empty string
    /// without BOM.
    /// </summary>
    public string ExportAsCsv(LcNode node, OutputMode mode, string delimiter = ";", bool addBom = true)
    {
        if (node == null) return string.Empty;
        // Only LcRow and LcGroup nodes from node.Flats become output lines; other node types are
        // dropped here.
        var rows = node.Flats.Where(n => n is LcRow || n is LcGroup).ToList();

       // This branch changes the caller's tree: new child nodes are added through AddChild and
       // stay there after the export returns.
       if (mode == OutputMode.LifetimesTable)
        {
            // Only keep rows with a parent of the type #
            rows = rows.Where(p => p?.Parent!=null && !string.IsNullOrEmpty(p.Parent.FirstCode) &&  p.Parent.FirstCode.Contains("#")).ToList();

            // Add a row with undefined material where it is missing
            foreach (var parent in rows.GroupBy(p => p.FirstCode).ToList())
            {
                // One representative row per distinct FirstCode is used as the template for the
                // added undefined-material row.
                var parentone = parent.FirstOrDefault();

                if (parentone?.Parent != null)
                {
                    var grandparent = parentone.Parent;
                    // The check looks at the siblings in parentone.Parent.Rows, so a parent that
                    // already holds an UNDEFMAT row, compared case-insensitively, gets no second
                    // one.
                    if (grandparent.Rows == null || !grandparent.Rows.Any(r => string.Equals(r.Material, UNDEFMAT, StringComparison.OrdinalIgnoreCase) || string.Equals(r.Material, UNDEFMAT, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Any exception from cloning, the lifetime lookup or AddChild is
                        // swallowed, so a group that fails simply gets no undefined row.
                        try
                        {
                            // The clone's UUID is set to Guid.Empty, which leaves it for
                            // AddMissingGUids to recognise as missing if it is rendered in the
                            // all-zero text form.
                            var newrow = (LcNode)parentone.Clone();
                            newrow.UUID = Guid.Empty;
                            newrow.Material = UNDEFMAT;
                            // The lifetime comes from the first entry in the grandparent's NewRows
                            // with an empty Material, via its first child; when none is found it
                            // falls back to 0.
                            newrow.FirstChild.Lifetime = grandparent.Parent.NewRows?.FirstOrDefault(r=>string.IsNullOrEmpty(r.Material))?.FirstChild?.Lifetime ?? grandparent.Parent.NewRows?.FirstOrDefault(r=>string.IsNullOrEmpty(r.Material))?.FirstChild?.Lifetime ?? 0;

                            int parentIndex = parentone.Index;
                            // Inserts the new row at the template row's Index within the same
                            // parent, placing it next to the row it was cloned from.
                            grandparent.AddChild(newrow, parentIndex);
                            rows.Add(newrow);
                        }
                        catch { }
                    }
                }
            }
            // The selection is rebuilt from the mutated tree so the inserted rows appear in tree
            // order; the rows collected by rows.Add above are discarded.
            rows = node.Flats.Where(n => n is LcRow || n is LcGroup).ToList();
            // Only keep rows with a parent of the type #
            rows = rows.Where(p => p?.Parent != null && !string.IsNullOrEmpty(p.Parent.FirstCode) && p.Parent.FirstCode.Contains("#")).ToList();

        }

        var datarows = rows.Select(f => new LcTablifiedNode(f)).ToList();

       if (mode == OutputMode.LifetimesTable)
        {
            // Reassigned because AddAndRenameMaterials returns a new, longer list that includes
            // the duplicated rows.
            datarows = AddAndRenameMaterials(datarows);
            // Runs after the renaming step so the duplicated rows, which start without a UUID,
            // also receive fresh GUIDs.
            AddMissingGUids(datarows);
        }



            // The delimiter is passed in so that text fields containing it are quoted by Csv.
            var columns = GetColumns(mode, delimiter);
        
        string header = string.Join(delimiter, columns.Select(c => c.header));
        var dataLines = datarows.Select(r => string.Join(delimiter,columns.Select(c => c.extractor(r))));

        string result = header + "\n" + string.Join("\n", dataLines);

        // Add UTF-8 BOM if requested
        if (addBom)
        {
            // Prepends the Unicode byte order mark so readers that look for it treat the text as
            // UTF-8.
            result = "\uFEFF" + result;
        }

        return result;
    }
    /// <summary>
    /// Marker material name for added rows; it is compared case-insensitively in ExportAsCsv but
    /// with case-sensitive == in AddAndRenameMaterials.
    /// </summary>
    public static string UNDEFMAT = "Udefineret";
    /// <summary>
    /// Mutates the records in place; a UUID counts as missing when it is null, empty or the
    /// all-zero GUID text, and each such record gets a new random GUID.
    /// </summary>
    private void AddMissingGUids(List<LcTablifiedNode> rows)
    {
        // Add guids if missing
        foreach (var parent in rows)
        {
            if (string.IsNullOrEmpty(parent.UUID) || parent.UUID== "00000000-0000-0000-0000-000000000000")
            {
                parent.UUID = Guid.NewGuid().ToString();
            }
        }
    }
    /// <summary>
    /// Walks rows in order and emits each row followed by its copies. Example: "Beton, terrazzo og
    /// cementmørtel" is first renamed to "Beton" with OBS "Omdøbt", then, because the Beton check
    /// uses the new name, two copies with materials for cement mortar and terrazzo follow it.
    /// </summary>
    private List<LcTablifiedNode> AddAndRenameMaterials(List<LcTablifiedNode> rows) {
        // Rename existing rows
        Dictionary<string, string> materialsRename = new(StringComparer.OrdinalIgnoreCase)
        {
            { "Beton, terrazzo og cementmørtel", "Beton" },
            { "Zink og bly", "Bly" },
            { "Linoleum og gummi", "Gummi" },
            { "Plast og skumplast", "Plast" }
        };

        var newRows = new List<LcTablifiedNode>();
        

        foreach (var row in rows)
        {
            // Exact, case-sensitive match, unlike the case-insensitive rename lookup below.
            if (row.Material == UNDEFMAT)
            {
                row.OBS = "Ny udefineret";
            }
            // A rename overwrites any OBS set by the previous check, since OBS holds only one
            // note.
            if (row.Material != null && materialsRename.ContainsKey(row.Material))
            {
                row.Material = materialsRename[row.Material];
                row.OBS = "Omdøbt";
            }
            newRows.Add(row);

            // These checks run on the possibly renamed material, so both original names and
            // renamed rows produce copies.
            if (row.Material == "Beton")
            {
                // The copy constructor does not carry over UUID or OBS, so each copy gets its own
                // note here and a new GUID later in AddMissingGUids.
                var newRow = new LcTablifiedNode(row);
                newRow.Material = "Cementmørtel ";
                newRow.OBS = "Kopi af Beton";
                newRows.Add(newRow);
                var otherNewRow = new LcTablifiedNode(row);
                otherNewRow.Material = "Terrazzo";
                otherNewRow.OBS = "Kopi af Beton";
                newRows.Add(otherNewRow);
            }
            if (row.Material == "Kalkmørtel")
            {
                var newRow = new LcTablifiedNode(row);
                newRow.Material = "Cementmørtel";
                newRow.OBS = "Kopi af Kalkmørtel";
                newRows.Add(newRow);
            }
            if (row.Material == "Bly")
            {
                var newRow = new LcTablifiedNode(row);
                newRow.Material = "Zink";
                newRow.OBS = "Kopi af Bly";
                newRows.Add(newRow);
            }
            if (row.Material == "Gummi")
            {
                var newRow = new LcTablifiedNode(row);
                newRow.Material = "Linoleum";
                newRow.OBS = "Kopi af Gummi";
                newRows.Add(newRow);
            }
            if (row.Material == "Plast")
            {
                var newRow = new LcTablifiedNode(row);
                newRow.Material = "Skumplast";
                newRow.OBS = "Kopi af Plast";
                newRows.Add(newRow);
            }
        }
        return newRows;
    }
    /// <summary>
    /// Each entry pairs a header with a function that renders one record; array order is column
    /// order. Text goes through Csv for quoting and numbers through Num, while Depth and OBS are
    /// written unquoted.
    /// </summary>
    private static (string header, Func<LcTablifiedNode, string> extractor)[] GetColumns(OutputMode mode, string delimiter)
    {
        return mode switch
        {
            OutputMode.LifetimesTable =>
                [
                    ("UUID", f => Csv(f.UUID, delimiter)),
                    ("SfB", f => Csv(f.SfB, delimiter)),
                    ("Hovedgruppe", f => Csv(f.GreatGrandParentName, delimiter)),
                    ("Undergruppe", f => Csv(f.GrandParentName, delimiter)),
                    ("Navn", f => Csv(f.Name, delimiter)),
                    ("Materiale", f => Csv(f.Material, delimiter)),
                    ("Levetid", f => Num(f.Lifetime)),
                    ("Vedlighold", f => Num(f.Maintenance)),
                    ("Genopretning", f => Num(f.Restore)),
                    ("OBS", f => f.OBS),
                ],
            OutputMode.LCCbygLibrary =>
                [
                    ("UUID", f => Csv(f.UUID, delimiter)),
                    ("Name", f => Csv(f.Name, delimiter)),
                    ("Type", f => Csv(f.Type, delimiter)),
                    ("SfB", f => Csv(f.SfB, delimiter)),
                    ("Material", f => Csv(f.Material, delimiter)),
                    ("Description", f => Csv(f.Description, delimiter)),
                ],
            OutputMode.LCCbygDataEntires =>
            [
                ("UUID", f => Csv(f.UUID, delimiter)),
                    ("Name", f => Csv(f.Name, delimiter)),
                    ("Amount", f => Num(f.Amount)),
                    ("Units", f => Csv(f.Units, delimiter)),
                    ("Unitprice", f => Num(f.Unitprice)),
                    ("OccurrenceCost", f => Num(f.OccurrenceCost)),
            ],
            _ =>  // Everything
                [
                    ("UUID", f => Csv(f.UUID, delimiter)),
                    ("Name", f => Csv(f.Name, delimiter)),
                    ("Depth", f => f.Depth.ToString()),
                    ("Type", f => Csv(f.Type, delimiter)),
                    ("CostType", f => Csv(f.CostType, delimiter)),
                    ("SfB", f => Csv(f.SfB, delimiter)),
                    ("BIMTypeCode", f => Csv(f.BIMTypeCode, delimiter)),
                    ("FK", f => Csv(f.Forvaltningsklassifikation, delimiter)),
                    ("BOSSINF", f => Csv(f.BOSSINF, delimiter)),
                    ("Material", f => Csv(f.Material, delimiter)),
                    ("Task", f => Csv(f.Task, delimiter)),
                    ("Description", f => Csv(f.Description, delimiter)),
                    ("IndexDevelopment", f => Csv(f.IndexDevelopment, delimiter)),
                    ("Amount", f => Num(f.Amount)),
                    ("Units", f => Csv(f.Units, delimiter)),
                    ("Unitprice", f => Num(f.Unitprice)),
                    ("Lifetime", f => Num(f.Lifetime)),
                    ("MaintenanceInterval", f => Num(f.MaintenanceInterval)),
                    ("Maintenance", f => Num(f.Maintenance)),
                    ("Restore", f => Num(f.Restore)),
                    ("Frequency", f => Num(f.Frequency)),
                    ("OccurrenceCost", f => Num(f.OccurrenceCost)),
                    ("Information", f => Csv(f.Information, delimiter)),
                ],
        };
    }

    public IEnumerable<LcNode> ImportFromCsv(string content, string delimiter = ";")
    {
        return Enumerable.Empty<LcNode>();
    }

    /// <summary>
    /// Quotes a field only when it contains a double quote, the delimiter, CR or LF, doubling inner
    /// quotes; for example a"b becomes "a""b" and a;b with ";" becomes "a;b" in quotes. Null and
    /// empty both give an empty field.
    /// </summary>
    internal static string Csv(string s, string delim)
    {
        if (string.IsNullOrEmpty(s)) return string.Empty;
        if (s.Contains('"') || s.Contains(delim) || s.Contains('\n') || s.Contains('\r'))
            return $"\"{s.Replace("\"", "\"\"")}\"";
        return s;
    }

    /// <summary>
    /// Uses invariant culture so decimals always use a period, e.g. 12.5 stays "12.5" even under a
    /// comma-decimal locale; null gives an empty field.
    /// </summary>
    internal static string Num(decimal? v)
        => v.HasValue ? v.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

    internal static string Num(int? v)
        => v.HasValue ? v.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

}


/// <summary>
/// Flat, column-ready view of one LcNode, with text, codes and ancestor names taken from the node
/// and cost and lifetime values taken from its first child. Only UUID, OBS and Material can change
/// after construction.
/// </summary>
public class LcTablifiedNode
{
    public string OBS { get; set; }
    public string UUID { get; set; }
    public LcNode Source { get; }
    public string Label { get; }
    public string Name { get; }
    public string ParentName { get; }
    public string GrandParentName { get; }
    public string GreatGrandParentName { get; }
    public string Code { get; }
    public string FullCode { get; }
    public int Depth { get; }
    public bool IsRow { get; }
    public string Type { get; }
    public string CostType { get; }
    public string SfB { get; }
    public string BIMTypeCode { get; }
    public string Forvaltningsklassifikation { get; }
    public string BOSSINF { get; }
    public string Variant { get; }
    public string Material { get; set; }
    public string Task { get; }
    public string Description { get; }
    public string IndexDevelopment { get; }
    public decimal? Amount { get; }
    public string Units { get; }
    public decimal? Unitprice { get; }
    public int? Lifetime { get; }
    public int? MaintenanceInterval { get; }
    public decimal? Maintenance { get; }
    public decimal? Restore { get; }
    public decimal? Frequency { get; }
    public decimal? OccurrenceCost { get; }
    public string RowType { get; }
    public string Information { get; }


    /// <summary>
    /// Reads UUID and Information without a null check, so node must not be null even though most
    /// other lines use ?.
    /// </summary>
    public LcTablifiedNode(LcNode node)
    {
        UUID = node.UUIDAsText;
        Source = node;
        Label = node?.Label;
        Name = node?.Name;
        Code = node?.Code;
        FullCode = node?.FullCode;
        Depth = node?.Depth ?? 0;
        IsRow = node is LcRow;
        // Ancestor names fill the group columns; a missing ancestor yields null, which Csv renders
        // as an empty field.
        ParentName = node?.Parent?.Name;
        GrandParentName = node?.Parent?.Parent?.Name;
        GreatGrandParentName = node?.Parent?.Parent?.Parent?.Name;
        Type = node?.Type;
        CostType = node?.CostType;
        // Classification codes are looked up by name in the node's Attributes; an absent
        // Attributes gives null.
        SfB = node?.Attributes?.GetChildCodeByName("SfB");
        BIMTypeCode = node?.Attributes?.GetChildCodeByName("BIMTypeCode");
        Forvaltningsklassifikation = node?.Attributes?.GetChildCodeByName("Forvaltningsklassifikation");
        BOSSINF = node?.Attributes?.GetChildCodeByName("BOSSINF");
        Material = node?.Material;
        Task = node?.Task;
        Description = node?.Description;
        IndexDevelopment = node?.Indexdevelopment;
        // Strips a leading "Lc" from the runtime type name, e.g. LcRow becomes "Row" and LcGroup
        // becomes "Group".
        var typename = node?.GetType().Name;
        if (!string.IsNullOrEmpty(typename) && typename.StartsWith("Lc"))
        {
            typename = typename.Substring(2);
        }
        RowType = typename;
        Information = node.Information?.HtmlString;
        // Quantity, price, lifetime, frequency and occurrence cost come from the first child when
        // there is one, otherwise from the node itself.
        var c = node?.FirstChild ?? node;
        Amount = c?.Amount;
        Units = node?.Units;
        Unitprice = c?.Unitprice;
        Lifetime = c?.Lifetime;
        Frequency = c?.Frequency;
        OccurrenceCost = c?.OccurrenceCost;

        // Maintenance and its interval come from the first LcMaintain found in node.Flats, Restore
        // from the first LcRestore; with none found they stay null.
        Maintenance = node.Flats.Where(f => f is LcMaintain)
            .FirstOrDefault()?.Maintenance ?? null;
        MaintenanceInterval = node.Flats.Where(f => f is LcMaintain)
            .FirstOrDefault()?.MaintenanceInterval ?? null;

        Restore = node.Flats.Where(f => f is LcRestore)
            .FirstOrDefault()?.Restore ?? null;
    }

    /// <summary>
    /// Copies every flattened value except UUID, Source, IsRow and OBS, which start as null or
    /// false in the copy.
    /// </summary>
    public LcTablifiedNode(LcTablifiedNode node)
    {
        Label = node.Label;
        Name = node.Name;
        Code = node.Code;
        FullCode = node.FullCode;
        Depth = node.Depth;
        ParentName = node.ParentName;
        GrandParentName = node.GrandParentName;
        GreatGrandParentName = node.GreatGrandParentName;
        Type = node.Type;
        CostType = node.CostType;
        SfB = node.SfB;
        BIMTypeCode = node.BIMTypeCode;
        Forvaltningsklassifikation = node.Forvaltningsklassifikation;
        BOSSINF = node.BOSSINF;
        Material = node.Material;
        Task = node.Task;
        Description = node.Description;
        IndexDevelopment = node.IndexDevelopment;
        RowType = node.RowType;
        Amount = node.Amount;
        Units = node.Units;
        Unitprice = node.Unitprice;
        Lifetime = node.Lifetime;
        Frequency = node.Frequency;
        OccurrenceCost = node.OccurrenceCost;

        Maintenance = node.Maintenance;
        MaintenanceInterval = node.MaintenanceInterval;

        Restore = node.Restore;
        Information = node.Information;
        }
}
