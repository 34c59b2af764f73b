#region Imports 

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using ERPServer.DataAccess;
using ERPServer.Options;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.BusinessModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Data.SqlClient;

#endregion



namespace ERPServer.Controllers
{
    public partial class GetDropDownListController:Controller
    {
        #region LoadDependency 
        #if false // declared in GetDropDownListController.cs
        private AppState _appState { get; }
        private GetDropDownListDal _DDCon;
        private JsonSerializerSettings _serializerSettings;
        #endif
        #endregion


        /// <summary>
        /// Responds to an authorized GET with the tax category list for the calling user. A status
        /// of "ok" gives 200, and any other status gives 400. In both cases the body is data.result
        /// serialized to a JSON string.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getTaxCatList")]
        public async Task<IActionResult> getTaxCatList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            dynamic data = await _DDCon.getTaxCatList(connectingUser);
            // data is dynamic, so status and result are bound at runtime. If either member is
            // missing, the request fails with an exception instead of a 400.
            if (data.status == "ok") { return new OkObjectResult(JsonConvert.SerializeObject(data.result, _serializerSettings)); }

            else { return new BadRequestObjectResult(JsonConvert.SerializeObject(data.result, _serializerSettings)); }
        }



        /// <summary>
        /// Same pattern as getTaxCatList, but the list comes from getMCat1List.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getMCat1List")]
        public async Task<IActionResult> GetMCat1List()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            dynamic data = await _DDCon.getMCat1List(connectingUser);
            if (data.status == "ok") { return new OkObjectResult(JsonConvert.SerializeObject(data.result, _serializerSettings)); }

            else { return new BadRequestObjectResult(JsonConvert.SerializeObject(data.result, _serializerSettings)); }
        }




    }
}
