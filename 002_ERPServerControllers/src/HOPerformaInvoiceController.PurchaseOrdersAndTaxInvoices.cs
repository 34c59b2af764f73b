/*
 * Exposes three authorized GET endpoints that read head-office purchase orders and tax invoices
 * through the performa invoice data-access layer. Each one resolves the calling user from the
 * request, passes that user and the query values to the data layer, and checks the returned status
 * for "ok". On "ok" it sends back a JSON string made with the shared serializer settings; on any
 * other status it sends back a bad request.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;


namespace ERPServer.Controllers
{
    public partial class HOPerformaInvoiceController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getAllHOPurchaseOrderPagedList")]
        public async Task<IActionResult> getAllHOPurchaseOrderPagedList(PagedQueryRequestDto query)
        {
            // The connecting user goes to every data-layer call, so results are read in the
            // caller's context.
            ConnectingUser u = _appState.GetConnectingUser(Request);
            // The result is typed dynamic, so status and result are only resolved at run time.
            dynamic fr = await _performaInvoiceDal.getSalesOrderPagedList(u, query.currentPage, query.maxResultCount, query.sort, query.filters);
            if (fr.status == "ok")
            {
                // Only the result payload is serialized, not the status wrapper.
                var result = JsonConvert.SerializeObject(fr.result, _serializerSettings);
                return new OkObjectResult(result);
            }

            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(fr.result, _serializerSettings));
        }



        [Authorize]
        [HttpGet]
        [Route("api/getHOPurchaseOrder")]
        public async Task<IActionResult> getHOPurchaseOrder([FromQuery] string voucherNo, [FromQuery] string fromcompanyid)
        {
            // Unlike the paged endpoints, any exception here becomes a bad request holding only
            // the exception message.
            try
            {
                ConnectingUser u = _appState.GetConnectingUser(Request);
                FunctionResponse fr = await _performaInvoiceDal.getHOPurchaseOrder(u, voucherNo, fromcompanyid);
                if (fr.status == "ok")
                {
                    // The whole response, status included, is serialized here, unlike the paged
                    // endpoints, which send only the result.
                    var result = JsonConvert.SerializeObject(fr, _serializerSettings);
                    return new OkObjectResult(result);
                }
                else
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(fr.result));
            }
            catch (Exception e)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllHOTaxInvoicePagedList")]
        public async Task<IActionResult> getAllHOTaxInvoicePagedList(PagedQueryRequestDto query)
        {
            ConnectingUser u = _appState.GetConnectingUser(Request);
            // Paging, sort and filters are forwarded unchanged from the query DTO to the supplier
            // tax invoice list.
            dynamic fr = await _performaInvoiceDal.getHOTaxInvoicesFromSupplierPagedList(u, query.currentPage, query.maxResultCount, query.sort, query.filters);
            if (fr.status == "ok")
            {
                var result = JsonConvert.SerializeObject(fr.result, _serializerSettings);
                return new OkObjectResult(result);
            }

            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(fr.result, _serializerSettings));
        }



    }
}
