/*
 * Loads four embedded semicolon-separated CSV tables once, at construction, and uses them to
 * enrich XML: each attributes element holding an SfB facet gets any missing BOSSINF,
 * Forvaltningsklassifikation, BIMTypeCode and Vedligehold facet from the matching table row. Table
 * codes are trimmed, and SfB-sourced tables lose the leading unit position, so SfB-keyed lookups
 * only match XML codes already in that form, which FixLcc3SfBCodes produces. ReadResource returns
 * any embedded resource as text.
 */
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CsvHelper;
using CsvHelper.Configuration;

namespace Typecodes;

public interface ITypeCodeService
{
    string AddTypeCodesToAttributesAsFacets(string xml);
    string FixLcc3SfBCodes(string xml);
    string ReadResource(string name);
}
public class TypecodeService : ITypeCodeService
{
    
    /// <summary>
    /// Resource name suffixes to load; each also gives its dictionary key, the part before the
    /// first dot lowercased, e.g. "SfB_2_BOSSINF.csv" becomes "sfb_2_bossinf".
    /// </summary>
    private readonly string[] _typecodes =
    [
        "SfB_2_BOSSINF.csv", "SfB_2_Forvaltingsklassifikation.csv", "BIMTypeCode_2_SfB.csv",
        "SfB_2_Vedligehold.csv"
    ];
    /// <summary>
    /// Rows by lowercased key; filled only in the constructor and afterwards only read.
    /// </summary>
    private readonly Dictionary<string, IEnumerable<ObTypeMapping>> _mappings = new();

