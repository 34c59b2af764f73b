/*
 * Serves two authorized GET endpoints that return head-office performa invoice lists, one whole
 * and one paged. Each endpoint resolves the connecting user from the request through the shared
 * AppState and passes it to the data-access object. Each then checks the status field of the
 * dynamic result it gets back. An "ok" status gives 200 with the result field serialized as
 * indented JSON, and any other status gives 400 with the same serialization.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using ERPServer.Options;
using ERPServer.Models;
using Microsoft.AspNetCore.Authorization;
using ImsPosLibraryCore.DataAccessLayer;
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;

namespace ERPServer.Controllers
{
    public partial class HOPerformaInvoiceController : Controller
    {
        private HOPerformaInvoiceDAL _performaInvoiceDal;
        /// <summary>
        /// Built once in the constructor and reused by both endpoints, so success and error bodies
        /// are formatted the same way.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }

        public HOPerformaInvoiceController(HOPerformaInvoiceDAL performaInvoiceDal, AppState appState)
        {
            _performaInvoiceDal = performaInvoiceDal;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings() { Formatting = Formatting.Indented };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllHOPerformaInvoiceList")]
        public async Task<IActionResult> getAllHOPerformaInvoiceList()
        {
            var _connectingUser = _appState.GetConnectingUser(Request);
            // Because result is dynamic, status and result are looked up at runtime, and a missing
            // member throws there.
            dynamic result = await _performaInvoiceDal.getPerformaList(_connectingUser);
            // Only an exact "ok" counts as success; any other value, including null, takes the 400
            // branch.
            if (result.status == "ok")
            {
                var _json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(_json);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllHOPerformaInvoicePagedList")]
        public async Task<IActionResult> getAllHOPerformaInvoicePagedList(PagedQueryRequestDto query)
        {
            var _connectingUser = _appState.GetConnectingUser(Request);
            // Page, size, sort and filters come from the bound request object and are passed on
            // without checks.
            dynamic result = await _performaInvoiceDal.getPerformaPagedList(_connectingUser, query.currentPage, query.maxResultCount,
                query.sort, query.filters);
            if (result.status == "ok")
            {
                var _json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(_json);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }
    }
}
