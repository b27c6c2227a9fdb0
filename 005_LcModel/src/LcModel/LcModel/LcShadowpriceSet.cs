/*
 * Shadow price set node requiring a unique name and always serializing its date as text.
 */
namespace LcModel
{
    public class LcShadowpriceSet : LcNode
    {
        public LcShadowpriceSet()
        {
            _namemustbeunique = true;
        }

        public override bool ShouldSerializeDateAsText() => true;

    }
}
