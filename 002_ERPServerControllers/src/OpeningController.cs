/*
 * Serves authorized POST endpoints for opening stock and for account and party opening balances.
 * Each endpoint gets the caller's ConnectingUser from the request through AppState and hands it to
 * OpeningDal, along with the posted body where the DAL call takes it. The DAL returns a dynamic
 * object whose status decides the response: "ok" gives 200 with pre-serialized JSON text, and
 * anything else gives 400. The save and by-vno endpoints catch exceptions and return the message
 * as a 400, while the three list endpoints let exceptions propagate.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ERPServer.DataAccess;
using Newtonsoft.Json;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.Core;
using ERPServer.Options;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace ERPServer.Controllers
{
    public class OpeningController : Controller
    {
        private OpeningDal _openCon;
        private IConnectionDbInfo _dbcon;
        private AppState _appState { get; }
        /// <summary>
        /// Indented settings used by every success payload; the save and by-vno failure paths
        /// serialize without them, so their error JSON is compact.
        /// </summary>
        JsonSerializerSettings _serializerSettings;

        public OpeningController(OpeningDal openCon, IConnectionDbInfo con, AppState appState)
        {
            _openCon = openCon; _dbcon = con; _appState = appState;
            // Built once per controller instance and reused by every action.
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented
            };
        }

        /// <summary>
        /// Saves an opening stock transaction from the posted body; on success the entire result
        /// object, status included, is returned rather than only result.result.
        /// </summary>
        [HttpPost, Route("api/saveopeningstock"), Authorize]
        public async Task<IActionResult> save([FromBody] dynamic param)
        {
            try
            {
                ConnectingUser users = _appState.GetConnectingUser(Request);
                dynamic result = await _openCon.saveOpeningStockTran(users, param);
                // Member access on a dynamic value: if the DAL object lacks status, the runtime
                // binder throws and the catch below turns that into a 400.
                if(result.status == "ok")
                {
                    dynamic data = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(data);
                } else {
                    // On failure only the result member is sent back, not the status.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception x)
            {
                // Any exception here, including user lookup, becomes a 400 carrying the message as
                // a JSON string.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(x.Message));
            }
        }

        /// <summary>
        /// Lists opening stock chosen only by the connecting user passed to getOpeningStockList.
        /// </summary>
        [HttpPost, Authorize, Route("api/getopeningstock")]
        public async Task<IActionResult> GetOpeningStock([FromBody] dynamic param)
        {
            // There is no try block here, so a failure in user lookup or the DAL reaches the
            // framework instead of producing a 400 body.
            ConnectingUser users = _appState.GetConnectingUser(Request);
            dynamic result = await _openCon.getOpeningStockList(users);
            if( result.status == "ok")
            {
                // Only the inner result is returned, so clients of the list endpoints never see
                // the status field.
                dynamic data = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(data);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        /// <summary>
        /// Account opening balance list; same flow and error handling as the opening stock list.
        /// </summary>
        [HttpPost, Authorize, Route("api/getacopeningbl")]
        public async Task<IActionResult> GetAcOpeningBalance([FromBody] dynamic param)
        {
            ConnectingUser users = _appState.GetConnectingUser(Request);
            dynamic result = await _openCon.getAccountOpeningBList(users);
            if (result.status == "ok")
            {
                dynamic data = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(data);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        /// <summary>
        /// Party opening balance list; same flow as the account list, calling getPartyOpeningBList.
        /// </summary>
        [HttpPost, Authorize, Route("api/getpaopeningbl")]
        public async Task<IActionResult> GetPaOpeningBalance([FromBody] dynamic param)
        {
            ConnectingUser users = _appState.GetConnectingUser(Request);
            dynamic result = await _openCon.getPartyOpeningBList(users);
            if (result.status == "ok")
            {
                dynamic data = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(data);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        /// <summary>
        /// Fetches one opening stock entry by passing the posted body to getOpeningStock; success
        /// returns the whole result object, as save does.
        /// </summary>
        [HttpPost, Route("api/getopeningstockbyvno"), Authorize]
        public async Task<IActionResult> getOpStock([FromBody] dynamic param)
        {
            try
            {
                ConnectingUser users = _appState.GetConnectingUser(Request);
                dynamic result = await _openCon.getOpeningStock(users, param);
                if (result.status == "ok")
                {
                    dynamic data = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(data);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception x)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(x.Message));
            }
        }

        /// <summary>
        /// Fetches an account opening balance by passing the posted body to getOpeningBalance; the
        /// response shape matches the stock lookup.
        /// </summary>
        [HttpPost, Route("api/getacopeningblbyvno"), Authorize]
        public async Task<IActionResult> getAcOpBl([FromBody] dynamic param)
        {
            try
            {
                ConnectingUser users = _appState.GetConnectingUser(Request);
                dynamic result = await _openCon.getOpeningBalance(users, param);
                if (result.status == "ok")
                {
                    dynamic data = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(data);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception x)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(x.Message));
            }
        }

        /// <summary>
        /// Calls getPreviousAccountOpeningBalance with the posted body; success and failure shapes
        /// match the other by-vno lookups.
        /// </summary>
        [HttpPost, Route("api/getprevacopeningbl"), Authorize]
        public async Task<IActionResult> getPreviousAccountOpeningBalance([FromBody] dynamic param)
        {
            try
            {
                ConnectingUser users = _appState.GetConnectingUser(Request);
                dynamic result = await _openCon.getPreviousAccountOpeningBalance(users, param);
                if (result.status == "ok")
                {
                    dynamic data = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(data);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception x)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(x.Message));
            }
        }
    }
}
