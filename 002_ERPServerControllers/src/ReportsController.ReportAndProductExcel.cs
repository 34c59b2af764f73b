/*
 * Exposes three authorized POST endpoints that pass the connecting user, resolved from the request
 * by _appState, to the _con data layer. One returns month start and end dates as serialized JSON.
 * The other two build ClosedXML workbooks from data-layer results, save them to a memory stream,
 * rewind it and return it as an .xlsx file. Non-ok statuses from the data layer become bad-request
 * responses.
 */
using System;
using System.IO;
using System.Dynamic;
using System.Threading.Tasks;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Data;

using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using Microsoft.AspNetCore.Authentication.JwtBearer;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Microsoft.AspNetCore.Authorization;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.Extensions.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using ERPServer.Models;
using ERPServer.DataAccess;
using ImsPosLibraryCore.DataAccessLayer;
using ERPServer.Options;

using Newtonsoft.Json;

using System.Data.SqlClient;
using ClosedXML.Excel;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace ERPServer.Controllers
{
    public partial class ReportsController : Controller
    {
        [Authorize]
        [HttpPost]
        [Route("api/getStartEndMonthDate")]
        public async Task<IActionResult> getStartEndMonthDate([FromBody] object param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            dynamic resultData = await _con.getStartEndMonthDate(connectingUser, param);
            // The status check is bound at runtime because resultData is dynamic. On "ok" the
            // whole object, status included, is serialized; otherwise only its result part is
            // sent.
            if(resultData.status=="ok")
            {
                var result = JsonConvert.SerializeObject(resultData, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(resultData.result));
            }
            
        }
        [HttpPost]
        [Authorize]
        [Route("api/downLoadAllReportExcel")]
        public async Task<IActionResult> downLoadAllReportExcel([FromBody] reportCheck param)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
                
                FunctionResponse serverResponse = await _con.downloadAllReportInExcelFormat(connectingUser,param);
                if(serverResponse.status == "ok")
                {
                    dynamic myResultData = serverResponse.result;
                    // The dynamic result is converted to XLWorkbook at runtime, so any other
                    // result type throws here and is handled by the catch below.
                    XLWorkbook workbook = myResultData;
                    System.IO.MemoryStream excelMs = new System.IO.MemoryStream();
                    workbook.SaveAs(excelMs);
                    // SaveAs leaves the position at the end of the stream, so without this rewind
                    // the returned file would be empty.
                    excelMs.Position = 0;
                    // The download name is reportname plus the extension, so "Sales" gives
                    // "Sales.xlsx".
                    return File(excelMs, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", param.reportname + ".xlsx");
                }
                else
                {
                    return new BadRequestObjectResult(serverResponse);
                }
                
               
            }
            catch (Exception ex)
            {
                // Exceptions are reported with HTTP 200 and status "error" carrying the message,
                // so callers must check status rather than the HTTP code alone.
                FunctionResponse myServerResponse = new FunctionResponse();
                myServerResponse.status = "error";
                myServerResponse.result = ex.Message;
                return new OkObjectResult(myServerResponse);
            }


        }

        [HttpPost]
        [Authorize]
        [Route("api/getProductListByFilter")]
        public async Task<IActionResult> getProductListByFilter()
        {
            // This empty DataSet is replaced by the data layer's result when its status is "ok".
            DataSet dataset = new DataSet();
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            dynamic resultData = await _con.GetProductListByFilterAsync(connectingUser);
            if (resultData.status == "ok")
            {
                dataset = resultData.result;
                XLWorkbook workbook = new XLWorkbook();
                // Only the first table becomes a sheet, named "header", with the table's columns
                // as headings.
                var worksheet = workbook.Worksheets.Add(dataset.Tables[0],"header");
                System.IO.MemoryStream excelMs = new System.IO.MemoryStream();
                workbook.SaveAs(excelMs);
                excelMs.Position = 0;
                // No download name is passed here, unlike the report endpoint.
                return File(excelMs, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(resultData.result,_serializerSettings));
            }

        }
        



    }
}
