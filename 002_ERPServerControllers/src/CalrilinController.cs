/*
 * Exposes one authorized GET endpoint that fetches price-check data for the product code MCODE
 * through CalrilinDAL on behalf of the calling user. The DAL response comes back as indented JSON
 * text in a 200, or as a 400 when its status is not "ok".
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ERPServer.DataAccess;
using ERPServer.Options;

namespace ERPServer.Controllers
{
    public class CalrilinController : ControllerBase
    {
        #region "Objects"
        private readonly CalrilinDAL _calrilinDal;
        JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }
        #endregion "Objects"
        public CalrilinController(CalrilinDAL calrilinDal, AppState appState)
        {
            _calrilinDal = calrilinDal;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }
        [HttpGet]
        [Authorize]
        [Route("api/gerProductPriceForCheck/{MCODE}")]
        public async Task<IActionResult> CheckMultiplePriceofProduct(string MCODE)
        {
            try
            {
                var login = _appState.GetConnectingUser(this.Request);
                var result = await _calrilinDal.getProductPriceForCheck(login, MCODE);
                // Any status other than "ok" yields a 400 holding only the inner result payload,
                // not the whole response object.
                if (result.status == "ok")
                    return Ok(JsonConvert.SerializeObject(result, _serializerSettings));
                else
                    return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
            catch (Exception e)
            {
                // Any exception, including one raised while resolving the user, becomes a 400
                // whose body is the raw message text rather than serialized JSON.
                return BadRequest(e.Message);
            }
        }
    }
}
