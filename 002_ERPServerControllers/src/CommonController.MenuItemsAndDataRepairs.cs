/*
 * Serves authorized HTTP endpoints for item and menu lookups, batch purchase rates, sales and
 * purchase order details, transporter data, sample file downloads and bulk data-conversion jobs.
 * Most actions follow one path: resolve the ConnectingUser from the request through _appState,
 * pass it with route, query or body values to a _commonDal method, then map the returned
 * FunctionResponse to an HTTP result. A status of exactly "ok" usually becomes a 200, and anything
 * else a 400 whose body is the result serialized to a JSON string. Response shapes differ between
 * actions, so clients must know per route whether they get the bare result, the whole
 * FunctionResponse, or a pre-serialized string built with _serializerSettings. Some actions catch
 * exceptions and report them as a 200 with status "error", so the HTTP code alone does not signal
 * failure.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using ERPServer.DataAccess;
using ERPServer.Models.DataTables;
using System;
using System.IO;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;
using System.Security.Claims;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using System.Linq;
using System.Net.Mail;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.DataAccessLayer;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        /// <summary>
        /// The route has no {prefix} segment, so prefix binds from the query string. On success the
        /// body is only functionResponse.result, not the status wrapper.
        /// </summary>
        [Route("api/getMenuItemsPagedList")]
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> getMenuItemsPagedList(string prefix, [FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, 
        [FromQuery] string filters,dynamic OrderBy=null)
        {
            
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            // This default is replaced by the data layer's response before anything reads it.
            FunctionResponse functionResponse = new FunctionResponse { status = "error", result = "invalid mode" };
            if (OrderBy == null)
                OrderBy = new { Column = "ASC" };
            
            var result=await _commonDal.getMenuItemPagedList( connectingUser, currentPage, maxResultCount, sort,filters);
            functionResponse = result;
            var res=JsonConvert.SerializeObject(functionResponse);
            
            // The comparison is ordinal and case-sensitive, so "OK" or "Ok" from the data layer
            // would take the 400 branch.
            if (functionResponse.status == "ok")
            {
                return new OkObjectResult(functionResponse.result);
            }
            else
            {
                // The result is serialized here and then serialized again by MVC, so a plain error
                // message reaches the client as a JSON-encoded string.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/getBatchwiseItemPriceanddiscounts")]
        public async Task<IActionResult> getBatchwiseItemPriceanddiscounts([FromBody] getPriceModel param)
        {

            return null;
        }

        /// <summary>
        /// The route is api/getBatchwisePurchaseRate, not the method name. PriceCalculator is used
        /// directly with the user's connection string instead of going through _commonDal. Every
        /// outcome is a 200, so callers must read status to tell success from failure.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/getBatchwisePurchaseRate")]
        public IActionResult GetBatchwiseItemPrice([FromBody] BatchPriceModel param)
        {
            try
            {
                // A missing or unparsable body binds to null. The exception thrown here is caught
                // below and returned as an error FunctionResponse.
                if (param == null)
                    throw new Exception("parameter class empty.");

                ConnectingUser connectionUser = _appState.GetConnectingUser(Request);

                PriceCalculator priceCalculator = new PriceCalculator();
                var data = priceCalculator.GetPurchaseRate(connectionUser.userConnectionString, param.mcode);
                // data is serialized into a string inside result, and the whole object is
                // serialized again by MVC. The client therefore has to parse result a second time
                // to get the rate data.
                return new OkObjectResult(new FunctionResponse { status = "ok",result= JsonConvert.SerializeObject(data) });
            }
            catch (Exception ex)
            {
                return new OkObjectResult(new FunctionResponse { status = "error", result = "Error on controller on getting getBatchwiseItemPriceanddiscounts.Error details:" + ex.Message });
            }
        }

        /// <summary>
        /// MCODE and PREFIX come from the route and the paging values from the query. The ok/400
        /// mapping matches the other paged lists: the bare result on success, and a JSON-string
        /// result on failure.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getBatchwisePurchaseRatePagedList/{MCODE}/{PREFIX}")]
        public async Task<IActionResult> GetBatchwisePurchaseRatePagedList(string MCODE, string PREFIX, [FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, dynamic OrderBy = null)
        {

            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var result = await _commonDal.GetMultiplePriceOfProductPagedList(MCODE, PREFIX, connectingUser, currentPage, maxResultCount, sort, filters);
            FunctionResponse functionResponse = result;
            if (functionResponse.status == "ok")
            {
                string serializedString = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                return new OkObjectResult(functionResponse.result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
            }
        }
        /// <summary>
        /// The whole FunctionResponse is returned as a pre-serialized string with a 200 whatever
        /// its status, so the caller decides success from the status field.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/GetSODetailForSaleInvoice")]
        public async Task<IActionResult> GetSODetailForSaleInvoice([FromQuery] string voucherNo)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var result = await _commonDal.GetSODetailForSaleInvoice(connectingUser, voucherNo);
                FunctionResponse functionResponse = result;
                return new OkObjectResult(JsonConvert.SerializeObject(functionResponse));
            }
            catch (Exception ex)
            {
                // The failure body is a FunctionResponse object rather than a string, so success
                // and failure responses are shaped differently even though both return 200.
                return new OkObjectResult(new FunctionResponse { status = "error", result = "Error on controller on getting branches.Error details:" + ex.Message });


            }
        }
        /// <summary>
        /// Route segments bind by name, not by position, so the parameter order in the signature
        /// can differ from the template. Because every segment is required, each one, including
        /// supcode, must be present in the URL.
        /// </summary>
        [Route("api/getMenuitemWithStockPagedList/{showstockqty}/{loadBarCodeWiseProduct}/{supcode}/{prefix}/{warehouse}/{supplier}")]
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> getMenuitemWithStockPagedList(int showstockqty,string supcode, string loadBarCodeWiseProduct, string prefix, string warehouse, string supplier, [FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, dynamic OrderBy = null)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse functionResponse = new FunctionResponse { status = "error", result = "invalid mode" };
            // The check ignores case, so "all", "ALL" or "All" is replaced with "%" and the data
            // layer receives a wildcard instead of the literal word.
            if (supcode.ToLower() == "all")
                supcode = "%";
            // The null and the order of the later arguments must match the data-layer signature.
            // loadBarCodeWiseProduct is passed as a string even though showstockqty is bound as an
            // int.
            var result = await _commonDal.getMenuitemWithStockPagedList(connectingUser, currentPage, maxResultCount, sort, filters, null,loadBarCodeWiseProduct,supcode,prefix,showstockqty,warehouse,supplier);
            functionResponse = result;
            var res = JsonConvert.SerializeObject(functionResponse);

            if (functionResponse.status == "ok")
            {
                return new OkObjectResult(functionResponse.result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
            }
        }
        /// <summary>
        /// Every value comes from the query string. Unlike the paged lists, success returns the
        /// whole FunctionResponse, status included, rather than only result.
        /// </summary>
        [Route("api/getMenuitemBarCodeWise")]
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> getMenuitemBarcodeWise( [FromQuery] int showstockqty, [FromQuery] string prefix, [FromQuery] string barcode, [FromQuery] string warehouse)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse functionResponse = new FunctionResponse { status = "error", result = "invalid mode" };
           

            var result = await _commonDal.getMenuitemBarCodeWise(connectingUser, null, barcode, prefix, showstockqty, warehouse);
            functionResponse = result;
            var res = JsonConvert.SerializeObject(functionResponse);

            if (functionResponse.status == "ok")
            {
                return new OkObjectResult(functionResponse);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
            }
        }

        /// <summary>
        /// A null body, or a body whose supcode is null, makes the member access throw. The catch
        /// turns that into a 400 carrying the exception message as a JSON string.
        /// </summary>
        [Route("api/getItemDetailFromCode")]
        [Authorize]
        [HttpPost]
        public async Task<IActionResult> getItemDetailFromCode([FromBody] ITEMDETAIL data)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse functionResponse = new FunctionResponse { status = "error", result = "invalid mode" };

                // Applies the same case-insensitive "all" to "%" mapping as the stock list, and it
                // changes the bound request object before the call.
                if(data.supcode.ToLower()=="all")
                    data.supcode = "%";
                var result = await _commonDal.getItemDetailFromCode(connectingUser, data.mcode, data.supcode, data.prefix, data.showstockqty, data.warehouse);
                functionResponse = result;
                var res = JsonConvert.SerializeObject(functionResponse);

                // Any status from the data layer is returned with 200, so error responses are only
                // visible through the status field.
                return new OkObjectResult(functionResponse);

            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));

            }
        }

        /// <summary>
        /// This action is served at api/getPurchaseOrderForPOCancel. On success the client receives
        /// the full FunctionResponse as text already serialized with _serializerSettings, not an
        /// object for MVC to format.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getPurchaseOrderForPOCancel")]
        public async Task<IActionResult> getHOPurchaseOrder([FromQuery] string voucherNo)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var result = await _commonDal.getPurchaseOrderForPOCancel(connectingUser, voucherNo);
                FunctionResponse functionResponse = result;
                if (functionResponse.status == "ok")
                {
                    string serializedString = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return new OkObjectResult(serializedString);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
        /// <summary>
        /// A GET runs _commonDal.fixBatchError for the given prefix. Any client or crawler that
        /// repeats the request runs it again, so the data-layer operation must tolerate repeated
        /// calls.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/fixBatchError/{prefix}")]
        public async Task<IActionResult> getFixBatchError(string prefix)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var result = await _commonDal.fixBatchError(connectingUser,prefix);
                FunctionResponse functionResponse = result;
                if (functionResponse.status == "ok")
                {
                    string serializedString = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return new OkObjectResult(serializedString);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// The route name prepareNewBarcodeDetail differs from the method name. It takes no input
        /// beyond the connecting user and returns the data layer's FunctionResponse as a serialized
        /// string on success.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/prepareNewBarcodeDetail")]
        public async Task<IActionResult> prepareOldBatchToNew()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var result = await _commonDal.convertBarCodeDetailtoJson(connectingUser);
                FunctionResponse functionResponse = result;
                if (functionResponse.status == "ok")
                {
                    string serializedString = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return new OkObjectResult(serializedString);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// This action works like prepareOldBatchToNew but calls convertItemBarCodeDetailtoJson.
        /// The two run independently, and nothing here enforces an order between them.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/convertItemBarCodeVaraint")]
        public async Task<IActionResult> prepareOldBarcodeToNewItemWise()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var result = await _commonDal.convertItemBarCodeDetailtoJson(connectingUser);
                FunctionResponse functionResponse = result;
                if (functionResponse.status == "ok")
                {
                    string serializedString = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return new OkObjectResult(serializedString);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }


        /// <summary>
        /// Runs _commonDal.fixRepackError for the connecting user's data, with the same
        /// string-on-success and 400-on-failure mapping as the other conversion endpoints.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/fixRepackErrorDetail")]
        public async Task<IActionResult> fixRepackErrorDetail()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var result = await _commonDal.fixRepackError(connectingUser);
                FunctionResponse functionResponse = result;
                if (functionResponse.status == "ok")
                {
                    string serializedString = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return new OkObjectResult(serializedString);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// billTo comes from the query and may be null. The trailing null fills the data layer's
        /// final argument, as in the other paged menu lookups.
        /// </summary>
        [Route("api/getMenuitemFromProdForReturnPagedList")]
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> getMenuitemFromProdForReturnPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, [FromQuery] string billTo)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse functionResponse = new FunctionResponse { status = "error", result = "invalid mode" };
           
            var result = await _commonDal.getMenuitemFromProdForReturnPagedList(connectingUser, billTo, currentPage, maxResultCount, sort, filters, null);
            functionResponse = result;
            var res = JsonConvert.SerializeObject(functionResponse);

            if (functionResponse.status == "ok")
            {
                return new OkObjectResult(functionResponse.result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
            }
        }

        /// <summary>
        /// This is the issue-return variant. warehouse comes from the route and is passed after
        /// billTo, so argument order matters when the data-layer signature changes.
        /// </summary>
        [Route("api/getMenuitemFromProdForIssueReturnPagedList/{warehouse}")]
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> getMenuitemFromProdForIssueReturnPagedList(string warehouse, [FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, [FromQuery] string billTo)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse functionResponse = new FunctionResponse { status = "error", result = "invalid mode" };

            var result = await _commonDal.getMenuitemFromProdForIssueReturnPagedList(connectingUser, billTo,warehouse, currentPage, maxResultCount, sort, filters, null);
            functionResponse = result;
            var res = JsonConvert.SerializeObject(functionResponse);

            if (functionResponse.status == "ok")
            {
                return new OkObjectResult(functionResponse.result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
            }
        }

        /// <summary>
        /// The file name is prefix plus ".xlsx", resolved under wwwroot in the process's current
        /// working directory. Downloads therefore depend on where the host was started.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/downloadSampleFile/{prefix}")]
        public async Task<IActionResult> DownloadSampleFile(string prefix)
        {
            var fileName = prefix + ".xlsx";
            var currentDirectory = Directory.GetCurrentDirectory();
            var filePath = Path.Combine(currentDirectory, "wwwroot");
            FileInfo file = new FileInfo(Path.Combine(filePath, fileName));

            // The base path is normalized and given a trailing separator so the StartsWith check
            // cannot match a sibling folder such as "wwwroot2". For example, prefix "../settings"
            // resolves to a path outside wwwroot, fails the ordinal check and gets a 400.
            var basePath = Path.GetFullPath(filePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            if (!fullPath.StartsWith(basePath, StringComparison.Ordinal))
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject("invalid file name"));
            }

            // downloadFile receives the unresolved folder and file name, not fullPath, so the
            // check above only decides whether the call happens.
            return downloadFile(filePath, fileName);
        }

        /// <summary>
        /// The leading "/" makes this route absolute, so it ignores any route prefix set on the
        /// controller. The body is bound as an untyped object and passed to the data layer
        /// unchanged.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("/api/getItemForPropertySetting")]
        public async Task<IActionResult> getItemForPropertySetting([FromBody] object filter)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse functionResponse = new FunctionResponse { status = "error", result = "invalid mode" };
              
                var result = await _commonDal.getItemForPropertySetting(connectingUser, filter);

                functionResponse = result;
                if (functionResponse.status == "ok")
                {
                    string serializedString = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return new OkObjectResult(serializedString);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// The paging, sort, filter, billTo and isForCancelOrder parameters are bound, but only the
        /// user and a table name reach the data layer.
        /// </summary>
        [Route("api/getTransportFromMaster/{prefix}")]
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> getTransportFromMaster(string prefix, [FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, dynamic OrderBy = null, [FromQuery] string billTo=null,[FromQuery] bool isForCancelOrder=false)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse functionResponse = new FunctionResponse { status = "error", result = "invalid mode" };
            // The table name is fixed here rather than taken from the request, so clients cannot
            // choose which table is read.
            var tableName = "Transporter_Master";

            var result = await _commonDal.getTransporterMaster( connectingUser,tableName);
            functionResponse = result;
            var res = JsonConvert.SerializeObject(functionResponse);

            if (functionResponse.status == "ok")
            {
                return new OkObjectResult(functionResponse.result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
            }
        }
        /// <summary>
        /// This action has no try/catch, so an exception from checkTransport propagates to the
        /// ASP.NET Core pipeline instead of becoming a FunctionResponse.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/CheckTransport")]
        public async Task<IActionResult> TransportCheck()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var result = await _commonDal.checkTransport(connectingUser);
            FunctionResponse functionResponse = result;
            if (functionResponse.status == "ok")
            {
                string serializedString = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                return new OkObjectResult(serializedString);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
            }
        }

        /// <summary>
        /// Both guards throw, so a missing body or an empty barcode produces a 200 with status
        /// "error" rather than a 400.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/getItemDetailsFromBarcode")]
        public async Task<IActionResult> getItemDetailsFromBarcode([FromBody] McodeRequest mcodeRequest)
        {
           
            try
            {
                if (mcodeRequest == null)
                    throw new Exception("request body is empty");

                if(string.IsNullOrEmpty(mcodeRequest.barcode))
                    throw new Exception("request barcode is not found");

                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);


                var result = await _commonDal.getItemDetailsFromBarcode(connectingUser, mcodeRequest.barcode);
                // The data-layer result is returned as is with 200, without inspecting its status.
                return new OkObjectResult(result);
            }
            catch (Exception ex)
            {
                return new OkObjectResult(new FunctionResponse { status = "error", result = "Error on controller on getting item from barcode.Error details:" + ex.Message });
            }
        }

    }
}
