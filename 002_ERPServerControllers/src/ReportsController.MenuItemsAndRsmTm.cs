/*
 * Three authorized GET endpoints each resolve the calling user from the request, pass it to a
 * data-access call and branch on the returned status string. The menu-item endpoint turns the
 * first table of the returned DataSet into an Excel workbook streamed as a file. The RSM and TM
 * endpoints return their payload as pre-serialized JSON text. TM additionally filters by the
 * PARENT route value.
 */
using System.Data;
using System.IO;
using System.Threading.Tasks;
using ClosedXML.Excel;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class ReportsController : Controller
    {
        /// <summary>
        /// Menu items exported as an Excel workbook
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Authorize]
        [Route("api/getMenuItemForExcel")]
        public async Task<IActionResult> getMenuItemForExcel()
        {
            // Placeholder only; it is replaced by the call's DataSet on success and unused
            // otherwise.
            DataSet data = new DataSet();
            ConnectingUser connectinguser = _appState.GetConnectingUser(this.Request);
            FunctionResponse result = await _con.getMenuItemForExcel(connectinguser);

            // Any status other than exactly "ok" is treated as failure.
            if (result.status == "ok")
            {
                data = (DataSet)result.result;
                XLWorkbook wb = new XLWorkbook();
                // Only Tables[0] is exported, into a sheet named "header"; any further tables in
                // the DataSet are ignored.
                var nsheet = wb.Worksheets.Add(data.Tables[0], "header");
                MemoryStream fs = new MemoryStream();
                wb.SaveAs(fs);
                // SaveAs leaves the stream at its end, so rewinding is required or the returned
                // file would be empty.
                fs.Position = 0;
                return File(fs,
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");

            }
            else
            {
                // The error body is the whole FunctionResponse, whereas getRSM and getTM serialize
                // only result.result.
                return BadRequest(JsonConvert.SerializeObject(result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getRSM")]
        public async Task<IActionResult> getRSM(PagedQueryRequestDto query)
        {
            ConnectingUser connectinguser = _appState.GetConnectingUser(this.Request);
            dynamic result = await _con.getRSM(connectinguser, query);
            if (result.status == "ok")
            {
                return new OkObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }


        [HttpGet]
        [Authorize]
        [Route("api/getTM/{PARENT}")]
        public async Task<IActionResult> getTM(PagedQueryRequestDto query, string PARENT)
        {
            ConnectingUser connectinguser = _appState.GetConnectingUser(this.Request);
            // PARENT comes from the URL path, while paging fields in query are bound from the
            // request's other values.
            dynamic result = await _con.getTM(connectinguser, query, PARENT);
            if (result.status == "ok")
            {
                return new OkObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }

        }
    }
}
