/*
 * Recursive tree node wrapping a Node. Children may be null, so code that walks the tree must
 * check it.
 */
using System.Collections.Generic;

namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class Tree
    {
        public Node Node { get; set; }

        public bool IsRoot { get; set; }

        public bool IsLeaf { get; set; }

        public IList<Tree> Children { get; set; }
    }
}
