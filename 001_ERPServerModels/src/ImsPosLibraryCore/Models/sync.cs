namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// The branch transfer-out voucher to send to the central server.
    /// </summary>
    public class sync
    {
        public string VCHRNO { get; set; }
    }
}
