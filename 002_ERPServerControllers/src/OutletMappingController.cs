/*
 * Two authorized endpoints save and read outlet mappings. Each resolves the calling user from the
 * request and passes that login, with the request data, to OutletMappingDAL. Both share one shape.
 * A FunctionResponse with status "ok" is returned whole as indented JSON in a 200. Any other
 * status returns only its result in a 400. Exceptions become a 400 carrying the JSON-encoded
 * message.
 */
using Dapper;
using ERPServer.DataAccess;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public class OutletMappingController : Controller
    {
        private OutletMappingDAL _outletMappingCon;
        JsonSerializerSettings _serializerSettings;

        #region "Objects"
        private AppState _appState { get; }
        #endregion "Objects"

        public OutletMappingController(OutletMappingDAL outletMappingCon, AppState appState)
        {
            _outletMappingCon = outletMappingCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveOutletMapping")]
        public async Task<IActionResult> saveOutletMapping([FromBody] OutletMappingDto param)
        {
            try
            {
                var erplogin = _appState.GetConnectingUser(this.Request);

                // The body is bound from JSON into OutletMappingDto and is passed to the DAL
                // together with the login resolved above.
                FunctionResponse response = await _outletMappingCon.saveOutletMapping(erplogin, param);

                if (response.status == "ok")
                {
                    var output = JsonConvert.SerializeObject(response, _serializerSettings);
                    return Ok(output);
                }
                else
                {
                    // Error bodies are serialized without _serializerSettings, so they come out
                    // unindented, unlike the success body.
                    return BadRequest(JsonConvert.SerializeObject(response.result));
                }

            }
            catch (Exception ex)
            {
                // The message is JSON-encoded, so the client receives a quoted JSON string,
                // matching the shape of the error branch above.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
        [HttpGet]
        [Authorize]
        [Route("api/getOutletMapping")]
        public async Task<IActionResult> getOutletMapping([FromQuery] string? param)
        {
            try
            {
                var erplogin = _appState.GetConnectingUser(this.Request);

                FunctionResponse response = await _outletMappingCon.getOutletMapping(erplogin, param);

                if (response.status == "ok")
                {
                    var output = JsonConvert.SerializeObject(response, _serializerSettings);
                    return Ok(output);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(response.result));
                }

            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
