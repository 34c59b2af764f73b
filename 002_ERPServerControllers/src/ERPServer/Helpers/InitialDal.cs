/*
 * Resolves SQL Server connection strings for a multi-tenant server and runs folders of SQL scripts
 * against a database. A JSON file named DbConnection.txt under the content root describes the
 * master database. getDomainConnectionString picks a company id from the request's Referer host,
 * then reads that company's server, database, user and password from COMPANY_DATABASE_INFO in the
 * master database. The loaders share the private credential fields, so each call overwrites what
 * the previous one stored, and the property getters report whichever ran last. Stored passwords
 * pass through FromHexString and then the XOR routine Encrypt before they go into a connection
 * string.
 */
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Text;
using Dapper;
using Newtonsoft.Json;
using ImsPosLibraryCore.Core;
using Microsoft.AspNetCore.Http;
using System.Security.Policy;
using System;
using System.IO;
using System.Linq;
namespace ERPServer.Helpers
{
    public class InitialDal : IInitialDal
    {
        private readonly ILogger _logger;
        /// <summary>
        /// getMasterDbConnectionString, getDomainConnectionString and getCentralConnectionString
        /// store the converted password in these shared credential fields. GetDbConnectionInfo
        /// stores the file's PASSWORD text as it stands.
        /// </summary>
        private string _USER;
        private string _PASSWORD;
        private string _DATABASE;
        private string _SERVER;
        private string _TERMINAL;
        private string _DIVISION;
        private string _MAINDB_CON;
        /// <summary>
        /// Set only by getMasterDbConnectionString, from the ORDERSYNCAPIURL key of the connection
        /// file.
        /// </summary>
        private string _ORDERSYNCURL;
        public IHostingEnvironment env;
        private readonly IHttpContextAccessor _httpContextAccessor;

        /// <summary>
        /// Set only by GetDbConnectionInfo when the file is absent or reading it fails, and never
        /// cleared after a later success.
        /// </summary>
        public string Error;

        public string USER
        {
            get
            {
                return _USER;
            }
        }
        public string DATABASE
        {
            get
            {
                return _DATABASE;
            }
        }
        public string SERVER
        {
            get
            {
                return _SERVER;
            }
        }
        public string TERMINAL
        {
            get
            {
                return _TERMINAL;
            }
        }
        public string DIVISION
        {
            get
            {
                return _DIVISION;
            }
        }
        public string MAINDB_CON
        {
            get
            {
                return _MAINDB_CON;
            }
        }
        public string ORDERSYNCURL
        {
            get
            {
                return _ORDERSYNCURL;
            }
        }
        public string AppPath
        {
            get;
        }


        public InitialDal(IHostingEnvironment _env, 
            IHttpContextAccessor httpContextAccessor, 
            ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<InitialDal>();
            env = _env;
            _httpContextAccessor = httpContextAccessor;
            // The content root is where DbConnection.txt is looked up and where the wwwroot script
            // folders are resolved.
            AppPath = env.ContentRootPath;
        }

        public string GetInitialConnection()
        {
            return getDomainConnectionString();
        }

        public string GetInitialConnectionOld()
        {
            if (GetDbConnectionInfo())
            {
                var sb = new SqlConnectionStringBuilder();
                sb.UserID = _USER;
                // This line runs _PASSWORD through FromHexString and Encrypt, so it expects the
                // raw file form that GetDbConnectionInfo stores, not the converted form the other
                // loaders leave behind.
                sb.Password = Encrypt(_PASSWORD.FromHexString(), "ENCRYPTION_KEY_PLACEHOLDER");
                sb.InitialCatalog = _DATABASE;
                sb.DataSource = _SERVER;


                return sb.ConnectionString;
            }
            else
            {
                return "";
            }
        }

