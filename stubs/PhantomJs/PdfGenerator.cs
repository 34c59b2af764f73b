// Stands in for PhantomJs.NetCore.PdfGenerator, the PhantomJS HTML-to-PDF renderer, which can't be
// had: the page is laid out by iTextSharp.LGPLv2.Core's HtmlWorker in managed code, no browser.
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;

namespace PhantomJs.NetCore
{
    public class PdfGenerator
    {
        // Where PhantomJS would be installed; nothing is read from it here.
        private readonly string _phantomjsRoot;

        public PdfGenerator(string phantomjsRoot)
        {
            _phantomjsRoot = phantomjsRoot;
        }

        /// <summary>
        /// Writes the page as a PDF file in outputFolder and gives its path.
        /// </summary>
        public string GeneratePdf(string html, string outputFolder)
        {
            // HtmlWorker prints the text of style elements, so they are dropped first.
            html = Regex.Replace(html, "<style[^>]*>.*?</style>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            string path = Path.Combine(outputFolder, Guid.NewGuid().ToString("N") + ".pdf");
            using (var stream = new FileStream(path, FileMode.Create))
            {
                var document = new Document(PageSize.A4);
                PdfWriter.GetInstance(document, stream);
                document.Open();
                using (var reader = new StringReader(html))
                {
                    foreach (var element in HtmlWorker.ParseToList(reader, null))
                        document.Add(element);
                }
                document.Close();
            }
            return path;
        }
    }
}
