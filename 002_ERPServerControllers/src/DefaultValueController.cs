/*
 * Offers one authorized POST endpoint that takes a JSON list of strings from the body and passes
 * it, with the requesting user, to DefaultValueDAL.resetToDefaultValue. An "ok" FunctionResponse
 * returns the whole response as indented JSON text. Any other status gives a 400 carrying only its
 * result, and exceptions give a 400 with the innermost exception's message.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class DefaultValueController : ControllerBase
    {
        private readonly AppState _appState;
        private JsonSerializerSettings _serializerSettings;
        private readonly DefaultValueDAL _defaultValueDAL;

        public DefaultValueController(AppState appState, DefaultValueDAL defaultValueDAL)
        {
            _appState = appState; 
            _defaultValueDAL = defaultValueDAL;
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpPost]
        [Authorize]
        [Route("api/resetToDefaultValue")]
        public async Task<IActionResult> resetToDefaultValue([FromBody] List<string> values)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                // The list is forwarded as sent; an empty list or duplicate entries reach the DAL
                // unchanged.
                FunctionResponse functionResponse = await _defaultValueDAL.resetToDefaultValue(user, values);
                if(functionResponse.status == "ok")
                {
                    var data = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return Ok(data);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(functionResponse.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.GetBaseException().Message));
            }
        }
    }
}
