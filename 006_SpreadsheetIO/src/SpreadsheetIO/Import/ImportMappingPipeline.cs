using System.Collections.Generic;
using System.Linq;

namespace SpreadsheetIO.Import
{
    // Steps applied to the column guesses after scoring and after the user's/remembered choices
    public static class ImportMappingPipeline
    {
        // One column per target: where several columns hold the same target, the most confident
        // (then the leftmost) keeps it; the others become Ignored with a DuplicateMoved reason
        // naming the target and the column that kept it.
        public static void ResolveUniqueness(List<ColumnGuess> columns)
        {
            var clashes = columns
                .Where(c => c.Target != ImportTarget.Ignored)
                .GroupBy(c => c.Target)
                .Where(g => g.Count() > 1)
                .ToList();
            foreach (var clash in clashes)
            {
                var keeper = clash.OrderByDescending(c => c.Confidence).ThenBy(c => c.Index).First();
                foreach (var other in clash.Where(c => !ReferenceEquals(c, keeper)))
                {
                    other.Target = ImportTarget.Ignored;
                    other.Confidence = 0;
                    other.Reasons = new[] { new MappingReason(ReasonKind.DuplicateMoved, keeper.Target.ToString(), null, keeper.Index) };
                }
            }
        }
    }
}
