/*
 * Exposes five authorized HTTP endpoints that return dropdown and lookup data: a membership by
 * member number, a username list, unsaleable warehouses, raw-data reports, and warehouses for a
 * posted division selection. Each action follows the same path. It resolves the connecting user
 * from the request, passes that user (and any input) to the matching `_DDCon` method, and reads
 * the returned status. The action then serializes the returned result with the shared
 * `_serializerSettings`. It answers 200 when the status is "ok" and 400 otherwise.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using ERPServer.Options;
using Dapper;
using System.Data.SqlClient;
using System.Data.Common;
using Microsoft.AspNetCore.Http;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.ComponentModel.Design;
using System.Diagnostics.Metrics;
using System.Data.SqlTypes;
using Microsoft.AspNetCore.Routing;
using ImsPosLibraryCore.BusinessModels;
using System.Net.Http;

namespace ERPServer.Controllers
{
    public partial class GetDropDownListController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getMemershipFromMemberNo/{memberNo}")]
        public async Task<IActionResult> getMemershipFromMemberNo(string memberNo)
        {
            // The `[Authorize]` attribute lets this action run only for authenticated requests,
            // and the resolved user travels with every data call.
            var user = _appState.GetConnectingUser(Request);

            // The `memberNo` route segment is passed through as a raw string, with no trimming or
            // validation.
            var _res = await _DDCon.getMemershipFromMemID(user, memberNo);

            // Only the exact, case-sensitive string "ok" counts as success; any other status,
            // including null, takes the 400 branch.
            if (_res.status == "ok")
            {
                // The result is turned into JSON text here, so the response body carries this
                // pre-serialized string.
                var result = JsonConvert.SerializeObject(_res.result, _serializerSettings);

                return new OkObjectResult(result);
            }
            else
            {
                // Failures still serialize `_res.result`, so the client receives whatever payload
                // the data layer attached to the error.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_res.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getUsernameList")]
        public async Task<IActionResult> getMemershipFromMemberNo()
        {
            var user = _appState.GetConnectingUser(Request);

            var _res = await _DDCon.getUsernameList(user);

            if (_res.status == "ok")
            {
                var result = JsonConvert.SerializeObject(_res.result, _serializerSettings);

                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_res.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getUnsaleableWarehouseList")]
        public async Task<IActionResult> getUnsaleableWarehouseList()
        {
            var user = _appState.GetConnectingUser(Request);

            // This endpoint takes no input, so the user is the only thing passed to the data
            // layer.
            var _res = await _DDCon.getUnsaleableWarehouseList(user);

            if (_res.status == "ok")
            {
                var result = JsonConvert.SerializeObject(_res.result, _serializerSettings);

                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_res.result, _serializerSettings));
            }
        }


        [HttpGet]
        [Authorize]
        [Route("api/getRawDataReportList")]
        public async Task<IActionResult> getRawDataReportList()
        {
            var user = _appState.GetConnectingUser(Request);

            var _res = await _DDCon.getRawDataReportList(user);

            if (_res.status == "ok")
            {
                var result = JsonConvert.SerializeObject(_res.result, _serializerSettings);

                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_res.result, _serializerSettings));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/getWarehouseListByDivisionMapped")]
        public async Task<IActionResult> getWarehouseListByDivisionMapped([FromBody]object SELECTEDDIV)
        {
            var user = _appState.GetConnectingUser(Request);

            var _res = await _DDCon.getWarehouseListByDivisionMapped(user,SELECTEDDIV);

            if (_res.status == "ok")
            {
                var result = JsonConvert.SerializeObject(_res.result, _serializerSettings);

                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_res.result, _serializerSettings));
            }
        }
    }
}
