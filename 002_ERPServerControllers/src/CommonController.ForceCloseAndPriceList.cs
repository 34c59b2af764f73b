/*
 * Three POST endpoints each resolve the calling user from the request, then pass body data to the
 * data layer or to a price calculator and wrap the outcome in a FunctionResponse. Exceptions are
 * caught and answered with HTTP 200, status "error" and the exception message. Callers must
 * therefore read the status field rather than rely on the HTTP code. Only the force-closed voucher
 * check returns a 400, and only when the data layer reports a status other than "ok".
 */
using DocumentFormat.OpenXml.Wordprocessing;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ERPServer.Models.DataTables;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ImsPosLibraryCore.BusinessModels;


namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        /// <summary>
        /// This action is to check is there force closed voucher of a particular module.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost("checkForceClosedVoucher.json")]
        public async Task<IActionResult> checkForceClosedVoucher([FromBody] dynamic data)
        {
            // Any exception here, including the empty-body check, lands in the catch below. Its
            // message always starts with "Error on authorization:", whatever the real cause.
            try
            {
                if (data == null)
                {
                    throw new Exception("Request Body is empty");
                }
                ConnectingUser connUser = _appState.GetConnectingUser(Request);
                FunctionResponse res = await _commonDal.checkForceClosedVoucher(connUser, data);
                
                // Only an "ok" status is serialized with the controller's shared settings. Any
                // other status goes out as a 400 with default serialization.
                if (res.status == "ok")
                {
                    // The OK result carries an already serialized JSON string rather than the
                    // response object.
                    var dataObj = JsonConvert.SerializeObject(res, _serializerSettings);
                    return new OkObjectResult(dataObj);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(res));
                }
            }
            catch (Exception ex)
            {
                FunctionResponse res = new FunctionResponse();
                res.status = "error";
                res.result = "Error on authorization:" + ex.Message;
                return new OkObjectResult(res);
            }
        }

        /// <summary>
        /// This function is  used to GetPriceList based on given values
        /// </summary>
        /// <returns></returns>
        [HttpPost("GetPriceList.json")]
        public async Task<IActionResult> GetPriceList([FromBody] getPriceModel param)
        {
            try
            {
                if (param == null)
                {
                    throw new Exception("parameter class empty.");
                }

                ConnectingUser connUser = _appState.GetConnectingUser(Request);
                // A new calculator is built per request. Rates are looked up from the item code,
                // batch code and party given in the body.
                PriceCalculator pi = new PriceCalculator();
                List<PriceRate> fR = pi.GetSalesRate_Calnevio(param.mcode, connUser, param.batchcode, param.Party);

                FunctionResponse res = new FunctionResponse();
                res.status = "ok";
                // The rate list is serialized into a string inside result, so clients must parse
                // result a second time.
                res.result = JsonConvert.SerializeObject(fR);

                return new OkObjectResult(res);
            }
            catch (Exception ex)
            {
                FunctionResponse res = new FunctionResponse();
                res.status = "error";
                res.result = "Error on controller on getting getBatchwiseItemPriceanddiscounts.Error details:" + ex.Message;
                return new OkObjectResult(res);
            }
        }

        [HttpPost("GetStockofItem.json")]
        public async Task<IActionResult> GetStockofItems([FromBody] dynamic data)
        {
            try
            {
                // The body lists the items, as api/getProductDetailsListOfItem takes them.
                ConnectingUser connUser = _appState.GetConnectingUser(Request);
                // The dynamic body is serialized and deserialized to become a typed list. A body
                // that does not map to ProductDetail items throws and ends in the catch. Whatever
                // status the data layer returns is passed on with HTTP 200.
                FunctionResponse res = await _commonDal.getProdcutDetailsOfItem(connUser, JsonConvert.DeserializeObject<List<ProductDetail>>(JsonConvert.SerializeObject(data)));

                return new OkObjectResult(res);
            }
            catch (Exception ex)
            {
                FunctionResponse res = new FunctionResponse();
                res.status = "error";
                res.result = "Error on controller on getting GetStockofItems.Error details:" + ex.Message;
                return new OkObjectResult(res);
            }
        }
    }
}
