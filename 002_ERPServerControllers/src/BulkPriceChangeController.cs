/*
 * An ASP.NET Core controller exposing authorized endpoints for bulk price changes: paging items,
 * saving a bulk change, and listing batches, category items and group items. Each action gets the
 * calling user from the request through AppState and passes it, with the route, query or body
 * values, to BulkPriceChangeDAL. The returned FunctionResponse becomes a 200 result when status is
 * "ok" and a 400 result otherwise. Results carry a string already serialized with Newtonsoft
 * rather than an object. The three lookup actions also catch exceptions and return them as a 200
 * result whose status is "error".
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class BulkPriceChangeController : Controller
    {
        AppState _appState { get; }
        private BulkPriceChangeDAL _bulkPriceDal;
        JsonSerializerSettings _serializerSettings;

        public BulkPriceChangeController
            (BulkPriceChangeDAL bulkpriceDal, AppState appState)
        {
            _bulkPriceDal = bulkpriceDal;
            _appState = appState;
            // Indented output applies only where these settings are passed. Some failure branches
            // call SerializeObject without them and produce compact JSON.
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented,
            };
        }

        [Route("api/getItemPagedListForPriceChange"), HttpGet]
        [Authorize]
        public async Task<IActionResult> getItemPagedListForPriceChange(PagedQueryRequestDto query)
        {
            // The query is bound from the query string, since it has no [FromBody] and the action
            // is an HttpGet.
            ConnectingUser connectionUser = _appState.GetConnectingUser(this.Request);
            FunctionResponse result = await _bulkPriceDal.getItemPagedListForPriceChange(connectionUser, query);

            if (result.status == "ok")
            {

                // Only the inner result is serialized here, so the client gets the payload without
                // the status wrapper. The other actions send the whole FunctionResponse.
                string resultSt = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(resultSt);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }

        }


        [Route("api/bulkPriceChangeSave"), HttpPost]
        [Authorize]
        public async Task<IActionResult> bulkPriceChangeSave([FromBody] FunctionRequest<BulkPriceChange> param)
        {
            ConnectingUser connectionUser = _appState.GetConnectingUser(this.Request);
            var result = await _bulkPriceDal.bulkPriceChangeSave(connectionUser, param);

            if (result.status == "ok")
            {
                // On success the whole FunctionResponse, including status, is serialized with
                // indentation.
                var resultSt = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(resultSt);
            }
            else
            {
                // On failure only result.result is sent, without the shared settings, so its
                // formatting differs from the success body.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }

        [Route("api/getItemWiseBatch/{mcode}/{warehouse}"), HttpGet]
        [Authorize]
        public async Task<IActionResult> getItemWiseBatch(string mcode, string warehouse)
        {
            // The try covers both the user lookup and the DAL call. A thrown exception becomes a
            // 200 result, so clients must check the status field and not just the HTTP code.
            try
            {
                ConnectingUser connectionUser = _appState.GetConnectingUser(this.Request);
                var result = await _bulkPriceDal.getItemWiseBatch(connectionUser, mcode, warehouse);

                if (result.status == "ok")
                {
                    var resultSt = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(resultSt);
                }
                else
                {
                    // Unlike the save action, the failure body here is the full FunctionResponse,
                    // serialized compactly.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result));
                }

            }
            catch (Exception e)
            {


                // This object is handed to the result unserialized, so the framework's output
                // formatter writes it rather than Newtonsoft with the indented settings.
                return new OkObjectResult(new FunctionResponse()
                {
                    status = "error",
                    result = "Error on controller on getting batch list. Error Details:" + e.Message
                });

            }
        }


        [Route("api/getCategoryWiseItemList/{MCAT}"), HttpGet]
        [Authorize]
        public async Task<IActionResult> getCategoryWiseItemList(string MCAT)
        {
            try
            {
                ConnectingUser connectionUser = _appState.GetConnectingUser(this.Request);
                // MCAT comes straight from the route segment and is passed unchanged to the DAL.
                var result = await _bulkPriceDal.getCategoryWiseItemList(connectionUser, MCAT);

                if (result.status == "ok")
                {
                    var resultSt = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(resultSt);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result));
                }

            }
            catch (Exception e)
            {


                // The error text is the same fixed prefix used by the other lookup actions,
                // followed by the exception message.
                return new OkObjectResult(new FunctionResponse()
                {
                    status = "error",
                    result = "Error on controller on getting batch list. Error Details:" + e.Message
                });

            }
        }


        [Route("api/getGroupWiseItemList/{MCODE}/{GROUPNAME}"), HttpGet]
        [Authorize]
        public async Task<IActionResult> getGroupWiseItemList(string MCODE, string GROUPNAME)
        {
            try
            {
                ConnectingUser connectionUser = _appState.GetConnectingUser(this.Request);
                // Both route segments are required to match this route, and both are passed
                // unchanged to the DAL.
                var result = await _bulkPriceDal.getGroupWiseItemList(connectionUser, MCODE, GROUPNAME);

                if (result.status == "ok")
                {
                    var resultSt = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(resultSt);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result));
                }

            }
            catch (Exception e)
            {


                return new OkObjectResult(new FunctionResponse()
                {
                    status = "error",
                    result = "Error on controller on getting batch list. Error Details:" + e.Message
                });

            }
        }
    }
}
