/*
 * Gives each node of the cost-model tree its parent and child wiring, its name, label and code
 * handling, and many values that fall back to the nearest ancestor when they are not set locally.
 * Many setters go through the typed SetValue overloads, which look up a rule by PropId, clamp,
 * truncate or drop the value when it equals the parent's, store it, and then run the rule's script
 * of raises, child notifications and bubbles before publishing a NodeChange to the project's
 * ChangeHub. Inserts and removals on the child collection run OnChildrenChanged, which fixes
 * parent links, keeps names unique and publishes ChildAdded or ChildRemoved changes. Lookups by
 * name, code or type either scan direct children, recurse, or walk the Flats view. The ...AsText
 * attribute properties emit only the locally stored number, and the ShouldSerialize methods let
 * XmlSerializer skip many values that are empty, inherited or equal to the parent's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using LcModel.Changes;
using System.Collections.Specialized;

namespace LcModel
{
    public partial class LcNode
    {

        /// <summary>
        /// The child collection is created here and its CollectionChanged event is wired to
        /// OnChildrenChanged, so inserts and removals on this collection, including those made by
        /// AddChild and DeleteChild, update parent links and publish tree changes.
        /// </summary>
        public LcNode()
        {
            _children = new ObservableCollection<LcNode>();
            _children.CollectionChanged += OnChildrenChanged;
        }

        /// <summary>
        /// Derived from the runtime class name: lower-cased, with every "lc" removed, so LcGroup
        /// gives "group" and LcaDevelopment gives "adevelopment". StructureNodes sorts by this
        /// string.
        /// </summary>
        [XmlIgnore]
        public virtual string NodeType
        {
            get { return this.GetType().Name.ToLower().Replace("lc",""); }
        }

        /// <summary>
        /// Runs for every change to the child collection. It marks the flat views dirty first so
        /// Flats rebuilds its queries on the next read, then handles added and removed items
        /// separately; a replace action fills both lists and so runs both branches.
        /// </summary>
        public virtual void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _flatsdirty = true;
            if (e.NewItems != null)
            {
                foreach (LcNode newitem in e.NewItems)
                {
                    // Added items get their parent link here, before AddChild calls SetParent;
                    // this is also how children added directly by CopyVals, which bypasses
                    // AddChild, get their parent.
                    newitem._parent = this;
                    // Uniqueness is checked against the new siblings, and the node's cached result
                    // and NPV values are dropped; the getters recreate empty containers on the
                    // next read.
                    if (newitem._namemustbeunique)
                    {
                        newitem._name = MakeNameUnique(this, newitem, newitem._name);
                        newitem._resultvalues = null;
                        newitem._npvresultvalues = null;
                    }

                    // The ChildAdded change carries the collection's starting index and this node
                    // as parent; nothing is published while this node has no project.
                    Project?.ChangeHub.Publish(new NodeChange(
                        newitem, PropId.None, null, null,
                        ChangeKind.ChildAdded,
                        ChildIndex: e.NewStartingIndex,
                        Parent: this));
                }
            }
            if (e.OldItems != null)
            {
                foreach (LcNode newitem in e.OldItems)
                {
                    // ChildRemoved is published before the removed node's link is cleared, and the
                    // change names this node as Parent, which still holds when DeleteChild has
                    // already detached the node through DeleteMe.
                    Project?.ChangeHub.Publish(new NodeChange(
                        newitem, PropId.None, null, null,
                        ChangeKind.ChildRemoved,
                        ChildIndex: e.OldStartingIndex,
                        Parent: this));

                    LcNode oldparent = newitem._parent;
                    newitem._parent = null;
                    
                }
            }
            // These derived properties all depend on the child list, so they are re-raised after
            // every add or remove.
            RaisePropertyChanged("HasChildren");
            RaisePropertyChanged("DecendantCanUseMaintenaceInterval");
            RaisePropertyChanged("DecendantCanUseRestoreInterval");
            RaisePropertyChanged("Groups");
            RaisePropertyChanged("NotGroups");
            RaisePropertyChanged("GroupCount");
            RaisePropertyChanged("AggregatedType");
            // Adding or removing one child can change which child is last, so every remaining
            // child re-raises IsLastChild.
            foreach (LcNode child in Children)
            {
                child.RaisePropertyChangedExternally("IsLastChild");
            }
            // Reports are told last, after the links and notifications above are done.
            Project?.Reports?.CalculationWasUpdated();
        }

        /// <summary>
        /// Counts the ancestors above this node, skipping LcBaseNode wrappers, so a wrapped cost
        /// node reports the same depth as an unwrapped one. Example: project, group, LcBaseNode,
        /// acquire gives the acquire a depth of 2 (group and project). The chain is walked again on
        /// every read.
        /// </summary>
        [XmlIgnore]
        public int Depth
        {
            get
            {
                int count = 0;
                LcNode node = this._parent;
                while (node != null)
                {
                    if (!(node is LcBaseNode))
                    {
                        count++;
                    }
                    node = node.Parent;
                }
                return count;
            }
        }

        /// <summary>
        /// Sets the parent link and copies the parent's effective Project into the local field,
        /// then repeats for every non-null child so the whole subtree shares that project
        /// reference. p must not be null, because its Project is read.
        /// </summary>
        public void SetParent(LcNode p)
        {
            _parent = p;
            _project = p.Project;
            foreach (LcNode child in Children.Where(c => c != null))
            {
                child.SetParent(this);
            }
        }

        [XmlIgnore]
        public LcNode Parent
        {
            get { return _parent; }
        }

        [XmlIgnore]
        public string ParentName
            {
                get
                {
                    return _parent?.Name;
                }
            }
        

        /// <summary>
        /// Returns the direct child that owns a grandchild with exactly this name (case-sensitive);
        /// only two levels are searched and the first hit in child order wins.
        /// </summary>
        internal LcNode GetChildWithChild(string name)
        {
                foreach (LcNode child in _children)
                {
                    foreach (LcNode grandchild in child._children)
                    {
                        if ((grandchild.Name) == (name))
                        {
                            return child;
                        }
                    }
                }
                return null;
        }

        /// <summary>
        /// Searches the Flats view in pre-order, so LcBaseNode wrappers are never returned but
        /// their contents are; the comparison is exact and case-sensitive, and null means no match.
        /// </summary>
        public LcNode GetDecendantByName(string name)
        {
            IEnumerable<LcNode> all = Flats;
            
            foreach (LcNode child in all)
                {
                    if (child.Name == name)
                    {
                        return child;
                    }
                }
                return null;
            
        }

        /// <summary>
        /// Case-insensitive match on direct children only, done by lower-casing both sides; a null
        /// name matches a child whose name is null. The system lookups such as CodeSystem and
        /// LabelsSystem resolve through this.
        /// </summary>
        public LcNode GetChildByName(string name)
        {
            foreach (LcNode child in _children)
            {
                if (child.Name?.ToLower() == name?.ToLower())
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Exact code match among direct children; the first hit in child order wins.
        /// </summary>
        public LcNode GetChildByCode(string code)
        {
            foreach (LcNode child in _children)
            {
                if (child.Code == code)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares the raw _name field rather than Name, so while a child is being edited its
        /// stored name, not the edit buffer, is what matches.
        /// </summary>
        public string GetChildCodeByName(string name)
        {
            foreach (LcNode child in _children)
            {
                if (child._name == name)
                {
                    return child.Code;
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search that tests this node first and then each subtree in child order,
        /// including LcBaseNode wrappers; BasedOn resolves its reference by calling this on the
        /// project.
        /// </summary>
        public LcNode GetAnyNodeByName(string name)
        {
            if (Name == name) { return this; }
            foreach (LcNode child in _children)
            {
                LcNode r = child.GetAnyNodeByName(name);
                if (r != null){return r;}
            }
            return null;
        }

        /// <summary>
        /// Returns the first flat descendant whose Depth equals depth and whose Code equals code.
        /// Depth is recomputed for each candidate by walking its ancestors, so the cost grows with
        /// the number of descendants times their depth.
        /// </summary>
        public LcNode GetNodeByCode(string code, int depth)
        {
            IEnumerable<LcNode> all = Flats;
            foreach (LcNode child in all)
            {
                if (child.Depth == depth)
                {
                    if (child.Code == code)
                    {
                        return child;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same filter as GetNodeByCode but collects every match in pre-order; an empty list, never
        /// null, means nothing matched.
        /// </summary>
        public List<LcNode> GetNodesByCode(string code, int depth)
        {
            List<LcNode> list = new List<LcNode>();
            IEnumerable<LcNode> all = Flats;
            foreach (LcNode child in all)
            {
                if (child.Depth == depth)
                {
                    if (child.Code == code)
                    {
                        list.Add(child);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the first direct child named exactly name, whatever its type, or appends a new
        /// LcGroup with that name through AddChild. When the new node requires unique names,
        /// AddChild's rename step can give it a different name from the one asked for.
        /// </summary>
        public LcNode GetOrCreateGroupByName(string name)
        {
            foreach (LcNode child in _children)
            {
                if (child.Name == name)
                {
                    return child;
                }
            }
            var retval = AddChild(new LcGroup() { Name = name });
            return retval;
        }

        /// <summary>
        /// A same-named child that is not an LcAcquire makes the cast throw InvalidCastException;
        /// when no child has the name, a new LcAcquire is appended at the end.
        /// </summary>
        public LcAcquire GetOrCreateAcquireByName(string name)
        {
            foreach (LcNode child in _children)
            {
                if (child.Name == name)
                {
                    return (LcAcquire)child;
                }
            }
            LcAcquire retval = (LcAcquire)AddChild(new LcAcquire() { Name = name });
            return retval;
        }

        /// <summary>
        /// Same get-or-create pattern for LcProduct: an existing child found by exact name is cast,
        /// otherwise a new product is appended.
        /// </summary>
        public LcProduct GetOrCreateProductByName(string name)
        {
            foreach (LcNode child in _children)
            {
                if (child.Name == name)
                {
                    return (LcProduct)child;
                }
            }
            LcProduct retval = (LcProduct)AddChild(new LcProduct() { Name = name });
            return retval;
        }

        /// <summary>
        /// Same pattern for rows; the returned row is the instance AddChild inserted, already
        /// linked to this node and its project.
        /// </summary>
        public LcRow GetOrCreateRowByName(string name)
        {
            foreach (LcNode child in _children)
            {
                if (child.Name == name)
                {
                    return (LcRow)child;
                }
            }
            LcRow retval = (LcRow)AddChild(new LcRow() { Name = name });
            return retval;
        }

        /// <summary>
        /// Creates a plain LcNode when no direct child has the name; the lookup is exact and
        /// case-sensitive.
        /// </summary>
        public LcNode GetOrCreateNodeByName(string name)
        {
            foreach (LcNode child in _children)
            {
                if (child.Name == name)
                {
                    return child;
                }
            }
            var retval = AddChild(new LcNode() { Name = name });
            return retval;
        }

        /// <summary>
        /// Recursive pre-order search that, unlike GetDecendantByName, also considers LcBaseNode
        /// wrappers and does not use the Flats view. Label and ShouldSerializeLabel use it to find
        /// entries in the labels system.
        /// </summary>
        public LcNode GetDecendantdByName(string name)
        {
            foreach (LcNode child in _children)
            {
                if (child.Name == name)
                {
                    return child;
                }
                LcNode n = child.GetDecendantdByName(name);
                if (n != null)
                {
                    return n;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the index-th flat descendant that is a T, counting matches from count. Example:
        /// with count 0, index 1 skips the first T and returns the second. A count above index
        /// means no match can ever be reached, so null is returned.
        /// </summary>
        public LcNode GetDecendantOfType<T>(int index = 0, int count = 0)
        {
            var all = Flats;
                foreach (LcNode child in all)
                {
                    if (child is T)
                    {
                        if (count == index)
                        {
                            return child;
                        }
                        count++;
                    }
                }
                return null;
            
        }

        /// <summary>
        /// Compares with Type, which inherits from ancestors, so a child without its own type
        /// matches whenever this node's effective type equals type; the Report property uses this
        /// with "report".
        /// </summary>
        public LcNode GetFirstChildByType(String type)
        {
            foreach (LcNode child in _children)
            {
                if (child.Type == type)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Materialises Flats and returns the first descendant in pre-order whose CostType equals
        /// costtype; since the base CostType is null, passing null matches any node whose class
        /// does not override it.
        /// </summary>
        public LcNode GetFirstDesendantByCostType(string costtype)
        {
            List<LcNode> nodes = Flats.ToList();
            foreach (LcNode child in nodes)
            {
                if (child.CostType == costtype) {
                    return child;
                }
            }
            return null;
        }

        [XmlIgnore]
        public LcVersion VersionNode
        {
            get { return GetVersion(); }
        }

        /// <summary>
        /// Walks up from this node itself, so a version returns itself; null when no LcVersion is
        /// above.
        /// </summary>
        public LcVersion GetVersion()
        {
            LcNode p = this;
            while (p != null && !(p is LcVersion))
            {
                p = p.Parent;
            }
            return p as LcVersion;
        }

        /// <summary>
        /// Starts at the parent, so this node is never returned, and stops at the first
        /// LcAccountplan or LcCostdataBreakdown; CostDataGroup does the same search but also tests
        /// this node.
        /// </summary>
        public LcNode GetSourceNode()
        {
            LcNode node = this.Parent;
            while (node != null && (!(node is LcAccountplan || node is LcCostdataBreakdown)))
            {
                node = node.Parent;
            }
            return node;
        }

        /// <summary>
        /// Starts at the parent and returns the first ancestor whose CostType equals costtype, or
        /// null after passing the root.
        /// </summary>
        public LcNode GetAncestorByCostType(string costtype)
        {
            LcNode node = this.Parent;
            while (node != null && (node.CostType != costtype))
            {
                node = node.Parent;
            }
            return node;
        }

        /// <summary>
        /// Includes this node in the search, so a node that is already a T returns itself.
        /// </summary>
        public T FindParentOfType<T>() where T : class
        {
            LcNode node = this;
            while (node != null)
            {
                if (node is T)
                {
                    return node as T;
                }
                node = node.Parent;
            }
            return null;
        }
        
        /// <summary>
        /// Plain stored string; setting it raises Version only, with no rule, bubble or ChangeHub
        /// event.
        /// </summary>
        [XmlAttribute("version")]
        public virtual string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                RaisePropertyChanged("Version");
            }
        }

        /// <summary>
        /// The new owner is bubbled up from this node before Owner is raised; the value is stored
        /// directly, without SetValue.
        /// </summary>
        [XmlAttribute("owner")]
        public virtual string Owner
        {
            get { return _owner; }
            set
            {
                _owner = value;
                Bubble(this);
                RaisePropertyChanged("Owner");
            }
        }

        /// <summary>
        /// Concatenates the local code, name, material and task fields with no separator; null
        /// parts add nothing. Example: code "21", name "Wall", no material, task "paint" gives
        /// "21Wallpaint". UpdateVersionsFromSources matches rows by this key.
        /// </summary>
        [XmlIgnore]
        public virtual string DynamicId
        {
            get { return _code + _name + _material + _task; }
        }

        /// <summary>
        /// Two nodes match when their effective Name, Material and Task agree, both have at least
        /// one child, and their first children (position 0, attribute nodes included) have equal
        /// effective Unitprice. A node without children never matches, even if everything else
        /// agrees.
        /// </summary>
        public virtual bool KeyDataMatches(LcNode node)
        {
            if (Name != node.Name)
            {
                return false;
            }
            if (Material != node.Material)
            {
                return false;
            }
            if (Task != node.Task)
            {
                return false;
            }
            if (Children == null || !Children.Any())
            {
                return false;
            }
            if (node.Children == null || !node.Children.Any())
            {
                return false;
            }
            decimal? mine = this.Children[0].Unitprice;
            decimal? his = node.Children[0].Unitprice;
            if (mine != his)
            {
                return false;
            }
            return true;
        }

        [XmlIgnore]
        public virtual string DataTableName
        {
            get { return Label; }
        }

        /// <summary>
        /// Assigning the current Name back reruns the setter: the value is trimmed and, when names
        /// must be unique, checked against the present siblings. AddChild calls this after
        /// SetParent so a node named before it had a parent is checked against its new siblings.
        /// </summary>
        public void RenameIfNeeded()
        {
            var name = Name;
            Name = name;

        }

        /// <summary>
        /// While IsEditing is on, reads and writes go to a separate buffer and only record whether
        /// the text changed; ending the edit writes the buffer back through this setter. Outside
        /// editing the value is trimmed, made unique when required, and stored through SetValue so
        /// the Name rule runs.
        /// </summary>
        [XmlAttribute("name")]
        public virtual string Name
        {
            get
            {
                if (_isediting)
                {
                    return _editingName;
                }
                return _name;
            }
            set
            {
                if (_isediting)
                {
                    // Writing the same text leaves the edited flag as it is, so ending an edit
                    // without a real change does not rename the node.
                    if (_editingName != value) _nameWasEdited = true;
                    _editingName = value;
                    RaisePropertyChanged("Name");
                }
                else
                {
                    var stringValue = value;

                    if (!string.IsNullOrEmpty(stringValue))
                        stringValue = stringValue.Trim();

                    // Uniqueness is only checked against Parent's children; a node without a
                    // parent keeps the trimmed name.
                    if (NameMustBeUnique)
                    {
                        stringValue = MakeNameUnique(Parent, this, stringValue);
                    }

                    SetValue(ref _name, stringValue, PropId.Name);
                }
            }
        }

        /// <summary>
        /// For each row under each direct child, finds breakdown rows with the same DynamicId; on a
        /// match the row's Code and Units are overwritten from the source row. When the output row
        /// has LcBaseNode wrappers below it, a clone of the source row is appended beside it. If
        /// the wrapper count equals the source row's descendant count, wrappers and source
        /// descendants are paired by position and each value is copied only where the wrapped child
        /// reports a local value of that kind.
        /// </summary>
        public List<LcNode> UpdateVersionsFromSources(LcCostdataBreakdown cdbd)
        {
            var cdrows = cdbd.FlatRows;
            // A breakdown without rows leaves every child unchanged.
            if (cdrows.Count == 0) { return null; }

            int counter = 0;
            foreach (LcNode version in Children )
            {
                foreach (LcRow outputrow in version.FlatRows)
                {
                    foreach (LcRow inputrow in cdrows)
                    {
                        if(inputrow.DynamicId == outputrow.DynamicId)
                        {
                            outputrow.Code = inputrow.Code;
                            outputrow.Units = inputrow.Units;
                            // i holds only the wrappers below the output row while n holds every
                            // unfiltered descendant of the input row; pairing them by the index x
                            // assumes both lists walk their trees in the same order.
                            List<LcBaseNode> i = outputrow.FlatsUnfiltered.OfType<LcBaseNode>().ToList();
                            List<LcNode> n = inputrow.FlatsUnfiltered.ToList();
                            if (i.Count() != 0)
                            {
                                if( i.Count() != n.Count())
                                {
                                    AddCloneToParent(outputrow, inputrow);
                                }
                                else
                                {
                                    AddCloneToParent(outputrow, inputrow);
                                    for (int x = 0; x < i.Count(); x++)
                                    {
                                        // The local-value flags are read from the wrapper's first
                                        // child, while the copied value is written to the wrapper
                                        // itself.
                                        LcNode child = i[x].FirstChild;
                                        if (child.HasLocalUnitprice)
                                        {
                                            i[x].Unitprice = n[x].Unitprice;
                                        }
                                        if (child.HasLocalFrequency)
                                        {
                                            i[x].Frequency = n[x].Frequency;
                                        }
                                        if (child.HasLocalLifetime)
                                        {
                                            i[x].Lifetime = n[x].Lifetime;
                                        }
                                        if (child.HasLocalMaintenance)
                                        {
                                            i[x].Maintenance = n[x].Maintenance;
                                        }
                                        if (child.HasLocalMaintenanceInterval)
                                        {
                                            i[x].MaintenanceInterval = n[x].MaintenanceInterval;
                                        }
                                        if (child.HasLocalRestore)
                                        {
                                            i[x].Restore = n[x].Restore;
                                        }
                                    }
                                }
                            }
                            counter++;
                        }
                    }
                }

            }
            return null;
        }
        
        /// <summary>
        /// Clones the source row, sets the clone's Description to "CLONED", and keeps the output
        /// row's own amount and unit price on the clone's first child when they are stored locally
        /// rather than inherited. The clone is appended at the end of the output row's parent,
        /// which must exist.
        /// </summary>
        private void AddCloneToParent(LcNode row, LcNode sourcerow )
        {
            LcRow newrow = (LcRow)sourcerow.Clone();
            newrow.Description = "CLONED";
            if (!row.FirstChild.AmountIsInherited)
            {
                newrow.FirstChild.Amount = row.FirstChild.Amount;
            }
            if (!row.FirstChild.UnitpriceIsInherited)
            {
                newrow.FirstChild.Unitprice = row.FirstChild.Unitprice;
            }
            row.Parent.AddChild(newrow);
        }


        /// <summary>
        /// Name and label uniqueness share MakeUnique; only the sibling value compared differs.
        /// </summary>
        public static string MakeNameUnique(LcNode parent, LcNode subject, string name)
        {
            return MakeUnique(parent, subject, name, n => n.Name);
        }

        public static string MakeLabelUnique(LcNode parent, LcNode subject, string name)
        {
            return MakeUnique(parent, subject, name, n => n.Label);
        }

        /// <summary>
        /// Returns name unchanged when no sibling other than subject already uses it; otherwise
        /// numbered forms are tried. A trailing space-separated integer is split off as base and
        /// counter: "Wall 2" gives base "Wall" and a first suffix of 3. Example: siblings "Wall"
        /// and "Wall 1", new name "Wall": "Wall" is taken, "Wall 1" is taken, so "Wall 2" is
        /// returned. A null name is treated as empty, and without a parent the name is returned
        /// unchecked.
        /// </summary>
        private static string MakeUnique(LcNode parent, LcNode subject, string name, Func<LcNode, string> existing)
        {
            if (name == null)
            {
                name = "";
            }
            String[] s = name.Split(" ");
            int counter = 1;
            string retval = name;
            string cmpval = name;
            if (s.Length > 1)
            {
                if (Int32.TryParse(s.Last(), out int numb))
                {
                    counter = counter + numb;
                    cmpval = string.Join(" ", s.Take(s.Length - 1));
                }
            }
            if (parent == null)
            {
                return name;
            }
            // Each pass tests the current candidate first and only then builds the next one, so
            // the name as given is always tried before any numbered form.
            for (int x = counter; x < 9999999; x++)
            {
                bool ok = true;
                foreach (LcNode n in parent.Children)
                {
                    // The subject itself is skipped, so a node keeping its current name does not
                    // clash with itself.
                    if (n != subject)
                    {
                        if (existing(n) == retval)
                        {
                            ok = false;
                            break;
                        }
                    }
                }
                if (ok)
                {
                    break;
                }
                retval = cmpval + " " + x.ToString();
            }
            return retval;
        }

        /// <summary>
        /// Resolution order: the label of a labels-system entry named like this node; then the
        /// local label as is, even when empty, if the label is set not to inherit the name; then a
        /// non-empty local label; then a non-empty local name; then CostType. Example: no labels
        /// system, no local label, name "Roof" gives "Roof".
        /// </summary>
        [XmlAttribute("label")]
        public virtual string Label
        {
            get
            {
                if (LabelsSystem != null)
                {
                    LcNode foundlabel = LabelsSystem.GetDecendantdByName(Name);
                    if (foundlabel != null)
                    {
                        return foundlabel.Label;
                    }
                }
                if (_labeldoesnotinheritname)
                {
                    return _label;
                }
                if (!string.IsNullOrEmpty(_label))
                {
                    return _label;
                }
                if (!string.IsNullOrEmpty(_name))
                {
                    return _name;
                }
                return CostType;
            }
            set
            {
                SetValue(ref _label, value, PropId.Label);
            }
        }

        /// <summary>
        /// With the no-inherit flag, inherited only means empty; otherwise the label counts as
        /// inherited whenever ShouldSerializeLabel would not write it, which covers a label equal
        /// to the name or to the labels-system entry.
        /// </summary>
        public bool LabelIsInherited
        {
            get
            {
                if (_labeldoesnotinheritname)
                {
                    return string.IsNullOrEmpty(_label);
                }
                return !ShouldSerializeLabel();
            }
        }

        /// <summary>
        /// Returns 1 when there is no local label but a label or name is available, 2 when a local
        /// label and a name both exist, and 0 otherwise.
        /// </summary>
        [XmlIgnore]
        public int LabelSource
        {
            get
            {
                if ((string.IsNullOrEmpty(_label)) && (Label != null))
                {
                    return 1;
                }
                if ((!string.IsNullOrEmpty(_label)) && (Name != null))
                {
                    return 2;
                }
                if (Name != null)
                {
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// The label is not written when it equals the local name, when it equals the label the
        /// labels system already gives for this name, or when it is empty.
        /// </summary>
        public bool ShouldSerializeLabel()
        {
            if (_label == _name) { return false; }
            if (LabelsSystem != null)
            {
                LcNode foundlabel = LabelsSystem.GetDecendantdByName(Name);
                if (foundlabel != null)
                {
                    String b = foundlabel.Label;
                    if (foundlabel.Label == _label) { return false; }
                }
            }
            return !string.IsNullOrEmpty(_label);
        }

        /// <summary>
        /// Returns the local description; otherwise inherits only from a parent that passes its
        /// description on, and that parent's value may itself come from further up.
        /// </summary>
        [XmlAttribute("description")]
        public virtual string Description
        {
            get
            {
                if (!string.IsNullOrEmpty(_description))
                {
                    return _description;
                }
                if ((Parent != null) && Parent._passondescription)
                {
                    return Parent.Description;
                }
                return null;
            }
            set
            {
                SetValue(ref _description, value, PropId.Description);
            }
        }

        /// <summary>
        /// True for any empty local description, even when no ancestor supplies one.
        /// </summary>
        [XmlIgnore]
        public bool DescriptionIsInherited
        {
            get { return string.IsNullOrEmpty(_description); }
        }

        /// <summary>
        /// The base node has no cost type; subclasses override it. Task, Label, Clone and the
        /// development-set list fall back to or branch on this value.
        /// </summary>
        [XmlIgnore]
        public virtual string CostType
        {
            get { return null; }
        }

        /// <summary>
        /// Base returns null; OnChildrenChanged raises a change for it on every child-list change.
        /// </summary>
        [XmlIgnore]
        public virtual string AggregatedType
        {
            get { return null; }
        }

        [XmlAttribute("primary")]
        public string Primary
        {
            get { return _primary; }
            set { SetValue(ref _primary, value, PropId.Primary); }
        }

        [XmlAttribute("secondary")]
        public virtual string Secondary
        {
            get { return _secondary; }
            set { SetValue(ref _secondary, value, PropId.Secondary); }

        }

        /// <summary>
        /// Plain holder; assigning raises Totals without the SetValue rule path or a ChangeHub
        /// event.
        /// </summary>
        [XmlIgnore]
        public LcNewTotals Totals
        {
            get { return _totals; }
            set
            {
                _totals = value;
                RaisePropertyChanged("Totals");
            }
        }

        /// <summary>
        /// Only nodes whose local-result-values flag is set expose result values; for them an empty
        /// LcResultValues is created on first read, including after OnChildrenChanged or
        /// DeleteChild dropped the cache. The setter stores any value regardless of that flag.
        /// </summary>
        [XmlIgnore]
        public LcResultValues ResultValues
        {
            get
            {
                if (!_haslocalresultvalues) { return null; }
                if (_resultvalues == null)
                {
                    _resultvalues = new LcResultValues();
                }
                return (LcResultValues)_resultvalues;
            }
            set
            {
                _resultvalues = value;
                RaisePropertyChanged("ResultValues");
            }
        }

        /// <summary>
        /// Null for row nodes, which cuts the hierarchy at rows for anything bound to this
        /// property; other nodes expose the live child collection.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<LcNode> ChildrenUntilRows
        {
            get
            {
                if (_isrow)
                {
                    return null;
                }
                return _children;
            }
        }

        /// <summary>
        /// Returns the live children unless there are none or the first child is a row; only the
        /// first child is inspected.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<LcNode> NotRows
        {
            get
            {
                if (_children == null)
                {
                    return null;
                }
                if (_children.Count < 1)
                {
                    return null;
                }
                if (_children.First().IsRow)
                {
                    return null;
                }
                return _children;
            }
        }

        /// <summary>
        /// Falls back to this node on first read; assigning null makes the next read fall back to
        /// this node again.
        /// </summary>
        [XmlIgnore]
        public virtual LcNode SelectedNodeOrSelf
        {
            get
            {
                if (_selectednodeOrSelf == null) { _selectednodeOrSelf = this; }
                return _selectednodeOrSelf;
            }
            set { _selectednodeOrSelf = value; }

        }

        /// <summary>
        /// Selecting a node clears the search text directly on the field, so Rows switches from
        /// text matching to the selection filter.
        /// </summary>
        [XmlIgnore]
        public virtual LcNode SelectedNode
        {
            get { return _selectednode; }
            set
            {
                _searchtext = null;
                _selectednode = value;
                RaisePropertyChanged("SelectedNode");
                RaisePropertyChanged("SearchText");
                RaisePropertyChanged("Rows");
            }
        }

        /// <summary>
        /// Base returns the flag; overrides may compute it. The Name setter reads this property,
        /// while OnChildrenChanged reads the field directly.
        /// </summary>
        [XmlIgnore]
        public virtual bool NameMustBeUnique
        {
            get { return _namemustbeunique; }
        }

        /// <summary>
        /// Lets other nodes raise a change on this one; OnChildrenChanged uses it for IsLastChild.
        /// </summary>
        public void RaisePropertyChangedExternally(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Removes the first child with the same name, purging a deleted development set, and
        /// appends the new child at the end, so the replaced child's position is not kept.
        /// </summary>
        internal void ReplaceChild(LcNode newchild)
        {
            DeleteChildIfExistsByName(newchild.Name);
            AddChild(newchild);
        }

        /// <summary>
        /// Stops after the first match; continuing the foreach after DeleteChild removed an item
        /// would make the collection's enumerator throw InvalidOperationException.
        /// </summary>
        private void DeleteChildIfExistsByName(string name)
        {
            foreach (LcNode child in _children)
            {
                if (child.Name == name)
                {
                    DeleteChild(child,true);
                    return;
                }
            }
        }

        /// <summary>
        /// Detaches this node and its whole subtree from project and parent but leaves every child
        /// collection in place; removing the node from its parent's list is the caller's job.
        /// </summary>
        public virtual void DeleteMe()
        {
            _project = null;
            _parent = null;
            if (Children == null) { return; }
            foreach (LcNode _node in Children)
            {
                _node.DeleteMe();
            }
        }
        
        /// <summary>
        /// Clears DevelopmentSet on every node in this subtree whose own field names the deleted
        /// set; nodes that only inherit it are left alone and lose it through the ancestor.
        /// Assigning null goes through SetValue, so the DevelopmentSet rule runs and a change is
        /// published for each cleared node.
        /// </summary>
        internal void PurgeDevelopmentSet(LcDevelopmentSet deletedSet)
        {
            if (this._developmentset == deletedSet.Name){this.DevelopmentSet = null;}
            foreach (LcNode child in Children)
            {
                child?.PurgeDevelopmentSet(deletedSet);
            }
        }

        /// <summary>
        /// Order matters: cached results are dropped, a deleted development set is purged
        /// project-wide, the subtree is detached, and only then the child leaves the collection,
        /// which runs OnChildrenChanged. Flat views and Groups are re-raised and a dirty bubble
        /// starts from this node. A null child is ignored; Project must be set when a development
        /// set is purged.
        /// </summary>
        public virtual void DeleteChild(LcNode child , bool purge = true)
        {
            if (child == null) { return; }
            child._resultvalues = null;
            if (purge && child is LcDevelopmentSet)
            {
                Project.PurgeDevelopmentSet((LcDevelopmentSet) child);
            }
            child.DeleteMe();
            Children?.Remove(child);
            RaisePropertyChanged("FlatRows");
            RaisePropertyChanged("Flats");
            RaisePropertyChanged("Groups");
            DirtyBubble(this);
        }

        /// <summary>
        /// Re-links a subtree top-down: this node takes node as parent (skipped when node is null,
        /// keeping the current link) and each child is then re-parented to this node, recursively.
        /// </summary>
        public void SetParents(LcNode node)
        {
            if (node != null)
            {
                SetParent(node);
            }
            if (Children == null) { return; }
            foreach (LcNode child in Children)
            {
                child.SetParents(this);
            }
        }

        /// <summary>
        /// Normalises index: -1 or anything past the end appends, other negatives insert at 0.
        /// Example: with 3 children, index 7 becomes 3 and index -5 becomes 0. Insert runs
        /// OnChildrenChanged first; then SetParent pulls in the project, RenameIfNeeded checks the
        /// name among the new siblings, the containing row is notified and all properties are
        /// raised.
        /// </summary>
        public LcNode AddChild(LcNode newchild, int index = -1)
        {
            if (index == -1)
            {
                index = Children.Count;
            }
            if (index < 0)
            {
                index = 0;
            }
            if (index > Children.Count)
            {
                index = Children.Count;
            }
            Children.Insert(index, newchild);
            newchild.SetParent(this);
            newchild.RenameIfNeeded();
            Row?.NotifyBrute();
            // A null property name tells INotifyPropertyChanged listeners that every property may
            // have changed.
            RaisePropertyChanged(null);
            return newchild;
        }

        /// <summary>
        /// Pipeline for nullable decimals: the PropId rule clamps into its Min and Max, truncates
        /// (never rounds) to TruncateDecimals places, and clears the value when it equals the
        /// parent's value from the rule's dedup accessor, so the node keeps inheriting. Only then
        /// is the field written and FinishChange run.
        /// </summary>
        protected void SetValue(ref decimal? field, decimal? value, PropId prop)
        {
            var r = LcChangeRules.Rules[prop];
            if (value != null)
            {
                if (r.Max != null && (value > r.Max))
                {
                    value = r.Max;
                }
                if (r.Min != null && (value < r.Min))
                {
                    value = r.Min;
                }
                

                // A rule value of 0 truncates to a whole number; a positive count keeps that many
                // decimals. Example with 2: 3.14159 becomes truncate(314.159) / 100 = 3.14, and
                // -2.759 becomes -2.75. A negative count leaves the value untouched.
                if (r.TruncateDecimals == 0)
                {
                    value = Math.Truncate(value.Value);
                }
                else if (r.TruncateDecimals > 0)
                {
                    // The factor is built by repeated multiplication, giving exactly 10 to the
                    // power TruncateDecimals in decimal arithmetic.
                    decimal factor = 1;
                    for (int i = 0; i < r.TruncateDecimals; i++)
                    {
                        factor *= 10;
                    }
                    value = Math.Truncate(factor * value.Value) / factor;
                }
            }

            // Example, for a rule with a dedup accessor: parent value 10, assigning 10 to the
            // child stores null, so a later parent change to 12 also reaches the child. Without a
            // parent the comparison value is null, so only a null assignment matches.
            if (r.ParentValueForDedup != null)
            {
                var parentValue = this._parent == null
                    ? null
                    : (decimal?)r.ParentValueForDedup(this._parent);
                
                // match parent → clear local override so it inherits again
                if ((value) == (parentValue))
                    value = null;
            }

            var oldDec = field;
            field = value;
            FinishChange(r, prop, oldDec, value);
        }

        /// <summary>
        /// Non-nullable values cannot inherit, so there is no dedup here; the only adjustment is
        /// the virtual ClampValue when the rule asks for it.
        /// </summary>
        protected void SetValue(ref decimal field, decimal value, PropId prop)
        {
            var r = LcChangeRules.Rules[prop];
            if (r.UseClampValue)
            {
                value = ClampValue(value);
            }
            var oldDec = field;
            field = value;
            FinishChange(r, prop, oldDec, value);
        }

        /// <summary>
        /// A rule's TransformInt, when present, replaces the dedup step entirely, so a rule with
        /// both only transforms.
        /// </summary>
        protected void SetValue(ref int? field, int? value, PropId prop)
        {
            var r = LcChangeRules.Rules[prop];
            if (r.TransformInt != null)
            {
                value = r.TransformInt(this, value);
            }
            else if (r.ParentValueForDedup != null)
            {
                var parentValue = this._parent == null
                    ? null
                    : (int?)r.ParentValueForDedup(this._parent);
                
                if ((value) == (parentValue))
                    value = null;
            }

            var oldInt = field;
            field = value;
            FinishChange(r, prop, oldInt, value);
        }


        /// <summary>
        /// Same dedup as the other nullable overloads; assigning null always stores null.
        /// </summary>
        protected void SetValue(ref bool? field, bool? value, PropId prop)
        {
            var r = LcChangeRules.Rules[prop];
            if (r.ParentValueForDedup != null)
            {
                var parentValue = this._parent == null
                    ? null
                    : (bool?)r.ParentValueForDedup(this._parent);
                
                if ((value) == (parentValue))
                    value = null;
            }

            var oldBool = field;
            field = value;
            FinishChange(r, prop, oldBool, value);
        }

        /// <summary>
        /// Strings are deduplicated with ordinal equality against the parent's value from the rule
        /// accessor; no trimming or limits apply in this overload.
        /// </summary>
        protected void SetValue(ref string field, string value, PropId prop)
        {
            var r = LcChangeRules.Rules[prop];
            if (r.ParentValueForDedup != null)
            {
                var parentValue = this._parent != null
                    ? (string)r.ParentValueForDedup(this._parent)
                    : null;

                if (value == parentValue)
                {
                    value = null;
                }
            }
            
            var oldString = field;
            field = value;
            FinishChange(r, prop, oldString, value);
        }

        /// <summary>
        /// Runs the rule's Script steps in order: a RaiseStep raises a named property, a NotifyOnly
        /// NotifyStep tells only the direct children (which recurse) without bubbling, any other
        /// NotifyStep notifies children and dirty-bubbles, passing this node as originator when
        /// WithOriginator is set, and a DirtyBubbleSelfStep bubbles from here. The ValueSet
        /// NodeChange with old and new values is published after all steps, and only when the node
        /// has a project.
        /// </summary>
        private void FinishChange(PropRule rule, PropId prop, object old, object value)
        {
            foreach (var step in rule.Script)
            {
                switch (step)
                {
                    case RaiseStep r:
                        RaisePropertyChanged(r.Name);
                        break;

                    // Case order matters: the guarded NotifyOnly case must come first, because a
                    // plain NotifyStep case placed before it would take every NotifyStep.
                    case NotifyStep n when n.NotifyOnly:
                        foreach (LcNode child in _children)
                        {
                            child.ParentPropertyChanged(n.Name, false);
                        }
                        break;

                    case NotifyStep n:
                        NotifyChildrenAndDirtyBubble(n.Name,
                            n.WithOriginator ? this : null);
                        break;

                    case DirtyBubbleSelfStep:
                        DirtyBubble(this);
                        break;
                }
            }

            Project?.ChangeHub.Publish(new NodeChange(
                this, prop, old, value,
                ChangeKind.ValueSet));
        }

        /// <summary>
        /// The effective task wins over material; since Task falls back to CostType, Material is
        /// returned only when both the local task and the cost type are empty.
        /// </summary>
        public string Variant
        {
            get
            {
                if (!string.IsNullOrEmpty(Task))
                {
                    return Task;
                }
                return Material;
            }
        }

        /// <summary>
        /// These First... helpers each scan Flats in pre-order and read the effective value of the
        /// first descendant of the given type, or return null when there is none.
        /// </summary>
        public int? FirstLifetime
        {
            get { return Flats.Where(x => x is LcAcquire).FirstOrDefault()?.Lifetime; }
        }

        public decimal? FirstUnitprice
        {
            get { return Flats.Where(x => x is LcAcquire).FirstOrDefault()?.Unitprice; }
        }

        public decimal? FirstMaintenance
        {
            get { return Flats.Where(x => x is LcMaintain).FirstOrDefault()?.Maintenance; }
        }

        public decimal? FirstRestore
        {
            get { return Flats.Where(x => x is LcRestore).FirstOrDefault()?.Restore; }
        }

        /// <summary>
        /// Same search as GetSourceNode but starting at this node, so an accountplan or breakdown
        /// returns itself.
        /// </summary>
        public LcNode CostDataGroup
        {
            get
            {
                LcNode node = this;
                while (node != null)
                {
                    if (node is LcAccountplan || node is LcCostdataBreakdown)
                    {
                        return node;
                    }
                    node = node.Parent;
                }
                return null;
            }
        }

        /// <summary>
        /// Effective Amount times effective Unitprice, either of which may be inherited; null when
        /// either is missing. Example: Amount 4, Unitprice 2.5 gives 10.0. Sum computes the same
        /// product without being virtual.
        /// </summary>
        [XmlIgnore]
        public virtual decimal? AcquisitionCost
        {
            get
            {
                var quantity = Amount;
                var price = Unitprice;
                if (!quantity.HasValue || !price.HasValue)
                {
                    return null;
                }
                return quantity.GetValueOrDefault() * price.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Builds a line key by prefixing "gwpimpact" to the local code; a null code yields the
        /// prefix alone.
        /// </summary>
        [XmlIgnore]
        public virtual string GWPCostType
        {
            get { return "gwpimpact" + Code; }
        }

        /// <summary>
        /// An existing same-named child is cast to LcModule, which throws for any other type;
        /// otherwise a new LcModule is appended.
        /// </summary>
        public LcModule GetOrCreateStageByName(string name)
        {
            foreach (LcNode child in _children)
            {
                if (child.Name == name)
                {
                    return (LcModule)child;
                }
            }
            var x = AddChild(new LcModule() { Name = name });
            return (LcModule)x;
        }

        /// <summary>
        /// The local value if set, else the nearest ancestor's; null only when no ancestor has one.
        /// Writes go through SetValue with PropId.GWP.
        /// </summary>
        [XmlIgnore]
        public decimal? GWP
        {
            get
            {
                if (_gwp.HasValue)
                {
                    return _gwp;
                }
                return _parent?.GWP;
            }
            set
            {
                SetValue(ref _gwp, value, PropId.GWP);
            }
        }

        /// <summary>
        /// Serialises only the local value in invariant culture, so an inherited GWP is never
        /// written. Parsing uses Convert.ToDecimal with invariant culture, which takes the Number
        /// style and no exponent notation; an empty string clears the local value.
        /// </summary>
        [XmlAttribute("gwp")]
        public string GWPAsText
        {
            get
            {
                return _gwp == null
                    ? null
                    : Convert.ToString(GWP, CultureInfo.InvariantCulture);
            }

            set {
                GWP = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// True whenever no local value is stored, regardless of whether any ancestor supplies one.
        /// </summary>
        [XmlIgnore]
        public bool GWPIsInherited
        {
            get { return (_gwp == null); }
        }

        /// <summary>
        /// Reports the per-class flag, not whether a GWP is stored; GWPIsInherited answers that.
        /// </summary>
        [XmlIgnore]
        public virtual bool HasLocalGWP
        {
            get { return _haslocalGWP; }
        }

        /// <summary>
        /// Same inheritance chain as GWP: the own value first, then each ancestor in turn.
        /// </summary>
        [XmlIgnore]
        public decimal? ODP
        {
            get
            {
                if (_odp.HasValue)
                {
                    return _odp;
                }
                return _parent?.ODP;
            }
            set
            {
                SetValue(ref _odp, value, PropId.ODP);
            }
        }

        /// <summary>
        /// Parsing allows a leading sign, a decimal point and an exponent in invariant culture, so
        /// text like "-1.5E-05" loads; surrounding whitespace and thousands separators are
        /// rejected. The impact categories below parse the same way.
        /// </summary>
        [XmlAttribute("odp")]
        public string ODPAsText
        {
            get
            {
                return _odp == null
                    ? null
                    : Convert.ToString(ODP, CultureInfo.InvariantCulture);

            }

            set
            {
                ODP = string.IsNullOrEmpty(value)
                    ? null
                    : decimal.Parse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool ODPIsInherited
        {
            get { return (_odp == null); }
        }

        [XmlIgnore]
        public bool HasLocalODP
        {
            get { return _haslocalODP; }
        }

        /// <summary>
        /// Follows the ODP pattern: a null local value defers to the parent, and each write passes
        /// through the POCP rule.
        /// </summary>
        [XmlIgnore]
        public decimal? POCP
        {
            get
            {
                if (_pocp.HasValue)
                {
                    return _pocp;
                }
                return _parent?.POCP;
            }
            set
            {
                SetValue(ref _pocp, value, PropId.POCP);
            }
        }

        /// <summary>
        /// Emits the local value only; an inherited POCP is left out of the XML.
        /// </summary>
        [XmlAttribute("pocp")]
        public string POCPAsText
        {
            get
            {
                return _pocp == null
                    ? null
                    : Convert.ToString(POCP, CultureInfo.InvariantCulture);

            }

            set
            {
                POCP = string.IsNullOrEmpty(value)
                    ? null
                    : decimal.Parse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool POCPIsInherited
        {
            get { return (_pocp == null); }
        }

        [XmlIgnore]
        public bool HasLocalPOCP
        {
            get { return _haslocalPOCP; }
        }

        /// <summary>
        /// Inherited like the other impact values; null at the root when never set.
        /// </summary>
        [XmlIgnore]
        public decimal? AP
        {
            get
            {
                if (_ap.HasValue)
                {
                    return _ap;
                }
                return _parent?.AP;
            }
            set
            {
                SetValue(ref _ap, value, PropId.AP);
            }
        }

        /// <summary>
        /// The attribute round-trips only the local number; an empty attribute clears it so the
        /// value inherits again.
        /// </summary>
        [XmlAttribute("ap")]
        public string APAsText
        {
            get
            {
                return _ap == null
                    ? null
                    : Convert.ToString(AP, CultureInfo.InvariantCulture);

            }

            set
            {
                AP = string.IsNullOrEmpty(value)
                    ? null
                    : decimal.Parse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool APIsInherited
        {
            get { return (_ap == null); }
        }

        [XmlIgnore]
        public bool HasLocalAP
        {
            get { return _haslocalAP; }
        }

        /// <summary>
        /// Inherited impact value; EPIsInherited reports whether it is stored locally.
        /// </summary>
        [XmlIgnore]
        public decimal? EP
        {
            get
            {
                if (_ep.HasValue)
                {
                    return _ep;
                }
                return _parent?.EP;
            }
            set
            {
                SetValue(ref _ep, value, PropId.EP);
            }
        }

        [XmlAttribute("ep")]
        public string EPAsText
        {
            get
            {
                return _ep == null
                    ? null
                    : Convert.ToString(EP, CultureInfo.InvariantCulture);

            }

            set
            {
                EP = string.IsNullOrEmpty(value)
                    ? null
                    : decimal.Parse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
            }
        }
        [XmlIgnore]
        public bool EPIsInherited
        {
            get { return (_ep == null); }
        }
        [XmlIgnore]
        public bool HasLocalEP
        {
            get { return _haslocalEP; }
        }
        /// <summary>
        /// Inherited impact value, stored under the ADPE rule.
        /// </summary>
        [XmlIgnore]
        public decimal? ADPE
        {
            get
            {
                if (_adpe.HasValue)
                {
                    return _adpe;
                }
                return _parent?.ADPE;
            }
            set
            {
                SetValue(ref _adpe, value, PropId.ADPE);
            }
        }
        [XmlAttribute("adpe")]
        public string ADPEAsText
        {
            get
            {
                return _adpe == null
                    ? null
                    : Convert.ToString(ADPE, CultureInfo.InvariantCulture);
            }
            set
            {
                ADPE = string.IsNullOrEmpty(value)
                    ? null
                    : decimal.Parse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool ADPEIsInherited
        {
            get { return (_adpe == null); }
        }
        [XmlIgnore]
        public bool HasLocalADPE
        {
            get { return _haslocalADPE; }
        }
        /// <summary>
        /// Inherited impact value, stored under the ADPF rule.
        /// </summary>
        [XmlIgnore]
        public decimal? ADPF
        {
            get
            {
                if (_adpf.HasValue)
                {
                    return _adpf;
                }
                return _parent?.ADPF;
            }
            set
            {
                SetValue(ref _adpf, value, PropId.ADPF);
            }
        }
        [XmlAttribute("adpf")]
        public string ADPFAsText
        {
            get
            {
                return _adpf == null
                    ? null
                    : Convert.ToString(ADPF, CultureInfo.InvariantCulture);
            }
            set
            {
                ADPF = string.IsNullOrEmpty(value)
                    ? null
                    : decimal.Parse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool ADPFIsInherited
        {
            get { return (_adpf == null); }
        }
        [XmlIgnore]
        public bool HasLocalADPF
        {
            get { return _haslocalADPF; }
        }
        /// <summary>
        /// Inherited impact value; the local field is null whenever the rule's dedup matched the
        /// parent.
        /// </summary>
        [XmlIgnore]
        public decimal? SENR
        {
            get
            {
                if (_senr.HasValue)
                {
                    return _senr;
                }
                return _parent?.SENR;
            }
            set
            {
                SetValue(ref _senr, value, PropId.SENR);
            }
        }
        [XmlAttribute("senr")]
        public string SENRAsText
        {
            get
            {
                return _senr == null
                    ? null
                    : Convert.ToString(SENR, CultureInfo.InvariantCulture);

            }

            set
            {
                SENR = string.IsNullOrEmpty(value)
                    ? null
                    : decimal.Parse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
            }
        }
        [XmlIgnore]
        public bool SENRIsInherited
        {
            get { return (_senr == null); }
        }
        [XmlIgnore]
        public bool HasLocalSENR
        {
            get { return _haslocalSENR; }
        }
        /// <summary>
        /// Inherited impact value, stored under the SER rule.
        /// </summary>
        [XmlIgnore]
        public decimal? SER
        {
            get
            {
                if (_ser.HasValue)
                {
                    return _ser;
                }
                return _parent?.SER;
            }
            set
            {
                SetValue(ref _ser, value, PropId.SER);
            }
        }
        [XmlAttribute("ser")]
        public string SERAsText
        {
            get
            {
                return _ser == null
                    ? null
                    : Convert.ToString(SER, CultureInfo.InvariantCulture);

            }

            set
            {
                SER = string.IsNullOrEmpty(value)
                    ? null
                    : decimal.Parse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
            }
        }
        [XmlIgnore]
        public bool SERIsInherited
        {
            get { return (_ser == null); }
        }
        [XmlIgnore]
        public bool HasLocalSER
        {
            get { return _haslocalSER; }
        }
        /// <summary>
        /// Inherited impact value, stored under the PENR rule.
        /// </summary>
        [XmlIgnore]
        public decimal? PENR
        {
            get
            {
                if (_penr.HasValue)
                {
                    return _penr;
                }
                return _parent?.PENR;
            }
            set
            {
                SetValue(ref _penr, value, PropId.PENR);
            }
        }
        [XmlAttribute("penr")]
        public string PENRAsText
        {
            get
            {
                return _penr == null
                    ? null
                    : Convert.ToString(PENR, CultureInfo.InvariantCulture);

            }

            set
            {
                PENR = string.IsNullOrEmpty(value)
                    ? null
                    : decimal.Parse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
            }
        }
        [XmlIgnore]
        public bool PENRIsInherited
        {
            get { return (_penr == null); }
        }
        [XmlIgnore]
        public bool HasLocalPENR
        {
            get { return _haslocalPENR; }
        }
        /// <summary>
        /// Inherited impact value, stored under the PER rule; this is the last of the impact
        /// categories sharing the same pattern.
        /// </summary>
        [XmlIgnore]
        public decimal? PER
        {
            get
            {
                if (_per.HasValue)
                {
                    return _per;
                }
                return _parent?.PER;
            }
            set
            {
                SetValue(ref _per, value, PropId.PER);
            }
        }
        [XmlAttribute("per")]
        public string PERAsText
        {
            get
            {
                return _per == null
                    ? null
                    : Convert.ToString(PER, CultureInfo.InvariantCulture);

            }

            set
            {
                PER = string.IsNullOrEmpty(value)
                    ? null
                    : decimal.Parse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
            }
        }
        [XmlIgnore]
        public bool PERIsInherited
        {
            get { return (_per == null); }
        }
        [XmlIgnore]
        public bool HasLocalPER
        {
            get { return _haslocalPER; }
        }

        /// <summary>
        /// An empty local string counts as unset, so assigning "" reverts to the parent's scenario.
        /// ShouldSerializeImpactScenario writes only a local value.
        /// </summary>
        [XmlAttribute("impactscenario")]
        public virtual string ImpactScenario
        {
            get
            {
                if (!String.IsNullOrEmpty(_impactscenario))
                {
                    return _impactscenario;
                }
                return _parent?.ImpactScenario;
            }
            set
            {
                SetValue(ref _impactscenario, value, PropId.ImpactScenario);
            }
        }

        [XmlIgnore]
        public bool ImpactScenarioIsInherited
        {
            get { return !string.IsNullOrEmpty(_impactscenario); }

        }

        public bool ShouldSerializeImpactScenario()
        {
            return !string.IsNullOrEmpty(_impactscenario);
        }

        /// <summary>
        /// Inherited the same way as ImpactScenario, with its own rule and serialisation check.
        /// </summary>
        [XmlAttribute("shadowpricescenario")]
        public virtual string ShadowpriceScenario
        {
            get
            {
                if (!String.IsNullOrEmpty(_shadowpricescenario))
                {
                    return _shadowpricescenario;
                }
                return _parent?.ShadowpriceScenario;
            }
            set
            {
                SetValue(ref _shadowpricescenario, value, PropId.ShadowpriceScenario);
            }
        }

        [XmlIgnore]
        public bool ShadowpriceScenarioIsInherited
        {
            get { return !string.IsNullOrEmpty(_shadowpricescenario); }

        }

        public bool ShouldSerializeShadowpriceScenario()
        {
            return !string.IsNullOrEmpty(_shadowpricescenario);
        }


        /// <summary>
        /// Base bubbling forwards the originator up the parent chain; overrides can react on the
        /// way, and the walk ends at the root, whose parent is null.
        /// </summary>
        public virtual void Bubble(LcNode originator)
        {
            _parent?.Bubble(originator);
        }

        /// <summary>
        /// Base behaviour is a plain Bubble; subclasses may override either.
        /// </summary>
        public virtual void DirtyBubble(LcNode originator)
        {
            Bubble(originator);
        }

        /// <summary>
        /// Pushes propertyname down to every direct child (each then recurses through its own
        /// children without bubbling) and bubbles once from here with the given originator, which
        /// may be null.
        /// </summary>
        public virtual void NotifyChildrenAndDirtyBubble(string propertyname, LcNode originator = null)
        {
            foreach (LcNode child in _children)
            {
                child.ParentPropertyChanged(propertyname, false);
            }
            DirtyBubble(originator);
        }

        /// <summary>
        /// Notifies the children of the grandparent, that is the parent and its siblings, except
        /// originator; a node with a parent therefore needs a grandparent too. A root only bubbles.
        /// </summary>
        public virtual void NotifyLeafAndDirtyBubble(string propertyname, LcNode originator = null)
        {
            if (_parent != null)
            {
                foreach (LcNode child in _parent._parent.Children)
                {
                    if (child != originator)
                    {
                        child.ParentPropertyChanged(propertyname, false);
                    }
                }
            }
            DirtyBubble(originator);
        }

        /// <summary>
        /// Children are handled first, depth-first, then this node's own range is reconciled. A
        /// local Start at or before the parent's Start (a missing one counts as 0) is cleared so it
        /// inherits. Example: parent Start 5, local Start 3 means the local value is dropped. On
        /// End, a local End at or after the parent's End is cleared, and a local Start at or after
        /// the effective End is cleared. Only the top call bubbles, since children are called with
        /// bubblethis false.
        /// </summary>
        protected virtual void ParentPropertyChanged(string propertyname, bool bubblethis = true)
        {
            foreach (LcNode child in _children)
            {
                child.ParentPropertyChanged(propertyname, false);
            }

            if ((propertyname == "Start") && (_start != null))
            {
                if (_start <= _parent.Start.GetValueOrDefault())
                {
                    _start = null;
                }
            }
            if (propertyname == "End")
            {
                if (_end != null)
                {
                    if (_end >= _parent.End.GetValueOrDefault())
                    {
                        _end = null;
                    }
                }

                if (_start != null)
                {
                    if (_start >= End)
                    {
                        _start = null;
                    }
                }
            }
            RaisePropertyChanged(propertyname);

            if (bubblethis)
            {
                Bubble(this);
            }
        }

        /// <summary>
        /// Base nodes build no data set; subclasses override.
        /// </summary>
        public virtual DataSet CreateMyDataSet()
        {
            return null;
        }

        [XmlAttribute("haslca")]
        public bool HasLCA
        {
            get { return _haslca; }
            set { _haslca = value; RaisePropertyChanged("HasLCA"); }
        }

        /// <summary>
        /// Only a project writes haslca, and only when it is true.
        /// </summary>
        public bool ShouldSerializeHasLCA()
        {
            if (!(this is LcProject)) { return false; }
            return _haslca;
        }

        /// <summary>
        /// Plain stored value; setting raises Date without a rule or a ChangeHub event.
        /// </summary>
        [XmlIgnore]
        public DateTime? Date
        {
            get { return _datetime; }
            set
            {
                _datetime = value;
                RaisePropertyChanged("Date");
            }
        }

        /// <summary>
        /// Formats as year-month-day, and an unset date reads as an empty string rather than null.
        /// Parsing uses DateTime.Parse with the current culture. ShouldSerializeDateAsText returns
        /// false in the base, so only subclasses that override it write the attribute.
        /// </summary>
        [XmlAttribute("date")]
        public string DateAsText
        {
            get
            {
                if (Date == null)
                {
                    return "";
                }
                return Date.Value.ToString("yyyy-MM-dd");
            }

            set
            {
                Date = DateTime.Parse(value);
            }
        }

        public virtual bool ShouldSerializeDateAsText()
        {
            return false;
        }

        /// <summary>
        /// Falls back to this node when no BasedOn node resolves.
        /// </summary>
        [XmlIgnore]
        public LcNode BasedOnOrSelf
        {
            get
            {
                if (BasedOn != null) { return BasedOn; }
                return this;
            }
        }

        [XmlAttribute("basedon")]
        public string BasedOnName
        { get; set;
        }

        [XmlIgnore]
        public virtual bool ContentIsColorable
        {
            get
            {
                return false;
            }
        }

        [XmlIgnore]
        public virtual bool ContentIsAlignable
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Resolved lazily by searching the whole project for a node named BasedOnName; a found
        /// node is cached, so later changes to BasedOnName are not picked up, while a miss is
        /// searched again on every read.
        /// </summary>
        [XmlIgnore]
        public LcNode BasedOn
        {
            get
            {
                if (_basedOnNode != null)
                {
                    return _basedOnNode;
                }
                if (!string.IsNullOrEmpty(BasedOnName))
                {
                    _basedOnNode = this.Project?.GetAnyNodeByName(BasedOnName);
                }
                return _basedOnNode;
            }
        }

        /// <summary>
        /// Looks up a system named after this node's lower-cased Name and caches it once found; a
        /// node without a name has none. The cast requires the match to be an LcSystem.
        /// </summary>
        [XmlIgnore]
        public virtual LcSystem CodeSystem
        {
            get
            {
                if (Name == null)
                { return null; }
                if (_codesystem == null)
                {
                    _codesystem = (LcSystem)Project?.Systems?.GetChildByName(Name.ToLower());
                }
                return _codesystem;
            }
        }

        [XmlIgnore]
        public virtual DataSet DataSet
        {
            get { return null; }
        }

        /// <summary>
        /// Candidates are all unfiltered descendants of the project's DevelopmentSetNames whose
        /// parent's Code equals this node's CostType; the query is deferred and runs again on each
        /// enumeration. Null without a project.
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<LcNode> DevelopmentSetNamesList
        {
            get
            {
                LcProject project = Project;
                if (project == null) { return null; }
                return project.DevelopmentSetNames.FlatsUnfiltered.Where(x => (x.Parent.Code == CostType));
            }
        }

        /// <summary>
        /// Resolves the effective DevelopmentSet among the project's development sets and returns
        /// its Label; the project and a matching set must both exist.
        /// </summary>
        [XmlIgnore]
        public string DevelopmentSetName
        {
            get
            {
                LcNode devset = Project.DevelopmentSets.GetChildByName(DevelopmentSet);
                return ((LcDevelopmentSet) devset).Label;
            }

        }

        /// <summary>
        /// Prefers rows in the project's units system whose parent Code equals this node's
        /// effective Type; when none exist, rows whose parent has no code are returned. Count()
        /// runs the query once and the returned sequence runs it again when enumerated.
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<LcNode> CompatibleUnits
        {
            get
            {
                if (Project == null)
                {
                    return null;
                }
                var retval = Project.UnitsSystem.Flats.Where(f => f is LcRow && f.Parent.Code == Type);
                if (retval.Count() > 0)
                {
                    return retval;
                }
                return Project.UnitsSystem.Flats.Where(f => f is LcRow && string.IsNullOrEmpty( f.Parent.Code));
            }
        }

        /// <summary>
        /// Hook for generated information; the base generates none.
        /// </summary>
        public virtual NodeBlock CreateMyInformation()
        {
            return null;
        }

        /// <summary>
        /// Generated information from CreateMyInformation wins over the stored block; only the
        /// stored block is serialised, as ShouldSerializeInformation checks.
        /// </summary>
        [XmlElement("information")]
        public virtual NodeBlock Information
        {
            get
            {
                var v = CreateMyInformation();
                if (v != null)
                {
                    return v;
                }
                return _information;
            }
            set
            {
                _information = value;
                RaisePropertyChanged("Information");
                RaisePropertyChanged("HasLocalInformation");
            }
        }

        public virtual bool ShouldSerializeInformation()
        {
            return (_information != null);
        }

        /// <summary>
        /// Builds a fresh XmlDocument with an html root on every read, then walks Flats in
        /// pre-order: each group adds an h2 with its label, and each node with information adds its
        /// nodes, preceded by an h3 label when it is a row. A top-level html element inside the
        /// information is unwrapped so only its children are copied. Nodes are imported deeply
        /// because an XmlDocument only accepts nodes it owns.
        /// </summary>
        [XmlIgnore]
        public XmlNode InformationTree
        {
            get
            {
                var doc = new XmlDocument();

                var wrapper = doc.CreateElement("html");
                doc.AppendChild(wrapper);
                foreach (LcNode e in Flats)
                {
                    if (e is LcGroup)
                    {
                        var grp = doc.CreateNode(XmlNodeType.Element, "h2", "");
                        grp.InnerText = e.Label;
                        wrapper.AppendChild(grp);
                    }
                    if (e.Information?.Nodes != null)
                    {
                        if (e is LcRow)
                        {
                            var row = doc.CreateNode(XmlNodeType.Element, "h3", "");
                            row.InnerText = e.Label;
                            wrapper.AppendChild(row);
                        }
                        foreach (XmlNode node in e.Information.Nodes)
                        {
                            if (node.Name.ToLower() == "html")
                            {
                                foreach (XmlNode childNode in node.ChildNodes)
                                {
                                    wrapper.AppendChild(doc.ImportNode(childNode, true));
                                }
                            }
                            else
                            {
                                wrapper.AppendChild(doc.ImportNode(node, true));
                            }
                        }
                    }
                }

                return wrapper;
            }
        }

        [XmlIgnore]
        public virtual bool HasLocalInformation
        {
            get
            {
                if (_information != null)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Inherited from the parent when not set. The setter accepts only elements named svg or
        /// div; other elements are ignored without notice, and null clears the local content
        /// without raising a change. XmlAnyElement makes the serializer route an unmatched child
        /// element here on load.
        /// </summary>
        [XmlAnyElement]
        public virtual XmlNode Content
        {
            get { return _content ?? (Parent?.Content); }
            set
            {
                if (value == null)
                {
                    _content = null;
                }
                else
                {
                    if (value.Name == "svg" || value.Name == "div")
                    {
                        _content = value;
                        RaisePropertyChanged("Content");
                        RaisePropertyChanged("Svg");
                    }
                }
            }
        }

        public virtual bool ShouldSerializeContent()
        {
            return (_content != null);
        }

        [XmlIgnore]
        public LcNode TheNode => this;

        /// <summary>
        /// Returns local svg content, else the parent's effective Content when that is svg. The
        /// setter goes through Content, so values that are neither svg nor div are dropped.
        /// </summary>
        [XmlIgnore]
        public XmlNode Svg
        {
            get
            {
                if (_content?.Name.ToLower() == "svg")
                {
                    return _content;
                }
                if (_parent?.Content?.Name.ToLower() == "svg")
                {
                    return _parent.Content;
                }
                return null;
            }
            set {
                Content = value;
                RaisePropertyChanged("TheNode");
                RaisePropertyChanged("HasLocalSvg");
            }
        }

        [XmlIgnore]
        public bool HasLocalSvg
        {
            get { return _content?.Name.ToLower() == "svg"; }
        }


        /// <summary>
        /// The unit price counts only when the parent also has an effective unit price; each other
        /// listed field counts as soon as it is stored locally. Amount, amount factor and the
        /// impact values other than GWP are not checked.
        /// </summary>
        public virtual bool LocalValuesArePresent()
        {
            if ((_unitprice != null) && (_parent?.Unitprice != null)) { return true; }
            if ((_start != null)) { return true; }
            if ((_end != null)) { return true; }
            if ((_lifetime != null)) { return true; }
            if ((_occurrencecost != null)) { return true; }
            if ((_restoreinterval != null)) { return true; }
            if ((_maintenanceinterval != null)) { return true; }
            if ((_frequency != null)) { return true; }
            if ((_restore != null)) { return true; }
            if ((_maintenance != null)) { return true; }
            if ((_gwp != null)) { return true; }
            return false;
        }

        /// <summary>
        /// Stops at the first node in a pre-order walk that reports local values.
        /// </summary>
        public bool SelfOrDescendantsHasLocalValues()
        {
            if (LocalValuesArePresent()) { return true; }
            foreach (LcNode child in _children)
            {
                if (child.SelfOrDescendantsHasLocalValues()) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Same walk as SelfOrDescendantsHasLocalValues but leaves out this node's own values.
        /// </summary>
        [XmlIgnore]
        public bool DescendantsHasLocalValues
        {
            get
            {
                foreach (LcNode child in _children)
                {
                    if (child.SelfOrDescendantsHasLocalValues()) { return true; }
                }
                return false;
            }
        }

        [XmlIgnore]
        public virtual bool VerifiedInSources
        {
            get { return false; }
        }

        /// <summary>
        /// Reads the "residual" line at the effective End; null when there is no End or the node
        /// exposes no result values.
        /// </summary>
        [XmlIgnore]
        public decimal? Residual
        {
            get
            {
                if (!End.HasValue) { return null; }
                if (ResultValues == null) { return null; }
                else
                {
                    return ResultValues.GetValue("residual", End.Value);
                }
            }
        }

        /// <summary>
        /// Reads the "netpresentvalue" line at End from the NPV values, which are always present;
        /// assignments are ignored.
        /// </summary>
        [XmlIgnore]
        public decimal? NetpresentValue
        {
            get
            {
                if (!End.HasValue) { return null; }

                return NpvResultValues?.GetValue("netpresentvalue", End.Value);
            }
            set
            {
            }
        }

        [XmlIgnore]
        public decimal? Sum
        {
            get
            {
                var amount = this.Amount;
                var price = this.Unitprice;
                if (!amount.HasValue || !price.HasValue)
                {
                    return null;
                }
                return amount.GetValueOrDefault()*price.GetValueOrDefault();
            }
        }


        /// <summary>
        /// Iterator that yields this node and then each ancestor, stopping at the first node with
        /// an empty code, so a gap in codes cuts off everything above it.
        /// </summary>
        public IEnumerable<LcNode> AncestorsAndSelfWithCode
        {
            get
            {
                var node = this;
                 while (node != null && !string.IsNullOrEmpty(node.Code))
                {
                    yield return node;
                    node = node.Parent;
                }
            }
        }

        /// <summary>
        /// Joins the codes with dots from this node upward. Example: own code "21", parent "2",
        /// grandparent without a code gives "21.2". The result is computed once it is non-empty and
        /// returned unchanged afterwards.
        /// </summary>
        [XmlIgnore]
        public string FullCode
        {
            get
            {
                if (string.IsNullOrEmpty(_fullcode))
                {
                    _fullcode = string.Join(".", AncestorsAndSelfWithCode.Select(x => x.Code).ToArray());
                }
                return _fullcode;
            }
        }

        [XmlIgnore]
        public string FirstCodeAndLabel
        {
            get { return FirstCode + " " + Label; }
        }

        /// <summary>
        /// The first non-null code among the attributes node's children, else the node's own code.
        /// </summary>
        [XmlIgnore]
        public string FirstCode
        {
            get { 

                string s = Attributes?.Children.FirstOrDefault(x => x.Code != null)?.Code;
                if (s != null)
                {
                    return s;
                }
                    
                return Code;
            }
        }

        /// <summary>
        /// Comma-joined codes of all attribute children, or null when there is no attributes node.
        /// Aggregate has no seed, so the attributes node needs at least one child; on an empty
        /// sequence LINQ throws InvalidOperationException.
        /// </summary>
        [XmlIgnore]
        public string AttributeCodes
        {
            get {
                var prepstring = Attributes?.Children.Select(x => x.Code)
                .Aggregate((a, b) => a + "," + b);
                return prepstring;
            }
        }

        [XmlAttribute("code")]
        public string Code
        {
            get { return _code; }
            set
            {
                SetValue(ref _code, value, PropId.Code);
            }
        }

        public bool ShouldSerializeCode()
        {
                return !string.IsNullOrEmpty(_code);
        }

        [XmlIgnore]
        public bool CodeIsInherited
        {
            get { return (!string.IsNullOrEmpty(_code)); }
        }

        /// <summary>
        /// First direct child whose effective Type is "report", cast to LcReport.
        /// </summary>
        [XmlIgnore]
        public LcReport Report
        {
            get { return (LcReport)GetFirstChildByType("report"); }
        }

        /// <summary>
        /// Any stored base64 data counts, even without a header; otherwise only local svg content
        /// does.
        /// </summary>
        [XmlIgnore]
        public bool HasLocalImage
        {
            get
            {
                if (_base64data == null)
                {
                    return _content?.Name.ToLower() == "svg";
                }
                return true;
            }
        }

        /// <summary>
        /// Decodes the stored base64 payload; null when the header or the data is missing or the
        /// text is not valid base64.
        /// </summary>
        [XmlIgnore]
        public byte[] BitmapBytes
        {
            get
            {
                if (string.IsNullOrEmpty(_bitmapheader))
                {
                    return null;
                }

                if (string.IsNullOrEmpty(_base64data))
                { return null; }

                {
                    try
                    {
                        byte[] retval = Convert.FromBase64String(_base64data);
                        if (retval != null) { return retval; }
                    }
                    catch
                    {
                        return null;
                    }
                }
                return null;
            }
        }


        [XmlIgnore]
        public string Bitmapheader
        {
            get
            {
                return _bitmapheader;
            }
        }

        [XmlIgnore]
        public string ImageBase64Data
        {
            get
            {
                return _base64data;
            }
        }

        /// <summary>
        /// Serialised as header and base64 data joined by one comma, e.g.
        /// "data:image/png;base64,AAAA" splits into "data:image/png;base64" and "AAAA". Text with
        /// no comma or several commas clears both parts. In every case children are notified and
        /// the change bubbles before the image properties are raised.
        /// </summary>
        [XmlAttribute("imagedata")]
        public string ImageData
        {
            get
            {
                if (string.IsNullOrEmpty(_bitmapheader))
                {
                    return null;
                }

                if (string.IsNullOrEmpty(_base64data))
                { return null; }

                return _bitmapheader + "," + _base64data;
            }
            set
            {
                if (value != null)
                {
                    string[] cs = value.Split(',');
                    if (cs.Length == 2)
                    {
                        _bitmapheader = cs[0];
                        _base64data = cs[1];
                    }
                    else
                    {
                        _bitmapheader = null;
                        _base64data = null;
                    }
                }
                else
                {
                    _bitmapheader = null;
                    _base64data = null;
                }

                NotifyChildrenAndDirtyBubble("ImageData");
                RaisePropertyChanged("ImageData");
                RaisePropertyChanged("BitmapBytes");
                RaisePropertyChanged("HasLocalImage");
            }
        }

        public bool ShouldSerializeImageData()
        {
            if (string.IsNullOrEmpty(_bitmapheader))
            {
                return false;
            }

            if (string.IsNullOrEmpty(_base64data))
            { return false; }

            return true;
        }


        [XmlIgnore]
        public List<string> PngBase64Datas
        {
            get;
            set;
        }

        /// <summary>
        /// XmlText maps the element's text content here. Empty local text inherits the parent's.
        /// Before storing, runs of whitespace other than line breaks collapse to one space: "a \t
        /// b\n  c" becomes "a b\n c".
        /// </summary>
        [XmlText]
        public virtual string Text
        {
            get
            {
                if (!String.IsNullOrEmpty(_text))
                {
                    return _text;
                }
                return _parent?.Text;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    value = Regex.Replace(value, @"[^\S\r\n]+", " ");
                }

                SetValue(ref _text, value, PropId.Text);
            }
        }

        /// <summary>
        /// Text equal to the parent's local text is not written; loading would inherit the same
        /// value.
        /// </summary>
        public bool ShouldSerializeText()
        {
            if (_parent?._text == this._text) { return false; }
            return !string.IsNullOrEmpty(_text);
        }

        [XmlAttribute("comment")]
        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                SetValue(ref _comment, value, PropId.Comment);
            }
        }

        public bool ShouldSerializeComment()
        {
            return !string.IsNullOrEmpty(_comment);
        }

        /// <summary>
        /// Identity in the base; the non-nullable decimal SetValue calls it when the rule sets
        /// UseClampValue, so subclasses can bound Value.
        /// </summary>
        public virtual decimal ClampValue(decimal inval)
        {
            return inval;
        }

        /// <summary>
        /// Non-nullable and never inherited; a zero value is not written, as ShouldSerializeValue
        /// checks.
        /// </summary>
        [XmlAttribute("value")]
        public decimal Value
        {
            get
            {
                return _value;
            }
            set
            {
                SetValue(ref _value, value, PropId.Value);
            }
        }

        /// <summary>
        /// The first LcAttributes among the direct children, or null.
        /// </summary>
        [XmlIgnore]
        public LcAttributes Attributes
        {
            get
            {
                var ret = Children.Where(c => c is LcAttributes);
                if (!ret.Any())
                {
                    return null;
                }
                return ret.First() as LcAttributes;
            }
           
        }

        public bool ShouldSerializeValue()
        {
            if (_value == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Inherited like the other values; writes pass through the Year rule.
        /// </summary>
        [XmlIgnore]
        public virtual int? Year
        {
            get
            {
                if (_year != null) { return _year; }
                else
                {
                    if (_parent != null)
                    {
                        return _parent?.Year;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            set
            {
                SetValue(ref _year, value, PropId.Year);
            }
        }
        
        /// <summary>
        /// Writes only the local year; loading uses Convert.ToInt32 in invariant culture, which
        /// throws on text that is not an integer.
        /// </summary>
        [XmlAttribute("year")]
        public string YearAsText
        {

            get
            {
                return _year == null
                    ? null
                    : Convert.ToString(Year, CultureInfo.InvariantCulture);

            }

            set {
                Year = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
        }

        public bool ShouldSerializeYear()
        {
            if (_year == 0)
            {
                return false;
            }
            return true;
        }

        [XmlAttribute("refuuid")]
        public string RefUUID
        { get; set; }

        [XmlIgnore]
        public Guid UUID
        {
            get { return _uuid; }
            set { _uuid = value; }
        }

        /// <summary>
        /// Guid.Empty is written as no attribute, and an empty attribute loads as Guid.Empty; other
        /// text must be a valid GUID format or the Guid constructor throws FormatException.
        /// </summary>
        [XmlAttribute("uuid")]
        public string UUIDAsText
        {
            get
            {
                return !UUID.Equals(Guid.Empty)
                    ? UUID.ToString()
                    : null;
            }
            set
            {
                UUID = string.IsNullOrEmpty(value)
                    ? default(Guid)
                    : new Guid(value);
            }
        }

        public bool ShouldSerializeUUIDAsText()
        {
            return true;
        }

        /// <summary>
        /// Assigns a new random GUID on the first call only; later calls return the same identity.
        /// </summary>
        public Guid EnsureIdentity()
        {
            if (_uuid == Guid.Empty)
            { _uuid = Guid.NewGuid(); }
            return _uuid;
        }

        /// <summary>
        /// Inherited when the local value is empty. Setting raises Color and then runs
        /// ParentPropertyChanged on this node, which pushes Color through the whole subtree and
        /// bubbles once from here.
        /// </summary>
        [XmlAttribute("color")]
        public virtual string Color
        {
            get
            {
                if (string.IsNullOrEmpty(_color))
                {
                    return _parent?.Color;
                }
                return _color;
            }
            set {
                _color = value;
                RaisePropertyChanged("Color");
                ParentPropertyChanged("Color");
            }
        }
        
        [XmlIgnore]
        public bool ColorIsInherited
        {
            get { return (string.IsNullOrEmpty(_color)); }
        }

        /// <summary>
        /// Colours equal to the parent's local colour are not written.
        /// </summary>
        public bool ShouldSerializeColor()
        {
            if (_parent?._color == this._color) { return false; }
            return !string.IsNullOrEmpty(_color);
        }

        /// <summary>
        /// Resolves the inherited NamesSystemName among the project's systems and needs a project
        /// whenever a name is set. The NamesSystemName, LabelsSystemName, PrimarySystemName and
        /// SecondarySystemName setters store directly without SetValue or a raised change;
        /// MaterialsSystemName raises its own change.
        /// </summary>
        [XmlIgnore]
        public LcSystem NamesSystem
        {
            get
            {
                if (string.IsNullOrEmpty(NamesSystemName)) { return null; }
                return (LcSystem) Project.Systems.GetChildByName(NamesSystemName);
            }
        }

        [XmlAttribute("namessystem")]
        public virtual string NamesSystemName
        {
            get
            {
                if (!string.IsNullOrEmpty(_namessystemname))
                {
                    return _namessystemname;
                }
                return _parent?.NamesSystemName;
            }
            set
            {
                _namessystemname = value;

            }
        }

        [XmlIgnore]
        public bool NamesSystemNameIsInherited
        {
            get
            {
                return (!string.IsNullOrEmpty(_namessystemname));
            }
        }

        public bool ShouldSerializeNamesSystemName()
        {
            if (_parent?._namessystemname == this._namessystemname) { return false; }
            return !string.IsNullOrEmpty(_namessystemname);
        }

        [XmlIgnore]
        public LcSystem LabelsSystem
        {
            get
            {
                if (string.IsNullOrEmpty(LabelsSystemName)) { return null; }
                return (LcSystem) Project.Systems.GetChildByName(LabelsSystemName);
            }
        }

        [XmlAttribute("labelssystem")]
        public virtual string LabelsSystemName
        {
            get
            {
                if (!string.IsNullOrEmpty(_labelssystemname))
                {
                    return _labelssystemname;
                }
                return _parent?.LabelsSystemName;
            }
            set
            {
                _labelssystemname = value;
            }
        }

        [XmlIgnore]
        public bool LabelsSystemLabelIsInherited
        {
            get
            {
                return (!string.IsNullOrEmpty(_labelssystemname));
            }
        }

        /// <summary>
        /// Compares with the parent's effective name, so a name already inherited from any ancestor
        /// is not repeated.
        /// </summary>
        public bool ShouldSerializeLabelsSystemName()
        {
            if (_parent?.LabelsSystemName == this._labelssystemname) { return false; }
            return !string.IsNullOrEmpty(_labelssystemname);
        }




        [XmlIgnore]
        public LcSystem PrimarySystem
        {
            get
            {
                if (string.IsNullOrEmpty(PrimarySystemName)) { return null; }
                return (LcSystem) Project.Systems.GetChildByName(PrimarySystemName);

            }
        }

        [XmlAttribute("primarysystem")]
        public virtual string PrimarySystemName
        {
            get
            {
                if (!string.IsNullOrEmpty(_primarysystemname))
                {
                    return _primarysystemname;
                }
                return _parent?.PrimarySystemName;
            }
            set {
                _primarysystemname = value;
            }
        }

        [XmlIgnore]
        public bool PrimarySystemNameIsInherited
        {
            get
            {
                return (!string.IsNullOrEmpty(_primarysystemname));
            }
        }

        public bool ShouldSerializePrimarySystemName()
        {
            if (_parent?._primarysystemname == this._primarysystemname) { return false; }
            return !string.IsNullOrEmpty(_primarysystemname);
        }

        /// <summary>
        /// An inherited primary system name counts as well.
        /// </summary>
        [XmlIgnore]
        public bool HasPrimarySystem
        {
            get { return !string.IsNullOrEmpty(PrimarySystemName); }
        }



        [XmlIgnore]
        public LcSystem SecondarySystem
        {
            get
            {
                if (string.IsNullOrEmpty(SecondarySystemName)) { return null; }
                return (LcSystem) Project.Systems.GetChildByName(SecondarySystemName);
            }
        }

        [XmlAttribute("secondarysystem")]
        public virtual string SecondarySystemName
        {
            get
            {
                if (!string.IsNullOrEmpty(_secondarysystemname))
                {
                    return _secondarysystemname;
                }
                return _parent?.SecondarySystemName;
            }
            set {
                _secondarysystemname = value;
            }
        }

        [XmlIgnore]
        public bool SecondarySystemNameIsInherited
        {
            get
            {
                return (!string.IsNullOrEmpty(_secondarysystemname));
            }
        }

        public bool ShouldSerializeSecondarySystemName()
        {
            if (_parent?._secondarysystemname == this._secondarysystemname) { return false; }
            return !string.IsNullOrEmpty(_secondarysystemname);
        }

        [XmlIgnore]
        public bool HasSecondarySystem
        {
            // An inherited secondary system name counts as well.
            get { return !string.IsNullOrEmpty(SecondarySystemName); }

        }


        [XmlIgnore]
        public LcSystem MaterialsSystem
        {
            get
            {
                if (string.IsNullOrEmpty(MaterialsSystemName)) { return null; }
                return (LcSystem) Project.Systems.GetChildByName(MaterialsSystemName);
            }
        }

        [XmlAttribute("materialssystem")]
        public virtual string MaterialsSystemName
        {
            get
            {
                if (!string.IsNullOrEmpty(_materialssystemname))
                {
                    return _materialssystemname;
                }
                return _parent?.MaterialsSystemName;
            }
            set
            {
                _materialssystemname = value;
                RaisePropertyChanged("MaterialsSystemName");
            }
        }

        [XmlIgnore]
        public bool MaterialsSystemNameIsInherited
        {
            get
            {
                return (!string.IsNullOrEmpty(_materialssystemname));
            }
        }

        public bool ShouldSerializeMaterialsSystemName()
        {
            if (_parent?._materialssystemname == this._materialssystemname) { return false; }
            return !string.IsNullOrEmpty(_materialssystemname);
        }

        /// <summary>
        /// The local name followed by the effective material and task, each preceded by a space
        /// when present. Because Task falls back to CostType, a node named "Wall" with material
        /// "brick", no task and cost type "maintain" gives "Wall brick maintain". FindBySearchText
        /// matches against this.
        /// </summary>
        [XmlIgnore]
        public string CompositeName
        {
            get
            {
                string s = _name;
                if (!string.IsNullOrEmpty(Material))
                {
                    s = s + " " + Material;
                }
                if (!string.IsNullOrEmpty(Task))
                {
                    s = s + " " + Task;
                }
                return s;
            }
        }

        /// <summary>
        /// Inherited when the local value is empty; writes pass through the Material rule.
        /// </summary>
        [XmlAttribute("material")]
        public virtual string Material
        {
            get
            {
                if (!string.IsNullOrEmpty(_material))
                {
                    return _material;
                }
                return _parent?.Material;
            }
            set
            {
                SetValue(ref _material, value, PropId.Material);


            }
        }

        [XmlIgnore]
        public bool MaterialIsInherited
        {
            get { return (string.IsNullOrEmpty(_material)); }
        }

        public bool ShouldSerializeMaterial()
        {
            if (_parent?._material == this._material) { return false; }
            return !string.IsNullOrEmpty(_material);
        }

        /// <summary>
        /// The locally stored project wins; otherwise the parent is asked, so the project is found
        /// by walking up until some ancestor has one. SetParent and CopyVals fill the local field.
        /// </summary>
        [XmlIgnore]
        public virtual LcProject Project
        {
            get
            {
                if (_project != null)
                {
                    return _project;
                }
                return _parent?.Project;
            }
            set { _project = value; }
        }

        /// <summary>
        /// Falls back directly to the project's own field, skipping the ancestors in between.
        /// </summary>
        [XmlAttribute("languagecode")]
        public virtual string LanguageCode
        {
            get
            {
                if (!string.IsNullOrEmpty(_languagecode))
                {
                    return _languagecode;
                }

                return Project?._languagecode;
            }
            set { _languagecode = value;
                RaisePropertyChanged("LanguageCode");
            }
        }

        public bool ShouldSerializeLanguageCode()
        {
            if (this.Parent?._languagecode == this._languagecode) { return false; }
            return !string.IsNullOrEmpty(_languagecode);
        }

        /// <summary>
        /// Inherited when empty; GetFirstChildByType and CompatibleUnits compare against this
        /// effective value.
        /// </summary>
        [XmlAttribute("type")]
        public virtual string Type
        {
            get
            {
                if (!string.IsNullOrEmpty(_type))
                {
                    return _type;
                }
                return _parent?.Type;
            }
            set
            {
                SetValue(ref _type, value, PropId.Type);
            }
        }

        [XmlIgnore]
        public bool TypeIsInherited
        {
            get { return (!string.IsNullOrEmpty(_type)); }
        }

        public virtual bool ShouldSerializeType()
        {
            if (_parent?._type == this._type) { return false; }
            return !string.IsNullOrEmpty(_type);
        }

        /// <summary>
        /// Inherited when empty; UpdateVersionsFromSources overwrites it from matching source rows.
        /// </summary>
        [XmlAttribute("units")]
        public virtual string Units
        {
            get
            {
                if (!string.IsNullOrEmpty(_units))
                {
                    return _units;
                }
                return _parent?.Units;
            }
            set
            {
                SetValue(ref _units, value, PropId.Units);
            }
        }

        [XmlIgnore]
        public bool UnitsIsInherited
        {
            get { return (!string.IsNullOrEmpty(_units)); }

        }

        public bool ShouldSerializeUnits()
        {
            if (_parent?._units == this._units) { return false; }
            return !string.IsNullOrEmpty(_units);
        }

        /// <summary>
        /// Looks up the effective Indexdevelopment among the project's development set names
        /// (pre-order, exact name) and returns that entry's label; null at any missing step.
        /// </summary>
        [XmlIgnore]
        public string IndexdevelopmentLabel
        {
            get
            {
                return Project?.DevelopmentSetNames?.GetDecendantByName(Indexdevelopment)?.Label;
            }
        }

        [XmlAttribute("indexdevelopment")]
        public virtual string Indexdevelopment
        {
            get
            {
                if (!string.IsNullOrEmpty(_indexdevelopment))
                {
                    return _indexdevelopment;
                }
                return _parent?.Indexdevelopment;
            }
            set {
                SetValue(ref _indexdevelopment, value, PropId.Indexdevelopment);
            }
        }

        /// <summary>
        /// Finds the project's development set named like the effective DevelopmentSet (the last
        /// match wins, since the loop does not stop), then its development named like
        /// Indexdevelopment, and returns the Value of that development's first child as a rate.
        /// Null when the project, set, development or rate is missing.
        /// </summary>
        public decimal? IndexdevelopmentInPercents()
        {
            if (Project == null) { return null; }
            LcDevelopmentSet devSet = null;
            foreach (LcDevelopmentSet set in Project.DevelopmentSets.Children)
            {
                if (set.Name == DevelopmentSet)
                {
                    devSet = set;
                }
            }

            if (devSet == null) { return null; }

            foreach (LcDevelopment child in devSet.Children)
            {
                if (child.Name == Indexdevelopment)
                {
                    var value = (LcRate)child.Children.FirstOrDefault();
                    if (value != null)
                    {
                        return value.Value;
                    }
                }
            }

            return null;
        }

        [XmlIgnore]
        public bool IndexdevelopmentIsInherited
        {
            get { return (string.IsNullOrEmpty(_indexdevelopment)); }
        }

        public bool ShouldSerializeIndexdevelopment()
        {
            if (string.IsNullOrEmpty(_indexdevelopment)) //since development is inherited there will be no or wrong development in sources intended for costdatasummary
            {
                return false;
            }
            if (_parent?.Indexdevelopment == this._indexdevelopment) { return false; } //in that case it can be good to brake inheritance
            return true;
        }

        /// <summary>
        /// Stored in XML under the attribute name "buildingtype" and inherited when empty;
        /// SummCalculatations skips "maintain" lines while it is non-empty.
        /// </summary>
        [XmlAttribute("buildingtype")]
        public virtual string MaintenanceCalculationType //renamed from _buildingtype to maintenancecalculationtype, property still saved as buildingtype
        {
            get
            {
                if (!string.IsNullOrEmpty(_maintenancecalculationtype))
                {
                    return _maintenancecalculationtype;
                }
                return _parent?.MaintenanceCalculationType;
            }
            set
            {
                SetValue(ref _maintenancecalculationtype, value, PropId.MaintenanceCalculationType);
            }
        }

        [XmlIgnore]
        public bool MaintenanceCalculationTypeIsInherited
        {
            get { return (string.IsNullOrEmpty(_maintenancecalculationtype)); }
        }

        public bool ShouldSerializeBuildingtype()
        {
            if (string.IsNullOrEmpty(_maintenancecalculationtype)) //since development is inherited there will be no or wrong development in sources intended for costdatasummary
            {
                return false;
            }
            if (_parent?.MaintenanceCalculationType == this._maintenancecalculationtype) { return false; } //in that case it can be good to brake inheritance
            return true;
        }

        /// <summary>
        /// Delegates so both method names give the same answer.
        /// </summary>
        public bool ShouldSerializeMaintenanceCalculationType()
        {
            return ShouldSerializeBuildingtype();
        }

        [XmlIgnore]
        public string ImpactDevelopmentLabel
        {
            get
            {
                return Project?.ImpactDevelopmentNames?.GetDecendantByName(ImpactDevelopment)?.Label;
            }
        }

        [XmlAttribute("impactdevelopment")]
        public virtual string ImpactDevelopment
        {
            get
            {
                if (!string.IsNullOrEmpty(_impactdevelopment))
                {
                    return _impactdevelopment;
                }
                return _parent?.ImpactDevelopment;
            }
            set
            {
                SetValue(ref _impactdevelopment, value, PropId.ImpactDevelopment);
            }
        }

        [XmlIgnore]
        public bool ImpactDevelopmentIsInherited
        {
            get { return (string.IsNullOrEmpty(_impactdevelopment)); }
        }

        public bool ShouldSerializeImpactDevelopment()
        {
            if (_parent?.ImpactDevelopment == this._impactdevelopment) { return false; }
            return !string.IsNullOrEmpty(_impactdevelopment);
        }

        /// <summary>
        /// Falls back to CostType instead of the parent's task, so tasks are not inherited down the
        /// tree.
        /// </summary>
        [XmlAttribute("task")]
        public virtual string Task
        {
            get
            {
                if (!string.IsNullOrEmpty(_task))
                {
                    return _task;
                }
                return CostType;
            }
            set {
                SetValue(ref _task, value, PropId.Task);
            }
        }

        [XmlIgnore]
        public bool TaskIsInherited
        {
            get { return (string.IsNullOrEmpty(_task)); }
        }

        public bool ShouldSerializeTask()
        {
            if (_parent?._task == this._task) { return false; }
            return !string.IsNullOrEmpty(_task);
        }

        /// <summary>
        /// Inherited when empty; PurgeDevelopmentSet clears the local value when its set is
        /// deleted.
        /// </summary>
        [XmlAttribute("developmentset")]
        public string DevelopmentSet
        {
            get
            {
                if (!string.IsNullOrEmpty(_developmentset))
                {
                    return _developmentset;
                }
                return _parent?.DevelopmentSet;
            }
            set {
                SetValue(ref _developmentset, value, PropId.DevelopmentSet);
            }
        }

        [XmlIgnore]
        public bool DevelopmentSetIsInherited
        {
            get { return (!string.IsNullOrEmpty(_developmentset)); }
        }

        public bool ShouldSerializeDevelopmentSet()
        {
            return !string.IsNullOrEmpty(_developmentset);
        }

        /// <summary>
        /// Inherited when no local value is stored; writes pass through the Lifetime rule.
        /// </summary>
        [XmlIgnore]
        public virtual int? Lifetime
        {
            get
            {
                if (_lifetime != null) { return _lifetime; }
                return _parent?.Lifetime;
            }
            set
            {
                SetValue(ref _lifetime, value, PropId.Lifetime);
            }
        }

        [XmlAttribute("lifetime")]
        public string LifetimeAsText
        {
            get
            {
                return _lifetime == null
                    ? null
                    : Convert.ToString(Lifetime, CultureInfo.InvariantCulture);
            }

            set {
                Lifetime = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool LifetimeIsInherited
        {
            get { return (_lifetime == null); }
        }

        /// <summary>
        /// Returns 3 when inherited with a value, 2 when stored locally while the parent also has
        /// one, 1 when stored locally with no parent value, 0 when there is no value anywhere.
        /// Example: parent 30 and no local value gives 3; local 40 under that parent gives 2.
        /// </summary>
        [XmlIgnore]
        public int LifetimeSource
        {
            get
            {
                if ((_lifetime == null) && (Lifetime != null))
                {
                    return 3;
                }
                if ((_lifetime != null) && (_parent?.Lifetime != null))
                {
                    return 2;
                }
                if (_lifetime != _parent?.Lifetime)
                {
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// An IsEditable that is unset on this node and every ancestor reads as false.
        /// </summary>
        [XmlIgnore]
        public bool IsEditableAsBool
        {
            get {
                if (IsEditable != null)
                {
                    return (bool)IsEditable;
                }
                return false;
            }
        }

        [XmlIgnore]
        public bool? IsEditable
        {
            get
            {
                if (_iseditable != null)
                {
                    return _iseditable;
                }
                return _parent?.IsEditable;
            }
            set {
                SetValue(ref _iseditable, value, PropId.IsEditable);
            }
        }

        /// <summary>
        /// Convert.ToString writes "True" or "False", and Convert.ToBoolean accepts either case
        /// when loading.
        /// </summary>
        [XmlAttribute("iseditable")]
        public string IsEditableAsText
        {
            get
            {
                return _iseditable == null
                    ? null
                    : Convert.ToString(IsEditable, CultureInfo.InvariantCulture);

            }

            set {
                IsEditable = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool IsEditableIsInherited
        {
            get { return (_iseditable == null); }
            set { }
        }

        /// <summary>
        /// Inherited when no local value is stored.
        /// </summary>
        [XmlIgnore]
        public decimal? GrossFloorArea
        {
            get
            {
                if (_grossfloorarea != null) { return _grossfloorarea; }
                return _parent?.GrossFloorArea;
            }
            set {
                SetValue(ref _grossfloorarea, value, PropId.GrossFloorArea);
            }
        }

        [XmlAttribute("grossfloorarea")]
        public string GrossFloorAreaAsText
        {
            get
            {
                return _grossfloorarea == null
                    ? null
                    : Convert.ToString(GrossFloorArea, CultureInfo.InvariantCulture);
            }

            set
            {
                GrossFloorArea = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool GrossFloorAreaIsInherited
        {
            get { return (_grossfloorarea == null); }
            set { }
        }


        /// <summary>
        /// A locally stored amount is returned as is, without factors; otherwise the effective
        /// Amount is multiplied by the product of amount factors up the chain. Example: parent
        /// Amount 10 with factor 2, this node with factor 1.5 and no amount gives 10 × 3 = 30. The
        /// setter stores a plain local Amount.
        /// </summary>
        [XmlIgnore]
        public virtual decimal? FactoredAmount
        {
            get
            {
                if (_amount != null)
                {
                    return _amount;
                }
                decimal? am = Amount;
                decimal? af1 = ComputedAmountFactor;
                if (am == null || af1 == null)
                {
                    return null;
                }
                return am.GetValueOrDefault() * af1.GetValueOrDefault();
            }
            set { Amount = value; }
        }


        /// <summary>
        /// Inherited when no local value is stored; writes pass through the Amount rule.
        /// </summary>
        [XmlIgnore]
        public virtual decimal? Amount
        {
            get
            {
                if (_amount != null) { return _amount; }
                return _parent?.Amount;
            }
            set
            {
                SetValue(ref _amount, value, PropId.Amount);
            }
        }

        [XmlAttribute("amount")]
        public string AmountAsText
        {

            get
            {
                return _amount == null
                    ? null
                    : Convert.ToString(Amount, CultureInfo.InvariantCulture);
            }
            set
            {
                Amount = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool AmountIsInherited
        {
            get { return (_amount == null); }
            set { }
        }

        /// <summary>
        /// Inherited when no local value is stored; writes pass through the Unitprice rule.
        /// </summary>
        [XmlIgnore]
        public decimal? Unitprice
        {
            get
            {
                if (_unitprice != null)
                {
                    return _unitprice;
                }
                return _parent?.Unitprice;
            }
            set
            {
                SetValue(ref _unitprice, value, PropId.Unitprice);
            }
        }


        [XmlAttribute("unitprice")]
        public string UnitpriceAsText
        {
            get
            {
                return _unitprice == null
                    ? null
                    : Convert.ToString(Unitprice, CultureInfo.InvariantCulture);

            }

            set {
                Unitprice = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool UnitpriceIsInherited
        {
            get { return (_unitprice == null); }
        }


        [XmlIgnore]
        public bool UnitpriceIsInheritedAndHasValue
        {
            get { if ((_unitprice == null) && (Unitprice != null)) { return true; } return false; }
        }

        /// <summary>
        /// Same scheme as LifetimeSource: 3 inherited with a value, 2 local with a parent value, 1
        /// local without one, 0 no value.
        /// </summary>
        [XmlIgnore]
        public int UnitpriceSource
        {
            get
            {
                if ((_unitprice == null) && (Unitprice != null))
                {
                    return 3;
                }
                if ((_unitprice != null) && (_parent?.Unitprice != null))
                {
                    return 2;
                }
                if (_unitprice != _parent?.Unitprice)
                {
                    return 1;
                }
                return 0;
            }
        }

        [XmlIgnore]
        public bool UnitpriceIsInheritedAndHasValueOrGwpIsInheritedAndHasValue //This is a hack to not break compatibility with XML
        {
            get {
                if ((_unitprice == null) && (Unitprice != null)) { return true; }

                foreach (LcNode flatnode in Flats)
                {
                    if ((flatnode._gwp == null) && (flatnode.GWP != null)) { return true; }
                }

                return false;
            }
        }

        /// <summary>
        /// Inherited when no local value is stored; UpdateVersionsFromSources copies it where the
        /// wrapped child reports a local maintenance value.
        /// </summary>
        [XmlIgnore]
        public decimal? Maintenance
        {
            get
            {
                if (_maintenance != null)
                {
                    return _maintenance;
                }
                return _parent?.Maintenance;
            }
            set
            {
                SetValue(ref _maintenance, value, PropId.Maintenance);
            }
        }

        [XmlAttribute("maintenance")]
        public string MaintenanceAsText
        {
            get
            {
                return _maintenance == null
                    ? null
                    : Convert.ToString(Maintenance, CultureInfo.InvariantCulture);
            }
            set
            {
                Maintenance = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool MaintenanceIsInherited
        {
            get { return (_maintenance == null); }
        }

        /// <summary>
        /// Not written when equal to the parent's effective value.
        /// </summary>
        public bool ShouldSerializeMaintenanceAsText()
        {
            if (_parent?.Maintenance == _maintenance) { return false; }
            return _maintenance != null;
        }

        [XmlIgnore]
        public bool HasLocalMaintenance
        {
            get { return _haslocalmaintenance; }
        }

        /// <summary>
        /// Inherited when no local value is stored.
        /// </summary>
        [XmlIgnore]
        public virtual decimal? Restore
        {
            get
            {
                if (_restore != null)
                {
                    return _restore;
                }
                return _parent?.Restore;
            }
            set
            {
                SetValue(ref _restore, value, PropId.Restore);
            }
        }

        [XmlAttribute("restore")]
        public string RestoreAsText
        {
            get
            {
                return _restore == null
                    ? null
                    : Convert.ToString(Restore, CultureInfo.InvariantCulture);
            }

            set {
                Restore = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool RestoreIsInherited
        {
            get { return (_restore == null); }
        }

        public bool ShouldSerializeRestoreAsText()
        {
            if (_parent?.Restore == _restore) { return false; }
            return _restore != null;
        }

        [XmlIgnore]
        public bool HasLocalRestore
        {
            get { return _haslocalrestore; }
        }

        /// <summary>
        /// Unset factors count as 1 and the root contributes 1. Example: own factor 1.5 under a
        /// parent with 2 under a root with none gives 3.
        /// </summary>
        [XmlIgnore]
        public virtual decimal? ComputedAmountFactor //this returns the amountfactor multiplied with the potentiallly inherited amountfactor
        {
            get
            {
                var thisAmountFactor = this._amountfactor ?? 1;
                var parentComputedAmountFactor = this._parent != null ? this._parent.ComputedAmountFactor : 1;
                return thisAmountFactor * parentComputedAmountFactor;
            }
        }

        /// <summary>
        /// Never null in the base, so the root reports 1 when nothing is set.
        /// </summary>
        [XmlIgnore]
        public virtual decimal? AmountFactor //this returns he locally set amountfactor else the inherited value, else 1
        {
            get
            {
                if (_amountfactor != null) { return _amountfactor; }
                if (_parent?.AmountFactor == null){return 1;}
                return _parent?.AmountFactor;
            }
            set
            {
                SetValue(ref _amountfactor, value, PropId.AmountFactor);
            }
        }

        [XmlAttribute("amountfactor")]
        public string AmountFactorAsText
        {
            get
            {
                return _amountfactor == null
                    ? null
                    : Convert.ToString(AmountFactor, CultureInfo.InvariantCulture);

            }
            set {
                AmountFactor = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool AmountFactorIsInherited
        {
            get { return (_amountfactor == null); }
        }

        public bool ShouldSerializeAmountFactorAsText()
        {
            if (_parent?.AmountFactor == _amountfactor) { return false; }
            return _amountfactor != null;
        }

        /// <summary>
        /// Expresses the local occurrence cost as a percentage of Amount × Unitprice. Example:
        /// occurrence cost 50, Amount 10, Unitprice 20 gives 50 × 100 / 200 = 25. Without a local
        /// occurrence cost, or with a missing or zero amount or price, the stored Percentage is
        /// returned instead, which also avoids dividing by zero. The setter writes Percentage.
        /// </summary>
        [XmlIgnore]
        public virtual decimal? CalulatedPercentage
        {
            get
            {
                if (OccurrenceCostIsInherited)
                {
                    return Percentage;
                }
                if ((Amount == null) || (Unitprice == null) || (Amount == 0) || (Unitprice == 0))
                {
                    return Percentage;
                }
                return (OccurrenceCost * 100) / (Amount * Unitprice);
            }
            set { Percentage = value; }
        }


        /// <summary>
        /// Returns 3 when both percentage and occurrence cost are inherited, 2 when either is
        /// local.
        /// </summary>
        [XmlIgnore]
        public int CalulatedPercentageSource
        {
            get
            {
                if (PercentageIsInherited && OccurrenceCostIsInherited)
                {
                    return 3;
                }
                if (!PercentageIsInherited || (!(OccurrenceCostIsInherited)))
                {
                    return 2;
                }
                return 0;
            }
        }

        /// <summary>
        /// Takes the smaller of the two source codes.
        /// </summary>
        [XmlIgnore]
        public int PrecentageAndOccurrenceCostSource
        {
            get
            {
                return Math.Min(CalulatedPercentageSource, OccurrenceCostSource);
            }
        }

        [XmlAttribute("percentage")]
        public string PercentageAsText
        {
            get
            {
                return _percentage == null
                    ? null
                    : Convert.ToString(Percentage, CultureInfo.InvariantCulture);
            }
            set
            {
                Percentage = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Stored locally only, never inherited; ShouldSerializePercentageAsText returns false in
        /// the base, so subclasses decide whether it is written.
        /// </summary>
        [XmlIgnore]
        public virtual decimal? Percentage
        {
            get { return _percentage; }
            set
            {
                _percentage = value;
                RaisePropertyChanged("Percentage");
            }
        }

        public virtual bool ShouldSerializePercentageAsText()
        {
            return false;
        }

        [XmlIgnore]
        public virtual bool PercentageIsInherited
        {
            get { return false; }
        }

        [XmlIgnore]
        public virtual bool OccurrenceCostAndPercentIsInherited
        {
            get { return PercentageIsInherited && OccurrenceCostIsInherited; }
        }

        /// <summary>
        /// The base getter returns only the local value; subclasses may override it.
        /// </summary>
        [XmlIgnore]
        public virtual decimal? OccurrenceCost
        {
            get { return _occurrencecost; }

            set
            {
                SetValue(ref _occurrencecost, value, PropId.OccurrenceCost);
            }
        }

        [XmlAttribute("occurrencecost")]
        public string OccurrenceCostAsText
        {

            get
            {
                return _occurrencecost == null
                    ? null
                    : Convert.ToString(OccurrenceCost, CultureInfo.InvariantCulture);

            }

            set
            {
                OccurrenceCost = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }

        }


        [XmlIgnore]
        public virtual bool OccurrenceCostIsInherited
        {
            get { return (_occurrencecost == null); }
        }

        [XmlIgnore]
        public bool PercentageAndOccurrenceCostIsInherited
        {
            get { return OccurrenceCostIsInherited && PercentageIsInherited; }
        }

        /// <summary>
        /// Returns 3 when no local value is stored but OccurrenceCost still yields one, 2 when a
        /// local value exists alongside both Amount and Unitprice, 1 when the local value differs
        /// from the parent's, else 0.
        /// </summary>
        [XmlIgnore]
        public int OccurrenceCostSource
        {
            get
            {
                if ((_occurrencecost == null) && (OccurrenceCost != null))
                {
                    return 3;
                }
                if (_occurrencecost != null)
                {
                    if ((Amount != null) && (Unitprice != null))
                    {
                        if ((Amount * Unitprice) != null)
                        {
                            return 2;
                        }
                    }
                }
                if (_occurrencecost != _parent?.OccurrenceCost)
                {
                    return 1;
                }
                return 0;
            }
        }

        public bool ShouldSerializeRestorecostAsText()
        {
            if (_parent?.OccurrenceCost == _occurrencecost) { return false; }
            return _occurrencecost != null;
        }

        /// <summary>
        /// A local value wins; otherwise Amount × Unitprice, and when either is null (lifted
        /// multiplication gives null) the parent's ManageCost.
        /// </summary>
        [XmlIgnore]
        public decimal? ManageCost
        {
            get
            {
                if (_managecost != null)
                {
                    return _managecost;
                }
                decimal? retval = Amount * Unitprice;
                if (retval != null)
                {
                    return retval;
                }
                return _parent?.ManageCost;
            }
            set
            {
                SetValue(ref _managecost, value, PropId.ManageCost);
            }
        }

        [XmlAttribute("managecost")]
        public string ManagecostAsText
        {
            get
            {
                return _managecost == null
                    ? null
                    : Convert.ToString(ManageCost, CultureInfo.InvariantCulture);
            }
            set {
                ManageCost = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool ManageCostIsInherited
        {
            get { return (_managecost == null); }
        }

        public bool ShouldSerializeManagecostAsText()
        {
            if (_parent?.ManageCost == _managecost) { return false; }
            return _managecost != null;
        }

        /// <summary>
        /// A local value is treated per occurrence and multiplied by Frequency, so it gives null
        /// when Frequency is unset. Example: local 100 with Frequency 4 gives 400. Otherwise
        /// Frequency × FactoredAmount × Unitprice, and if any part is null, the parent's
        /// CleaningCost.
        /// </summary>
        [XmlIgnore]
        public decimal? CleaningCost
        {
            get
            {
                if (_cleaningcost != null)
                {
                    return Frequency * _cleaningcost;
                }
                decimal? retval = Frequency * FactoredAmount * Unitprice;
                if (retval != null)
                {
                    return retval;
                }
                return _parent?.CleaningCost;
            }
            set
            {
                SetValue(ref _cleaningcost, value, PropId.CleaningCost);
            }
        }

        /// <summary>
        /// Writes the raw local field, not the Frequency-multiplied value, so saving and loading
        /// keeps the per-occurrence amount.
        /// </summary>
        [XmlAttribute("cleaningcost")]
        public string CleaningcostAsText
        {
            get
            {
                return _cleaningcost == null
                    ? null
                    : Convert.ToString(_cleaningcost, CultureInfo.InvariantCulture);
            }
            set {
                CleaningCost = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool CleaningCostIsInherited
        {
            get { return (_cleaningcost == null); }
        }

        public bool ShouldSerializeCleaningcostAsText()
        {
            if (_parent?.CleaningCost == _cleaningcost) { return false; }
            return _cleaningcost != null;
        }

        [XmlIgnore]
        public bool HasSupplycostValue
        {
            get { return (_supplycost != null); }
        }

        /// <summary>
        /// A local value wins; otherwise FactoredAmount × Unitprice, then the parent's SupplyCost.
        /// </summary>
        [XmlIgnore]
        public decimal? SupplyCost
        {
            get
            {
                if (_supplycost != null)
                {
                    return _supplycost;
                }
                decimal? retval = FactoredAmount * Unitprice;
                if (retval != null)
                {
                    return retval;
                }
                return _parent?.SupplyCost;
            }
            set
            {
                SetValue(ref _supplycost, value, PropId.SupplyCost);
            }
        }

        [XmlAttribute("supplycost")]
        public string SupplycostAsText
        {
            get
            {
                return _supplycost == null
                    ? null
                    : Convert.ToString(SupplyCost, CultureInfo.InvariantCulture);
            }
            set {
                SupplyCost = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
        }

        public bool ShouldSerializeSupplycostAsText()
        {
            if (_parent?.SupplyCost == _supplycost) { return false; }
            return _supplycost != null;
        }


        /// <summary>
        /// Stored locally only, never inherited.
        /// </summary>
        [XmlIgnore]
        public virtual bool? Mandatory
        {
            get
            {
                return _mandatory;
            }
            set
            {
                _mandatory = value;
                RaisePropertyChanged("Mandatory");
            }
        }

        /// <summary>
        /// Written in lower case; an empty attribute loads as false rather than null.
        /// ShouldSerializeMandatoryAsText writes it only when true.
        /// </summary>
        [XmlAttribute("mandatory")]
        public string MandatoryAsText
        {

            get
            {
                return _mandatory == null
                    ? null
                    : Convert.ToString(Mandatory, CultureInfo.InvariantCulture).ToLowerInvariant();
            }

            set {
                Mandatory = string.IsNullOrEmpty(value)
                    ? false
                    : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        public bool ShouldSerializeMandatoryAsText()
        {
            if (_mandatory == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The setter stores null when the value equals the parent's effective value, so the node
        /// keeps inheriting; at the root the parent value is null, so false and true are stored.
        /// </summary>
        [XmlIgnore]
        public virtual bool? Locked
        {
            get
            {
                if (_locked != null) { return _locked; }
                return _parent?.Locked;
            }
            set
            {
                _locked = (value != _parent?.Locked) ? value : null;
                RaisePropertyChanged("Locked");
            }
        }

        /// <summary>
        /// An empty attribute loads as false, which the setter may then turn into null when the
        /// parent is also false.
        /// </summary>
        [XmlAttribute("locked")]
        public string LockedAsText
        {
            get
            {
                return _locked == null
                    ? null
                    : Convert.ToString(Locked, CultureInfo.InvariantCulture).ToLowerInvariant();
            }

            set
            {
                Locked = string.IsNullOrEmpty(value)
                    ? false
                    : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }


        [XmlIgnore]
        public bool LockedIsInherited
        {
            get { return (_locked == null); }
        }

        /// <summary>
        /// Only a local true that differs from the parent's value is written.
        /// </summary>
        public bool ShouldSerializeLockedAsText()
        {
            if (_parent?.Locked == _locked) { return false; }
            return _locked == true;
        }

        /// <summary>
        /// Stored locally only. Excluded nodes are skipped by SumRecursive and SummCalculatations;
        /// setting bubbles from this node before raising the change.
        /// </summary>
        [XmlAttribute("exclude")]
        public virtual bool Exclude
        {
            get { return _exclude; }
            set
            {
                _exclude = value;
                Bubble(this);
                RaisePropertyChanged("Exclude");
            }
        }

        public bool ShouldSerializeExclude()
        {
            return _exclude == true;
        }

        /// <summary>
        /// Inverse view of Exclude; assigning it writes Exclude.
        /// </summary>
        [XmlIgnore]
        public bool Include
        {
            get { return !Exclude; }
            set { Exclude = !value; }
        }

        [XmlIgnore]
        public bool HasIncomeValue
        {
            get { return _income != null; }

        }

        /// <summary>
        /// A local value wins; otherwise Amount × Unitprice, then the parent's Income.
        /// </summary>
        [XmlIgnore]
        public decimal? Income
        {
            get
            {
                if (_income != null)
                {
                    return _income;
                }
                decimal? retval = Amount * Unitprice;
                if (retval != null)
                {
                    return retval;
                }
                return _parent?.Income;
            }
            set
            {
                SetValue(ref _income, value, PropId.Income);
            }
        }

        [XmlAttribute("income")]
        public string IncomeAsText
        {
            get
            {
                return _income == null
                    ? null
                    : Convert.ToString(Income, CultureInfo.InvariantCulture);
            }
            set
            {
                Income = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
        }

        public bool ShouldSerializeIncomeAsText()
        {
            if (_parent?.Income == _income)
            { return false; }
            return _income != null;
        }

        /// <summary>
        /// Inherited when no local value is stored; CleaningCost multiplies by it.
        /// </summary>
        [XmlIgnore]
        public virtual decimal? Frequency
        {
            get
            {
                if (_frequency != null) { return _frequency; }
                return _parent?.Frequency;
            }
            set
            {
                SetValue(ref _frequency, value, PropId.Frequency);
            }
        }

        [XmlAttribute("frequency")]
        public string FrequencyAsText
        {
            get
            {
                return _frequency == null
                    ? null
                    : Convert.ToString(Frequency, CultureInfo.InvariantCulture);
            }

            set {
                Frequency = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool FrequencyIsInherited
        {
            get { return (_frequency == null); }
        }

        public bool ShouldSerializeFrequencyAsText()
        {
            if (_parent?.Frequency == _frequency) { return false; }
            return _frequency != null;
        }

        /// <summary>
        /// The base has no interval and ignores assignments; subclasses override.
        /// </summary>
        [XmlIgnore]
        public virtual int? Interval
        {
            get { return null; }

            set { }
        }

        /// <summary>
        /// True when either interval flag is set for this class.
        /// </summary>
        public virtual bool HasLocalInterval
        {
            get { return _haslocalmaintenanceinterval || _haslocalrestoreinterval; }
        }

        [XmlIgnore]
        public virtual bool IntervalIsIrregular
        {
            get { return false; }
        }

        [XmlIgnore]
        public virtual bool IntervalIsInherited
        {
            get { return false; }
        }

        [XmlIgnore]
        public virtual int IntervalSource
        {
            get { return 0; }
        }

        /// <summary>
        /// Position in the parent's full child list, attribute nodes included, or 0 for a root; the
        /// list is copied with ToList on every read.
        /// </summary>
        [XmlIgnore]
        public int Index
        {
            get {
                if (Parent == null) {
                    return 0;
                }
                return Parent.Children.ToList().IndexOf(this); 
            }
        }
        /// <summary>
        /// Inherited when no local value is stored; the intervals are excluded from runtime
        /// serialization by their fields but written through the AsText attribute.
        /// </summary>
        [XmlIgnore]
        public virtual int? MaintenanceInterval
        {
            get
            {
                if (_maintenanceinterval != null)
                {
                    return _maintenanceinterval;
                }
                else
                {
                    if (_parent != null)
                    {
                        return _parent?.MaintenanceInterval;
                    }
                    return null;
                }
            }
            set
            {
                SetValue(ref _maintenanceinterval, value, PropId.MaintenanceInterval);
            }
        }

        [XmlAttribute("maintenanceinterval")]
        public string MaintenanceIntervalAsText
        {
            get
            {
                return _maintenanceinterval == null
                    ? null
                    : Convert.ToString(MaintenanceInterval, CultureInfo.InvariantCulture);
            }

            set {
                MaintenanceInterval = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public virtual bool MaintenanceIntervalIsInherited
        {
            get { return (_maintenanceinterval == null); }
        }

        /// <summary>
        /// Inherited like MaintenanceInterval, with its own rule and attribute.
        /// </summary>
        [XmlIgnore]
        public virtual int? RestoreInterval
        {
            get
            {
                if (_restoreinterval != null)
                {
                    return _restoreinterval;
                }
                else
                {
                    if (_parent != null)
                    {
                        return _parent?.RestoreInterval;
                    }
                    return null;
                }
            }
            set
            {
                SetValue(ref _restoreinterval, value, PropId.RestoreInterval);
            }
        }
        [XmlAttribute("restoreinterval")]
        public string RestoreIntervalAsText
        {
            get
            {
                return _restoreinterval == null
                    ? null
                    : Convert.ToString(RestoreInterval, CultureInfo.InvariantCulture);
            }

            set {
                RestoreInterval = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public virtual bool RestoreIntervalIsInherited
        {
            get { return (_restoreinterval == null); }
        }

        /// <summary>
        /// End minus Start plus the node's year offset; null when either end is missing. Example:
        /// End 30, Start 5, offset 0 gives 25.
        /// </summary>
        [XmlIgnore]
        public int? Duration
        {
            get
            {
                int? retval = (End - Start);
                return retval + _offsetyear;
            }
        }

        /// <summary>
        /// A local Start wins. Otherwise the parent's Start (0 when none) plus the year offset, or
        /// null when that exceeds the effective End. Example: parent Start 10 and offset 3 give 13,
        /// which becomes null if End is 12. With no End the computed value is returned.
        /// </summary>
        [XmlIgnore]
        public virtual int? Start
        {
            get
            {
                if (_start != null)
                {
                    return _start;
                }
                else
                {
                    int? retval = _offsetyear + (_parent?.Start).GetValueOrDefault();
                    if (retval > End)
                    {
                        return null;
                    }
                    return retval;
                }
            }
            set
            {
                SetValue(ref _start, value, PropId.Start);
            }
        }


        [XmlAttribute("start")]
        public string StartAsText
        {
            get
            {
                return _start == null
                    ? null
                    : Convert.ToString(Start, CultureInfo.InvariantCulture);
            }

            set {
                Start = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool StartIsInherited
        {
            get { return (_start == null); }
        }

        /// <summary>
        /// A Start equal to the parent's effective Start is not written.
        /// </summary>
        public virtual bool ShouldSerializeStartAsText()
        {
            if (Parent?.Start == _start) { return false; }
            return _start != null;
        }

        /// <summary>
        /// A local End wins; otherwise the parent's End, read through an LcRestore cast when the
        /// parent is one.
        /// </summary>
        [XmlIgnore]
        public virtual int? End
        {
            get
            {
                if (_end != null)
                {
                    return _end;
                }
                if ((_parent is LcRestore) && (_parent != null))
                {
                    return ((LcRestore)_parent).End;
                }
                return _parent?.End;
            }
            set
            {
                SetValue(ref _end, value, PropId.End);
            }
        }

        [XmlAttribute("end")]
        public string EndAsText
        {
            get
            {
                return _end == null
                    ? null
                    : Convert.ToString(End, CultureInfo.InvariantCulture);
            }

            set {
                End = string.IsNullOrEmpty(value)
                    ? null
                    : Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool EndIsInherited
        {
            get { return (_end == null); }
        }

        /// <summary>
        /// The base delegates to the parent; subclasses supply the count.
        /// </summary>
        [XmlIgnore]
        public virtual int? OccurrenceCount
        {
            get
            {
                return _parent?.OccurrenceCount;
            }
        }

        /// <summary>
        /// A node that has its own list recalculates it through CalulateEventYears before returning
        /// it; otherwise the parent's list is returned.
        /// </summary>
        [XmlIgnore]
        public List<int> EventYears
        {
            get
            {
                if (_eventyears != null) { CalulateEventYears(); return _eventyears; }
                return _parent?.EventYears;
            }
        }

        /// <summary>
        /// Base implementation leaves the list unchanged; subclasses fill it.
        /// </summary>
        public virtual void CalulateEventYears()
        {
        }
    }
}
