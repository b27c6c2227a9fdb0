using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace LcElementReplacer;

public static class ElementReplacer
{
    private const int MaxPasses = 32;

    /// <summary>
    /// Parses <paramref name="sourceXml"/> as the bank and resolves the placeholders in <paramref name="inputXml"/> from it.
    /// </summary>
    public static string? RepaceElements(string inputXml, string sourceXml)
    {
        try
        {
            var bank = XDocument.Parse(sourceXml);
            return ResolveInserts(inputXml, bank);
        }
        catch (Exception e)
        {
            throw new Exception(e.Message);
        }
    }

    /// <summary>
    /// Resolves every inserted placeholder in <paramref name="xml"/> from <paramref name="bank"/> and returns the rewritten document.
    ///
    /// Placeholders that resolve to nothing, or to an entry whose copy they already sit inside, are returned in <paramref name="unresolved"/> and left in place.
    /// </summary>
    public static string? ResolveInserts(string xml, XDocument bank)
        => ResolveInserts(xml, bank, out _);

    public static string? ResolveInserts(string xml, XDocument bank, out IReadOnlyList<string> unresolved)
    {
        unresolved = [];
        // Null or empty input returns null with no unresolved entries.
        if (string.IsNullOrEmpty(xml)) return null;

        var doc  = XDocument.Parse(xml);
        var root = IndexOf(bank);

        var graftable = new List<(XElement Placeholder, XElement Replacement)>();
        List<XElement> remaining = null!;

        for (var pass = 0;; pass++)
        {
            var placeholders = doc.Descendants().Where(IsPlaceholder).ToList();
            if (placeholders.Count == 0)
            {
                remaining = [];
                break;
            }
            // Placeholders still present after MaxPasses passes are reported as unresolved and
            // left in place.
            if (pass >= MaxPasses)
            {
                remaining = placeholders;
                break;
            }

            graftable.Clear();
            remaining = [];
            foreach (var placeholder in placeholders)
            {
                var found = root.Find(placeholder);
                if (found is null || IsWithinCopyOf(placeholder, found)) remaining.Add(placeholder);
                else graftable.Add((placeholder, found));
            }

            // No placeholder could be grafted this pass, so further passes cannot change anything.
            if (!graftable.Any()) break;
            // Grafting waits until every placeholder has been looked up. Placeholders inside the
            // new copies are picked up on the next pass.
            foreach (var (placeholder, replacement) in graftable)
            {
                // Each graft gets its own copy, so the bank entry stays where it is and can be
                // grafted again.
                var copy = new XElement(replacement);
                // The annotation ties the grafted copy to its bank entry, so IsWithinCopyOf can
                // stop a placeholder inside that copy from expanding the same entry again.
                copy.AddAnnotation(replacement);
                placeholder.ReplaceWith(copy);
            }
        }

        unresolved = remaining.Select(Describe).ToList();
        return doc.ToString();
    }

    private static readonly XName[] Placeholders = ["insert", "reference"];

    /// <summary>
    /// True when <paramref name="placeholder"/> lies inside an element grafted from <paramref name="source"/>.
    /// </summary>
    private static bool IsWithinCopyOf(XElement placeholder, XElement source)
        => placeholder.Ancestors().Any(a => a.Annotations<XElement>().Any(s => ReferenceEquals(s, source)));

    /// <summary>
    /// Manifest entries are neither resolved nor reported as unresolved.
    /// </summary>
    private static bool IsPlaceholder(XElement element)
        => Placeholders.Contains(element.Name) && !IsManifestEntry(element);

    /// <summary>
    /// A placeholder with a &lt;referenceset&gt; or &lt;referencesets&gt; ancestor is a manifest entry and is not resolved.
    /// </summary>
    private static bool IsManifestEntry(XElement element)
        => element.Ancestors().Any(a => a.Name == "referenceset" || a.Name == "referencesets");

    /// <returns>The &lt;insert&gt;/&lt;reference&gt; with its type, name and uuid, written as an empty element.</returns>
    private static string Describe(XElement placeholder)
    {
        var name = placeholder.Attribute("name")?.Value;
        var type = placeholder.Attribute("type")?.Value;
        var uuid = placeholder.Attribute("uuid")?.Value;
        var text = $"<{placeholder.Name.LocalName} type=\"{type}\" name=\"{name}\"";
        if (!string.IsNullOrEmpty(uuid)) text += $" uuid=\"{uuid}\"";
        return text + " />";
    }

    /// <summary>
    /// The index is built once per bank instance. Later edits to that bank are not seen.
    /// </summary>
    private static BankIndex IndexOf(XDocument bank)
        => _indexes.GetValue(bank, b => new BankIndex(b));

    /// <summary>
    /// Lookup tables for one bank document, cached per XDocument instance.
    /// </summary>
    private static readonly ConditionalWeakTable<XDocument, BankIndex> _indexes = new();
    private sealed class BankIndex
    {
        readonly Dictionary<Guid, XElement>                     _byUuid = [];
        readonly Dictionary<(string Type, string Name), XElement> _byName = [];

        public BankIndex(XDocument bank)
        {
            foreach (var element in bank.Descendants())
            {
                // Bank placeholders are not indexed, so a lookup never resolves to another
                // placeholder.
                if (Placeholders.Contains(element.Name)) continue;

                if (element.Attribute("name")?.Value is { } name)
                    _byName.TryAdd((element.Name.LocalName, name), element);

                if (Guid.TryParse(element.Attribute("uuid")?.Value, out var uuid))
                    _byUuid.TryAdd(uuid, element);
            }
        }

        public XElement? Find(XElement placeholder)
        {
            // Only <reference> looks up by uuid. A missing, unparsable or unknown uuid falls back
            // to the type/name lookup.
            if (placeholder.Name == "reference"
                && Guid.TryParse(placeholder.Attribute("uuid")?.Value, out var uuid)
                && _byUuid.TryGetValue(uuid, out var byUuid))
            {
                return byUuid;
            }

            var type = placeholder.Attribute("type")?.Value;
            var name = placeholder.Attribute("name")?.Value;
            if (type is null || name is null) return null;
            return _byName.TryGetValue((type, name), out var byName) ? byName : null;
        }
    }
}
