/*
 * Exposes four authorized GET endpoints that look up distributors, importers, unique SAP IDs and
 * duplicate VAT numbers through _divCon. Each handler passes the caller's ConnectingUser from
 * _appState (except the VAT check) and route values to _divCon. The returned FunctionResponse is
 * serialized with the shared _serializerSettings into a JSON string. A status of "ok" gives a 200
 * response and anything else gives a 400. Any exception is turned into a 400 whose body is the
 * serialized exception message.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Distributed;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        /// <summary>
        /// Serves a paged distributor list for one company; dto is filled by model binding from the
        /// request and companyId comes from the route.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getAllDistributorForPopup/{companyId}")]
        public async Task<IActionResult> getAllDistributorPopUp(PagedQueryRequestDto dto,string companyId)
        {

            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse temp = await _divCon.getDistributorPagedListPopup(connectingUser, dto, companyId);

                // The status check is an exact, case-sensitive match on "ok", so "OK" or null
                // falls through to the 400 branch.
                if (temp.status == "ok")
                {
                    string jsDate = JsonConvert.SerializeObject(temp.result, _serializerSettings);
                    return new OkObjectResult(jsDate);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(temp.result, _serializerSettings));
                }

            }
            catch (Exception exp)
            {
                // Only the message is returned, so callers cannot tell a thrown error from a
                // non-"ok" status except by the body text.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(exp.Message, _serializerSettings));
            }

        }
        [HttpGet]
        [Authorize]
        [Route("api/getImporterOnly")]
        public async Task<IActionResult> getAllImporterOnly()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse temp = await _divCon.getImporterListOnly(connectingUser);

                if (temp.status == "ok")
                {
                    // Unlike the paged and SAP ID endpoints, the whole FunctionResponse is
                    // serialized here, so the client receives status as well as result.
                    string jsDate = JsonConvert.SerializeObject(temp, _serializerSettings);
                    return new OkObjectResult(jsDate);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(temp.result, _serializerSettings));
                }

            }
            catch (Exception exp)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(exp.Message, _serializerSettings));
            }

        }
        
        [HttpGet]
        [Authorize]
        [Route("api/getUniqueSAPID/{companyObj}")]
        public async Task<IActionResult> getUniqueSAPIDbyCategory(dynamic companyObj)
        {

            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // The bound parameter is replaced by the raw route string, so companyObj is a
                // string, or null if the route value is absent.
                companyObj = RouteData.Values["companyObj"]?.ToString();
                Task<FunctionResponse> temp = _divCon.getUniqueSAPIDbyCategory(connectingUser, companyObj);

                // Reading Result waits for the task to finish, and a failure inside it arrives as
                // an AggregateException whose message ends up in the 400 body.
                if (temp.Result.status == "ok")
                {
                    string jsDate = JsonConvert.SerializeObject(temp.Result.result, _serializerSettings);
                    return new OkObjectResult(jsDate);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(temp.Result.result, _serializerSettings));
                }

            }
            catch (Exception exp)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(exp.Message, _serializerSettings));
            }

        }

        [HttpGet]
        [Authorize]
        [Route("api/verifyDuplicateVAT/{vatno}")]
     

        public async Task<IActionResult> CheckPAN(string vatno)
        {
           
            try
            {
                // No connecting user is looked up, so only the VAT number from the route reaches
                // the check.
                FunctionResponse temp = await _divCon.CheckVAT(vatno);

                if (temp.status == "ok")
                {
                    string jsDate = JsonConvert.SerializeObject(temp, _serializerSettings);
                    return new OkObjectResult(jsDate);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(temp.result, _serializerSettings));
                }

            }
            catch (Exception exp)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(exp.Message, _serializerSettings));
            }

        }
    }
}
