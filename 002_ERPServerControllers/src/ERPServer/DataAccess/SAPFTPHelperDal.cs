namespace ERPServer.DataAccess
{
    /// <summary>
    /// The SAP FTP helper that TransactionController takes; it calls none of its members.
    /// </summary>
    public class SAPFTPHelperDal
    {
    }
}
