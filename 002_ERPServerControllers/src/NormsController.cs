/*
 * Exposes authorized HTTP endpoints for recipe and norm settings, and delegates all work to
 * NormsSettingDAL. Each action gets the caller's ConnectingUser from the request through AppState.
 * It passes that user, plus any bound input, to a DAL method that returns a FunctionResponse. A
 * status of "ok" becomes a 200 response and anything else a 400, with the body already serialized
 * to a JSON string. Some actions serialize only the response's result while others serialize the
 * whole response, so clients see two payload shapes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Models.normsSetting;
using Newtonsoft.Json;
using ImsPosLibraryCore.Models;
using ERPServer.Options;

namespace ERPServer.Controllers
{
    /// <summary>
    /// Uses Controller rather than an API controller base, so parameters without binding attributes
    /// fall back to MVC model binding from form, route and query values.
    /// </summary>
    public class NormsController : Controller
    {
        /// <summary>
        /// Data-access object supplied by dependency injection; every endpoint forwards its work
        /// here.
        /// </summary>
        private NormsSettingDAL _normsCon;
        /// <summary>
        /// Resolves the calling user from the current request; every action calls it first.
        /// </summary>
        private AppState _appState { get; }
        /// <summary>
        /// Shared by most actions; because the JSON is produced here, the result objects carry a
        /// finished string rather than the model.
        /// </summary>
        JsonSerializerSettings _serializerSettings;
        public NormsController(NormsSettingDAL normsCon, AppState appState)
        {
            _normsCon = normsCon;
            _appState = appState;
            // Indented output applies only where these settings are passed; the error branches of
            // saveNorms and getReceipeListByID serialize without them, so those bodies are
            // compact.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpPost]
        [Authorize]
        [Route("api/getReceipeItemList")]
        public async Task<IActionResult> getReceipeItemList()
        {
            // The [Authorize] attribute has already rejected unauthenticated callers before this
            // lookup runs.
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            var result = await _normsCon.getnormsetting(cu);
            if (result.status == "ok")
            {
                // Only the payload is sent, so the client gets no status field and can tell
                // success only from the HTTP code.
                var json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveReceipeItem")]
        public async Task<IActionResult> saveNorms([FromBody]FunctionRequest<receipemain> param)
        {
            ConnectingUser cu =  _appState.GetConnectingUser(Request);

            var result = await _normsCon.saveNormSetting(cu, param);
            if (result.status == "ok")
            {
                // Unlike the list endpoints, the whole FunctionResponse, including its status, is
                // sent back on success.
                var json = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                // On failure only the payload is returned, serialized with default settings.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getReceipeListByEdit")]
        public async Task<IActionResult> getReceipeListByEdit(PagedQueryRequestDto query)
        {
            // The query is bound from request values, typically the query string, because this is
            // a GET without a body attribute.
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            FunctionResponse result = await _normsCon.getReceipeListByEdit(cu, query);
            if (result.status == "ok")
            {
                var json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }
        [HttpPost]
        [Authorize]
        [Route("api/getReceipeListByID")]
        public async Task<IActionResult> getReceipeListByID([FromBody]FunctionRequest<ENOID> queryObj)
        {
            // This is the only action that catches exceptions, so a failure in the user lookup or
            // the DAL here becomes a 400 instead of propagating.
            try
            {
                ConnectingUser cu = _appState.GetConnectingUser(Request);

                var result = await _normsCon.getReceipeListByID(cu, queryObj);
                if (result.status == "ok")
                {
                    var json = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(json);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception ex)
            {
                // The body is the exception message encoded as a JSON string literal, for example
                // "\"Timeout\"", not an object.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
        [HttpPost]
        [Authorize]
        [Route("api/deleteNorms")]
        public async Task<IActionResult> deleteNorms([FromBody]object deleteObj)
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            // The untyped body goes to the DAL unchanged; its expected shape is defined by
            // deleteNormsAsync.
            var result = await _normsCon.deleteNormsAsync(cu, deleteObj);
            if (result.status == "ok")
            {
                var json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }


        [HttpGet]
        [Authorize]
        [Route("api/checkReceipe")]
        public async Task<IActionResult> checkReceipe([FromBody]object queryObj)
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            // Only the connecting user reaches the DAL; queryObj is bound but never forwarded.
            var result = await _normsCon.CheckReceipe(cu);
            if (result.status == "ok")
            {
                var json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/checkNormsItemTransaction")]
        public async Task<IActionResult> checkNormsItemTransaction([FromQuery]string MCODE)
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            // MCODE comes from the query string and is passed on as given; if the parameter is
            // absent it arrives as null.
            var result = await _normsCon.CheckNormsTransaction(cu, MCODE);
            if (result.status == "ok")
            {
                // Both branches return the full response object, so the client can read the status
                // on success and on failure alike.
                var json = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result, _serializerSettings));
            }
        }


        [HttpPost]
        [Authorize]
        [Route("api/getReceipeProdList")]
        public async Task<IActionResult> getReceipeProdList([FromBody]object data)
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            // The raw body object goes straight to the DAL, which interprets it and shapes the
            // response.
            var result = await _normsCon.getReceipeProdList(cu, data);
            if (result.status == "ok")
            {
                var json = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getMenuItemList")]
        public async Task<IActionResult> getMenuItemList(PagedQueryRequestDto query)
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            // Paging and filtering are done by the DAL from the bound query; only the result
            // payload is returned.
            FunctionResponse result = await _normsCon.getMenuItemList(cu, query);
            if (result.status == "ok")
            {
                var json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getItemListExceptService")]
        public async Task<IActionResult> getItemListExceptService(PagedQueryRequestDto query)
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            // Same paged pattern as getMenuItemList; which items are excluded is decided inside
            // getItemListWithoutService.
            FunctionResponse result = await _normsCon.getItemListWithoutService(cu, query);
            if (result.status == "ok")
            {
                var json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }



    }
}
