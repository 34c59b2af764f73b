/*
 * Exposes three authorized vehicle endpoints that hand work to VehicleRegistryDAL. Each action
 * resolves the caller from the request through AppState, passes that user (plus the request body
 * for POSTs) to the DAL, and sends back a JSON string. A status of "ok" yields a 200 response; any
 * other status yields a 400.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using ERPServer.DataAccess;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public class VehicleRegistration : Controller
    {
        AppState _appState { get; }

        VehicleRegistryDAL _VehCon;
        JsonSerializerSettings _serializerSettings;
        public VehicleRegistration(VehicleRegistryDAL VehCon, AppState appState)
        {
            _VehCon = VehCon;
            _appState = appState;
            // Only the success responses use this indented setting; the failure branches of the
            // POST actions serialize with default settings.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet, Authorize]
        [Route("api/getAllVehicleList")]
        public async Task<IActionResult> getAllVehicleList()
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            dynamic response = await _VehCon.getAllVehicleList(user);

            // The result is dynamic, so this check binds at runtime. Both branches serialize only
            // response.result, never the status field.
            if (response.status == "ok")
            { var result = JsonConvert.SerializeObject(response.result, _serializerSettings); return new OkObjectResult(result); }
            else
            { var result = JsonConvert.SerializeObject(response.result, _serializerSettings); return new BadRequestObjectResult(result); }
        }

        [Authorize, HttpPost]
        [Route("api/getVehicleFromID")]
        public async Task<IActionResult> getVehicleFromID([FromBody] dynamic queryObj)
        {
            // Exceptions from the DAL call or from dynamic member access are turned into a 400
            // response carrying the exception message as a JSON string.
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                var response = await _VehCon.getVehicleFromID(user, queryObj);

                // On success the whole response object, status included, is serialized, whereas
                // getAllVehicleList returns only result.
                if (response.status == "ok")
                { var result = JsonConvert.SerializeObject(response, _serializerSettings); return new OkObjectResult(result); }
                else
                { var result = JsonConvert.SerializeObject(response.result); return new BadRequestObjectResult(result); }
            }
            catch (Exception ex)
            {

                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/SaveVehicle")]
        public async Task<IActionResult> SaveVehicle([FromBody] dynamic param)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            // The body is passed on unchanged. There is no try/catch here, so exceptions reach the
            // framework's own handling.
            var response = await _VehCon.SaveVehicle(user, param);

            if (response.status == "ok")
            { var result = JsonConvert.SerializeObject(response, _serializerSettings); return new OkObjectResult(result); }
            else
            { var result = JsonConvert.SerializeObject(response.result); return new BadRequestObjectResult(result); }
        }

    }
}
