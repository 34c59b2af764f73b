using ERPServer.DataAccess;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class DashBoardController : Controller
    {
        #region Definition

        #endregion Definition
    }
}
