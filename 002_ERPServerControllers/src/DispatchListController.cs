/*
 * Exposes authorized POST endpoints that each hand the request body and the calling user to
 * DispatchListDal and turn its reply into an HTTP result. Every action follows one path: resolve
 * the ConnectingUser from the request through AppState, await the matching data-access method,
 * then return 200 with the serialized reply when its status is "ok", or 400 otherwise. Any
 * exception thrown along the way becomes a 400 carrying only the exception message. The only state
 * shared between actions is the injected data-access object, AppState and one indented serializer
 * setting built in the constructor.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using Hangfire;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace ERPServer.Controllers
{
    public class DispatchListController : Controller
    {
        /// <summary>
        /// Data-access object that does the real querying; each action forwards to the method of
        /// the same name on it.
        /// </summary>
        ERPServer.DataAccess.DispatchListDal _divCon;
        private AppState _appState { get; }
        /// <summary>
        /// Built once per controller instance so every success response is serialized with
        /// indentation; error responses use default settings instead.
        /// </summary>
        private Newtonsoft.Json.JsonSerializerSettings _serializerSettings;
        public DispatchListController(ERPServer.DataAccess.DispatchListDal divCon, AppState appState)
        {
            this._divCon = divCon;
            this._appState = appState;
            _serializerSettings = new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented };
        }
        /// <summary>
        /// Same pattern as the other actions: because queryObj is dynamic, the call to _divCon is
        /// bound at run time, so returnResult is dynamic too and a reply without a status member
        /// throws inside the try and ends as a 400.
        /// </summary>
        [Authorize]
        [HttpPost()]
        [Route("api/getDispatchList")]
        public async Task<IActionResult> getDispatchList([FromBody] dynamic queryObj)
        {
            try
            {
                // The user is resolved before the data-access call so that call receives the
                // caller's context along with the body.
                ConnectingUser connectUser = _appState.GetConnectingUser(this.Request);
                var returnResult = await _divCon.getDispatchList(connectUser, queryObj);
                // The comparison is case-sensitive and exact, so any status other than "ok",
                // including "OK" or null, takes the error branch.
                if (returnResult.status == "ok")
                {
                    // On success the whole reply object, status included, is serialized into the
                    // response, not just its result.
                    string resultJson = JsonConvert.SerializeObject(returnResult, _serializerSettings);
                    return Ok(resultJson);
                }
                else
                {
                    // On failure only the result payload is sent back, so the client sees whatever
                    // error detail the data-access layer put there.
                    return BadRequest(JsonConvert.SerializeObject(returnResult.result));
                }
            }
            catch (Exception ex)
            {
                // The message is serialized as a JSON string, so a message such as Timeout reaches
                // the client as the quoted text "Timeout"; the stack trace is not sent.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
        [Authorize]
        [HttpPost()]
        [Route("api/getDeliveryProdList")]
        public async Task<IActionResult> getDeliveryProdList([FromBody] dynamic queryObj)
        {
            try
            {
                ConnectingUser connectUser = _appState.GetConnectingUser(this.Request);
                var returnResult = await _divCon.getDeliveryProdList(connectUser, queryObj);
                if (returnResult.status == "ok")
                {
                    string resultJson = JsonConvert.SerializeObject(returnResult, _serializerSettings);
                    return Ok(resultJson);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(returnResult.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
        [Authorize]
        [HttpPost()]
        [Route("api/getTrnMain")]
        public async Task<IActionResult> getTrnMain([FromBody] dynamic queryObj)
        {
            try
            {
                ConnectingUser connectUser = _appState.GetConnectingUser(this.Request);
                var returnResult = await _divCon.getTrnMain(connectUser, queryObj);
                if (returnResult.status == "ok")
                {
                    string resultJson = JsonConvert.SerializeObject(returnResult, _serializerSettings);
                    return Ok(resultJson);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(returnResult.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
        /// <summary>
        /// Unlike the other actions, the body binds to a typed sequence of VDP, so this call is
        /// bound at compile time and returnResult has the declared return type of
        /// getWarrentyProdList.
        /// </summary>
        [Authorize]
        [HttpPost()]
        [Route("api/getWarrentyProdList")]
        public async Task<IActionResult> getWarrentyProdList([FromBody] IEnumerable<VDP> queryObj)
        {
            try
            {
                ConnectingUser connectUser = _appState.GetConnectingUser(this.Request);
                var returnResult = await _divCon.getWarrentyProdList(connectUser, queryObj);
                if (returnResult.status == "ok")
                {
                    string resultJson = JsonConvert.SerializeObject(returnResult, _serializerSettings);
                    return Ok(resultJson);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(returnResult.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
        [Authorize]
        [HttpPost()]
        [Route("api/getSalesModeList")]
        public async Task<IActionResult> getSalesModeList([FromBody] dynamic queryObj)
        {
            try
            {
                ConnectingUser connectUser = _appState.GetConnectingUser(this.Request);
                var returnResult = await _divCon.getSalesModeList(connectUser, queryObj);
                if (returnResult.status == "ok")
                {
                    string resultJson = JsonConvert.SerializeObject(returnResult, _serializerSettings);
                    return Ok(resultJson);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(returnResult.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
        [Authorize]
        [HttpPost()]
        [Route("api/getGRNList")]
        public async Task<IActionResult> getGRNList([FromBody] dynamic queryObj)
        {
            try
            {
                ConnectingUser connectUser = _appState.GetConnectingUser(this.Request);
                var returnResult = await _divCon.getGRNList(connectUser, queryObj);
                if (returnResult.status == "ok")
                {
                    string resultJson = JsonConvert.SerializeObject(returnResult, _serializerSettings);
                    return Ok(resultJson);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(returnResult.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
        /// <summary>
        /// Same flow as the other actions, except the success response carries only the result
        /// payload.
        /// </summary>
        [Authorize]
        [HttpPost()]
        [Route("api/getGRNItemDetail")]
        public async Task<IActionResult> getGRNItemDetail([FromBody] dynamic queryObj)
        {
            try
            {
                ConnectingUser connectUser = _appState.GetConnectingUser(this.Request);
                var returnResult = await _divCon.getGRNItemDetail(connectUser, queryObj);
                if (returnResult.status == "ok")
                {
                    // Only returnResult.result is serialized here, so clients of this endpoint get
                    // the detail data without the status wrapper that the other endpoints include.
                    string resultJson = JsonConvert.SerializeObject(returnResult.result, _serializerSettings);
                    return Ok(resultJson);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(returnResult.result));
                }
            }
            catch (Exception ex)
            {
                // As in every action, errors from user lookup, the data-access call or
                // serialization all end here as a 400 with the message only.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
