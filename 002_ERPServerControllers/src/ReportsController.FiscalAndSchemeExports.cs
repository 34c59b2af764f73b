/*
 * Serves fiscal-year report data and Excel exports of scheme and fixed-discount data. Each action
 * resolves the calling user from the request through _appState and passes it to _con, which does
 * the data work and returns a FunctionResponse whose status "ok" marks success. The export actions
 * take the "data" property of the posted JSON as a SchemeFilterDto. They build a ClosedXML
 * workbook with one sheet per returned DataSet and send it back as an .xlsx file named from the
 * filter.
 */
using Microsoft.AspNetCore.Mvc;
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Threading.Tasks;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ClosedXML.Excel;
using System.IO;

namespace ERPServer.Controllers
{
    public partial class ReportsController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/GetReportFiscal")]
        public async Task<IActionResult> GetReportFiscal()
        {
            ConnectingUser user = _appState.GetConnectingUser(this.Request);
            var result = _con.GetReportFiscal(user);

            // On success the whole response is serialized with the shared _serializerSettings; on
            // failure only result.result is serialized, with default settings.
            if (result.status == "ok")
                return Ok(Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings));
            else
                return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));
        }
        [Authorize]
        [HttpGet]
        [Route("api/selectPhiscalYearDate/{NewPhiscalYear}")]
        public async Task<FunctionResponse> selectPhiscalYearDate(string NewPhiscalYear)
        {
            ConnectingUser user = _appState.GetConnectingUser(this.Request);
            // The returned response always has status "ok" and carries only Da.result, whatever
            // status Da itself had.
            FunctionResponse Da = await _con.selectPhiscalYearDate(user, NewPhiscalYear);
            return new FunctionResponse() { status = "ok", result = Da.result };
        }
        [HttpPost]
        [Authorize]
        [Route("api/getSchemeForExport")]
        public async Task<IActionResult> GetSchemeForExport([FromBody] object filterObj)
        {
            try
            {
                DataSet[] myDataSet = new DataSet[4];
                // The body must be a JSON object with a "data" property; otherwise the null
                // reference is thrown here and the catch turns it into a 400. Ignoring nulls
                // leaves DTO fields at their defaults when the client sends explicit nulls.
                var filterData = JsonConvert.DeserializeObject<SchemeFilterDto>((filterObj as JObject).GetValue("data").ToString(), new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                ConnectingUser user = _appState.GetConnectingUser(this.Request);
                var result = await _con.GetSchemeForExport(user, filterData);
                if (result.status == "ok")
                {
                    // The cast replaces the array allocated above, so the number of sheets depends
                    // on what _con returns. The code below reads five data sets and takes only the
                    // first table of each.
                    myDataSet = (DataSet[])result.result;

                    XLWorkbook wb = new XLWorkbook();
                    var ws1 = wb.Worksheets.Add(myDataSet[0].Tables[0], "PrimaryScheme");
                    var ws2 = wb.Worksheets.Add(myDataSet[1].Tables[0], "Ch_Scheme");
                    var ws3 = wb.Worksheets.Add(myDataSet[2].Tables[0], "Ch_CompanyBudget");
                    var ws4 = wb.Worksheets.Add(myDataSet[3].Tables[0], "Ch_ProductDetails");
                    var ws5 = wb.Worksheets.Add(myDataSet[4].Tables[0], "Ch_SlabDetails");

                    ws1.Row(1);
                    ws2.Row(1);
                    ws3.Row(1);
                    ws4.Row(1);
                    ws5.Row(1);

                    MemoryStream ms = new MemoryStream();
                    wb.SaveAs(ms);

                    // Rewinding is needed because SaveAs leaves the position at the end, and File
                    // would then stream nothing.
                    ms.Position = 0;

                    // The download name is fileName plus ".xlsx", so a fileName of "May" yields
                    // "May.xlsx"; a missing fileName yields ".xlsx".
                    return File(ms, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", filterData.fileName + ".xlsx");
                }
                else
                {
                    // The whole FunctionResponse from _con, status included, is returned as the
                    // 400 body.
                    return new BadRequestObjectResult(result);

                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(new FunctionResponse()
                {
                    status = "error",
                    result = ex.Message
                });
            }
        }
        [HttpPost]
        [Authorize]
        [Route("api/getFixedDiscountForExport")]
        public async Task<IActionResult> GetDiscountPriceExport([FromBody] object filterObj)
        {
            try
            {
                DataSet[] myDataSet = new DataSet[4];
                var filterData = JsonConvert.DeserializeObject<SchemeFilterDto>((filterObj as JObject).GetValue("data").ToString(), new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                ConnectingUser user = _appState.GetConnectingUser(this.Request);
                // Only the first table of the first returned DataSet is exported, as the single
                // "Price Approval" sheet.
                var result = await _con.GetFixedDiscoutForExportNew(user, filterData);
                if (result.status == "ok")
                {
                    myDataSet = (DataSet[])result.result;

                    XLWorkbook wb = new XLWorkbook();
                    var ws1 = wb.Worksheets.Add(myDataSet[0].Tables[0], "Price Approval");

                    MemoryStream ms = new MemoryStream();
                    wb.SaveAs(ms);

                    ms.Position = 0;

                    return File(ms, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", filterData.fileName + ".xlsx");
                }
                else
                {
                    return new BadRequestObjectResult(result);

                }
            }
            catch (Exception ex)
            {
                // Unlike GetSchemeForExport, exceptions here come back as HTTP 200, with status
                // "error" and the exception message in the body.
                return new OkObjectResult(new FunctionResponse()
                {
                    status = "error",
                    result = ex.Message
                });
            }
        }
    }
}
