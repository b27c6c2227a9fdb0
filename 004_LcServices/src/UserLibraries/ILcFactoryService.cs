/*
 * Declares factory operations on model nodes: cloning a node, optionally into a parent at an
 * index; filling a target from templates; replacing, deleting or adding empty Gwp modules;
 * flattening a tree for input; creating rows by type; and merging rows or copying them into new
 * alternatives.
 */
using static LcConstants;
using LcModel;
using System.Collections.Generic;

namespace LcServices
{
    public interface ILcFactoryService

    {
        LcNode Clone(LcModel.LcNode source);
        LcNode AddCloneToParent(LcModel.LcNode source, LcModel.LcNode parent, int index = -1);
        void AddFromTemplates(LcModel.LcNode target, IEnumerable<LcModel.LcNode> templates);
        void ReplaceGwpModules(LcModel.LcNode source, LcNode target);
        void DeleteGwpModules(LcNode subject);
        void AddEmptyGwpModules(LcModel.LcNode subject, string description);
        LcNode FlattenNodetreeForUseInInput(LcNode tree);
        LcRow CreateRow(LcRowtypeEnum rowtype, bool wrapinbasenode);
        LcNode MergeRows(string newname, IEnumerable<LcNode> pool, bool wrapInBaseNode);
        IEnumerable<LcVersion> CopyRowsToNewAlternatives(IEnumerable<LcNode> pool);

    }
}
