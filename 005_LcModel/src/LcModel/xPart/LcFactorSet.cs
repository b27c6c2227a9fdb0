/*
 * Defines the parent node for factor series, reporting cost type "factorset" and returning true
 * from ShouldSerializeDateAsText. Through SomethingChanged, it makes every child recompute its
 * factor line.
 */
using System.Xml.Serialization;

namespace LcModel
{
    public class LcFactorSet : LcNode
    {
        #region Public Constructors

        #endregion Public Constructors

        #region Public Properties

        public override string CostType
        {
            get
            {
                return "factorset";
            }
        }

        #endregion Public Properties

        #region Public Methods
        public override bool ShouldSerializeDateAsText()
        {
            return true;
        }

        #endregion Public Methods

        #region Internal Constructors
        public LcFactorSet()
        {
            _namemustbeunique = true;
        }

        #endregion Internal Constructors

        #region Public Properties
        #endregion Public Properties

        #region Internal Methods
        #endregion Internal Methods

        #region Public Functions
        #endregion Public Methods

        #region Private Methods
        public void SomethingChanged()
        {
            // The loop casts each child to LcFactors, so a child of any other type throws
            // InvalidCastException here.
            foreach (LcFactors child in Children)
            {
                child.CalculateFactors();
            }
        }

        #endregion Private Methods
    }
}
