using System;
using System.Data;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration; // For IConfiguration 
using Microsoft.Data.SqlClient;

using ERPServer.Options;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.DataAccessLayer; // For DbConnect Wrapper for ADO.net
using ImsPosLibraryCore.Core; // For Core features

using Newtonsoft.Json; // For returning json data
using Newtonsoft.Json.Serialization; //For Serializing JSON returns
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json.Linq;
using ERPServer.DataAccess;
using System.Data.Common;
using ERPServer.Models.Dto;
using ERPServer.Models;

namespace ERPServer.Controllers
{
   public partial class CommonController : Controller
    {
        /// <summary>
        /// Resolves the connecting user from the request and hands it to the data layer, whose
        /// dynamic result carries a status field that decides between a 200 and a 400 reply.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getAccListDivision")]
        public async Task<IActionResult> getAccListDivision()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(HttpContext.Request);
            dynamic data = await _commonDal.getAccListDivision(connectingUser);
            if (data.status == "ok")
            {
                // The whole response object is serialized with the controller's shared settings
                // and passed to Ok as a string, so the client receives JSON text that was already
                // encoded rather than an object MVC formats itself.
                var dataJson = JsonConvert.SerializeObject(data, _serializerSettings);
                return Ok(dataJson);
            }
            // On any status other than "ok", only the result member is sent back, under a 400
            // reply and serialized with default Json.NET settings rather than _serializerSettings.
            return BadRequest(JsonConvert.SerializeObject(data.result));
        }
        /// <summary>
        /// Fetches barcode voucher rows through the data layer's loadVoucherData_BCode_PINo call
        /// and answers 200 on every path, so callers must read the status field to tell rows, an
        /// empty table and a failure apart.
        /// </summary>
        [Route("api/loadVoucherData_BCode_PIWise")]
        [Authorize]
        [HttpPost]
        public async Task<IActionResult> loadVoucherData_BCode_PIWise([FromBody] Object VoucherObj)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(HttpContext.Request);
                FunctionResponse response = new FunctionResponse();
                var datatable = await _commonDal.loadVoucherData_BCode_PINo(connectingUser, VoucherObj);

