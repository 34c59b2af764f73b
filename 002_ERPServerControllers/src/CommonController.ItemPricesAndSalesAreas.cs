/*
 * Serves authorized HTTP endpoints for item data: payment modes, batches, units, prices,
 * discounts, stock, schemes and sales areas, plus one action that runs day-end processing. Each
 * action gets the caller from the request through _appState and passes that user, with values from
 * the route, query string or body, to one _commonDal method. It then wraps the result in an HTTP
 * response. The actions share no state beyond these members. Errors are handled in three ways:
 * most actions catch exceptions and still answer 200 with a FunctionResponse whose status is
 * "error", some answer 400, and the paged payment-mode action catches nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ImsPosLibraryCore.Models;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.BusinessModels;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {

        /// <summary>
        /// Returns the payment-mode account list for the mode named in the route, unchanged. An
        /// exception becomes a 200 reply holding a FunctionResponse with status "error" and the
        /// exception message added to a fixed prefix.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getpaymentmodelist/{paymentmodename}")]
        public IActionResult getpaymentmodelist(string paymentmodename)
        {
            try
            {
                // The caller is resolved from the request before the data call, so the data layer
                // gets the connecting user along with the lookup values, as in every action below.
                var connectingUser = _appState.GetConnectingUser(Request);

                var response = _commonDal.getPaymentModeAccountList(connectingUser, paymentmodename);

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting paymentlist.Error details:" + er.Message
                });
            }
        }

        /// <summary>
        /// Paged form of the payment-mode list. Paging, sort and filters come from the query string
        /// and the mode name from the route. A missing numeric query value binds as 0 and a missing
        /// string as null, and all are passed on without checks.
        /// </summary>
        [Route("api/getpaymentmodepagedlist/{paymentmodename}")]
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> getpaymentmodepagedlist([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, string paymentmodename)
        {



            // This action has no try block, so an exception here or in the data layer is not
            // turned into a FunctionResponse and is left to the framework's own handling.
            var connectingUser = _appState.GetConnectingUser(Request);

            FunctionResponse functionResponse = new FunctionResponse
            {
                status = "error",
                result = "invalid mode",
            };

            string json;

            var response =await _commonDal.getpaymentmodepagedlist(connectingUser, paymentmodename, currentPage, maxResultCount, sort, filters);

            functionResponse = response;

            json = JsonConvert.SerializeObject(functionResponse);

            // Only status "ok" counts as success, and then the client gets just the result payload
            // without the FunctionResponse wrapper.
            if (functionResponse.status == "ok")
            {
                return new OkObjectResult(functionResponse.result);
            }
            else
            {
                // For any other status, the result is first serialized to JSON text, so the 400
                // body is that text rather than the object. For example, a string result invalid
                // arrives as the quoted text "invalid".
                return new BadRequestObjectResult( JsonConvert.SerializeObject(functionResponse.result));
            }

        }
     /// <summary>
     /// Returns the batches of one item code across a set of warehouses. The body must be present
     /// and must carry a non-empty mcode. Either failure is thrown and reported by the catch as a
     /// 200 FunctionResponse with status "error".
     /// </summary>
     [HttpPost]
      [Authorize]
      [Route("api/getBatchListOfItem")]
        public async Task<IActionResult> getBatchListOfItem([FromBody] McodeRequest mcodeRequest)
        {
            try
            {
                var warehouses = new string[] { };
                if(mcodeRequest == null)
                {
                    throw new Exception("request body is empty");
                }
                if(string.IsNullOrEmpty(mcodeRequest.mcode))
                {
                    throw new Exception("request mcode is not found");
                }

                var mcode = mcodeRequest.mcode;
                // A null or empty warehouses array falls back to a default; a non-empty one is
                // passed on as sent.
                if (mcodeRequest.warehouses == null  || mcodeRequest.warehouses.Count()==0)
                {
                    // The default is one array element whose text is sellable','free, not two
                    // elements, so the data layer receives a single entry.
                    warehouses = new string[] { "sellable','free" };
                }
                else
                {
                       warehouses = mcodeRequest.warehouses;
                }

                var connectingUser = _appState.GetConnectingUser(Request);

                // Both the warehouses array and the request's single warehouse value are passed
                // on, together with the onlynonexpireditem flag.
                var response =await _commonDal.getBatchListOfItem(connectingUser, mcode,warehouses,mcodeRequest.onlynonexpireditem,mcodeRequest.warehouse);

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                                          {
                    status = "error",
                    result = "Error on controller on getting batchlist.Error details:" + er.Message
                });
            }
        }


        /// <summary>
        /// Looks up details for a list of product entries in one data-layer call. Only a null body
        /// is rejected; an empty list is passed on as it is.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/getProductDetailsListOfItem")]
        public async Task<IActionResult> GetProductDetailsListOfItem([FromBody] List<ProductDetail> productDetails)
        {
            try
            {
                if (productDetails == null)
                {
                    throw new Exception("Proudct Details List is not found");
                }

                var connectingUser = _appState.GetConnectingUser(Request);

                var response = await _commonDal.getProdcutDetailsOfItem(connectingUser, productDetails);

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting batchlist.Error details:" + er.Message
                });
            }
        }

        /// <summary>
        /// Returns the alternative units of the item code in the route, unchanged. Several actions
        /// from here on share the same batchlist failure text, so the message alone does not tell
        /// which endpoint failed.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getAltUnitsOfItem/{mcode}")]
        public IActionResult getAltUnitsOfItem(string mcode)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);                

                var response = _commonDal.getAltUnitsOfItem(connectingUser, mcode);

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting batchlist.Error details:" + er.Message
                });
            }

        }


        /// <summary>
        /// Returns batch-wise multiple prices of an item, chosen by item code, voucher prefix,
        /// warehouse and barcode from the query string. None of these are checked, so a missing one
        /// reaches the data layer as null.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getProuductMultiplePriceBatchWise")]

        public IActionResult GetProductMulitplePirce([FromQuery] string mcode, [FromQuery] string voucherPrefix, [FromQuery] string warehouse, [FromQuery] string barcode)
        {

            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                var response = _commonDal.getMulitplePriceOfItemBatchWise(connectingUser, mcode, voucherPrefix, warehouse, barcode);


                // The result is serialized here with _serializerSettings, and that text is what
                // goes into the 200 reply. So these settings, not the framework's output options,
                // decide how the response object is laid out.
                string responseJSon = JsonConvert.SerializeObject(response, _serializerSettings);

                return new OkObjectResult(responseJSon);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting batchlist.Error details:" + er.Message
                });
            }

        }

        /// <summary>
        /// Edit-mode form of the batch-wise price lookup. It takes a voucher number in VCHRNO in
        /// place of prefix and barcode, and serializes the result with the same
        /// _serializerSettings.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getPrductMultiplePriceInEdit")]

        public IActionResult getPrductMultiplePriceInEdit([FromQuery] string mcode,[FromQuery]string VCHRNO,[FromQuery]string warehouse)
        {

            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                var response = _commonDal.getMulitplePriceOfItemBatchWiseINEdit(connectingUser, mcode, VCHRNO, warehouse);


                string responseJSon = JsonConvert.SerializeObject(response, _serializerSettings);

                return new OkObjectResult(responseJSon);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting batchlist.Error details:" + er.Message
                });
            }

        }

        /// <summary>
        /// Returns the units of the item code in the route through getAllUnitsOfItem, a different
        /// data-layer method from the one behind getAltUnitsOfItem. The result is passed through
        /// unchanged.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getAllUnitsOfItem/{mcode}")]
        public IActionResult getAllUnitsOfItem(string mcode)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                var response = _commonDal.getAllUnitsOfItem(connectingUser, mcode);

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting batchlist.Error details:" + er.Message
                });
            }

        }

        /// <summary>
        /// Returns rate-group-wise rates for an item code within a division. Both values come from
        /// the query string and are passed on without checks.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getRateGroupWiseRATE")]

        public IActionResult getRateGroupWiseRATE([FromQuery] string mcode,[FromQuery] string division)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                var response = _commonDal.getRategroupwiserate(connectingUser, mcode,division);

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting batchlist.Error details:" + er.Message
                });
            }

        }

        /// <summary>
        /// Gets item-related discounts. The whole FunctionRequest wrapper, not just its data, goes
        /// to getItemWiseDiscount, and the result is serialized with _serializerSettings as in the
        /// price lookups.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/getItemRealtedDiscount")]
        public IActionResult getItemRealeatedDiscount([FromBody] FunctionRequest<ItemDiscountParameter> itemParam)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                var response = _commonDal.getItemWiseDiscount(connectingUser,itemParam);


                string responseJSon = JsonConvert.SerializeObject(response,_serializerSettings);

                return new OkObjectResult(responseJSon);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting batchlist.Error details:" + er.Message
                });
            }
        }

            /// <summary>
            /// Fetches earlier opening information for one batch of an item. Here the data layer's
            /// status sets the HTTP code: "ok" gives 200 with the response serialized by
            /// _serializerSettings, and anything else gives 400 with the FunctionResponse as
            /// returned.
            /// </summary>
            [HttpGet]
        [Authorize]
        [Route("api/getBatchWiseOPPreviousItemInfo/{mcode}/{batchCode}")]
        public async Task<IActionResult> GetBatchWiseOPPreviousItemInfo(string mcode, string batchCode )
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);



                var response = await _commonDal.getBatchWiseOPPreviousItemInfo(connectingUser, mcode, batchCode);


                if (response.status == "ok")
                {
                    string responseJSon = JsonConvert.SerializeObject(response, _serializerSettings);

                    return new OkObjectResult(responseJSon);

                }
                else
                {
                    return new BadRequestObjectResult(response);
                }

            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting batchlist.Error details:" + er.Message
                });
            }
        }


        /// <summary>
        /// Returns all selling prices of the item code in the route, passing the data-layer result
        /// through unchanged.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getAllSellingPirceOfItem/{mcode}")]
        public IActionResult GetAllSellingPirceOfItem (string mcode)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                var response = _commonDal.GetAllSellingPriceOfItem(connectingUser, mcode);

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting batchlist.Error details:" + er.Message
                });
            }
        }

        /// <summary>
        /// Returns stock data from the date in the route. Route values match parameter names
        /// regardless of case, so the lastpulledDate segment binds to lastPulledDate. A segment
        /// that does not parse as a date leaves the nullable parameter null, and null is passed on.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getStock/{lastpulledDate}")]
        public async Task<IActionResult> GetStocksOfItems(DateTime? lastPulledDate)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                var response = await _commonDal.GetStocks(connectingUser, lastPulledDate); ;

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting GetStockofItems.Error details:" + er.Message
                });
            }
        }



        /// <summary>
        /// Checks stock transactions for an item code and batch. Failures here answer 400 instead
        /// of 200, with the exception message in result and the exception object itself in result2.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/checkstocktransaction/{mcode}/{batch}")]
        public async Task<IActionResult> CheckStockTransaction(string mcode,string batch){
            try
            {
                if(string.IsNullOrEmpty(mcode))
                {
                    throw new Exception("mcode sent is empty");
                }

                // An empty batch is replaced by the text N/A before the lookup, so the data layer
                // always receives a non-empty batch value.
                if(string.IsNullOrEmpty(batch))
                {
                    batch = "N/A";
                }



                var connectingUser = _appState.GetConnectingUser(Request);
                var response = await _commonDal.CheckStockTransaction(connectingUser,mcode,batch);

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new BadRequestObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = er.Message,
                    result2 = er
                    
                });
            }
        }

        
        /// <summary>
        /// Returns schemes with batch detail for an item code and division. Branch is an optional
        /// last route segment and is null when left out. Only mcode is checked, and errors answer
        /// 400 with the message and the exception, as in CheckStockTransaction.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/GetSchemeWithBatch/{mcode}/{division}/{branch?}")]
        public async Task<IActionResult> GetSchemeWithBatch(string mcode,string division,string branch){
            try
            {
                if(string.IsNullOrEmpty(mcode))
                {
                    throw new Exception("mcode sent is empty");
                }

                var connectingUser = _appState.GetConnectingUser(Request);
                var response = await _commonDal.SchemeWithBatch(connectingUser,mcode,division,branch);

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new BadRequestObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = er.Message,
                    result2 = er
                    
                });
            }
        }

        /// <summary>
        /// Runs day-end processing for the date carried in the request's data field. The data
        /// layer's status chooses between 200 and 400, and the same response object is sent back in
        /// both cases.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/doDayend")]
        public async Task<IActionResult> DoDayEnd([FromBody] FunctionRequest<DateTime> functionRequest)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                // A missing body leaves functionRequest null, so this read throws and the catch
                // answers 400. A body without data gives the default DateTime, which is passed on.
                DateTime balDate = functionRequest.data;

                var response =await  _commonDal.DoDayEnd(connectingUser, balDate);

                if(response.status=="ok")
                {
                    return new OkObjectResult(response);
                }
                else
                {
                    return new BadRequestObjectResult(response);
                }

            }
            catch (Exception er)
            {

                // On an exception, the 400 body carries the exception object in result and its
                // message in message, a layout unlike the other error replies here.
                return new BadRequestObjectResult(new FunctionResponse
                {
                   status="error",
                   result = er,
                   message = er.Message
                   
                   
                });
            }
        }


        /// <summary>
        /// Fetches a sales voucher from the central server by bill number. The body is bound as
        /// dynamic and billno is read by name at run time. A missing or unusable value ends either
        /// in the empty check or in an exception, and the catch reports both as a 200
        /// FunctionResponse with status "error".
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/getsalesbillDataFromCentralServer")]
        public async Task<IActionResult> getsalesbillDataFromCentralServer([FromBody] dynamic param)
        {
            try
            {
                string vchrno = param.billno;

                if(string.IsNullOrEmpty(vchrno))
                {
                    throw new Exception("vchrno was empty.");
                }

                var connectingUser = _appState.GetConnectingUser(Request);

                var response = await _commonDal.getSalesVoucherfromCentralServer(connectingUser, vchrno);

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting getsalesbillDataFromCentralServer.Error details:" + er.Message
                });
            }
        }


        /// <summary>
        /// Returns the data layer's child-branch list; the connecting user is its only input.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getChildbranches")]
        public IActionResult getChildbranches()
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                var response = _commonDal.getChildbranches(connectingUser);

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting branches.Error details:" + er.Message
                });
            }
        }


        /// <summary>
        /// Returns the list from getActivePCLList. As with the branch list, the connecting user is
        /// the only input, and the result is passed through unchanged.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getActivePCLList")]
        public IActionResult getActivePCLList()
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                var response = _commonDal.getActivePCLList(connectingUser);

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting PCL list.Error details:" + er.Message
                });
            }
        }


        /// <summary>
        /// Returns the active sales area list with the caller as the only input. The next action
        /// sends a type code from the route to a separate data-layer method.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getActiveSalesAreaList")]
        public IActionResult getActiveSalesAreaList()
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                var response = _commonDal.getActiveSalesAreaList(connectingUser);

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting active sales area list.Error details:" + er.Message
                });
            }
        }


        /// <summary>
        /// Passes the route's typecode unchecked to getTypeWiseActiveSalesAreaList. Its failure
        /// text is the same as that of the unfiltered list above.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getTypeWiseActiveSalesAreaList/{typecode}")]
        public IActionResult getTypeWiseActiveSalesAreaList(string typecode)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                var response = _commonDal.getTypeWiseActiveSalesAreaList(connectingUser,typecode);

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting active sales area list.Error details:" + er.Message
                });
            }
        }

        /// <summary>
        /// Returns the active sales area type list. As in the actions above, an error comes back as
        /// a 200 FunctionResponse with status "error" and the exception message added.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getActiveSalesAreaTypeList")]
        public IActionResult getActiveSalesAreaTypeList()
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                var response = _commonDal.getActiveSalesAreaTypeList(connectingUser);

                return new OkObjectResult(response);
            }
            catch (Exception er)
            {
                return new OkObjectResult(new FunctionResponse
                {
                    status = "error",
                    result = "Error on controller on getting active sales area type.Error details:" + er.Message
                });
            }
        }




    }


  
}
