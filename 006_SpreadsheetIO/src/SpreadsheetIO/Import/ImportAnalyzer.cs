using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace SpreadsheetIO.Import
{
    /* ImportAnalyzer.cs
     *
     * Analyses pasted/imported text before import:
     * 1. finds and (optionally) repairs mojibake (UTF-8 read as Windows-1252, e.g. "Ã¦" for "æ")
     * 2. finds the delimiter (tab, semicolon, comma, pipe) and parses the text, honouring quotes
     * 3. finds the decimal style (NumberFormatDetector) and whether the first row is a header
     * 4. profiles every column and scores it against the targets: by header (ImportSynonyms),
     *    by content and by the registered advisors (e.g. semantic matching)
     * 5. gives every target to at most one column (the most confident) and the rest are Ignored
     *
     * ImportOptions values that are set override the detection.
     */
    public sealed partial class ImportAnalyzer
    {
        // Below this a column is not mapped
        public const double MinConfidence = 0.4;
        // Sample values kept per column
        private const int SampleCount = 5;
        // Rows looked at when guessing the delimiter
        private const int DelimiterProbeRows = 50;

        private readonly IReadOnlyList<IImportMappingAdvisor> _advisors;

        public ImportAnalyzer(IEnumerable<IImportMappingAdvisor>? advisors = null)
        {
            _advisors = advisors?.ToList() ?? new List<IImportMappingAdvisor>();
        }

        private static readonly (DelimiterKind kind, char ch)[] Delimiters =
        [
            (DelimiterKind.Tab, '\t'),
            (DelimiterKind.Semicolon, ';'),
            (DelimiterKind.Comma, ','),
            (DelimiterKind.Pipe, '|'),
        ];

        // Unit words seen in quantity-unit columns (normalized)
        private static readonly HashSet<string> UnitWords = new(new[]
        {
            "m", "m2", "m3", "lbm", "lb m", "km", "cm", "mm", "stk", "st", "pcs", "pc", "ea", "each", "kg", "t", "ton", "tons",
            "l", "liter", "ltr", "sæt", "sum", "ls", "time", "timer", "t m2", "kwh", "mwh", "gj", "ha", "år", "md", "pr år",
            "m2 år", "kr", "dkk",
        }.Select(StringSimilarity.Normalize));

        // SfB codes: "(21)", "(43)4", "(21).1", "(31)1.2"
        [GeneratedRegex(@"^\(\d{1,2}(\.\d+)?\)[\d.]*$")]
        private static partial Regex SfBRegex();

        // UTF-8 bytes read as Windows-1252: a lead byte (Ã, Â, â) followed by continuation bytes
        [GeneratedRegex("[ÃÂâ][\u0080-\u00BF\u0152\u0153\u0160\u0161\u0178\u017D\u017E\u0192\u02C6\u02DC\u2013\u2014\u2018-\u201A\u201C-\u201E\u2020-\u2022\u2026\u2030\u2039\u203A\u20AC\u2122]{1,2}")]
        private static partial Regex MojibakeRegex();

        // Windows-1252 characters of the bytes 0x80-0x9F
        private static readonly Dictionary<char, byte> Cp1252 = new()
        {
            ['\u20AC'] = 0x80, ['\u201A'] = 0x82, ['\u0192'] = 0x83, ['\u201E'] = 0x84, ['\u2026'] = 0x85, ['\u2020'] = 0x86,
            ['\u2021'] = 0x87, ['\u02C6'] = 0x88, ['\u2030'] = 0x89, ['\u0160'] = 0x8A, ['\u2039'] = 0x8B, ['\u0152'] = 0x8C,
            ['\u017D'] = 0x8E, ['\u2018'] = 0x91, ['\u2019'] = 0x92, ['\u201C'] = 0x93, ['\u201D'] = 0x94, ['\u2022'] = 0x95,
            ['\u2013'] = 0x96, ['\u2014'] = 0x97, ['\u02DC'] = 0x98, ['\u2122'] = 0x99, ['\u0161'] = 0x9A, ['\u203A'] = 0x9B,
            ['\u0153'] = 0x9C, ['\u017E'] = 0x9E, ['\u0178'] = 0x9F,
        };

        private static readonly UTF8Encoding StrictUtf8 = new(false, true);


        public async Task<ImportAnalysis> AnalyzeAsync(string? text, ImportOptions? options = null, string culture = "da", CancellationToken ct = default)
        {
            options ??= ImportOptions.Auto;
            text = (text ?? "").TrimStart('\uFEFF');

            // 1. Encoding
            var (repaired, mojibakeExample) = RepairMojibake(text);
            var working = mojibakeExample is not null && options.RepairMojibake ? repaired : text;

            // 2. Delimiter and grid
            var (delimiter, delimiterConfidence) = options.Delimiter is { } chosen ? (chosen, 1.0) : DetectDelimiter(working);
            var rows = Parse(working, DelimiterChar(delimiter), int.MaxValue);
            var columnCount = rows.Count == 0 ? 0 : rows.Max(r => r.Length);
            var cells = rows.Select(r => r.Length == columnCount ? r : r.Concat(Enumerable.Repeat("", columnCount - r.Length)).ToArray()).ToArray();

            // 3. Decimal style (from the cells below the first row, which may be a header) and header
            var numberCells = cells.Skip(cells.Length > 1 ? 1 : 0).SelectMany(r => r);
            var (decimalStyle, decimalConfidence) = options.Decimal is { } style ? (style, 1.0) : NumberFormatDetector.Detect(numberCells);
            if (options.Decimal is null && decimalConfidence <= 0.5 && !culture.StartsWith("da", StringComparison.OrdinalIgnoreCase))
            {
                decimalStyle = DecimalStyle.Plain; // no evidence: follow the culture
            }
            var (hasHeader, headerConfidence) = options.HasHeader is { } header ? (header, 1.0) : DetectHeader(cells, decimalStyle);

            var analysis = new ImportAnalysis
            {
                MojibakeDetected = mojibakeExample is not null,
                MojibakeExample = mojibakeExample,
                Delimiter = delimiter,
                DelimiterConfidence = Math.Round(delimiterConfidence, 2),
                Decimal = decimalStyle,
                DecimalConfidence = decimalConfidence,
                HasHeader = hasHeader,
                HeaderConfidence = Math.Round(headerConfidence, 2),
                ColumnCount = columnCount,
                Text = working,
                Cells = cells,
                Signature = MakeSignature(working),
            };
            if (analysis.IsEmpty)
            {
                return analysis;
            }

            // 4. Profiles and scores
            var profiles = Enumerable.Range(0, columnCount)
                .Select(c => Profile(c, hasHeader ? cells[0][c].Trim() : "", analysis.DataRows.Select(r => r[c]), decimalStyle))
                .ToList();
            var scores = profiles.Select(p => new Scores()).ToList();
            foreach (var profile in profiles)
            {
                ScoreHeader(profile, scores[profile.Index]);
                ScoreContent(profile, scores[profile.Index]);
            }
            await ScoreByAdvisorsAsync(profiles, scores, ct);
            ScorePosition(profiles, scores);
            foreach (var profile in profiles)
            {
                scores[profile.Index].ApplyTypeFit(profile);
            }

            // 5. One column per target
            analysis.Columns = Assign(profiles, scores);
            ImportMappingPipeline.ResolveUniqueness(analysis.Columns.ToList());
            return analysis;
        }


        // MARK: encoding

        // Returns the text with mis-decoded sequences repaired and an example ("Ã¦ → æ"), or null when none was found
        internal static (string text, string? example) RepairMojibake(string text)
        {
            string? example = null;
            var repaired = MojibakeRegex().Replace(text, m =>
            {
                var bytes = new byte[m.Value.Length];
                for (var i = 0; i < m.Value.Length; i++)
                {
                    var ch = m.Value[i];
                    if (Cp1252.TryGetValue(ch, out var b))
                        bytes[i] = b;
                    else if (ch < 0x100)
                        bytes[i] = (byte)ch;
                    else
                        return m.Value;
                }
                string decoded;
                try
                {
                    decoded = StrictUtf8.GetString(bytes);
                }
                catch (DecoderFallbackException)
                {
                    return m.Value;
                }
                example ??= $"{m.Value} → {decoded}";
                return decoded;
            });
            return (repaired, example);
        }


        // MARK: delimiter and parsing

        private static char DelimiterChar(DelimiterKind kind) => Delimiters.First(d => d.kind == kind).ch;

        // The delimiter that splits the rows into the same number (>1) of fields most consistently;
        // on a tie the one giving more columns, then the order of Delimiters
        internal static (DelimiterKind kind, double confidence) DetectDelimiter(string text)
        {
            var best = (kind: DelimiterKind.Tab, confidence: 0.0, score: 0.0);
            foreach (var (kind, ch) in Delimiters)
            {
                var rows = Parse(text, ch, DelimiterProbeRows);
                if (rows.Count == 0)
                {
                    continue;
                }
                var modal = rows.GroupBy(r => r.Length).OrderByDescending(g => g.Count()).ThenByDescending(g => g.Key).First();
                if (modal.Key <= 1)
                {
                    continue;
                }
                var consistency = (double)modal.Count() / rows.Count;
                var score = consistency * (1 + 0.05 * Math.Min(modal.Key, 10));
                if (score > best.score)
                {
                    best = (kind, consistency, score);
                }
            }
            return (best.kind, best.confidence);
        }

        // Splits the text into rows of fields. Quoted fields ("a;b", "say ""hi""") may hold the delimiter,
        // quotes and line breaks. Fields are trimmed; empty rows are dropped.
        internal static List<string[]> Parse(string text, char delimiter, int maxRows)
        {
            var rows = new List<string[]>();
            var fields = new List<string>();
            var field = new StringBuilder();
            var inQuotes = false;
            var quoted = false;

            void EndField()
            {
                fields.Add(quoted ? field.ToString() : field.ToString().Trim());
                field.Clear();
                quoted = false;
            }
            void EndRow()
            {
                EndField();
                if (fields.Any(f => f.Length > 0))
                {
                    rows.Add(fields.ToArray());
                }
                fields.Clear();
            }

            for (var i = 0; i < text.Length && rows.Count < maxRows; i++)
            {
                var ch = text[i];
                if (inQuotes)
                {
                    if (ch == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            i++;
                        }
                        else
                        {
                            inQuotes = false;
                        }
                    }
                    else
                    {
                        field.Append(ch);
                    }
                }
                else if (ch == '"' && field.ToString().Trim().Length == 0)
                {
                    field.Clear();
                    inQuotes = true;
                    quoted = true;
                }
                else if (ch == delimiter)
                {
                    EndField();
                }
                else if (ch == '\r' || ch == '\n')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    EndRow();
                }
                else
                {
                    field.Append(ch);
                }
            }
            if (rows.Count < maxRows && (field.Length > 0 || fields.Count > 0))
            {
                EndRow();
            }
            return rows;
        }


        // MARK: header

        // The first row is a header when its cells name targets (synonyms), or when it holds text
        // above columns that are numbers below; a first row of mostly numbers is data.
        internal static (bool hasHeader, double confidence) DetectHeader(string[][] cells, DecimalStyle style)
        {
            if (cells.Length == 0)
            {
                return (false, 0.5);
            }
            var first = cells[0];
            var nonEmpty = first.Count(c => !string.IsNullOrWhiteSpace(c));
            if (nonEmpty == 0)
            {
                return (false, 0.5);
            }
            var synonymHits = first.Count(c => ImportSynonyms.MatchHeader(c).Any(s => s.Score >= 0.78));
            var numericInFirst = first.Count(c => NumberFormatDetector.IsNumeric(c, style));

            int numericColumns = 0, typeBreaks = 0;
            if (cells.Length > 1)
            {
                for (var c = 0; c < first.Length; c++)
                {
                    var below = cells.Skip(1).Select(r => r[c]).Where(v => !string.IsNullOrWhiteSpace(v)).ToList();
                    if (below.Count == 0 || below.Count(v => NumberFormatDetector.IsNumeric(v, style)) < 0.6 * below.Count)
                    {
                        continue;
                    }
                    numericColumns++;
                    if (!string.IsNullOrWhiteSpace(first[c]) && !NumberFormatDetector.IsNumeric(first[c], style))
                    {
                        typeBreaks++;
                    }
                }
            }

            var evidence = Math.Max((double)synonymHits / nonEmpty, numericColumns > 0 ? (double)typeBreaks / numericColumns : 0);
            if (numericInFirst * 2 >= nonEmpty)
            {
                evidence *= 0.3;
            }
            var hasHeader = evidence >= 0.5;
            return (hasHeader, hasHeader ? evidence : 1 - evidence);
        }


        // MARK: profiles

        internal static ColumnProfile Profile(int index, string header, IEnumerable<string> column, DecimalStyle style)
        {
            var values = column.Select(v => v?.Trim() ?? "").Where(v => v.Length > 0).ToList();
            var n = values.Count;
            double Share(Func<string, bool> test) => n == 0 ? 0 : Math.Round((double)values.Count(test) / n, 3);

            var numbers = values.Select(v => NumberFormatDetector.TryParse(v, style, out var d) ? d : null).ToList();
            var numeric = numbers.Count(d => d is not null);
            var integers = numbers.Where(d => d is not null && d == Math.Round(d.Value)).Select(d => d!.Value).ToList();

            return new ColumnProfile(
                index,
                header,
                values.Take(SampleCount).ToList(),
                NumericShare: n == 0 ? 0 : Math.Round((double)numeric / n, 3),
                IntegerShare: n == 0 ? 0 : Math.Round((double)integers.Count / n, 3),
                SmallIntShare: n == 0 ? 0 : Math.Round((double)integers.Count(v => v >= 0 && v <= 10) / n, 3),
                TypicalLifetimeShare: n == 0 ? 0 : Math.Round((double)integers.Count(v => v >= 5 && v <= 150) / n, 3),
                UnitVocabShare: Share(v => UnitWords.Contains(StringSimilarity.Normalize(v))),
                SfBPatternShare: Share(v => SfBRegex().IsMatch(v.Replace(" ", ""))),
                TextShare: n == 0 ? 0 : Math.Round((double)(n - numeric) / n, 3),
                DistinctRatio: n == 0 ? 0 : Math.Round((double)values.Distinct(StringComparer.OrdinalIgnoreCase).Count() / n, 3),
                AvgLength: n == 0 ? 0 : Math.Round(values.Average(v => v.Length), 1),
                NonEmptyCount: n);
        }


        // MARK: scoring

        // The scores of one column: per target the best score and the evidence behind it
        private sealed class Scores
        {
            public readonly Dictionary<ImportTarget, (double score, List<MappingReason> reasons)> ByTarget = new();

            // Keeps the best score per target; a second, different kind of evidence for the same target adds a little
            public void Add(ImportTarget target, double score, MappingReason reason)
            {
                if (target == ImportTarget.Ignored || score <= 0)
                {
                    return;
                }
                if (!ByTarget.TryGetValue(target, out var current))
                {
                    ByTarget[target] = (Math.Min(1.0, score), new List<MappingReason> { reason });
                    return;
                }
                var agreeing = current.reasons.All(r => r.Kind != reason.Kind);
                var combined = Math.Max(current.score, score) + (agreeing ? 0.05 : 0);
                var reasons = score > current.score ? current.reasons.Prepend(reason).ToList() : current.reasons.Append(reason).ToList();
                ByTarget[target] = (Math.Min(1.0, combined), reasons);
            }

            public double Best(ImportTarget target) => ByTarget.TryGetValue(target, out var s) ? s.score : 0;

            // Numbers under a text target and text under a number target halve the score
            public void ApplyTypeFit(ColumnProfile profile)
            {
                if (profile.NonEmptyCount == 0)
                {
                    return;
                }
                foreach (var target in ByTarget.Keys.ToList())
                {
                    var (score, reasons) = ByTarget[target];
                    var misfit = target.IsNumeric()
                        ? profile.NumericShare < 0.5
                        : profile.NumericShare >= 0.9 && target is ImportTarget.Name or ImportTarget.Description or ImportTarget.Group
                            or ImportTarget.Material or ImportTarget.Task or ImportTarget.Units;
                    if (misfit)
                    {
                        ByTarget[target] = (score * 0.5, reasons);
                    }
                }
            }
        }

        private static void ScoreHeader(ColumnProfile profile, Scores scores)
        {
            foreach (var match in ImportSynonyms.MatchHeader(profile.Header))
            {
                scores.Add(match.Target, match.Score, match.Reason with { Column = profile.Index });
            }
        }

        private static void ScoreContent(ColumnProfile p, Scores scores)
        {
            if (p.NonEmptyCount == 0)
            {
                return;
            }
            int Pct(double share) => (int)Math.Round(share * 100);

            if (p.UnitVocabShare >= 0.6)
            {
                scores.Add(ImportTarget.Units, 0.55 + 0.35 * p.UnitVocabShare, new MappingReason(ReasonKind.ContentUnits, null, Pct(p.UnitVocabShare), p.Index));
            }
            if (p.SfBPatternShare >= 0.6)
            {
                scores.Add(ImportTarget.SfBCode, 0.5 + 0.4 * p.SfBPatternShare, new MappingReason(ReasonKind.ContentSfB, null, Pct(p.SfBPatternShare), p.Index));
            }
            if (p.NumericShare >= 0.8)
            {
                if (p.IntegerShare >= 0.9 && p.TypicalLifetimeShare >= 0.8)
                {
                    scores.Add(ImportTarget.Lifetime, 0.45, new MappingReason(ReasonKind.ContentLifetime, null, Pct(p.TypicalLifetimeShare), p.Index));
                }
                // Numbers alone do not tell amount from price: too weak to map without a header
                scores.Add(ImportTarget.Amount, 0.3, new MappingReason(ReasonKind.ContentNumeric, null, Pct(p.NumericShare), p.Index));
                scores.Add(ImportTarget.UnitPrice, 0.25, new MappingReason(ReasonKind.ContentNumeric, null, Pct(p.NumericShare), p.Index));
            }
            else if (p.TextShare >= 0.8 && p.UnitVocabShare < 0.6 && p.SfBPatternShare < 0.6)
            {
                if (p.DistinctRatio >= 0.8)
                {
                    if (p.AvgLength >= 30)
                    {
                        scores.Add(ImportTarget.Description, 0.45, new MappingReason(ReasonKind.ContentText, null, Pct(p.DistinctRatio), p.Index));
                    }
                    else
                    {
                        scores.Add(ImportTarget.Name, 0.45, new MappingReason(ReasonKind.ContentText, null, Pct(p.DistinctRatio), p.Index));
                    }
                }
                else if (p.DistinctRatio <= 0.5 && p.NonEmptyCount >= 3)
                {
                    scores.Add(ImportTarget.Group, 0.45, new MappingReason(ReasonKind.ContentRepeatedText, null, Pct(1 - p.DistinctRatio), p.Index));
                }
            }
        }

        // The advisors' suggestions, weighted; a failing or unavailable advisor is skipped
        private async Task ScoreByAdvisorsAsync(List<ColumnProfile> profiles, List<Scores> scores, CancellationToken ct)
        {
            var request = new ImportAdviceRequest(profiles, ImportTargets.Mappable);
            foreach (var advisor in _advisors.Where(a => a.IsAvailable))
            {
                IReadOnlyList<ColumnSuggestion> suggestions;
                try
                {
                    suggestions = await advisor.SuggestAsync(request, ct);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    throw;
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (var suggestion in suggestions.Where(s => s.ColumnIndex >= 0 && s.ColumnIndex < scores.Count))
                {
                    foreach (var score in suggestion.Scores)
                    {
                        scores[suggestion.ColumnIndex].Add(score.Target, score.Score * advisor.Weight * 0.9, score.Reason);
                    }
                }
            }
        }

        // Without any name evidence the first text column is the name
        private static void ScorePosition(List<ColumnProfile> profiles, List<Scores> scores)
        {
            if (scores.Any(s => s.Best(ImportTarget.Name) >= MinConfidence))
            {
                return;
            }
            var firstText = profiles.FirstOrDefault(p => p.NonEmptyCount > 0 && p.TextShare >= 0.8
                && p.UnitVocabShare < 0.6 && p.SfBPatternShare < 0.6 && scores[p.Index].ByTarget.Values.All(s => s.score < MinConfidence));
            if (firstText is not null)
            {
                scores[firstText.Index].Add(ImportTarget.Name, 0.42, new MappingReason(ReasonKind.Position, null, null, firstText.Index));
            }
        }

        // Greedy: the strongest (column, target) pairs first, each column and target used once
        private static ColumnGuess[] Assign(List<ColumnProfile> profiles, List<Scores> scores)
        {
            var assigned = new Dictionary<int, (ImportTarget target, double score)>();
            var owner = new Dictionary<ImportTarget, int>();
            var pairs = scores
                .SelectMany((s, column) => s.ByTarget.Select(kv => (column, target: kv.Key, kv.Value.score)))
                .Where(p => p.score >= MinConfidence)
                .OrderByDescending(p => p.score)
                .ThenBy(p => p.column);
            foreach (var (column, target, score) in pairs)
            {
                if (assigned.ContainsKey(column) || owner.ContainsKey(target))
                {
                    continue;
                }
                assigned[column] = (target, score);
                owner[target] = column;
            }

            return profiles.Select(p =>
            {
                var byTarget = scores[p.Index].ByTarget;
                var alternatives = byTarget
                    .OrderByDescending(kv => kv.Value.score)
                    .Select(kv => new TargetScore(kv.Key, Math.Round(kv.Value.score, 3), kv.Value.reasons[0]))
                    .ToList();
                var guess = new ColumnGuess
                {
                    Index = p.Index,
                    Header = p.Header,
                    Samples = p.Samples,
                    Alternatives = alternatives,
                };
                if (assigned.TryGetValue(p.Index, out var a))
                {
                    guess.Target = a.target;
                    guess.Confidence = Math.Round(a.score, 3);
                    guess.Reasons = byTarget[a.target].reasons;
                }
                else
                {
                    guess.Target = ImportTarget.Ignored;
                    var lost = alternatives.FirstOrDefault(s => s.Score >= MinConfidence && owner.ContainsKey(s.Target));
                    guess.Reasons = lost is null
                        ? Array.Empty<MappingReason>()
                        : new[] { new MappingReason(ReasonKind.DuplicateMoved, lost.Target.ToString(), null, owner[lost.Target]) };
                }
                return guess;
            }).ToArray();
        }


        // MARK: signature

        // Identifies the layout by its first line (normalized, so independent of the delimiter and spacing)
        private static string MakeSignature(string text)
        {
            var firstLine = text.Split('\n').Select(l => StringSimilarity.Normalize(l)).FirstOrDefault(l => l.Length > 0);
            if (firstLine is null)
            {
                return "";
            }
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(firstLine));
            return Convert.ToHexString(hash, 0, 8);
        }
    }
}
