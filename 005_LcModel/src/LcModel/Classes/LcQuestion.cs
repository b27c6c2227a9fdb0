/*
 * Question node answered by children that carry an Amount. IsAnswered checks only LcAnswer
 * children, while Answer takes the label of the first child of any kind that has an Amount.
 */
namespace LcModel;

public class LcQuestion : LcNode
{
    public LcQuestion()
    {
    }

    public override string Type
    {
        get
        {
            return "question";
        }
    }

    public bool IsAnswered =>
        Children.Where(c => c is LcAnswer)
                .Any(c => c.Amount.HasValue);

    public string Answer => Children?
        .Where(c => c.Amount.HasValue)
        .FirstOrDefault()?
        .Label;

    public override void SummCalculatations(LcResultValues destination)
    {
    }
}
