/*
 * Serves two authorized GET endpoints that return dashboard data on high expiry and high scheme
 * for the fiscal id given in the query. Each one resolves the calling user from the request,
 * passes that user and the id to the data-access layer, and serializes the dynamic result's
 * payload with shared settings. Status "ok" gives a 200 response, and any other status gives a
 * 400.
 */
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class DashBoardController : Controller
    {
        [HttpGet]
        
        [Authorize]
        [Route("api/getDashboardHighExpiry")]
        public async Task<IActionResult> getDashboardHighExpiry([FromQuery] string phiscalid )
        {
            var ConnectionUser = _appState.GetConnectingUser(Request);
           dynamic response = await _DashBoardDAL.getDashboardHighExpiry(ConnectionUser,phiscalid );

            // Any status other than exactly "ok" falls to the 400 branch.
            if (response.status == "ok")
            {

                // The payload is serialized here, so the result wraps a ready-made JSON string.
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {

                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }


        [HttpGet]
        
        [Authorize]
        [Route("api/getDashboardHighScheme")]
        public async Task<IActionResult> getDashboardHighScheme([FromQuery] string phiscalid )
        {
            var ConnectionUser = _appState.GetConnectingUser(Request);
           // This repeats the expiry flow and differs only in the data-access call.
           dynamic response = await _DashBoardDAL.getDashboardHighScheme(ConnectionUser,phiscalid );

            if (response.status == "ok")
            {

                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {

                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }


    }
}
