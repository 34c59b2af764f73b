/*
 * Exposes HTTP endpoints that each get the calling user from the request and pass it, with query,
 * route or body values, to a matching method on the shared data-access object. The handler then
 * turns the returned status and result into an HTTP response. A status of "ok" becomes a 200 and
 * anything else a 400. Most handlers also catch exceptions and return the exception message as a
 * 400 body. The handlers differ in what they send back: some give the framework the response
 * object to format, some send a string already serialized with Newtonsoft, and one builds an Excel
 * workbook from a returned data set and streams it as a file.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Mvc;
using ERPServer.DataAccess;
using Microsoft.AspNetCore.Authorization;
using ImsPosLibraryCore.Models;
using ERPServer.Models;
using ERPServer.Options;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Data;
using Dapper;
using System.Net;
using System.Net.Mail;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Dynamic;
using Microsoft.Net.Http.Headers;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Extensions.FileProviders;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Caching.Memory;
using System.Linq.Expressions;

using OfficeOpenXml;
using OfficeOpenXml.Style;
using static OfficeOpenXml.ExcelErrorValue;
using ClosedXML.Excel;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        /// <summary>
        /// Returns the pricing rows chosen by status and date range as an .xlsx download. The dates
        /// stay strings, so their format is left to the data layer. There is no try/catch, so an
        /// exception from the data layer or the workbook code is not turned into a 400 here.
        /// </summary>
        [HttpGet, Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/pricingExport")]
        public async Task<IActionResult> pricingExport([FromQuery] string Status, [FromQuery] string StartDate, [FromQuery] string EndDate)
        {
            // Holds an empty set for now; on the ok path it is replaced by the data layer's
            // result.
            DataSet ds = new DataSet();
           ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // The response is dynamic, so status and result are resolved at runtime; if result is
            // not a DataSet, the assignment on the ok path throws.
            dynamic response = await this._commonDal.pricingExport(connectingUser, Status, StartDate, EndDate);

            if (response.status == "ok")
            {
                ds = response.result;

                // Only the first table of the set is exported, under a sheet named "header", with
                // the table's column names as the header row. If the set holds no tables,
                // Tables[0] throws.
                XLWorkbook wb = new XLWorkbook();
                IXLWorksheet ws = wb.Worksheets.Add(ds.Tables[0], "header");
                MemoryStream stream = new MemoryStream();
                wb.SaveAs(stream);
                // SaveAs leaves the position at the end of the stream; without this rewind the
                // file result would write no bytes.
                stream.Position = 0;
                // The stream is not wrapped in a using block because the file result reads it
                // after this method returns.
                return File(stream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            }
            else
            {
                // The error body is the whole response serialized with the controller's settings,
                // status included, not just its result.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response, this._serializerSettings));
            }
        }


        /// <summary>
        /// The route and the method name differ, and clients reach it by the route. A null mcode
        /// makes the ToString call throw, and the catch turns that into a 400 with the message.
        /// </summary>
        [HttpGet, Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/getolderMcodeBatchforCalnevio")]
        public async Task<IActionResult> getBatchBatchIdForCalrilin([FromQuery] string mcode)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse field;
                var response = await this._commonDal.getOlderBatchBatchIdForCalrilin(connectingUser, mcode.ToString());
                field = response;
                if (field.status == "ok")
                {
                    var a = field;
                    // Returns the FunctionResponse object itself, so the framework's output
                    // formatter shapes the JSON, unlike the handlers below that pass a
                    // pre-serialized string.
                    return new OkObjectResult(a);
                }
                else
                {
                    // The result is handed to BadRequest as it is, without being serialized first.
                    return BadRequest(field.result);
                }

            }
            catch (Exception e)
            {
                // The exception message is serialized as a JSON string literal.
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }


        /// <summary>
        /// Uses the same flow as the handler above, with no input besides the calling user.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("api/getDirectDealer")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        public async Task<IActionResult> getDirectDealer()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse field;
                var response = await this._commonDal.getDirectDealer(connectingUser);
                field = response;
                if (field.status == "ok")
                {
                    var a = field;
                    return new OkObjectResult(a);
                }
                else
                {
                    return BadRequest(field.result);
                }

            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }


        /// <summary>
        /// currentPage and maxResultCount are ints, so missing query values bind to 0 and are
        /// forwarded as 0. The sort and filters strings go to the data layer unchanged.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("api/getPerformaListForBM")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        public async Task<IActionResult> getPerformaListForBM(string prefix, [Microsoft.AspNetCore.Mvc.FromQuery] int currentPage, [Microsoft.AspNetCore.Mvc.FromQuery] int maxResultCount, [Microsoft.AspNetCore.Mvc.FromQuery] string sort, [Microsoft.AspNetCore.Mvc.FromQuery] string filters, object OrderBy = null)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // This error response is a default; the data layer's result replaces it before status
            // is read.
            FunctionResponse response = new FunctionResponse()
            {
                status = "error",
                result = "invalid mode"
            };

            if(OrderBy == null)
            {
                OrderBy = "ASC";
            }

            var res = await this._commonDal.getPerformaListForBM(connectingUser, currentPage, maxResultCount, sort, filters);
            response = res;
            var result = JsonConvert.SerializeObject(response);

            // On ok only result is returned, without the status wrapper. On error, result is
            // serialized into a string with default settings.
            if (response.status == "ok")
                return new OkObjectResult(response.result);

            else
                return BadRequest(JsonConvert.SerializeObject(response.result));
        }

        /// <summary>
        /// PagedQueryRequestDto has no source attribute, so model binding fills it from the
        /// request's route, query or form values.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("api/distinctClassification")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        public async Task<IActionResult> distinctClassification(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse response;
            var res = await this._commonDal.distinctClassification(connectingUser, query);
            response = res;
            if (response.status == "ok")
            {
                // Serializing here with the controller's settings means those settings, not the
                // framework's, decide the JSON of the result.
                var result = JsonConvert.SerializeObject(response.result, this._serializerSettings);

                return new OkObjectResult(result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }

        /// <summary>
        /// Follows the same flow as distinctClassification but calls a different data layer query.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("api/distinctPermanentDisplay")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        public async Task<IActionResult> distinctPermanentDisplay(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse response;
            var res = await this._commonDal.distinctPermanentDisplay(connectingUser, query);
            response = res;
            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response.result, this._serializerSettings);

                return new OkObjectResult(result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }



        /// <summary>
        /// The route names stockists while the method name says item list, and the route sets the
        /// URL. Unlike the two handlers above, the error path also uses the controller's serializer
        /// settings.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("api/getStockistPagedList")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        public async Task<IActionResult> getItemListPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse response;
            var res = await this._commonDal.getStockistPagedList(connectingUser, query);
            response = res;
            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response.result, this._serializerSettings);

                return new OkObjectResult(result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result, this._serializerSettings));
            }
        }


        /// <summary>
        /// SOCODE is taken from the last URL segment, not from the body, even though the verb is
        /// POST.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("api/getStockiest/{SOCODE}")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [HttpPost]
        public async Task<IActionResult> getStockiest(string SOCODE)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse field;
                var response = await this._commonDal.getStockiest(connectingUser, SOCODE);
                field = response;
                if (field.status == "ok")
                {
                    // The whole FunctionResponse, status included, is serialized to a string with
                    // default Newtonsoft settings, not the controller's.
                    var a = JsonConvert.SerializeObject(field);
                    return new OkObjectResult(a);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(field.result));
                }

            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }

        /// <summary>
        /// The body is bound as an untyped object and forwarded as it is, so checking its fields is
        /// left to the data layer.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("api/addStockiest")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [HttpPost]
        public async Task<IActionResult> addStockiestData([Microsoft.AspNetCore.Mvc.FromBody] object param)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse field;
                var response = await this._commonDal.addStockiestData(connectingUser, param);
                field = response;
                if (field.status == "ok")
                {
                    var a = JsonConvert.SerializeObject(field);
                    return new OkObjectResult(a);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(field.result));
                }

            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }

        /// <summary>
        /// Both keys come from the query string; nothing is read from the body even though the verb
        /// is POST.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("api/removeStockiest")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [HttpPost]
        public async Task<IActionResult> removeStockiestData([Microsoft.AspNetCore.Mvc.FromQuery] string ACID, [Microsoft.AspNetCore.Mvc.FromQuery] string COMPANYID)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse field;
                // The query order is ACID then COMPANYID, but the data layer takes COMPANYID
                // first. Keep this order if the call is edited, or the two keys swap.
                var response = await this._commonDal.removeStockiestData(connectingUser, COMPANYID, ACID);
                field = response;
                if (field.status == "ok")
                {
                    var a = JsonConvert.SerializeObject(field);
                    return new OkObjectResult(a);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(field.result));
                }

            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }

        /// <summary>
        /// The untyped body goes straight to the data layer, which decides how segment, sub-brand
        /// and package values are read from it.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("api/saveSegment_subbrand_packageData")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [HttpPost]
        public async Task<IActionResult> saveSegment_subbrand_packageData([FromBody] object param)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse field;
                // Any exception thrown while saving is caught below and returned as a 400 carrying
                // only its message.
                var response = await this._commonDal.saveSegment_subbrand_packageData(connectingUser, param);
                field = response;
                if (field.status == "ok")
                {
                    var a = JsonConvert.SerializeObject(field);
                    return new OkObjectResult(a);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(field.result));
                }

            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }


        /// <summary>
        /// The method name and route differ, and the route sets the URL. The handler takes no input
        /// besides the calling user.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("api/getpackageData")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [HttpGet]
        public async Task<IActionResult> getSegmentpackageData()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse field;
                var response = await this._commonDal.getpackageData(connectingUser);
                field = response;
                if (field.status == "ok")
                {
                    var a = JsonConvert.SerializeObject(field);
                    return new OkObjectResult(a);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(field.result));
                }

            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }

        /// <summary>
        /// Reads segment data for the calling user, and a success wraps the whole FunctionResponse
        /// in a string.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("api/getSegmentData")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [HttpGet]
        public async Task<IActionResult> getSegmentData()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse field;
                var response = await this._commonDal.getSegmentData(connectingUser);
                field = response;
                if (field.status == "ok")
                {
                    var a = JsonConvert.SerializeObject(field);
                    return new OkObjectResult(a);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(field.result));
                }

            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }


        /// <summary>
        /// Same flow as the segment and package readers, for sub-brand data.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("api/getsubbrandData")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [HttpGet]
        public async Task<IActionResult> getsubbrandData()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse field;
                var response = await this._commonDal.getsubbrandData(connectingUser);
                field = response;
                if (field.status == "ok")
                {
                    var a = JsonConvert.SerializeObject(field);
                    return new OkObjectResult(a);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(field.result));
                }

            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }

        /// <summary>
        /// The vat value is forwarded as given. A missing query value arrives as null, and handling
        /// it is left to the data layer.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("api/getDuplicateVAT")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [HttpGet]
        public async Task<IActionResult> getDuplicateVAT([FromQuery] string vat)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse response;
                var res = new FunctionResponse();
                // Keeps the task first and awaits it on the next line; the empty FunctionResponse
                // made above is replaced by the awaited result.
                var field = this._commonDal.getDuplicateVAT(connectingUser, vat);
                res = await field;
                response = res;
                if (response.status == "ok")
                {
                    var a = JsonConvert.SerializeObject(response);
                    return new OkObjectResult(a);
                }
                else
                {
                    // The error body carries the whole response, status included, unlike the
                    // stockist handlers that send only result. A client can therefore read the
                    // status on both paths.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response));
                }
            }
            catch (Exception e)
            {
                // Failures thrown before or during the await also end up here as a serialized
                // message.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }

        /// <summary>
        /// ACID comes from the query string, and the handler otherwise follows the same success and
        /// error handling as getStockiest.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Route("api/getSalesHierarchy")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [HttpGet]
        public async Task<IActionResult> getSalesHierarchy([FromQuery] string ACID)      
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse field;
                var response = await this._commonDal.getSalesHierarchy(connectingUser, ACID);
                field = response;

                if (field.status == "ok")
                {
                    // On success the full response is serialized to a string with default
                    // Newtonsoft settings, not the controller's.
                    var a = JsonConvert.SerializeObject(field);
                    return new OkObjectResult(a);
                }
                else
                {
                    // On a non-ok status only result is serialized, so the client does not see the
                    // status value itself.
                    return BadRequest(JsonConvert.SerializeObject(field.result));
                }
            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }

    }

}
