/*
 * Identifies project areas for memento purposes. Explicit numeric values keep each number fixed if
 * members are reordered, and Unknown is zero, the default value of an unset field.
 */
using System;

namespace LcModel
{
    public enum ProjectMementoSection
    {
        Unknown = 0,
        Information = 1,
        Assumptions = 2,
        AccountplanStructureAndBasevalues = 3,
        AccountplanInput = 4,
        Conclusion = 5,
        DevelopmentsSet = 6,
        DevelopmentsSets = 7,
        ImpactScenarios = 8,
        FactorSet = 9,
        Factors = 10,
        Values = 11,
        Report = 12,
        Group = 13,
        Row = 14,
        Versions = 15,
        Version = 16,
        MaintenancePrerequisites = 17,
    }
}
