/*
 * Exposes four authorized HTTP endpoints that list, save and query counter products. Each one
 * resolves the calling user from the request through AppState and passes that user, plus any
 * request body, to CounterProductDal. A status of "ok" yields 200 and anything else yields 400.
 * The list endpoint returns only the payload, while the other three serialize the whole result
 * object on success.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ERPServer.Options;
using ERPServer.DataAccess;
using ERPServer.Models;

using Newtonsoft.Json;
using Microsoft.Extensions.FileProviders;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.DataAccessLayer;
using Microsoft.AspNetCore.Authorization;
using Hangfire;
using Microsoft.AspNetCore.Http.Extensions;

namespace ERPServer.Controllers
{
    public class CounterProductController : Controller
    {
        private ERPServer.DataAccess.CounterProductDal _divCon;
        private AppState _appState { get; }
        private JsonSerializerSettings _serializerSettings;

        public CounterProductController(ERPServer.DataAccess.CounterProductDal divCon, AppState appState)
        {
            _appState = appState;
            _divCon = divCon;
            // Indented formatting applies only where these settings are passed; several error
            // paths below serialize without them and so produce compact JSON.
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented
            };
        }
        [HttpGet]
        [Authorize]
        [Route("api/getCounterProductList")]
        public async Task<IActionResult> Get()
        {

            // The Dal receives this user on every call.
            ConnectingUser logedinUser = _appState.GetConnectingUser(Request);
            var result = await _divCon.getCounterProductList(logedinUser);
            if (result.status == "ok")
            {
                var response = JsonConvert.SerializeObject(result.result, _serializerSettings);
                // Ok receives an already serialized string, so the response body is that JSON text
                // rather than a re-serialized object.
                return Ok(response);
            }
            // Unlike the other actions, the failure body here also uses the indented settings.
            return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        [HttpPost]
        [Route("api/saveCounterProduct")]
        [Authorize]
        public async Task<IActionResult> saveCounterProduct([FromBody] object param)
        {
            ConnectingUser logedinUser = _appState.GetConnectingUser(Request);
            var result = await _divCon.saveCounterProduct(logedinUser, param);

            if (result.status == "ok")
            {
                // The whole result, status included, is serialized, not just its payload.
                var row = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(row);
            }
            // There is no try/catch in this action, so an exception from the Dal leaves the action
            // unhandled rather than becoming a 400.
            return BadRequest(JsonConvert.SerializeObject(result.result));
        }
        [Authorize]
        [HttpPost]
        [Route("api/getCounterProduct")]
        public async Task<IActionResult> getCounterProduct([FromBody] object queryObj)
        {
            try
            {
                ConnectingUser logedinUser = _appState.GetConnectingUser(Request);
                var result = await _divCon.getCounterProduct(logedinUser, queryObj);
                if (result.status == "ok")
                {
                    var response = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(response);
                }
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception exp)
            {

                // The message is serialized as a JSON string, so the body arrives quoted, such as
                // "Timeout" becoming "\"Timeout\"".
                return BadRequest(JsonConvert.SerializeObject(exp.Message));
            }

        }
     
        [Authorize]
        [HttpPost]
        [Route("api/getWarehouseWiseCounterProduct")]
        public async Task<IActionResult> getWarehouseWiseCounterProduct([FromBody] object queryObj)
        {
            try
            {
                ConnectingUser logedinUser = _appState.GetConnectingUser(Request);
                // Follows the same status check and exception handling as getCounterProduct and
                // differs only in the Dal method called.
                var result = await _divCon.getWarehouseWiseCounterProduct(logedinUser, queryObj);
                if (result.status == "ok")
                {
                    var response = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(response);
                }
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception exp)
            {

                return BadRequest(JsonConvert.SerializeObject(exp.Message));
            }

        }
    }
}
