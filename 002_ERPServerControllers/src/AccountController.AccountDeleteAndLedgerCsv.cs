/*
 * Account endpoints on the partial AccountController: each action gets the calling user from the
 * request through _appState and, except the CSV export, hands the work to _divCon, which returns
 * an object with a status and a result. On "ok" the whole object is serialized to JSON and
 * returned with 200. Otherwise most actions return 400 with only result.result. The ledger export
 * instead runs its own SQL on the user's connection string, writes a temporary CSV, returns its
 * bytes as a download and deletes the file afterwards.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.DataAccess.Helper.Extensions;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
  public partial class AccountController : Controller
  {
    /// <summary>
    /// There is no try/catch here, so an exception from _divCon.DeleteAccount leaves the action
    /// unhandled instead of becoming a 400.
    /// </summary>
    [HttpGet]
    [Authorize]
    [Route("api/DeleteAccount/{ACID}")]
    public async Task<IActionResult> deleteAccount(string ACID)
    {
      ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
      var result = await _divCon.DeleteAccount(connectingUser, ACID);
      if (result.status == "ok")
      {
        var FnRes = JsonConvert.SerializeObject(result, _serializerSettings);
        return Ok(FnRes);
      }
      else
        return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
    }


    [Authorize]
    [HttpGet]
    [Route("api/downloadledgerAcForOpeningBalance")]
    public async Task<IActionResult> downloadCustomerCsv([FromQuery] string optype)
    {
      var tempPath = Path.GetTempPath();
      // Ticks make each request's temp file name distinct, unless two requests start on the same
      // tick.
      var filePath = Path.Combine(tempPath, $"Ledgers_{DateTime.Now.Ticks}.csv");

      try
      {
        ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);

        DataSet DsExcel = new DataSet();

        var con = connectingUser.userConnectionString;
        using (SqlConnection scon = new SqlConnection(con))
        {
          // Self-joins on RMD_ACLIST climb three levels from each TYPE 'A' account: G1 is its
          // parent, G2 the grandparent and G3 the great-grandparent, output as PARENTGROUP,
          // SUBGROUP and MAINGROUP. The LEFT JOINs keep accounts with fewer levels, leaving those
          // group columns null. The empty DEBIT, CREDIT and NARATION columns become blank CSV
          // cells.
          string Qry = @"SELECT MAINGROUP G1,SUBGROUP G2,PARENTGROUP G3,ACCOUNTID,ACCOUNTNAME,'' DEBIT,'' CREDIT,'' NARATION  FROM (
SELECT G3.ACID,G3.ACNAME MAINGROUP,C.* FROM
(
SELECT G2.PARENT SUBGROUPID,G2.ACNAME SUBGROUP, B.* FROM 
(
SELECT G1.ACNAME PARENTGROUP,G1.PARENT PARENTID, A.ACID ACCOUNTID,A.ACNAME ACCOUNTNAME FROM RMD_ACLIST A
LEFT JOIN RMD_ACLIST G1 ON G1.ACID=A.PARENT WHERE A.TYPE='A' ";

          // An optype of "ao" in any case keeps only accounts whose ACID starts with PA, and any
          // other value keeps the rest. A null optype throws here, and the catch turns that into a
          // 400.
          if (optype.ToLower() == "ao")
            Qry += @" AND A.ACID LIKE 'PA%' ";
          else
            Qry += @" AND A.ACID NOT LIKE 'PA%' ";

          Qry += $@" 
) B LEFT JOIN RMD_ACLIST G2 ON B.PARENTID=G2.ACID
) C LEFT JOIN RMD_ACLIST G3 ON C.SUBGROUPID=G3.ACID
) Z ORDER BY G1,G2,G3, ACCOUNTNAME

";
          new SqlDataAdapter(Qry, scon).Fill(DsExcel);
        }

        // Fill loads the single SELECT into the first table.
        DataTable dt = DsExcel.Tables[0];
        dt.WriteToCsvFile(filePath);

        // The bytes are read into memory before finally deletes the file, so the response does not
        // depend on it. The download is named by COMPANYID, not by the temp name.
        byte[] fileBytes = System.IO.File.ReadAllBytes(filePath);
        return await Task.FromResult(File(fileBytes, "application/csv", $"Accounts_" + connectingUser.userProfile.CompanyInfo.COMPANYID + ".csv"));
      }
      catch (Exception e)
      {
        return BadRequest(e.Message);
      }
      finally
      {
        // The Exists check covers failures that happen before the CSV was written.
        if (System.IO.File.Exists(filePath))
          System.IO.File.Delete(filePath);
      }
    }

    [HttpGet]
    [Authorize]
    [Route("api/GetAccountDetailsForTran")]
    public async Task<IActionResult> GetAccountDetailsForTran([FromQuery] string acid)
    {
      try
      {
        ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
        // The third argument is passed as an empty string.
        var result = await _divCon.GetAccountDetailsForTran(connectingUser, acid, "");
        if (result.status == "ok")
        {
          // These two actions serialize without _serializerSettings, unlike the others in this
          // file.
          return Ok(JsonConvert.SerializeObject(result));
        }
        else
          return BadRequest(JsonConvert.SerializeObject(result.result));
      }
      catch (System.Exception e)
      {
        return BadRequest(JsonConvert.SerializeObject(e.Message));
      }
    }

    [HttpGet]
    [Authorize]
    [Route("api/getRVPVPendingAmount/{partyType}/{acid}")]
    public async Task<IActionResult> getRVPVPendingAmount(string partyType, string acid)
    {
      try
      {
        ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
        var result = await _divCon.getRVPVPendingAmount(connectingUser, partyType, acid);
        if (result.status == "ok")
        {
          return Ok(JsonConvert.SerializeObject(result));
        }
        else
          return BadRequest(JsonConvert.SerializeObject(result.result));
      }
      catch (System.Exception e)
      {
        return BadRequest(JsonConvert.SerializeObject(e.Message));
      }
    }

    [Authorize]
    [HttpPost]
    [Route("api/SaveCustomerProfile")]
    public async Task<IActionResult> SaveCustomerProfile([FromBody] object param)
    {
      try
      {
        ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
        var result = await _divCon.SaveCustomerProfiles(connectingUser, param);
        // Both branches return 200 with the full result, so callers must read its status to detect
        // failure.
        if (result.status == "ok")
        {
          var FnRes = JsonConvert.SerializeObject(result, _serializerSettings);
          return Ok(FnRes);
        }
        else
        {
          var FnRes = JsonConvert.SerializeObject(result, _serializerSettings);
          return Ok(FnRes);
        }
      }
      catch (Exception e)
      {
        return BadRequest(JsonConvert.SerializeObject(e.Message));
      }
    }
    [Authorize]
    [HttpPost]
    [Route("api/getPrintFileName")]
    public async Task<IActionResult> getPrintFileName([FromBody] object param)
    {
      var connectingUser = _appState.GetConnectingUser(this.Request);

      // As in deleteAccount, there is no try/catch around this call.
      var response = await _divCon.getPrintFileName(connectingUser, param);
      if (response.status == "ok")
      {
        var FnRes = JsonConvert.SerializeObject(response, _serializerSettings);
        return Ok(FnRes);
      }
      else
        return BadRequest(JsonConvert.SerializeObject(response.result));
    }
  }
}
