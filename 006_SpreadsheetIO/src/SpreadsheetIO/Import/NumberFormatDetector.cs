using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SpreadsheetIO.Import
{
    /* NumberFormatDetector.cs
    * 
    * Parsing of numbers with different formatting from real spreadsheets
    * 
    * Formatting can be:
    * 1. Decided by decimal separator: comma (Danish) or decimal point (International)
    * - Thousand separator: dot (.) for Danish "1.234", comma for International "1,234"   
    * 
    * 2. Currency suffix on the amount: 'kr', 'kr.', 'dkk', 'eur', '€'
    */
    public static partial class NumberFormatDetector
    {
        private static readonly CultureInfo Danish = CultureInfo.GetCultureInfo("da-DK"); // decimal ','
        private static readonly CultureInfo English = CultureInfo.GetCultureInfo("en-US"); // decimal '.'
        // Trailing markers
        private static readonly string[] CurrencySuffixes = ["kr.", "kr", "dkk", "eur", "€"];
        // Numbers with decimals, after removal of a currency suffix,
        // e.g. "1234,5", "123.25", "0,02", "17985,80 kr"
        [GeneratedRegex(@"^[+-]?[\d.,]+([eE][+-]?\d+)?$")]
        private static partial Regex NumericShapeRegex();


        // Mapping of the enum DecimalStyle to culture info
        public static CultureInfo CultureFor(DecimalStyle style) => style switch
        {
            DecimalStyle.CommaDecimal => Danish,
            DecimalStyle.Plain => English,
            _ => CultureInfo.InvariantCulture
        };


        // Autodetect the dominant decimal of the column
        public static (DecimalStyle style, double confidence) Detect(IEnumerable<string> cells)
        {
            double danish = 0, us = 0;
            var hasGrouping = false;
            foreach (var raw in cells)
            {
                var s = Clean(raw);
                if (s.Length == 0 || !NumericShapeRegex().IsMatch(s) || !s.Any(char.IsDigit))
                {
                    continue;
                }
                var commas = s.Count(c => c == ',');
                var dots = s.Count(c => c == '.');
                if (commas == 0 && dots == 0)
                {
                    continue;
                }
                if (commas > 0 && dots > 0)
                {
                    hasGrouping = true;
                    if (s.LastIndexOf(',') > s.LastIndexOf('.'))
                    {
                        danish++;
                    }
                    else
                    {
                        us++;
                    }
                    continue;
                }
                if (commas > 0) // commas only: Two means thousands ('1,234,567), one is a decimal ('123,45')
                {
                    if (commas > 1)
                    {
                        us++;
                        hasGrouping = true;
                    }
                    else if (TrailingDigits(s, ',') == 3)
                    {
                        us += 0.3; // ambiguous
                        hasGrouping = true;
                    }
                    else
                    {
                        danish++;
                    }
                    continue;
                }
                if (dots > 1) // point only: Two means thousands ('1.234.567), one is a decimal ('123.45')
                {
                    danish++;
                    hasGrouping = true;
                }
                else if (TrailingDigits(s, '.') == 3)
                {
                    danish += 0.3; // ambiguous
                    hasGrouping = true;
                }
                else
                {
                    us++;
                }
            }
            var total = danish + us;
            if (total <= 0)
            {
                return (DecimalStyle.CommaDecimal, 0.5);
            }
            if (danish >= us)
            {
                return (DecimalStyle.CommaDecimal, Math.Round(danish / total, 2));
            }
            return ((hasGrouping) ? DecimalStyle.DotDecimal : DecimalStyle.Plain,
                Math.Round(us / total, 2));
        }


        // Tries to parse to decimal
        public static bool TryParse(string? cell, DecimalStyle style, out decimal? value)
        {
            value = null;
            var s = Clean(cell);
            if (s.Length == 0)
            {
                return true; // empty, not a number
            }
            if (decimal.TryParse(s, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                    NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign |
                                    NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                                    NumberStyles.AllowExponent, CultureFor(style), out var parsed))
            {
                value = parsed;
                return true;
            }
            return false;
        }


        // Number in any style as above
        public static bool IsNumeric(string? cell, DecimalStyle style) =>
            TryParse(cell, style, out var v) && v is not null;


        // Remove spaces and any currency suffix from the string
        internal static string Clean(string? cell)
        {
            if (string.IsNullOrWhiteSpace(cell))
            {
                return "";
            }
            var s = cell.Replace('\u00A0', ' ').Replace('\u202F', ' ').Trim(); // non-breaking spaces
            var lower = s.ToLowerInvariant();
            foreach (var suffix in CurrencySuffixes)
            {
                if (lower.EndsWith(suffix, StringComparison.Ordinal))
                {
                    s = s[..^suffix.Length].TrimEnd();
                    break;
                }
            }
            return s.Replace(" ", "");
        }
        // Returns the number of numerals after the last 'separator'
        // E.g. returns 3 for "1.234" and "1.234.567" but returns 2 for "123.45" and "17985.80"
        private static int TrailingDigits(string s, char separator)
        {
            var count = 0;
            for (var i = s.LastIndexOf(separator) + 1; i < s.Length && char.IsDigit(s[i]); i++)
            {
                count++;
            }
            return count;
        }
    }
}
