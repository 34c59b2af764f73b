using System.Collections.Generic;

namespace ERPServer.Models.normsSetting
{
    /// <summary>
    /// A recipe (norms): the item it makes (table RECEIPE_MAIN, key ENOID) and its ingredients (RECEIPE_PROD).
    /// </summary>
    public class receipemain
    {
        public int ENOID { get; set; }
        public string MCODE { get; set; }
        public decimal? QUANTITY { get; set; }
        public string UNIT { get; set; }
        public string REMARKS { get; set; }
        public List<receipeprod> prodList { get; set; }
    }

    public class receipeprod
    {
        public string MCODE { get; set; }
        public decimal? QUANTITY { get; set; }
        public string UNIT { get; set; }
    }

    /// <summary>
    /// The key of a recipe: { data: { ENOID } }.
    /// </summary>
    public class ENOID
    {
        public int enoid { get; set; }
    }
}
