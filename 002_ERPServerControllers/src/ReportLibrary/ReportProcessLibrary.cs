namespace ReportLibrary
{
    /// <summary>
    /// Handed to ReportsController; no member of it is called.
    /// </summary>
    public class ReportProcessLibrary
    {
    }
}
