/*
 * Turns a Danish question and its chosen answer label into a one-sentence statement. Generate
 * trims both inputs, drops one trailing question mark, and then branches on the lowercased label.
 * "ja", "nej" and "delvist" rewrite the question as an affirmed, negated or partial statement,
 * "ikke relevant" gives a fixed sentence, and any other label is phrased according to how the
 * question begins.
 */
namespace LcModel;

public static class DescriptionGenerator
{
    public static string Generate(string question, string answerLabel)
    {
        // Empty or whitespace-only input on either side yields an empty string rather than a
        // partial sentence.
        if (string.IsNullOrWhiteSpace(question) ||
            string.IsNullOrWhiteSpace(answerLabel))
        {
            return string.Empty;
        }

        question = question.Trim();
        answerLabel = answerLabel.Trim();

        if (question.EndsWith("?"))
        {
            question = question.Substring(0, question.Length - 1);
        }

        switch (answerLabel.ToLower())
        {
            case "ja":
                return ToStatement(question);

            case "nej":
                return NegateStatement(question);

            case "delvist":
                return ToPartialStatement(question);

            case "ikke relevant":
                return "Forholdet er ikke relevant.";

            default:
                return ToSpecificStatement(question, answerLabel);
        }
    }

    private static string ToStatement(string question)
    {
        // This test is checked before the "Er " case, which would also match. Substring(6) keeps
        // the leading space, so "Er der adgang" becomes "Der er adgang."
        if (question.StartsWith("Er der", StringComparison.OrdinalIgnoreCase))
            return "Der er" + question.Substring(6) + ".";

        // "Er døren låst" becomes "Døren er låst." because the verb is inserted after the first
        // remaining word.
        if (question.StartsWith("Er ", StringComparison.OrdinalIgnoreCase))
            return InsertAfterFirstVerb(question.Substring(3), "er") + ".";

        return UpperFirst(question) + ".";
    }

    private static string NegateStatement(string question)
    {
        if (question.StartsWith("Er der", StringComparison.OrdinalIgnoreCase))
            return "Der er ikke" + question.Substring(6) + ".";

        if (question.StartsWith("Er ", StringComparison.OrdinalIgnoreCase))
            return InsertAfterFirstVerb(question.Substring(3), "er ikke") + ".";

        // This fallback negation wraps the whole lowercased question instead of rewriting it.
        return "Det er ikke tilfældet, at " +
               LowerFirst(question) + ".";
    }

    private static string ToPartialStatement(string question)
    {
        if (question.StartsWith("Er der", StringComparison.OrdinalIgnoreCase))
            return "Der er delvist" + question.Substring(6) + ".";

        // "Er døren låst" yields "Det er delvist sådan, at døren er låst.", since only the first
        // character is lowercased.
        if (question.StartsWith("Er ", StringComparison.OrdinalIgnoreCase))
            return "Det er delvist sådan, at " +
                   LowerFirst(InsertAfterFirstVerb(question.Substring(3), "er")) + ".";

        return "Forholdet er delvist opfyldt.";
    }

    private static string ToSpecificStatement(string question, string answer)
    {
        var a = answer.ToLower();

        if (question.StartsWith("Hvilket", StringComparison.OrdinalIgnoreCase) ||
            question.StartsWith("Hvilken", StringComparison.OrdinalIgnoreCase))
        {
            return $"Valgt løsning er {a}.";
        }

        if (question.StartsWith("Hvor mange", StringComparison.OrdinalIgnoreCase))
        {
            return $"Antallet er {a}.";
        }

        if (question.StartsWith("Hvad er", StringComparison.OrdinalIgnoreCase))
        {
            return $"Det er {a}.";
        }

        // This test must stay after the "Hvor mange" test, because that prefix also matches
        // "Hvor".
        if (question.StartsWith("Hvor", StringComparison.OrdinalIgnoreCase))
        {
            return UpperFirst(question) + ": " + a + ".";
        }

        // Unrecognised question forms return only the answer, in its original casing with the
        // first letter capitalised.
        return UpperFirst(answer) + ".";
    }

    private static string InsertAfterFirstVerb(string sentence, string word)
    {
        var words = sentence.Split(' ');

        // A single-word remainder has no word to insert after, so the verb goes first: "åben" with
        // "er" gives "Er åben".
        if (words.Length > 1)
        {
            return UpperFirst(words[0]) +
                   " " +
                   word +
                   " " +
                   string.Join(" ", words.Skip(1));
        }

        return UpperFirst(word + " " + sentence);
    }

    private static string UpperFirst(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        return char.ToUpper(text[0]) + text.Substring(1);
    }

    private static string LowerFirst(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        return char.ToLower(text[0]) + text.Substring(1);
    }
}
