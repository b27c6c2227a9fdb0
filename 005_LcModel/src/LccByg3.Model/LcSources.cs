using LccByg3.Model;
using System;
using System.Xml.Serialization;

namespace LcModel {
    /// <summary>
    /// Node holding the cost data sources.
    /// </summary>
    public class LcSources : LcNode {
        /// <summary>
        /// Initializes a new instance of the <see cref="LcSources"/> class.
        /// </summary>
        public LcSources(): base() {
        }

        /// <summary>
        /// Does not sum up anything.
        /// </summary>
        /// <param name="destination">Where should the calcultions be saved.</param>
        public override void SummCalculatations(LcResultValues destination) {
            // Never calculated.
        }

        /// <summary>
        /// Type of node.
        /// </summary>
        /// <value>The type.</value>
        public override string Type {
            get {
                // The project finds this node through CostDataBreakdowns by the type "sources";
                // changing the string breaks that lookup.
                return "sources";
            }
        }
    }
}
