using System.Collections.Generic;
using System.Linq;
using LcModel;

namespace LcViews;

/// <summary>
/// CO₂e per alternative and LCA module: level "main" is the alternative's own total
/// (<see cref="LcResults.PostingsLca"/>), level "code" its split on classification codes
/// (<see cref="LcResults.GwpByCodeResults"/>, whose "Sum" entry is a sum row).
/// </summary>
public sealed class LcaSource : IViewSource
{
    public SourceDef Definition => Catalog.Lca;

    public SourceData Read(LcProject project, IReadOnlyList<LcVersion> versions)
    {
        var dims = Definition.Dimensions;
        var measures = Definition.Measures;
        var facts = new List<Fact>();

        int iAlternative = PostingsSource.IndexOf(dims, Catalog.Alternative);
        int iLevel = PostingsSource.IndexOf(dims, Catalog.Level);
        int iCode = PostingsSource.IndexOf(dims, Catalog.Code);
        int iName = PostingsSource.IndexOf(dims, Catalog.Name);
        int iRowKind = PostingsSource.IndexOf(dims, Catalog.RowKind);
        bool hasCodes = project.Systems?.Children?.OfType<LcSystem>().Any() == true;

        foreach (LcVersion version in versions)
        {
            LcResults? results = version.Results;
            if (results?.PostingsLca == null) continue;

            string alternative = version.Label ?? version.Name ?? string.Empty;
            Emit(Levels.Main, null, alternative, RowKinds.Item, results.PostingsLca);

            if (!hasCodes) continue;
            foreach (LcaPostingsWithNameAndCode p in results.GwpByCodeResults?.Postings?.OfType<LcaPostingsWithNameAndCode>() ?? [])
                Emit(Levels.CostCode, p.Code, p.Name, PostingsSource.IsSumName(p.Name) ? RowKinds.Sum : RowKinds.Item, p);

            void Emit(string level, string? code, string? name, string rowKind, LcaPostings p)
            {
                var dimsValues = new string?[dims.Count];
                dimsValues[iAlternative] = alternative;
                dimsValues[iLevel] = level;
                dimsValues[iCode] = code;
                dimsValues[iName] = name;
                dimsValues[iRowKind] = rowKind;
                var vals = new decimal?[measures.Count];
                for (int i = 0; i < measures.Count; i++) vals[i] = Value(p, measures[i].Name);
                facts.Add(new Fact { Dims = dimsValues, Vals = vals });
            }
        }

        return new SourceData(dims, measures, facts);
    }

    private static decimal? Value(LcaPostings p, string measure) => measure switch
    {
        "a1_3" => p.A1_3,
        "b2" => p.B2,
        "b4" => p.B4,
        "b6" => p.B6,
        "b7" => p.B7,
        "c1" => p.C1,
        "c2" => p.C2,
        "c3" => p.C3,
        "c4" => p.C4,
        "d" => p.D,
        "sum" => p.Sum,
        _ => null,
    };
}
