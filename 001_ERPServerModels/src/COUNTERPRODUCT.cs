/*
 * Internal record, visible only inside its own assembly, with four string properties; each reads
 * and writes one private field and is null by default.
 */
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections.Concurrent;
namespace ERPServer.Models
{
    internal class CounterProduct
    {
        private string _COUNTER;
        private string _PRODUCT;
        private string _SN;
        private string _DESCA;

        /// <summary>
        /// Each accessor passes the value through unchanged, so an empty string and null stay
        /// distinct.
        /// </summary>
        public string SN
        {
            get
            {
                return _SN;
            }
            set
            {
                _SN = value;
            }
        }
        public string DESCA
        {
            get
            {
                return _DESCA;
            }
            set
            {
                _DESCA = value;
            }
        }

        public string COUNTER
        {
            get
            {
                return _COUNTER;
            }
            set
            {
                _COUNTER = value;
            }
        }

        public string PRODUCT
        {
            get
            {
                return _PRODUCT;
            }
            set
            {
                _PRODUCT = value;
            }
        }
    }
}
