/*
 * Exposes authorized HTTP endpoints that read, save and delete category data and category-wise
 * configuration by passing each request to CategoryDAL. Each action first gets the connecting user
 * from the request through AppState and hands it to the matching data-access call. It then turns
 * the returned object into a JSON string with the shared indented settings. Most actions check a
 * status field equal to "ok" to choose between a 200 and a 400 response. The configuration and
 * variant-attribute actions return 200 whenever serialization succeeds. Some actions serialize
 * only the payload in result.result, while others serialize the whole result including its status.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;


namespace ERPServer.Controllers
{
    public class CategoryController : Controller
    {

        private CategoryDAL _catcon;
        /// <summary>
        /// Built once per controller instance in the constructor and reused by the success
        /// branches, so their bodies are indented; error branches that call SerializeObject without
        /// it produce compact JSON instead.
        /// </summary>
        JsonSerializerSettings _serializerSettings = null;

        /// <summary>
        /// Set only in the constructor; it supplies the connecting user that every action passes to
        /// the data-access layer.
        /// </summary>
        private AppState _appState { get; }
        public CategoryController(CategoryDAL CatCon, AppState appState)
        {
            _catcon = CatCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getCategoryList")]
        public async Task<IActionResult> GetCategoryList()
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            var result = await _catcon.getCategoryList(connectingUser);

            // The status check is an exact, case-sensitive string match, so any other value, such
            // as "OK" or null, falls into the 400 branch.
            if (result.status == "ok")
            {
                // The response body is a string that already holds JSON, not the result object
                // itself.
                var resultset = JsonConvert.SerializeObject(result.result, _serializerSettings);

                return new OkObjectResult(resultset);
            }
            else
            {
                // Unlike the other error branches in this controller, this one keeps the indented
                // settings.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllCategoryList")]
        public async Task<IActionResult> getAllCategoryList()
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            var result = await _catcon.getAllCategoryList(connectingUser);

            if (result.status == "ok")
            {
                var resultset = JsonConvert.SerializeObject(result.result, _serializerSettings);

                return new OkObjectResult(resultset);
            }
            else
            {
                // Serialized without the shared settings, so error bodies here are compact while
                // success bodies are indented.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/getCategory")]
        public async Task<IActionResult> getCategory([FromBody] dynamic queryObj)
        {
            try
            {

                var connectingUser = _appState.GetConnectingUser(Request);
                // Because queryObj is dynamic, this call is bound at run time and result is
                // dynamic too; if result has no status member, an exception is thrown and caught
                // below rather than the problem showing at compile time.
                var result = await _catcon.getCategory(connectingUser, queryObj);

                if (result.status == "ok")
                {

                    // Here the whole result object, status included, is serialized, while the
                    // failure branch sends only result.result.
                    string resultset = JsonConvert.SerializeObject(result, _serializerSettings);

                    return new OkObjectResult(resultset);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception ex)
            {
                // Any exception, including run-time binding failures from the dynamic call,
                // becomes a 400 whose body is the exception message serialized as a JSON string.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }

        }

        [HttpPost]
        [Authorize]
        [Route("api/saveCategory")]
        public async Task<IActionResult> saveCategory([FromBody] FunctionRequest<CATEGORY> param)
        {

            var connectingUser = _appState.GetConnectingUser(Request);
            var result = await _catcon.saveCategory(connectingUser, param);

            if (result.status == "ok")
            {

                // As in getCategory, the success body wraps the full result, so the caller sees
                // status alongside the data; there is no try here, so exceptions from saveCategory
                // propagate out of the action.
                var resultset = JsonConvert.SerializeObject(result, _serializerSettings);

                return new OkObjectResult(resultset);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }


        }

        [HttpPost]
        [Route("api/getitemfromMenuCat")]
        [Authorize]
        public async Task<IActionResult> getitemfromMenuCat([FromBody] dynamic queryObj)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                // getMCAT is called without await, so result holds whatever getMCAT returns
                // directly; since queryObj is dynamic, the call and the later status read are
                // bound at run time.
                var result = _catcon.getMCAT(connectingUser,queryObj);
                if (result.status == "ok")
                {
                    var resultset = JsonConvert.SerializeObject(result.result, _serializerSettings);

                    return new OkObjectResult(resultset);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }
            }
            catch(Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }


        [HttpPost]
        [Authorize]
        [Route("api/getCategoryMaster")]
        public async Task<IActionResult> getCategoryMaster([FromBody] FunctionRequest<CATEGORY> param)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                var result = await _catcon.getCategoryMaster(connectingUser, param);

                if (result.status == "ok")
                {
                    // The full result is returned here, as in getCategory and saveCategory, rather
                    // than only the payload as in the list endpoints.
                    var resultset = JsonConvert.SerializeObject(result, _serializerSettings);

                    return new OkObjectResult(resultset);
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
        [Route("api/deleteCategoryMaster")]
        public async Task<IActionResult> deleteCategoryMaster([FromBody] FunctionRequest<CATEGORY> param)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                // Deletion takes the same request shape as getCategoryMaster; a status other than
                // "ok" returns only result.result with a 400.
                var result = await _catcon.deleteCategoryMaster(connectingUser, param);

                if (result.status == "ok")
                {
                    var resultset = JsonConvert.SerializeObject(result, _serializerSettings);

                    return new OkObjectResult(resultset);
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
        [HttpGet]
        [Route("api/getItemWiseVariantAttributes/{mcat}/{mcode}")]
        public async Task<IActionResult> getItemWiseVariantAttributes(string mcat,string mcode)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                var result = await _catcon.getItemWiseVariantAttributes(connectingUser, mcat, mcode);

                // There is no status check, so whatever getItemWiseVariantAttributes returns is
                // sent with 200, including any failure reported inside the result.
                string resultset = JsonConvert.SerializeObject(result, _serializerSettings);

                return new OkObjectResult(resultset);
            }
            catch (Exception ex)
            {
                // The message is returned as a plain string rather than being passed through
                // JsonConvert as in the earlier catch blocks.
                return new BadRequestObjectResult(ex.Message);
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/getcategorywiseconfiguration")]
        public async Task<IActionResult> getcategorywiseconfiguration()
        {

            // The data-access call runs before the try, so an exception it throws is not caught
            // here; the catch only covers serialization.
            var connectingUser = _appState.GetConnectingUser(Request);
            var result = await _catcon.getcategorywiseconfiguration(connectingUser);
            try
            {
                string resultset = JsonConvert.SerializeObject(result, _serializerSettings);

                return new OkObjectResult(resultset);
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/savecategorywiseconfiguration")]
        public async Task<IActionResult> savecategorywiseconfiguration([FromBody] List<DepartmentVsCategoryy> data)
        {

            var connectingUser = _appState.GetConnectingUser(Request);
            // The bound list goes to the data-access layer without any checks here, and the
            // response is 200 whenever the result can be serialized.
            var result = await _catcon.savecategorywiseconfiguration(connectingUser,data);
            try
            {
                string resultset = JsonConvert.SerializeObject(result, _serializerSettings);

                return new OkObjectResult(resultset);
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/savecategorywiseconfigurationdetail")]
        public async Task<IActionResult> savecategorywiseconfigurationdetail([FromBody] List<DepartmentVsCategoryy> data)
        {

            var connectingUser = _appState.GetConnectingUser(Request);
            // Follows savecategorywiseconfiguration but calls the detail method, with the same
            // 200-when-serialized behaviour and the call outside the try.
            var result = await _catcon.savecategorywiseconfigurationdetail(connectingUser, data);
            try
            {
                string resultset = JsonConvert.SerializeObject(result, _serializerSettings);

                return new OkObjectResult(resultset);
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/editVariantCategory")]
        public async Task<IActionResult> editVariantCategory([FromBody] DepartmentVsCategoryy data)
        {

            var connectingUser = _appState.GetConnectingUser(Request);
            // Takes a single DepartmentVsCategoryy instead of a list; the result is returned with
            // 200 whatever it contains, and only serialization errors produce a 400.
            var result = await _catcon.editVariantCategory(connectingUser, data);
            try
            {
                string resultset = JsonConvert.SerializeObject(result, _serializerSettings);

                return new OkObjectResult(resultset);
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);
            }
        }
    }
}
