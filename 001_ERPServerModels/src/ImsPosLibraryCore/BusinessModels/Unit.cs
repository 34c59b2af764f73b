namespace ImsPosLibraryCore.BusinessModels
{
    /// <summary>
    /// Unit of measure (table UNIT).
    /// </summary>
    public class Unit
    {
        public int UnitID { get; set; }
        public string UnitName { get; set; }
    }
}
