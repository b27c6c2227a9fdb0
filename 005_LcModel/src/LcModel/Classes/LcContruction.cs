/*
 * Node whose cost type is always reported as "construction", whatever it contains.
 */
namespace LcModel;

using System.Xml.Serialization;

public class LcContruction : LcNode
{
    public LcContruction()
    {
    }

    public override string CostType
    {
        get
        {
            return "construction";
        }
    }
}
