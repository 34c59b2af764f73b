/*
 * Exposes authorized HTTP endpoints that read and update bill formats, remove a customer from a
 * customer profile, and list purchase orders, import purchase orders, GRNs and production
 * consumption a page at a time. Each action resolves the calling user from the request through
 * _appState, passes it with the request data to the matching _divCon method, and branches on the
 * returned status. A status of exactly "ok" yields a 200 carrying JSON serialized with the shared
 * _serializerSettings, and any other status yields a 400 carrying the serialized result. Only the
 * customer-deletion action turns thrown exceptions into a 400, while the others let them
 * propagate.
 */
#define DEBUG
#define TRACE
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using static ERPServer.DataAccess.AccountDal;

namespace ERPServer.Controllers;

public partial class AccountController : Controller
{
    [Authorize]
    [HttpPost,Route("api/getBillFormat")]
    public async Task<IActionResult> getBillFormat([FromBody] dynamic param)
    {
        // The user is resolved from the current request before delegating, and every action in
        // this class starts the same way.
        var user = _appState.GetConnectingUser(Request);
        var resObj = await _divCon.getBillFormat(user, param);
        
        if (resObj.status=="ok")
        {
            // On success the whole response object, status included, is serialized, whereas the
            // paged-list actions below send only result.
            var res = JsonConvert.SerializeObject( resObj, _serializerSettings);
            return new OkObjectResult(res);
        }
        // The error body is serialized with default Newtonsoft settings rather than
        // _serializerSettings, and it carries only result.
        return new BadRequestObjectResult(JsonConvert.SerializeObject(resObj.result));
    }

    [HttpPost,Route("api/updateBillFormats")]
    [Authorize]
    public async Task<IActionResult> updateBillFormats([FromBody] dynamic companyObj)
    {
        var user = _appState.GetConnectingUser(Request);
        // companyObj is bound as untyped dynamic JSON, so no model type constrains its shape and
        // interpreting it is left to _divCon.
        var resObj = await _divCon.updateBillFormats(user,companyObj);
        
        if (resObj.status=="ok")
        {
            var res = JsonConvert.SerializeObject( resObj, _serializerSettings);
            return new OkObjectResult(res);
        }
        return new BadRequestObjectResult(JsonConvert.SerializeObject(resObj.result));
    }

    [HttpPost,Route("api/deleteCustomerFromCustomerProfile")]
    [Authorize]
    public async Task<IActionResult> deleteCustomerFromCustomerProfile([FromBody] FunctionRequest<custProfile> queryObj)
    {
        // Any exception inside this block, whether from user lookup, deletion or serialization,
        // becomes a 400 holding only the exception message.
        try
        {
            var user = _appState.GetConnectingUser(Request);
            var resObj = await _divCon.deleteCustomerFromCustomerProfile(user, queryObj);

            if (resObj.status == "ok")
            {
                var res = JsonConvert.SerializeObject(resObj, _serializerSettings);
                return new OkObjectResult(res);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(resObj.result));
        }
        catch (Exception ex)
        {

            return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));

        }
        
    }

    /// <summary>
    /// acid and prefix come from the route path, while options is filled by model binding from the
    /// rest of the request.
    /// </summary>
    [Authorize]
    [HttpGet, Route("api/getPurchaseOrderPagedList/{acid}/{prefix}")]
    public async Task<IActionResult> getPurchaseOrderPagedList(PagedQueryRequestDto options,string acid,string prefix)
    {
        try
        {
            var user = _appState.GetConnectingUser(Request);
            var resObj = await _divCon.getPurchaseOrderPagedList(user, options,acid,prefix);

            if (resObj.status == "ok")
            {
                // Only result is serialized here, so the client receives the page data without the
                // status wrapper.
                var res = JsonConvert.SerializeObject(resObj.result, _serializerSettings);
                return new OkObjectResult(res);
            }
            // Unlike the bill-format actions, this 400 body is serialized with
            // _serializerSettings.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(resObj.result, _serializerSettings));

        }
        catch (Exception)
        { 
            // Rethrowing hands the exception to the ASP.NET Core pipeline unchanged, so the try
            // block adds no behaviour of its own.
            throw;
        }
    }

    [Authorize]
    [HttpGet, Route("api/getImportPurchaseOrderPagedList/{acid}/{prefix}")]
    public async Task<IActionResult> getImportPurchaseOrderPagedList(PagedQueryRequestDto options,string acid,string prefix)
    {
        try
        {
            var user = _appState.GetConnectingUser(Request);
            // The flow matches the purchase-order list, with the same path parameters routed to
            // the import variant.
            var resObj = await _divCon.getImportPurchaseOrderPagedList(user, options,acid,prefix);

            if (resObj.status == "ok")
            {
                var res = JsonConvert.SerializeObject(resObj.result, _serializerSettings);
                return new OkObjectResult(res);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(resObj.result, _serializerSettings));

        }
        catch (Exception)
        { 
            throw;
        }
    }
    
    [Authorize]
    [HttpGet, Route("api/getGRNPagedList/{prefix}")]
    public async Task<IActionResult> getGRNPagedList(PagedQueryRequestDto options,string prefix)
    {
        try
        {
            var user = _appState.GetConnectingUser(Request);
            // GRN listing takes only prefix from the path, and no acid segment is routed.
            var resObj = await _divCon.getGRNPagedList(user, options,prefix);

            if (resObj.status == "ok")
            {
                var res = JsonConvert.SerializeObject(resObj.result, _serializerSettings);
                return new OkObjectResult(res);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(resObj.result, _serializerSettings));

        }
        catch (Exception)
        { 
            throw;
        }
    }

    [Authorize]
    [HttpGet, Route("api/getProductionConsumptionPagedList/{tag}")]
    public async Task<IActionResult> getProductionConsumptionPagedList(PagedQueryRequestDto options, string tag)
    {
        try
        {
            var user = _appState.GetConnectingUser(Request);
            // tag is the single path segment and is passed through unchanged along with the paging
            // options.
            var resObj = await _divCon.getProductionConsumptionPagedList(user, options, tag);

            if (resObj.status == "ok")
            {
                var res = JsonConvert.SerializeObject(resObj.result, _serializerSettings);
                return new OkObjectResult(res);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(resObj.result, _serializerSettings));

        }
        catch (Exception)
        {
            throw;
        }
    }




}
