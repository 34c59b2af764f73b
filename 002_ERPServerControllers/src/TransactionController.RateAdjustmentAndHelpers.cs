/*
 * Exposes authorized POST endpoints that save stock settlements and debit-note rate adjustments,
 * load a new rate adjustment, cancel account vouchers, compute member points and save batches of
 * vouchers, plus helpers for HTTP GET, file deletion and email. Each endpoint resolves the calling
 * user from the request through _appState and builds a TrnmainSaveAndLoad (or uses _commonDal)
 * with that user's connection string, which carries the work. The returned FunctionResponse
 * decides the reply: status "ok" gives a 200 with the serialized response, any other status gives
 * a 400, and any exception gives a 400 carrying only its message. SendEmail reads sender
 * credentials from the user's database before sending over SMTP configured in application
 * settings.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.Models.Models;
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Collections.Generic;
using Dapper;
using System.Data.SqlClient;
using ERPServer.Options;

namespace ERPServer.Controllers
{
    public partial class TransactionController : Controller
    {
        [HttpPost]
        [Route("api/saveApprovalStockSettlement")]

        [Authorize]
        public async Task<IActionResult> saveApprovalStockSettlement([FromBody] dynamic param)
        {

            try
            {

                dynamic jobj = param as JObject;
                var userData = _appState.GetConnectingUser(Request);

                JsonSerializerSettings jss = new JsonSerializerSettings();
                jss.NullValueHandling = NullValueHandling.Ignore;
                // Null JSON properties are skipped, so they leave the model's own defaults in
                // place instead of overwriting them with null.
                var data = JsonConvert.DeserializeObject<TrnMainBaseModel>((param as JObject).GetValue("data").ToString(), jss);

                string conn = userData.userConnectionString;
                dynamic result = null;

                // The transaction is handed to the constructor here, so the save methods below
                // take only the user and read the transaction from the instance.
                TrnmainSaveAndLoad TrnDataAccess = new TrnmainSaveAndLoad(data) { ConnString = conn };
                if (jobj.mode == "NEW")
                {
                    FunctionResponse res = await TrnDataAccess.saveStockSettlement(userData);
                    result = res;

                }
                // The two mode checks are separate ifs; for any other mode, result stays null,
                // reading its status throws, and the catch block answers with a 400.
                if (jobj.mode == "EDIT")
                {
                    FunctionResponse res = await TrnDataAccess.editValueSaveStockSettlement(userData);
                    result = res;

                }

                if (result.status == "ok")
                {
                    // On success the whole FunctionResponse is serialized with the controller's
                    // shared settings; on failure only its result part is returned.
                    string data1 = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(data1);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }

            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpPost]
        [Route("api/saveDebitNoteRateAdjustment")]

        [Authorize]
        public async Task<IActionResult> saveDebitNoteRateAdjustment([FromBody] dynamic param)
        {

            try
            {
                // Kept for symmetry with the other endpoints; only the "data" property is read
                // from the body.
                JObject jobj = param as JObject;
                var userData = _appState.GetConnectingUser(Request);

                JsonSerializerSettings jss = new JsonSerializerSettings();
                jss.NullValueHandling = NullValueHandling.Ignore;
                var data = JsonConvert.DeserializeObject<TrnMainBaseModel>((param as JObject).GetValue("data").ToString(), jss);

                string conn = userData.userConnectionString;
                TrnmainSaveAndLoad TrnDataAccess = new TrnmainSaveAndLoad() { ConnString = conn };
                var result = await TrnDataAccess.saveDebitNoteRateAdjustment(userData, data);
                if (result.status == "ok")
                {
                    string data1 = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(data1);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }

            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/getLoadNewRateAdjustment")]
        public async Task<IActionResult> getLoadNewRateAdjustment([FromBody] dynamic param)
        {

            try
            {
                var userData = (ConnectingUser)_appState.GetConnectingUser(Request);
                string conn = userData.userConnectionString;
                TrnmainSaveAndLoad TrnDataAccess = new TrnmainSaveAndLoad() { ConnString = conn };
                var result = await TrnDataAccess.NewRateAdjustment(userData, param);
                if (result.status == "ok")
                {
                    string jsondata = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(jsondata);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }

            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }



        [HttpPost]
        [Authorize]
        [Route("api/cancelAcVouchers")]
        public async Task<IActionResult> CancelAccountVouchers([FromBody] TrnMainBaseModel param)
        {

            try
            {
                var userData = (ConnectingUser)_appState.GetConnectingUser(Request);
                TrnmainSaveAndLoad loadit = new TrnmainSaveAndLoad() { ConnString = userData.userConnectionString };
                // Every one of these six options is set to true here, so this endpoint always
                // requests each of them when cancelling.
                bool ApplicationRegister = true;
                bool PubAccSynapse = true;
                bool FranchiseeRegister = true;
                bool posApi = true;
                bool IncenTrn1 = true;
                bool IncenTrn2 = true;

                var Result = await loadit.cancelAccountingVoucher(userData, param, ApplicationRegister, PubAccSynapse, FranchiseeRegister, posApi, IncenTrn1, IncenTrn2);
                if (Result.status == "ok")
                {
                    string jsondata = JsonConvert.SerializeObject(Result, _serializerSettings);
                    return new OkObjectResult(jsondata);
                }
                else { return new BadRequestObjectResult(JsonConvert.SerializeObject(Result)); }

            }
            catch (Exception ex) { return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message)); }

        }

        [HttpPost]
        [Authorize]
        [Route("api/calculateMembersPoint")]
        public IActionResult calculateMembersPoint([FromBody] dynamic param)
        {
            try
            {
                var userData = (ConnectingUser)_appState.GetConnectingUser(Request);

                JObject jobj = param as JObject;
                JsonSerializerSettings jss = new JsonSerializerSettings();
                jss.NullValueHandling = NullValueHandling.Ignore;
                var data = JsonConvert.DeserializeObject<TrnMainBaseModel>((param as JObject).GetValue("data").ToString(), jss);

                TrnmainSaveAndLoad loadit = new TrnmainSaveAndLoad(data) { ConnString = userData.userConnectionString };

                var Result = loadit.calculateMemberPointForView(userData);
                if (Result.status == "ok")
                {
                    string jsondata = JsonConvert.SerializeObject(Result, _serializerSettings);

                    return new OkObjectResult(jsondata);
                }
                else { return new BadRequestObjectResult(JsonConvert.SerializeObject(Result)); }


            }
            catch (Exception ex) { return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message)); }
        }


        [HttpPost]
        [Authorize]
        [Route("api/saveMultipleTransaction")]
        public async Task<IActionResult> saveMultipleTransaction([FromBody] List<MultipleVoucherList> listOfVouchers, [FromQuery] string tag)
        {
            try
            {
                var userdata = _appState.GetConnectingUser(Request);
                var fdata = await _commonDal.saveMultipletransaction(userdata, listOfVouchers, tag);
                if (fdata.status == "ok")
                {
                    // Both outcomes serialize the full response with default settings, not the
                    // controller's _serializerSettings.
                    return new OkObjectResult((JsonConvert.SerializeObject(fdata)));
                }
                else
                {
                    return new BadRequestObjectResult((JsonConvert.SerializeObject(fdata)));
                }
            }

            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        #region privateMethod
        /// <summary>
        /// Performs a blocking GET and returns the response body as text; any failure, including a
        /// non-success status, surfaces as an exception to the caller.
        /// </summary>
        public static string HttpGET(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                // HttpWebRequest.Timeout is in milliseconds, so this allows up to 500 seconds for
                // the response.
                request.Timeout = 500000;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                string data = new StreamReader(response.GetResponseStream()).ReadToEnd();
                return data;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Deleting a path that does not exist does nothing; an existing file that cannot be
        /// deleted throws to the caller.
        /// </summary>
        public void deletefile(string filepath)
        {
            if (System.IO.File.Exists(filepath))
            {
                try
                {
                    System.IO.File.Delete(filepath);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public string generatePdf(string html, string filename)
        {
            try
            {
                return string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends an HTML email with one file attached and reports the outcome as a FunctionResponse
        /// instead of throwing.
        /// </summary>
        public FunctionResponse SendEmail(string receiverAddress, string mailSubject, string body, string filepath, ConnectingUser conUser)
        {
            try
            {
                string senderid = "";
                string password = "";
                using (IDbConnection con = new SqlConnection(conUser.userConnectionString))
                {
                    try
                    {
                        // Takes sender address and password from the first SETTING row; when the
                        // table has no row both stay empty.
                        string selectquery = "select SENDEREMAIL,SENDERPASSWORD from SETTING";
                        var data = con.QueryFirstOrDefault(selectquery);
                        if (data != null)
                        {
                            senderid = data.SENDEREMAIL;
                            password = data.SENDERPASSWORD;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed settings query ends here with an error response, before any
                        // message is built.
                        return new FunctionResponse()
                        {
                            status = "error",
                            result = ex.Message
                        };
                    }

                }
                using (MailMessage mm = new MailMessage())
                {
                    // An empty sender address makes MailAddress throw, which the outer catch turns
                    // into an error response.
                    mm.From = new MailAddress(senderid);
                    mm.To.Add(receiverAddress);
                    mm.Subject = mailSubject;
                    // When this system setting is 1, the caller's text is wrapped in a paragraph
                    // with an access note and an approval deadline notice appended; otherwise the
                    // text is sent as given.
                    if (conUser.systemsettings.IsCalnevioDMS == 1) {
                        mm.Body = @"
<p>" + body + @"</p>
<p>You can access the central login <a href='http://203.0.113.10:844/'>here</a>.</p>
                <p><strong> Note:</strong> Failure to approve the invoice within 2 days will result to auto reconcile.</p> ";
                    } else {
                        mm.Body = body;
                    }

                    mm.IsBodyHtml = true;
                    // The attachment is read from filepath, so a missing file throws here and the
                    // outer catch reports it; disposing the MailMessage also releases the
                    // attachment.
                    Attachment attachment = new Attachment(filepath);
                    mm.Attachments.Add(attachment);
                    // Host and port come from the Smtp section of configuration, resolved through
                    // the current request's services, so this method needs an active HttpContext.
                    using (var smtpClient = new SmtpClient(HttpContext.RequestServices.GetRequiredService<IConfiguration>()["Smtp:Host"], HttpContext.RequestServices.GetRequiredService<IConfiguration>().GetValue<int>("Smtp:Port")))
                    {
                        smtpClient.UseDefaultCredentials = false;
                        smtpClient.EnableSsl = true;
                        // The database credentials are used for SMTP login, with SSL required and
                        // default credentials off.
                        smtpClient.Credentials = new NetworkCredential(senderid, password);
                        smtpClient.Send(mm);
                    }
                }
                return new FunctionResponse()
                {
                    status = "ok",
                    result = "Email Sent!"
                };
            }
            catch (Exception ex)
            {
                return new FunctionResponse()
                {
                    status = "error",
                    result = ex.Message
                };
            }
        }
        #endregion
    }
}
