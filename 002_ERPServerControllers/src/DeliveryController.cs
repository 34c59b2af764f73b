/*
 * Declares a controller with only an empty parameterless constructor and no action methods, so no
 * endpoint is routed to it.
 */
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ERPServer.Options;
using ERPServer.DataAccess;
using ERPServer.Models;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Authorization;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ERPServer.Controllers
{
    public class DeliveryController : Controller
    {
        public DeliveryController()
        {

        }
    }
}
