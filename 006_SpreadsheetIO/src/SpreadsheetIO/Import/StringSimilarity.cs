using System;
using System.Text;

namespace SpreadsheetIO.Import
{
    /// <summary>
    /// Shared by the synonym lists and header matching, so changing Normalize changes both sides at
    /// once.
    /// </summary>
    public static class StringSimilarity
    {
        /// <summary>
        /// Normalizing applied to text before similarity checking and when using synonym dictionaries:
        /// KC-normalizing, lower case, keeping a-z, æøå and digits; any run of other characters
        /// becomes a single space (e.g. "navn nr." -> "navn nr")
        /// </summary> 
        public static string Normalize(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return "";
            }
            // KC folding turns compatibility forms into plain ones before filtering. For example,
            // "m²" becomes "m2" and keeps its digit.
            var stringKC = text.Normalize(NormalizationForm.FormKC).ToLowerInvariant();
            var sb = new StringBuilder(stringKC.Length);
            // Starting as true means leading separators add no space. Any run of other characters
            // then yields only one space, e.g. "--navn  nr." -> "navn nr".
            var lastWorthy = true;
            foreach (var c in stringKC)
            {
                bool isLetter = (c >= 'a' && c <= 'z') || c == 'å' || c == 'æ' || c == 'ø';
                bool isDigit = (c >= '0' && c <= '9');
                if (isLetter || isDigit)
                {
                    sb.Append(c);
                    lastWorthy = false;
                }
                else if (!lastWorthy)
                {
                    sb.Append(' ');
                    lastWorthy = true;
                }
            }
            // Trim drops the single space left when the text ends in separators.
            return sb.ToString().Trim();
        }


        /// <summary>
        /// Jaro-Winkler similarity 0-1
        /// (1 = identical, 0 = no matches), tolerant of small spelling differences,
        /// boosting strings with a common beginning (up to 4 characters)
        /// </summary>
        public static double JaroWinkler(string stringA, string stringB)
        {
            // If both strings are empty, they are defined to be perfectly similar
            if (stringA.Length == 0 && stringB.Length == 0) return 1.0;
            // If one string is empty, they are defined to be completely dissimilar
            if (stringA.Length == 0 || stringB.Length == 0) return 0.0;
            // If the strings are identical, they are by definition perfectly similar:
            // skip the calculation
            if (stringA == stringB) return 1.0;

            // Define the values
            int window = Math.Max(0, Math.Max(stringA.Length, stringB.Length) / 2 - 1);
            // Each character may be matched only once on either side.
            var matchedA = new bool[stringA.Length];
            var matchedB = new bool[stringB.Length];
            int matches = 0;

            // Find matches within the provided window
            for (int indexA = 0; indexA < stringA.Length; indexA++)
            {
                // The search window is half the longer length minus one. For example, two
                // 4-character strings get a window of 1.
                int from = Math.Max(0, indexA - window);
                int to = Math.Min(stringB.Length - 1, indexA + window);
                for (int indexB = from; indexB <= to; indexB++)
                {
                    // Matching is greedy: the first free equal character in B within the window is
                    // claimed.
                    if (matchedB[indexB] || stringA[indexA] != stringB[indexB])
                    {
                        continue;
                    }
                    matchedA[indexA] = true;
                    matchedB[indexB] = true;
                    matches++;
                    break;
                }
            }
            // With no common characters the result is 0. This also keeps the Jaro formula from
            // dividing by zero.
            if (matches == 0) return 0.0;

            // Count transpositions (matched characters out of order)
            int transpositions = 0, scan = 0;
            for (int indexA = 0; indexA < stringA.Length; indexA++)
            {
                if (!matchedA[indexA])
                {
                    continue;
                }
                // This cannot run past the end: both sides hold the same number of matches, so
                // every matched A finds a matched B.
                while (!matchedB[scan])
                {
                    scan++;
                }
                if (stringA[indexA] != stringB[scan])
                {
                    // Each swapped pair is counted twice here, which is why the formula halves it.
                    transpositions++;
                }
                scan++;
            }

            // The Jaro similarity formula
            double matchesD = matches;
            // For example, "navn" vs "nvan" has 4 matches and 2 counted transpositions: (1 + 1 +
            // 3/4) / 3 = 0.917.
            double jaro = (matchesD / stringA.Length + matchesD / stringB.Length + (matchesD - transpositions / 2.0) / matchesD) / 3.0;
            
            // The Jaro-Winkler formula (boost strings with common prefix, prefix weight = 0.1)
            int prefix = 0;
            // The shared prefix counts at most 4 characters. With weight 0.1 the boost closes at
            // most 40% of the gap to 1, so the result never exceeds 1. For "navn"/"nvan" the
            // prefix is 1, giving 0.917 + 0.1 * 0.083 = 0.925.
            while (prefix < 4 && prefix < Math.Min(stringA.Length, stringB.Length) && stringA[prefix] == stringB[prefix])
            {
                prefix++;
            }
            return jaro + prefix * 0.1 * (1.0 - jaro);
        }
    }
}
