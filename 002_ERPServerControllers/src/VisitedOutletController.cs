/*
 * Serves four authorized GET endpoints for map and visit views. They return the outlets a salesman
 * visited on a date, the retailers for a distributor and route, all distributors, and the routes
 * of one distributor. Each action resolves the calling user from the request through AppState,
 * passes it with the query values to GeoLocationTrackingDAL, and turns the returned
 * FunctionResponse into an HTTP result. A status of exactly "ok" gives 200 with the whole response
 * object. Any other status gives 400 with only its result field, and any exception gives 400 with
 * the exception message.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ERPServer.Controllers
{
    public class VisitedOutletController : ControllerBase
    {
        /// <summary>
        /// Every action sends its query to this injected data-access object, so the controller
        /// holds no data logic of its own.
        /// </summary>
        private readonly GeoLocationTrackingDAL _geoLocationTracking;
        /// <summary>
        /// Provides GetConnectingUser, which each action calls first so the DAL query runs for the
        /// authenticated caller.
        /// </summary>
        private  AppState _appState { get; }
        public VisitedOutletController(GeoLocationTrackingDAL geoLocationTracking, AppState appState)
        {
            _geoLocationTracking = geoLocationTracking;
            _appState = appState;
        }


        /// <summary>
        /// The route is absolute, and this action passes the date and ssmCode query values to the
        /// DAL without checking them.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/GetVisitedOutletbySalesman")]
        public async Task<IActionResult> getVisitedOuteletBySalesman([FromQuery] string date, [FromQuery] string ssmCode)
        {
            try
            {
                var conectingUser = _appState.GetConnectingUser(Request);

                string ssmCode2 = ssmCode;
                FunctionResponse response = await _geoLocationTracking.GetOutletVisitedList(conectingUser, ssmCode2, date);

                // The comparison is exact and case-sensitive, so a status such as "OK" falls into
                // the 400 branch.
                if (response.status == "ok")
                {
                    return new OkObjectResult(response);

                }
                else
                {
                    // On failure the client gets only response.result, not the status field or the
                    // rest of the response.
                    return BadRequest(response.result);
                }

            }
            catch (Exception e)
            {

                // Catching every exception, including one thrown by GetConnectingUser, turns it
                // into a 400 with the message instead of letting it escape the action.
                return BadRequest(e.Message);
            }
        }


        [HttpGet]
        [Authorize]
        [Route("api/getAllRetailerListForMap")]
        public async Task<IActionResult> getAllRetailerListForMap([FromQuery] string distributorId, [FromQuery] string routeCode)
        {
            try
            {
                var conectingUser = _appState.GetConnectingUser(Request);
               
                // Both distributorId and routeCode go to the DAL as raw strings, so any parsing or
                // filtering by them happens there.
                FunctionResponse response = await _geoLocationTracking.GetOutletListForMap(conectingUser, distributorId, routeCode);

                if (response.status == "ok")
                {
                    return new OkObjectResult(response);

                }
                else
                {
                    return BadRequest(response.result);
                }

            }
            catch (Exception e)
            {

                return BadRequest(e.Message);
            }
        }

        /// <summary>
        /// There are no parameters, so the distributor list depends only on the connecting user.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getAllDistributorListForMap")]
        public async Task<IActionResult> getAllDistributorListForMap()
        {
            try
            {
                var conectingUser = _appState.GetConnectingUser(Request);

                FunctionResponse response = await _geoLocationTracking.getDistributorList(conectingUser);

                if (response.status == "ok")
                {
                    return new OkObjectResult(response);

                }
                else
                {
                    return BadRequest(response.result);
                }

            }
            catch (Exception e)
            {

                return BadRequest(e.Message);
            }
        }

        /// <summary>
        /// The C# method name differs from the route, and clients reach it only through the route
        /// path.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getRouteByDistributorForMap")]
        public async Task<IActionResult> getRouteByDistributor([FromQuery] string distributorId)
        {
            try
            {
                var conectingUser = _appState.GetConnectingUser(Request);

                FunctionResponse response = await _geoLocationTracking.getRouteByDistributor(conectingUser, distributorId);

                if (response.status == "ok")
                {
                    return new OkObjectResult(response);

                }
                else
                {
                    return BadRequest(response.result);
                }

            }
            catch (Exception e)
            {

                return BadRequest(e.Message);
            }
        }






    }
}
