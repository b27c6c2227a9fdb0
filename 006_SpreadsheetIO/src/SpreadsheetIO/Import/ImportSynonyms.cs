using System;
using System.Collections.Generic;
using System.Linq;

namespace SpreadsheetIO.Import
{
    /* ImportSynonyms.cs
     * 
     * Synonym dictionaries and scoring rules for mapping spreadsheet headers to known targets
     * (ImportTarget enum).
     * 
     * Used to produce suggestions for mapping the columns of an imported spreadsheet
     * to known fields, for user adjustment and confirmation before importing.
     * 
     * A header (normalized)
     * is mapped to a target, for example:
     *      "bygningsdel"       -> ImportTarget.Name
     *      "kategori"          -> ImportTarget.Group
     *      "a1-a3"             -> ImportTarget.Gwp_A1_A3
     * 
     * Synonyms are Danish and English and are normalized before use,
     * so they can be changed/added/deleted in the lists below.
    */
    public static class ImportSynonyms
    {
        /// <summary>
        /// Scores a spreadsheet header against all known synonyms.
        /// Yields the best match per target - usage selects the best overall.
        /// Score 1.0 = exact match (HeaderExact), 0.78-0.9 match of a phrase containing
        /// or contained in the header, 0.55-0.8 Jaro-Winkler fuzzy (HeaderSimilar)
        /// </summary>
        public static IEnumerable<TargetScore> MatchHeader(string? header)
        {
            // Headers get the same normalizing as the synonyms, so equality and containment
            // compare like with like. A header that is null, blank or only punctuation becomes
            // empty and yields no scores at all.
            var normalized = StringSimilarity.Normalize(header);
            if (normalized.Length == 0)
            {
                yield break;
            }
            // Padding with spaces lets one Contains test for a whole word or phrase. For example,
            // " gwp a1 a3 " contains " a1 a3 ", but " a1a3 " does not.
            var padded = " " + normalized + " ";

            // Each target yields at most one score: the best of its synonyms. One header can score
            // for several targets. For example, "beskrivelse af ydelse" is exact for Name but also
            // contains Description's "beskrivelse" and Task's "ydelse".
            foreach (var (target, synonymList) in Synonyms)
            {
                TargetScore? best = null;
                foreach (var synonym in synonymList)
                {
                    // A synonym that normalized to nothing is skipped, so it cannot score through
                    // containment.
                    if (synonym.Length == 0)
                    {
                        continue;
                    }
                    TargetScore? candidate = null;
                    // Exact equality is tested first, so an identical synonym always scores 1.0
                    // rather than a containment score.
                    if (synonym == normalized)
                    {
                        candidate = new TargetScore(
                            target,
                            1.0,
                            new MappingReason(ReasonKind.HeaderExact, synonym, 100, null));
                    }
                    // The header contains the synonym as a whole word or phrase,
                    // e.g. header "Navn på bygningsdel" contains "navn"    
                    //      e.g. "GWP (A1-A3)" contains "a1 a3"
                    //      e.g. "Pris pr enhed kr" contains "pris pr enhed"
                    else if (synonym.Length >= 2 && padded.Contains(" " + synonym + " "))
                    {
                        // The score grows with the share of the header the synonym covers. For
                        // example, "navn" (4 chars) in "navn på bygningsdel" (19 chars) gives 0.78
                        // + 0.12 * 4/19 = 0.805. Single-character synonyms such as "d" never reach
                        // here and match only exactly.
                        var score = Containment(synonym.Length, normalized.Length);
                        candidate = new TargetScore(
                            target,
                            score,
                            new MappingReason(ReasonKind.HeaderSimilar, synonym, (int)Math.Round(score * 100), null));
                    }
                    // The header is a shortened version of the synonym,
                    // e.g. header "levetid" is contained in "teknisk levetid" or "vedligehold" in "vedligehold pr år"
                    else if (normalized.Length >= 2 && (" " + synonym + " ").Contains(" " + normalized + " "))
                    {
                        // Here the ratio is header length over synonym length. For example,
                        // "levetid" (7) in "teknisk levetid" (15) gives 0.78 + 0.12 * 7/15 =
                        // 0.836.
                        var score = Containment(normalized.Length, synonym.Length);
                        candidate = new TargetScore(
                            target,
                            score,
                            new MappingReason(ReasonKind.HeaderSimilar, synonym, (int)Math.Round(score * 100), null));
                    }
                    // Last resort: fuzzy Jaro-Winkler similarity (e.g. "navn" vs "nvan").
                    // Short headers and synonyms (e.g. "d", "b2") are not matched on similarity,
                    // only on whole words
                    else if (synonym.Length >= 3 && normalized.Length >= 3)
                    {
                        // This is reached only when neither string contains the other as whole
                        // words.
                        var similarity = StringSimilarity.JaroWinkler(normalized, synonym);
                        if (similarity >= 0.88)
                        {
                            // Similarity from 0.88 to 1.0 maps linearly onto scores from 0.55 to
                            // 0.80, and Min caps the score at 0.80. For example, "navn" vs "nvan"
                            // has similarity 0.925, which gives 0.55 + (0.045 / 0.12) * 0.25 =
                            // 0.644. The reason records the raw similarity percent, not this
                            // score.
                            var score = 0.55 + ((similarity - 0.88) / 0.12) * 0.25;
                            candidate = new TargetScore(
                                target,
                                Math.Min(0.80, score),
                                new MappingReason(ReasonKind.HeaderSimilar, synonym, (int)Math.Round(similarity * 100), null));
                        }
                    }
                    // The comparison is strictly greater, so on a tie the earlier synonym in the
                    // list is the one reported.
                    if (candidate is not null && (best is null || candidate.Score > best.Score))
                    {
                        best = candidate;
                    }
                }
                if (best is not null)
                {
                    // Targets come out in dictionary order, not by score. Callers pick the best
                    // one across targets.
                    yield return best;
                }
            }
        }


