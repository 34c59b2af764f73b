/*
 * Exposes authorized HTTP endpoints that import Customer, Supplier and VerticalMapping CSV files
 * for the caller's company. Each data set has three steps: an upload that loads and saves the CSV,
 * a GET that returns the stored error list, and a POST that takes corrected rows as JSON. Every
 * action resolves the connecting user from the request through AppState, reads that user's company
 * id, and passes it to ImportFileHelperDAL with a fixed base name and CSV file name. The helper
 * does all parsing, storage and validation; the controller only picks the names and returns the
 * helper's result wrapped in 200 OK.
 */
using ERPServer.DataAccess;
using ERPServer.Helpers;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using SchemeEngine;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace ERPServer.API.Controllers
{
    /// <summary>
    /// Routes come from each action's own Route attribute; the class has none of its own.
    /// </summary>
    public class ImportCustomerController : ControllerBase
    {
        /// <summary>
        /// Shared by every action; it does the CSV and JSON loading and the error-list lookup for
        /// all three data sets.
        /// </summary>
        ImportFileHelperDAL _importFileHelperDAL;
        private AppState _appState;

        public ImportCustomerController(ImportFileHelperDAL importFileHelperDAL, AppState appState)
        {
            _importFileHelperDAL = importFileHelperDAL;
            _appState = appState;
        }




        [HttpPost]
        [Route("api/Customerimport")]
        [Authorize]
        public async Task<IActionResult> Customerimport()
        {
            // Unlike the other uploads, this action reads the multipart form directly instead of
            // binding an IFormFile parameter.
            var files = Request.Form.Files;
            // Stays null when the form has no files, and is passed to the loader that way.
            IFormFile file = null;
            if (files.Any())
            {
                file = Request.Form.Files[0];
            }

            // The base name "Customer" and the file name "Customer.csv" must match the GET and
            // correction actions below so they reach the same stored data.
            var filename = "Customer";
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // The chain assumes the user has a profile and company info; the company id scopes all
            // imports to the caller's company.
            string Companyid = connectingUser.userProfile.CompanyInfo.COMPANYID;

            // The last argument is the master label passed to the loader; supplier uploads pass
            // "Supplier Master" to the same method.
            FunctionResponse functionResponse = await _importFileHelperDAL.CustomerLoadAndSaveCSV(file, "Customer.csv", filename, Companyid, connectingUser, "Customer Master");
            return Ok(functionResponse);
        }




        [HttpGet]
        [Authorize]
        [Route("api/Customerimporterrorlist")]
        public async Task<IActionResult> customerimporterrorlist()
        {
            var filename = "Customer";
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            string Companyid = connectingUser.userProfile.CompanyInfo.COMPANYID;

            // Returns the error list text from the last import for this company and base name.
            string errorList = _importFileHelperDAL.GetErrorListInCsv(Companyid, filename, "Customer.csv");

            return Ok(errorList);

        }





        [HttpPost]
        [Authorize]
        [Route("api/customerimportcorrection")]
        public async Task<IActionResult> customerimportcorrection([FromBody] object CorrectedList)
        {
            var filename = "Customer";
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            string Companyid = connectingUser.userProfile.CompanyInfo.COMPANYID;
            // The body is bound as a plain object, and its ToString() text is passed on as the
            // JSON of corrected rows.
            FunctionResponse functionResponse = await _importFileHelperDAL.CustomerLoadJSONAndSaveCSV(CorrectedList.ToString(), "Customer.csv", filename, Companyid, connectingUser);

            return Ok(functionResponse);

        }






        [HttpPost]
        [Route("api/Supplierimport")]
        [Consumes("multipart/form-data")]
        [DisableRequestSizeLimit]
        [Authorize]
        public async Task<IActionResult> Supplierimport(IFormFile file)
        {
            var filename = "Supplier";
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            string Companyid = connectingUser.userProfile.CompanyInfo.COMPANYID;

            // Uses the same loader as customers; only the names and master label differ.
            FunctionResponse functionResponse = await _importFileHelperDAL.CustomerLoadAndSaveCSV(file, "Supplier.csv", filename, Companyid, connectingUser, "Supplier Master");
            return Ok(functionResponse);



        }


        [HttpGet]
        [Authorize]
        [Route("api/supplierimporterrorlist")]
        public async Task<IActionResult> supplierimporterrorlist()
        {
            var filename = "Supplier";
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            string Companyid = connectingUser.userProfile.CompanyInfo.COMPANYID;

            string errorList = _importFileHelperDAL.GetErrorListInCsv(Companyid, filename, "Supplier.csv");

            return Ok(errorList);


        }




        [HttpPost]
        [Authorize]
        [Route("api/Supplierimportcorrection")]
        public async Task<IActionResult> Supplierimportcorrection([FromBody] object CorrectedList)
        {
            var filename = "Supplier";
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            string Companyid = connectingUser.userProfile.CompanyInfo.COMPANYID;
            // The same JSON loader as the customer correction, pointed at the supplier files.
            FunctionResponse functionResponse = await _importFileHelperDAL.CustomerLoadJSONAndSaveCSV(CorrectedList.ToString(), "Supplier.csv", filename, Companyid, connectingUser);

            return Ok(functionResponse);


        }


        [HttpPost]
        [Route("api/VerticalMappingimport")]
        [Consumes("multipart/form-data")]
        [DisableRequestSizeLimit]
        [Authorize]
        public async Task<IActionResult> VerticalMappingimport(IFormFile file)
        {
            var filename = "VerticalMapping";
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            string Companyid = connectingUser.userProfile.CompanyInfo.COMPANYID;

            // VerticalMapping has its own upload loader, with no master label argument.
            FunctionResponse functionResponse = await _importFileHelperDAL.VerticalMappingLoadAndSaveCSV(file, "VerticalMapping.csv", filename, Companyid, connectingUser);

            return Ok(functionResponse);





        }

        [HttpGet]
        [Authorize]
        [Route("api/VerticalMappingerrorlist")]
        public async Task<IActionResult> VerticalMappingerrorlist()
        {
            var filename = "VerticalMapping";
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            string Companyid = connectingUser.userProfile.CompanyInfo.COMPANYID;

            string errorList = _importFileHelperDAL.GetErrorListInCsv(Companyid, filename, "VerticalMapping.csv");

            return Ok(errorList);


        }



        [HttpPost]
        [Authorize]
        [Route("api/VerticalMappingcorrection")]
        public async Task<IActionResult> VerticalMappingcorrection([FromBody] object CorrectedList)
        {
            var filename = "VerticalMapping";
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            string Companyid = connectingUser.userProfile.CompanyInfo.COMPANYID;
            // Corrections here still go through the customer JSON loader, using the
            // VerticalMapping names.
            FunctionResponse functionResponse = await _importFileHelperDAL.CustomerLoadJSONAndSaveCSV(CorrectedList.ToString(), "VerticalMapping.csv", filename, Companyid, connectingUser);

            return Ok(functionResponse);

        }



    }
}
