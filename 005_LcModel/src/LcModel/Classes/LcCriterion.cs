/*
 * Criterion node whose name must be unique and whose label is shared across versions. Outside the
 * first version, the label is read from and written to the criterion at the same Index in the
 * first version's criteria. It falls back to its own label when that entry does not exist. Setting
 * the description asks the owning version to update its criteria. Copying carries over
 * editability, type and comment.
 */
namespace LcModel;

using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

public class LcCriterion : LcNode
{
    public LcCriterion()
    {
        _namemustbeunique = true;
    }

    public override string Type
    {
        get
        {
            return "criterion";
        }
    }

    internal override void CopyMyVals(LcNode c)
    {
        c._iseditable = _iseditable;
        c._type = _type;
        c.Comment = this.Comment;
    }

    public override void SummCalculatations(LcResultValues destination)
    {
    }

    [XmlIgnore]
    public override string Label
    {
        get
        {
            var firstVersion = Project?.Versions?.Children?.Any() == true
                ? Project.Versions.Children.First() as LcVersion
                : null;
            // A criterion in the first version, or one with no project or versions, uses its own
            // stored label.
            if (firstVersion != GetVersion())
            {
                // Index must be in range; for example, index 3 with only 3 criteria in the first
                // version falls back to this criterion's own label.
                if (firstVersion?.Criteria != null && firstVersion.Criteria.Children.Count() > Index)
                {
                    return firstVersion.Criteria.Children[Index].Label;
                }
            }
            return base.Label;
        }
        set
        {
            if (Project != null)
            {
                var firstVersion = Project.Versions.Children.Any() == true
                    ? Project.Versions.Children.First() as LcVersion
                    : null;

                if (firstVersion != GetVersion())
                {
                    if (firstVersion?.Criteria != null && firstVersion.Criteria.Children.Count() > Index)
                    {
                        firstVersion.Criteria.Children[Index].Label = value;
                        return;
                    }
                }
            }
            base.Label = value;
        }
    }

    [XmlIgnore]
    public override string Description
    {
        get
        {
            return base.Description;
        }
        set
        {
            base.Description = value;
            GetVersion()?.UpdateCriteria();
        }
    }
}
