/*
 * Approves or rejects an invoice identified by voucher number, with remarks, through two
 * authorized GET endpoints. Each one reads the calling user from the request and passes it, with
 * the query values, to the data-access layer. A returned status of "ok" gives 200 and any other
 * status gives 400. In both cases the body is the layer's result, serialized to a JSON string with
 * the controller's shared settings.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


namespace ERPServer.Controllers
{
    public partial class HOPerformaInvoiceController : Controller
    {
        [HttpGet, Authorize]
        [Route("api/ApproveHOPerformaInvoice")]
        public async Task<IActionResult> ApproveHOPerformaInvoice([FromQuery] string voucherNo, [FromQuery] string remarks)
        {
            ConnectingUser connectUser = _appState.GetConnectingUser(Request);
            dynamic response = await this._performaInvoiceDal.ApprovePerformaInvoice(connectUser, voucherNo, remarks);
            // Because response is dynamic, status and result are resolved at runtime, so a missing
            // member throws instead of failing to compile.
            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new BadRequestObjectResult(result);
            }
        }

        [HttpGet, Authorize]
        [Route("api/RejectHOPerformaInvoice")]
        public async Task<IActionResult> RejectHOPerformaInvoice([FromQuery] string voucherNo, [FromQuery] string remarks,[FromQuery] string companyid)
        {
            ConnectingUser connectUser = _appState.GetConnectingUser(Request);
            // Unlike approval, rejection also forwards companyid from the query string.
            dynamic response = await this._performaInvoiceDal.RejectPerformaInvoice(connectUser, voucherNo, remarks,companyid);
            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new BadRequestObjectResult(result);
            }
        }
    }
}
