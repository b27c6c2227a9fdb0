/*
 * Recursively clears the memento of a node and of every descendant, depth-first, skipping any node
 * whose memento or child list is null.
 */
namespace LcModel
{
    public static class LcNodeFunctions
    {
        public static void ClearMementos(LcNode node)
        {
            if(node.Memento != null)
                node.Memento.Clear();

            if (node.Children != null)
                foreach (var c in node.Children)
                    ClearMementos(c);
        }


    }
}
