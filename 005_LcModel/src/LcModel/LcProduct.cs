/*
 * Defines a product node that keeps lifetime, amount and amount factor locally.
 */
namespace LcModel
{
    public class LcProduct:LcNode
    {

        public LcProduct()
        {
            _haslocallifetime = true;
            _haslocalamount = true;
            _haslocalamountfactor = true;

        }

        public override string CostType
        {
            get { return "product"; }
        }

        /// <summary>
        /// Copies the base values, then the lock flag, onto the target node.
        /// </summary>
        internal override void CopyMyVals(LcNode c)
        {
            base.CopyMyVals(c);
            c._locked = _locked;
        }

    }
}
