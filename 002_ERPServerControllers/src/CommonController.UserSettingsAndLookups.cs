using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        //End Point To  get Item Warranty Info From  Dataserver
        [HttpGet]
        [Authorize]
        [Route("api/getItemWarrantyInfo/{IMEINO}")]
        public async Task<IActionResult> getItemWarrantyInfo([FromRoute] string IMEINO)
        {
            try
            {
                // The connecting user is read from the incoming request, and every data call below
                // is made on its behalf.
                ConnectingUser con = _appState.GetConnectingUser(this.Request);
                FunctionResponse res = await _commonDal.getWarrantyInfoList(con, IMEINO);
                if (res.status == "ok")
                {
                    // On success the whole response (status plus result) is sent as a
                    // pre-serialized JSON string using _serializerSettings. The failure path below
                    // uses the default settings instead.
                    var responseAsJson = JsonConvert.SerializeObject(res, _serializerSettings);
                    return new OkObjectResult(responseAsJson);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res));
            }
            catch (Exception ex)
            {
                // Only the exception message is returned, as a JSON string with status 400.
                // Endpoints in this class without a try block let exceptions escape to the
                // framework.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
        [HttpGet]
        [Authorize]
        [Route("api/getAllBarcodePagedList")]
        public async Task<IActionResult> getAllBarcodePagedList(PagedQueryRequestDto query)
        {
            // The query object is bound from the query string, since this is a GET without
            // [FromBody].
            ConnectingUser con = _appState.GetConnectingUser(this.Request);
            var res = await _commonDal.getAllBarcodePagedList(con, query);
            if (res.status == "ok")
            {
                // Only the payload is serialized here, so the client receives the paged data
                // without the status wrapper.
                var responseAsJson = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return new OkObjectResult(responseAsJson);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
            }
        }
        //End Point To  get all Bill Units
        [HttpGet]
        [Authorize]
        [Route("api/getBillUnits")]
        public async Task<IActionResult> getBillUnits([FromQuery] string vchrno)
        {
            ConnectingUser con = _appState.GetConnectingUser(this.Request);
            FunctionResponse res = await _commonDal.getBillUnits(con, vchrno);
            var data = JsonConvert.SerializeObject(res);
            if (res.status == "ok")
            {
                // The response object is returned as is and serialized by the framework, not
                // pre-serialized as in the other endpoints. On success the client receives status
                // and result; on failure it receives only the result.
                return new OkObjectResult(res);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
            }
        }
        //End Point To  get Master Account Name by Account Id
        [HttpGet]
        [Authorize]
        [Route("api/getMasterAccountName")]
        public async Task<IActionResult> GetMasterAccountName(string ACID)
        {
            ConnectingUser con = _appState.GetConnectingUser(this.Request);
            FunctionResponse res = await _commonDal.getAccountNameForMaster(con, ACID);
            var data = JsonConvert.SerializeObject(res);
            if (res.status == "ok")
            {
                // As with getBillUnits, success returns the object and failure returns only the
                // serialized result.
                return new OkObjectResult(res);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
            }
        }
        //End Point To  get All Scheme List
        [HttpGet]
        [Authorize]
        [Route("api/getAllSchemeList")]
        public async Task<IActionResult> GetAllSchemeList()
        {
            ConnectingUser con = _appState.GetConnectingUser(this.Request);
            FunctionResponse res = await _commonDal.getSchemeListMaster(con);
            var data = JsonConvert.SerializeObject(res);
            if (res.status == "ok")
            {
                return new OkObjectResult(res);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
            }
        }

        //End Point To Update Selected Divison To session
        [Authorize]
        [HttpGet]
        [Route("api/updateDivison/{DIVISION}/{WAREHOUSE}/{USER}")]
        public async Task<IActionResult> updateDivision(string DIVISION,string WAREHOUSE, string USER)
        {
            // All three values are path segments, so none of them can contain a slash.
            ConnectingUser con = _appState.GetConnectingUser(this.Request); FunctionResponse res = await _commonDal.updateDivision(con, DIVISION,WAREHOUSE, USER);
            if (res.status == "ok")
            {
                _appState.saveUserProfile(this.Request, con);
                var responseAsJson = JsonConvert.SerializeObject(res, _serializerSettings);
                return new OkObjectResult(responseAsJson);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
        }

        //End Point To get Brand Display by main category
        [Authorize]
        [HttpGet]
        [Route("api/getBrandDisplay/{mcat}")]
        public async Task<IActionResult> getBrandDisplay(string mcat)
        {
            // Success and failure both send only the result, serialized with the same settings.
            ConnectingUser con = _appState.GetConnectingUser(this.Request); FunctionResponse res = await _commonDal.getBrandDisplay(con, mcat);
            if (res.status == "ok")
            {
                var responseAsJson = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return new OkObjectResult(responseAsJson);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
        }

        //End Point To Update Selected Phiscal Year to session
        [Authorize]
        [HttpGet]
        [Route("api/updatePhiscalYear/{NewPhiscalYear}")]
        public async Task<FunctionResponse> updatePhiscalYear(string NewPhiscalYear)
        {
            ConnectingUser con = _appState.GetConnectingUser(this.Request);
            // A route value keeps an escaped slash (83%2F84) as it came.
            FunctionResponse res = await _commonDal.updatePhiscalYear(con, Uri.UnescapeDataString(NewPhiscalYear));
            if (res.status == "ok")
                _appState.saveUserProfile(this.Request, con);
            // The data layer's status and result are forwarded to the client.
            return new FunctionResponse() { status = res.status, result = res.result };
        }

        //End Point To check duplicate reverse SInv Bills 
        [Authorize]
        [HttpPost]
        [Route("api/checkDuplicateReverseEntry")]
        public async Task<IActionResult> updateDivision([FromBody] object REFBILL)
        {
            // The body is taken as an untyped object and passed to the data layer unchanged.
            ConnectingUser con = _appState.GetConnectingUser(this.Request); FunctionResponse res = await _commonDal.checkDuplicateReverseBill(con, REFBILL);

            if (res.status == "ok")
            {
                var responseAsJson = JsonConvert.SerializeObject(res, _serializerSettings);
                return new OkObjectResult(responseAsJson);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
        }

        //end point to update discount authorization
        [Authorize]
        [HttpPost]
        [Route("api/discountAuthorization")]
        public async Task<IActionResult> discountAuthorization([FromBody] DiscountAuthorization data)
        {
            try
            {
                // The body is null when it is missing or cannot bind to DiscountAuthorization.
                // Throwing here sends that case to the catch below.
                if (data == null)
                {
                    throw new Exception("Request Body is empty");
                }
                ConnectingUser con = _appState.GetConnectingUser(this.Request);
                FunctionResponse res = await _commonDal.discountAuthorization(con, data);

                if (res.status == "ok")
                {
                    var responseAsJson = JsonConvert.SerializeObject(res, _serializerSettings);
                    return new OkObjectResult(responseAsJson);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
            }
            catch (Exception ex)
            {
                // Any exception, including an empty body, comes back as HTTP 200 with status
                // "error". Callers must check the status field, not the HTTP code.
                return new OkObjectResult(new FunctionResponse() { status = "error", result = "Error on authorization:" + ex.Message });
            }

        }


        [Authorize]
        [HttpGet]
        [Route("api/getRoleUserRights")]
        public async Task<FunctionResponse> getRoleUserRights()
        {
            ConnectingUser con = _appState.GetConnectingUser(this.Request);
            FunctionResponse res = await _commonDal.getRoleUserRights(con);
            // The whole data-layer response is wrapped as the result, so the rights are found
            // under result.result. The outer status is always "ok", even when the inner one is
            // not.
            return new FunctionResponse() { status = "ok", result = res };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getSettings")]
        public async  Task<IActionResult> getSettings()
        {
            ConnectingUser con = _appState.GetConnectingUser(this.Request);
            var res = await _commonDal.getSettings(con);
            if (res.status == "ok")
            {
                // Only the settings payload is returned, not the status wrapper.
                var responseAsJson = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return new OkObjectResult(responseAsJson);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
            }
        }
        [Authorize]
        [HttpPost]
        [Route("api/checkExistingRefVoucher")]
        public async Task<IActionResult> checkExistingRefVoucher([FromBody] object data)
        {
            ConnectingUser con = _appState.GetConnectingUser(this.Request);
            // The body is passed through untyped to the existing-voucher check.
            FunctionResponse res = await _commonDal.checkExistingVoucher(con, data);

            if (res.status == "ok")
            {
                var responseAsJson = JsonConvert.SerializeObject(res, _serializerSettings);
                return new OkObjectResult(responseAsJson);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
        }
        #if false // the fuller copy stands in CommonController.ForceCloseAndPriceList.cs
        [Authorize]
        [HttpPost]
        [Route("api/checkForceClosedVoucher")]
        public async Task<IActionResult> checkForceClosedVoucher([FromBody] object data)
        {
            ConnectingUser con = _appState.GetConnectingUser(this.Request);
            FunctionResponse res = await _commonDal.checkForceClosedVoucher(con, data);

            if (res.status == "ok")
            {
                var responseAsJson = JsonConvert.SerializeObject(res, _serializerSettings);
                return new OkObjectResult(responseAsJson);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
        }
        #endif
    }
}
