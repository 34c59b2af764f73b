/*
 * Accepts an authorized POST of a StudyMaterial, finds the calling user through AppState and hands
 * both to StudyMaterialDAL for the upload. A normal return replies 200 OK with the DAL's result.
 * An exception from the user lookup or the DAL call replies 400 with a FunctionResponse whose
 * status is "error" and whose message is the exception's message.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace ERPServer.Controllers
{
    public class StudyMaterialController : ControllerBase
    {
        private JsonSerializerSettings _serializerSettings;
        public AppState _appState { get; }
        public StudyMaterialDAL _studyMaterialDAL;

        public StudyMaterialController(AppState appState, StudyMaterialDAL studyMaterialDAL)
        {
            this._studyMaterialDAL = studyMaterialDAL;
            this._appState = appState;

        }



        [HttpPost]
        [Authorize]
        [Route("api/StudyMaterialFileUpload")]
        public IActionResult StudyMaterialFileUpload(StudyMaterial display)
        {
            try
            {
                var user = _appState.GetConnectingUser(Request);
                var result = _studyMaterialDAL.StudyMaterialFileUpload(user, display);
                // The DAL result is returned as it is, so a failure the DAL reports without
                // throwing still reaches the client as 200.
                return Ok(result);
            }
            catch (Exception e)
            {
                return BadRequest(new ImsPosLibraryCore.Models.FunctionResponse()
                {
                    status = "error",
                    success = false,
                    message = e.Message
                });

            }
        }


    }
}
