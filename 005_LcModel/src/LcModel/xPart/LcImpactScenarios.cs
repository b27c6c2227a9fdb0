/*
 * Defines the container node for impact scenarios, reporting both cost type and type as
 * "impactscenarios".
 */
using System.Xml.Serialization;

namespace LcModel
{
    public class LcImpactScenarios : LcNode
	{

		#region Public Constructors
		public LcImpactScenarios()
		{
		}

        #endregion Public Constructors

        #region Public Properties

        public override string CostType
        {
            get
            {
                return "impactscenarios";
            }
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Left empty, so this container adds nothing to the destination results when totals are
        /// summed.
        /// </summary>
        public override void SummCalculatations(LcResultValues destination)
        {            
            //do_not_calculate
        }


        public override string Type
        {
            get
            {
                return "impactscenarios";
            }
        }

        #endregion Internal Methods
    }
}
