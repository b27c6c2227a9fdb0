/*
 * Derives reporting views of life-cycle cost (LCC) and global warming potential (GWP) results for
 * one LcNode owner. The raw LCC and LCA postings are assigned from outside through PostingsLcc and
 * PostingsLca. The other views are computed when read, from those postings, from the owner's flat
 * rows grouped by code prefixes, and from the version's maintenance plan. Most views are rebuilt
 * on every get; the by-code cost view is cached and rebuilt only after UpdateState(true) marks it
 * dirty. Serialized views have empty setters because XmlSerializer only writes read/write
 * properties, and any value read back in is discarded.
 */
namespace LcModel;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Container for results that produces new results from links
/// to node(s) with results of their own, i.e. derived.
/// </summary>
public class LcResults : ObservableObject
{
    /// <summary>
    /// Holds the life-cycle cost postings, set only through PostingsLcc. The price and per-m2
    /// figures return null while it is unset.
    /// </summary>
    [XmlIgnore]
    private LccPostings? _postingsLcc;

    /// <summary>
    /// Holds the LCA postings, set only through PostingsLca. Gwp2PerM2PerYear returns null while it
    /// is unset.
    /// </summary>
    [XmlIgnore]
    private LcaPostings? _postingsLca;

    /// <summary>
    /// Stays null when the parameterless constructor is used, which is why several getters test
    /// _owner for null first.
    /// </summary>
    [XmlIgnore]
    private readonly LcNode _owner = null!;

    // The derived, non serializable postings
    private LcSelection? _costByPrimaryResults = null;
    private LcSelection? _costBySecondaryResults = null;
    private LcSelection? _costByCodeResults = null;
    /// <summary>
    /// Starts false, so CostByCodeResults returns null until UpdateState(true) has been called at
    /// least once.
    /// </summary>
    private bool _costByCodeResultsAreDirty = false;
    /// <summary>
    /// Overwritten with a fresh selection on every read of GwpByCodeResults.
    /// </summary>
    private LcSelection? _gwpByCodeResults = null;

    // End of derived, non serializable postings

    public LcNode? Owner
    {
        get
        {
            return _owner;
        }
    }

    [XmlIgnore]
    public decimal? OwnerGrossFloorArea
    {
        // Uses the area of the version that the owner belongs to, not the owner's own
        // GrossFloorArea, and calls GetVersion on every read.
        get
        {
            LcVersion? v = _owner.GetVersion();
            if (v is not null)
                return v.GrossFloorArea;

            return null;
        }
    }

    [XmlIgnore]
    /// <summary>
    /// Gets the GWPprice for the owner node. The price is 0 if
    /// the NetPresentValue is 0. The
    /// price is null if the results have not been calculated.
    /// </summary>
    public decimal? GwpPriceInPercents
    {
        // For example, a GwpPrice of 500 with a NetPresentValue of 10000 gives 5.
        get
        {
            if (_owner == null)
                return null;

            if (_postingsLcc == null)
                return null;

            // This guard avoids a DivideByZeroException on decimal division.
            if (_postingsLcc.NetPresentValue == 0)
                return 0;

            return 100M * _postingsLcc.GwpPrice / _postingsLcc.NetPresentValue;
        }
    }

    [XmlIgnore]
    public decimal? NetpresentValuePerM2
    {
        // For example, a NetPresentValue of 1200000 over a gross floor area of 400 gives 3000 per
        // m2.
        get
        {
            if (_owner == null)
                return null;

            // Both a null area and a zero area yield null rather than zero, so callers can tell
            // that there is no area.
            if (OwnerGrossFloorArea is null or 0M)
                return null;

            if (_postingsLcc == null)
                return null;

            decimal netPresentValue = _postingsLcc.NetPresentValue;
            return netPresentValue / OwnerGrossFloorArea ?? 0M;
        }
    }

    [XmlIgnore]
    public decimal? AnnuityValuePerM2
    {
        // Same rules as NetpresentValuePerM2, but it divides the annuity value instead of the net
        // present value.
        get
        {
            if (_owner == null)
                return null;

            if (OwnerGrossFloorArea is null or 0M)
                return null;

            if (_postingsLcc == null)
                return null;

            decimal annuityValue = _postingsLcc.AnnuityValue;
            return annuityValue / OwnerGrossFloorArea ?? 0M;
        }
    }

