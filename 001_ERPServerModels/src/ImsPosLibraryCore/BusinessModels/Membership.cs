namespace ImsPosLibraryCore.BusinessModels
{
    /// <summary>
    /// A row of MEMBERSHIP (key MembershipID, an identity): a membership category. Numbers are
    /// nullable so that an edit changes only the fields it sends.
    /// </summary>
    public class Membership
    {
        public int MembershipID { get; set; }
        public string MembershipName { get; set; }
        public string Description { get; set; }
        public decimal? Discount { get; set; }
        public decimal? MinimumPoints { get; set; }
        public int? STATUS { get; set; }
    }
}
