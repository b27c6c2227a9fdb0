/*
 * Tag node subclass adding no members beyond those inherited from LcNode.
 */
namespace LcModel
{
    public class LcTag : LcNode
    {
        public LcTag()
        {
        }


    }
}
