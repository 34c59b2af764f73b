namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// The SETTING row of the company database, as the client and the data-access code read it.
    /// </summary>
    public class SystemSettings
    {
        public int IsWelleroBreweryDMS { get; set; }
        public int IsCalnevioDMS { get; set; }
        public int EnableAcBaseBranchTransfer { get; set; }
        public int REFBILLCOMPULSORINCNOTE { get; set; }
        public int EnableBatch { get; set; }
        public int ALLOWCOUNTERSALES { get; set; }
        public int RefNoReqInvEntry { get; set; }
        public int EnableRefno { get; set; }
        public string CashAc { get; set; }
    }
}