        public string getDomainConnectionString()
        {
            string _MASTER_CON = getMasterDbConnectionString();
            string _COMPANYID = GetCurrentCompanyIdFromDomain();
            // MAINDB_CON keeps the master connection, not the company one, so after this call it
            // points at the master database.
            _MAINDB_CON = _MASTER_CON;
            // The connection is not opened explicitly; Dapper opens a closed connection for the
            // query and closes it afterwards.
            using (SqlConnection connection = new SqlConnection(_MAINDB_CON))
            {
                try
                {
                    string q = "SELECT TOP (1) * FROM [dbo].[COMPANY_DATABASE_INFO] WHERE COMPANYID=@COMPANYID";
                    // If no row matches the company id, resRow is null and the member reads below
                    // throw, which the catch rethrows.
                    var resRow = connection.QueryFirstOrDefault(q, new { COMPANYID = _COMPANYID });
                    _USER = resRow.DBUSER;
                    _PASSWORD = Encrypt(HexadecimalEncoding.FromHexString(resRow.DBPASSWORD.ToString()), "ENCRYPTION_KEY_PLACEHOLDER");
                    _SERVER = resRow.SERVERNAME;
                    _DATABASE = resRow.DATABASENAME;
                    // The string is built by interpolation rather than SqlConnectionStringBuilder,
                    // with TrustServerCertificate on and Encrypt off.
                    return $"server={_SERVER};user id={_USER}; password={_PASSWORD};initial catalog={_DATABASE};TrustServerCertificate = true;Encrypt = false";
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            };

        }
        public string getOfflineConnectionString()
        {
            string _MASTER_CON = getMasterDbConnectionString();
            _MAINDB_CON = _MASTER_CON;


            return _MASTER_CON;

        }
        public string getMasterDbConnectionString()
        {

            try
            {
                // When the file is absent the method returns this message text in place of a
                // connection string, so a caller that passes the result to SqlConnection gets the
                // text as its connection string.
                if (File.Exists(Path.Combine(AppPath, "DbConnection.txt")))
                {
                    using (StreamReader r = File.OpenText(Path.Combine(AppPath, "DbConnection.txt")))
                    {
                        string json = r.ReadToEnd();

                        JObject _con_obj = JsonConvert.DeserializeObject<JObject>(json);
                        var _con = new SqlConnectionStringBuilder();
                        // A missing JSON key gives a null token whose ToString throws, and the
                        // catch rethrows it. Company values stored earlier are replaced here by
                        // the master ones.
                        _USER = _con_obj["USER"].ToString();
                        _PASSWORD = Encrypt(_con_obj["PASSWORD"].ToString().FromHexString(), "ENCRYPTION_KEY_PLACEHOLDER");
                        _DATABASE = _con_obj["DATABASE"].ToString();
                        _SERVER = _con_obj["SERVER"].ToString();
                        _ORDERSYNCURL = _con_obj["ORDERSYNCAPIURL"].ToString();
                        _con.UserID = _USER;
                        _con.Password = _PASSWORD;
                        _con.InitialCatalog = _DATABASE;
                        _con.DataSource = _SERVER;
                        _con.Encrypt = false;
                        return (_con.ConnectionString);
                    }
                }
                else
                    return ("DbConnection File not Found");
            }
            catch (Exception ex)
            {
                throw ex ;
            }
        }
        public bool GetDbConnectionInfo()
        {
            // The file is read only while DATABASE or SERVER is empty. Once any loader has set
            // them this returns true without reading, so TERMINAL and DIVISION stay unset unless
            // this method ran first.
            if (string.IsNullOrEmpty(DATABASE) || string.IsNullOrEmpty(SERVER))
            {
                try
                {
                    if (System.IO.File.Exists(System.IO.Path.Combine(AppPath, "DbConnection.txt")))
                    {
                        using (System.IO.StreamReader r = System.IO.File.OpenText(System.IO.Path.Combine(AppPath, "DbConnection.txt"))) 
                        {
                          
                            string json = r.ReadToEnd();
                            JObject _con_obj = JsonConvert.DeserializeObject<JObject>(json);

                            _USER = _con_obj["USER"].ToString();
                            // Unlike the other loaders, the password is kept in its raw file form
                            // here.
                            _PASSWORD = _con_obj["PASSWORD"].ToString();
                            _SERVER = _con_obj["SERVER"].ToString();
                            _DATABASE = _con_obj["DATABASE"].ToString();
                            _TERMINAL = _con_obj["TERMINAL"].ToString();
                            _DIVISION = _con_obj["DIVISION"].ToString();
                        }

                        return true;
                    }
                    else
                    {
                        Error = "DbConnection File not Found";
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                    return false;
                }

            }
            else
            {
                return true;
            }

        }
        public FunctionResponse GetDbConnectionInfoForMasterDB()
        {
            try
            {
                if (System.IO.File.Exists(System.IO.Path.Combine(AppPath, "DbConnection.txt")))
                {
                    using (System.IO.StreamReader r = System.IO.File.OpenText(System.IO.Path.Combine(AppPath, "DbConnection.txt")))
                    {

                        string json = r.ReadToEnd();
                        JObject _con_obj = JsonConvert.DeserializeObject<JObject>(json);

                        var _con = new SqlConnectionStringBuilder();
                        _con.UserID = _con_obj["USER"].ToString();
                        _con.Password = Encrypt(_con_obj["PASSWORD"].ToString().FromHexString(), "ENCRYPTION_KEY_PLACEHOLDER");
                        _con.InitialCatalog = _con_obj["DATABASE"].ToString();
                        _con.DataSource = _con_obj["SERVER"].ToString();
                        // Builds the master string without touching the shared fields, and reports
                        // failure through status and result instead of throwing.
                        return new FunctionResponse() { status = "ok", result = _con.ConnectionString };
                    }

                    
                }
                else
                {
                    return new FunctionResponse() { status = "error", result = "DbConnection File not Found" };
                }
            }
            catch (Exception ex)
            {
               
                return new FunctionResponse() { status = "error", result = ex.Message };
            }
        }

        public string Encrypt(string txtValue, string Key = "ENCRYPTION_KEY_PLACEHOLDER")
        {
            try
            {
                var i = 0;
                string CharValue;
                var zStr = "";
                var iKeyChar = 1;
                var sKey = "";

                for (i = 1; i <= Convert.ToInt32(txtValue.Length); i++)
                {
                    CharValue = txtValue.Substring(i - 1, 1);
                    // The character at 1-based position i is XORed with the key character at index
                    // i % Key.Length. With a 5-character key, the first character uses Key[1] and
                    // the fifth uses Key[0]. XOR is its own inverse, so running the output through
                    // again restores the input.
                    iKeyChar = i % Key.Length;
                    sKey = Key.Substring(iKeyChar);
                    // ASCII encoding turns any non-ASCII character into '?' (63) before the XOR,
                    // so such characters do not round-trip.
                    var i1 = Encoding.ASCII.GetBytes(CharValue)[0];
                    var i2 = Encoding.ASCII.GetBytes(sKey)[0];
                    var i3 = i1 ^ i2;
                    zStr = zStr + Convert.ToChar(i3);

                }
                return zStr;
            }
            catch(Exception )
            {
                // Any exception, such as a null txtValue, yields this fixed text instead of a
                // result.
                return "erro";
            }
           
        }

        public string GetCurrentCompanyIdFromDomain()
        {
            // In the development environment every request maps to company id "localhost".
            if (env.IsDevelopment())
            {
                return "localhost";
            }
            else
            {
                string _subdomain = "localhost";
                try
                {
                    
                    // The company comes from the Referer header, not the request host. An empty
                    // header, a missing HttpContext or an unparsable URL all fall back to
                    // "localhost".
                    var hostUrl = _httpContextAccessor.HttpContext.Request.Headers["Referer"].ToString();
                    if (String.IsNullOrEmpty(hostUrl))
                        return _subdomain;

                    Uri myUri = new Uri(hostUrl);
                    string[] fields = myUri.Host.Split('.');
                    if (!fields.ToList().Any())
                        return _subdomain;
                    if (fields.Length == 1 && fields[0].ToLower().Equals("localhost"))
                        return _subdomain;
                    _subdomain = fields.Length > 1 && fields[0].ToLower().Equals("www") ? fields[1] : fields[0];
                    

                }
                catch (Exception ex)
                {
                    return _subdomain;
                }
                return _subdomain;

            }

        }


        public void UpdateQueryFiles(string folderPath)
        {
            string connstr = "";
            int _ENABLEOFFLINESALE = 1;
            string _MASTER_CON = getMasterDbConnectionString();

            using (SqlConnection connection = new SqlConnection(_MASTER_CON))
            {
                // ISNULL maps a NULL flag to 0, so only a stored 1 sends the scripts to the master
                // database. Any other value uses the company database chosen from the Referer.
                _ENABLEOFFLINESALE = connection.ExecuteScalar<int>("SELECT ISNULL(ENABLEOFFLINESALE,0) FROM SETTING");
            }

            if (_ENABLEOFFLINESALE == 1)
            {
                connstr = _MASTER_CON;
            }
            else
            {
                connstr =getDomainConnectionString();
            }
            string DirPath = AppPath;
            string wwwrootPath = Path.Combine(DirPath, "wwwroot");
            string queryFolderPath = Path.Combine(wwwrootPath, folderPath);
            // Only .sql files directly inside the folder are taken, in the order
            // Directory.GetFiles returns them. The code does not sort them, so file names alone do
            // not fix the run order.
            string[] queryFiles = Directory.GetFiles(queryFolderPath, "*.sql");
            using (SqlConnection connection = new SqlConnection(connstr))
            {
                connection.Open();

                foreach (string file in queryFiles)
                {
                    string sqlScript = System.IO.File.ReadAllText(file);
                    // Each file runs as one command with no surrounding transaction. If one fails,
                    // the exception leaves the loop and the files already run stay applied.
                    connection.Execute(sqlScript);
                }

                connection.Close();
            }

        }
        public string UpdateNewQuery()
        {
            try
            {
                string folderPath = @"Query";
                // A failure comes back as the exception message instead of "ok", so callers have
                // to compare the returned text.
                UpdateQueryFiles(folderPath);
                return "ok";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        public void UpdateHistoryQuery()
        {
            try
            {
                string folderPath = @"QueryHistory";

                // Unlike UpdateNewQuery, errors propagate to the caller.
                UpdateQueryFiles(folderPath);

            }
            catch (Exception)
            {
                throw;
            }
        }
        public string getCentralConnectionString()
        {
            string _MASTER_CON = getMasterDbConnectionString();
            string _COMPANYID = GetCurrentCompanyIdFromDomain();
            _MAINDB_CON = _MASTER_CON;
            using (SqlConnection connection = new SqlConnection(_MAINDB_CON))
            {
                try
                {
                    // Same lookup as getDomainConnectionString but for the fixed company id
                    // CENTRAL, and it overwrites the same shared fields.
                    string q = "SELECT TOP (1) * FROM [dbo].[COMPANY_DATABASE_INFO] WHERE COMPANYID='CENTRAL'";
                    var resRow = connection.QueryFirstOrDefault(q);
                    _USER = resRow.DBUSER;
                    _PASSWORD = Encrypt(HexadecimalEncoding.FromHexString(resRow.DBPASSWORD.ToString()), "ENCRYPTION_KEY_PLACEHOLDER");
                    _SERVER = resRow.SERVERNAME;
                    _DATABASE = resRow.DATABASENAME;
                    return $"server={_SERVER};user id={_USER}; password={_PASSWORD};initial catalog={_DATABASE};TrustServerCertificate = true;Encrypt = false";
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            };

        }

    }

}
