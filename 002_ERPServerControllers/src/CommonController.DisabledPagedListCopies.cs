using Hangfire;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using ERPServer.Controllers;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.UserSecrets;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using ERPServer.DataAccess;
using static System.Net.Mime.MediaTypeNames;
using System.Text.Json.Nodes;
using ImsPosLibraryCore.DataAccessLayer;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        #if false // the routed copy stands in CommonController.GstReportsAndInvoices.cs
        /// <summary>
        /// Returns a paged list for the connecting user; any status other than "ok" becomes a
        /// BadRequest.
        /// </summary>
        public async Task<IActionResult> getSTOCK_SETTLEMENT_MAIN_TMPPagedList(int currentPage, int maxResultCount, string sort, string filters, dynamic OrderBy, string? billTo, bool isForCancelOrder)
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            // This default is always overwritten by the data-access call below; it never reaches
            // the client.
            var response = new FunctionResponse { status = "error", result = "invalid mode" };
            response = await _commonDal.getSTOCK_SETTLEMENT_MAIN_TMPPagedList(connectingUser, currentPage, maxResultCount, sort, filters, "*", null, OrderBy, false, false, billTo, isForCancelOrder, false, "");
            var strResponse = JsonConvert.SerializeObject(response);
            if (response.status == "ok")
            {
                return Ok(response.result);
            }
            else
            {

                // The error result is serialized to JSON text before being wrapped, so clients
                // receive a JSON string rather than an object.
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }

        // the fuller, routed copy stands in CommonController.ItemPagedList.cs (GetItemPagedList)
        public async Task<IActionResult> getItemPagedList(string prefix, int currentPage, int maxResultCount, string sort, string filters, dynamic OrderBy, string? billTo, bool isForCancelOrder)
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            var response = new FunctionResponse { status = "error", result = "invalid mode" };
            // The caller's OrderBy is always discarded here; results are always sorted by primary
            // key, newest first.
            OrderBy = new { PrimaryKey = "DESC" };


            // A prefix that maps to no voucher type skips the lookup, so the response keeps its
            // "invalid mode" error and a BadRequest is returned.
            var vt = GlobalClass.GetVoucherType(prefix);
            if (vt != ImsPosLibraryCore.Models.VoucherTypeEnum.NONE)
            {
                var vTable = TransactionTableResolver.GetPrimaryMain(vt, connectingUser);
                response = await _commonDal.getItemPagedList(connectingUser, vTable, currentPage, maxResultCount, sort, filters, "*",
                                new VoucherTypeClass { VoucherType = vt }, OrderBy, false, false,
                                billTo, isForCancelOrder, true);

                var strResponse = JsonConvert.SerializeObject(response);
                if (response.status == "ok")
                {
                    return Ok(response.result);
                }
            }

            // Reached both for an unknown prefix and for a lookup whose status is not "ok".
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }
        #endif
    }
}
