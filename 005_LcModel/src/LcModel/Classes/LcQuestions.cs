using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LcModel;

public class LcQuestions : LcNode
{
    public LcQuestions()
    {
    }

    public override string Type
    {
        get
        {
            return "questions";
        }
    }

    public override void SummCalculatations(LcResultValues destination)
    {
    }

    public IEnumerable<LcQuestion> Questions =>
        Children.OfType<LcQuestion>()
                .Where(q => !q.Exclude);

    public IEnumerable<LcQuestion> SkippedQuestions =>
        Children.OfType<LcQuestion>()
                .Where(q => q.Exclude);

    public IEnumerable<LcQuestion> AnsweredQuestions =>
        Questions.Where(q => q.IsAnswered);

    public static List<LcAnswer> RankedWorstFirst(LcQuestion question)
    {
        return question.Children
            .OfType<LcAnswer>()
            .ToList()
            .Select((a, i) => (Answer: a, Index: i))
            .OrderByDescending(t => t.Answer.Value)
            .ThenByDescending(t => t.Index)
            .Select(t => t.Answer)
            .ToList();
    }

    private static double AnswerScore(LcQuestion question)
    {
        LcAnswer answer = question.Children
            .OfType<LcAnswer>()
            .FirstOrDefault(a => a.Amount.HasValue);

        return answer != null ? ScoreOf(question, answer) : 0.0;
    }

    /// <summary>
    /// Position-based score for a specific answer, using the question's own sorted
    /// answer list rather than the raw Value field.
    /// </summary>
    public static double ScoreOf(LcQuestion question, LcAnswer answer)
    {
        var sorted = RankedWorstFirst(question);
        // A single answer or none has no spread to score, so the result is 0.0.
        if (sorted.Count <= 1) return 0.0;

        int index = sorted.IndexOf(answer);
        if (index < 0) return 0.0;

        // Maps ranked position onto [1, -1]. With 5 answers, index 0 gives 1.0, index 1 gives 1 -
        // 1/4*2 = 0.5, and index 4 gives -1.0.
        return 1.0 - ((double)index / (sorted.Count - 1) * 2.0);
    }

    /// <summary>
    /// Orders a question's answers for display. An answer whose label starts with "Ja"
    /// is positive; any other answer whose label contains "Nej" is negative. When both
    /// kinds are present, the negative answers come first, then the remaining ones, then
    /// the positive ones, each group sorted in one common direction decided by comparing
    /// the groups' average scores. Otherwise the answers keep their generated order.
    /// </summary>
    public static List<LcAnswer> DisplayOrder(LcQuestion question)
    {
        var all = question.Children.OfType<LcAnswer>().ToList();

        var negative = all.Where(IsNegative).ToList();
        var positive = all.Where(IsPositive).ToList();

        if (negative.Count == 0 || positive.Count == 0)
        {
            return all;
        }

        // The negated score grows with ranked position. One direction chosen from the two groups'
        // averages is applied to all three groups.
        bool ascending = negative.Average(a => -ScoreOf(question, a)) <=
                         positive.Average(a => -ScoreOf(question, a));

        List<LcAnswer> OrderGroup(IEnumerable<LcAnswer> answers)
        {
            return (ascending ? answers.OrderBy(a => -ScoreOf(question, a))
                              : answers.OrderByDescending(a => -ScoreOf(question, a)))
                   .ToList();
        }

        var neutral = OrderGroup(
            all.Where(a => !IsNegative(a) && !IsPositive(a)));

        return OrderGroup(negative).Concat(neutral).Concat(OrderGroup(positive)).ToList();
    }

    internal static bool IsPositive(LcAnswer answer)
    {
        // "ja" must open the label as a whole word, in any case. A null label is treated as empty,
        // so it is neither positive nor negative.
        return Regex.IsMatch(answer.Label ?? "", @"^\s*ja\b", RegexOptions.IgnoreCase);
    }

