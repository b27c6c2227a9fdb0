/*
 * Defines a placeholder node that shows borrowed text and copies only its BasedOnName link. Text
 * falls back from its own stored text to the text of the node it is based on, then to its parent's
 * text. Its relevance, deletable and exportable flags are fixed to true.
 */
using System.Xml.Serialization;

namespace LcModel
{
    public class LcGhostNode : LcNode
    {
        #region Public Constructors

        public LcGhostNode()
        {
        }

        #endregion Public Constructors

        #region Public Properties

        [XmlIgnore()]
        public bool IsRelevantForProjectType
        {
            get
            {
                return true;
            }
        }

        public override string CostType
        {
            get
            {
                return "ghost";
            }
        }

        [XmlIgnore()]
        public override string Text
        {
            get
            {
                if (!string.IsNullOrEmpty(_text))
                {
                    return _text;
                }
                if (!string.IsNullOrEmpty(BasedOnName))
                {
                    // Once BasedOnName is non-empty the parent is never consulted, so a null
                    // BasedOn gives null.
                    return BasedOn?.Text;
                }
                return _parent?.Text;
            }
        }

        #endregion Public Properties

        #region Internal Methods
        internal override void CopyMyVals(LcNode c)
        {
            // Targets of any other type are left unchanged.
            if (c is not LcGhostNode cc)
            {
                return;
            }

            cc.BasedOnName = BasedOnName;
        }
        #endregion Internal Methods

        public bool ContentIsDeletable
        {
            get
            {
                return true;
            }
        }

        public bool ContentIsExportable
        {
            get
            {
                return true;
            }
        }
    }
}