    public TypecodeService()
    {
        // CsvHelper maps header names to the ObTypeMapping property names.
        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            Delimiter = ";",
            Encoding = Encoding.UTF8
        };
        var asm = Assembly.GetExecutingAssembly();
        foreach (var resourceName in _typecodes)
        {
            // Single throws when no resource, or more than one, ends with this name, so
            // construction fails on a missing or ambiguous table.
            var resource =
                asm.GetManifestResourceNames()
                    .Single(str => str.EndsWith(resourceName));
            using var stream = asm.GetManifestResourceStream(resource);
            using var reader = new StreamReader(stream);
            using var csv = new CsvReader(reader,
                config);
            // ToList reads every record while the stream is open; GetRecords is lazy.
            _mappings.Add(resourceName.Split(".")[0].ToLower(), csv.GetRecords<ObTypeMapping>().ToList());
        }
        // Both sides are trimmed, and in tables whose key starts with sfb the FromCode loses a
        // leading unit position, e.g. "4.21" becomes "21"; the bimtypecode_2_sfb table keeps its
        // ToCode as read.
        foreach (var resourceName in _mappings)
        {
            var sfbMappings = resourceName.Key.ToLower().StartsWith("sfb");
            foreach (var obTypeMapping in resourceName.Value)
            {
                obTypeMapping.FromCode = obTypeMapping.FromCode.Trim();
                obTypeMapping.ToCode = obTypeMapping.ToCode.Trim();
                if (sfbMappings)
                {
                    obTypeMapping.FromCode = FixLcc3SfBCode(obTypeMapping.FromCode);
                }
            }
        }
    }
  
    public string AddTypeCodesToAttributesAsFacets(string xml)
    {
        var doc = XDocument.Parse(xml);
        var attributes = doc.Descendants("attributes");
        foreach (var attribute in attributes)
        {
            // Only the first SfB facet counts; names compare case-insensitively and a facet
            // without a name attribute never matches.
            var sfbFacet = attribute.Elements("facet").Where(n => n.Attribute("name")?.Value.ToLower() == "sfb")
                .FirstOrDefault();
            // Add Bossinf
            var bossinfFacet = attribute.Elements("facet").Where(n => n.Attribute("name")?.Value.ToLower() == "bossinf")
                .FirstOrDefault();
            // A facet is added only when absent, so a second run adds nothing; the SfB code is
            // compared exactly with the normalised FromCode.
            if (sfbFacet != null && bossinfFacet == null)
            {
                var bossinfMapping = _mappings["sfb_2_bossinf"].Where(n =>
                    n.FromCode == sfbFacet.Attribute("code")?.Value).FirstOrDefault();
                if (bossinfMapping != null && !String.IsNullOrEmpty(bossinfMapping.ToCode))
                {
                    attribute.Add(new XElement("facet",
                        new XAttribute("name", "BOSSINF"),
                        new XAttribute("code", bossinfMapping.ToCode)
                    ));
                }
            }
        }
        
        foreach (var attribute in attributes)
        {
            var sfbFacet = attribute.Elements("facet").Where(n => n.Attribute("name")?.Value.ToLower() == "sfb")
                .FirstOrDefault();
            // Add Forvaltningsklassifikation
            var multiFvkFacets = attribute.Elements("facet")
                .Where(n => n.Attribute("name")?.Value == "Forvaltningsklassifikation");
            // The query is lazy, so Count re-evaluates after each Remove and the loop stops with
            // only the first facet left; this name match is case-sensitive, unlike the others.
            while (multiFvkFacets.Count() > 1)
            {
                multiFvkFacets.Last().Remove();
            }
            var fvkFacet = multiFvkFacets.FirstOrDefault();
            if (sfbFacet != null && fvkFacet == null)
            {
                var fvkMapping =
                    _mappings["sfb_2_forvaltingsklassifikation"].Where(n =>
                        n.FromCode == sfbFacet.Attribute("code")?.Value).FirstOrDefault();
                if (fvkMapping != null && !String.IsNullOrEmpty(fvkMapping.ToCode))
                {
                    attribute.Add(new XElement("facet",
                        new XAttribute("name", "Forvaltningsklassifikation"),
                        new XAttribute("code", fvkMapping.ToCode)));
                }
            }
        }

        foreach (var attribute in attributes)
        {
            var sfbFacet = attribute.Elements("facet").Where(n => n.Attribute("name")?.Value.ToLower() == "sfb")
                .FirstOrDefault();
            // Add BimTypeCode
            var bimTypeCodeFacet = attribute.Elements("facet")
                .Where(n => n.Attribute("name")?.Value.ToLower() == "bimtypecode").FirstOrDefault();
            if (sfbFacet != null && bimTypeCodeFacet == null)
            {
                // This table is searched the other way round: the SfB code is matched against
                // ToCode and the BIM code taken from FromCode.
                var bimTypeCodeMapping =
                    _mappings["bimtypecode_2_sfb"].Where(n => n.ToCode == sfbFacet.Attribute("code")?.Value)
                        .FirstOrDefault();
                // A found row with an empty FromCode adds nothing; only a missing row takes the
                // fallback.
                if (bimTypeCodeMapping != null)
                {
                    if (!String.IsNullOrEmpty(bimTypeCodeMapping.FromCode))
                    {
                        attribute.Add(new XElement("facet",
                            new XAttribute("name", "BIMTypeCode"),
                            new XAttribute("code", bimTypeCodeMapping.FromCode)
                        ));
                    }
                }
                else
                {
                    var fromCode = sfbFacet.Attribute("code")?.Value ?? "";
                    // The placeholder is the SfB code without dots plus a question mark, e.g.
                    // "21.1" gives "211?"; a missing code attribute gives "?".
                    fromCode = fromCode.Replace(".", "") + "?";
                    // Add incomplete BimTypeCode
                    attribute.Add(new XElement("facet",
                        new XAttribute("name", "BIMTypeCode"),
                        new XAttribute("code", fromCode)
                    ));
                }
            }
        }
        
        foreach (var attribute in attributes)
        {
            var sfbFacet = attribute.Elements("facet").Where(n => n.Attribute("name")?.Value.ToLower() == "sfb")
                .FirstOrDefault();
            // Add Vedligehold
            var vedligeholdFacet = attribute.Elements("facet")
                .Where(n => n.Attribute("name")?.Value.ToLower() == "vedligehold")
                .FirstOrDefault();
            if (sfbFacet != null && vedligeholdFacet == null)
            {
                var vedMapping =
                    _mappings["sfb_2_vedligehold"].Where(n => n.FromCode == sfbFacet.Attribute("code")?.Value)
                        .FirstOrDefault();
                // The facet's code is the row's Danish target name, not its ToCode.
                if (vedMapping != null && !String.IsNullOrEmpty(vedMapping.ToName_da))
                {
                    attribute.Add(new XElement("facet",
                        new XAttribute("name", "Vedligehold"),
                        new XAttribute("code", vedMapping.ToName_da)
                    ));
                }
            }
        }
        // XDocument.ToString omits any XML declaration.
        return doc.ToString();
    }

    /// <summary>
    /// Strips one leading digit 1 to 9 and its dot: "0.21" and "21" stay unchanged, "4.5.21"
    /// becomes "5.21".
    /// </summary>
    private static string FixLcc3SfBCode(string code)
    {
        // Remove unit position codes
        return Regex.Replace(code, @"^[1-9]\.", "");
    }
    
    /// <summary>
    /// Rewrites in place the code of the first SfB facet in each attributes element, leaving one
    /// without a code attribute untouched.
    /// </summary>
    public string FixLcc3SfBCodes(string xml)
    {
        var doc = XDocument.Parse(xml);
        var attributes = doc.Descendants("attributes");
        foreach (var attribute in attributes)
        {
            var sfbFacet = attribute.Elements("facet").Where(n => n.Attribute("name")?.Value.ToLower() == "sfb")
                .FirstOrDefault();
            if (sfbFacet != null)
            {
                var sfbCode = sfbFacet.Attribute("code")?.Value;
                if (sfbCode != null)
                {
                    sfbCode = FixLcc3SfBCode(sfbCode);
                    sfbFacet.Attribute("code").Value = sfbCode;
                }
            }
        }
        return doc.ToString();
    }

    public string ReadResource(string name)
    {
        var asm = Assembly.GetExecutingAssembly();
        var resource = name;
        // A name starting with Typecodes is used as the full manifest name; any other is a suffix,
        // and Single throws unless exactly one resource ends with it.
        if (!name.StartsWith("Typecodes"))
        {
            resource = asm.GetManifestResourceNames().Single(str => str.EndsWith(name));
        }
        using var stream = asm.GetManifestResourceStream(resource);
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
