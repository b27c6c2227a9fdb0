/*
 * Defines a node kind with cost type "gwpimpact" whose label is its code. The constructor switches
 * on the node's local units, local amount factor and local amount.
 */
using System.Xml.Serialization;

namespace LcModel
{
    public class LcEmission : LcNode
    {
        #region Public Constructors

        public LcEmission()
        {
            _haslocalunits = true;
            _haslocalamountfactor = true;
            _haslocalamount = true;
        }
        #endregion Public Constructors

        #region Public Properties

        public override string CostType
        {
            get
            {
                return "gwpimpact";
            }
        }

        /// <summary>
        /// Gets return Code, while sets still store into the base Label.
        /// </summary>
        public override string Label { get => Code; set => base.Label = value; }

        #endregion Public Properties


        #region Public Methods

        #endregion Public Methods

        #region Internal Methods

        #endregion Internal Methods

    }
}
