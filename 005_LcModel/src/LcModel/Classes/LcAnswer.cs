/*
 * Answer node reporting type "answer", whose summation step adds nothing to the result values.
 */
using System.Xml.Serialization;

namespace LcModel;

public class LcAnswer : LcNode
{
    public LcAnswer()
    {

    }

    public override string Type
    {
        get
        {
            return "answer";
        }
    }

    public override void SummCalculatations(LcResultValues destination)
    {
    }
}
