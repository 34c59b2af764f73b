using System;
using ImsPosLibraryCore.Models;

namespace ERPServer.Options
{
    /// <summary>
    /// What AppState keeps of a signed-in user under the token, in memory and as JSON in
    /// tokenvalidation and USERLOGINTOKENLIST.
    /// </summary>
    public class TokenInfo
    {
        public string user { get; set; }
        public string password { get; set; }
        public DateTime issueAt { get; set; }
        public TimeSpan validFor { get; set; }
        public long expiry => (long)(issueAt.ToUniversalTime().Add(validFor) - DateTime.UnixEpoch).TotalSeconds;
        public UserProfile userProfile { get; set; }
        public string DomainConnectionString { get; set; }
        public SystemSettings settings { get; set; }
        public string FiscalYear { get; set; }
        public string Division { get; set; }
    }
}
