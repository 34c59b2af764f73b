/*
 * Resolves the caller of an HTTP request from its Authorization header. The header text goes to
 * AppState.checkUser, and DbConnectionInfo maps the user it returns to either a ConnectingUser or
 * a connection string. Each call repeats the whole lookup.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System.Web;

namespace ERPServer.Helpers
{
    public class CommonMethods
    {
        private AppState _appState { get; }
        private DbConnectionInfo _con { get; }

        public CommonMethods(AppState appState, DbConnectionInfo connectionDbInfo)
        {
            _appState = appState;
            _con = connectionDbInfo;
        }

        public ConnectingUser GetConnetingUser(HttpRequest request)
        {
            StringValues token;
            // A missing header leaves token empty, so checkUser receives an empty string.
            request.Headers.TryGetValue("Authorization", out token);
            var cc = _appState.checkUser(token.ToString());
            var result = _con.GetUserConnection(cc);
            return result;
        }

        public string GetConnectionString(HttpRequest request)
        {
            StringValues token;
            request.Headers.TryGetValue("Authorization", out token);
            var cc = _appState.checkUser(token.ToString());
            var result = _con.GetConnectionString(cc);
            return result;
        }
    }
}
