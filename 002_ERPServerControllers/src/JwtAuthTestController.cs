/*
 * Serves a GET endpoint at api/test that echoes the caller's request headers alongside a fixed
 * greeting. The response object is turned into indented JSON text before it is returned.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ERPServer.Options;
using ERPServer.Helpers;

using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.AspNetCore.Http;
using System.Data.SqlClient;
using ERPServer.DataAccess;
using ERPServer.Models;
namespace ERPServer.Controllers
{
    public class JwtAuthTestController : Controller
    {
        private readonly JsonSerializerSettings _serializerSettings;
        private CommonMethods _con;

        private AppState _appState { get; }
        public JwtAuthTestController(CommonMethods commonMethods,AppState appState)
        {
            _con = commonMethods;
            _appState = appState;
            // Indented formatting applies to every response this controller serializes with these
            // settings.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }
        [Route("api/test")]
        [HttpGet()]
        public IActionResult Get()
        {
            // Headers are captured as they arrived on this request, so the output varies per
            // caller.
            var response = new
            {
                Ref = Request.Headers,
                C = "Welcome Jordan!",
            };
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(response, _serializerSettings);
            // Because the value is already a string, it is returned as that text rather than
            // serialized again.
            return new OkObjectResult(json);
        }
       
    }
}
