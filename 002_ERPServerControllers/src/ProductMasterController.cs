/*
 * Serves product groups as a nested tree to an authorized caller. GetProductGroupTree gets the
 * connecting user from the request, fetches flat group rows through ProductDal, copies each row
 * into a ProductTree, and has GetTree nest them under the root parent code "MI". The tree is
 * serialized to indented JSON. A status other than "ok" returns the raw result as a bad request.
 * FillTree links a node's children in place instead of copying them.
 */
using Microsoft.AspNetCore.Mvc;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class ProductMasterController : Controller
    {
        private ProductDal _PDCon;
        private JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }
        public ProductMasterController(ProductDal pdCon, AppState appState)
        {
            _PDCon = pdCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented };
        }
        [HttpGet]
        [Authorize]
        [Route("api/getProductGroupTree")]
        public async Task<IActionResult> GetProductGroupTree()
        {
            ConnectingUser user = _appState.GetConnectingUser(this.Request);
            dynamic result = await _PDCon.GetProductGroup(user);
            List<ProductTree> cate = new List<ProductTree>();
            foreach (var RDr in result.result)
            {
                ProductTree category = new ProductTree();
                category.id = RDr.mcode;
                category.menucode = RDr.menucode;
                category.name = RDr.desca;
                category.mgroup = RDr.mgroup;
                category.fcode = RDr.fcode;
                category.parentId = RDr.parentcode;
                category.category = RDr.mcat;
                category.LEVELS = RDr.LEVELS;
                cate.Add(category);
            }

            List<ProductTree> itemtree = new List<ProductTree>();
            // The rows are mapped before this check, so result.result must be enumerable even when
            // the status is not "ok".
            if (result.status == "ok")
            {
                itemtree = GetTree(cate, "MI");
                var itemTree = JsonConvert.SerializeObject(itemtree, _serializerSettings);
                return new OkObjectResult(itemTree);
            }

            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }

        }

        /// <summary>
        /// Makes a new node for each row whose parentId equals parent, then recurses with that
        /// row's id to fill its children. For example, A (parent "MI") and B (parent A) give
        /// [A{children:[B{children:[]}]}]. Each level rescans the whole list, and recursion ends
        /// only where no row names the id as its parent.
        /// </summary>
        public List<ProductTree> GetTree(List<ProductTree> list, string parent)
        {
            return list
                .Where(x => x.parentId == parent)
                .Select(p => new ProductTree
                {
                    id = p.id,
                    menucode = p.menucode,
                    name = p.name,
                    mgroup = p.mgroup,
                    fcode = p.fcode,
                    parentId = p.parentId,
                    category = p.category,
                    LEVELS = p.LEVELS,
                    children = GetTree(list, p.id).ToArray()
                }).ToList();
        }

        /// <summary>
        /// Works on the list's own objects rather than copies. Each child's Parent is a new node
        /// holding only id, name and menucode.
        /// </summary>
        private void FillTree(ProductTree TreeNode, List<ProductTree> list)
        {
            string parentid = TreeNode.id;

            // Children nodes of this node
            TreeNode.children = list.Where(x => x.parentId == parentid).ToArray();
            foreach (ProductTree n in TreeNode.children)
            {
                n.Parent = new ProductTree { id = TreeNode.id, name = TreeNode.name, menucode = TreeNode.menucode };

                FillTree(n, list);
            }
        }
    }
}
