/*
 * Exposes authorized HTTP endpoints for consumption entries, item code and menu lookups, paged
 * menu item, price and branch lists, and item price changes. Every action resolves the calling
 * user from the request through the shared AppState and hands that user to the matching
 * ConsumptionDAL method, along with any body or query values the action passes on. Each action
 * then checks the returned status: "ok" yields a 200 and anything else a 400. In both cases the
 * response carries a payload already serialized to a JSON string with Newtonsoft. Actions differ
 * mainly in which part of the DAL result they send back: result2, result, or the whole result
 * object.
 */
using ERPServer.DataAccess;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System;


using System.Web;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Net.Mail;
using Newtonsoft.Json;
using ImsPosLibraryCore.BusinessModels;
using ERPServer.Options;
using ImsPosLibraryCore.Models;

namespace ERPServer.Controllers
{
    /// <summary>
    /// No route prefix is declared on the class, so each action's Route attribute carries its full
    /// path under api/.
    /// </summary>
    public class ConsumptionController : Controller
    {
        /// <summary>
        /// Data-access layer that performs the work behind every endpoint, supplied through the
        /// constructor.
        /// </summary>
        private ConsumptionDAL _ConsumpCon;
        /// <summary>
        /// Supplies the ConnectingUser for each request and is not reassigned after construction.
        /// </summary>
        private AppState _appState { get; }
        /// <summary>
        /// Used by every success path and most failure paths, so their JSON comes out indented. The
        /// failure paths that omit it produce compact JSON.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        public ConsumptionController(ConsumptionDAL ConsumpCon, AppState appState)
        {
            _ConsumpCon = ConsumpCon;
            _appState = appState;
            // Indentation is the only setting changed, so everything else keeps Newtonsoft
            // defaults.
            _serializerSettings = new JsonSerializerSettings
            {

                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }

        /// <summary>
        /// Takes an untyped body and passes it to the DAL unchanged. Because the result is dynamic,
        /// status, result and result2 are resolved only at run time, and a missing member throws
        /// instead of failing to compile.
        /// </summary>
        [HttpPost, Authorize]
        [Route("api/checkConsumptionEntryDate")]
        public async Task<IActionResult> ConsumptionDateCheck([FromBody] object param)
        {
            // Resolved from the current Request and passed as the first argument to the DAL call.
            ConnectingUser _user = _appState.GetConnectingUser(Request);

            dynamic result = await _ConsumpCon.CheckConsumptionDate(_user, param);

            // On success only result2 is returned, while result supplies the error payload on
            // failure.
            if (result.status == "ok")
            {
                var result2 = JsonConvert.SerializeObject(result.result2, _serializerSettings);
                return new OkObjectResult(result2);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }


        /// <summary>
        /// Follows the same dynamic pattern as the date check: the body goes to the DAL as is, and
        /// result2 or result is returned depending on status.
        /// </summary>
        [HttpPost, Authorize]
        [Route("api/getConsumptionEntryList")]
        public async Task<IActionResult> GetList([FromBody] object param)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);

            dynamic result = await _ConsumpCon.GetConsumptionList(_user, param);

            if (result.status == "ok")
            {
                var result2 = JsonConvert.SerializeObject(result.result2, _serializerSettings);
                return new OkObjectResult(result2);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        /// <summary>
        /// Unlike the list endpoints, a successful save returns the whole DAL result, status
        /// included, rather than one member of it.
        /// </summary>
        [HttpPost, Authorize]
        [Route("api/saveConsumption")]
        public async Task<IActionResult> saveConsumption([FromBody] object param)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);

            var result = await _ConsumpCon.SaveConsumption(_user, param);

            if (result.status == "ok")
            {
                var result2 = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(result2);
            }
            else
            {
                // This failure payload is serialized without the indented settings.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }
        

        /// <summary>
        /// Takes no input beyond the caller, so the DAL receives only the user.
        /// </summary>
        [Authorize, HttpGet]
        [Route("api/getAllConsumption")]
        public async Task<IActionResult> Get()
        {

            ConnectingUser _user = _appState.GetConnectingUser(Request);

            var result = await _ConsumpCon.getAllConsumption(_user);
            if (result.status == "ok")
            {
                var result2 = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(result2);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }

        }
        
        
        [Authorize, HttpPost, Route("api/getConsumptionFromID")]
        public async Task<IActionResult> getConsumptionFromID([FromBody] object queryObj)
        {
            // Only this action catches exceptions. Anything thrown while resolving the user or
            // querying the DAL becomes a 400 instead of leaving the action.
            try
            {
                ConnectingUser _user = _appState.GetConnectingUser(Request);

                var result = await _ConsumpCon.getConsumptionFromID(_user, queryObj);
                if (result.status == "ok")
                {
                    // Success returns the whole DAL result, so clients see its status alongside
                    // the data.
                    var result2 = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(result2);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }
            } 

            catch (Exception ex)
            {
                // The exception message is serialized as a JSON string literal and becomes the
                // whole 400 body.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }           
            
        }
                
        /// <summary>
        /// The DAL call takes only the caller. A success returns the result member indented, as
        /// does a failure.
        /// </summary>
        [HttpGet, Authorize]
        [Route("api/getAllMcodeNAME")]
        public async Task<IActionResult> getAllMcodeNAME([FromBody] object param)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);

            var result = await _ConsumpCon.getAllMcodeNAME(_user);

            if (result.status == "ok")
            {
                var result2 = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(result2);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }
        
        /// <summary>
        /// Paging, sort and filter values come from the query string and are forwarded unchanged.
        /// An absent currentPage or maxResultCount binds as 0 and an absent sort or filters as
        /// null, so the DAL decides what those mean.
        /// </summary>
        [Authorize]
        [HttpGet, Route("api/getAllMenuItemPaged")]
        public async Task<IActionResult> getAllMenuItemPaged([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, object OrderBy = null)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);

            var result = await _ConsumpCon.getAllMenuItemPaged(_user, currentPage, maxResultCount , sort, filters);
            if (result.status == "ok")
            {
                var result2 = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(result2);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }


        /// <summary>
        /// Same flow as the menu item list, differing only in the DAL method called.
        /// </summary>
        [Authorize]
        [HttpGet, Route("api/getAllMenuItemPricePaged")]
        public async Task<IActionResult> getAllMenuItemPricePaged([FromQuery] int currentPage, [FromQuery] int maxResultCount , [FromQuery] string sort, [FromQuery] string filters, object OrderBy = null)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);

            // Query values reach the DAL in the same order as the menu item list: page, page size,
            // sort, filters.
            var result = await _ConsumpCon.getAllMenuItemPricePaged(_user, currentPage, maxResultCount , sort , filters );           
            
             if (result.status == "ok")
            {
                var result2 = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(result2);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        
        /// <summary>
        /// Branch list counterpart of the two paged endpoints above, with identical binding and
        /// response handling.
        /// </summary>
        [Authorize]
        [HttpGet, Route("api/getAllBranchListPaged")]
        public async Task<IActionResult> getAllBranchListPaged([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, object OrderBy = null)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);

            var result = await _ConsumpCon.getAllBranchListPaged(_user, currentPage, maxResultCount , sort , filters );

            if (result.status == "ok")
            {
                var result2 = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(result2);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
            
        }
        

        /// <summary>
        /// menuCode and mCode come from the query string, and either binds as null when absent.
        /// </summary>
        [HttpGet, Authorize]
        [Route("api/getItemDetailForPriceChang")]
        public async Task<IActionResult> getItemDetailForPriceChange([FromQuery] string menuCode, [FromQuery] string mCode)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);

            var result = await _ConsumpCon.getItemDetailForPriceChange(_user, menuCode, mCode );
            if (result.status == "ok")
            {
                // Success returns the whole DAL result rather than only its result member.
                var result2 = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(result2);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }  
               
        }
        
        /// <summary>
        /// The price-change body is forwarded untyped. Success echoes the whole DAL result, and
        /// failure sends only its result member.
        /// </summary>
        [HttpPost, Authorize]
        [Route("api/addItemPrice")]
        public async Task<IActionResult> addItemPriceChange([FromBody] object saveObject)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);

            var result = await _ConsumpCon.addItemPriceChange(_user, saveObject);
            if (result.status == "ok")
            {
                var result2 = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(result2);
            }
            else
            {
                // Compact JSON is used here, as on the other failure paths that skip the shared
                // settings.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }         
        }
        
    }
}
