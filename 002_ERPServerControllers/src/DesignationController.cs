/*
 * Exposes three HTTP endpoints for designation records. Each one resolves the calling user from
 * the request through AppState, passes that user and any body to DesignationDal, and turns the
 * returned status into a 200 or 400 response. Success bodies are JSON strings with indented
 * formatting. The list endpoint returns only the result payload, while the save and get endpoints
 * return the whole response object. Only the get endpoint catches exceptions.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using Hangfire;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class DesignationController : Controller
    {
        private DesignationDal _divCon { get; set; }
        JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }
        public DesignationController(DesignationDal divCon, AppState appState)
        {
            _divCon = divCon;
            _appState = appState;
            // These indented settings are reused by every success path, but the error bodies of
            // save and get serialize without them, so only list errors come out indented.
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented,
            };

        }


        [Microsoft.AspNetCore.Mvc.HttpGet]
        [AllowAnonymous]
        [Microsoft.AspNetCore.Mvc.Route("api/getDesignationList")]
        public async Task<IActionResult> GetDesignationList()
        {
            ConnectingUser _connectuser = _appState.GetConnectingUser(Request);
            var result = await _divCon.getDesignationList(_connectuser);
            // Any status other than the exact string "ok", null included, falls through to the 400
            // branch.
            if (result.status == "ok")
            {
                var response = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(response);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }

        }
        [Microsoft.AspNetCore.Mvc.HttpPost]

        [Microsoft.AspNetCore.Mvc.Route("api/saveDesignation")]
        public async Task<IActionResult> saveDesignation([FromBody] object param)
        {
            ConnectingUser _connectuser = _appState.GetConnectingUser(Request);
            var result = await _divCon.SaveDesignation(_connectuser, param);
            if (result.status == "ok")
            {
                // Serializes the whole response, status field included, rather than just its
                // result.
                var response = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(response);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }

        }

        [Microsoft.AspNetCore.Mvc.HttpPost]
        [Microsoft.AspNetCore.Mvc.Route("api/getDesignation")]
        [Authorize]
        public async Task<IActionResult> getDivision([Microsoft.AspNetCore.Mvc.FromBody] object queryObj)
        {
            try
            {
                ConnectingUser _connectuser = _appState.GetConnectingUser(Request);
                // The route attribute maps this action to api/getDesignation; the method name
                // plays no part in routing here.
                FunctionResponse result = await _divCon.getDesignation(_connectuser, queryObj);
                if (result.status == "ok")
                {
                    var response = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(response);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }


            }
            catch (Exception ex)
            {
                // Only the exception message goes back to the caller, serialized as a JSON string
                // with a 400 status.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }

        }


    }
}
