using System;
using System.Text;

namespace ImsPosLibraryCore.Core
{
    /// <summary>
    /// Reads the hexadecimal text that DbConnection.txt and COMPANY_DATABASE_INFO store.
    /// </summary>
    public static class HexadecimalEncoding
    {
        public static string FromHexString(this string hexString)
        {
            return Encoding.ASCII.GetString(Convert.FromHexString(hexString));
        }
    }

    /// <summary>
    /// The connection string that the library's own calls use.
    /// </summary>
    public static class ConnectionDbInfo
    {
        public static string ConnectionString { get; set; }
    }
}
