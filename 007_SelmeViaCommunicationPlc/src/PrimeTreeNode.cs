using System.Collections.Generic;

namespace SelmeVia.Communication.Plc
{
    /// <summary>
    /// Represents an intersection in a PRIME network.
    /// </summary>
    public class PrimeTreeNode
    {
        /// <summary>
        /// A node with a null Parent is the root of the tree.
        /// </summary>
        public MeterParams PrimeMeterParams;
        public PrimeTreeNode Parent;        // Parent intersection
        public List<PrimeTreeNode> Children;       // Ordinary node(s)
        /// <summary>
        /// ChildCountAll counts all descendants, so a node with two children that each have one
        /// child holds 4; this code does not update it, so it must be kept in step when Children
        /// changes.
        /// </summary>
        public int ChildCountAll;                  // Count of all descendants (sons, son's sons etc.)

        public PrimeTreeNode(MeterParams primeMeterParams)
        {
            PrimeMeterParams = primeMeterParams;
            Parent = null;
            Children = new List<PrimeTreeNode>();
            ChildCountAll = 0;
        }
    }
}