    internal static bool IsNegative(LcAnswer answer)
    {
        // Positive takes precedence, so "Ja, men nej" counts only as positive. "nej" may appear
        // anywhere as a whole word.
        return !IsPositive(answer)
               && Regex.IsMatch(answer.Label ?? "", @"\bnej\b", RegexOptions.IgnoreCase);
    }

    public double AbsoluteScore
    {
        get
        {
            double result = 0.0;
            foreach (var q in AnsweredQuestions)
            {
                var sorted = RankedWorstFirst(q);
                LcAnswer a = sorted.FirstOrDefault(a => a.Amount.HasValue);

                if (a != null)
                {
                    result += sorted.IndexOf(a);
                }
            }
            return result;
        }
    }

    public readonly record struct Summary(
        int Total,
        int Answered,
        double NormalizedScore)
    {
        /// <summary>
        /// An empty group is never all answered.
        /// </summary>
        public bool AllAnswered =>
            Total > 0 && Answered == Total;

        /// <summary>
        /// An empty group is always treated as having unanswered questions.
        /// </summary>
        public bool AnyUnanswered =>
            Total == 0 || Answered < Total;

        public bool AnyAnswered =>
            Answered > 0;
    }

    public Summary Summarize()
    {
        int total = 0;
        int answered = 0;
        double scoreSum = 0;

        // Excluded questions count toward neither Total nor Answered.
        foreach (LcQuestion q in Questions)
        {
            total++;

            LcAnswer selected = null;

            // When several answers have an Amount, the last one in child order is used here,
            // whereas AnswerScore takes the first.
            foreach (var child in q.Children)
            {
                if (child is LcAnswer answer)
                {
                    if (answer.Amount.HasValue)
                    {
                        selected = answer;
                    }
                }
            }

            if (selected != null)
            {
                answered++;
                scoreSum += ScoreOf(q, selected);
            }
        }

        // Average of ScoreOf over the answered questions, in [-1, 1]; 0 when nothing is answered.
        double normalized =
            answered == 0
            ? 0
            : scoreSum / answered;

        return new Summary(
            total,
            answered,
            normalized);
    }

    /// <summary>
    /// Raw average of this group's answered questions, before any weighting.
    /// </summary>
    public double NormalizedScore
    {
        get
        {
            var answered = AnsweredQuestions.ToList();
            if (answered.Count == 0)
            {
                return 0.0;
            }

            return answered.Average(AnswerScore);
        }
    }

    /// <summary>
    /// Average of the group's answered questions, weighted by each question's
    /// institution-assigned Value. Each answered question contributes
    /// its own score weighted by that question's Value; the group's score is the sum
    /// of those weighted scores divided by the total weight — i.e. on the same
    /// [-1, 1] scale as NormalizedScore, just reflecting which questions the
    /// institution considers more important. Falls back to NormalizedScore when the
    /// institution hasn't assigned any Value to the answered questions, since
    /// dividing by a zero total weight would be meaningless.
    /// </summary>
    public double WeightedScore
    {
        get
        {
            var answered = AnsweredQuestions.ToList();
            if (answered.Count == 0)
            {
                return 0.0;
            }

            // Weights enter the total as absolute values but keep their sign in the numerator.
            // Values 2 and -1 with scores 0.5 and 1 give (1 - 1) / 3 = 0.
            double totalWeight = answered.Sum(q => Math.Abs((double)q.Value));
            if (totalWeight == 0)
            {
                return NormalizedScore;
            }

            return answered.Sum(q => AnswerScore(q) * (double)q.Value) / totalWeight;
        }
    }

    /// <summary>
    /// Average of NormalizedScore across every group that contributed at least one
    /// answered question.
    /// </summary>
    public static double OverallNormalizedScore(IEnumerable<LcQuestions> groups)
    {
        // Groups with no answered question are skipped, so they do not pull the average toward 0.
        // Every remaining group weighs the same regardless of size. Scores 0.5 and -0.5 give 0.
        var scores = groups.Where(g => g.AnsweredQuestions.Any())
                          .Select(g => g.NormalizedScore)
                          .ToList();

        return scores.Count == 0 ? 0.0 : scores.Average();
    }
}
