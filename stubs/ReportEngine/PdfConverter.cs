// Stands in for the report engine (PdfConverter), which turns .ims report files into a
// dialog and a PDF and can't be had: the dialog is the file's text, and the PDF, made by
// iTextSharp.LGPLv2.Core, lists the report file's name and the parameters it is given. No report
// layout is read or rendered.
using System.Collections;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace ImsPosLibraryCore.Common
{
    /// <summary>The engine's answer: status "ok" or "error" and its result.</summary>
    public class ReportEngineResponse
    {
        public string status { get; set; }
        public object result { get; set; }
    }

    public class PdfConverter
    {
        /// <summary>The report's dialog: the text of its .ims file.</summary>
        public async Task<ReportEngineResponse> GetCustomReportDialog(string filePath)
        {
            try
            {
                return new ReportEngineResponse { status = "ok", result = await File.ReadAllTextAsync(filePath) };
            }
            catch (Exception ex)
            {
                return new ReportEngineResponse { status = "error", result = ex.Message };
            }
        }

        /// <summary>
        /// The bytes of a PDF of the report: rptParameter's filename and each of its Parameter
        /// entries (a WebReport.PdfReportParameter, read by name).
        /// </summary>
        public ReportEngineResponse OpenPdfReport(dynamic rptParameter, object dataSource)
        {
            try
            {
                if (rptParameter == null || string.IsNullOrEmpty((string)rptParameter.filename))
                    return new ReportEngineResponse { status = "error", result = "No report file given" };
                using (var stream = new MemoryStream())
                {
                    var document = new Document(PageSize.A4);
                    PdfWriter.GetInstance(document, stream);
                    document.Open();
                    document.Add(new Paragraph((string)rptParameter.filename));
                    if (rptParameter.Parameter is IDictionary parameters)
                        foreach (DictionaryEntry entry in parameters)
                            document.Add(new Paragraph(entry.Key + ": " + entry.Value));
                    document.Close();
                    return new ReportEngineResponse { status = "ok", result = stream.ToArray() };
                }
            }
            catch (Exception ex)
            {
                return new ReportEngineResponse { status = "error", result = ex.Message };
            }
        }
    }
}