        /// <summary>
        /// Confidence score when a matched header covers
        /// covered/total of its counterpart; from 0.78 (small part) up to 0.9 (large part).
        /// </summary>
        private static double Containment(int covered, int total)
        {
            // The total is floored at 1 to avoid dividing by zero, and the ratio is clamped to
            // 0-1. The result is rounded to three decimals, so it always lies in 0.78-0.90.
            return Math.Round(0.78 + (0.12 * Math.Clamp((double)covered / Math.Max(total, 1), 0, 1)), 3);
        }


        /// <summary>
        /// This must stay declared above Synonyms. Static initializers run in textual order, and
        /// Synonyms reads Raw when it is built. Entries may keep case and punctuation, because they
        /// are normalized there and duplicates that result are removed.
        /// </summary>
        private static readonly Dictionary<ImportTarget, string[]> Raw = new()
        {
            [ImportTarget.Name] = [
                "navn", "betegnelse", "bygningsdel", "tekst", "emne", "post", "beskrivelse af ydelse",
                "name", "item", "title", "label", "element"
            ],
            [ImportTarget.Description] = [
                "beskrivelse", "bemærkning", "bemærkninger", "note", "noter", "kommentar",
                "description", "comment", "remarks", "notes"
            ],
            [ImportTarget.Group] = [
                "gruppe", "kontoplan", "kategori", "hovedgruppe", "afsnit",
                "group", "category", "section"
            ],
            [ImportTarget.Material] = [
                "materiale", "materialer", "produkt",
                "material", "product"
            ],
            [ImportTarget.Task] = [
                "arbejde", "ydelse", "opgave", "aktivitet",
                "task", "work", "labour", "labor", "activity"
            ],
            [ImportTarget.SfBCode] = [
                "sfb", "sfb kode", "sfbkode", "sfb nr", "bygningsdelskode",
                "sfb code"
            ],
            [ImportTarget.BIMTypeCode] = [
                "bim", "bim type", "bimtype", "bim typekode", "typekode", "type code",
                "bim type code", "ccs", "ccs kode"
            ],
            [ImportTarget.BBRCode] = [
                "bbr", "bbr kode", "bbrkode",
                "bbr code"
            ],
            [ImportTarget.Units] = [
                "enhed", "enheder", "enh",
                "unit", "units", "uom", "mængdeenhed"
            ],
            [ImportTarget.Amount] = [
                "mængde", "mgd", "antal", "stk", "kvantum",
                "amount", "quantity", "qty", "count", "volume"
            ],
            [ImportTarget.UnitPrice] = [
                "enhedspris", "enheds pris", "e pris", "epris", "á pris", "a pris",
                "stk pris", "stykpris", "pris", "pris pr enhed", "kr pr enhed",
                "unit price", "unitprice", "price", "rate", "cost per unit"
            ],
            [ImportTarget.Lifetime] = [
                "levetid", "levetid år", "teknisk levetid", "år",
                "lifetime", "life time", "service life", "years", "lifespan"
            ],
            [ImportTarget.Maintenance] = [
                "vedligehold", "vedligeholdelse", "vedligehold pr år", "drift", "drift og vedligehold", "d v",
                "maintenance", "maintenance per year", "upkeep", "o m"
            ],
            [ImportTarget.Restore] = [
                "genopretning", "udskiftning", "reinvestering", "renovering",
                "restore", "restoration", "replacement", "reinvestment"
            ],
            [ImportTarget.Gwp_A1_A3] = [
                "a1 a3", "a1a3", "a1 3", "gwp a1 a3", "produktion", "produktionsfasen", "gwp produktion",
                "co2 produktion", "klimaaftryk produktion",
                "embodied carbon", "production"
            ],
            [ImportTarget.Gwp_B2] = [
                "b2", "gwp b2", "gwp vedligehold", "co2 vedligehold",
                "maintenance gwp"
            ],
            [ImportTarget.Gwp_B4] = [
                "b4", "gwp b4", "gwp udskiftning", "co2 udskiftning",
                "replacement gwp"
            ],
            [ImportTarget.Gwp_C3] = [
                "c3", "gwp c3", "affaldsbehandling",
                "waste processing"
            ],
            [ImportTarget.Gwp_C4] = [
                "c4", "gwp c4", "bortskaffelse", "deponi",
                "disposal"
            ],
            [ImportTarget.Gwp_D] = [
                "d", "gwp d", "modul d", "genanvendelse", "genbrug",
                "reuse", "recycling", "beyond life cycle"
            ],
        };


