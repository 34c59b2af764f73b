/*
 * Exposes authorized endpoints that hand the calling user, taken from the request by _appState, to
 * _commonDal and shape its reply. The stockist and price-master lookups return JSON text. The
 * user-profile and distributor exports turn the first table of the returned DataSet into an .xlsx
 * download. Handlers that call the data layer treat only a status of "ok" as success and answer
 * 400 otherwise. The price-master upload writes the posted file into a fixed server directory and
 * does not consult the data layer.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System;
using System.Data;
using ImsPosLibraryCore.Models;
using ERPServer.DataAccess;
using ERPServer.Options;
using Newtonsoft.Json;
using ClosedXML.Excel;

namespace ERPServer.Controllers;

public partial class CommonController : Controller
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [HttpGet, Route("api/getStockiestData/{SOCODE}")]
    public async Task<IActionResult> getStockiestData(string SOCODE)
    {
        try
        {
            ConnectingUser? user = _appState.GetConnectingUser(Request);

            var result = await _commonDal.getStockiestData(user, SOCODE);

            if (result.status == "ok")
            {
                // The whole result, status included, is serialized, unlike getPriceMaster, which
                // sends only its payload; the client receives this JSON as a string value.
                var output = JsonConvert.SerializeObject(result);
                return new OkObjectResult(output);
            }
            else
            {
                // On failure only the payload is returned, so the client sees the data layer's
                // message or data without the status field.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one from resolving the user or from the data call, becomes
            // a 400 carrying the exception message as a JSON string.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
        }
    }
    
    [HttpPost]
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Route("api/getUserProfileForExcel")]
    public async Task<IActionResult> getUserProfileForExcel()
    {
        // This empty DataSet is only a placeholder; on success it is replaced by the one from the
        // data layer.
        DataSet ds = new DataSet();
        ConnectingUser? user = _appState.GetConnectingUser(Request);

        // Because result is dynamic, its status and result members are bound at run time.
        dynamic result = await _commonDal.getUserProfileForExcel(user);

        if (result.status == "ok") {
            ds = result.result;
            XLWorkbook wb = new XLWorkbook();
            // Only the first table is written, to a sheet named "header"; any further tables in
            // the DataSet are ignored.
            var ws = wb.Worksheets.Add(ds.Tables[0], "header");
            MemoryStream fs = new MemoryStream();
            wb.SaveAs(fs);
            // SaveAs leaves the position at the end of the stream, so without this rewind the
            // download would be empty.
            fs.Position = 0;
            // The returned file result owns the stream and disposes it after the response is
            // written.
            return File(fs, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        }
        else return new BadRequestObjectResult(JsonConvert.SerializeObject(result, _serializerSettings));
    }

    [HttpPost]
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Route("api/distributorExport")]
    public async Task<IActionResult> distributorExport()
    {
        DataSet ds = new DataSet();
        ConnectingUser? user = _appState.GetConnectingUser(Request);

        // Same flow as getUserProfileForExcel, differing only in the data-layer call that supplies
        // the table.
        dynamic result = await _commonDal.distributorExport(user);

        if (result.status == "ok")
        {
            ds = result.result;
            XLWorkbook wb = new XLWorkbook();
            var ws = wb.Worksheets.Add(ds.Tables[0], "header");
            MemoryStream fs = new MemoryStream();
            wb.SaveAs(fs);
            fs.Position = 0;
            return File(fs, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        }
        else return new BadRequestObjectResult(JsonConvert.SerializeObject(result, _serializerSettings));
    }

    [HttpPost]
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Route("api/priceMasterUpload")]
    public async Task<IActionResult> priceMasterUpload(IFormFile file)
    {
        try
        {
            // Validate the file input
            if (file == null || file.Length == 0)
            {
                // Rejects both a missing form field and a zero-length upload before any disk
                // access.
                return BadRequest("No file uploaded or file is empty.");
            }

            // Define a safe upload directory (ensure the directory exists before saving)
            string uploadPath = @"/home/ims/FTPSFILES/";
            // start.sh makes the folder; without it uploads fail with a 400.
            if (!Directory.Exists(uploadPath))
            {
                return BadRequest(new FunctionResponse
                {
                    message = "The specified directory does not exist.",
                    result = uploadPath
                });
            }

            // Combine the upload path with the file name
            var filePath = Path.Combine(uploadPath, Path.GetFileName(file.FileName));

            // Save the file to the specified path
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                // FileMode.Create overwrites an existing file of the same name rather than
                // failing.
                await file.CopyToAsync(stream);
            }

            // Return a meaningful result
            return Ok(new FunctionResponse
            {
                success = true,
                message = "File uploaded successfully.",
                result = filePath // Return the uploaded file path if necessary
            });
        }
        catch (Exception ex)
        {
            // Handle unexpected errors
            return BadRequest("An unexpected error occurred while uploading the file: " + ex.Message);
        }
    }

    [HttpGet, Microsoft.AspNetCore.Authorization.Authorize, Route("api/getPriceMaster/{MCODE}")]
    public async Task<IActionResult> getPriceMaster(string MCODE)
    {
        try
        {
            ConnectingUser? user = _appState.GetConnectingUser(Request);

            var result = await _commonDal.getPriceMaster(user, MCODE);

            if (result.status == "ok")
            {
                // Only the payload is serialized, using _serializerSettings, so the status field
                // is not sent on success.
                var output = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(output);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }
        catch (Exception ex)
        {
            return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
        }
    }

}
