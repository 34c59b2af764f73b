namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// A rate group of a division (table RATEGROUP, key RateGroupID), as DIVISION.RATEGROUPID names it.
    /// </summary>
    public class RateGroup
    {
        public int RateGroupID { get; set; }
        public string RateGroupName { get; set; }
        public string DIVISION { get; set; }
    }

    /// <summary>
    /// The key of a rate group, as a look-up by id sends it.
    /// </summary>
    public class RateGroupID
    {
        public int RATEGROUPID { get; set; }
    }
}
