/*
 * Exposes authorized HTTP endpoints. Each one resolves the calling user from the request through
 * _appState, passes that user and any body, route or query input to a matching _divCon call, and
 * turns the returned status into a response. A status of "ok" yields 200 with serialized JSON, and
 * any other status yields 400. The stockist export instead builds an Excel workbook from the
 * returned DataSet and streams it. Some actions rethrow exceptions, two convert them into 400 with
 * the message, and the rest let them propagate.
 */
namespace ERPServer.Controllers
{
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Newtonsoft.Json;
    using ERPServer.DataAccess;
    using ERPServer.Models;
    using ERPServer.Options;
    using System.IO;
    using ClosedXML.Excel;
    using System.Data;
    using System;
    using System.Threading.Tasks;
    public partial class AccountController : Controller
    {
        [HttpPost]
        [Authorize]
        [Route("api/makeCustomerInactive")]
        public async Task<IActionResult> makeCustomerInactive([FromBody] object param)
        {
            var user = _appState.GetConnectingUser(this.Request);

            var response = await _divCon.makeCustomerInactive(user, param);

            // On success the whole response object is serialized with _serializerSettings, but on
            // failure only response.result is sent, using default Json.NET settings.
            if (response.status == "ok")
            {
                return new OkObjectResult(JsonConvert.SerializeObject(response, _serializerSettings));
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));

        }
        
        [HttpPost]
        [Authorize]
        [Route("api/getStockistExcel")]
        public async Task<IActionResult> getStockistExcel()
        {
            // This empty DataSet is only a placeholder until the success branch replaces it with
            // the service result.
            DataSet ds = new DataSet();
            var user = _appState.GetConnectingUser(this.Request);
            var response = await _divCon.getStockistExcel(user);
            if (response.status == "ok")
            {
                // The cast throws InvalidCastException if the result is not a DataSet.
                ds = (DataSet)response.result;
                var workBook = new XLWorkbook();
                // Only the first table is exported, into a sheet named "header"; any further
                // tables in the DataSet are ignored, and an empty DataSet makes Tables[0] throw.
                var ws1 = workBook.Worksheets.Add(ds.Tables[0], "header");
                var stream = new MemoryStream();
                workBook.SaveAs(stream);
                // SaveAs leaves the stream positioned at its end, so it must be rewound or the
                // file result would send an empty body.
                stream.Position = 0;
                return File(stream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");

            }
            else
            {
                // Unlike the other failure paths, this one returns the full response rather than
                // just its result.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response, _serializerSettings));
            }
        }


        [HttpGet]
        [Authorize]
        [Route("api/getPruchaseListForPreDebitNote")]
        public async Task<IActionResult> getPruchaseListForPreDebitNote(PagedQueryRequestDto options)
        {
            // The catch only rethrows, so exceptions propagate exactly as they would without the
            // try block.
            try
            {
                var user = _appState.GetConnectingUser(this.Request);

                // The list comes from the purchase-return listing call, even though the route
                // names a pre-debit note.
                var response = await _divCon.getPurchaseListForPurchaseReturn(user, options);

                if (response.status == "ok")
                {
                    // Only the paged result is serialized, not the status wrapper that
                    // makeCustomerInactive returns.
                    var pagedResult = JsonConvert.SerializeObject(response.result, _serializerSettings);
                    return new OkObjectResult(pagedResult);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));

            }
            catch (Exception)
            {
                throw;
            }
        }



        /// <summary>
        /// Clients reach this action through the route api/getEditList, not through the method
        /// name.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getEditList")]
        public async Task<IActionResult> getEditListForPreDebitNote(PagedQueryRequestDto options)
        {
            try
            {
                var user = _appState.GetConnectingUser(this.Request);

                var response = await _divCon.getEditListForPreDebitNote(user, options);

                if (response.status == "ok")
                {
                    var pagedResult = JsonConvert.SerializeObject(response.result, _serializerSettings);
                    return new OkObjectResult(pagedResult);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));

            }
            catch (Exception)
            {
                throw;
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/saveBackupHistory")]
        public async Task<IActionResult> saveBackupHistory([FromBody] object param)
        {
            var user = _appState.GetConnectingUser(this.Request);

            // Follows the same status handling as makeCustomerInactive: full response on success,
            // bare result on failure.
            var response = await _divCon.saveBackupHistory(user, param);

            if (response.status == "ok")
            {
                return new OkObjectResult(JsonConvert.SerializeObject(response, _serializerSettings));
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));

        }


        [HttpGet]
        [Authorize]
        [Route("api/getAllSuperDistributorTag")]
        public async Task<IActionResult> GetSuperDistrubutorTag()
        {
            try
            {
                var user = _appState.GetConnectingUser(this.Request);

                var response = await _divCon.getSuperDistributorTag(user);

                if (response.status == "ok")
                {

                    // No _serializerSettings are passed here, so default Json.NET settings shape
                    // the output.
                    return new OkObjectResult(JsonConvert.SerializeObject(response));

                }

                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));




            }
            catch (Exception e)
            {
                // Any exception becomes a 400 whose body is just the exception message as a JSON
                // string.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }




        [HttpPost]
        [Authorize]
        [Route("api/getSAPIDbyCategory")]
        public async Task<IActionResult> getSAPIDbyCategory([FromBody] object param)
        {
            try
            {
                var user = _appState.GetConnectingUser(this.Request);

                // Task.Run executes the service call on a thread-pool thread, and awaiting it
                // yields the response object checked below.
                var response = await Task.Run(() => _divCon.getSAPIDbyCategory(user, param));

                if (response.status == "ok")
                {
                    return new OkObjectResult(JsonConvert.SerializeObject(response, _serializerSettings));
                }

                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));


            }
            catch (Exception e)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAccountPagedList-Importer/{account}/{pType}")]
        public async Task<IActionResult> getAccountPagedListByImporter([FromRoute] string account, [FromRoute] string pType, PagedQueryRequestDto query)
        {
            var user = _appState.GetConnectingUser(this.Request);

            // The account and pType strings are passed through unchanged, and the service decides
            // how to filter with them.
            var response = await _divCon.getAccountPagedListByPTypeForImporter(user,account, pType, query);

            if (response.status == "ok")
            {
                var pagedResult = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(pagedResult);
            }
            // Failure still applies _serializerSettings to the result, matching the other
            // paged-list endpoints.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));


        }
    }
}
