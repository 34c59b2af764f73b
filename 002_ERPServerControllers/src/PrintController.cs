/*
 * Serves authorized GET endpoints that build printable voucher text, record print events and turn
 * a voucher's print count into invoice caption strings. Every action first resolves the calling
 * user from the request through the shared AppState, then delegates to the injected
 * PrintDataAccess. Results are wrapped in a FunctionResponse with status "ok", and exceptions are
 * caught and returned as BadRequest. The reprint path runs in a fixed order: caption lookup, bill
 * text generation, print logging, a direct counter update, then text repetition.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class PrintController : Controller
    {
        private PrintDataAccess rda;
        JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }
        public PrintController(PrintDataAccess _rda, AppState appState)
        {
            rda = _rda;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/getReprintData")]
        public async Task<IActionResult> getReprintData(string VCHRNO, string PhiscalID, string DIVISION, string TRNUSER, int COUNT)
        {
            try
            {
                // The resolved user carries the connection string and profile that every later
                // step in this action relies on, so it is fetched before any data access.
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var caption = await rda.GetReprintCaption(VCHRNO, PhiscalID, DIVISION, connectingUser);
                // The first two characters of the voucher number select the voucher type. A
                // voucher number shorter than two characters makes Substring throw, and the catch
                // below turns that into a BadRequest.
                VoucherTypeEnum vch = GlobalClass.GetVoucherType(VCHRNO.Substring(0, 2));

                // Both parts of the caption tuple are passed straight through, so the bill text is
                // built once and reused for every copy.
                string originalPrintText = await rda.getDynamicBillString(connectingUser, vch, VCHRNO, DIVISION, PhiscalID, false, caption.Item1, caption.Item2);

                //Logging section server side
                await rda.SavePrintLog(VCHRNO, DIVISION, TRNUSER, PhiscalID, connectingUser);
                var printText = string.Empty;
                using (var con = new SqlConnection(connectingUser.userConnectionString))
                {
                    // The requested copy count is written as text into totalprint for the row
                    // whose uname matches the caller. A null username is sent as an empty string
                    // so the parameter always has a value.
                    SqlCommand cmd = new SqlCommand("update userprofiles set totalprint=@totalprint where uname=@uname", con);
                    cmd.Parameters.AddWithValue("@totalprint", COUNT.ToString());
                    cmd.Parameters.AddWithValue("@uname", connectingUser.userProfile.username ?? string.Empty);
                    con.Open();
                    cmd.ExecuteNonQuery();
                }

                // A count of 3 produces newline+text+newline+text+newline+text, including a
                // leading newline. A count of 1, 0 or a negative value returns the text once,
                // unchanged. The loop decrements COUNT only after it has been stored, so the
                // database keeps the original value.
                if (COUNT > 1)
                {
                    while (COUNT > 0)
                    {
                        printText += Environment.NewLine + originalPrintText;
                        COUNT--;
                    }
                }
                else
                {
                    printText = originalPrintText;
                }

                return Ok(new ImsPosLibraryCore.Models.FunctionResponse()
                {
                    status = "ok",
                    result = printText
                });

            }
            catch (Exception ex)
            {
                // Unlike the other actions, this one returns only the message string, not a
                // FunctionResponse, so clients get a different error shape from this endpoint.
                return BadRequest(ex.Message);
            }

        }

        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/getprintBusinessdashboard")]
        public async Task<IActionResult> getPrintForBussinessdashboard()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                // All dashboard formatting is done by the data access call, and this action only
                // wraps its string.
                string printText = await rda.getDashboardString(connectingUser);

                return Ok(new ImsPosLibraryCore.Models.FunctionResponse()
                {
                    status = "ok",
                    result = printText
                });

            }
            catch (Exception ex)
            {
                // GetBaseException reports the innermost exception's message, which is usually the
                // underlying database error.
                return BadRequest(new FunctionResponse()
                {
                    status = "error",
                    result = ex.GetBaseException().Message
                });
            }

        }

        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/savePrintLog")]
        public async Task<IActionResult> savePrintLog(string VCHRNO, string PhiscalID, string DIVISION, string TRNUSER)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // Only the log entry is written here, and totalprint is not touched, unlike in the
                // reprint path.
                await rda.SavePrintLog(VCHRNO, DIVISION, TRNUSER, PhiscalID, connectingUser);
                return Ok(new ImsPosLibraryCore.Models.FunctionResponse()
                {
                    status = "ok",
                    result = ""
                });
            }
            catch (Exception ex)
            {
                return BadRequest(new FunctionResponse()
                {
                    status = "error",
                    result = ex.GetBaseException().Message
                });
            }

        }
        
        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/getPrintInvoiceTitle")]
        public async Task<IActionResult> getPrintInvoiceTitle(string VCHRNO, string PhiscalID, string DIVISION, string TRNUSER, string title)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // The returned count maps to captions as follows: 0 gives an empty result; 1 gives
                // "Tax Invoice" with an empty result2; any other value gives "Invoice" plus a copy
                // label. For example, 3 gives "Copy of Original (2)".
                int COUNT = await rda.GetPrintTitle(VCHRNO, PhiscalID, DIVISION, connectingUser, title);

                if(COUNT == 0)
                {
                    return Ok(new ImsPosLibraryCore.Models.FunctionResponse()
                    {
                        status = "ok",
                        result = ""
                    });
                }
                else if(COUNT == 1)
                {
                    return Ok(new ImsPosLibraryCore.Models.FunctionResponse()
                    {
                        status = "ok",
                        result = "Tax Invoice",
                        result2 = ""
                    });
                }
                else
                {
                    // The copy number is one less than the count, so the first print is not
                    // counted as a copy. A negative count also reaches this branch, and -1 would
                    // give "(-2)".
                    int count_int=Convert.ToInt32(COUNT)-1;
                    return Ok(new ImsPosLibraryCore.Models.FunctionResponse()
                    {
                        status = "ok",
                        result = "Invoice",
                        result2="Copy of Original ("+ count_int.ToString() + ")"
                    });
                }


              
            }
            catch (Exception ex)
            {
                return BadRequest(new FunctionResponse()
                {
                    status = "error",
                    result = ex.GetBaseException().Message
                });
            }
        }
        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/getPrintInvoiceTitleAsCopy")]
        public async Task<IActionResult> getPrintInvoiceTitleAsCopy(string VCHRNO, string PhiscalID, string DIVISION, string TRNUSER, string title)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // Unlike the title endpoint above, a count of 1, or any negative count, yields an
                // empty result here. Only counts above 1 produce a caption, and it is placed in
                // result with no result2.
                int COUNT = await rda.GetPrintTitle(VCHRNO, PhiscalID, DIVISION, connectingUser, title);

                if (COUNT == 0)
                {
                    return Ok(new ImsPosLibraryCore.Models.FunctionResponse()
                    {
                        status = "ok",
                        result = ""
                    });
                }
                else if (COUNT > 1)
                {
                    int count_int = Convert.ToInt32(COUNT) - 1;
                    return Ok(new ImsPosLibraryCore.Models.FunctionResponse()
                    {
                        status = "ok",
                        result = "Copy of Original (" + count_int.ToString() + ")"
                    });
                }
                else
                {
                    return Ok(new ImsPosLibraryCore.Models.FunctionResponse()
                    {
                        status = "ok",
                        result = ""
                    });
                }

            }
            catch (Exception ex)
            {
                return BadRequest(new FunctionResponse()
                {
                    status = "error",
                    result = ex.GetBaseException().Message
                });
            }
        }
    }
}
