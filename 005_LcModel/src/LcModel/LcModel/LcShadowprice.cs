/*
 * Shadow price node whose Percentage is left out of XML; ShouldSerializePercentageAsText always
 * returns true, so the text form is always written.
 */
namespace LcModel
{
    public class LcShadowprice : LcNode
    {

        public LcShadowprice()
        {
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public override decimal? Percentage { get => _percentage; set => base.Percentage = value; }
        public override bool ShouldSerializePercentageAsText() => true;

    }
}
