using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class ReportsController : Controller
    {

        [HttpGet] //api/getReportColumnFormate/reportName
        [Authorize]
        [Route("api/getReportColumnFormate/{reportName}")]
        public async Task<IActionResult> getReportColumnFormate([FromRoute] string reportName)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);
            dynamic res = await _con.getReportColumnFormate(_user, reportName);
            // With res typed dynamic, the status member and its comparison are resolved only at
            // run time, so a result object without status fails here rather than at compile time.
            if (res.status == "ok")
            {
                // On success the whole result, status included, is serialized, so the client sees
                // the status field next to the data.
                var json = JsonConvert.SerializeObject(res, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                // On failure only res.result is sent, without the status wrapper, and still with a
                // 200 code, so clients tell failure apart by the body's shape.
                return new OkObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
            }
        }

        [HttpGet] //api/getItemImage/mcode
        [Authorize]
        [Route("api/getItemImage/{mcode}")]
        public async Task<IActionResult> getItemImage([FromRoute] string mcode)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);
            dynamic res = await _con.getItemImage(_user, mcode);
            if (res.status == "ok")
            {
                var json = JsonConvert.SerializeObject(res, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                return new OkObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
            }
        }

        #if false // the fuller copy stands in ReportsController.LibraryAndColumnFormats.cs
        [HttpPost] //api/saveReportColumnFormat
        [Authorize]
        [Route("api/saveReportColumnFormat")]
        public async Task<IActionResult> saveReportColumnFormat([FromBody] List<ReportColumnFormat> param)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);
            // Unlike the two GET actions, this result is statically typed, so status and result
            // are checked at compile time.
            var res = await _con.saveReportColumnFormat(_user, param);
            if (res.status == "ok")
            {
                var json = JsonConvert.SerializeObject(res, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                return new OkObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
            }

        }
        #endif
    }

}
