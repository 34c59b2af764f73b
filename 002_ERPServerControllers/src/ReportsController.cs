/*
 * Serves two authorized report endpoints, each following the same path: it resolves the caller
 * from the request through AppState, passes that user and the client input to ReportDal, then
 * checks the returned object's status. An "ok" status returns 200 with the whole result serialized
 * as indented JSON. Any other status returns 400 with only its result member serialized.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json;
using ReportLibrary;
using ReportLibrary.Interface;
using System.Web;

namespace ERPServer.Controllers
{
    public partial class ReportsController : Controller
    {
        ReportDal _con;
        /// <summary>
        /// Built once in the constructor and used only for success responses, so error bodies get
        /// Newtonsoft's default unindented formatting.
        /// </summary>
        JsonSerializerSettings _serializerSettings;
        ReportProcessLibrary _reportprocessLibrary;
        private readonly ReportLibrary.Interface.IReportLibraryService _reportlibraryService;

        private AppState _appState { get; }


        public ReportsController(ReportDal con, AppState appState, ReportProcessLibrary reportprocessLibrary, IReportLibraryService reportLibraryService)
        {
            _con = con;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
            _reportprocessLibrary = reportprocessLibrary;
            _reportlibraryService = reportLibraryService;
        }



        [HttpPost]
        [Authorize]
        [Route("api/loadreportdata")]
        public async Task<IActionResult> GetReportListFromProc([FromBody] object param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // The result is dynamic, so status and result are bound at run time and a missing
            // member throws instead of failing to compile.
            dynamic res = _con.GetReportListFromProc(connectingUser, param);
            if (res.status == "ok")
            {
                var jsonArray = JsonConvert.SerializeObject(res, _serializerSettings);
                return new OkObjectResult(jsonArray);
            }
            else
            {
                // On failure only the inner result is sent, without the status field.
                var jsonArray = JsonConvert.SerializeObject(res.result);
                return new BadRequestObjectResult(jsonArray);
            }
        }



        [HttpGet]
        [Authorize]
        [Route("api/getReportMaster/{rname}")]
        public async Task<IActionResult> GetReportMaster(string rname)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // The route value rname is passed as received.
            dynamic res = _con.getReportMaster(connectingUser, rname);
            if (res.status == "ok")
            {
                var jsonArray = JsonConvert.SerializeObject(res, _serializerSettings);
                return new OkObjectResult(jsonArray);
            }
            else
            {
                var jsonArray = JsonConvert.SerializeObject(res.result);
                return new BadRequestObjectResult(jsonArray);
            }
        }



    }
}
