using System;
using LccByg3.Model;
using System.Xml.Serialization;

namespace LcModel {
    /// <summary>
    /// Node holding versions.
    /// </summary>
    public class LcVersions : LcNode {

        /// <summary>
        /// Initializes a new instance of the <see cref="LcVersions"/> class.
        /// </summary>
        public LcVersions()
            : base() {
            // Undo records for this node go to the Versions section.
            _memento = new LccMementoContainer(ProjectMementoSection.Versions);
        }

        /// <summary>
        /// Type of node.
        /// </summary>
        /// <value>The type.</value>
        public override string Type {
            get {
                return "versions";
            }
        }

        /// <summary>
        /// Computes the main total differences between consecutive versions.
        /// </summary>
        /// <param name="destination">Reference of the destination ResultSet.</param>
        public override void SummCalculatations(LcResultValues destination) {

            LcVersion previousVersion = null;
            foreach (LcVersion c in Children) {
                // Each version's totals are compared with the next version's: for A, B, C the
                // pairs are A–B and B–C. A version without totals skips both pairs it belongs to.
                // Every child must be an LcVersion, or the loop cast throws.
                if (previousVersion?.Totals != null && c.Totals != null) {
                    previousVersion.Totals.MakeMainTotalDifferences(c.Totals);
                }
                previousVersion = c;
            }
        }
    }
}
