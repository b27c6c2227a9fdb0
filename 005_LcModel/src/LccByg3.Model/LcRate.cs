using System.Xml.Serialization;

namespace LcModel {
    /// <summary>
    /// Interest rate node.
    /// </summary>
    public class LcRate : LcNode {

        /// <summary>
        /// Initializes a new instance of the <see cref="LcRate"/> class.
        /// </summary>
        public LcRate() {
        }

        /// <summary>
        /// Clamps the value through the parent node, if any.
        /// </summary>
        public override decimal ClampValue(decimal inval) {
            // Without a parent the value is returned unchanged; otherwise the parent's clamping
            // rule applies.
            if (_parent == null) {
                return inval;
            }
            return _parent.ClampValue(inval);
        }
    }
}