    [XmlIgnore]
    public decimal? Gwp2PerM2PerYear
    {
        // Spreads the LCA sum over the version's floor area and the owner's End in years. For
        // example, a sum of 60000 over 500 m2 with End 60 gives 120 per m2, then 2 per m2 per
        // year.
        get
        {
            if (_owner == null)
                return null;

            if (OwnerGrossFloorArea is null or 0M)
                return null;

            if (_postingsLca == null)
                return null;

            if (_postingsLca.Sum == 0)
                return 0;

            // A null End does not match this test. The lifted division further down then makes the
            // result null.
            if (_owner.End == 0)
                return 0;

            decimal gwp = _postingsLca.Sum;
            decimal? gwpPerM2 = gwp / OwnerGrossFloorArea;

            decimal? selectionEndAsDecimal = _owner.End;
            decimal? gwpPerM2PerYear = gwpPerM2 / selectionEndAsDecimal;

            return gwpPerM2PerYear;
        }
    }

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor. Objects created through it have no
    /// owner.
    /// </summary>
    public LcResults()
    {
    }

    public LcResults(LcNode owner)
    {
        _owner = owner;
    }

    private LccPostings? PlanMaintenancePostings
    {
        // Will be null if this is not a lifecyclecost version
        // or if the maintenance plan is missing.
        get
        {
            // Only a version can carry a maintenance plan. Groups and other nodes get null here.
            if (_owner is not LcVersion version)
                return null;

            var MaintenancePlan = version.PlanMaintenanceLine;
            if (MaintenancePlan is null)
                return null;

            LcResultValues Values = new();

            // Builds a one-line value set whose values are the plan, so that the plan passes
            // through the same posting calculation as the rows.
            var line = Values.GetLine("maintain", 120);
            line.Values = MaintenancePlan;

            // Same end value as used in calculation of RowPostings
            int end = version.End ?? 120;
            // Looks up the version's development set by name among the project's development sets,
            // and uses its annuity factors for the chosen end.
            LcDevelopmentSet DevelopmentSet = (LcDevelopmentSet)version.Project!.DevelopmentSets.GetChildByName(version.DevelopmentSet)!;
            LccPostings MaintenancePostings = LcPostingsUtils.CreatePostings(Values, DevelopmentSet.Annuityfactors(end), end);

            // The record 'with' expression returns a renamed copy with the localized row label.
            return MaintenancePostings with { Name = LcNode.Localize("Label_MaintenancePlanRow") };
        }
    }

    [XmlIgnore]
    public LccPostings? PostingsLcc
    {
        get
        {
            return _postingsLcc;
        }
        set
        {
            // Raises change notification so that bound views refresh after a new calculation is
            // assigned.
            _postingsLcc = value;
            RaisePropertyChanged("PostingsLcc");
        }
    }

    [XmlIgnore]
    public LcaPostings? PostingsLca
    {
        get
        {
            return _postingsLca;
        }
        set
        {
            _postingsLca = value;
            RaisePropertyChanged("PostingsLca");
        }
    }

    [XmlElement("core")]
    public LcSelection? NetpresentValuesResults
    {
        get
        {
            // When the project has LCA, the LCA postings are bundled next to the LCC postings.
            // Otherwise the selection holds LCC only. A new selection is built on every read.
            if (_owner?.Project?.HasLCA ?? false)
            {
                return new LcSelection(_postingsLcc, _postingsLca)
                {
                    Name = "NetpresentValuesResults"
                };
            }
            else
            {
                return new LcSelection(_postingsLcc)
                {
                    Name = "NetpresentValuesResults"
                };
            }
        }
        set
        {
        }
    }

    [XmlIgnore]
    public LcAreaPostings? CostByAreaPostings
    {
        get
        {
            decimal? npv = null;
            decimal? equalAnnuityValue = null;

            // Per-m2 cost values stay null unless the owner's own gross floor area is positive and
            // LCC postings exist. The GWP figure comes separately from Gwp2PerM2PerYear, which
            // uses the version's area.
            if (_owner.GrossFloorArea is not null and > 0 && _postingsLcc is not null)
            {
                npv = _postingsLcc!.NetPresentValue / _owner.GrossFloorArea;
                equalAnnuityValue = _postingsLcc!.AnnuityValue / _owner.GrossFloorArea;
            }

            return new LcAreaPostings()
            {
                Name = _owner.Label,
                NetPresentValuePerM2 = npv,
                AnnuityValuePerM2 = equalAnnuityValue,
                GwpPerM2PerYear = Gwp2PerM2PerYear,
                Area = _owner.GrossFloorArea
            };
        }
        set
        {
        }
    }

