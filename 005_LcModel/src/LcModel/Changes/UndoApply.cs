/*
 * Turns NodeChange notifications into undo records and holds the per-property setters those
 * records use to restore values. Route does nothing while the memento system is switched off.
 * Child additions and removals go to the parent's memento container as node mementos, carrying the
 * child index and an added/removed flag. Any other change becomes an LccChangeMemento only if the
 * value actually changed and the property has an applier. The property's rule then picks the
 * node's own container or its parent's. Appliers cast the boxed value to the property's type, so
 * recorded values must match that type.
 */
using System;
using System.Collections.Generic;
using LcInterfaces;



namespace LcModel.Changes
{
    public static class UndoRouter
    {
        /// <summary>
        /// Sets a property of a node to a given value, keyed by property id.
        /// </summary>
        public static readonly IReadOnlyDictionary<PropId, Action<LcNode, object?>> Appliers =
            new Dictionary<PropId, Action<LcNode, object?>>
            {
                [PropId.Amount] = (n, v) => n.Amount = (decimal?)v,
                [PropId.Unitprice] = (n,v) => n.Unitprice = (decimal?)v,
                [PropId.Lifetime] = (n,v) => n.Lifetime = (int?)v,
                [PropId.Maintenance] = (n, v) => n.Maintenance = (decimal?)v,
                [PropId.Restore] = (n, v) => n.Restore = (decimal?)v,
                [PropId.Frequency] = (n, v) => n.Frequency = (decimal?)v,
                [PropId.MaintenanceInterval] = (n, v) => n.MaintenanceInterval = (int?)v,
                [PropId.RestoreInterval] = (n, v) => n.RestoreInterval = (int?)v,
                [PropId.Start] = (n, v) => n.Start = (int?)v,
                [PropId.End] = (n, v) => n.End = (int?)v,
                [PropId.Name] = (n, v) => n.Name = (string)v,
                [PropId.Label] = (n, v) => n.Label = (string)v,
                [PropId.Code] = (n, v) => n.Code = (string)v,
                [PropId.Material] = (n, v) => n.Material = (string)v,
                [PropId.Task] = (n,v) => n.Task = (string)v,
                [PropId.Units] = (n,v) => n.Units = (string)v,
                [PropId.Indexdevelopment] = (n,v) => n.Indexdevelopment = (string)v,
                [PropId.DevelopmentSet] = (n, v) => n.DevelopmentSet = (string)v,
                [PropId.ImpactScenario] = (n,v) =>n.ImpactScenario = (string)v,
                [PropId.ShadowpriceScenario] = (n,v) =>n.ShadowpriceScenario = (string)v,
                [PropId.Value] = (n,v) =>n.Value = (decimal)v,
                [PropId.Year] = (n,v) =>n.Year = (int?)v,
                [PropId.GWP] = (n,v) =>n.GWP = (decimal?)v,

                [PropId.MaintenanceCalculationType] = (n, v) => n.MaintenanceCalculationType = (string)v,
                [PropId.ImpactDevelopment] = (n,v) => n.ImpactDevelopment = (string)v,
                [PropId.GrossFloorArea] = (n,v) => n.GrossFloorArea = (decimal?)v,
                [PropId.AmountFactor] = (n,v) => n.AmountFactor = (decimal?)v,
                [PropId.OccurrenceCost] = (n,v) => n.OccurrenceCost = (decimal?)v,
                [PropId.OccurrenceCostAcquire] = (n,v) => n.OccurrenceCost = (decimal?)v,
                [PropId.OccurrenceCostMaintain] = (n,v) => n.OccurrenceCost = (decimal?)v,
                [PropId.OccurrenceCostRestore] = (n,v) => n.OccurrenceCost = (decimal?)v,
                [PropId.ODP] = (n,v) => n.ODP = (decimal?)v,
                [PropId.POCP] = (n,v) => n.POCP = (decimal?)v,
                [PropId.AP] = (n,v) => n.AP = (decimal?)v,
                [PropId.EP] = (n,v) => n.EP = (decimal?)v,
                [PropId.ADPE] = (n,v) => n.ADPE = (decimal?)v,
                [PropId.ADPF] = (n,v) => n.ADPF = (decimal?)v,
                [PropId.SENR] = (n,v) => n.SENR = (decimal?)v,
                [PropId.SER] = (n,v) => n.SER = (decimal?)v,
                [PropId.PENR] = (n,v) => n.PENR = (decimal?)v,
                [PropId.PER] = (n,v) => n.PER = (decimal?)v,   
                [PropId.Comment] = (n, v) => n.Comment = (string)v,
                [PropId.Description] = (n, v) => n.Description = (string)v,
                [PropId.Text] = (n, v) => n.Text = (string)v,
                [PropId.Type] = (n, v) => n.Type = (string)v,
                [PropId.IsEditable] = (n, v) => n.IsEditable = (bool?)v,
                [PropId.ManageCost] = (n, v) => n.ManageCost = (decimal?)v,
                [PropId.CleaningCost] = (n, v) => n.CleaningCost = (decimal?)v,
                [PropId.SupplyCost] = (n, v) => n.SupplyCost = (decimal?)v,
                [PropId.Income] = (n, v) => n.Income = (decimal?)v,
                [PropId.Primary] = (n, v) => n.Primary = (string)v,
                [PropId.Secondary] = (n, v) => n.Secondary = (string)v,
            };


        // ─────────────────────────────────────────────
        // Records a change as a memento so it can be undone/redone.
        // ─────────────────────────────────────────────
        public static void Route(NodeChange change)
        {
            // Changes made while the memento system is off leave no undo trace.
            if (LccMementoContainer.GetMementoSystemState() == false)
                return;

            switch (change.Kind)
            {

                case ChangeKind.ChildAdded:
                    // The null-conditional chain drops the change when there is no parent or the
                    // parent has no container; true marks an addition.
                    change.Parent?.Memento?.AddNode(change.Node, MementoType.Node, change.Parent, change.ChildIndex, true);
                    break;

                case ChangeKind.ChildRemoved:
                    // Same call as for an addition, but false marks a removal at the given child
                    // index.
                    change.Parent?.Memento?.AddNode(change.Node, MementoType.Node, change.Parent, change.ChildIndex, false);
                    break;

                default:
                    // Static object.Equals treats two nulls as equal and compares boxed decimals
                    // numerically, so setting 5m over 5.0m records nothing.
                    if (Equals(change.OldValue, change.NewValue))
                        return;
                    // A property without an applier could not be restored, so it is not recorded.
                    if (Appliers.ContainsKey(change.Prop) == false)
                        return;
                    LccMementoContainer? container;
                    // MementoViaParent sends the change into the parent's undo history; a node
                    // with no parent then has no container and the change is dropped.
                    if (LcChangeRules.Rules[change.Prop].MementoViaParent == false)
                    {
                        container = change.Node.Memento;
                    }
                    else
                    {
                       container = change.Node.Parent?.Memento;
                    }
                    if (container == null)
                    {
                        return;
                    }
                    // The memento keeps the node and both values; its Core applies the undo
                    // through Appliers.
                    container.AddChange(new LccChangeMemento(change.Node,  change.Prop,
                             change.OldValue, change.NewValue));
                    break;


            }

            
        }
    }
}
