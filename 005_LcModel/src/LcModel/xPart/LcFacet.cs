/*
 * Declares a node type that only adds a parameterless constructor and otherwise keeps all LcNode
 * behaviour.
 */
using System.Xml.Serialization;

namespace LcModel
{
    public class LcFacet : LcNode
    {
        #region Public Constructors

        public LcFacet()
		{            
        }
        #endregion Public Constructors

        #region Public Properties


        #endregion Public Properties

        #region Public Methods

        #endregion Public Methods
    }
}
