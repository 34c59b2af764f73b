/*
 * Exposes authorized HTTP endpoints that read and update sales hierarchy and MSS data by
 * forwarding each request to _commonDal. Each action resolves the connecting user from the request
 * through _appState and passes it to the data layer, followed by any route or body values. A DAL
 * status of "ok" becomes a 200 response and any other status becomes a 400 carrying the serialized
 * result. The body is a JSON string produced by JsonConvert, not the object itself. Some actions
 * send the whole FunctionResponse and others send only its result, and only some apply
 * _serializerSettings.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;
using ERPServer.Options;
using ERPServer.Models;
using System;
using System.Threading.Tasks;

using ImsPosLibraryCore.DataAccessLayer;
using Microsoft.AspNetCore.Authorization;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        [Authorize]
        [HttpGet("api/getSalesOfficer/{acid}")]
        public async Task<IActionResult> getSalesOfficer(string acid)
        {
            try
            {
                // The user is resolved from the incoming request before the DAL call, so every
                // query below is scoped by whoever _appState identifies as the caller.
                var connectingUser = _appState.GetConnectingUser(this.Request);
                var qLogCall = new FunctionResponse();
                qLogCall = await _commonDal.getSalesOfficer(connectingUser, acid);
                // The comparison is exact and case-sensitive, so "OK", null or any other status
                // falls to the 400 branch.
                if (qLogCall.status == "ok")
                {
                    // The whole FunctionResponse is serialized, so the client receives status and
                    // result together, using Json.NET defaults rather than _serializerSettings.
                    var response = JsonConvert.SerializeObject(qLogCall);
                    return new OkObjectResult(response);
                }
                else

                    return new BadRequestObjectResult(JsonConvert.SerializeObject(qLogCall.result));
            }
            catch (Exception e)
            {

                // Any exception, whether from resolving the user or from the DAL, is reduced to
                // its message serialized as a JSON string and returned as 400.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }



        
        [Authorize]
        [HttpGet("api/getTerritoryManager/{type}/{PARENT}")]
        public async Task<IActionResult> getTerritoryManager(string type, string PARENT)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(this.Request);
                var qLogCall = new FunctionResponse();
                // Both values come from the route path and are passed in the order type and then
                // PARENT. A request such as api/getTerritoryManager/X/Y hands "X" and "Y" straight
                // through without checks here.
                qLogCall = await _commonDal.getTerritoryManager(connectingUser, type, PARENT);
                if (qLogCall.status == "ok")
                {
                    var response = JsonConvert.SerializeObject(qLogCall);
                    return new OkObjectResult(response);
                }
                else

                    return new BadRequestObjectResult(JsonConvert.SerializeObject(qLogCall.result));
            }
            catch (Exception e)
            {

                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }



        [Authorize]
        [HttpGet("api/getActiveMSS")]
        public async Task<IActionResult> getActiveMSS()
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(this.Request);
                var qLogCall = new FunctionResponse();
                // Only the connecting user is passed, so the selection of active records rests
                // entirely on the DAL.
                qLogCall = await _commonDal.getActiveMSS(connectingUser);
                if (qLogCall.status == "ok")
                {
                    var response = JsonConvert.SerializeObject(qLogCall);
                    return new OkObjectResult(response);
                }
                else

                    return new BadRequestObjectResult(JsonConvert.SerializeObject(qLogCall.result));
            }
            catch (Exception e)
            {

                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }



        /// <summary>
        /// The paging DTO has no binding attribute, so MVC model binding fills it from the request,
        /// typically the query string on a GET.
        /// </summary>
        [HttpGet("api/getInActiveMSSPagedList")]

        [Authorize]
        public async Task<IActionResult> getInActiveMSSPagedList(PagedQueryRequestDto query)
        {

            // This action has no try block, so an exception from user lookup or the DAL leaves the
            // action instead of becoming a 400 with the message.
            var connectingUser = _appState.GetConnectingUser(Request);
            var qLogCall = new FunctionResponse();

            qLogCall = await _commonDal.getInActiveMSSPagedList(connectingUser, query);
            if (qLogCall.status == "ok")
            {
                // Only the result is serialized, with _serializerSettings, so the client gets the
                // paged payload without the status wrapper used by the other list endpoints.
                var response = JsonConvert.SerializeObject(qLogCall.result, _serializerSettings);
                return new OkObjectResult(response);

            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(qLogCall.result));
            }
        }


        [Authorize]
        [HttpGet("api/getActiveInactiveMSS")]
        public async Task<IActionResult> getActiveInactiveMSS()
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(this.Request);
                var qLogCall = new FunctionResponse();
                // It mirrors getActiveMSS, but the DAL is asked for active and inactive MSS
                // together.
                qLogCall = await _commonDal.getActiveInactiveMSS(connectingUser);
                if (qLogCall.status == "ok")
                {
                    var response = JsonConvert.SerializeObject(qLogCall);
                    return new OkObjectResult(response);
                }
                else
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(qLogCall.result));
            }
            catch (Exception e)
            {

                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }
        /// <summary>
        /// The body binds to a plain Object and reaches the DAL unchanged, so the controller
        /// neither checks nor reshapes it.
        /// </summary>
        [HttpPost("api/SaveproducToMSS")]
        [Authorize]
        public async Task<IActionResult> SaveproducToMSS([FromBody] Object param)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                var qLogCall = new FunctionResponse()
                {
                    status = "error",
                    result = "invalid"

                };

                qLogCall = await _commonDal.SaveproducToMSS(connectingUser, param);
                if (qLogCall.status == "ok")
                {
                    // On success the full FunctionResponse is returned with _serializerSettings
                    // applied, unlike the GET endpoints that use defaults.
                    var response = JsonConvert.SerializeObject(qLogCall, _serializerSettings);
                    return new OkObjectResult(response);

                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(qLogCall.result));
                }
            }
            catch (Exception e)
            {

                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }

        [HttpGet("api/getSalesHierarchyMaster")]
        [Authorize]
        public async Task<IActionResult> getSalesHierarchyMaster()
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(this.Request);
                var qLogCall = new FunctionResponse();
                qLogCall = await _commonDal.getSalesHierarchyMaster(connectingUser);
                if (qLogCall.status == "ok")
                {
                    // Only the result is sent, so callers read the hierarchy directly without
                    // unwrapping a status field.
                    var response = JsonConvert.SerializeObject(qLogCall.result, _serializerSettings);
                    return new OkObjectResult(response);
                }
                else

                    return new BadRequestObjectResult(JsonConvert.SerializeObject(qLogCall.result));
            }
            catch (Exception e)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }

        [HttpPost("api/updateSalesHierarchy")]
        [Authorize]
        public async Task<IActionResult> updateSalesHierarchy([FromBody] Object param)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                var qLogCall = new FunctionResponse()
                {
                    status = "error",
                    result = "invalid"

                };

                // The raw body object goes to the DAL together with the caller, and the returned
                // status alone decides between 200 and 400.
                qLogCall = await _commonDal.updateSalesHierarchy(connectingUser, param);
                if (qLogCall.status == "ok")
                {
                    var response = JsonConvert.SerializeObject(qLogCall, _serializerSettings);
                    return new OkObjectResult(response);

                }
                else
                {
                    // The failure payload is the DAL result serialized without
                    // _serializerSettings, so it may be formatted differently from the success
                    // body.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(qLogCall.result));
                }
            }
            catch (Exception e)
            {

                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }
    }
}
