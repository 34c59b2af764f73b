/*
 * Exposes authorized HTTP endpoints for reading and saving scheme settings and scheme groups, and
 * for building scheme discount trees. Each action gets the ConnectingUser from the request through
 * AppState, passes it and any body or route value to SchemeSettingDal, and checks the returned
 * status. A status of "ok" becomes a 200 response holding indented JSON. Any other status becomes
 * a 400 response holding the unindented result. The parent tree endpoint also turns the flat rows
 * into nested nodes in this class, using FillTree.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class SchemeSettingController : Controller
    {
        /// <summary>
        /// The data access object that does the work for every endpoint; the controller only adds
        /// the user and shapes the response.
        /// </summary>
        private SchemeSettingDal _divCon;
        private JsonSerializerSettings _serializerSettings;

        private AppState _appState { get; }

        public SchemeSettingController(SchemeSettingDal divCon, AppState appState)
        {
            _divCon = divCon;
            _appState = appState;
            // Indented formatting applies only to success bodies; error bodies are serialized with
            // default settings.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }

        [HttpGet, Authorize, Route("api/getSchemeList")]
        public async Task<IActionResult> Get()
        {
            // The user is read again on each call from the current Request, so no per-user state
            // is kept between requests.
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var result = _divCon.getSchemeList(connectingUser);
            // Only the exact lowercase string "ok" counts as success; any other status value,
            // including null, takes the 400 path.
            if (result.status == "ok")
            {
                var returnResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(returnResult);
            }
            // A failure body holds only result.result, not the status.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
        }
        [HttpGet, Authorize, Route("api/getSchemeGroupList")]
        public async Task<IActionResult> Get1()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var result = _divCon.getSchemeGroupList(connectingUser);
            if (result.status == "ok")
            {
                var returnResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(returnResult);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
        }
        [HttpPost, Authorize, Route("api/saveSchemeSetting")]
        public async Task<IActionResult> saveSchemeSetting([FromBody] object param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // Unlike the list endpoints, the DAL save is awaited, and on success the whole
            // FunctionResponse is returned, status included, not just its result.
            FunctionResponse result = await _divCon.saveSchemeSetting(connectingUser, param);
            if (result.status == "ok")
            {
                var returnResult = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(returnResult);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
        }
        [Authorize, HttpPost, Route("api/getScheme")]
        public IActionResult getScheme([FromBody] object queryObj)
        {
            // An exception from the DAL is caught here and returned as a 400 with its message
            // serialized as a JSON string; Get, Get1, saveSchemeSetting and
            // getTreeForSchemeDiscount_MGroup have no such catch.
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var result = _divCon.getScheme(connectingUser, queryObj);
                if (result.status == "ok")
                {
                    var returnResult = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(returnResult);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
        [Authorize, HttpGet, Route("api/getSubSchemeList/{parent}")]
        public async Task<IActionResult> getSubSchemeList(string parent)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // parent comes from the last route segment, so a request to api/getSubSchemeList/X
                // passes "X" unchanged.
                var result = _divCon.getSubSchemeList(connectingUser, parent);
                if (result.status == "ok")
                {
                    var returnResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                    return new OkObjectResult(returnResult);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
        [HttpGet, Authorize, Route("api/getTreeForSchemeDiscount_MGroup")]
        public async Task<IActionResult> getTreeForSchemeDiscount_MGroup()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var result = _divCon.getTreeForSchemeDiscount_MGroup(connectingUser);
            if (result.status == "ok")
            {
                var returnResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(returnResult);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
        }
        [HttpGet, Authorize, Route("api/getTreeForSchemeDiscount_Parent")]
        public async Task<IActionResult> getTreeForSchemeDiscount_Parent()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var result = _divCon.getTreeForSchemeDiscount_Parent(connectingUser);

                // Rows are copied into fresh SchemeTreeModel objects before status is checked, so
                // a failed result whose result cannot be enumerated throws here and is reported by
                // the catch below.
                List<SchemeTreeModel> datalist = new List<SchemeTreeModel>();
                foreach (var item in result.result)
                {
                    var SchemeTreeModel = new SchemeTreeModel();
                    SchemeTreeModel.MCODE = item.MCODE;
                    SchemeTreeModel.MENUCODE = item.MENUCODE;
                    SchemeTreeModel.DESCA = item.DESCA;
                    SchemeTreeModel.PARENT = item.PARENT;
                    datalist.Add(SchemeTreeModel);
                }
                var dataGroup = new List<SchemeTreeModel>();
                if (result.status == "ok")
                {
                    // Only rows whose PARENT is exactly "MI" become top-level nodes; a row whose
                    // PARENT matches neither "MI" nor any MCODE in the list is left out of the
                    // output.
                    foreach (var item in datalist.Where(x => x.PARENT == "MI"))
                    {
                        FillTree(item, datalist);
                        dataGroup.Add(item);
                    }
                    var returnResult = JsonConvert.SerializeObject(dataGroup, _serializerSettings);
                    return new OkObjectResult(returnResult);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// Builds the subtree in place by giving each node the list entries whose PARENT equals its
        /// MCODE, then recursing into each child. For rows A (PARENT "MI"), B (PARENT A) and C
        /// (PARENT B), the tree is A with child B, and B with child C; C gets an empty array.
        /// </summary>
        void FillTree(SchemeTreeModel TreeNode, List<SchemeTreeModel> list)
        {
            var parentid = TreeNode.MCODE;
            // The children are the same objects held in list, not copies, so later changes to a
            // node show up wherever it appears.
            TreeNode.children = list.Where(x => x.PARENT == parentid).ToArray();
            foreach (var item in TreeNode.children)
            {
                FillTree(item, list);
            }
        }
        [HttpPost, Route("api/saveNewScheme")]
        [Authorize]
        public async Task<IActionResult> saveNewScheme([FromBody] object param)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // The new scheme goes to the DAL with the body still as an untyped object; on
                // success the full FunctionResponse is returned, as in saveSchemeSetting.
                FunctionResponse result = await _divCon.saveNewScheme(connectingUser, param);
                if (result.status == "ok")
                {
                    var returnResult = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(returnResult);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