    [XmlIgnore]
    public LcSelection? CostByGroupResults
    {
        get
        {
            if (_owner is not LcVersion)
                return null;

            // Takes each LcGroup child that has LCC postings and renames a copy after the child.
            // The children's stored postings are left unchanged.
            var results = _owner.Children.Where(c => (c is LcGroup) && (c.Results.PostingsLcc != null)).Select(v => v.Results.PostingsLcc! with { Name = v.Name });
            LccPostings? maintenance = PlanMaintenancePostings;
            if (maintenance is not null)
                results = results.Append(maintenance);

            // Adds a Sum line only when there are at least two lines. A single group plus the
            // maintenance plan already counts as two.
            if (results.Count() > 1)
            {
                var sum = LcPostingsUtils.SumPostings(results) with { Name = "Sum" };
                return new LcSelection(results.Append(sum))
                {
                    Name = _owner.Label
                };
            }

            return new LcSelection(results)
            {
                Name = _owner.Label
            };
        }
        set
        {
        }
    }

    [XmlElement("costsbyprimary")]
    public LcSelection? CostByPrimaryResults
    {
        get
        {
            if (_owner is not LcVersion)
                return null;

            if (_owner.Project?.PrimarySystem == null)
                return null;

            // Rows are grouped by prefix. A row is counted under every system code that its
            // Primary value starts with, so a row coded 21.3 falls under both 2 and 21.
            var flats = _owner.FlatRows;
            var flatsWithCode = flats.Where(f => !string.IsNullOrEmpty(f.Primary));
            var flatsWithoutCode = flats.Where(f => string.IsNullOrEmpty(f.Primary));

            // Only named entries of the primary system are used as codes.
            var codesUsed = _owner.Project!.PrimarySystem!.Flats.Where(n => !string.IsNullOrEmpty(n.Name)).Select(c => c.Name);
            List<string> codesUsedCalculation = [];
            List<LccPostings> dict = [];
            foreach (var code in codesUsed)
            {
                var nodes = flatsWithCode.Where(f => f.Primary.StartsWith(code!));
                if (nodes.Any())
                {
                    codesUsedCalculation.Add(code!);
                    var el = LcPostingsUtils.SumNodePostings(nodes) with { Name = code };
                    dict.Add(el);
                }
            }
            // Rows with no Primary value are collected into one NoCode line.
            if (flatsWithoutCode.Any())
            {
                var el = LcPostingsUtils.SumNodePostings(flatsWithoutCode) with { Name = LcNode.Localize("NoCode") };
                dict.Add(el);
            }

            LccPostings? maintenance = PlanMaintenancePostings;
            if (maintenance is not null)
                dict.Add(maintenance);

            // The Sum line is left out when one used code is a prefix of another, because the same
            // rows would then be counted twice. For example, codes 2 and 21 suppress it.
            if (!CodesHaveOverLaps(codesUsedCalculation) && (dict.Count > 1))
            {
                var el = LcPostingsUtils.SumPostings(dict) with { Name = LcNode.Localize("Sum") };
                dict.Add(el);
            }

            _costByPrimaryResults = new LcSelection(dict)
            {
                Name = _owner.Label
            };
            return _costByPrimaryResults;
        }
        set
        {
        }
    }

