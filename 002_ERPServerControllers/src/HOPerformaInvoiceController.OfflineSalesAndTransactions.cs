/*
 * Lets a signed-in client trigger an offline-sync call on another server. Each action takes the
 * first element of the posted JSON array as a URL, has getbaseUrl check its host against the
 * OfflineSyncHosts setting and cut it to a base, then passes base plus a fixed path to
 * syncOfflineDownload. A status of "ok" returns the whole FunctionResponse with 200; any other
 * status, or any exception including a rejected host, gives 400 with a serialized string.
 */
using System;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers;

public partial class HOPerformaInvoiceController : Controller
{
    [HttpPost]
    [Route("api/syncforofflineuploadsales")]
    [Authorize()]
    public async Task<IActionResult> syncforofflineuploadsales([FromBody] dynamic param)
    {
        
            try
            {
                // param is dynamic, so a body that is not an indexable array fails at runtime and
                // lands in the catch as a 400.
                string _FBR = param[0].ToString();
                string baseurl = getbaseUrl(_FBR);
                ConnectingUser _UserSession = _appState.GetConnectingUser(Request);
                
                FunctionResponse functionResponse =  await _performaInvoiceDal.syncOfflineDownload(baseurl+"offlinesync/api/uploadsales");
                if (functionResponse.status == "ok")
                {
                    return new OkObjectResult(functionResponse);

                }
                else
                {
                    // The error body joins the base URL and the result text into one string before
                    // serializing; a null result adds nothing after the URL.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(baseurl+functionResponse.result?.ToString()));
                }
            }
            catch (Exception e)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }

    }
    
    
    [HttpPost]
    [Route("api/syncforofflinedownloadtransaction")]
    [Authorize()]
    public async Task<IActionResult> syncforofflinedownloadtransaction([FromBody] dynamic param)
    {
        
        try
        {
            string _FBR = param[0].ToString();
            string baseurl = getbaseUrl(_FBR);
            ConnectingUser _UserSession = _appState.GetConnectingUser(Request);
            FunctionResponse functionResponse =  await _performaInvoiceDal.syncOfflineDownload(baseurl+"offlinesync/api/downloadtransaction");
            if (functionResponse.status == "ok")
            {
                return new OkObjectResult(functionResponse);

            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(baseurl+functionResponse.result?.ToString()));
            }
        }
        catch (Exception e)
        {
            return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
        }

    }

    private string getbaseUrl(string aa)
    {
        // Only a host that the OfflineSyncHosts setting names is called.
        string host = new Uri(aa).Host;
        // A missing setting becomes an empty list, so every host is then rejected; hosts are
        // compared ignoring case.
        if (!(HttpContext.RequestServices.GetRequiredService<IConfiguration>().GetSection("OfflineSyncHosts").Get<string[]>() ?? new string[0]).Contains(host, StringComparer.OrdinalIgnoreCase))
            throw new Exception("The host " + host + " is not in the OfflineSyncHosts setting");
        // Drops the last 11 characters whatever they are: a 30-character URL yields its first 19,
        // to which the callers append their path.
        return aa.Substring(0, aa.Length-11);
    }
}
