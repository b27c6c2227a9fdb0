/*
 * Declares a node subclass that adds nothing beyond the inherited LcNode behaviour.
 */
namespace LcModel
{
    public class LcReference : LcNode
    {
        public LcReference()
        {
        }

    }
}
