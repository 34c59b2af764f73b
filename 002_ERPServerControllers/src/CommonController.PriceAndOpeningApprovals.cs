/*
 * Serves five authorized endpoints that approve distributor prices and opening vouchers, and read
 * voucher counts with stock, a PCL value and paged opening vouchers per distributor. Each action
 * resolves the caller from the request through _appState.GetConnectingUser, then hands that user
 * and the inputs to the matching _commonDal method. The returned FunctionResponse is mapped by its
 * status: "ok" gives 200, and in most actions any other status or a thrown exception gives 400
 * with JSON text. Approval actions send back the whole response on success, while read actions
 * send only its result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using Dapper;
using ERPServer.DataAccess;
using ERPServer.DTO;
using ERPServer.Helpers;
using ERPServer.Hubs;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        [HttpPost]
        [Route("api/approvePriceFromDistributor")]
        [Authorize]
        public async Task<IActionResult> approvePriceFromDistributor([FromBody] List<PriceApprovalDto> dtoList)
        {
            try
            {
                // A null or empty list is rejected before the user lookup or any data access, so
                // the data layer never receives an empty batch.
                if (dtoList == null || !dtoList.Any())
                {
                    return new BadRequestObjectResult("No price IDs provided.");
                }
                ConnectingUser cUsr = _appState.GetConnectingUser(Request);
                FunctionResponse response = await _commonDal.approvePriceFromDistributor(cUsr, dtoList);

                if (response.status == "ok")
                {
                    // On success the whole FunctionResponse is serialized, status included,
                    // whereas the failure path below returns only its result.
                    string serializedJson = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(serializedJson);
                }

                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
            catch (Exception ex)
            {
                // The exception message is serialized as a JSON string, so the client receives a
                // quoted string, not an error object.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message, _serializerSettings));
            }
        }

        [HttpGet]
        [Route("api/getVchrCountandStock")]
        [Authorize]
        public async Task<IActionResult> getVchrCountandStock([FromQuery]string MCODE)
        {
            try
            {
                ConnectingUser cUsr = _appState.GetConnectingUser(Request);
                // MCODE is passed through unchecked and is null when the query parameter is
                // omitted.
                FunctionResponse response = await _commonDal.getVchrCountandStock(cUsr, MCODE);

                if (response.status == "ok")
                {
                    string serializedJson = JsonConvert.SerializeObject(response.result, _serializerSettings);
                    return new OkObjectResult(serializedJson);
                }

                // No _serializerSettings are passed here, so Newtonsoft's default settings shape
                // the error body.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
        [HttpGet]
        [Route("api/getPclByCompanyName")]
        [Authorize]
        public async Task<IActionResult> getPclByCompanyName()
        {
            try
            {
                ConnectingUser cUsr = _appState.GetConnectingUser(Request);
                FunctionResponse response = await _commonDal.getPclValueByCompanyName(cUsr);

                if (response.status == "ok")
                {
                    // The result object is returned as is, so MVC's output formatter serializes it
                    // instead of the pre-serialized string the other actions use.
                    return new OkObjectResult(response.result);
                }

                // A non-ok status still answers 200, carrying the message, so callers must inspect
                // the body to tell failure from success.
                return new OkObjectResult(response.message);
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
        [HttpGet]
        [Route("api/getDistributorwiseOpeningVoucher/{distributorid}")]
        [Authorize]
        public async Task<IActionResult> getDistributorwiseOpeningVoucher(string distributorid, PagedQueryRequestDto dto)
        {
            try
            {
                ConnectingUser cUsr = _appState.GetConnectingUser(Request);

                // distributorid comes from the route, and dto has no binding attribute, so MVC
                // fills it from request values such as the query string.
                FunctionResponse response = await _commonDal.getDistributorwiseOpeningVoucher(cUsr,distributorid,dto);

                if (response.status == "ok")
                {
                    string serializedJson = JsonConvert.SerializeObject(response.result, _serializerSettings);
                    return new OkObjectResult(serializedJson);
                }

                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message, _serializerSettings));
            }
        }
        [HttpPost]
        [Route("api/approveOpeningVoucher")]
        [Authorize]
        public async Task<IActionResult> ApproveOpeningVoucher([FromBody] VoucherApprovalDto dto)
        {
            try
            {
                // A null body leaves dto null, so reading VchrNo throws and the catch below
                // answers 400 with the exception message.
                if (string.IsNullOrEmpty(dto.VchrNo))
                {
                    return new BadRequestObjectResult("Voucher number is required.");
                }
                ConnectingUser cUsr = _appState.GetConnectingUser(Request);             
                FunctionResponse response = await _commonDal.approveOpeningVoucher(cUsr, dto);

                if (response.status == "ok")
                {
                    // As in the price approval, the full response is returned on success so the
                    // client can read its status.
                    string serializedJson = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(serializedJson);
                }

                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message, _serializerSettings));
            }
        }
    }
}
