/*
 * Two actions fetch data through _commonDal for the requesting user and return it as a
 * pre-serialized JSON string. A status of "ok" becomes a 200 response and anything else becomes a
 * 400. The first passes a voucher object to the barcode-print purchase lookup, and the second
 * fetches a filtered, paged list of sales orders.
 */
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;
using ERPServerLibrary;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        public async Task<IActionResult> GetVouchersForReceiveOrder(dynamic VoucherObj)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            dynamic rtnobj = new FunctionResponse() {status = "error", result = "invalid mode" };
            if (VoucherObj == null)
                return new BadRequestObjectResult(JsonConvert.SerializeObject("Invalid voucher"));

            try
            {
                // The dynamic voucher object is passed unchanged, so the status and result members
                // of rtnobj are resolved at runtime.
                rtnobj = await _commonDal.getPIForBarcodePrint(connectingUser, VoucherObj);

                if (rtnobj.status == "ok")
                {
                    var data = JsonConvert.SerializeObject(rtnobj, _serializerSettings);
                    return new OkObjectResult(data);
                }
                else
                {
                    // Only the result member is sent back on failure, serialized without
                    // _serializerSettings.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(rtnobj.result));
                }
            }
            catch (Exception ex)
            {

                // An exception from the data call or from serialization becomes a 400 carrying
                // only its message.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
            
        }

        public async Task<IActionResult> GetSalesOrderToAssignPD(int currentPage, int maxResultCount, string sort, string filters, dynamic? OrderBy, string billTo = null, bool isForCancelOrder = false)
        {
            FunctionResponse rtnobj;
            FilteringInfo FilteringInfoObj = new FilteringInfo();
            // Filters arrive as a JSON array of Filter; when null, no filters are deserialized.
            if (filters != null)
            {
                FilteringInfoObj.filters = JsonConvert.DeserializeObject<List<Filter>>(filters);
            }
            FilteringInfoObj.currentPage = currentPage;
            FilteringInfoObj.maxResultCount = maxResultCount;

            rtnobj = await _commonDal.GetSalesOrderToAssignPD(_appState.GetConnectingUser(Request), FilteringInfoObj.filters, FilteringInfoObj.currentPage, FilteringInfoObj.maxResultCount, OrderBy, billTo);
            if (rtnobj.status == "ok")
            {
                return Ok(JsonConvert.SerializeObject(rtnobj.result, _serializerSettings));
            }
            else
            {
                // There is no try/catch here, so malformed filters JSON or a data-access exception
                // propagates to the caller.
                return BadRequest(JsonConvert.SerializeObject(rtnobj.result, _serializerSettings));
            }
        }

    }
}
