/*
 * Node that enables local maintenance and restore, passes on its description and label, and
 * reports no local values present.
 */
namespace LcModel;

using System.Xml.Serialization;

public class LcBaseNode : LcNode
{
    public LcBaseNode()
    {
        _haslocalmaintenance = true;
        _haslocalrestore = true;
        _passondescription = true;
        _passonlabel = true;
    }

    public override bool LocalValuesArePresent()
    {
        return false;
    }
}
