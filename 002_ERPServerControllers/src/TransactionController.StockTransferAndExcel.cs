/*
 * Provides two transaction actions. An authorized POST endpoint reads the posted transaction and,
 * in NEW mode, passes it on for stock transfer approval, returning the serialized response. A
 * helper writes transaction lines to a temporary Excel workbook and emails it, turning any failure
 * into an error FunctionResponse instead of throwing.
 */
using ERPServer.Options;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using System.IO;
using ImsPosLibraryCore.BusinessModels;
using System.Web;
using Hangfire;
using ClosedXML.Excel;
using System.Linq;
using System.Data;
using System.Runtime.Intrinsics.Arm;
using ImsPosLibraryCore.Models;
using System.Net.Mail;
using ERPServer.DataAccess;
using ImsPosLibraryCore;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Authorization;
using Microsoft.IdentityModel.Tokens;
using ERPServer.Models.DataTables;
using static System.Net.Mime.MediaTypeNames;
using ERPServer.Models;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class TransactionController : Controller
    {
        [HttpPost, Route("api/saveApprovedStockTransfer"), Authorize]
        public async Task<IActionResult> SaveApprovedStockTransfer([FromBody] object param)
        {
            try
            {
                dynamic receivedObj = param as JObject;
                ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
                // Null JSON values are skipped during deserialization, so model properties missing
                // from the posted "data" keep their default values.
                var serializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                var tran = Newtonsoft.Json.JsonConvert.DeserializeObject<TrnMainBaseModel>((param as JObject).GetValue("data").ToString(), serializerSettings);

                string connString = conUser.userConnectionString;

                FunctionResponse res = null;
                // The connection string is taken from the calling user, so the approval update
                // runs against that user's database.
                TrnmainSaveAndLoad trnmainSaveAndLoad = new TrnmainSaveAndLoad(tran) { ConnString = connString };
                if (receivedObj.mode == "NEW")
                {
                    FunctionResponse r = await trnmainSaveAndLoad.upateStockTransferApproval(conUser);
                    res = r;
                }

                // Only a successful response is serialized with the controller's shared
                // _serializerSettings; other statuses use the default Newtonsoft settings.
                if (res.status == "ok")
                {
                    string retobj = JsonConvert.SerializeObject(res, _serializerSettings);
                    return new OkObjectResult(retobj);
                }

                return new OkObjectResult(JsonConvert.SerializeObject(res));
            }
            catch (Exception error)
            {
                // Any exception during parsing or saving comes back as a 400 response whose body
                // is the exception message as a JSON string.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(error.Message));
            }
        }

        public FunctionResponse ExcelExport(TrnMainBaseModel tran, List<TrnProd> prodlist, string filename, string email, string voucherNo, ConnectingUser conUser, string msg1 = "", string msg2 = "")
        {
            try
            {
                var companyInfo = conUser.userProfile.CompanyInfo;
                // With msg1 "Invoice", this produces "Invoice from NAME(COMPANYID), ADDRESS,
                // TELA", filled from the user's company profile, and becomes the email body.
                string UserInfo = $"{msg1} from {companyInfo.NAME}({companyInfo.COMPANYID}), {companyInfo.ADDRESS}, {companyInfo.TELA}";

                // GetTempPath ends with a directory separator, so filename "INV1" gives
                // "<temp>INV1.xlsx". An existing file with the same name is overwritten by SaveAs.
                string path = Path.GetTempPath() + filename + ".xlsx";

                // Every line is exported as its own row; lines equal on code, description, unit,
                // quantity and rate are kept separately so the sheet totals match the invoice.
                List<TrnProd> products = prodlist.ToList();

                DataTable table = new DataTable();
                table.Columns.AddRange(new DataColumn[] { new DataColumn("ITEM CODE"),
                                    new DataColumn("ITEM DESCRIPTION"),
                                    new DataColumn("UNIT"),
                                    new DataColumn("QUANTITY"),
                                    new DataColumn("RATE"),
                                    new DataColumn("AMOUNT"),
                                    new DataColumn("DIS%"),
                                    new DataColumn("DIS AMT"),
                                    new DataColumn("VAT"),
                                    new DataColumn("NET AMT"),
                                    new DataColumn("REMARKS")
                        });

                foreach (var p in products)
                {
                    // The values are positional and must follow the column order above. NET AMT is
                    // computed here as AMOUNT plus VAT.
                    table.Rows.Add(p.MENUCODE, p.ITEMDESC, p.ALTUNIT, p.Quantity, p.ALTRATE,
                                        p.AMOUNT, p.INDDISCOUNTRATE, p.INDDISCOUNT, p.VAT, p.AMOUNT + p.VAT, p.REMARKS);
                }

                using (XLWorkbook wb = new XLWorkbook())
                {
                    // ClosedXML writes the DataTable as a sheet named "Invoice", with the column
                    // names as its header row.
                    wb.Worksheets.Add(table, "Invoice");
                    wb.SaveAs(path);
                }
                // The email subject is msg2 followed by the voucher number, and the saved workbook
                // is sent as an attachment.
                var ret = SendEmail(email, msg2 + voucherNo, UserInfo, path, conUser);

                // The mail result's message is copied into result, so callers see the mailer's
                // text on both success and failure.
                return new FunctionResponse()
                {
                    status = ret.status,
                    result = ret.message
                };
            }
            catch (Exception ex)
            {
                // Errors from building the sheet or from sending the mail are returned here rather
                // than rethrown.
                return new FunctionResponse()
                {
                    status = "error",
                    result = ex.Message
                };
            }
        }
    }
}
