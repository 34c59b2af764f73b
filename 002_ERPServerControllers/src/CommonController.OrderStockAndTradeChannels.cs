/*
 * Serves authenticated HTTP endpoints for scheme numbers, transaction saving, free-stock
 * calculation, day close, sales-order stock, customer checks, a sync run and trade channel
 * lookups. Every endpoint except the sync one first resolves the caller from the request through
 * _appState, then passes that caller and the request values to a matching _commonDal method. The
 * FunctionResponse that comes back carries a status string, and that status picks the HTTP result:
 * "ok" gives 200, and anything else gives 400 with the JSON-serialized result. The endpoints
 * differ in what a 200 body holds: the bare result, a new FunctionResponse wrapper, or a
 * pre-serialized JSON string of the whole response. Most of them catch exceptions and return the
 * message as a 400 body.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ERPServer.Options;
using Microsoft.IdentityModel.Logging;
using ImsPosLibraryCore.Models;
using ERPServer.DataAccess;
using Microsoft.AspNetCore.Authorization;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {

        //Get Scheme Number Paged List
        [Route("api/getSchemeNumberPagedList")]
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> getSchemeNumberPagedList(
            [FromQuery] int currentPage,
            [FromQuery] int maxResultCount,
            [FromQuery] string sort,
            [FromQuery] string filters,
            object OrderBy = null)
        {

            // The try covers both the user lookup and the awaited data call. An exception from
            // either becomes a 400 whose body is the exception message serialized as a JSON
            // string.
            try
            {
                ConnectingUser _connectingUser = _appState.GetConnectingUser(this.Request);


                // Paging and sorting values are passed on unchanged. currentPage and
                // maxResultCount are non-nullable ints, so a missing query value binds as 0, and
                // the data layer decides what a zero page or page size means.
                FunctionResponse fnResponse = await _commonDal.getSchemeNumberPagedList(_connectingUser, currentPage, maxResultCount, sort, filters);

                string fnResponseString = JsonConvert.SerializeObject(fnResponse);

                if (fnResponse.status == "ok")
                {
                    // Unlike several endpoints below, the 200 body here is the raw result object,
                    // so the client gets the data directly with no status wrapper.
                    return new OkObjectResult(fnResponse.result);

                }
                else
                {
                    // The failure body is fnResponse.result converted to a JSON string first, so a
                    // text message from the data layer arrives as quoted JSON text.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(fnResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        //Save FTPS Trancation
        [Route("api/saveFTPSTransaction")]
        [Authorize]
        [HttpPost]
        public IActionResult saveFtpsTransactoin([FromBody] object data)
        {

            // This method has no try/catch. A failure in the user lookup, the deserialization or
            // the save call escapes to the framework instead of becoming a 400 like most other
            // endpoints.
            ConnectingUser _connectingUser = _appState.GetConnectingUser(this.Request);


            // The save call's response replaces this default before anything reads it, so this
            // value is never returned as written.
            FunctionResponse objResponse = new FunctionResponse()
            {
                status = "error",
                result = "invalid mode"
            };

            JsonSerializerSettings settings = new JsonSerializerSettings();

            // With Ignore, Json.NET skips JSON null values instead of assigning them. A property
            // sent as null keeps whatever value the SAP_Transaction_Details constructor gives it.
            settings.NullValueHandling = NullValueHandling.Ignore;

            List<SAP_Transaction_Details> ssp_transaction_items = new List<SAP_Transaction_Details>();

            // The body is bound as a plain object and turned back into JSON text with ToString
            // before deserializing. The payload must be a JSON array; a single JSON object cannot
            // become a List and throws here.
            ssp_transaction_items = JsonConvert.DeserializeObject<List<SAP_Transaction_Details>>(data.ToString(), settings);

            BatchInfo batchInfo = new BatchInfo();
            List<BatchInfo> batchInfoList = new List<BatchInfo>();

            // The whole list goes to the data layer in one call. An empty JSON array arrives there
            // as an empty list, and the data layer decides what that means.
            objResponse = _commonDal.saveFtpsTransactionDal(_connectingUser, ssp_transaction_items);

            string responseString = JsonConvert.SerializeObject(objResponse);

            if (objResponse.status == "ok")
            {
                // Success returns the bare result, as getSchemeNumberPagedList does, not the
                // wrapped form used by the endpoints below.
                return new OkObjectResult(objResponse.result);

            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(objResponse.result));
            }
           
        }

        //Common API For Free Stock Caluclation

        [Authorize]
        [HttpGet]
        [Route("api/freeStockCalculation")]
        public IActionResult freeStockCalculation(
                    [FromQuery] string mcode,
                    [FromQuery] string batch,
                    [FromQuery] double qty,
                    [FromQuery] double rate,
                    [FromQuery] double amount,
                    [FromQuery] string unit,
                    [FromQuery] string prefix,
                    [FromQuery] string vchrno)
        {
            try
            {
                ConnectingUser _connectingUser = _appState.GetConnectingUser(this.Request);



                // All eight query values are passed on unchanged. qty, rate and amount are
                // non-nullable doubles, so a missing one binds as 0 instead of failing, and the
                // data layer receives that 0.
                FunctionResponse fnResponse = _commonDal.freeStockCalculation(_connectingUser, mcode, batch, qty, rate, amount, unit, prefix, vchrno);

                if (fnResponse.status == "ok")
                {
                    // The result is wrapped again in a new FunctionResponse with status "ok". A
                    // 200 body therefore keeps the status/result shape, while a 400 body holds
                    // only the serialized result.
                    return new OkObjectResult(new FunctionResponse { status = "ok", result = fnResponse.result });
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(fnResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }


        // Day Close API
        [Authorize]
        [HttpGet]
        [Route("api/dayClose")]
        public IActionResult dayClose()
        {
            ConnectingUser _connectingUser = _appState.GetConnectingUser(this.Request);
            // The data layer status decides between 200 and 400. An exception here is not caught.
            FunctionResponse fnResponse = _commonDal.dayClose(_connectingUser);

            if (fnResponse.status == "ok")
            {
                // The wrapping matches freeStockCalculation: a 200 body carries status and result,
                // and a 400 body carries only the serialized result.
                return new OkObjectResult(new FunctionResponse { status = "ok", result = fnResponse.result });
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(fnResponse.result));
            }

        }


        // Get Remaining SO Stock List
        [Route("api/getRemainingSOStockList")]
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> getRemainingSOStockList([FromQuery] string mcode)
        {
            try
            {
                ConnectingUser _connectingUser = _appState.GetConnectingUser(this.Request);
                // mcode is passed as received. A missing query value arrives as null, and the data
                // layer decides how to handle it.
                FunctionResponse fnResponse = await _commonDal.getRemainingSOStockList(_connectingUser, mcode);

                if (fnResponse.status == "ok")
                {
                    return new OkObjectResult(new FunctionResponse { status = "ok", result = fnResponse.result });

                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(fnResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        // Send Stock Notification
        [Route("api/SendStockNotification")]
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> SendStockNotification([FromQuery] string mcode, [FromQuery] string vchrno)
        {
            try
            {
                ConnectingUser _connectingUser = _appState.GetConnectingUser(this.Request);
                // mcode and vchrno are both passed on. Only the data layer's status decides the
                // HTTP code, so a notification that fails gives a 400 only if that call reports a
                // status other than "ok".
                FunctionResponse fnResponse = await _commonDal.SendStockNotification(_connectingUser, mcode, vchrno);

                if (fnResponse.status == "ok")
                {
                    return new OkObjectResult(new FunctionResponse { status = "ok", result = fnResponse.result });

                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(fnResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }


        /// <summary>
        /// mcode comes from the URL path, not the query string. With no try/catch, any exception
        /// from the user lookup or the data call escapes to the framework.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/deleteSOstockFromRemStockList/{mcode}")]
        public async Task<IActionResult> deleteSOstockFromRemStockList(string mcode)
        {
            ConnectingUser _connectingUser = _appState.GetConnectingUser(this.Request);
            // The response is held as dynamic, so its status member and the comparison with "ok"
            // are resolved at run time. If the returned object has no status member, the runtime
            // binder throws, and nothing here catches it.
            dynamic response = await _commonDal.deleteSOstockFromRemStockList(_connectingUser, mcode);

            if (response.status == "ok")
            {
                // The success body is the whole response serialized with _serializerSettings into
                // a string, not just its result.
                return new OkObjectResult(JsonConvert.SerializeObject(response, _serializerSettings));

            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
        }


        // Check Order Sales Status
        [HttpGet]
        [Authorize]
        [Route("api/checkOrderSalesStatus")]
        public async Task<IActionResult> checkOrderSalesStatus([FromQuery] string vchrno)
        {
            try
            {
                ConnectingUser _connectingUser = _appState.GetConnectingUser(this.Request);


                FunctionResponse fnResponse = await _commonDal.checkOrderSalesStatus(_connectingUser, vchrno);

                if (fnResponse.status == "ok")
                {
                    // The full response, status included, is serialized with the shared
                    // _serializerSettings and returned as a string. Clients must parse the body
                    // text themselves to reach result.
                    var fnResponseString = JsonConvert.SerializeObject(fnResponse, _serializerSettings);
                    return new OkObjectResult(fnResponseString);

                }
                else
                {
                    // Unlike the other endpoints, the failure branch serializes the whole
                    // response, not only result. A 400 here has the same shape as a 200, so the
                    // client must read status to tell them apart.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(fnResponse, _serializerSettings));
                }
            }
            catch (Exception ex)
            {

                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }


        // Get Net Amount Customer Wise
        [Authorize]
        [HttpGet]
        [Route("api/getNetAmountCustomerWise")]
        public async Task<IActionResult> getNetAmountCustomerWise([FromQuery] string BILLTO, [FromQuery] decimal NETAMNT)
        {
            try
            {
                ConnectingUser _connectingUser = _appState.GetConnectingUser(this.Request);
                // NETAMNT binds as a non-nullable decimal, so a missing value reaches the data
                // layer as 0 along with BILLTO.
                FunctionResponse fnResponse = await _commonDal.getNetAmountCustomerWise(_connectingUser, BILLTO,NETAMNT);

                if (fnResponse.status == "ok")
                {
                    var fnResponseString = JsonConvert.SerializeObject(fnResponse, _serializerSettings);
                    return new OkObjectResult(fnResponseString);

                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(fnResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        // Check Customer Trading Status
        [Authorize]
        [HttpGet]
        [Route("api/checkCustomerStatus")]
        public async Task<IActionResult> checkCustomerStatus([FromQuery] string TRNAC)
        {
            try
            {
                ConnectingUser _connectingUser = _appState.GetConnectingUser(this.Request);
                // TRNAC is passed as received. A 200 body is the full serialized response, while a
                // 400 body is only the serialized result.
                FunctionResponse fnResponse = await _commonDal.checkCustomerStatus(_connectingUser, TRNAC);

                if (fnResponse.status == "ok")
                {
                    var fnResponseString = JsonConvert.SerializeObject(fnResponse, _serializerSettings);
                    return new OkObjectResult(fnResponseString);

                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(fnResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        // Auto Sync Service
        [Route("api/AutoSyncService")]
        [Authorize]
        [HttpGet]
        public async Task<FunctionResponse> autoSyncService()
        {
            // The sync does not use the calling user. A new AutoSync is created on every request
            // and awaited to completion before the reply is built.
            var cs = new AutoSync();
            await cs.RunSync();

            // The method returns FunctionResponse instead of IActionResult, so the framework
            // serializes it as a 200. An exception from RunSync is not caught here and is never
            // turned into a 400 by this method.
            return new FunctionResponse() { status = "ok", result = "Sync completed" };
        }


        // Get Trade Channel
        [Authorize]
        [HttpGet]
        [Route("api/getTradeChannel")]
        public async Task<IActionResult> getTradeChannel()
        {
            try
            {
                ConnectingUser _connectingUser = _appState.GetConnectingUser(this.Request);
                // The caller is the only input passed to the data layer for this lookup.
                FunctionResponse fnResponse = await _commonDal.getTradeChannel(_connectingUser);

                if (fnResponse.status == "ok")
                {
                    var fnResponseString = JsonConvert.SerializeObject(fnResponse, _serializerSettings);
                    return new OkObjectResult(fnResponseString);

                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(fnResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }


        //Get Trade Type
        [Authorize]
        [HttpGet]
        [Route("api/getTradeType")]
        public async Task<IActionResult> getTradeType([FromQuery] string channelParentCode)
        {
            try
            {
                ConnectingUser _connectingUser = _appState.GetConnectingUser(this.Request);
                // channelParentCode is passed as received; getOutletType takes the same parent
                // channel code argument.
                FunctionResponse fnResponse = await _commonDal.getTradeType(_connectingUser,channelParentCode);

                if (fnResponse.status == "ok")
                {
                    var fnResponseString = JsonConvert.SerializeObject(fnResponse, _serializerSettings);
                    return new OkObjectResult(fnResponseString);

                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(fnResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }


        //Outlet Type
        [Authorize]
        [HttpGet]
        [Route("api/getOutletType")]
        public async Task<IActionResult> getOutletType([FromQuery] string channelParentCode)
        {
            try
            {
                ConnectingUser _connectingUser = _appState.GetConnectingUser(this.Request);
                // The flow is the same as getTradeType, step for step; only the data-layer method
                // differs.
                FunctionResponse fnResponse = await _commonDal.getOutletType(_connectingUser, channelParentCode);

                if (fnResponse.status == "ok")
                {
                    var fnResponseString = JsonConvert.SerializeObject(fnResponse, _serializerSettings);
                    return new OkObjectResult(fnResponseString);

                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(fnResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        //TradeId
        [Authorize]
        [HttpGet]
        [Route("api/getTradeId")]
        public async Task<IActionResult> getTradeId()
        {
            try
            {
                ConnectingUser _connectingUser = _appState.GetConnectingUser(this.Request);
                FunctionResponse fnResponse = await _commonDal.getTradeId(_connectingUser);

                if (fnResponse.status == "ok")
                {
                    // The body is serialized with Json.NET default settings, not
                    // _serializerSettings. Naming, null or formatting options in the shared
                    // settings do not apply to this body.
                    var fnResponseString = JsonConvert.SerializeObject(fnResponse);
                    return new OkObjectResult(fnResponseString);

                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(fnResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }


        //TradeName
        [Authorize]
        [HttpGet]
        [Route("api/getTradeName")]
        public async Task<IActionResult> getTradeName([FromQuery] string tradeid)
        {
            try
            {
                ConnectingUser _connectingUser = _appState.GetConnectingUser(this.Request);
                FunctionResponse fnResponse = await _commonDal.getTradeName(_connectingUser, tradeid);

                if (fnResponse.status == "ok")
                {
                    // As in getTradeId, serialization uses default settings. tradeid is passed as
                    // received, so a missing query value arrives as null.
                    var fnResponseString = JsonConvert.SerializeObject(fnResponse);
                    return new OkObjectResult(fnResponseString);

                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(fnResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

    
        }
}
