/*
 * Exposes load chart, delivery chalan, collection sheet, vehicle and driver operations as
 * authorized HTTP endpoints, each a thin pass-through to one LoadChartDAL method. Every action
 * takes the same path: it resolves a ConnectingUser from the current Request through AppState,
 * hands that and the bound request data to the DAL, and maps the returned status to a response.
 * Only the exact string "ok" gives 200; anything else gives 400. Actions differ in what they
 * serialize: some send only preRes.result, others the whole result object including status, and
 * only some error bodies use the indented settings.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.Models;


namespace ERPServer.Controllers;

/// <summary>
/// Every action gives its full route itself, so there is no class-level route prefix.
/// </summary>
public class LoadChartController:Controller
{
    
    /// <summary>
    /// Does all querying and saving. Each action calls exactly one of its methods and reads the
    /// status and result members of what it returns.
    /// </summary>
    LoadChartDAL _loadChartCon;
    
    /// <summary>
    /// Supplies the per-request ConnectingUser. It is set once in the constructor and never
    /// replaced.
    /// </summary>
    private AppState _appState { get; }
    
    /// <summary>
    /// Used by most success responses so their JSON comes out indented. It affects whitespace only,
    /// not content.
    /// </summary>
    private JsonSerializerSettings _serializerSettings;
    
    public LoadChartController(LoadChartDAL loadChartDAL,AppState appState)
    {
        _loadChartCon = loadChartDAL;
        _appState = appState;
        // ASP.NET Core creates controllers per request by default, so this settings object is
        // rebuilt for each request.
        _serializerSettings = new JsonSerializerSettings()
        {
            Formatting = Formatting.Indented
        };

    }
    
    
    /// <summary>
    /// On success only preRes.result is sent, so the status field is dropped and clients see the
    /// bare list. On failure the same member is sent, indented, with 400.
    /// </summary>
    [HttpGet]
    [Authorize]
    [Route("api/getAllLoadCharts")]
    public async Task<IActionResult> getLoadChartList()
    {
        // Built fresh from the incoming request and passed to the DAL as the caller's context.
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.getLoadChartList(connectionInfo);
        
        // Exact, case-sensitive comparison: a status of "OK" or null falls to the 400 branch.
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes.result, _serializerSettings);
            // Ok receives a string, so the body is JSON text already serialized here rather than
            // an object for the framework's output formatter.
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result, _serializerSettings));
        }
    }
    
    
    
    [HttpGet]
    [Authorize]
    [Route("api/getVoucherInfoForLoadChart")]
    public async Task<IActionResult> getVoucherInfoForLoadChart()
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.getVoucherInfoForLoadChart(connectionInfo);
        
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes.result, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result, _serializerSettings));
        }
    }
    
    /// <summary>
    /// voucherNo is read from the query string and forwarded unchanged, so a request without it
    /// passes null to the DAL.
    /// </summary>
    [HttpGet]
    [Authorize]
    [Route("api/getVoucherItemsForLoadChart")]
    public async Task<IActionResult> getVoucherItemsForLoadChart([FromQuery]string voucherNo)
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.getVoucherItemsForLoadChart(connectionInfo,voucherNo);
        
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes.result, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result, _serializerSettings));
        }
    }
    
    
    
    /// <summary>
    /// Takes its query as an untyped body, so the fields it needs are decided by the DAL, not by a
    /// model here.
    /// </summary>
    [HttpPost]
    [Authorize]
    [Route("api/getLoadChart")]
    public async Task<IActionResult> getLoadChart([FromBody] object queryObj)
    {
        // This is the only action that catches exceptions. Anything thrown by GetConnectingUser or
        // the DAL becomes a 400 whose body is the message serialized as a JSON string, so Timeout
        // is sent as "Timeout" with quotes. In the other actions, exceptions propagate to the
        // framework.
        try
        
        {
            ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
            var preRes = await _loadChartCon.getLoadChart(connectionInfo, queryObj);
        
            if (preRes.status == "ok")
            {
                // Unlike the first three GET endpoints, the whole result object, status included,
                // is serialized on success.
                var json = JsonConvert.SerializeObject(preRes, _serializerSettings);
                return Ok(json);
            }
            else
            {
                // Default settings are used here, so this error body is not indented.
                return BadRequest( JsonConvert.SerializeObject(preRes.result));
            }
        }
        catch (Exception ex)
        {
            return BadRequest( JsonConvert.SerializeObject(ex.Message));
        }

    }
    
    
    /// <summary>
    /// The saveLoadChartInfo route maps to saveBranch. The typed FunctionRequest wrapper is
    /// forwarded to the DAL unchanged.
    /// </summary>
    [HttpPost]
    [Authorize]
    [Route("api/saveLoadChartInfo")]
    public async Task<IActionResult> saveBranch([FromBody] FunctionRequest<LoadChartDto> param)
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.saveLoadChartInfo(connectionInfo,  param);
        if (preRes.status == "ok")
        {
            
           var json = JsonConvert.SerializeObject(preRes, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result));
        }
        
    }
    
    
    /// <summary>
    /// The filter body goes straight to loadDeliveryChalan. On success the whole result is
    /// returned; on failure only its result member.
    /// </summary>
    [HttpPost]
    [Authorize]
    [Route("api/loadDeliveryChalanInvoice")]
    public async Task<IActionResult> loadDeliveryChalanInvoice([FromBody]object filterObject)
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.loadDeliveryChalan(connectionInfo, filterObject);
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result));
        }

    }
    
    /// <summary>
    /// The invoice list from the body is handed as-is to deliveryChalanItemSummary, which builds
    /// the summary.
    /// </summary>
    [HttpPost]
    [Authorize]
    [Route("api/loadDeliveryChalanItemSummary")]
    public async Task<IActionResult> loadDeliveryChalanItemSummary([FromBody]object invoiceList)
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.deliveryChalanItemSummary(connectionInfo, invoiceList);
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result));
        }

    }
    
    
    /// <summary>
    /// Saving follows the same shape as the reads: the DAL status alone decides between 200 and
    /// 400.
    /// </summary>
    [HttpPost]
    [Authorize]
    [Route("api/saveDeliveryChalans")]
    public async Task<IActionResult> saveDeliveryChalan([FromBody]object saveData)
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.saveDeliveryChalan(connectionInfo, saveData);
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result));
        }

    }
    
    /// <summary>
    /// The voucher number arrives as an untyped body, not as a query parameter as in
    /// getVoucherItemsForLoadChart.
    /// </summary>
    [HttpPost]
    [Authorize]
    [Route("api/loadDeliveryChalanVoucherWise")]
    public async Task<IActionResult> loadDeliveryChalanVoucherWise([FromBody]object vchrno)
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.deliveryChalanVoucherWise(connectionInfo, vchrno);
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result));
        }

    }
    
    /// <summary>
    /// The cancel request body is forwarded whole. The response reports only what the DAL returns.
    /// </summary>
    [HttpPost]
    [Authorize]
    [Route("api/cancelLoadDeliveryChalan")]
    public async Task<IActionResult> cancelLoadDeliveryChalan([FromBody]object cancelObj)
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.cancelLoadDeliveryChalan(connectionInfo, cancelObj);
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result));
        }

    }
    
    /// <summary>
    /// On failure this action serializes the whole result, status included, where its neighbours
    /// send only the result member.
    /// </summary>
    [HttpPost]
    [Authorize]
    [Route("api/getCollectionSheet")]
    public async Task<IActionResult> CollectionSheet([FromBody]object listofvoucher)
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.getCollectionSheet(connectionInfo, listofvoucher);
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes));
        }

    }
    
    /// <summary>
    /// Parameterless lookup. Success returns the whole result object with status, indented.
    /// </summary>
    [HttpGet]
    [Authorize]
    [Route("api/getTransportDetail")]
    public async Task<IActionResult> getTransportDetail()
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.getTransportDetail(connectionInfo);
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result));
        }

    }
    
    /// <summary>
    /// Same shape as getTransportDetail, backed by getVehicleNoDetail.
    /// </summary>
    [HttpGet]
    [Authorize]
    [Route("api/getVehicleNoDetail")]
    public async Task<IActionResult> getVehicleNoDetail()
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.getVehicleNoDetail(connectionInfo);
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result));
        }

    }
    
    /// <summary>
    /// Same shape as getTransportDetail, backed by getDriverNameDetail.
    /// </summary>
    [HttpGet]
    [Authorize]
    [Route("api/getDriverNameDetail")]
    public async Task<IActionResult> getDriverNameDetail()
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.getDriverNameDetail(connectionInfo);
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result));
        }

    }
    
    /// <summary>
    /// customerOrSalesmanID comes from the path segment, and paging, sort and filters from the
    /// query string. A missing int query value binds to 0, so currentPage and maxResultCount reach
    /// the DAL as 0.
    /// </summary>
    [HttpGet]
    [Authorize]
    [Route("api/getRefbillList/{customerOrSalesmanID}")]
    public async Task<IActionResult> getRefbillList(string customerOrSalesmanID, [FromQuery]  int currentPage, [FromQuery]  int maxResultCount, [FromQuery]  string sort,  [FromQuery]  string filters, object OrderBy=null)
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        // The DAL receives sort before filters, then the ID last, which is a different order from
        // the action's own parameters.
        var preRes = await _loadChartCon.getRefbillList(connectionInfo, currentPage, maxResultCount, sort, filters,customerOrSalesmanID);
        var json = JsonConvert.SerializeObject(preRes);
        if (preRes.status == "ok")
        {
            // The result is passed to Ok as an object, so the framework's configured output
            // formatter serializes it, unlike the actions that return prebuilt text.
            return Ok(preRes.result);
        }
        else
        {
            return BadRequest(
                JsonConvert.SerializeObject(preRes.result));
        }

    }
    
    /// <summary>
    /// The REFBILL query value is passed to the DAL, which returns the count for that reference
    /// bill number.
    /// </summary>
    [HttpGet]
    [Authorize]
    [Route("api/getRefBillNoCount")]
    public async Task<IActionResult> getRefBillNoCount([FromQuery]string REFBILL)
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.getRefBillNoCount(connectionInfo, REFBILL);
        
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result));
        }

    }
    
    
    /// <summary>
    /// The vehicle info is bound as a typed VehicleInfo from the JSON body.
    /// </summary>
    [HttpPost]
    [Authorize]
    [Route("api/saveLoadSheetVehicleInfo")]
    //======================== Save Vehicle Info ========================
    public async Task<IActionResult> saveLoadSheetVehicleInfo([FromBody] VehicleInfo vehicleInfo)
    {
        var connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.saveLoadSheetVehicleInfo(connectionInfo, vehicleInfo);

        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes, _serializerSettings);
            return Ok(json);
        }
        else
        {
            // On failure the whole result object is returned, indented, so the client also
            // receives the status.
            return BadRequest(JsonConvert.SerializeObject(preRes, _serializerSettings));
        }
    }
    
    /// <summary>
    /// Sends only preRes.result in both branches. Filter is passed to the DAL before sort, the
    /// reverse of getRefbillList.
    /// </summary>
    [HttpGet]
    [Authorize]
    [Route("api/getVehicleDriverInfo")]
    //=========Get Vehicle Driver Detail=======
    public async Task<IActionResult> getVehicleDriverInfo([FromQuery]int currentPage,[FromQuery] int maxResultCount, [FromQuery]string filter, [FromQuery]string sort )
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.getVehicleDriverInfo(connectionInfo,currentPage,maxResultCount, filter, sort);
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes.result, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result, _serializerSettings));
        }
    }

    
    /// <summary>
    /// Looks up by vehicle number and driver licence number, both from the query string. Either may
    /// be null if omitted.
    /// </summary>
    [HttpGet]
    [Authorize]
    [Route("api/getVehicleInfoByNumber")]
    //=========Get Vehicle Driver Detail=======
    public async Task<IActionResult> getVehicleInfoByNumber([FromQuery]string vehicleNumber,[FromQuery] string driverLicenseNumber )
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.getVehicleInfoByNumber(connectionInfo,vehicleNumber,driverLicenseNumber);
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes, _serializerSettings);
            return Ok(json);
        }
        else
        {
            // Like saveLoadSheetVehicleInfo, the failure body includes the status as well as the
            // result.
            return BadRequest(JsonConvert.SerializeObject(preRes, _serializerSettings));
        }
    }
    
    /// <summary>
    /// Paging, sorting and filtering arrive bundled in a PagedQueryRequestDto rather than as
    /// separate query parameters as in getVehicleDriverInfo. Success returns only preRes.result.
    /// </summary>
    [HttpGet]
    [Authorize]
    [Route("api/getLoadChartVoucherPagedList")]
    // Get VoucherPagedList
    public async Task<IActionResult> getLoadChartVoucherPagedList(PagedQueryRequestDto query)
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.getLoadChartVoucherPagedList(connectionInfo,query);
        if (preRes.status == "ok")
        {
            
            var json = JsonConvert.SerializeObject(preRes.result, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result));
        }

    }
    
    /// <summary>
    /// Same paged shape as getLoadChartVoucherPagedList, backed by the customer query. The error
    /// body is not indented.
    /// </summary>
    [HttpGet]
    [Authorize]
    [Route("api/getLoadChartCustomerPagedList")]
    // Get CustomerPagedList
    public async Task<IActionResult> getLoadChartCustomerPagedList(PagedQueryRequestDto query)
    {
        ConnectingUser connectionInfo = _appState.GetConnectingUser(Request);
        var preRes = await _loadChartCon.getLoadChartCustomerPagedList(connectionInfo,query);
        if (preRes.status == "ok")
        {
            var json = JsonConvert.SerializeObject(preRes.result, _serializerSettings);
            return Ok(json);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(preRes.result));
        }

    }
}