    [XmlElement("costsbysecondary")]
    public LcSelection? CostBySecondaryResults
    {
        get
        {
            if (_owner is not LcVersion)
                return null;

            if (_owner.Project?.SecondarySystem == null)
                return null;

            // Works the same way as CostByPrimaryResults, but matches on each row's Secondary
            // value against the secondary system.
            var flats = _owner.FlatRows;
            var flatsWithCode = flats.Where(f => !string.IsNullOrEmpty(f.Secondary));
            var flatsWithoutCode = flats.Where(f => string.IsNullOrEmpty(f.Secondary));

            var codesUsed = _owner.Project!.SecondarySystem!.Flats.Where(n => !string.IsNullOrEmpty(n.Name)).Select(c => c.Name);
            List<string> codesUsedCalculation = [];
            List<LccPostings> dict = [];
            foreach (var code in codesUsed)
            {
                var nodes = flatsWithCode.Where(f => f.Secondary.StartsWith(code!));
                if (nodes.Any())
                {
                    codesUsedCalculation.Add(code!);
                    var el = LcPostingsUtils.SumNodePostings(nodes) with { Name = code };
                    dict.Add(el);
                }
            }
            if (flatsWithoutCode.Any())
            {
                var el = LcPostingsUtils.SumNodePostings(flatsWithoutCode) with { Name = LcNode.Localize("NoCode") };
                dict.Add(el);
            }


            LccPostings? maintenance = PlanMaintenancePostings;
            if (maintenance is not null)
                dict.Add(maintenance);

            // As with the primary view, overlapping code prefixes suppress the Sum line.
            if (!CodesHaveOverLaps(codesUsedCalculation) && (dict.Count > 1))
            {
                var el = LcPostingsUtils.SumPostings(dict) with { Name = LcNode.Localize("Sum") };
                dict.Add(el);
            }
            _costBySecondaryResults = new LcSelection(dict)
            {
                Name = _owner.Label
            };
            return _costBySecondaryResults;
        }
        set
        {
        }
    }

    [XmlElement("derivedresults")]
    public LcSelection? DerivedResults
    {
        get
        {
            if (_owner as LcVersion is null)
                return null;

            return null;
        }
        set
        {
        }
    }

    [XmlIgnore]
    public LcSelection? CostbyRowsResults
    {
        get
        {
            if (_owner is not LcVersion)
                return null;

            List<LcRowPostings> rowResults = [];

            int count = 1;
            // Rows are ordered by Type so that rows of the same kind come out next to each other.
            foreach (var r in _owner.FlatRows.OrderBy(r => r.Type))
            {
                // An acquiremaintainrestore row gets entries 0, 1, 2 and 4. Entry 3 is added only
                // when the row has more than one LcMaintain child. Every other row gets entries 0
                // and 1.
                if (r.Type == "acquiremaintainrestore")
                {
                    rowResults.Add(new LcRowPostings(r, 0));
                    rowResults.Add(new LcRowPostings(r, 1));
                    rowResults.Add(new LcRowPostings(r, 2));
                    if (r.Flats.Where(r => r is LcMaintain).Count() > 1)
                        rowResults.Add(new LcRowPostings(r, 3));

                    rowResults.Add(new LcRowPostings(r, 4));
                }
                else
                {
                    rowResults.Add(new LcRowPostings(r, 0));
                    rowResults.Add(new LcRowPostings(r, 1));
                }

                if (count == 1)
                    count = 2;
                else
                    count = 1;
            }

            return new LcSelection(rowResults)
            {
                Name = _owner.Label
            };
        }
        set
        {
        }
    }

    [XmlElement("costsbycode")]
    public LcSelection? CostByCodeResults
    {
        get
        {
            if (_owner is not LcVersion)
            {
                return null;
            }

            // The dirty flag is cleared before rebuilding, and the cached result is returned until
            // UpdateState marks it dirty again.
            if (_costByCodeResultsAreDirty)
            {
                _costByCodeResultsAreDirty = false;

                var flats = _owner.FlatRows;
                var flatsWithCode = flats.Where(f => !string.IsNullOrEmpty(f.Code));
                var flatsWithoutCode = flats.Where(f => string.IsNullOrEmpty(f.Code));

                // Null codes are filtered out when the loop runs. Empty codes are not filtered,
                // and an empty prefix matches every coded row.
                var codesUsed = _owner.Project!.CodeSystem!.Flats.Select(c => c!.Code);
                List<string> codesUsedCalculation = [];
                List<LccPostings> dict = [];
                foreach (var code in codesUsed.Where(c => (c != null)))
                {
                    var nodes = flatsWithCode.Where(f => f.Code.StartsWith(code!));
                    if (nodes.Any())
                    {
                        codesUsedCalculation.Add(code!);
                        // Each line is named after the label of the code system entry and keeps
                        // the code itself in Code.
                        string? label = _owner.Project.CodeSystem.GetByCode(code!)?.Label;
                        LccPostings el = LcPostingsUtils.SumNodePostings(nodes) with { Name = label, Code = code };
                        dict.Add(el);
                    }
                }
                if (flatsWithoutCode.Any())
                {
                    var el = LcPostingsUtils.SumNodePostings(flatsWithoutCode) with { Name = LcNode.Localize("NoCode") };
                    dict.Add(el);
                }


                LccPostings? maintenance = PlanMaintenancePostings;
                if (maintenance is not null)
                    dict.Add(maintenance);

                // Same overlap rule as the other views: a Sum line is added only for disjoint
                // prefixes and only when there are at least two lines.
                if (!CodesHaveOverLaps(codesUsedCalculation) && (dict.Count > 1))
                {
                    var el = LcPostingsUtils.SumPostings(dict) with { Name = LcNode.Localize("Sum") };
                    dict.Add(el);
                }
                _costByCodeResults = new LcSelection(dict)
                {
                    Name = _owner.Label
                };
            }

            return _costByCodeResults;
        }
        set
        {
        }
    }

