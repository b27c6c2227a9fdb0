/*
 * Node subclass that adds no behaviour beyond its parameterless constructor.
 */
namespace LcModel;

using System.Xml.Serialization;

public class LcAttributes : LcNode
{
    public LcAttributes()
    {
    }
}
