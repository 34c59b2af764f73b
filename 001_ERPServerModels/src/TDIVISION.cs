/*
 * Holds a record of eleven string fields, a byte MAIN and an int RATEGROUPID. Each is exposed
 * through a property that reads and writes its own private field with no checks, so the object
 * keeps exactly what callers assign.
 */
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections.Concurrent;
namespace ERPServer.Models
{
    public class TDivision
    {
        private string _INITIAL;
        private string _NAME;
        private string _REMARKS;
        /// <summary>
        /// MAIN is a byte rather than a bool, so it can hold 0 to 255 and defaults to 0.
        /// </summary>
        private byte _MAIN;
        private string _COMNAME;
        private string _COMADD;
        private string _COMID;
        private string _ACID;
        private string _ID;
        private string _MSG1;
        private string _MSG2;
        private string _MSG3;
        private int _RATEGROUPID;

        /// <summary>
        /// Setters store the value as given, so leading spaces, empty strings and null all pass
        /// through unchanged.
        /// </summary>
        public string INITIAL
        {
            get
            {
                return _INITIAL;
            }
            set
            {
                _INITIAL = value;
            }
        }
        public string NAME
        {
            get
            {
                return _NAME;
            }
            set
            {
                _NAME = value;
            }
        }
        public string REMARKS
        {
            get
            {
                return _REMARKS;
            }
            set
            {
                _REMARKS = value;
            }
        }
        public byte MAIN
        {
            get
            {
                return _MAIN;
            }
            set
            {
                _MAIN = value;
            }
        }
        public string COMNAME
        {
            get
            {
                return _COMNAME;
            }
            set
            {
                _COMNAME = value;
            }
        }
        public string COMADD
        {
            get
            {
                return _COMADD;
            }
            set
            {
                _COMADD = value;
            }
        }
        /// <summary>
        /// COMID and ID are separate string fields, and nothing here ties one to the other.
        /// </summary>
        public string COMID
        {
            get
            {
                return _COMID;
            }
            set
            {
                _COMID = value;
            }
        }

        public string ACID
        {
            get
            {
                return _ACID;
            }
            set
            {
                _ACID = value;
            }
        }
        public string ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }
        /// <summary>
        /// MSG1, MSG2 and MSG3 are three independent text slots, and this class puts no length
        /// limit on them.
        /// </summary>
        public string MSG1
        {
            get
            {
                return _MSG1;
            }
            set
            {
                _MSG1 = value;
            }
        }
        public string MSG2
        {
            get
            {
                return _MSG2;
            }
            set
            {
                _MSG2 = value;
            }
        }
        public string MSG3
        {
            get
            {
                return _MSG3;
            }
            set
            {
                _MSG3 = value;
            }
        }
        /// <summary>
        /// RATEGROUPID is an int, 0 until set, stored without range checks.
        /// </summary>
        public int RATEGROUPID
        {
            get
            {
                return _RATEGROUPID;
            }
            set
            {
                _RATEGROUPID = value;
            }
        }
    }
}
