/*
 * Serves two authorized GET endpoints that list barcode data. Each one finds the calling user from
 * the request through AppState and passes it to the barcode data-access object. That object
 * returns a dynamic result with a status. The result is turned into indented JSON text and sent
 * back as 200 when the status is "ok", or as 400 otherwise.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ImsPosLibraryCore.Models;
using ERPServer.Options;
using ERPServer.DataAccess;
using Microsoft.AspNetCore.Authorization;


namespace ERPServer.Controllers
{
    public class BarcodePrintingController : Controller
    {
        private AppState _appState { get; }
        private BarcodePrintingDAL _barcodeCon;
        private JsonSerializerSettings _serializerSettings;
        
        public BarcodePrintingController(BarcodePrintingDAL barcodeCon, AppState appState)
        {
            _barcodeCon = barcodeCon;
            _appState = appState;
            // One settings object, built once per controller instance, is shared by both actions
            // so their output is formatted the same way.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllProductWiseList")]
        public async Task<IActionResult> getAllProductWise()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            dynamic data= await _barcodeCon.getAllProductWise(connectingUser);
            // Any status value other than exactly "ok" leads to the 400 branch.
            if(data.status == "ok")
            {
                // Only the result payload is serialized here, without the status.
                var jsonString = JsonConvert.SerializeObject(data.result, _serializerSettings);
                return new OkObjectResult(jsonString);
            }
            else
            {
                var jsonString = JsonConvert.SerializeObject(data.result, _serializerSettings);
                return new BadRequestObjectResult(jsonString);
            }
        }


        [HttpGet]
        [Authorize]
        [Route("api/getItemWiseBarcodeList/{MCODE}")]
        public async Task<IActionResult> getItemWiseBarcodeList(string MCODE)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            dynamic data= await _barcodeCon.getItemWiseBarcodeList(connectingUser,MCODE);
            if(data.status == "ok")
            {
                // The whole returned object is serialized here, status included, unlike the
                // product-wise list.
                return new OkObjectResult(JsonConvert.SerializeObject(data, _serializerSettings));
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(data, _serializerSettings));
            }
        }

    }
}