    /// <summary>
    /// Follows the ShouldSerialize naming pattern checked by XmlSerializer, so gwpbycode is written
    /// only for projects that have LCA.
    /// </summary>
    public bool ShouldSerializeGwpByCodeResults()
    {
        if (_owner?.Project?.HasLCA ?? false)
        {
            return true;
        }

        return false;
    }

    [XmlElement("gwpbycode")]
    public LcSelection? GwpByCodeResults
    {
        get
        {
            if (_owner is not LcVersion v)
                return null;

            var flats = _owner.FlatRows;
            var flatsWithCode = flats.Where(f => !string.IsNullOrEmpty(f.Code));
            var flatsWithoutCode = flats.Where(f => string.IsNullOrEmpty(f.Code));

            // Unlike the cost views, this one adds no maintenance plan line, and it skips both
            // null and empty codes.
            var codesUsed = _owner.Project!.CodeSystem!.Flats.Where(f => !string.IsNullOrEmpty(f.Code)).Select(c => c.Code);
            List<string> codesUsedCalculation = [];
            List<LcaPostingsWithNameAndCode> listOfSums = [];
            foreach (var code in codesUsed)
            {
                var nodes = flatsWithCode.Where(f => f.Code.StartsWith(code));
                if (nodes.Any())
                {
                    codesUsedCalculation.Add(code);
                    var el = LcPostingsUtils.SumNodePostingsLca(_owner.Project.CodeSystem.GetByCode(code)!.Label, code, nodes);
                    listOfSums.Add(el);
                }
            }
            if (flatsWithoutCode.Any())
            {
                // Uncoded rows get the code "*" in place of a real code.
                var el = LcPostingsUtils.SumNodePostingsLca(LcNode.Localize("NoCode"), "*", flatsWithoutCode);
                listOfSums.Add(el);
            }

            if (!CodesHaveOverLaps(codesUsedCalculation) && (listOfSums.Count > 1))
            {
                // The Sum entry has the name Sum and an empty code, and wraps the summed LCA
                // postings of all lines.
                var el = new LcaPostingsWithNameAndCode("Sum", "", LcPostingsUtils.SumPostings(listOfSums));
                listOfSums.Add(el);
            }

            _gwpByCodeResults = new LcSelection(listOfSums)
            {
                Name = _owner.Label
            };

            return _gwpByCodeResults;
        }
        set
        {
        }
    }

    /// <summary>
    /// Returns true when any code is a strict prefix of a different code. For example, 3 and 31
    /// give true, while 31 and 32 give false. Equal strings are excluded by the inequality test, so
    /// duplicates alone do not count as overlap.
    /// </summary>
    private static bool CodesHaveOverLaps(List<string> codes)
    {
        foreach (var code in codes)
        {
            if (codes.Where(c => (c != code) && c.StartsWith(code)).Any())
                return true;
        }
        return false;
    }

    [XmlAnyElement] // Needed to be able to output attributes from nodes
    public XmlNode? Content { get; set; }

    /// <summary>
    /// Only a true argument has an effect. A false argument leaves a pending dirty mark in place
    /// until the next read of CostByCodeResults.
    /// </summary>
    internal void UpdateState(bool calulationdisirty)
    {
        if (calulationdisirty)
        {
            _costByCodeResultsAreDirty = true;
        }
    }
}
