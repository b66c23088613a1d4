/*
 * Minimal tree node with an id, a type and a child list that both constructors initialise to
 * empty.
 */
using Aras.IOM;
using System.Collections.Generic;


namespace Aras.CMF.PublicAPI.Models
{
    internal class TreeNode
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public List<TreeNode> Children { get; set; }

        public TreeNode()
        {
            Children = new List<TreeNode>();
        }

        public TreeNode(string id, string type)
            : this()
        {
            Id = id;
            Type = type;
        }
    }
}
