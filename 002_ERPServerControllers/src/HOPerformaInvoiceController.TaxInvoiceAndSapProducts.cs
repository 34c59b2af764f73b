/*
 * Exposes two authorized GET endpoints that read data through _performaInvoiceDal and return it as
 * JSON strings. Each one resolves the connecting user from the request, awaits a dynamic result
 * carrying status and result members, and returns Ok when status is "ok" and BadRequest otherwise.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.FileProviders;
using ImsPosLibraryCore.Models;
using Microsoft.Extensions.DependencyInjection;
using ERPServer.Options;
using Newtonsoft.Json;
using ERPServer.Models;
using ERPServer.DataAccess;

namespace ERPServer.Controllers
{
    public partial class HOPerformaInvoiceController : Controller
    {

        [Authorize]
        [HttpGet]
        [Route("api/getHOTaxInvoiceDetail")]
        public async Task<IActionResult> getHOTaxInvoiceDetail([FromQuery] string voucherNo, [FromQuery] string fromcompanyid)
        {
            try
            {

                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                dynamic deliveryOrders = await _performaInvoiceDal.getHOSalesTaxInvoiceDetail(connectingUser, voucherNo, fromcompanyid);

                // status is bound at runtime, so a result without it throws, and the catch below
                // turns that into a 400.
                if (deliveryOrders.status == "ok")
                {
                    // On success the whole object, status included, is sent with the shared
                    // settings, while the failure branch sends only result with default settings.
                    var result = JsonConvert.SerializeObject(deliveryOrders, _serializerSettings);
                    return Ok(result);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(deliveryOrders.result));
                }
            }
            catch (Exception ex)
            {
                // Any exception, from user lookup or the data layer, becomes a 400 carrying just
                // its message.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }



        [HttpGet]
        [Authorize]
        [Route("api/getAllSAPProductMasterPagedList")]
        public async Task<IActionResult> getAllSAPProductMasterPagedList(PagedQueryRequestDto query)
        {
            // There is no try/catch here, so exceptions leave the action unhandled by this method.
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            dynamic deliveryOrders = await _performaInvoiceDal.loadSAPPurhcaseInvoices(connectingUser, query.currentPage, query.maxResultCount, query.sort, query.filters);

            if (deliveryOrders.status == "ok")
            {
                // Only result is returned, so the client never sees the status field.
                var result = JsonConvert.SerializeObject(deliveryOrders.result, _serializerSettings);
                return Ok(result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(deliveryOrders.result, _serializerSettings));
            }

        }



    }
}
