/*
 * Exposes two authorized GET endpoints that each take a code from the route, pass it with the
 * calling user to the data layer, and turn the reply into an HTTP response. Both work the same
 * way: a status of "ok" gives 200 with the serialized result, and any other status gives 400 with
 * the serialized result as the body.
 */
using System;
using System.Threading.Tasks;
using ERPServer.Options;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Helpers;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using System.Net.Mail;
using System.Web;
using ClosedXML.Excel;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;


namespace ERPServer.Controllers
{
    public partial class ProductMasterController : Controller
    {
        [HttpGet, Authorize, Route("api/getRecMargin/{mcode}")]
        public async Task<IActionResult> getRecMargin(string mcode)
        {
            ConnectingUser user = _appState.GetConnectingUser(this.Request);
            // Because rs is dynamic, status and result are resolved at runtime, so a reply lacking
            // either member throws rather than failing to compile.
            dynamic rs = await _PDCon.getRecMargin(user, mcode);
            
            // Only the exact string "ok" counts as success; any other value takes the 400 branch.
            if (rs.status == "ok")
            {
                var result = JsonConvert.SerializeObject(rs.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
               
                // The error body is also rs.result, so clients read failure details from the same
                // member as a success.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(rs.result, _serializerSettings)); ;
            }
        }
        [HttpGet, Authorize, Route("api/getFcodeFromTreeNode/{mcode}")]
        public async Task<IActionResult> getFcodeFromTreeNode(string mcode)
        {
            ConnectingUser user = _appState.GetConnectingUser(this.Request);
            // This endpoint calls getFCodeFromParent, not a method named after the route.
            dynamic rs = await _PDCon.getFCodeFromParent(user, mcode);
            
            if (rs.status == "ok")
            {
                var result = JsonConvert.SerializeObject(rs.result, _serializerSettings);
                return new OkObjectResult(result);

            }
            else
            {
                
                return new BadRequestObjectResult(JsonConvert.SerializeObject(rs.result, _serializerSettings)); ;

            }

        }
    }
}
