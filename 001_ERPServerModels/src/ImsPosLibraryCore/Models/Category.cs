namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// A product category (table CATEGORY); items name it in MENUITEM.MCAT.
    /// </summary>
    public class CATEGORY
    {
        public int CATEGORYID { get; set; }
        public string NAME { get; set; }
        public string PARENT { get; set; }
        public int? STATUS { get; set; }
    }

    /// <summary>
    /// A row of the category-wise variant configuration: a department's category
    /// (CATEGORYCONFIG) or a variant attribute of a category (CATEGORYCONFIGDETAIL, key ID).
    /// </summary>
    public class DepartmentVsCategoryy
    {
        public int ID { get; set; }
        public string DEPARTMENT { get; set; }
        public string CATEGORY { get; set; }
        public string ATTRIBUTE { get; set; }
        public int? STATUS { get; set; }
    }
}
