/*
 * Minimal tree node contract: a name, a Guid identity and enumerable children.
 */
using System;
using System.Collections.Generic;

namespace LcInterfaces
{
    public interface INode
    {
        string Name { get; set; }
        IEnumerable<INode> INodeChildren { get; }
        Guid UUID { get; set; }
    }
}
