/*
 * Serves authorised HTTP GET endpoints that fetch account data from the data-access object for the
 * user resolved from the request and return it as indented JSON strings. Two endpoints receive
 * flat rows that carry a parent id and build nested trees in memory: they copy each row into a new
 * tree node, choose the roots by fixed parent codes, and call the recursive FillTree to attach
 * descendants. A third passes a parent id straight to the data layer and returns its result
 * unchanged. On any status other than "ok", each returns a bad request carrying the serialized
 * result.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        AccountDal _divCon;
        JsonSerializerSettings _serializerSettings;
        readonly IMemoryCache _memoryCache;
        private AppState _appState { get; }

        public AccountController(AccountDal divCon, AppState appState, IMemoryCache memoryCache)
        {
            _divCon = divCon;
            _appState = appState;
            _memoryCache = memoryCache;
            _serializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAccountTree")]
        public async Task<IActionResult> GetAccountTree()
        {
            try
            {
                ConnectingUser CUser = _appState.GetConnectingUser(Request);
                FunctionResponse response = await _divCon.GetAccountGroup(CUser);
                List<AccountTree> _dataset = new List<AccountTree>();
                if (response.status == "ok")
                {

                    // The `as` cast yields null when the result is not a sequence of Account, and
                    // the foreach then throws; the catch below turns that into a bad request
                    // carrying the exception message.
                    IEnumerable<Account> list = response.result as IEnumerable<Account>;
                    foreach (Account account in list)
                    {
                        AccountTree _swTree = new AccountTree
                        {
                            SERIAL = account.SERIAL,
                            ACID = account.ACID,
                            ACNAME = account.ACNAME,
                            PARENTID = account.PARENT_CODE,
                            TYPE = account.TYPE,
                            MAPID = account.MAPID,
                            PType = account.PType,
                            LEVELS = account.LEVELS,
                            HSN_SACCODE=account.HSN_SACCODE
                        };
                        _dataset.Add(_swTree);
                    }
                    List<AccountTree> dataset = new List<AccountTree>();
                    // Roots are emitted in a fixed order: all "BS" roots, then "PL", then "TD". A
                    // row whose parent is any other code appears only if it is reachable as a
                    // descendant of one of these roots.
                    foreach (AccountTree tl in _dataset.Where(x => x.PARENTID == "BS"))
                    {
                        // FillTree fills children on the same node object before it is added, so
                        // the node added to the result already holds its whole subtree.
                        FillTree(tl, _dataset);
                        dataset.Add(tl);
                    }
                    foreach (AccountTree tl in _dataset.Where(x => x.PARENTID == "PL"))
                    {
                        FillTree(tl, _dataset);
                        dataset.Add(tl);
                    }
                    foreach (AccountTree tl in _dataset.Where(x => x.PARENTID == "TD"))
                    {
                        FillTree(tl, _dataset);
                        dataset.Add(tl);
                    }
                    var result = JsonConvert.SerializeObject(dataset, _serializerSettings);
                    return (IActionResult)new OkObjectResult(result);
                }
                else
                {
                    return (IActionResult)new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
                }
            }
            catch (Exception Ex)
            {
                return (IActionResult)new BadRequestObjectResult(JsonConvert.SerializeObject(Ex.Message, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getPartyListTree")]
        public async Task<IActionResult> GetPartyListTree()
        {
            try
            {
                ConnectingUser CUser = _appState.GetConnectingUser(Request);
                FunctionResponse response = await _divCon.GetPartyListGroup(CUser);
                List<AccountTree> _dataset = new List<AccountTree>();
                List<AccountTree> dataset = new List<AccountTree>();
                if (response.status == "ok")
                {

                    // Here the data layer returns AccountTree rows directly. Only serial, id, name
                    // and parent id are copied, so the other node fields stay at their defaults in
                    // this tree.
                    IEnumerable<AccountTree> list = response.result as IEnumerable<AccountTree>;
                    foreach (AccountTree account in list)
                    {
                        AccountTree _swTree = new AccountTree
                        {
                            SERIAL = account.SERIAL,
                            ACID = account.ACID,
                            ACNAME = account.ACNAME,
                            PARENTID = account.PARENTID,
                        };
                        _dataset.Add(_swTree);
                    }
                    // Only nodes whose parent code is "PA" become roots of the party tree.
                    foreach (AccountTree tl in _dataset.Where(x => x.PARENTID == "PA"))
                    {
                        FillTree(tl, _dataset);
                        dataset.Add(tl);
                    }
                    var result = JsonConvert.SerializeObject(dataset, _serializerSettings);
                    return (IActionResult)new OkObjectResult(result);
                }
                else
                {
                    // These bad-request bodies are serialized without the indented settings, so
                    // they come out compact, unlike the other endpoints.
                    return (IActionResult)new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception Ex)
            {
                return (IActionResult)new BadRequestObjectResult(JsonConvert.SerializeObject(Ex.Message));
            }
        }

        /// <summary>
        /// Depth-first: each call scans the whole list for rows whose PARENTID equals this node's
        /// ACID, then recurses into each match. For example, rows A (parent BS), B (parent A) and C
        /// (parent A) give A.children = [B, C], while B and C get empty arrays. Each call rescans
        /// the list, so the cost grows with nodes times rows.
        /// </summary>
        void FillTree(AccountTree TreeNode, List<AccountTree> list)
        {
            string parentid = TreeNode.ACID;
            TreeNode.children = list.Where(x => x.PARENTID == parentid).ToArray();
            foreach (AccountTree node in TreeNode.children)
            {
                // PARENT gets a new object holding only the id and name rather than the parent
                // node itself, so serializing a child does not lead back into the parent's
                // children array.
                node.PARENT = new AccountTree { ACID = TreeNode.ACID, ACNAME = TreeNode.ACNAME };
                FillTree(node, list);
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getParentWiseAccount/{ACID}")]
        public async Task<IActionResult> getParentWiseAccount(string ACID)
        {

            // This endpoint has no try/catch, so an exception here reaches the framework pipeline
            // instead of becoming a bad request with the message.
            ConnectingUser CUser = _appState.GetConnectingUser(Request);
            var output = await _divCon.getParentWiseAccount(CUser,ACID);
            if (output.status== "ok")
            {
                var result = JsonConvert.SerializeObject(output.result, _serializerSettings);
                return (IActionResult)new OkObjectResult(result);
            }
            else
            {
                return (IActionResult)new BadRequestObjectResult(JsonConvert.SerializeObject(output.result, _serializerSettings));
            }
        }

    }
}
