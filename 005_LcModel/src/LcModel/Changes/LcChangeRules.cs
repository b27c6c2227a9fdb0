/*
 * Builds a single static lookup table that maps each PropId to a PropRule: a name, an optional
 * memento type, an ordered array of change steps, and for some rows bounds, a trailing number, a
 * read accessor or an adjust function. Steps come from three small helpers and one shared
 * dirty-bubble instance. Rows with the same name can differ only in step order: the three
 * OccurrenceCost placement rows share name and memento type, so they are told apart by PropId
 * alone. The Start and End rows carry adjust functions that read the node's parent and each
 * other's current value, so their results depend on what is already set.
 */
using System;
using System.Collections.Generic;

namespace LcModel.Changes;

// One row per property: the notifications and raises a change triggers,
// together with its undo memento type, bounds, rounding and clamping.

public static class LcChangeRules
{
    /// <summary>
    /// One instance is shared by the six rows that use it (Value, Name, Label, Comment,
    /// Description, Text); Label places it last, the others first. It must stay declared above
    /// Rules: static field initializers run in textual order, so if it were declared below Rules,
    /// those arrays would capture null.
    /// </summary>
    private static readonly ChangeStep DB = new DirtyBubbleSelfStep();

    /// <summary>
    /// Builds a RaiseStep for the given property name; most rows use several of these after their
    /// notify steps.
    /// </summary>
    private static ChangeStep R(string name) => new RaiseStep(name);
    /// <summary>
    /// Builds a plain NotifyStep for the given name.
    /// </summary>
    private static ChangeStep N(string name) => new NotifyStep(name);
    /// <summary>
    /// Builds a NotifyStep with NotifyOnly set; only the RestoreInterval, GWP and Text rows use it.
    /// </summary>
    private static ChangeStep NO(string name) => new NotifyStep(name, NotifyOnly: true);

    /// <summary>
    /// Symmetric bounds of ±100,000,000, used only by the Amount row. Being const, they are fixed
    /// at compile time, so their position relative to Rules does not matter.
    /// </summary>
    private const decimal MinAmount    = -100_000_000m;
    private const decimal MaxAmount    =  100_000_000m;
    /// <summary>
    /// Symmetric bounds of ±999,999,999,999, used only by the Unitprice row.
    /// </summary>
    private const decimal MinUnitprice = -999_999_999_999m;
    private const decimal MaxUnitprice =  999_999_999_999m;

