using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public class SalesmanTypeController : Controller
    {
        private SalesmanTypeDAL _salesmanTypeDAL;
        private JsonSerializerSettings _serializerSettings;	
        private AppState _appState { get; }

        public SalesmanTypeController(SalesmanTypeDAL salesmanTypeDAL, AppState appState)
        {
            _salesmanTypeDAL = salesmanTypeDAL;
            _appState = appState;		
            // One settings instance is shared by every endpoint in this controller so successful
            // replies are serialized the same way.
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented// Json will be formated when serialized.
            };
        }

        [HttpGet, Authorize, Route("api/getAllSalesmanTypeList")]
        public async Task<IActionResult> getAllSalesmanTypeList()
        {
            // Get the UserName and database which user has passed in the header of request eg UserName and Database.
            // then get the connecting user detail from AppState.cs.
            ConnectingUser criteria = _appState.GetConnectingUser(this.Request);

            var response = await _salesmanTypeDAL.getSalesmanTypeList(criteria);
            // Any status other than exactly "ok", including null, falls through to the 400 reply;
            // the comparison is case-sensitive.
            if (response.status == "ok")
            {
                string result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                // The payload is already a JSON string, so the client receives it as a serialized
                // string value rather than as a raw object.
                return new OkObjectResult(result);
            }

            // something went wrong
            // send status 400 and error message in json format
            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));	
        }

        /// <summary>
        /// Paging values are bound from the query string into the request object and passed to the
        /// data layer unchanged.
        /// </summary>
        [HttpGet, Authorize, Route("api/getAllSalesmanTypePagedList")]
        public async Task<IActionResult> getAllSalesmanTypePagedList(PagedQueryRequestDto query)
        {
            // Get the UserName and database which user has passed in the header of request eg UserName and Database.
            // then get the connecting user detail from AppState.cs.
            ConnectingUser criteria = _appState.GetConnectingUser(this.Request);

            var response = await _salesmanTypeDAL.getSalesmanTypePagedList(criteria, query);
            if (response.status == "ok")
            {
                string result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }

            // something went wrong
            // send status 400 and error message in json format
            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));	
        }

        [Authorize, HttpPost, Route("api/getSalesmanType")]
        public async Task<IActionResult> getSalesmanType([FromBody] object queryObj)
        {
            // Only this endpoint catches exceptions, turning any failure from the untyped body or
            // the data layer into a 400 carrying just the exception message.
            try
            {
                // Get the UserName and database which user has passed in the header of request eg UserName and Database.
                // then get the connecting user detail from AppState.cs.
                ConnectingUser criteria = _appState.GetConnectingUser(this.Request);
                
                var response = await _salesmanTypeDAL.getSalesmanType(criteria, queryObj);
                if (response.status == "ok")
                {
                    // Unlike the list endpoints, success here serializes the whole response, so
                    // callers receive status and result together rather than the bare result.
                    string result = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(result);
                }

                // something went wrong
                // send status 400 and error message in json format
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));	
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpPost, Authorize, Route("api/saveSalesmanType")]
        public async Task<IActionResult> saveSalesmanType([FromBody] FunctionRequest<SalesManTypeDto> param)
        {
            // Get the UserName and database which user has passed in the header of request eg UserName and Database.
            // then get the connecting user detail from AppState.cs.
            ConnectingUser criteria = _appState.GetConnectingUser(this.Request);

            var response = await _salesmanTypeDAL.saveSalesmanType(criteria, param);
            if (response.status == "ok")
            {
                // Like getSalesmanType, success returns the full response object, not only its
                // result.
                string result = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(result);
            }

            // something went wrong
            // send status 400 and error message in json format
            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
        }
    }
}
