/*
 * Exposes authorized HTTP endpoints for contract pricing: saving price masters, updating item-wise
 * contracts, paged listing, loading details, checking customers for duplicates, deleting, and
 * fetching item-wise contracts. Each action resolves the calling user from the request through
 * AppState and passes it, with the route, body or query values, to ContractPricingDAL. A status of
 * "ok" becomes a 200 response carrying a JSON string, and any other status becomes a 400. Beyond
 * the injected DAL and AppState, the only state the actions share is the serializer settings built
 * in the constructor.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using SchemeEngine;
using ImsPosLibraryCore.Models;
using ERPServer.DataAccess;
using Hangfire;
using ClosedXML.Excel;
using ERPServer.Models;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;
using ERPServer.Options;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Data.SqlClient;

namespace ERPServer.Controllers
{
    public class ContractPricingController : Controller
    {
        private ContractPricingDAL _contractPricingDAL;
        /// <summary>
        /// Indented output settings, built once per controller instance and used for every success
        /// body and for the paged-list error body.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }

        /// <summary>
        /// Both dependencies come from dependency injection, and AppState is kept only to identify
        /// the connecting user on each request.
        /// </summary>
        public ContractPricingController(ContractPricingDAL CPCon, AppState appState)
        {
            _contractPricingDAL = CPCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveContractPricing")]
        public async Task<IActionResult> saveContractPricingCollection([FromBody] FunctionRequest<CONTRACTPRICEMASTER> param)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;

            // The data value from the request body is handed straight to the DAL without any check
            // here, so a missing data value reaches the DAL as null.
            CONTRACTPRICEMASTER cpm = param.data;
            string mode = param.mode;

            var identity = _appState.GetConnectingUser(Request);
            var result = await _contractPricingDAL.saveContractPricing(identity, cpm, mode);

            if (result.status == "ok")
            {
                String sod = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(sod);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/updateItemWiseContract")]
        public async Task<IActionResult> updateItemWiseContract([FromBody] FunctionRequest<ITEMWISECONTRACT> param)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;

            ITEMWISECONTRACT iwm = param.data;
            string mode = param.mode;

            var identity = _appState.GetConnectingUser(Request);
            var result = await _contractPricingDAL.updateItemWiseContract(identity, iwm, mode);

            if (result.status == "ok")
            {
                String sod = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(sod);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getContractPricePagedList")]
        public async Task<IActionResult> getContractPricePagedList(PagedQueryRequestDto query)
        {
            var identity = _appState.GetConnectingUser(Request);
            var result = await _contractPricingDAL.getContractPricePagedList(identity, query);
            if (result.status == "ok")
            {
                String sod = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(sod);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/loadContractPriceDetails/{CMID}/{CUSTID}")]
        public async Task<IActionResult> loadContractPriceDetails(int CMID, string CUSTID)
        {
            var identity = _appState.GetConnectingUser(Request);
            var result = await _contractPricingDAL.loadContractPriceDetails(identity, CMID, CUSTID);

            if (result.status == "ok")
            {
                String sod = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(sod);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getDuplicateCustomer/{CUSTID}")]
        public async Task<IActionResult> getDuplicateCustomer(string CUSTID)
        {
            var identity = _appState.GetConnectingUser(Request);
            var result = await _contractPricingDAL.getDuplicateCustomer(identity, CUSTID);

            if (result.status == "ok")
            {
                String sod = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(sod);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/deleteContractPricing/{CMID}/{CUSTID}")]
        public async Task<IActionResult> deleteContractPricing(int CMID, string CUSTID)
        {
            var identity = _appState.GetConnectingUser(Request);
            var result = await _contractPricingDAL.deleteContractPricing(identity, CMID, CUSTID);

            if (result.status == "ok")
            {
                String sod = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(sod);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getItemWiseContract/{MCODE}/{CONTRACTTYPE}")]
        public async Task<IActionResult> getItemWiseContract(string MCODE, string CONTRACTTYPE)
        {
            var identity = _appState.GetConnectingUser(Request);
            var result = await _contractPricingDAL.getItemWiseContract(identity, MCODE, CONTRACTTYPE);

            if (result.status == "ok")
            {
                String sod = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(sod);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result));
            }
        }
    }
}
