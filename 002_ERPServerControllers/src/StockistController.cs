/*
 * Receives a StockistDAL and AppState through its constructor and builds indented JSON serializer
 * settings, but defines no action methods, so it maps no routes.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Net.Http;

namespace ERPServer.Controllers
{
    public class StockistController : Controller
    {
        private StockistDAL _divCon;
        JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }
        public StockistController(StockistDAL divCon, AppState appState)
        {
            _divCon = divCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }
    }
}
