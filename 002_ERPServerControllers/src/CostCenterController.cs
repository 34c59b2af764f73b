/*
 * Exposes cost center reads, saves and deletes as authorized HTTP endpoints that hand the work to
 * a data access object. Each action resolves the calling user from the request through the shared
 * app state, then passes that user and any payload to the matching data access method. It checks
 * the returned status string: "ok" gives a 200 response with indented JSON, and any other value
 * gives a 400 response with the result payload in compact JSON. Only the single-record get and the
 * delete actions catch exceptions, turning the message into a 400 body.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ERPServer.DataAccess;
using ERPServer.Options;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class CostCenterController : Controller
    {
        private readonly CostCenterDal _costcon;
        /// <summary>
        /// Built once in the constructor and used only for success responses, so error bodies use
        /// default settings and are not indented.
        /// </summary>
        private readonly JsonSerializerSettings _serializerSettings;

        private AppState _appState { get; }
        public CostCenterController(CostCenterDal CostCon, AppState appState)
        {
            _costcon = CostCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getCostCenterList")]
        public async Task<IActionResult> getCostCenterList()
        {
            // The resolved user goes down with every data call, so the data layer can scope or
            // check the work for that user.
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var result = await _costcon.getCostCenterList(connectingUser);

            if (result.status == "ok")
            {
                // Only the inner payload is sent on success here, unlike the POST actions, which
                // send the whole result including its status.
                var returnstr = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(returnstr);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getCostCenterPagedList")]
        public async Task<IActionResult> getCostCenterPagedList(PagedQueryRequestDto options)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var result = await _costcon.getCostCenterPagedList(connectingUser, options);

            if (result.status == "ok")
            {
                var returnstr = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(returnstr);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllCostCenterList")]
        public async Task<IActionResult> getAllCostCenterList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var result = await _costcon.getAllCostCenterList(connectingUser);

            if (result.status == "ok")
            {
                var returnstr = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(returnstr);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/getCostCenter")]
        public async Task<IActionResult> getCostCenter([FromBody]FunctionRequest<COSTCENTER> queryObj)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
                var result = await _costcon.getCostCenter(connectingUser, queryObj);

                if (result.status == "ok")
                {
                    // The whole result object is serialized, so the client receives the status
                    // field along with the payload.
                    var returnstr = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(returnstr);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception ex)
            {
                // Any exception from user lookup or the data call becomes a 400 whose body is the
                // message as a JSON string, not a server error.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveCostCenter")]
        public async Task<IActionResult> saveCostCenter([FromBody]FunctionRequest<COSTCENTER> param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            // There is no try block here, so an exception from this call is left to the
            // framework's error handling instead of becoming a 400.
            var result = await _costcon.saveCostCenter(connectingUser, param);

            if (result.status == "ok")
            {
                var returnstr = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(returnstr);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/deleteCostCenter")]
        public async Task<IActionResult> deleteCostCenter([FromBody]FunctionRequest<COSTCENTER> queryObj)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
                // Failure and exception handling match getCostCenter: a non-ok status sends only
                // the payload, and a thrown error sends its message.
                var result = await _costcon.deleteCostCenter(connectingUser, queryObj);

                if (result.status == "ok")
                {
                    var returnstr = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(returnstr);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
