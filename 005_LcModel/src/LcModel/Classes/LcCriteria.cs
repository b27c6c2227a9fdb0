/*
 * Criteria container, kept out of row flats, that mirrors changes to its own children into the
 * criteria of every other version in the project. When its children change and its parent is an
 * LcVersion, each added node is replayed on the sibling versions as a clone, and each removed node
 * is deleted there by name. A suspend flag keeps those mirrored changes from being forwarded
 * again.
 */
namespace LcModel;

using System;
using System.Linq;
using System.Xml.Serialization;

public class LcCriteria : LcNode
{
    /// <summary>
    /// Set only while a change from another version is being replayed, so OnChildrenChanged does
    /// not send it on again.
    /// </summary>
    private bool _suspendsync = false;

    public LcCriteria()
    {
        // Do not go on rows
        _excludefromrowflats = true;
    }

    [XmlIgnore]
    public override string AggregatedType
    {
        get
        {
            return "criteria";
        }
    }

    public override string Type
    {
        get
        {
            return "criteria";
        }
    }

    public override void SummCalculatations(LcResultValues destination)
    {
    }

    public void SynroniseAdd(LcNode node)
    {
        _suspendsync = true;
        AddChild((LcNode)node.Clone());
        _suspendsync = false;
    }

    public void SynroniseDelete(LcNode node)
    {
        _suspendsync = true;
        // Looked up by name, because the copy in this version is a clone and not the same instance
        // as the removed node.
        var pattern = GetChildByName(node.Name);
        DeleteChild(pattern, true);
        _suspendsync = false;
    }

    internal override void CopyMyVals(LcNode c)
    {
        c._locked = _locked;
    }

    public override void OnChildrenChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        base.OnChildrenChanged(sender, e);
        if (_suspendsync)
            return;
        var me = this.Parent as LcVersion;
        // Only criteria that sit directly under a version are synchronised.
        if (me == null) return;

        foreach (LcVersion copy in this.Project.Versions.Children.Where(v => v != me))
        {
            if (e.NewItems != null)
            {
                foreach (var node in e.NewItems)
                {
                    copy.Criteria.SynroniseAdd((LcNode)node);
                }
            }
            if (e.OldItems != null)
            {
                foreach (var node in e.OldItems)
                {
                    copy.Criteria.SynroniseDelete((LcNode)node);
                }
            }
        }
    }
}
