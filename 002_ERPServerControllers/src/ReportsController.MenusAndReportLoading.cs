/*
 * Serves report endpoints to authenticated users: a menu tree, report data loaded dynamically, and
 * stored-procedure results for a date range. Each action resolves the connecting user from the
 * request through _appState and passes it to _con, which does the data work. Menu rows come back
 * flat, linked by parent name, and the controller nests them into a tree before serializing.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ERPServer.Options;
using ERPServer.Models;
using System.Dynamic;
using ERPServer.DataAccess;


namespace ERPServer.Controllers
{
    public partial class ReportsController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getReportMenus")]
        public async Task<IActionResult> GetReportMenus()
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            var result = _con.getReportMenus(connectingUser);
            if (result.status == "ok")
            {
                var list = new List<object>();
                // Only rows whose parent is "root" become top-level entries. Deeper rows reach the
                // output only through the children arrays that CreateMenus attaches.
                foreach (var m in (result.result as List<dynamic>).Where(x => x.parent == "root"))
                {

                    this.CreateMenus(m, result.result);
                    list.Add(m);
                }
                // The tree is serialized to a JSON string first, so the OK body carries that text
                // rather than the objects themselves.
                var jsonString = JsonConvert.SerializeObject(list, _serializerSettings);
                return new OkObjectResult(jsonString);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
        }

        /// <summary>
        /// Recursively sets each row's children to every row whose parent equals its name. For
        /// example, "Sales" gets the rows with parent "Sales", and each of those then gets its own
        /// children. The shared row objects are changed in place.
        /// </summary>
        void CreateMenus(dynamic menu,List<dynamic> list)
        {

            
               var  parent = (string)menu.name;
               menu.children = list.Where(x => x.parent == parent).ToArray();

                foreach(var m in menu.children)
                {
                    CreateMenus(m, list);
                }


        }


        [HttpPost]
        [Authorize]
        [Route("api/loadReports")]

        public async Task<IActionResult> GetReports([FromBody]reportCheck param)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                var result = await _con.GetReportsDynamically(connectingUser, param);
                if (result.status == "ok")
                {
                    return new OkObjectResult(
                        new ImsPosLibraryCore.Models.FunctionResponse
                        {
                            status = "ok",
                            result = result.result,
                        }
                    );
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            catch(Exception e) 
            {
                // An exception still returns HTTP 200, with status "error" and the exception
                // message. A non-ok status from _con returns 400 instead.
                return new OkObjectResult(
                        new ImsPosLibraryCore.Models.FunctionResponse
                        {
                            status = "error",
                            result = e.Message
                        }
                    );
            }
           

                        }




        [HttpGet]
        [Authorize]
        [Route("api/reportspcall/{reportname}")]
        public async Task<IActionResult> stp(string reportname,[FromQuery]DateTime start, [FromQuery]DateTime end)
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            // start and end are bound from the query string, and the response copies only res,
            // from and to.
            var result =  _con.getSPData(connectingUser, start, end, reportname);
            return new OkObjectResult(
                        new ImsPosLibraryCore.Models.result
                        {
                            res=result.res,
                            from=result.from,
                            to=result.to
                        }
                    );


        }

    }
}
