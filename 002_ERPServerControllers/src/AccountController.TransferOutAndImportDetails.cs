using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    /// <summary>
    /// Exposes signed-in lookups and the import save as JSON endpoints. Each action resolves the
    /// caller with _appState and passes that user to AccountDal.
    /// </summary>
    public partial class AccountController : Controller
    {
        #if false // declared in AccountController.cs
        private AppState _appState { get; }
        AccountDal _divCon;
        JsonSerializerSettings _serializerSettings;
        #endif

        [HttpPost]
        [Authorize]
        [Route("api/getPODetail")]
        public async Task<IActionResult> getPODetail([FromBody] object param)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                dynamic result = await _divCon.getPODetail(user, param);
                // result is dynamic, so this check is bound at runtime. A result with no status
                // member throws here instead of failing to compile.
                if (result.status == "ok")
                {
                    // The whole result, status included, is serialized here. The list endpoints
                    // send only result.result, so clients of this route and of getPaymentTermList
                    // read a different shape.
                    var jsonString = JsonConvert.SerializeObject(result, _serializerSettings);
                    // The body is already a JSON string, so _serializerSettings decides its shape
                    // rather than the MVC output formatter's settings.
                    return new OkObjectResult(jsonString);
                }
                // The error payload is serialized without _serializerSettings, so its formatting
                // can differ from the success payload.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        [Authorize]
        [HttpGet]
        [Route("api/getTransferOutPagedList/{BILLTOADD}/{VOUCHERPREFIX}")]
        public async Task<IActionResult> getTransferOutPagedList(PagedQueryRequestDto options, string BILLTOADD, string VOUCHERPREFIX)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                var result = await _divCon.getTransferOutPagedList(user, options, BILLTOADD, VOUCHERPREFIX);
                if (result.status == "ok")
                {
                    var jsonString = JsonConvert.SerializeObject(result.result, _serializerSettings);
                    return new OkObjectResult(jsonString);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [Authorize]
        [HttpGet]
        [Route("api/getTransferOutUnapprovedPagedList/{VOUCHERPREFIX}")]
        public async Task<IActionResult> getTransferOutUnapprovedPagedList(PagedQueryRequestDto options, string VOUCHERPREFIX)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                var result = await _divCon.getTransferOutUnapprovedPagedList(user, options, VOUCHERPREFIX);
                if (result.status == "ok")
                {
                    var jsonString = JsonConvert.SerializeObject(result.result, _serializerSettings);
                    return new OkObjectResult(jsonString);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [Authorize]
        [HttpGet]
        [Route("api/getApprovedPagedListForView/{VOUCHERPREFIX}")]
        public async Task<IActionResult> getApprovedPagedListForView(PagedQueryRequestDto options, string VOUCHERPREFIX)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                // This route name differs from the DAL method it calls; it serves the approved
                // transfer-out list.
                var result = await _divCon.getTransferOutApprovedPagedList(user, options, VOUCHERPREFIX);
                if (result.status == "ok")
                {
                    var jsonString = JsonConvert.SerializeObject(result.result, _serializerSettings);
                    return new OkObjectResult(jsonString);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getImportAdvanceAcPagedList/{acid}")]
        public async Task<IActionResult> getImportAdvanceAcPagedList(PagedQueryRequestDto query, string acid)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                var result = await _divCon.getImportAdvanceAcPagedList(user, query, acid);
                if (result.status == "ok")
                {
                    var jsonString = JsonConvert.SerializeObject(result.result, _serializerSettings);
                    return new OkObjectResult(jsonString);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [Authorize]
        [HttpGet]
        [Route("api/getPaymentTermList")]
        public async Task<IActionResult> getPaymentTermList()
        {
            // There is no try block here, so a failure in the DAL or in the connecting-user lookup
            // propagates, as the rethrowing actions also do.
            ConnectingUser user = _appState.GetConnectingUser(Request);
            dynamic result = await _divCon.getPaymentTermList(user);
            if (result.status == "ok")
            {
                var jsonString = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(jsonString);
            }
            // The payment term error path uses the same shape as getPODetail: only result.result,
            // without _serializerSettings.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
        }

        //Sales List For Sales Return
        [HttpGet]
        [Authorize]
        [Route("api/getSalesListForSalesReturn")]
        public async Task<IActionResult> getSalesListForSalesReturn(PagedQueryRequestDto options)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                var result = await _divCon.getSalesListForSalesReturn(user, options);
                if (result.status == "ok")
                {
                    var jsonString = JsonConvert.SerializeObject(result.result, _serializerSettings);
                    return new OkObjectResult(jsonString);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/SaveImportDetails")]
        public async Task<IActionResult> SaveImportDetails([FromBody] ImportDetailsDto param)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                // param can be null when the body is missing or fails to bind; it is passed to the
                // DAL as it is.
                var result = await _divCon.SaveImportDetails(user, param);
                if (result.status == "ok")
                {
                    var jsonString = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(jsonString);
                }
                else
                {
                    // A non-ok status still returns 200 with the full result. Callers must read
                    // status in the body to detect a failed save.
                    var jsonString = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(jsonString);
                }
            }
            catch (Exception ex)
            {
                // Only this action turns exceptions into a response: the client gets 400 with the
                // message as a JSON string. The other actions let exceptions propagate out of the
                // action.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

    }
}
