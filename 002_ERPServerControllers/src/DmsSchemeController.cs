/*
 * Looks up DMS scheme discounts for a list of ordered items and returns the details of a single
 * scheme, through authorized HTTP endpoints. Each request first resolves the connecting user
 * through the shared app state, then passes that user to the injected scheme model or scheme
 * service. The search first fetches combination schemes for all requested item codes. It then
 * pools quantity, amount and weight per combination scheme. Finally it queries each item's
 * individual scheme with those pooled figures.
 */
using ImsPosLibraryCore.BusinessModels.DMS_Scheme;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SchemeEngine;
using SchemeEngine.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class DmsSchemeController : Controller
    {
        private SchemeCalculaionLib _SchemeCalculaionLib;

        private ERPServer.Options.AppState _appState { get; }
        private ImsPosLibraryCore.BusinessModels.DMS_Scheme.DMS_Scheme _dmsScheme { get; }


        private readonly ISchemeService _schemeService;
        /// <summary>
        /// All dependencies come in through the constructor: the app state resolves the calling
        /// user, and the scheme model runs the lookups.
        /// </summary>
        public DmsSchemeController(ERPServer.Options.AppState appState, ImsPosLibraryCore.BusinessModels.DMS_Scheme.DMS_Scheme dms_scheme, SchemeCalculaionLib schemeCalculaionLib, ISchemeService schemeService)
        {
            _appState = appState;
            _dmsScheme = dms_scheme;
            _SchemeCalculaionLib = schemeCalculaionLib;
            _schemeService = schemeService;
        }

        /// <summary>
        /// Passes the user and request to the scheme service, discards its result and always
        /// answers with fixed text; an empty body is accepted.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/TestScheme")]
        public string testScehme([FromBody(EmptyBodyBehavior = Microsoft.AspNetCore.Mvc.ModelBinding.EmptyBodyBehavior.Allow)] FunctionRequest<List<SchemeRequest>> req)
        {
            var conUser = _appState.GetConnectingUser(Request);
            _schemeService.GetSchemeDetails(conUser, req);
            return  "Test Only";
        }


        /// <summary>
        /// Returns status ok with the same list in both result and result2; the list is null when
        /// the request carries no data.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/dmsScheme/searchscheme")]
        public async Task<FunctionResponse<List<SchemeReturnModel>>> SearchSchemes([FromBody] FunctionRequest<List<SchemeRequest>> req)
        {

            var conUser = _appState.GetConnectingUser(Request);
            var schemeReq = req.data;


            List<SchemeReturnModel> schemeList = null;
            List<SchemeReturnModel> returnSchemeList = new List<SchemeReturnModel>();
            List<CheckScheme> checkSchemes = null;

            if (schemeReq != null)
            {
                schemeList = new List<SchemeReturnModel>();
                returnSchemeList = new List<SchemeReturnModel>();
                List<string> s = new List<string>() ;
                foreach (SchemeRequest lst in schemeReq) {

                    // Each code is single-quoted with embedded quotes doubled, so the codes A and
                    // O'B become 'A', and 'O''B', while a null code yields just '',.
                    s.Add("'" + lst.mcode?.Replace("'", "''") + "',");
                }
                var itemList = string.Join(' ',s.ToArray()) ;
                // Drops the trailing comma, so 'A', 'B', becomes 'A', 'B'; an empty request leaves
                // an empty string untouched.
                if (itemList.Length > 0)
                    itemList = itemList.Remove(itemList.Length - 1);

                var combiScheme = _dmsScheme.GetCombiScheme(conUser, itemList);

                List<CheckScheme> mcode_proc = new List<CheckScheme>();

                if (combiScheme?.result != null)
                {
                    foreach (var rslt in combiScheme.result)
                    {

                        foreach (var product in schemeReq)
                        {
                            // Only priced items count toward a combination, and one entry is added
                            // per matching result row, so an item in two combination schemes
                            // appears twice.
                            if (product.mcode == rslt.MCODE && product.rate > 0 )
                            {
                                mcode_proc.Add(new CheckScheme()
                                {
                                    seq = rslt.SCHEMENO ,
                                    mcode = rslt.MCODE ,
                                    qty = product.qty,
                                    Amt = product.qty * product.rate ,
                                    Weight = product.Weight,
                                });

                            }
                        }
                    }
                }
                // Totals per scheme number; the query is lazy and runs again on every lookup
                // below. For example, A with qty 2 and rate 10 plus B with qty 3 and rate 5, both
                // in scheme 7, give qty 5 and Amt 35.
                var grp = mcode_proc.GroupBy(x => x.seq) 
                                        .Select(r => new CheckScheme
                                        {
                                            seq = r.Key,
                                            qty = r.Sum(a => a.qty),
                                            Amt = r.Sum(b => b.Amt),
                                            Weight = r.Sum(x => x.Weight),
                                        });


                // Individual lookups run only when the combination call returned a response, even
                // one whose result is null; otherwise the empty list is returned.
                if (combiScheme != null)
                {
                    int i = 0;
                    foreach (SchemeRequest item in schemeReq)
                    {
                        string mCode = item.mcode;
                        double qty = 0;
                        double amt = 0;
                        double weight = 0;
                        double schemeQty = item.qty;
                        int retailerLevelSchemeType = item.RETAILERLEVELSCHEMETYPE;
                        foreach (var lst in mcode_proc)
                        {
                            if (item.mcode == lst.mcode && item.rate >0) {
                                // Takes the totals of the first scheme number recorded for this
                                // code, and every matching entry reassigns the same values.
                                qty = grp.FirstOrDefault(y => y.seq == mcode_proc.FirstOrDefault(x => x.mcode == item.mcode).seq).qty;
                                amt = grp.FirstOrDefault(y => y.seq == mcode_proc.FirstOrDefault(x => x.mcode == item.mcode).seq).Amt ;
                                weight = grp.FirstOrDefault(y => y.seq == mcode_proc.FirstOrDefault(x => x.mcode == item.mcode).seq).Weight;
                            }
                    

                        }
                        // Unpriced items and items outside any combination use their own quantity
                        // and amount less primaryDis, with weight left at 0; for example qty 4,
                        // rate 10 and primaryDis 5 give amt 35.
                        if(!(item.rate > 0 && mcode_proc.Any(x => x.mcode == item.mcode)))
                        {
                            qty = item.qty;
                            amt = (qty * item.rate) - item.primaryDis;
                        }
                        string retailer = item.retailer;
                        double mrp = item.rate;

                        // schemeQty and retailerLevelSchemeType always come from the item itself,
                        // while qty, amt and weight may be pooled combination totals.
                        var schemeResponse = _dmsScheme.dmsIndividualScheme(conUser, mCode, qty, retailer, mrp, amt, weight, schemeQty, retailerLevelSchemeType);

                        if (schemeResponse != null && schemeResponse.result != null)
                        {
                            schemeList.Add(schemeResponse.result);
                            // OriginalAmount keeps the discount amount as returned, and the
                            // following lines store the pooled and the item's own quantity and
                            // rate on the result.
                            schemeResponse.result.OriginalAmount = schemeResponse.result.DISCOUNTAMOUNT;


                            schemeResponse.result.TotalQty = qty;
                            schemeResponse.result.ActualQty = item.qty;
                            schemeResponse.result.TotalAmt = amt;
                            schemeResponse.result.ActualRate = mrp;
                            schemeResponse.result.BATCH = item.batch;

                        }


                    }
                }
            }
            
            return new FunctionResponse<List<SchemeReturnModel>>
            {
                status = "ok",
                result = schemeList,
                result2 = schemeList
            };
        }



        [Authorize]
        [HttpPost]
        [Route("api/dmsScheme/schemeView")]
        public async Task<FunctionResponse> schemeView([FromBody] dynamic objScheme)
        {
            try
            {

                // Reads schemeNo from the dynamically bound JSON body; incid is always passed as
                // an empty string.
                string schemeNo = objScheme.schemeNo;
                string incid = "";


                var conUser = _appState.GetConnectingUser(Request);
                var response = _dmsScheme.schemeView(conUser, schemeNo, incid);

                return response;


            }
            catch (Exception ex)
            {
                // Any exception, including one raised while reading the body, becomes an error
                // response carrying the message and the exception rather than a failed HTTP call.
                return new FunctionResponse
                {
                    status = "error",
                    message = ex.Message,
                    Ex = ex
                };
            }
        }


    }
}
