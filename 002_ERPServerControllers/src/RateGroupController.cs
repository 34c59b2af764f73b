/*
 * Exposes rate group operations as authorized HTTP endpoints. Each one resolves the calling user
 * from the request through AppState and passes that user, plus any request data, to a CommonDal
 * method. The handler then checks the returned status field. Only the exact string "ok" yields a
 * 200 with an indented JSON body; anything else yields a 400 whose body is the serialized result
 * member. Some handlers serialize the whole response on success and others only its result member,
 * so the success body shape differs between routes.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

using ImsPosLibraryCore.Models;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class RateGroupController : Controller
    {
        CommonDal _commonDal;
        /// <summary>
        /// Used by every success path so those bodies are indented; failure paths serialize with
        /// Newtonsoft defaults instead.
        /// </summary>
        JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }

        public RateGroupController(CommonDal comDal, AppState appState)
        {
            _commonDal = comDal;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

      
        [HttpGet]
        [Authorize]
        [Route("api/getRateGroupList")]
        public async Task<IActionResult> Get()
        {
            // The user is resolved again on each request and handed to the data layer; the
            // controller keeps no user state between calls.
            var connectingUser = _appState.GetConnectingUser(Request);
            // The table name "rategroup" and column list "*" are passed as literals along with the
            // other fixed arguments, so this route takes no input from the client.
            var functionResponse = await _commonDal.getItemList(connectingUser,"rategroup","*",null,null,true,true);
            if (functionResponse.status == "ok")
            {
                var output = JsonConvert.SerializeObject(functionResponse.result, _serializerSettings);
                return new OkObjectResult(output);
            }
            // The status comparison is case-sensitive, so a status such as "OK" takes this 400
            // path.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
        }

        [HttpPost]
        [Route("api/saveRateGroup")]
        [Authorize]
        public async Task<IActionResult> saveRateGroup([FromBody] FunctionRequest<RateGroup> param)
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            // dynamic defers the status and result lookups to runtime, so a response lacking
            // either member throws a binder exception. This handler has no try block, so such an
            // exception is not turned into a 400 here.
            dynamic functionResponse = await _commonDal.saveRateGroup(connectingUser,param);
            if (functionResponse.status == "ok")
            {
                // The whole response is serialized here, not just result, so the status field
                // appears in the success body.
                var output = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                return new OkObjectResult(output);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllRateGroupList")]
        public async Task<IActionResult> getAllRateGroupList()
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            // Takes no request data beyond the resolved user.
            var functionResponse = await _commonDal.getAllRateGroupList(connectingUser);
            if (functionResponse.status == "ok")
            {
                var output = JsonConvert.SerializeObject(functionResponse.result, _serializerSettings);
                return new OkObjectResult(output);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
        }

        [Authorize]
        [HttpPost]
        [Route("api/getRateGroupByID")]
        public async Task<IActionResult> getRateGroupByID([FromBody] FunctionRequest<RateGroupID> queryObj)
        {
            // Exceptions from user resolution, the awaited data call or the dynamic member lookups
            // all land in the catch below.
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                dynamic functionResponse = await _commonDal.getRateGroupByID(connectingUser,queryObj);
                if (functionResponse.status == "ok")
                {
                    var output = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return new OkObjectResult(output);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
            }
            catch (Exception ex)
            {
                // Only ex.Message reaches the client, serialized as a JSON string; the exception
                // type and stack trace are dropped.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/deleteRateGroup")]
        public async Task<IActionResult> deleteCategoryMaster([FromBody] FunctionRequest<RateGroup> param)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                // The RateGroup request is passed unchanged to CommonDal.deleteCategoryMaster,
                // with the same status and error handling as the other POST handlers.
                dynamic functionResponse = await _commonDal.deleteCategoryMaster(connectingUser,param);
                if (functionResponse.status == "ok")
                {
                    var output = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return new OkObjectResult(output);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/getRateGroup")]
        public IActionResult getDivision([FromBody] object queryObj)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                // The body is accepted as an untyped object and passed through as the query, along
                // with the fixed "RateGroup" table name and "*" column list.
                dynamic functionResponse = _commonDal.getItem(connectingUser,queryObj, "RateGroup", "*");
                if (functionResponse.status == "ok")
                {
                    var output = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return new OkObjectResult(output);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getRateGroupReportList/{REPORTNAME}/{DIVISION}")]
        public async Task<IActionResult> getRateGroupReportList(string REPORTNAME,string DIVISION)
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            // Both segments reach the data layer as raw strings; this handler does not check them.
            var functionResponse = await _commonDal.GetRateGroupReportList(connectingUser, REPORTNAME, DIVISION);
            if (functionResponse.status == "ok")
            {
                var output = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                return new OkObjectResult(output);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
        }

    }
    
}
