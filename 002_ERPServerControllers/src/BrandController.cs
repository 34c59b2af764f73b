/*
 * Exposes authorized HTTP endpoints for brand data: lists, paged lists, single lookups, a save,
 * and a hierarchical brand tree. Each action resolves the calling user from the request through
 * AppState, hands that user and the request parameters to BrandDAL, and maps the returned status
 * to a 200 response when it is "ok" or a 400 otherwise, building the JSON text itself. Only the
 * tree endpoint reshapes the data: it copies the flat brand rows into tree nodes and links them by
 * parent code through a recursive helper. Nothing is kept between requests beyond the injected
 * services and the serializer settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Options;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    /// <summary>
    /// Every action carries [Authorize] and an absolute attribute route under api/, and the class
    /// declares no route prefix of its own.
    /// </summary>
    public class BrandController : Controller
    {
        /// <summary>
        /// Data-access object that every action delegates to; each call passes the connecting user
        /// as its first argument.
        /// </summary>
        BrandDAL _BrandCon;
        /// <summary>
        /// Indented output settings shared by the actions; several error branches and the success
        /// branches of getBrandData, getVerticalData and getDivisionData serialize without them, so
        /// that JSON is not indented.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;

        private AppState _appState { get; }
        /// <summary>
        /// Both dependencies arrive through constructor injection, and the settings object is built
        /// once per controller instance.
        /// </summary>
        public BrandController(BrandDAL brandCon, AppState appState)
        {
            this._BrandCon = brandCon;
            this._appState = appState;
            this._serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllBrandList")]
        public async Task<IActionResult> getAllBrandList()
        {
            var connectingUser = _appState.GetConnectingUser(this.Request);
            var result = await this._BrandCon.getBrandList(connectingUser);
            // Only the exact, case-sensitive string "ok" counts as success; any other status
            // returns 400 with the result payload serialized as the body.
            if (result.status == "ok")
            {
                // On success only result.result is serialized, not the status wrapper, whereas
                // getBrand, saveProductBrand and the three data endpoints at the end return the
                // whole response object.
                string Json = JsonConvert.SerializeObject(result.result, this._serializerSettings);
                return (new OkObjectResult(Json));
            }
            else
            {
                // This action has no try/catch, so an exception from the data layer propagates to
                // the framework instead of becoming a 400 here.
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, this._serializerSettings)));
            }

        }
        [HttpGet]
        [Authorize]
        [Route("api/getAllBrandCategoryList")]
        public async Task<IActionResult> getAllBrandCategoryList()
        {
            var connectingUser = _appState.GetConnectingUser(this.Request);
            var result = await this._BrandCon.getBrandCategoryList(connectingUser);
            if (result.status == "ok")
            {
                string Json = JsonConvert.SerializeObject(result.result, this._serializerSettings);
                return (new OkObjectResult(Json));
            }
            else
            {
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, this._serializerSettings)));
            }

        }


        [Authorize]
        [HttpPost]
        [Route("api/getAllBrandParentList")]
        public async Task<IActionResult> getAllBrandParentList([FromBody] object queryObj)
        {
            var connectingUser = _appState.GetConnectingUser(this.Request);
            // The body is bound as an untyped object and forwarded as is; its shape is interpreted
            // only by BrandDAL.
            var result = await this._BrandCon.getBrandParentList(connectingUser,queryObj);
            if (result.status == "ok")
            {
                string Json = JsonConvert.SerializeObject(result.result, this._serializerSettings);
                return (new OkObjectResult(Json));
            }
            else
            {
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, this._serializerSettings)));
            }

        }

        [Authorize]
        [HttpPost]
        [Route("api/getAllBrandLevelList")]
        public async Task<IActionResult> getAllBrandLevelList([FromBody] object queryObj)
        {
            var connectingUser = _appState.GetConnectingUser(this.Request);
            var result = await this._BrandCon.getBrandLevelList(connectingUser, queryObj);
            if (result.status == "ok")
            {
                string Json = JsonConvert.SerializeObject(result.result, this._serializerSettings);
                return (new OkObjectResult(Json));
            }
            else
            {
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, this._serializerSettings)));
            }

        }
        [HttpGet]
        [Authorize]
        [Route("api/getAllBrandPagedList")]
        public async Task<IActionResult> getAllBrandPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            var connectingUser = _appState.GetConnectingUser(this.Request);
            // Absent query values bind to their defaults, so a missing currentPage or
            // maxResultCount arrives as 0 and a missing sort or filters as null; none of them is
            // checked before reaching BrandDAL.
            var result = await this._BrandCon.getBrandPagedList(connectingUser, currentPage, maxResultCount, sort, filters);
            if (result.status == "ok")
            {
                string Json = JsonConvert.SerializeObject(result.result, this._serializerSettings);
                return (new OkObjectResult(Json));
            }
            else
            {
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, this._serializerSettings)));
            }

        }

        [Authorize]
        [HttpPost]
        [Route("api/getBrand")]
        public async Task<IActionResult> getBrand([FromBody] object queryObj)
        {
            // Unlike the list actions, this one catches any exception and returns its message as a
            // JSON string with status 400.
            try
            {
                var connectingUser = _appState.GetConnectingUser(this.Request);
                var result = await this._BrandCon.getBrand(connectingUser, queryObj);
                if (result.status == "ok")
                {
                    // The whole response, status included, is serialized here, so clients get the
                    // wrapper rather than only the payload.
                    var Json = JsonConvert.SerializeObject(result, this._serializerSettings);
                    return (new OkObjectResult(Json));
                }
                else
                {
                    return (new BadRequestObjectResult(JsonConvert.SerializeObject(result.result)));
                }
            }
            catch (System.Exception ex)
            {
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message)));
            }

        }
        [HttpPost]
        [Authorize]
        [Route("api/saveProductBrand")]
        public async Task<IActionResult> saveProductBrand([FromBody]FunctionRequest<BrandDto> param)
        {
            var connectingUser = _appState.GetConnectingUser(this.Request);
            // The typed body is forwarded unchanged; on success the whole response, not only its
            // result, is returned.
            var result = await this._BrandCon.saveBrand(connectingUser,param);
            if (result.status == "ok")
            {
               string Json = JsonConvert.SerializeObject(result, this._serializerSettings);
               return (new OkObjectResult(Json)); 
            }
            else
            {
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(result.result)));
            }

        }
        [HttpGet]
        [Authorize]
        [Route("api/getBrandTree")]
        public async Task<IActionResult> GetBrandTree()
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(this.Request);
                var refreshResult = await this._BrandCon.GetBrandGroup(connectingUser);
                FunctionResponse result = refreshResult;
                // Fresh BrandTree copies of the rows; the tree is built by mutating these copies,
                // leaving the objects returned by BrandDAL untouched.
                var treeviewhierarchy = new List<BrandTree>();
                if (result.status == "ok")
                {

                    // If result.result is not an IEnumerable<BrandHierachy>, the as cast yields
                    // null, the foreach throws, and the catch below turns that into a 400 carrying
                    // the exception message.
                    var refreshList = result.result as IEnumerable<BrandHierachy>;
                    foreach (var item in refreshList)
                    {
                        var treeNode = new BrandTree()
                        {
                            BrandId = item.BrandId,
                            BrandName = item.BrandName,
                            PARENTBRANDCODE = item.PARENTBRANDCODE,
                            TYPE =  item.TYPE,
                        };
                        treeviewhierarchy.Add(treeNode);
                    }
                    var RefreshTree = new List<BrandTree>();

                    // The roots are chosen by a tenant setting. When IsWelleroBreweryDMS is 1,
                    // only TYPE "DIVISION" entries become roots; otherwise only TYPE "Category"
                    // entries do. The comparison is exact and case-sensitive, so an entry with any
                    // other TYPE appears only if some root reaches it through PARENTBRANDCODE.
                    foreach (
                        var level1 in from m in treeviewhierarchy
                                      let itemRefresh = connectingUser.systemsettings.IsWelleroBreweryDMS == 1 ? m.TYPE == "DIVISION"  : m.TYPE == "Category"
                                      where itemRefresh
                                      select m)
                    {
                        // FillTree fills the root's subtree in place before the root is added, so
                        // RefreshTree holds only roots, with their descendants nested under
                        // children.
                        this.FillTree(level1, treeviewhierarchy);
                        RefreshTree.Add(level1);
                    }
                    // Only the roots are serialized, so a row whose parent chain never reaches a
                    // root is left out of the response.
                    var Json = JsonConvert.SerializeObject(RefreshTree, this._serializerSettings);
                    return (new OkObjectResult(Json));
                }
                else
                {
                    return (new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, this._serializerSettings)));
                }
            }
            catch (System.Exception e)
            {
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message, this._serializerSettings)));

            }
        }

        /// <summary>
        /// Builds the subtree below TreeNode by depth-first recursion over the flat list, scanning
        /// the whole list at each node for entries whose PARENTBRANDCODE equals the node's BrandId.
        /// For example, take brand 1 as a root, brand 2 with parent code 1 and brand 3 with parent
        /// code 2. Brand 1 gets children [2], brand 2 gets PARENT {1} and children [3], and brand 3
        /// gets no children, which ends the recursion. Recursion ends only at childless nodes, so
        /// the parent codes must not form a cycle.
        /// </summary>
        private void FillTree(BrandTree TreeNode, List<BrandTree> list)
        {
            var parentid = TreeNode.BrandId;
            TreeNode.children = list.Where(x => x.PARENTBRANDCODE == parentid).ToArray<BrandTree>();
            foreach (var child in TreeNode.children)
            {
                // PARENT is a new node holding only id and name rather than TreeNode itself, so no
                // child refers back to an object whose children contain it and the serialized tree
                // has no reference loop.
                child.PARENT = new BrandTree()
                {
                    BrandId = TreeNode.BrandId,
                    BrandName = TreeNode.BrandName
                };
                this.FillTree(child, list);
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getBrandForCentralReport")]
        public async Task<IActionResult> getBrandForCentralReport([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            var connectingUser = _appState.GetConnectingUser(this.Request);
            // Same parameters and response handling as getAllBrandPagedList; only the BrandDAL
            // method called differs.
            var result = await this._BrandCon.getBrandForCentralReport(connectingUser, currentPage, maxResultCount, sort, filters);
            if (result.status == "ok")
            {
                string Json = JsonConvert.SerializeObject(result.result, this._serializerSettings);
                return (new OkObjectResult(Json));
            }
            else
            {
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, this._serializerSettings)));
            }


        }

        [Authorize]
        [HttpGet]
        [Route("api/getBrandData")]
        public async Task<IActionResult> getBrandData([FromQuery] string parentBrandCode)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(this.Request);
                // parentBrandCode comes straight from the query string and is null when absent; it
                // is not checked here.
                var result = await this._BrandCon.getBrandData(connectingUser, parentBrandCode);
                if (result.status == "ok")
                {

                    // Serialized as the whole response object and without the indented settings,
                    // as in getVerticalData and getDivisionData below.
                    string Json = JsonConvert.SerializeObject(result);
                    return (new OkObjectResult(Json));
                }
                else
                {
                    return (new BadRequestObjectResult(JsonConvert.SerializeObject(result.result)));
                }
            }
            catch (System.Exception e)
            {
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message)));
            }

        }

        [Authorize]
        [HttpGet]
        [Route("api/getVerticalData")]
        public async Task<IActionResult> getVerticalData([FromQuery] string parentBrandCode)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(this.Request);
                // Same pattern as getBrandData; only the BrandDAL method differs.
                var result = await this._BrandCon.getVerticalData(connectingUser, parentBrandCode);
                if (result.status == "ok")
                {

                    string Json = JsonConvert.SerializeObject(result);
                    return (new OkObjectResult(Json));
                }
                else
                {
                    return (new BadRequestObjectResult(JsonConvert.SerializeObject(result.result)));
                }
            }
            catch (System.Exception e)
            {
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message)));
            }

        }

        [Authorize]
        [HttpGet]
        [Route("api/getDivisionData")]
        public async Task<IActionResult> getDivisionData()
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(this.Request);
                // Takes nothing but the connecting user; a non-"ok" status and a thrown exception
                // both end in a 400 response.
                var result = await this._BrandCon.getDivisionData(connectingUser);
                if (result.status == "ok")
                {

                    string Json = JsonConvert.SerializeObject(result);
                    return (new OkObjectResult(Json));
                }
                else
                {
                    return (new BadRequestObjectResult(JsonConvert.SerializeObject(result.result)));
                }
            }
            catch (System.Exception e)
            {
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message)));
            }

        }
    }
}
