/*
 * Builds a party group hierarchy for the calling user. Flat group rows from PartyDal are mapped to
 * ProductTree nodes and then linked into a tree whose roots are the nodes with parentId "MI".
 * GetPartytGroupTree does the mapping and picks the roots, and the recursive FillTree attaches
 * children and a parent summary to each node.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class PartyController : Controller
    {
        private PartyDal _PDCon;
        JsonSerializerSettings _serializerSettings;

        #region "Objects"
        private AppState _appState { get; }
        #endregion "Objects"

        public PartyController(PartyDal pdCon, AppState appState)
        {
            _PDCon = pdCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }


        [HttpGet]
        [Authorize]
        [Route("api/getPaTree")]
        public async Task<IActionResult> GetPartytGroupTree()
        {
            var login = _appState.GetConnectingUser(this.Request);
            var resultfr = await _PDCon.GetPartyGroup(login);
            // Through dynamic, the code reads status, result and each row's ACID, ACCODE, ACNAME
            // and parent without compile-time types, so a missing member fails only at runtime.
            dynamic results = resultfr;
            List<ProductTree> List = new List<ProductTree>();
            // Rows are mapped before status is checked, so results.result must be enumerable even
            // when the call did not succeed. This method has no try/catch around it.
            foreach (var item in results.result)
            {
                ProductTree result = new ProductTree()
                {
                    id = item.ACID,
                    menucode = item.ACCODE,
                    name = item.ACNAME,
                    parentId = item.parent                    
                };
                List.Add(result);
            }
            List<ProductTree> re = new List<ProductTree>();
            if (results.status == "ok")
            {
                // Only nodes whose parentId is exactly "MI" become roots. For example, rows A
                // (parent MI), B (parent A) and C (parent B) give one root A, with B under A and C
                // under B. Nodes whose chain never reaches an MI root do not appear in the output.
                foreach (ProductTree p in List.Where(x => x.parentId == "MI"))
                {
                    FillTree(p, List);
                    re.Add(p);
                }

                var res = JsonConvert.SerializeObject(re, _serializerSettings);
                return Ok(res);
            }

            // On failure the body is the still-empty list, serialized as [].
            return BadRequest(JsonConvert.SerializeObject(re, _serializerSettings));
        }
        private void FillTree(ProductTree TreeNode, List<ProductTree> list)
        {
            string parentid = TreeNode.id;
            // Children are found by scanning the whole list for a parentId equal to this node's
            // id, so each call costs one pass over the list.
            TreeNode.children = list.Where(x => x.parentId == parentid).ToArray();
            foreach (var child in TreeNode.children)
            {
                // Parent is a fresh node holding only id, name and menucode, not the node itself,
                // so serializing the tree does not loop back upward.
                child.Parent = new ProductTree
                {
                    id = TreeNode.id,
                    name = TreeNode.name,
                    menucode = TreeNode.menucode
                };
                // Recursion stops only at nodes without children, so the parentId links must
                // contain no cycle.
                FillTree(child, list);
            }
        }
    }
}
