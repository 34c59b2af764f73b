/*
 * Exposes authorized HTTP endpoints to read, save, update and delete product volume groups and
 * single volumes. Every action follows the same path: it resolves the ConnectingUser from the
 * current request through the shared AppState, passes that user and the request data to
 * ProductVolumeDal, and checks the returned status. A status of exactly "ok" yields a 200 response
 * whose value is the whole result object serialized to indented JSON text. Any other status yields
 * a 400 carrying only the result's result member. The injected DAL and AppState, plus one settings
 * object built in the constructor, are the only state the actions share.
 */
using ERPServer.DataAccess;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    /// <summary>
    /// Each action declares its own absolute "api/..." route, and this class adds no route prefix.
    /// </summary>
    public class ProductVolumeController : ControllerBase
    {
        private AppState _appState { get; }
        private ProductVolumeDal _productVolumeDAL;
        /// <summary>
        /// Set once to Formatting.Indented and reused by every success branch and by the error
        /// branches of the two GET actions.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;

        public ProductVolumeController(ProductVolumeDal productVolumeDAL, AppState appState)
        {
            _appState = appState;
            _productVolumeDAL = productVolumeDAL;
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllProductVolumeGroup")]
        public async Task<IActionResult> getAllProductVolumeGroup()
        {
            // The DAL receives the user resolved from this request along with any request data.
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var results = await _productVolumeDAL.getAllProductVolumeGroup(connectingUser);
            // The comparison is exact and case-sensitive, so "OK" or null both fall to the 400
            // branch.
            if (results.status == "ok")
            {
                // The full results object, status included, is turned into a string here, and that
                // string becomes the response value.
                var jsonResults = JsonConvert.SerializeObject(results, _serializerSettings);
                return new OkObjectResult(jsonResults);

            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(results.result, _serializerSettings));
        }

        [HttpGet]
        [Authorize]
        [Route("api/getProductVolumeGroupById")]
        public async Task<IActionResult> getProductVolumeGroupById([FromBody] string groupID)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var results = await _productVolumeDAL.getProductVolumeGroupById(connectingUser, groupID);
            if (results.status == "ok")
            {
                var jsonResults = JsonConvert.SerializeObject(results, _serializerSettings);
                return new OkObjectResult(jsonResults);

            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(results.result, _serializerSettings));
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveNewProductVolumeGroup")]
        public async Task<IActionResult> saveNewProductSizeGroup([FromBody] ProductVolumeGroupDto param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            // This is the same DAL call UpdateProductVolumeGroup makes, so the two endpoints
            // differ only in HTTP verb and route.
            var results = await _productVolumeDAL.saveProductVolume(connectingUser, param);
            if (results.status == "ok")
            {
                var jsonResults = JsonConvert.SerializeObject(results, _serializerSettings);
                return new OkObjectResult(jsonResults);

            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(results.result));
        }

        [HttpPut]
        [Authorize]
        [Route("api/updateProductVolumeGroup")]
        public async Task<IActionResult> UpdateProductVolumeGroup([FromBody] ProductVolumeGroupDto param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var results = await _productVolumeDAL.saveProductVolume(connectingUser, param);
            if (results.status == "ok")
            {
                var jsonResults = JsonConvert.SerializeObject(results, _serializerSettings);
                return new OkObjectResult(jsonResults);

            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(results.result));
        }

        [HttpDelete]
        [Authorize]
        [Route("api/deleteProductVolumeGroup")]
        public async Task<IActionResult> DeleteProductVolumeGroup([FromBody] string groupId)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var results = await _productVolumeDAL.deleteProductVolumeGroup(connectingUser, groupId);
            if (results.status == "ok")
            {
                var jsonResults = JsonConvert.SerializeObject(results, _serializerSettings);
                return new OkObjectResult(jsonResults);

            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(results.result));
        }

        [HttpDelete]
        [Authorize]
        [Route("api/deleteProductVolume")]
        public async Task<IActionResult> deleteProductVolume([FromBody] DeleteVolumeDto param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            // A single volume is addressed by the pair GroupId and VolumeCode, both taken from the
            // DeleteVolumeDto body.
            var results = await _productVolumeDAL.deleteProductVolume(connectingUser, param.GroupId, param.VolumeCode);
            if (results.status == "ok")
            {
                var jsonResults = JsonConvert.SerializeObject(results, _serializerSettings);
                return new OkObjectResult(jsonResults);

            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(results.result));
        }
    }
}
