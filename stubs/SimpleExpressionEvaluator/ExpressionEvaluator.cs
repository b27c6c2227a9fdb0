// Stand-in for SimpleExpressionEvaluator (not served by any registry here): evaluates an arithmetic
// expression written in the given culture to a decimal, handing on to CodingSeb.ExpressionEvaluator.
using System.Globalization;

namespace SimpleExpressionEvaluator;

public class ExpressionEvaluator
{
    private readonly CultureInfo _culture;

    public ExpressionEvaluator(CultureInfo culture) => _culture = culture;

    public decimal Evaluate(string expression)
    {
        // The evaluator reads numbers with '.' as the decimal separator.
        var evaluator = new CodingSeb.ExpressionEvaluator.ExpressionEvaluator
        {
            OptionForceIntegerNumbersEvaluationsAsDoubleByDefault = true,
        };
        // Numbers written with the culture's decimal separator ("1,5" in da-DK) must not read as argument separators.
        var sep = _culture.NumberFormat.NumberDecimalSeparator;
        if (sep != ".")
            expression = expression.Replace(_culture.NumberFormat.NumberGroupSeparator, "").Replace(sep, ".");
        return Convert.ToDecimal(evaluator.Evaluate(expression), CultureInfo.InvariantCulture);
    }
}
