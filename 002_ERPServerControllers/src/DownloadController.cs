/*
 * Answers an anonymous GET at api/getFile by generating a PDF, reading it back from the returned
 * path, and sending it as the download test.pdf.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ERPServer.Controllers
{
    public class DownLoadController : Controller
    {
        [HttpGet]
        [Route("api/getFile")]
        [AllowAnonymous]
        public async Task<IActionResult> Download()
        {
            // The generator returns a file path rather than the PDF bytes, so the file is read
            // from disk afterwards.
            string pdfPath = PhantomJs.NetCore.PdfGenerateClass.generatePdf("test");

            HttpContext.Response.ContentType = "application/pdf";
            FileContentResult fileContentResult = new FileContentResult(System.IO.File.ReadAllBytes(pdfPath), "application/pdf") { FileDownloadName = "test.pdf" };

            return fileContentResult;
        }
    }
}
