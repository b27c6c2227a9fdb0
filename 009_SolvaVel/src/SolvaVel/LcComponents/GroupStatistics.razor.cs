/*
 * Computes summary figures for the rows of one group, reading each row's first child: a row count,
 * the average, minimum and maximum lifetime, and amount statistics per unit. Every property
 * recomputes on each read, so each render enumerates the group's rows again.
 */
using System.Collections.Generic;
using System.Linq;
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using SolvaVel.Resources.ResourceFiles;

namespace LcComponents
{
    public partial class GroupStatistics : ComponentBase
    {
        [Parameter]
        public LcGroup? Group { get; set; }

        [Inject]
        private IStringLocalizer<AppResources> localizer { get; set; } = null!;

        /// <summary>
        /// A missing group or missing rows gives 0.
        /// </summary>
        private int RowCount => Group?.NewRows?.Count() ?? 0;

        private bool HasLifetimes => Group?.NewRows?.Any(r => r.FirstChild?.Lifetime.HasValue == true) ?? false;

        private decimal? AverageLifetime
        {
            get
            {
                // Average, Min and Max throw on an empty sequence of non-nullable values, so this
                // guard returns null before any of them run when no row has a lifetime.
                if (!HasLifetimes)
                    return null;
                // The cast makes the average a decimal, so lifetimes 3 and 4 give 3.5.
                return Group?.NewRows
                    .Where(r => r.FirstChild?.Lifetime.HasValue == true)
                    .Average(r => (decimal)r.FirstChild!.Lifetime!.Value);
            }
        }

        private int? MinLifetime
        {
            get
            {
                if (!HasLifetimes)
                    return null;
                return Group?.NewRows
                    .Where(r => r.FirstChild?.Lifetime.HasValue == true)
                    .Min(r => r.FirstChild!.Lifetime!.Value);
            }
        }

        private int? MaxLifetime
        {
            get
            {
                if (!HasLifetimes)
                    return null;
                return Group?.NewRows
                    .Where(r => r.FirstChild?.Lifetime.HasValue == true)
                    .Max(r => r.FirstChild!.Lifetime!.Value);
            }
        }

        private class UnitStatistic
        {
            public string UnitName { get; set; } = null!;
            public int Count { get; set; }
            public decimal? Average { get; set; }
            public decimal? Min { get; set; }
            public decimal? Max { get; set; }
            public decimal? Total { get; set; }
        }

        private List<UnitStatistic> UnitStatistics
        {
            get
            {
                // A missing or empty row list returns an empty list instead of grouping.
                if (Group?.NewRows == null || !Group.NewRows.Any())
                    return new List<UnitStatistic>();

                var stats = new List<UnitStatistic>();

                // Rows with no amount or with empty or null units are skipped. Grouping compares
                // unit strings exactly, so "kg" and "KG" form separate entries.
                var groupedByUnit = Group.NewRows
                    .Where(r => r.FirstChild?.Amount.HasValue == true && !string.IsNullOrEmpty(r.Units))
                    .GroupBy(r => r.Units);

                foreach (var unitGroup in groupedByUnit)
                {
                    // Each group has at least one row, so Average, Min and Max cannot throw here.
                    var amounts = unitGroup.Select(r => r.FirstChild!.Amount!.Value).ToList();
                    
                    stats.Add(new UnitStatistic
                    {
                        UnitName = unitGroup.Key,
                        Count = unitGroup.Count(),
                        Average = amounts.Average(),
                        Min = amounts.Min(),
                        Max = amounts.Max(),
                        Total = amounts.Sum()
                    });
                }

                return stats.OrderBy(s => s.UnitName).ToList();
            }
        }
    }
}
