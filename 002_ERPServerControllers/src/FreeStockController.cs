/*
 * Exposes authorized HTTP endpoints for free-stock data. Each one resolves the calling user from
 * the request through AppState and passes it to FreeStockDAL. A returned status of "ok" yields a
 * 200 response with a JSON body, and any other status yields a 400. The Excel endpoint instead
 * turns the first table of the returned DataSet into a workbook and sends it as a file download.
 */
using System.Data;
using System.IO;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using ClosedXML.Excel;

namespace ERPServer.Controllers
{
    public class FreeStockController : Controller
    {
        private FreeStockDAL _FreeStockMasterCon;
        
        private readonly AppState _appState;
        JsonSerializerSettings _serializerSettings;
       
        

        public FreeStockController(FreeStockDAL freeStockMasterCon, AppState appState)
        {
            _FreeStockMasterCon = freeStockMasterCon;
            _appState = appState;
           
           
            // Responses serialized without these settings come out unindented.
            _serializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };
           
        }


        [HttpGet]
        [Authorize]
        [Route("api/getAllFreeStockList")]
        public async Task<IActionResult> getAllFreeQtyList()
        {
            ConnectingUser objConUser = _appState.GetConnectingUser(Request);
            var result = await _FreeStockMasterCon.getFreeStockList(objConUser);
            if (result.status == "ok")
            {
                // Only the payload is sent here, whereas getFreeStockMaster serializes the whole
                // response object, status included.
                return new OkObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }

            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }


        

        [Authorize]
        [HttpPost]
        [Route("api/getFreeStockMaster")]
        public async Task<IActionResult> getFreeStockMaster([FromBody] dynamic queryObj)
          

        {
            // Any exception, from the user lookup or the data call, becomes a 400 whose body is
            // just the exception message.
            try 
            {
                ConnectingUser objConUser = _appState.GetConnectingUser(Request);
                  // queryObj is passed on as an untyped dynamic, so the data layer alone decides
                  // which fields it reads.
                  var result = await _FreeStockMasterCon.getFreeStockMaster(objConUser,queryObj);
             if (result.status == "ok")
            {
                return new OkObjectResult(JsonConvert.SerializeObject(result, _serializerSettings));
            }

            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));

            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }

            
           
        }







        [HttpPost]
        [Authorize]
        [Route("api/getFreeListExcel")]
        public async Task<IActionResult> getFreeListExcel()
        {
            DataSet dsData = new DataSet();
            ConnectingUser objConUser = _appState.GetConnectingUser(Request);

            FunctionResponse objOutput = await _FreeStockMasterCon.getFreeListExcel(objConUser);
            if (objOutput.status == "ok")
            {
                // The cast assumes an "ok" result holds a DataSet. Only Tables[0] is exported, as
                // a sheet named "header".
                dsData = (DataSet)objOutput.result;
                var wb = new XLWorkbook();
                var ws = wb.Worksheets.Add(dsData.Tables[0], "header");
                MemoryStream memoryStream = new MemoryStream();
                wb.SaveAs(memoryStream);
                // Rewinding after SaveAs lets the file result read the workbook from its start
                // instead of from the end of the stream.
                memoryStream.Position = 0;
                return File(memoryStream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            }
            // On failure the whole response object is returned, not just its result.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(objOutput, _serializerSettings));
        }













    }
}
