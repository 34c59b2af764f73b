/*
 * Exposes organization hierarchy reads and saves as authorized HTTP endpoints. Each action
 * resolves the caller from the request through AppState and hands it to OrganizationHierarchyDAL.
 * The DAL result carries a status string: "ok" becomes a 200 response with JSON text, and anything
 * else becomes a 400. The three GET list actions send only ret.result, while the single-item POST
 * and the save POST send the whole ret object on success. Only getOrganizationHierarchy catches
 * exceptions.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;


namespace ERPServer.Controllers
{
    public class OrganizationHierarchyController : Controller
    {
        private OrganizationHierarchyDAL _OrganizationHierarchyCon;
        private AppState _appState { get; }
        JsonSerializerSettings _serializerSettings;

        public OrganizationHierarchyController(OrganizationHierarchyDAL organizationHierarchyCon, AppState appState)
        {
            _OrganizationHierarchyCon = organizationHierarchyCon;
            _appState = appState;
            // Indented formatting is applied to every success body, but the failure bodies in the
            // two POST actions skip these settings and come out compact.
            _serializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };

        }

        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/getAllOrganizationHierarchyList")]
        public async Task<IActionResult> getAllOrganizationHierarchyList()
        {
            // The connecting user is resolved from the request on every call and passed to the DAL
            // along with any query arguments.
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var ret = await _OrganizationHierarchyCon.getOrganizationHierarchyList(user);
            if (ret.status == "ok")
            {
                // The object is serialized to a string here, so the body is this preformatted JSON
                // text rather than an object the framework serializes itself.
                var retStr = JsonConvert.SerializeObject(ret.result, _serializerSettings);
                return Ok(retStr);
            }
            // On failure the same result object is returned with a 400, so clients must check the
            // status code to tell an error payload from data.
            return BadRequest(JsonConvert.SerializeObject(ret.result, _serializerSettings));
        }


        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/getAllOrganizationHierarchyParentList")]
        public async Task<IActionResult> getAllOrganizationHierarchyParentList()
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var ret = await _OrganizationHierarchyCon.getOranizationHierarchyParentList(user);
            if (ret.status == "ok")
            {
                var retStr = JsonConvert.SerializeObject(ret.result, _serializerSettings);
                return Ok(retStr);
            }
            return BadRequest(JsonConvert.SerializeObject(ret.result, _serializerSettings));
        }

        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/getAllOrganizationHierarchyPagedList")]
        public async Task<IActionResult> getAllOrganizationHierarchyPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            // Paging and filter values pass through unchecked. A missing currentPage or
            // maxResultCount binds to 0, and a missing sort or filters binds to null.
            var ret = await _OrganizationHierarchyCon.getOrganizationHierarchyPagedList(user, currentPage, maxResultCount, sort, filters);
            if (ret.status == "ok")
            {
                var retStr = JsonConvert.SerializeObject(ret.result, _serializerSettings);
                return Ok(retStr);
            }
            return BadRequest(JsonConvert.SerializeObject(ret.result, _serializerSettings));
        }


        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/getOrganizationHierarchy")]
        [HttpPost]
        public async Task<IActionResult> getOrganizationHierarchy([FromBody] dynamic queryObj)
        {
            try
            {


                ConnectingUser user = _appState.GetConnectingUser(Request);
                // The dynamic body goes to the DAL as is, with no shape checks at this level.
                var ret = await _OrganizationHierarchyCon.getOrganizationHierarchy(user, queryObj);
                if (ret.status == "ok")
                {
                    // Unlike the list actions, success serializes the whole ret, so the status
                    // field is included in the body.
                    var retStr = JsonConvert.SerializeObject(ret, _serializerSettings);
                    return Ok(retStr);
                }
                return BadRequest(JsonConvert.SerializeObject(ret.result));
            }
            catch (Exception ex)
            {
                // Any exception from resolving the user or querying the DAL becomes a 400 whose
                // body is the exception message as a JSON string.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }


        [HttpPost]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/saveOrganizationHierarchy")]
        public async Task<IActionResult> saveOrganizationHierarchy([FromBody] FunctionRequest<OrganizationHierarchyDto> param)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            // With no try block here, an exception thrown by the save call is not turned into a
            // 400 by this action.
            var ret = await _OrganizationHierarchyCon.saveOrganizationHierarchy(user, param);
            if (ret.status == "ok")
            {
                var retStr = JsonConvert.SerializeObject(ret, _serializerSettings);
                return Ok(retStr);
            }
            return BadRequest(JsonConvert.SerializeObject(ret.result));
        }

    }
}
