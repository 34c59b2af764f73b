/*
 * Serves indent data through authorized HTTP endpoints. Each action gets the calling user from the
 * shared AppState and the request, then passes that user and the request data to IndentDAL. It
 * turns the DAL's status into the response: a status of "ok" gives 200 with the payload serialized
 * as JSON, and any other status gives 400 with the serialized result.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public class IndentController : Controller
    {
        IndentDAL _IndCon;

        private AppState _appState { get; }

        /// <summary>
        /// Built once in the constructor so every success response uses the same indented
        /// formatting; some error paths serialize without it.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        public IndentController(IndentDAL IndCon, AppState appState)
        {

            _IndCon = IndCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
            };


        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllIndent")]
        public async Task<IActionResult> getAllIndent()
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var result = await _IndCon.getIndentList(user);

            // Only the result payload is returned here, not the status that wraps it.
            if (result.status == "ok")
            {
                string jsonString = JsonConvert.SerializeObject(result.result, _serializerSettings);

                return new OkObjectResult(jsonString);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }





        [HttpGet]
        [Authorize]
        [Route("api/getAllIndentPagedListForPO")]
        public async Task<IActionResult> getAllIndentPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            // The page number, page size, sort and filters are read from the query object's fields
            // and passed unchanged to the DAL.
            var result = await _IndCon.getIntendForPOPagedList(user, query.currentPage, query.maxResultCount, query.sort, query.filters);

            if (result.status == "ok")
            {
                string jsonString = JsonConvert.SerializeObject(result.result, _serializerSettings);

                return new OkObjectResult(jsonString);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }







        [Authorize]
        [HttpPost]
        [Route("api/getIndent")]
        public async Task<IActionResult> getIndent([FromBody] dynamic queryObj)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                // The dynamic body reaches the DAL's getWarehouse method as received; its shape is
                // not checked at this level.
                var result = await _IndCon.getWarehouse(user, queryObj);

                if (result.status == "ok")
                {
                    // Unlike getAllIndent, the whole response, including its status, is serialized
                    // on success.
                    return new OkObjectResult(JsonConvert.SerializeObject(result, _serializerSettings));
                }

                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                // Only this action catches exceptions, and the exception message alone becomes the
                // 400 body.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }


        [HttpPost]
        [Authorize]
        [Route("api/saveIndent")]
        public async Task<IActionResult> saveIndent([FromBody] dynamic param)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse fn;

            var result = await _IndCon.SaveIndent(user, param);
            fn = result;
            // On success the full FunctionResponse is returned; on failure only its result is
            // returned, serialized without indentation.
            if (fn.status == "ok")
            {
                string jsonString = JsonConvert.SerializeObject(fn, _serializerSettings);
                return new OkObjectResult(jsonString);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(fn.result));
            }




        }



    }

}
