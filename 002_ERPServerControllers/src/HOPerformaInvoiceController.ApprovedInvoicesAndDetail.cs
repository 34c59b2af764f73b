/*
 * Serves two authorized GET endpoints that read approved performa invoices through the data-access
 * layer, resolving the caller's connection from the request each time. The paged endpoint forwards
 * page, size, sort and filters and returns the result serialized with the shared settings. The
 * single-invoice endpoint looks up by voucher number. Both map any non-"ok" status to a bad
 * request.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class HOPerformaInvoiceController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getApprovedHOPerformaInvoicePagedList")]
        public async Task<IActionResult> getApprovedHOPerformaInvoicePagedList(PagedQueryRequestDto query)
        {
            var connectionObj = _appState.GetConnectingUser(Request);
            // The response is dynamic, so status and result are bound at run time.
            dynamic response = await _performaInvoiceDal.getApprovedPerformaPagedList(connectionObj, query.currentPage, query.maxResultCount, query.sort, query.filters);
            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
        }

        [Authorize]
        [HttpGet]
        [Route("api/getHOPerformaInvoice")]
        public async Task<IActionResult> getHOPerformaInvoice([FromQuery] string voucherNo)
        {
            try
            {
                var connectionObj = _appState.GetConnectingUser(Request);
                dynamic response = await _performaInvoiceDal.getPerformaInvoice(connectionObj, voucherNo);
                if (response.status == "ok")
                {
                    // Unlike the paged list, the whole response object, status included, is
                    // returned as is rather than only its serialized result.
                    return new OkObjectResult(response);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
            catch (Exception e)
            {
                // Any thrown exception becomes a 400 whose body is just its message as a JSON
                // string.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }

    }
}
