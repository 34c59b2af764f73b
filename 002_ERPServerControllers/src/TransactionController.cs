/*
 * Exposes two authorized POST endpoints that work on a transaction model posted as JSON: one
 * returns the next voucher number and the other recalculates a bill. Both endpoints resolve the
 * calling user from the request through the shared AppState, which supplies the connection string,
 * system settings and user context the data classes need. getVoucherNo hands the model to
 * TrnmainSaveAndLoad. DoReCalculateAsync first fills in missing product details through
 * ProductDal, then runs SalesCalculation on the whole model. Each endpoint turns any exception
 * into a BadRequest carrying the message.
 */
using ERPServer.DataAccess;
using ERPServer.DataAccess.Notification;
using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PDFCreator;
using System;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class TransactionController : Controller
    {
        private readonly IConnectionDbInfo _con;
        private readonly CommonDal _commonDal;
        private readonly SAPFTPHelperDal _sapHelper;
        private readonly NotificationHub _notificationHub;
        private readonly JsonSerializerSettings _serializerSettings;

        private AppState _appState { get; }
        SalesCalculation _salesCalculation { get; }

        public TransactionController(IConnectionDbInfo con, AppState appState, SalesCalculation salesCalculation, CommonDal commonDal, SAPFTPHelperDal sapHelper, NotificationHub notificationHub)
        {
            _con = con;
            _appState = appState;
            _salesCalculation = salesCalculation;
            _commonDal = commonDal;
            _sapHelper = sapHelper;
            _notificationHub = notificationHub;
            // Indented output is applied only to the successful voucher-number response.
            _serializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };
        }

        [HttpPost]
        [Route("api/getVoucherNo")]
        [Authorize]
        public IActionResult getVoucherNo([FromBody] object param)
        {
            try
            {

                ConnectingUser _cUser = _appState.GetConnectingUser(Request);
                JsonSerializerSettings jsonSetting = new JsonSerializerSettings();
                jsonSetting.NullValueHandling = NullValueHandling.Ignore;
                // Null JSON values are skipped, so they leave the model's default values in place
                // instead of overwriting them.
                TrnMainBaseModel model = JsonConvert.DeserializeObject<TrnMainBaseModel>(param.ToString(), jsonSetting);
                string currentCon = _cUser.userConnectionString;

                TrnmainSaveAndLoad _TrnMainSaveLoadCon = new TrnmainSaveAndLoad(model) { ConnString = currentCon, conUser = _cUser };
                // Settings are copied from the user onto the model before getVoucherNo runs.
                model.settings = _cUser.systemsettings;
                FunctionResponse result = _TrnMainSaveLoadCon.getVoucherNo(_cUser);
                // On success the whole FunctionResponse goes back as an indented JSON string. On
                // failure only its result part is serialized.
                if (result.status == "ok")
                {
                    var results = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(results);
                }
                else
                    return BadRequest(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }

        [HttpPost]
        [Route("api/recalculate")]
        [Authorize]
        public async Task<IActionResult> DoReCalculateAsync([FromBody] object param)
        {
            try
            {
                // The body must be a JObject wrapping the bill under a "data" key. Any other shape
                // leaves data null, and the resulting exception becomes a BadRequest.
                JObject data = param as JObject;
                JsonSerializerSettings _jsonSetting = new JsonSerializerSettings();
                _jsonSetting.NullValueHandling = NullValueHandling.Ignore;
                TrnMainBaseModel TrnMain = JsonConvert.DeserializeObject<TrnMainBaseModel>(data.GetValue("data").ToString(), _jsonSetting);
                ConnectingUser _cUser = _appState.GetConnectingUser(Request);
                ProductDal _PDCon = new ProductDal(_con);

                // Rows without an MCODE are dropped before calculation. For example, a ProdList
                // with MCODE "A" and MCODE "" keeps only the "A" row.
                TrnMain.ProdList = new ObservableCollection<TrnProd>(TrnMain.ProdList.Where(x => !String.IsNullOrEmpty(x.MCODE)));
                foreach (TrnProd product in TrnMain.ProdList)
                {
                    // An empty Discount is set so the calculation always has a discount object to
                    // read.
                    if (product.IndividualDiscount == null)
                        product.IndividualDiscount = new Discount();
                    if (product.Product == null && !String.IsNullOrEmpty(product.MCODE))
                    {
                        var _prodResult = await _PDCon.getProduct(_cUser, product.MCODE);
                        if (_prodResult.status == "ok")
                        {
                            // The lookup result is serialized and read back to turn its untyped
                            // payload into a Product.
                            product.Product = JsonConvert.DeserializeObject<Product>(JsonConvert.SerializeObject(_prodResult.result));
                        }
                        else
                        {
                            // The first failed product lookup stops the whole recalculation, and
                            // the rows after it are not looked up.
                            return BadRequest(new FunctionResponse()
                            {
                                status = "error",
                                result = "Error On getting product on recalculate bill.Error Detail:" + _prodResult.message
                            });
                        }
                    }
                   
                }

                // reCalculate works on TrnMain, which is then serialized into the response as a
                // JSON string.
                _salesCalculation.reCalculate(TrnMain, _cUser);
                return Ok(new FunctionResponse()
                {
                    status = "ok",
                    result = JsonConvert.SerializeObject(TrnMain)
                });

            }
            catch (Exception e)
            {
                return BadRequest(new FunctionResponse()
                {
                    status = "error",
                    result = e.Message
                });
            }
        }

    }
}
