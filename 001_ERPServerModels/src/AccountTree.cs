/*
 * Plain data shapes for account trees and a tree-view UI: AccountTree nodes, an ACState trio of
 * flags, a flat AccountT row linked by parentId, and actionKeys button descriptors. None of these
 * types holds logic, so links such as PARENTID, PARENT and children are only as consistent as
 * whatever fills them.
 */
using System.Collections.Concurrent;
namespace ERPServer.Models
{
    /// <summary>
    /// An Tree is a structure that encapsulate the addition of 'children'
    /// and 'ancestors' ID index arrays to recursive data-structures.
    /// </summary>
    public class AccountTree
    {
        public int SERIAL { get; set; }
        public string ACNAME { get; set; }
        public string ACID { get; set; }
        public string PARENTID { get; set; }
        /// <summary>
        /// PARENT and children are object links set by whoever builds the tree, and nothing here
        /// keeps them matching PARENTID, so a node can name a parent by ID while PARENT stays null.
        /// </summary>
        public AccountTree PARENT { get; set; }
        public AccountTree[] children { get; set; }
        /// <summary>
        /// ancestors holds ints, while ACID and PARENTID are strings, so its entries are not the
        /// same type as those IDs.
        /// </summary>
        public int[] ancestors { get; set; }
        public string TYPE { get; set; }
        public string PType { get; set; }
        public string MAPID { get; set; }
        public int LEVELS { get; set; }
        public string HSN_SACCODE { get; set; }



    }

    public class ACState
    {
        public bool opened;
        public bool disabled;
        public bool selected;

        /// <summary>
        /// Copies the three arguments into the public fields in the same order, and the fields stay
        /// writable afterwards.
        /// </summary>
        public ACState(bool Opened, bool Disabled, bool Selected)
        {
            opened = Opened;
            disabled = Disabled;
            selected = Selected;
        }


    }

    public class AccountT
    {
        public int id { get; set; }

        public string productCode { get; set; }
        public string productName { get; set; }

        /// <summary>
        /// id and parentId are both ints, so AccountT rows link by number rather than by the string
        /// IDs used in AccountTree, and an unset parentId reads 0.
        /// </summary>
        public int parentId { get; set; }


        /// <summary>
        /// rate is decimal, so a value like 0.1 is stored exactly in base ten.
        /// </summary>
        public decimal rate { get; set; }

    }

    public class actionKeys
    {
        public string text { get; set; }
        public string title { get; set; }
        public string icon { get; set; }
        public string type { get; set; }
    }
}
