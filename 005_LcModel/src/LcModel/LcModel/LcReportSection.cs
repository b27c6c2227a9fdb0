/*
 * Report section node whose section type and editing capabilities come from a type string. Type
 * returns the stored _type when set; otherwise it infers it from the class of the first child
 * subsection. The alignable, deletable, colorable, exportable and tip flags are each decided by
 * comparing Type with fixed names. IsRelevantForProjectType filters sections by Code against
 * project settings, and HasImpactOnCalculation is the inverse of a private disabled flag.
 */
using System;
using System.Xml.Serialization;

namespace LcModel
{
    public class LcReportSection : LcNode
    {
        bool _disabled;

        [XmlIgnore]
        public bool IsRelevantForProjectType
        {
            get
            {
                // A section with no code, or with a code other than the two below, is always
                // relevant.
                if (!string.IsNullOrEmpty(Code))
                {
                    switch (Code)
                    {
                        case "lca":
                            // An "lca" section is relevant only when the project has LCA; a
                            // "bossinf" one only when PrimarySystemName is "bossinf".
                            return Project.HasLCA;

                        case "bossinf":
                            return PrimarySystemName == "bossinf";
                    }

                }

                return true;

            }
        }

        /// <summary>
        /// Stored inverted, so the default false of _disabled means a new section has impact;
        /// setting also raises a change notice.
        /// </summary>
        [XmlIgnore]
        public override bool HasImpactOnCalculation { get => !_disabled; set { _disabled = !value; RaisePropertyChanged("HasImpactOnCalculation"); } }

        [XmlIgnore]
        public override bool ContentIsAlignable
        {
            get
            {
                if (Type == "image" || Type == "header")
                    return true;
                return false;
            }
        }

        [XmlIgnore()]
        bool _contentisinsertable;
        [XmlIgnore()]
        bool _contentisexportable;
        /// <summary>
        /// Header and footer sections can't be deleted; the setter discards its value, so the
        /// result depends only on Type.
        /// </summary>
        [XmlIgnoreAttribute()]
        public bool ContentIsDeletable
        {
            get
            {
                if (Type == "header" || Type == "footer")
                    return false;
                return true;
            }
            set { }
        }

        [XmlIgnore]
        public override bool ContentIsColorable
        {
            get
            {
                if (Type == "table")
                    return true;
                if (Type == "table")
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Plain stored flag with no change notification.
        /// </summary>
        [XmlIgnore]
        public bool ContentIsInsertable { get => _contentisinsertable; set => _contentisinsertable = value; }
        [XmlIgnore]
        public bool ContentIsExportable {
            // Table sections are exportable whatever was set; other types return the stored flag.
            get { 

                if(Type == "table")
                    return true;

                return _contentisexportable; 

            }
            set => _contentisexportable = value; }

        /// <summary>
        /// Virtual; true only for input, textarea and title sections.
        /// </summary>
        public virtual bool ShowTip
        {
            get
            {
                if (Type == "input")
                    return true;
                if (Type == "textarea")
                    return true;
                if (Type == "title")
                    return true;
                return false;

            }
        }

        public LcReportSection()
        {
        }

        public override void DirtyBubble(LcNode originator) { }

        /// <summary>
        /// Doesn't call the base implementation; copies the lock, the resolved Type (possibly
        /// inferred from children, so it becomes stored on the copy) and the comment.
        /// </summary>
        internal override void CopyMyVals(LcNode c)
        {

            c._locked = _locked;
            c._type = Type;

            c.Comment = Comment;

            if (c._type == "title")
            {
                // A title copy takes the project's label, or null when there is no project.
                c.Label = Project?.Label;
            }
        }

        [XmlAttribute("type")]
        public override string Type
        {
            get
            {
                // A childless section reports the stored _type, which may be null or empty.
                if (!HasChildren)
                    return _type;

                if (!string.IsNullOrEmpty(_type))
                    return _type;

                // Translate the subclasses into sections to keep backward compatibility
                if (Children[0] is LcReportChartsSubSection)
                    return "charts";
                if (Children[0] is LcReportTableSubSection)
                    return "table";
                else if (Children[0] is LcReportImageSubSection)
                    return "image";
                else if (Children[0] is LcReportInputSubSection)
                    return "input";
                else if (Children[0] is LcReportOutputSubSection)
                    return "output";

                // A first child of any other class, such as a summary or spreadsheet subsection,
                // falls through to the stored empty or null value.
                return _type;

            }
        }
    }
}
