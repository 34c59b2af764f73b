/*
 * Exposes three public methods that identify the connecting user from the request, pass paging,
 * sorting and filter arguments to the shared data access object, and turn its status-string result
 * into an HTTP response. Two of them first map a prefix to a voucher type and that user's main
 * transaction table, and return 400 for an unknown prefix. A status of "ok" returns 200 with the
 * result; any other status returns 400 with the result serialized as JSON.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using static ERPServer.DataAccess.CommonDal;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        #region getItemList

        public async Task<IActionResult> getItemList([FromBody] dynamic OrderBy = null, string prefix = "")
        {
            var connectingUser = this._appState.GetConnectingUser(Request);

            // This default is returned only for an unknown prefix; otherwise the data access call
            // replaces it.
            var fr = new FunctionResponse { status = "error", result = "invalid mode" };

            // When no body is sent, the data access call gets an object whose OrderBy is "DESC".
            if (OrderBy == null)
            {
                OrderBy = new { OrderBy = "DESC" };
            }

            var vt = GlobalClass.GetVoucherType(prefix);
            if (vt == VoucherTypeEnum.NONE)
            {
                // Serializing the string "invalid mode" sends it as a quoted JSON string.
                return BadRequest(JsonConvert.SerializeObject(fr.result));
            }

            var primaryMain = TransactionTableResolver.GetPrimaryMain(vt, connectingUser);

            fr = await _commonDal.getItemList(connectingUser, primaryMain, "*", new VoucherTypeClass { VoucherType = vt }, OrderBy);

            return fr.status == "ok" ? Ok(fr.result) : BadRequest(JsonConvert.SerializeObject(fr.result));
        }

        #endregion getItemList

        #region getPiSiPagedList

        public async Task<IActionResult> getPiSiPagedList(
            int currentPage, int maxResultCount, string sort = "", string filters = "", dynamic OrderBy = null,
            string billTo = "", bool isForCancelOrder = false)
        {
            var connectingUser = this._appState.GetConnectingUser(Request);

            var fr = new FunctionResponse { status = "error", result = "invalid mode" };

            // The table is fixed to TRNMAIN and no voucher type (null) is passed, so no prefix
            // check is needed here.
            fr = await _commonDal.getPiSiPagedList(
                connectingUser, "TRNMAIN", currentPage, maxResultCount,
                sort, filters, "*", null, OrderBy, false, false, billTo, isForCancelOrder, false, "");

            return fr.status == "ok" ? Ok(fr.result) : BadRequest(JsonConvert.SerializeObject(fr.result));
        }

        /// <summary>
        /// Unlike getItemList, a null OrderBy is not replaced with a default.
        /// </summary>
        public async Task<IActionResult> getSmsCounters(dynamic OrderBy, string prefix, int currentPage, int maxResultCount,
            string sort = "", string filters = "", string billTo = "", bool isForCancelOrder = false, string tag = "")
        {
            var connectingUser = this._appState.GetConnectingUser(Request);

            var fr = new FunctionResponse { status = "error", result = "invalid mode" };

            var vt = GlobalClass.GetVoucherType(prefix);
            if (vt == VoucherTypeEnum.NONE)
            {
                return BadRequest(JsonConvert.SerializeObject(fr.result));
            }

            var primaryMain = TransactionTableResolver.GetPrimaryMain(vt, connectingUser);

            // Differs from getPiSiPagedList by passing the resolved table and voucher type, true
            // for the first boolean flag, and the tag.
            fr = await _commonDal.getPiSiPagedList(
                connectingUser, primaryMain, currentPage, maxResultCount,
                sort, filters, "*", new VoucherTypeClass { VoucherType = vt }, OrderBy, true, false, "", isForCancelOrder, false, tag);

            return fr.status == "ok" ? Ok(fr.result) : BadRequest(JsonConvert.SerializeObject(fr.result));
        }

        #endregion getPiSiPagedList
    }
}