                // A null result is turned into an exception so it lands in the catch below and
                // gets the same generic reply as a failed query.
                if (null != datatable)
                {
                    // The as cast yields null for any result that is not a DataTable, and reading
                    // Rows on that null throws inside the try, which also ends in the generic
                    // error reply.
                    if (((datatable as DataTable).Rows.Count == 0))
                    {
                        // An empty table is reported with status "error", and the error value is a
                        // string holding JSON array text, so the client has to parse it a second
                        // time to reach the message.
                        var EmptyDataset = new JObject() { { "error", "[{ \"Error\":\"No Data Found\"}]" } };
                        response.status = "error";
                        response.result = EmptyDataset;

                        var finaldataset = JsonConvert.SerializeObject(response, _serializerSettings);
                        return Ok(finaldataset);
                    }
                    else
                    {
                        response.status = "ok";
                        // The DataTable itself is placed in result, and Json.NET writes it as an
                        // array of row objects keyed by column name.
                        response.result = datatable;

                        var finaldataset = JsonConvert.SerializeObject(response, _serializerSettings);
                        return Ok(finaldataset);
                    }
                }
                else
                {
                    throw new Exception("Found null datatbase.");
                }

            }

            catch (Exception err)
            {
                // Every exception, including the null-table case, collapses to this one fixed
                // message, so the actual cause is not sent to the client.
                var errExceptionMsg = new JObject() { { "error", "[{ \"Error\":\"Error on verification\"}]" } };
                FunctionResponse newData = new FunctionResponse();

                newData.status = "error";
                newData.result = errExceptionMsg;

                // Unlike the success and empty-table paths, this passes the FunctionResponse
                // object unserialized, so MVC's configured output formatter writes it instead of
                // _serializerSettings.
                return Ok(newData);
            }
        }
        /// <summary>
        /// Same flow as the barcode lookup above but backed by
        /// loadVoucherData_BCode_TransferInWise: it returns 200 in each case, with status "ok" and
        /// rows, or "error" for an empty table, a null result or any exception.
        /// </summary>
        [Route("api/loadVoucherData_BCode_TransferInWise")]
        [Authorize]
        [HttpPost]
        public async Task<IActionResult> loadVoucherData_BCode_TransferInWise([FromBody] Object VoucherObj)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(HttpContext.Request);
                FunctionResponse response = new FunctionResponse();
                var datatable = await _commonDal.loadVoucherData_BCode_TransferInWise(connectingUser, VoucherObj);

                if (null != datatable)
                {
                    if (((datatable as DataTable).Rows.Count == 0))
                    {
                        var EmptyDataset = new JObject() { { "error", "[{ \"Error\":\"No Data Found\"}]" } };
                        response.status = "error";
                        response.result = EmptyDataset;

                        var finaldataset = JsonConvert.SerializeObject(response, _serializerSettings);
                        return Ok(finaldataset);
                    }
                    else
                    {
                        response.status = "ok";
                        response.result = datatable;

                        var finaldataset = JsonConvert.SerializeObject(response, _serializerSettings);
                        return Ok(finaldataset);
                    }
                }
                else
                {
                    // A null result from the transfer-in query is reported as "Error on
                    // verification", not as "No Data Found".
                    throw new Exception("Found null datatbase.");
                }

            }

            catch (Exception err)
            {
                var errExceptionMsg = new JObject() { { "error", "[{ \"Error\":\"Error on verification\"}]" } };
                FunctionResponse newData = new FunctionResponse();

                newData.status = "error";
                newData.result = errExceptionMsg;

                return Ok(newData);
            }
        }
        /// <summary>
        /// Same pattern again, only calling loadPIWiseBranchTransferOutVoucherData, so a change to
        /// the reply shape must be repeated in each of the four voucher endpoints to keep their
        /// clients consistent.
        /// </summary>
        [Route("api/loadPIWiseBranchTransferOutVoucherData")]
        [Authorize]
        [HttpPost]
        public async Task<IActionResult> loadPIWiseBranchTransferOutVoucherData([FromBody] Object VoucherObj)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(HttpContext.Request);
                FunctionResponse response = new FunctionResponse();
                var datatable = await _commonDal.loadPIWiseBranchTransferOutVoucherData(connectingUser, VoucherObj);

                if (null != datatable)
                {
                    // Zero rows give status "error" with the double-encoded "No Data Found" text,
                    // the same as the other voucher endpoints.
                    if (((datatable as DataTable).Rows.Count == 0))
                    {
                        var EmptyDataset = new JObject() { { "error", "[{ \"Error\":\"No Data Found\"}]" } };
                        response.status = "error";
                        response.result = EmptyDataset;

                        var finaldataset = JsonConvert.SerializeObject(response, _serializerSettings);
                        return Ok(finaldataset);
                    }
                    else
                    {
                        response.status = "ok";
                        response.result = datatable;

                        var finaldataset = JsonConvert.SerializeObject(response, _serializerSettings);
                        return Ok(finaldataset);
                    }
                }
                else
                {
                    throw new Exception("Found null datatbase.");
                }

            }

            catch (Exception err)
            {
                var errExceptionMsg = new JObject() { { "error", "[{ \"Error\":\"Error on verification\"}]" } };
                FunctionResponse newData = new FunctionResponse();

                newData.status = "error";
                newData.result = errExceptionMsg;

                return Ok(newData);
            }
        }
        /// <summary>
        /// Same pattern, backed by getPIForBarcodePrint, with the posted body passed to the data
        /// layer untouched as a plain Object.
        /// </summary>
        [Route("api/getPIForBarcodePrint")]
        [Authorize]
        [HttpPost]
        public async Task<IActionResult> getPIForBarcodePrint([FromBody] Object VoucherObj)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(HttpContext.Request);
                FunctionResponse response = new FunctionResponse();
                var datatable = await _commonDal.getPIForBarcodePrint(connectingUser, VoucherObj);

                if (null != datatable)
                {
                    if (((datatable as DataTable).Rows.Count == 0))
                    {
                        var EmptyDataset = new JObject() { { "error", "[{ \"Error\":\"No Data Found\"}]" } };
                        response.status = "error";
                        response.result = EmptyDataset;

                        var finaldataset = JsonConvert.SerializeObject(response, _serializerSettings);
                        return Ok(finaldataset);
                    }
                    else
                    {
                        response.status = "ok";
                        response.result = datatable;

                        var finaldataset = JsonConvert.SerializeObject(response, _serializerSettings);
                        return Ok(finaldataset);
                    }
                }
                else
                {
                    // A null table here also ends in the catch, so the client sees "Error on
                    // verification" rather than an empty-result message.
                    throw new Exception("Found null datatbase.");
                }

            }

            catch (Exception err)
            {
                var errExceptionMsg = new JObject() { { "error", "[{ \"Error\":\"Error on verification\"}]" } };
                FunctionResponse newData = new FunctionResponse();

                newData.status = "error";
                newData.result = errExceptionMsg;

                return Ok(newData);
            }
        }

        /// <summary>
        /// Passes a ChangePasswordDto body to the data layer's authorizeSalesBelowCrate check; a
        /// missing body, a thrown exception and a non-ok status each produce a different reply.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/authorizeSalesBelowCrate")]
        public async Task<IActionResult> authorizeSalesBelowCrate([FromBody] ChangePasswordDto data)
        {
            // check parameter passed
            try
            {
                // A missing body binds as null, and throwing here routes it to the catch, which
                // returns 200 with the text "Error on authorization:Request Body is empty".
                if (data == null)
                {
                    throw new Exception("Request Body is empty");
                }
                ConnectingUser connectingUser = _appState.GetConnectingUser(HttpContext.Request);
                var response = await _commonDal.authorizeSalesBelowCrate(connectingUser,data);

                // Only status "ok" yields a 200 carrying the full response serialized with the
                // shared settings.
                if (response.status == "ok")
                {
                    var dataJson = JsonConvert.SerializeObject(response, _serializerSettings);
                    return Ok(dataJson);
                }
                // Any other status returns 400 with the whole response, both status and result,
                // serialized with default settings; getAccListDivision sends only result in the
                // same case.
                return BadRequest(JsonConvert.SerializeObject(response));
            }
            catch (Exception e)
            {

                // Exceptions from the user lookup or the data layer alike become a 200 with status
                // "error" and the exception message appended directly after the colon.
                return Ok(new FunctionResponse() { status = "error", result = "Error on authorization:"+ e.Message });
            }
        }

        /// <summary>
        /// Mirrors authorizeSalesBelowCrate, using the same DTO type, but calls
        /// authorizeSODiscountLimit in the data layer.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/authorizeSODiscountLimit")]
        public async Task<IActionResult> authorizeSODiscountLimit([FromBody] ChangePasswordDto data)
        {
            // check parameter passed
            try
            {
                if (data == null)
                {
                    throw new Exception("Request Body is empty");
                }
                ConnectingUser connectingUser = _appState.GetConnectingUser(HttpContext.Request);

                // The connecting user and the DTO go to the data layer together, and the returned
                // status alone picks the reply below.
                var response = await _commonDal.authorizeSODiscountLimit(connectingUser,data);

                if (response.status == "ok")
                {
                    var dataJson = JsonConvert.SerializeObject(response, _serializerSettings);
                    return Ok(dataJson);
                }
                // As in the crate check, the 400 body carries both status and result, encoded
                // without _serializerSettings.
                return BadRequest(JsonConvert.SerializeObject(response));
            }
            catch (Exception e)
            {

                // The FunctionResponse object is returned unserialized here, so its JSON comes
                // from MVC's output formatter rather than the shared settings.
                return Ok(new FunctionResponse() { status = "error", result = "Error on authorization:" + e.Message});
            }
        }

        /// <summary>
        /// Same reply shape as getAccListDivision but takes a posted body passed through as Object;
        /// there is no try block, so an exception from the user lookup or the data layer propagates
        /// out of the action.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/getSaleableQtyforSO")]
        public async Task<IActionResult> getSaleableQtyforSO([FromBody]Object data)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(HttpContext.Request);
            dynamic result = await _commonDal.getSaleableQtyforSO(connectingUser,data);
            if (result.status == "ok")
            {
                // An "ok" result is serialized whole with the shared settings before being
                // returned as a string.
                var dataJson = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(dataJson);
            }
            // For a non-ok status only the result member is serialized, with default settings,
            // under a 400 reply.
            return BadRequest(JsonConvert.SerializeObject(result.result));
        }
        
    }
}
