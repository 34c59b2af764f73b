using ERPServer.DataAccess;
using ERPServer.Models;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json;
using System;
using System.Dynamic;
using System.Net.Mail;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {

        #region LIST

        [HttpGet("[action]")]
        public async Task<IActionResult> GetItemPagedList(string prefix, int currentPage, int maxResultCount, string sort, string filters, string billTo, bool isForCancelOrder, string tag)
        {

            var appUser = _appState.GetConnectingUser(Request);

            FunctionResponse responseObj = new() { status = "error", result = "invalid mode" };
            dynamic OrderBy = new { order = "DESC" };

            VoucherTypeEnum voucherType;
            if (prefix == "ZZ")
            { voucherType = GlobalClass.GetVoucherType("DN"); }
            else if (prefix == "YY")
            { voucherType = GlobalClass.GetVoucherType("CN"); }
            else
            { voucherType = GlobalClass.GetVoucherType(prefix); }

            if (voucherType != 0)
            {

                string PrimaryMain = TransactionTableResolver.GetPrimaryMain(voucherType, appUser);
                responseObj = await _commonDal.getItemPagedList(appUser, PrimaryMain, currentPage, maxResultCount, sort, filters, "*", new VoucherTypeClass { VoucherType = voucherType }, OrderBy, false, false, billTo, isForCancelOrder, false, prefix, tag);
                                              
            }

            string json = JsonConvert.SerializeObject(responseObj);

            if (responseObj.status == "ok")
            { return Ok(responseObj.result); }
            else
            { return BadRequest(JsonConvert.SerializeObject(responseObj.result)); }

        }

        #endregion


        #region LIST

        #if false // the routed copy stands in CommonController.GstReportsAndInvoices.cs
        [HttpGet("[action]")]
        public async Task<IActionResult> getUnapprovedStockSettlementPagedList(int currentPage, int maxResultCount, string sort, string filters, dynamic OrderBy, string billTo, bool isForCancelOrder)
        {

            var appUser = _appState.GetConnectingUser(Request);


            FunctionResponse responseObj = new() { status = "error", result = "invalid mode" };

            responseObj = await _commonDal.getUnapprovedStockSettlementPagedList(appUser, currentPage, maxResultCount, sort, filters, "*", null, OrderBy, false, false, billTo, isForCancelOrder, false, "");

            string json = JsonConvert.SerializeObject(responseObj);

            if (responseObj.status == "ok")
            { return Ok(responseObj.result); }
            else
            { return BadRequest(JsonConvert.SerializeObject(responseObj.result)); }

        }
        #endif

        #endregion

    }
}
