/*
 * Internal record with an int CATID and a string CNAME, each reading and writing its own private
 * field.
 */
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections.Concurrent;
namespace ERPServer.Models
{
    internal class TCategory
    {
        private int _CATID;
        private string _CNAME;

        /// <summary>
        /// CATID defaults to 0 when never set, so 0 cannot tell an unset id from a stored zero.
        /// </summary>
        public int CATID
        {
            get
            {
                return _CATID;
            }
            set
            {
                _CATID = value;
            }
        }
        public string CNAME
        {
            get
            {
                return _CNAME;
            }
            set
            {
                _CNAME = value;
            }
        }
    }
}
