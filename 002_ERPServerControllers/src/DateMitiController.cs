/*
 * Answers an authorized GET by resolving the calling user from the request and asking DateMitiDAL
 * for date data of the given fiscal id. A status of "ok" returns 200 with the whole response as
 * indented JSON. Any other status returns 400 with only its result. An exception returns 400 with
 * an error status and the message.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ImsPosLibraryCore.Models;
namespace ERPServer.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class DateMitiController : ControllerBase
    {
        #region Definition

        private DateMitiDAL _DateMitiDAL;    
        private JsonSerializerSettings _serializerSettings;

        private AppState _appState { get; }

        public DateMitiController(DateMitiDAL dateMitiDal,

                                AppState appState)
        {

            _appState = appState;


            _DateMitiDAL = dateMitiDal;

            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        #endregion Definition

        #region Functions

        [HttpGet, Authorize]
        public async Task<IActionResult> get(string fiscalId)
        {
            try
            {
                // Resolving the user sits inside the try, so a failure here also becomes a 400.
                ConnectingUser user = _appState.GetConnectingUser(Request);
                FunctionResponse _responce;

                _responce = await _DateMitiDAL.getDateMiti(user, fiscalId);

                if (_responce.status == "ok")
                {
                    string output = JsonConvert.SerializeObject(_responce, _serializerSettings);
                    return Ok(output);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(_responce.result, _serializerSettings));
                }
            }
            catch (Exception ex)
            {
                // GetBaseException reports the innermost exception's message, not a wrapper's.
                return BadRequest(new { status = "error", result = ex.GetBaseException().Message });
            }
        }
        #endregion
    }
}
