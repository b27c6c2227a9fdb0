/*
 * Defines a module node that keeps GWP, units, index development and occurrence cost locally but
 * not its start, and whose exclusion can come from its own flag or from the project.
 */
using System.Xml.Serialization;

namespace LcModel
{
    public class LcModule:LcNode
    {

        public LcModule()
        {
            _haslocalGWP = true;
            _haslocalunits = true;
            _haslocalresultvalues = true;
            _haslocalindexdevelopment = true;
            _haslocaldescription = true;
            _haslocalstart = false;
            _haslocaloccurrencecost = true;
        }


        /// <summary>
        /// A local exclusion wins; otherwise the module is excluded only when the project reports
        /// its code as inactive, and a missing project gives a null result, which means not
        /// excluded.
        /// </summary>
        [XmlIgnore]
        public override bool Exclude
        {
            get
            {
                if (_exclude)
                {
                    return _exclude;
                }
                return Project?.LcaModuleIsActive(Code) == false;
            }

            set
            {
                base.Exclude = value;
                RaisePropertyChanged("Exclude");
            }
        }

        public override string CostType
        {
            get { return "module"; }
        }

        public override bool ShouldSerializeType()
        {
            return false;
        }

        /// <summary>
        /// Needs an amount. With no event-year list it also needs Start before End (a null bound
        /// passes); with a list it needs at least one year.
        /// </summary>
        [XmlIgnore]
        public override bool HasImpactOnCalculation
        {
            get
            {
                if (Amount == null)
                {
                    return false;
                }
                if (EventYears == null)
                {
                    if (this.Start >= this.End)
                    {
                        return false;
                    }
                }
                else if (EventYears.Count == 0)
                {
                    return false;
                }

                return true;
            }
        }

    }
}
