/*
 * Serves expense vouchers over HTTP. Each action resolves the caller from the request through the
 * shared AppState and passes that connection to the injected ExpensesVoucherDal. The DAL's reply
 * is read dynamically: a status of "ok" gives 200, anything else gives 400. Either way the body is
 * a JSON string built with Newtonsoft rather than an object for ASP.NET to format.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class ExpensesVoucherController : Controller
    {
        private ExpensesVoucherDal _divCon;
        private AppState _appState { get; }
        private JsonSerializerSettings _serializerSettings;
        public ExpensesVoucherController(ExpensesVoucherDal divCon, AppState appState)
        {
            _divCon = divCon;
            _appState = appState;
            // These settings indent only the output that is serialized with them; the
            // single-voucher error path below serializes without them.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [Authorize, HttpGet, Route("api/getExpensesVoucherList")]
        public async Task<IActionResult> getExpensesVoucherList()
        {
            ConnectingUser connection = _appState.GetConnectingUser(Request);
            dynamic result = await _divCon.getExpensesVoucherList(connection);
            // The DAL reply is bound at run time, so it must expose status and result members. No
            // try block surrounds this action.
            if (result.status == "ok")
                return Ok(JsonConvert.SerializeObject(result.result, _serializerSettings));
            return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        [Authorize, HttpPost, Route("api/getExpensesVoucher")]
        public async Task<IActionResult> getExpensesVoucher([FromBody] dynamic queryObj)
        {
            try
            {
                ConnectingUser connection = _appState.GetConnectingUser(Request);
                dynamic result = await _divCon.getExpensesVoucher(connection, queryObj);
                // On success the whole reply, status included, is sent, whereas the list action
                // sends only its result member.
                if (result.status == "ok")
                    return Ok(JsonConvert.SerializeObject(result, _serializerSettings));
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                // This also catches run-time binding failures on the dynamic reply and returns the
                // exception message as a JSON string.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
