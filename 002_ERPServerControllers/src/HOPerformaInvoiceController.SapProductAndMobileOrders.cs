using ClosedXML.Excel;
using Dapper;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Net.Http;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    /// <summary>
    /// Exposes head-office lookups for mobile purchase orders and product master details; each
    /// action works against the store of the user resolved from the request.
    /// </summary>
    public partial class HOPerformaInvoiceController : Controller
    {
        #if false // declared in HOPerformaInvoiceController.cs
        private AppState _appState { get; }
        private HOPerformaInvoiceDAL _performaInvoiceDal;
        private JsonSerializerSettings _serializerSettings;
        #endif

        [Authorize]
        [HttpGet("api/getSAPProductMasterDetail")]
        public async Task<IActionResult> getSAPProductMasterDetail([FromQuery] string voucherNo)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                var response = await _performaInvoiceDal.getSAPProductMasterDetail(connectingUser, voucherNo);

                // Only a status of exactly "ok" counts as success; any other status is sent back
                // as a 400 with the result payload.
                if (response.status == "ok")
                {
                    // The whole response object is serialized here, so the body is a JSON string
                    // wrapping status and result, and not just the result as the paged and
                    // date-wise actions return.
                    var result = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(result);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }

            }
            catch (Exception ex)
            {
                // Any exception becomes a 400 carrying only the exception message as a JSON
                // string, so callers cannot tell server faults from bad input by status code.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }

        }

        [HttpGet("api/getPurchaseOrderFromMobilePagedList")]
        [Authorize]
        public async Task<IActionResult> getPurchaseOrderFromMobilePagedList(PagedQueryRequestDto query)
        {

            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            // The paging, sorting and filter values are passed through unchanged; unlike the
            // try-wrapped actions, exceptions here and in the date-wise action propagate to the
            // pipeline.
            var response = await _performaInvoiceDal.getPurchaseOrderFromMobilePagedList(connectingUser, query.currentPage,
                query.maxResultCount, query.sort, query.filters);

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

        [HttpGet("api/getMobileOrderFilteredDateWise")]
        [Authorize]
        public async Task<IActionResult> getMobileOrderFilteredDateWise([FromQuery] string From, [FromQuery] string To)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            // From and To are handed on as raw strings; any date parsing happens downstream.
            var response = await _performaInvoiceDal.getMobileOrderFilteredDateWise(connectingUser, From, To);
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

        [Authorize]
        [HttpGet("api/getPurchaseOrderFromMobileApi")]
        public async Task<IActionResult> getPurchaseOrderFromMobileApi([FromQuery] string orderid, [FromQuery] string orderfrom)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                var response = await _performaInvoiceDal.getPurchaseOrderFromMobileApi(connectingUser, orderid, orderfrom);
                if (response.status == "ok")
                {
                    var result = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(result);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }



        [Authorize]
        [HttpGet("api/getRetailerDetailsFromMobileApi")]
        public async Task<IActionResult> getRetailerDetailsFromMobileApi()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // Stays empty only if the query itself is never reached; ExecuteScalar yields null
                // when COMPANY has no rows, and the first row's value when it has several.
                string compid = "";
                using (var conn = new SqlConnection(connectingUser.userConnectionString))
                {
                    // The company id is used as the distributor code the mobile service keys
                    // retailers by.
                    compid = conn.ExecuteScalar<string>("SELECT COMPANYID FROM COMPANY");
                }

                // The id is concatenated without URL encoding, so it must already be query-safe; a
                // null id gives an empty distributorcode parameter.
                string url = connectingUser.ORDERSYNCURL + "/api/Retailer?distributorcode=" + compid;
                var response = await _performaInvoiceDal.getRetailerDetailsFromMobileApi(url);
                if (response.status == "ok")
                {
                    var result = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(result);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

    }
}