    /// <summary>
    /// The entries are filled with indexer assignments, so a repeated PropId key silently
    /// overwrites the earlier row instead of throwing. Looking up a PropId that has no row through
    /// the indexer throws KeyNotFoundException; TryGetValue avoids that. The table is exposed as
    /// IReadOnlyDictionary, so callers can read it but not add or replace rows through this type.
    /// </summary>
    public static readonly IReadOnlyDictionary<PropId, PropRule> Rules
        = new Dictionary<PropId, PropRule>
    {
        [PropId.Amount] = new PropRule(PropId.Amount, "Amount", MementoType.Amount,
            steps: new[] { N("Amount"), R("Amount"), R("Sum"), R("HasImpactOnCalculation"),
                           R("FactoredAmount"), R("CleaningCost"), R("SupplyCost"),
                           R("OccurrenceCost"), R("OccurrenceCostIsInherited") },
            min: MinAmount, max: MaxAmount),

        [PropId.Unitprice] = new PropRule(PropId.Unitprice, "Unitprice", MementoType.Unitprice,
            steps: new[] { N("OccurrenceCost"), R("Unitprice"), R("OccurrenceCost"), R("Sum"),
                           R("HasImpactOnCalculation"), R("UnitpriceIsInherited"),
                           R("UnitpriceIsInheritedAndHasValue"), R("OccurrenceCostIsInherited"),
                           R("OccurrenceCostAndPercentIsInherited"), R("CalulatedPercentage") },
            min: MinUnitprice, max: MaxUnitprice, 2),

        [PropId.Lifetime] = new PropRule(PropId.Lifetime, "Lifetime", MementoType.Lifetime,
            steps: new[] { R("Lifetime"), N("Start"), R("LifetimeIsInherited"), R("IntervalIsIrregular") },
            read: n => n.Lifetime),

        [PropId.Maintenance] = new PropRule(PropId.Maintenance, "Maintenance", MementoType.Maintenance,
            steps: new[] { N("Maintenance"), R("MaintenanceIsInherited"), R("HasImpactOnCalculation"),
                           R("Maintenance"), R("Percentage"), R("PercentageIsInherited"),
                           R("OccurrenceCostAndPercentIsInherited"), R("CalulatedPercentage") }),

        [PropId.Restore] = new PropRule(PropId.Restore, "Restore", MementoType.Restore,
            steps: new[] { N("Restore"), R("Percentage"), R("PercentageIsInherited"),
                           R("OccurrenceCostAndPercentIsInherited"), R("CalulatedPercentage") }),

        [PropId.Frequency] = new PropRule(PropId.Frequency, "Frequency", MementoType.Frequency,
            steps: new[] { N("Frequency"), R("Frequency"), R("FrequencyIsInherited") },
            min: null, max: 31_536_000m, 2, read: n => n.Frequency),

        [PropId.MaintenanceInterval] = new PropRule(PropId.MaintenanceInterval, "MaintenanceInterval",
            MementoType.MaintenanceInterval,
            steps: new[] { N("MaintenanceInterval"), R("MaintenanceInterval"), R("Interval"),
                           R("MaintenanceCost"), R("MaintenanceIntervalIsInherited"),
                           R("HasImpactOnCalculation"), R("OccurrenceCost"),
                           R("OccurrenceCostIsInherited"), R("CalulatedPercentage") },
            read: n => n.MaintenanceInterval),

        // ── RestoreInterval: last step is NOTIFY-only ──
        [PropId.RestoreInterval] = new PropRule(PropId.RestoreInterval, "RestoreInterval",
            MementoType.RestoreInterval,
            steps: new[] { R("RestoreInterval"), R("MaintenanceCost"), R("RestoreIntervalIsInherited"),
                           R("HasImpactOnCalculation"), NO("RestoreInterval") }),

        // ── Start: raised to at least the offset parent Start; cleared when it matches the parent or passes End ──
        [PropId.Start] = new PropRule(PropId.Start, "Start", MementoType.Start,
            steps: new[] { N("Start"), R("Start"), R("StartIsInherited") },
            adjust: (node, value) =>
            {
                // Null when the node has no parent or the parent has no Start; both cases then
                // take the floor from the offset alone.
                int? lower = node.Parent?.Start;
                // The floor is the offset plus the parent's Start, or the offset alone without
                // one. For example, offset 2 and parent Start 10 give 12.
                int? result = node._offsetyear + lower.GetValueOrDefault();
                // A lifted comparison: a null value is never greater, so clearing Start yields the
                // floor rather than null. With a floor of 12, a value of 8 stays 12 and a value of
                // 15 becomes 15.
                if (value > result) result = value;
                // Clears results that do not exceed the offset. For example, with no parent and
                // offset 3, a value of 2 stays at the floor of 3, and 3 <= 3 gives null.
                if (result <= node._offsetyear) result = null;
                // Clears a result equal to the parent's Start. For example, offset 0, parent Start
                // 10 and a value of 10 or less give 10, which becomes null. When both sides are
                // null the lifted equality is true, but result is never null by this point.
                if (result == lower) result = null;
                // A null End compares false, so Start is kept. Because this reads the current End,
                // moving Start past the existing End (for example Start 25 while End is 20) clears
                // Start, so End has to be raised first.
                if (result > node.End) result = null;
                // The returned value replaces the one passed in, so the caller may receive null or
                // a larger year than it asked for.
                return result;
            }),

        // ── End: cleared when beyond the parent End or not after Start ──
        [PropId.End] = new PropRule(PropId.End, "End", MementoType.End,
            steps: new[] { N("End"), R("End"), R("EndIsInherited") },
            adjust: (node, value) =>
            {
                // The node's own current Start, read before the new End is applied. The Start rule
                // in turn reads the current End, so the order in which the two are set affects the
                // result.
                int? lower = node.Start;
                // Null when there is no parent or the parent has no End; the upper check then
                // passes everything.
                int? upper = node.Parent?.End;
                // For example, with parent End 30, a value of 40 becomes null. A null upper
                // compares false and leaves the value unchanged.
                if (value > upper) value = null;
                // End must be strictly after Start. With Start 5, a value of 5 becomes null and 12
                // is kept. A null Start makes the comparison false, so no lower limit applies.
                if (value <= lower) value = null;
                // Unlike the Start rule, a value is never raised here: it is either kept or
                // cleared, and a null input stays null.
                return value;
            }),

        // ── Code / Material / Task / Units: simple settable (+ inherited flag) ──
        [PropId.Code] = new PropRule(PropId.Code, "Code", MementoType.Code,
            steps: new[] { N("Code"), R("Code") }),
        [PropId.Material] = new PropRule(PropId.Material, "Material", MementoType.Material,
            steps: new[] { N("Material"), R("Material"), R("MaterialIsInherited") }),
        [PropId.Task] = new PropRule(PropId.Task, "Task", MementoType.Task,
            steps: new[] { N("Task"), R("Task"), R("TaskIsInherited") }),
        [PropId.Units] = new PropRule(PropId.Units, "Units",
            steps: new[] { N("Units"), R("Units"), R("UnitsIsInherited") }),

        // ── Indexdevelopment: label gets a NOTIFY as well ──
        [PropId.Indexdevelopment] = new PropRule(PropId.Indexdevelopment, "Indexdevelopment",
            steps: new[] { N("Indexdevelopment"), N("IndexdevelopmentLabel"),
                           R("Indexdevelopment"), R("IndexdevelopmentIsInherited") }),

        [PropId.DevelopmentSet] = new PropRule(PropId.DevelopmentSet, "DevelopmentSet",
            steps: new[] { N("DevelopmentSet"), R("DevelopmentSet"), R("DevelopmentSetIsInherited") },
            read: n => n.DevelopmentSet),

        [PropId.ImpactScenario] = new PropRule(PropId.ImpactScenario, "ImpactScenario",
            steps: new[] { N("ImpactScenario"), R("ImpactScenario"), R("ImpactScenarioIsInherited") },
            read: n => n.ImpactScenario),

        [PropId.ShadowpriceScenario] = new PropRule(PropId.ShadowpriceScenario, "ShadowpriceScenario",
            steps: new[] { N("ShadowpriceScenario"), R("ShadowpriceScenario"), R("ShadowpriceScenarioIsInherited") },
            read: n => n.ShadowpriceScenario),

        // ── Rate inputs ──
        [PropId.Value] = new PropRule(PropId.Value, "Value", MementoType.RateValue,
            steps: new[] { DB, R("Value") }, isInput: true, compareRounded: true),
        [PropId.Year] = new PropRule(PropId.Year, "Year", MementoType.RateYearIndex,
            steps: new[] { N("Year"), R("Year") }, isInput: true),

        [PropId.GWP] = new PropRule(PropId.GWP, "GWP", MementoType.GWP,
            steps: new[] { NO("GWP"), R("GWP"), R("GWPIsInherited"), N("OccurrenceCost"),
                           R("HasImpactOnCalculation"), R("OccurrenceCostIsInherited"),
                           R("OccurrenceCostAndPercentIsInherited") }),

        [PropId.MaintenanceCalculationType] = new PropRule(PropId.MaintenanceCalculationType, "MaintenanceCalculationType",
            steps: new[] { N("MaintenanceCalculationType"), R("MaintenanceCalculationType"), R("MaintenanceCalculationTypeIsInherited") }),

        [PropId.ImpactDevelopment] = new PropRule(PropId.ImpactDevelopment, "ImpactDevelopment",
            steps: new[] { N("ImpactDevelopment"), R("ImpactDevelopment"), R("ImpactDevelopmentIsInherited") }),

        [PropId.GrossFloorArea] = new PropRule(PropId.GrossFloorArea, "GrossFloorArea", MementoType.GrossFloorArea,
            steps: new[] { N("GrossFloorArea") }),

        [PropId.AmountFactor] = new PropRule(PropId.AmountFactor, "AmountFactor", MementoType.AmountFactor,
            steps: new[] { N("AmountFactor"), R("AmountFactor"), R("Amount"), R("CleaningCost"), R("SupplyCost") }),

        // ── OccurrenceCost simple placement ──
        [PropId.OccurrenceCost] = new PropRule(PropId.OccurrenceCost, "OccurrenceCost", MementoType.OccurrenceCost,
            steps: new[] { N("OccurrenceCost"), R("OccurrenceCost"), R("HasImpactOnCalculation"),
                           R("OccurrenceCostIsInherited"), R("OccurrenceCostAndPercentIsInherited") },
            max: 1_000_000_000_000m),

        // ── OccurrenceCost job placement: the raise comes first ──
        [PropId.OccurrenceCostMaintain] = new PropRule(PropId.OccurrenceCostMaintain, "OccurrenceCost", MementoType.OccurrenceCost,
            steps: new[] { R("OccurrenceCost"), N("OccurrenceCost"), R("HasImpactOnCalculation"),
                           R("OccurrenceCostIsInherited"), R("OccurrenceCostAndPercentIsInherited"),
                           R("CalulatedPercentage") },
            min: null, max: 1_000_000_000_000m, 0),

        // ── OccurrenceCost assembly placement: NOTIFY before raise ──
        [PropId.OccurrenceCostRestore] = new PropRule(PropId.OccurrenceCostRestore, "OccurrenceCost", MementoType.OccurrenceCost,
            steps: new[] { N("OccurrenceCost"), R("HasImpactOnCalculation"), R("OccurrenceCost"),
                           R("OccurrenceCostIsInherited"), R("OccurrenceCostAndPercentIsInherited"),
                           R("CalulatedPercentage") },
            min: null, max: 1_000_000_000_000m, 0),

        // ── OccurrenceCost miscellaneous placement: NOTIFY before raise ──
        [PropId.OccurrenceCostAcquire] = new PropRule(PropId.OccurrenceCostAcquire, "OccurrenceCost", MementoType.OccurrenceCost,
            steps: new[] { N("OccurrenceCost"), R("OccurrenceCost"), R("HasImpactOnCalculation"),
                           R("OccurrenceCostIsInherited"), R("CalulatedPercentage"), R("OccurrenceCostAndPercentIsInherited") },
            max: 1_000_000_000_000m),

        [PropId.Name] = new PropRule(PropId.Name, "Name", MementoType.Name,
            steps: new[] { DB, R("Name") }),

        [PropId.Label] = new PropRule(PropId.Label, "Label", MementoType.Label,
            steps: new[] { R("LabelIsInherited"), R("Label"), DB }),

        // ── Impact categories ──
        [PropId.ODP]  = Impact(PropId.ODP,  "ODP",  MementoType.ODP),
        [PropId.POCP] = Impact(PropId.POCP, "POCP", MementoType.POCP),
        [PropId.AP]   = Impact(PropId.AP,   "AP",   MementoType.AP),
        [PropId.EP]   = Impact(PropId.EP,   "EP",   MementoType.EP),
        [PropId.ADPE] = Impact(PropId.ADPE, "ADPE", MementoType.ADPE),
        [PropId.ADPF] = Impact(PropId.ADPF, "ADPF", MementoType.ADPF),
        [PropId.SENR] = Impact(PropId.SENR, "SENR", MementoType.SENR),
        [PropId.SER]  = Impact(PropId.SER,  "SER",  MementoType.SER),
        [PropId.PENR] = Impact(PropId.PENR, "PENR", MementoType.PENR),
        [PropId.PER]  = Impact(PropId.PER,  "PER",  MementoType.PER),

        // ── Simple dirty-bubble strings ──
        [PropId.Comment] = new PropRule(PropId.Comment, "Comment", steps: new[] { DB, R("Comment") }),
        [PropId.Description] = new PropRule(PropId.Description, "Description",
            steps: new[] { DB, R("Description"), R("DescriptionIsInherited") }),
        [PropId.Text] = new PropRule(PropId.Text, "Text",
            steps: new[] { DB, NO("Text"), R("Text") }),

        // ── Type: inherited flag ──
        [PropId.Type] = new PropRule(PropId.Type, "Type",
            steps: new[] { N("Type"), R("Type"), R("TypeIsInherited") }),

        // ── IsEditable: NOTIFY only ──
        [PropId.IsEditable] = new PropRule(PropId.IsEditable, "IsEditable",
            steps: new[] { N("IsEditable") }),

        // ── ManageCost: NOTIFY only ──
        [PropId.ManageCost] = new PropRule(PropId.ManageCost, "ManageCost", null,
            steps: new[] { N("ManageCost") }, min: null, max: 1_000_000_000_000m, 0),

        [PropId.CleaningCost] = new PropRule(PropId.CleaningCost, "CleaningCost",
            steps: new[] { N("CleaningCost"), R("CleaningCost"), R("OccurrenceCost"), R("OccurrenceCostIsInherited") }),
        [PropId.SupplyCost] = new PropRule(PropId.SupplyCost, "SupplyCost",
            steps: new[] { N("SupplyCost") }),

        [PropId.Income] = new PropRule(PropId.Income, "Income",
            steps: new[] { N("Income") }),

        [PropId.Primary] = new PropRule(PropId.Primary, "Primary",
            steps: new[] { N("Primary"), R("Primary") }),
        [PropId.Secondary] = new PropRule(PropId.Secondary, "Secondary",
            steps: new[] { N("Secondary"), R("Secondary") }),
    };

    // An impact category: NOTIFY and raise of its own name.
    private static PropRule Impact(PropId id, string name, MementoType mementoType) => new(
        id, name, mementoType,
        new ChangeStep[] { N(name), R(name) });
}