        /// <summary>
        /// Normalized, distinct synonyms per target, as used for matching headers.
        /// </summary>
        public static readonly IReadOnlyDictionary<ImportTarget, string[]> Synonyms =
            Raw.ToDictionary(kv => kv.Key, kv =>
                kv.Value.Select(StringSimilarity.Normalize).Distinct().ToArray());


        /// <summary>
        /// Human-readable description of what each target is for
        /// </summary>
        public static readonly IReadOnlyDictionary<ImportTarget, string> Description =
            new Dictionary<ImportTarget, string>
            {
                [ImportTarget.Name] = "Navn eller betegnelse på bygningsdelen eller posten",
                [ImportTarget.Description] = "Beskrivelse, bemærkning eller kommentar til rækken",
                [ImportTarget.Group] = "Gruppe, kategori eller kontoplan rækken hører til",
                [ImportTarget.Material] = "Materiale eller produkt der indgår",
                [ImportTarget.Task] = "Arbejde, ydelse eller aktivitet der udføres",
                [ImportTarget.SfBCode] = "SfB-kode for bygningsdelen",
                [ImportTarget.BIMTypeCode] = "BIM-typekode eller CCS-kode",
                [ImportTarget.BBRCode] = "BBR-kode",
                [ImportTarget.Units] = "Enhed for mængden, fx m2, stk eller lbm",
                [ImportTarget.Amount] = "Mængde: antal enheder af bygningsdelen, fx m2 eller stk",
                [ImportTarget.UnitPrice] = "Enhedspris i kroner pr. enhed",
                [ImportTarget.Lifetime] = "Levetid i år før udskiftning",
                [ImportTarget.Maintenance] = "Årlig udgift til vedligehold og drift",
                [ImportTarget.Restore] = "Udgift til genopretning eller udskiftning",
                [ImportTarget.Gwp_A1_A3] = "Klimaaftryk GWP i produktionsfasen, modul A1–A3",
                [ImportTarget.Gwp_B2] = "Klimaaftryk GWP fra vedligehold, modul B2",
                [ImportTarget.Gwp_B4] = "Klimaaftryk GWP fra udskiftning, modul B4",
                [ImportTarget.Gwp_C3] = "Klimaaftryk GWP fra affaldsbehandling, modul C3",
                [ImportTarget.Gwp_C4] = "Klimaaftryk GWP fra bortskaffelse, modul C4",
                [ImportTarget.Gwp_D] = "Klimaaftryk GWP uden for livscyklus, genanvendelse, modul D",
            };
    }
}
