/*
 * Serves occupation records over HTTP. Each endpoint gets the calling user from the request
 * through AppState and passes it, with any request body, to OccupationDal. The returned
 * FunctionResponse is turned into JSON text: a status of "ok" gives a 200 result and anything else
 * gives a 400. The list endpoint allows anonymous callers, while the save and single-record
 * endpoints require authorization.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public class OccupationController : Controller
    {
        private AppState _appState { get; set; }
        OccupationDal _divCon;
        JsonSerializerSettings _serializerSettings;

        public OccupationController(OccupationDal divCon, AppState appState)
        {
            _divCon = divCon;
            _appState = appState;
            // Indented formatting applies only where these settings are passed; the 400 bodies in
            // saveOccupation and getDivision are serialized without them, so they come out
            // compact.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }

        #region HTTPGETRequests

        [HttpGet]
        [AllowAnonymous]
        [Route("api/getOccupationList")]
        public async Task<IActionResult> getOccupationList()
        {
            var conUser = _appState.GetConnectingUser(this.Request);
            var result = await _divCon.getOccupationList(conUser);
            if (result.status == "ok")
            {
                // Only the payload in result.result goes into the body here, whereas both POST
                // endpoints serialize the whole FunctionResponse, including its status.
                string json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(json);
            }

            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        #endregion HTTPGETRequests

        #region HTTPPOSTRequests

        [Authorize]
        [HttpPost]
        [Route("api/saveOccupation")]
        public async Task<IActionResult> saveOccupation([FromBody] Object param)
        {
            var conUser = _appState.GetConnectingUser(this.Request);
            FunctionResponse result;

            // The body is bound as an untyped object and handed to the data layer as it is, with
            // no checks on its shape in this method.
            result = await _divCon.saveOccupation(conUser, param);

            if (result.status == "ok")
            {
                string json = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(json);
            }

            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
        }

        [Authorize]
        [HttpPost]
        [Route("api/getOccupation")]
        public async Task<IActionResult> getDivision([FromBody] Object queryObj)
        {
            // Only this endpoint catches exceptions; it turns the exception message into a 400
            // body instead of letting the exception propagate.
            try
            {
                var conUser = _appState.GetConnectingUser(this.Request);
                var result = await _divCon.getOccupation(conUser, queryObj);
                if (result.status == "ok")
                {
                    var masterslist = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(masterslist);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception theException)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(theException.Message));
            }
        }

        #endregion HTTPPOSTRequests

    }
}
