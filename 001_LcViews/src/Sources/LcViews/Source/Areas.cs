using System.Collections.Generic;
using LcModel;

namespace LcViews;

/// <summary>One row per alternative: its gross floor area and the area-based key figures (<see cref="LcResults.CostByAreaPostings"/>).</summary>
public sealed class AreasSource : IViewSource
{
    public SourceDef Definition => Catalog.Areas;

    public SourceData Read(LcProject project, IReadOnlyList<LcVersion> versions)
    {
        var dims = Definition.Dimensions;
        var measures = Definition.Measures;
        var facts = new List<Fact>();

        foreach (LcVersion version in versions)
        {
            // The area postings divide the calculated postings, so an uncalculated alternative has none.
            if (version.Results?.PostingsLcc == null) continue;
            LcAreaPostings? area = version.Results.CostByAreaPostings;
            if (area == null) continue;

            var vals = new decimal?[measures.Count];
            for (int i = 0; i < measures.Count; i++)
                vals[i] = measures[i].Name switch
                {
                    "area" => area.Area,
                    "npvPerM2" => area.NetPresentValuePerM2,
                    "annuityPerM2" => area.AnnuityValuePerM2,
                    "gwpPerM2PerYear" => area.GwpPerM2PerYear,
                    _ => null,
                };
            facts.Add(new Fact { Dims = new string?[] { version.Label ?? version.Name ?? string.Empty }, Vals = vals });
        }

        return new SourceData(dims, measures, facts);
    }
}
