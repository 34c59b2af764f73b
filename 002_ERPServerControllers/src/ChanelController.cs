/*
 * Serves authorized HTTP endpoints that read, page, save and delete channel and segment records,
 * and build them into a tree. Each action gets the calling user from the request through the
 * shared app state and passes it to the data-access object. The action then turns that object's
 * status and result into a response. A status of "ok" gives 200 with the result serialized to
 * indented JSON text; any other status gives 400. The list endpoints return only the result, while
 * the single-record, save and delete endpoints return the whole response object. The tree endpoint
 * links flat rows into nested nodes by parent code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using ERPServer.DataAccess;
using ERPServer.Models;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using ERPServer.Models.Dto;
using Newtonsoft.Json;
using ImsPosLibraryCore.Models;

namespace ERPServer.Controllers
{
    public class ChanelController : Controller
    {
        private ChanelDAL _BrnchCon;
        private readonly Options.AppState _appState;

        /// <summary>
        /// Set once in the constructor and shared by every action, it only turns on indentation.
        /// Error bodies serialized without it, as in getChanel, saveChanel and deleteChannel, come
        /// out unindented.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;

        public ChanelController(ChanelDAL brnchCon, Options.AppState appState)
        {
            _BrnchCon = brnchCon;
            _appState = appState;

            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }
        [HttpGet]
        [Authorize]
        [Route("api/getAllChanelList")]
        public async Task<IActionResult> getChanelList()
        {
            // The resolved user goes into every data-access call, so the data layer, not this
            // action, decides which records the caller sees.
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var RP = await _BrnchCon.getChanelList(connectingUser);
            var jsonData = RP;

            // The comparison is exact and case-sensitive, so any other value, including null,
            // takes the 400 branch.
            if (jsonData.status == "ok")
            {
                string JSONString = JsonConvert.SerializeObject(jsonData.result, _serializerSettings);
                return Ok(JSONString);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(jsonData.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllChanelParentList")]
        public async Task<IActionResult> getAllChanelParentList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var RP = await _BrnchCon.getChanelParentList(connectingUser);
            var jsonData = RP;

            if (jsonData.status == "ok")
            {
                string JSONString = JsonConvert.SerializeObject(jsonData.result, _serializerSettings);
                return Ok(JSONString);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(jsonData.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllSegmentParentList")]
        public async Task<IActionResult> getAllSegmentParentList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var RP = await _BrnchCon.getSegmentParentList(connectingUser);
            var jsonData = RP;

            if (jsonData.status == "ok")
            {
                string JSONString = JsonConvert.SerializeObject(jsonData.result, _serializerSettings);
                return Ok(JSONString);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(jsonData.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllChanelPagedList")]
        public async Task<IActionResult> getChanelList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string? filters)
        {

            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var RP = await _BrnchCon.getChanelPagedList(connectingUser, currentPage, maxResultCount, sort, filters);
            var jsonData = RP;

            if (jsonData.status == "ok")
            {
                string JSONString = JsonConvert.SerializeObject(jsonData.result, _serializerSettings);
                return Ok(JSONString);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(jsonData.result, _serializerSettings));
            }
        }
        [Authorize]
        [HttpPost]
        [Route("api/getChanel")]
        public async Task<IActionResult> getChanel([FromBody] object queryObj)
        {
            // Only some actions wrap their work in try. Here an exception from resolving the user
            // or from the data call becomes a 400 whose body is just the exception message as a
            // JSON string.
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var RP = await _BrnchCon.getChanel(connectingUser, queryObj);
                var jsonData = RP;

                if (jsonData.status == "ok")
                {
                    // The whole response, status included, is serialized here, unlike the list
                    // endpoints that send only result.
                    string JSONString = JsonConvert.SerializeObject(jsonData, _serializerSettings);
                    return Ok(JSONString);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(jsonData.result));
                }
            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveChanel")]
        public async Task<IActionResult> saveChanel([FromBody] RequestDto<ChanelDto> param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var RP = await _BrnchCon.saveChanel(connectingUser, param);
            FunctionResponse jsonData = RP;

            if (jsonData.status == "ok")
            {
                string JSONString = JsonConvert.SerializeObject(jsonData, _serializerSettings);
                return Ok(JSONString);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(jsonData.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getChannelTree")]
        public async Task<IActionResult> GetChannelTree()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var RP = await _BrnchCon.GetChannelGroup(connectingUser);
                FunctionResponse jsonData =  RP;
                List<ChannelTree> channelTree = new List<ChannelTree>();
                if (jsonData.status == "ok")
                {
                    // If result is not an IEnumerable<ChannelHierarchy>, the as cast yields null.
                    // The foreach then throws, and the outer catch turns that into a 400 carrying
                    // the exception message.
                    IEnumerable<ChannelHierarchy> channel = jsonData.result as IEnumerable<ChannelHierarchy>;
                    foreach (var item in channel)
                    {
                        // Each hierarchy row is copied into a fresh tree node with no children
                        // yet. These nodes are the shared pool that FillTree links together in
                        // place.
                        var data = new ChannelTree
                        {
                            ChannelCode = item.ChannelCode,
                            ChannelName = item.ChannelName,
                            ParentChannelCode = item.ParentChannelCode,
                            ChannelType = item.ChannelType
                        };
                        channelTree.Add(data);
                    }

                    List<ChannelTree> lstTopItems = new List<ChannelTree>();
                    // Roots are picked by type, not by a missing parent: Segment entries when
                    // IsWelleroBreweryDMS is 1, otherwise Channel entries. A root that also has a
                    // parent code still appears as a child under that parent, so the same object
                    // can be emitted twice.
                    List<ChannelTree> Result = channelTree.Where(x => connectingUser.systemsettings.IsWelleroBreweryDMS == 1 ? x.ChannelType == "Segment" : x.ChannelType == "Channel").ToList();
                    // For example, take rows S1 (Segment, no parent), C1 (Channel, parent S1) and
                    // C2 (Channel, parent C1). With the flag at 1 there is one root, S1 → C1 → C2.
                    // With the flag at 0, both C1 and C2 are roots, and C2 also appears under C1.
                    foreach (var TreeNode in Result)
                    {
                        // FillTree sets children on the pooled node objects themselves. When the
                        // same node is reached from two roots, its children are assigned again
                        // with the same content, so the output does not depend on root order.
                        FillTree(TreeNode, channelTree);
                        lstTopItems.Add(TreeNode);
                    }

                    string JSONString = JsonConvert.SerializeObject(lstTopItems, _serializerSettings);
                    return Ok(JSONString);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(jsonData.result, _serializerSettings));
                }
     
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message, _serializerSettings));
            }
        }

        /// <summary>
        /// Recursion goes depth-first and is as deep as the longest parent chain. A cycle in parent
        /// codes, including a row whose parent code equals its own code, makes it recurse without
        /// end. For each node it scans the full list, so the cost grows with nodes times list size.
        /// </summary>
        private void FillTree(ChannelTree TreeNode, List<ChannelTree> list)
        {
            var parentid=TreeNode.ChannelCode;

            // String equality here is ordinal and exact, so codes that differ only in case or
            // spacing are not linked.
            TreeNode.children = list.Where(x => x.ParentChannelCode == parentid).ToArray();
            foreach (ChannelTree child in TreeNode.children)
            {
                // PARENT is a new node holding only the code and name, not a reference to the real
                // parent. If it pointed back to the real parent, parent → children → PARENT would
                // form a loop that Newtonsoft's default settings refuse to serialize.
                child.PARENT = new ChannelTree { ChannelCode = TreeNode.ChannelCode, ChannelName = TreeNode.ChannelName };
                FillTree(child, list);
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllChanelPagedListforCentral")]
        public async Task<IActionResult> GetAllChanelPagedListforCentral([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string? filters)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var RP = await _BrnchCon.getChanelPagedListForCentral(connectingUser, currentPage, maxResultCount, sort, filters);
            var jsonData = RP;

            if (jsonData.status == "ok")
            {
                string JSONString = JsonConvert.SerializeObject(jsonData.result, _serializerSettings);
                return Ok(JSONString);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(jsonData.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllSubChannelPagedList/{parentchannelcode}")]
        public async Task<IActionResult> getAllSubChannelPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string? filters,String parentchannelcode)
        {

            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var RP = await _BrnchCon.getAllSubChannelPagedList(connectingUser, currentPage, maxResultCount, sort, filters,parentchannelcode);
            var jsonData = RP;

            if (jsonData.status == "ok")
            {
                string JSONString = JsonConvert.SerializeObject(jsonData.result, _serializerSettings);
                return Ok(JSONString);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(jsonData.result, _serializerSettings));
            }
        }

		[Authorize]
		[HttpPost]
		[Route("api/deleteChannel")]
		public async Task<IActionResult> deleteChannel([FromBody] FunctionRequest<ChanelDto> queryObj)
		{
			// As in getChanel, exceptions are caught and returned as 400 with only the message. On
			// success the whole response object is returned, not just its result.
			try
			{
				ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
				var RP = await _BrnchCon.deleteChannel(connectingUser, queryObj);
				var jsonData = RP;

				if (jsonData.status == "ok")
				{
					string JSONString = JsonConvert.SerializeObject(jsonData, _serializerSettings);
					return Ok(JSONString);
				}
				else
				{
					return BadRequest(JsonConvert.SerializeObject(jsonData.result));
				}
			}
			catch (Exception e)
			{
				return BadRequest(JsonConvert.SerializeObject(e.Message));
			}
		}

	}
}
