/*
 * Runs year-end inventory processing through one authorized GET endpoint. Each request resolves
 * the caller's connection, creates a new FiscalYearEndDAL and calls CalculateFromLastYear with
 * that connection. Any failure in that call is rethrown with a prefixed message. The outer catch
 * turns it into a 400 with that text, and success returns a FunctionResponse whose status is "ok".
 */
using ERPServer.Options;
using ImsPosLibraryCore;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using System.Net.Http;
using ERPServer.DataAccess;
using Microsoft.AspNetCore.Http.Features;
using System.Data.SqlClient;
using ClosedXML.Excel;

namespace ERPServer.Controllers
{
    public class FiscalYearEndController : Controller
    {
        private AppState _appState { get; }
        public FiscalYearEndController(AppState appState)
        {
            _appState = appState;
        }

        [Route("api/yearEndingInventory"), Authorize, HttpGet]
        public IActionResult yearEndingInventory()
        {
            try
            {
                ConnectingUser connection = _appState.GetConnectingUser(Request);
                FunctionResponse responseData = new FunctionResponse { status = "error", result = "invalid mode" };
                FiscalYearEndDAL fiscalYearEnd = new FiscalYearEndDAL();
                try
                {
                    fiscalYearEnd.CalculateFromLastYear(connection);
                }
                catch (Exception ex)
                {
                    // Only the inner message is kept, so a failure with message "x" surfaces as
                    // "Error on Inventory Ending.Error Detail : x".
                    throw new Exception("Error on Inventory Ending.Error Detail : " + ex.Message);
                }
                // This returns an object, not a pre-serialized string, so ASP.NET's configured
                // output formatter produces the body.
                return Ok(new FunctionResponse { status = "ok", message = "success", result = "success" });
            }
            catch (Exception ex)
            {
                // Failures while resolving the connecting user also land here, without the
                // inventory prefix.
                return BadRequest(ex.Message);
            }
        }
    }
}
