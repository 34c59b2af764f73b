/*
 * Authorized HTTP endpoints for job cards, with lookups for tables, supervisors, mechanics,
 * customers and job descriptions, plus saving and fetching a card and a business dashboard. Each
 * action builds a ConnectingUser from the current request through the shared app state and passes
 * it to the job-card data access object, along with the raw body for POST routes. The returned
 * status decides the response: exactly "ok" gives 200 and anything else gives 400. The body in
 * both cases is a string already serialized with Newtonsoft.
 */
using ERPServer.Controllers;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Newtonsoft.Json;
using SchemeEngine;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class JobCardController : Controller
    {

        /// <summary>
        /// Data access object that every action delegates to; it comes from the constructor, so its
        /// lifetime is set by the dependency-injection registration.
        /// </summary>
        private DataAccess.JobCardDAL _JobCardCon;
        /// <summary>
        /// Shared indented formatting used for most success bodies; some error paths below
        /// serialize without it and produce compact JSON.
        /// </summary>
        private Newtonsoft.Json.JsonSerializerSettings _serializerSettings;
        /// <summary>
        /// Getter-only property assigned once in the constructor; it supplies the ConnectingUser
        /// for every call.
        /// </summary>
        private Options.AppState _appState
        {
            get;
        }

        public JobCardController(DataAccess.JobCardDAL JobCardCon, Options.AppState appState)
        {
            _JobCardCon = JobCardCon;
            this._appState = appState;
            // Built once per controller instance and reused by every action on it.
            _serializerSettings = new Newtonsoft.Json.JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
            };
        }


        [Authorize]
        [HttpGet("api/getTableList")]
        public async Task<IActionResult> getTableList()
        {
            // The user object is built before the data call, so any failure there surfaces before
            // the database is touched; this action has no try block, so such an exception
            // propagates to the pipeline.
            ConnectingUser _connectingObj = _appState.GetConnectingUser(this.Request);
            var result = await _JobCardCon.getTableList(_connectingObj);
            // The check is case-sensitive ordinal string equality, so "OK" or a null status takes
            // the 400 path.
            if (result.status == "ok")
            {
                // Only the payload goes out on success, not the status wrapper; this is the
                // pattern for all the GET lookups except the dashboard.
                var dataResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(dataResult);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        [Authorize]
        [HttpGet("api/getJobCardList")]
        public async Task<IActionResult> Get()
        {
            ConnectingUser _connectingObj = _appState.GetConnectingUser(this.Request);
            // The route name differs from the method name Get, so clients must call
            // api/getJobCardList.
            var result = await _JobCardCon.getJobCardList(_connectingObj);
            if (result.status == "ok")
            {
                var dataResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(dataResult);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        [Authorize]
        [HttpGet("api/getAllSuperVisorName")]
        public async Task<IActionResult> getAllSuperVisorName()
        {
            ConnectingUser _connectingObj = _appState.GetConnectingUser(this.Request);
            var result = await _JobCardCon.getAllSuperVisorName(_connectingObj);
            if (result.status == "ok")
            {
                var dataResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(dataResult);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        [Authorize]
        [HttpGet("api/getAllMACHANIC")]
        public async Task<IActionResult> getAllMACHANIC()
        {
            ConnectingUser _connectingObj = _appState.GetConnectingUser(this.Request);
            var result = await _JobCardCon.getAllMACHANIC(_connectingObj);
            if (result.status == "ok")
            {
                var dataResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(dataResult);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        [Authorize]
        [HttpGet("api/getJobCardMain")]
        public async Task<IActionResult> getJobCardMain()
        {
            // Unlike getJobCardFromID, this takes no identifier and passes only the connecting
            // user.
            ConnectingUser _connectingObj = _appState.GetConnectingUser(this.Request);
            var result = await _JobCardCon.getJobCardMain(_connectingObj);
            if (result.status == "ok")
            {
                var dataResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(dataResult);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }


        [Authorize]
        [HttpPost("api/saveJobCard")]
        public async Task<IActionResult> saveJobCard([FromBody] object param)
        {
            ConnectingUser _connectingObj = _appState.GetConnectingUser(this.Request);
            var result = await _JobCardCon.saveJobCard(_connectingObj, param);
            if (result.status == "ok")
            {
                // Here the whole result, status included, is serialized rather than only
                // result.result, so clients get a different envelope than from the lookups.
                var dataResult = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(dataResult);
            }
            else
            {
                // The error body is serialized without the shared settings, so it is not indented.
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
        }


        [Authorize]
        [HttpGet("api/getCustomerList")]
        public async Task<IActionResult> getCustomerList()
        {
            ConnectingUser _connectingObj = _appState.GetConnectingUser(this.Request);
            var result = await _JobCardCon.getCustomerList(_connectingObj);
            if (result.status == "ok")
            {
                var dataResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(dataResult);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }



        /// <summary>
        /// The route keeps the spelling getJobDesciption, and clients must match it exactly.
        /// </summary>
        [Authorize]
        [HttpGet("api/getJobDesciption")]
        public async Task<IActionResult> getJobDesciption()
        {
            ConnectingUser _connectingObj = _appState.GetConnectingUser(this.Request);
            var result = await _JobCardCon.getJobDesciption(_connectingObj);
            if (result.status == "ok")
            {
                var dataResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(dataResult);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }


        /// <summary>
        /// Uses POST so the lookup key can travel in the JSON body instead of the query string.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/getJobCardFromID")]
        public async Task<IActionResult> getJobCardFromID([FromBody] object queryObj)
        {
            // Exceptions from building the user or from the data call become a 400 whose body is
            // the exception message as a JSON string; the actions without a try block let them
            // propagate instead.
            try
            {
                ConnectingUser _connectingObj = _appState.GetConnectingUser(this.Request);
                var result = await _JobCardCon.getJobCardFromID(_connectingObj, queryObj);
                if (result.status == "ok")
                {
                    // As with saveJobCard, the full result with its status goes back on success.
                    var dataResult = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(dataResult);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }


        [Authorize]
        [HttpGet("api/getBusinessDashboard")]
        public async Task<IActionResult> getBusinessDashboard()
        {
            try
            {
                ConnectingUser _connectingObj = _appState.GetConnectingUser(this.Request);
                // The action name and route say getBusinessDashboard, but the data access method
                // called is getdashboardBusiness.
                var result = await _JobCardCon.getdashboardBusiness(_connectingObj);
                if (result.status == "ok")
                {
                    var dataResult = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(dataResult);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                // Only the message is returned, not the stack trace, so the error type is lost to
                // the client.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }


    }



}
