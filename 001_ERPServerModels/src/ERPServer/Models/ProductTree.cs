/*
 * A node of the product group tree that holds its subnodes in children and a link to its parent
 * node in Parent.
 */
namespace ERPServer.Models
{
    /// <summary>
    /// A node of the product group tree.
    /// </summary>
    public class ProductTree
    {
        public string id { get; set; }
        public string menucode { get; set; }
        public string name { get; set; }
        public string mgroup { get; set; }
        public int? fcode { get; set; }
        public string parentId { get; set; }
        public string category { get; set; }
        public int? LEVELS { get; set; }
        public ProductTree[] children { get; set; }
        /// <summary>
        /// With children, this links the nodes both ways, so the tree can be walked up from any
        /// node as well as down.
        /// </summary>
        public ProductTree Parent { get; set; }
    }
}
