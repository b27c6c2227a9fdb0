/*
 * Declares a node type that adds nothing to LcNode.
 */
using System.Xml.Serialization;

namespace LcModel
{
    public class LcInsert : LcNode
    {
        #region Public Constructors

        public LcInsert()
        {
        }

        #endregion Public Constructors
    }
}
