/*
 * Serves custom report definitions, which are .ims files in the CustomReport folder under the web
 * root. One endpoint lists the file names. Another turns a requested name into a path inside that
 * folder and asks PdfConverter for that report's dialog. A third passes posted report parameters
 * to PdfConverter and returns the PDF bytes. Failures come back as BadRequest; in the list and
 * dialog endpoints the body is a FunctionResponse with status "error" and the exception message.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ImsPosLibraryCore.Common;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using WebReport;

namespace ERPDistribution.Controllers
{
    [ApiController]
    public class CustomReportController : ControllerBase
    {
        private readonly IHostingEnvironment env;
        private readonly PdfConverter pdfConverter;

        public CustomReportController(IHostingEnvironment env, PdfConverter pdfConverter)
        {
            this.env = env;
            this.pdfConverter = pdfConverter;
        }

        [HttpGet]
        [Route("api/customreportlist")]
        public async Task<IActionResult> GetCustomReports()
        {
            try
            {
                var reportList = new List<string>();
                var path = env.WebRootPath;
                var reportDir = Path.Combine(path, "CustomReport");
                // Creating the folder on first use lets GetFiles run on an empty directory, so a
                // fresh install returns an empty list instead of an error.
                if (!Directory.Exists(reportDir))
                {
                    Directory.CreateDirectory(reportDir);
                }
                DirectoryInfo thisDir = new System.IO.DirectoryInfo(reportDir);

                FileInfo[] Files = thisDir.GetFiles("*.ims");
                foreach (FileInfo file in Files)
                {
                    // Only bare names such as "sales.ims" are returned, and these are the values
                    // the dialog endpoint takes as reportFileName.
                    reportList.Add(file.Name);
                }

                return Ok(new FunctionResponse { status = "ok", result = reportList });
            }
            catch (Exception ex)
            {
                return BadRequest(new FunctionResponse { status = "error", result = ex.Message });
            }

        }

        [HttpGet]
        [Route("api/getcustomReportDialog")]
        public async Task<IActionResult> GetDialogBox(string reportFileName)
        {
            try
            {
                var fileName = reportFileName;
                // A name without the extension gets it appended, so "sales" becomes "sales.ims". A
                // name containing ".ims" anywhere is kept as it is.
                if (!fileName.Contains(".ims"))
                {
                    fileName = fileName + ".ims";
                }
                if (string.IsNullOrEmpty(fileName))
                {
                    throw new Exception("Invalid file Name");
                }

                var path = env.WebRootPath;
                // Both paths are made absolute, which resolves any ".." parts before the prefix
                // check below.
                var reportDir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Path.Combine(path, "CustomReport")));
                var filePath = Path.GetFullPath(Path.Combine(reportDir, fileName));
                // The trailing separator stops a sibling folder such as CustomReport2 from passing
                // as a prefix. For example, "../web.ims" resolves outside reportDir and is
                // refused.
                if (!filePath.StartsWith(reportDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("Invalid file Name");
                }

                if (!System.IO.File.Exists(filePath))
                {
                    throw new Exception("File not found");
                }
                var result = await pdfConverter.GetCustomReportDialog(filePath);
                // The converter's response is passed back as it is: 200 when its status is "ok",
                // 400 otherwise.
                if (result.status == "ok")
                {
                    return Ok(result);
                }
                else
                {
                    return BadRequest(result);
                }
            }
            catch (Exception ex)
            {
                return BadRequest(new FunctionResponse { status = "error", result = ex.Message });
            }

        }

        [HttpPost]
        [Route("api/PrintCustomReport")]
        public IActionResult PrintCustomReport(PdfReportParameter rptParameter)
        {

            var res = pdfConverter.OpenPdfReport(rptParameter, null);

            // On success, result holds the PDF bytes, which are sent as an application/pdf
            // download.
            if (res.status == "ok")
            {
                MemoryStream resstream = new MemoryStream((byte[])res.result);
                return File((byte[])res.result, "application/pdf", "DakIncomingAll.pdf");
            }
            else
            {
                return BadRequest(res);
            }
        }

    }
}
