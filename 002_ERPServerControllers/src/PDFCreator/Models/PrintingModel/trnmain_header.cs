namespace PDFCreator.Models.PrintingModel
{
    /// <summary>
    /// The header of a printed bill. CommonController.getInvoiceData makes one and reads nothing
    /// from it, so it has no members yet.
    /// </summary>
    public class trnmain_header
    {
    }
}
