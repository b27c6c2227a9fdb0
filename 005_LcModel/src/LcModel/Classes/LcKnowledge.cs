/*
 * Knowledge node reporting type "knowledge", whose summation step contributes nothing to result
 * values.
 */
using System.Xml.Serialization;

namespace LcModel;

public class LcKnowledge : LcNode
{
    public LcKnowledge()
    {

    }
    public override string Type
    {
        get
        {
            return "knowledge";
        }
    }
    public override void SummCalculatations(LcResultValues destination)
    {
    }
}
