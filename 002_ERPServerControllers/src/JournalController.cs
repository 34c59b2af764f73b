/*
 * Serves journal data over two authorized endpoints: a list read of table RMD_TRNMAIN through
 * CommonDal, and a single-journal read through JournalDal. Each resolves the calling user from the
 * request through AppState, passes that user and the request payload to the data layer, and
 * returns indented JSON on success or a 400 result carrying the message otherwise.
 */
using ERPServer.DataAccess;
using ERPServer.Helpers;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class JournalController : Controller
    {
        JournalDal _JournalCon;
        private CommonDal _commonDal;
        JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }
        public JournalController(JournalDal divCon, CommonDal commonDal, AppState appState)
        {
            _JournalCon = divCon;
            _appState = appState;
            _commonDal = commonDal;
            // Only success bodies use these indented settings; error bodies are serialized with
            // default settings.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [Authorize]
        [HttpGet]
        [Route("api/getJournalList")]
        public async Task<IActionResult> GetJournalList([FromBody(EmptyBodyBehavior = Microsoft.AspNetCore.Mvc.ModelBinding.EmptyBodyBehavior.Allow)] dynamic query)
        {
            var conUser = _appState.GetConnectingUser(this.Request);
            // A GET without a body falls back to the query string, so ?page=2&size=10 becomes
            // {"page":"2","size":"10"}, with every value as a string and repeated keys joined by
            // commas.
            if (query == null)
            {
                var fromQuery = new Newtonsoft.Json.Linq.JObject();
                foreach (var pair in this.Request.Query)
                    fromQuery[pair.Key] = pair.Value.ToString();
                query = fromQuery;
            }
            var result = await _commonDal.getItemList(conUser, "RMD_TRNMAIN", query);
            if ((bool)result.status == true)
            {
                // Only the results field is returned here, while getJournal returns its whole
                // result object.
                string res = JsonConvert.SerializeObject(result.results, _serializerSettings);
                return Ok(res);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.message));
            }
        }

        #region GetJournal

        [Authorize]
        [HttpPost]
        [Route("api/getJournal")]
        public async Task<IActionResult> getJournal([FromBody] dynamic queryObj)
        {
            try
            {
                var conUser = _appState.GetConnectingUser(this.Request);
                var jsonResult = await _JournalCon.getJournal(conUser, queryObj);
                // Success is tested against the string "ok"; on failure only the result field goes
                // back to the caller.
                if (jsonResult.status == "ok")
                    return Ok(JsonConvert.SerializeObject(jsonResult, _serializerSettings));
                else
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(jsonResult.result));
            }
            catch (Exception exp)
            {
                // Any exception from user lookup or the data layer becomes a 400 carrying just its
                // message.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(exp.Message));
            }

        }
        #endregion
    }
}
