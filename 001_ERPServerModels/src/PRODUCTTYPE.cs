/*
 * Stores a name and two small numeric codes through pass-through properties over private fields.
 */
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections.Concurrent;
namespace ERPServer.Models
{
    public class ProductType
    {
        private string _PTYPENAME;
        private short _NATURETYPE;
        private byte _PTYPEID;

        /// <summary>
        /// PTYPEID is a byte, 0 to 255. An int needs an explicit cast, which wraps in an unchecked
        /// context, so (byte)256 stores 0.
        /// </summary>
        public byte PTYPEID
        {
            get
            {
                return _PTYPEID;
            }
            set
            {
                _PTYPEID = value;
            }
        }
        /// <summary>
        /// NATURETYPE is a short, so it ranges from -32768 to 32767.
        /// </summary>
        public short NATURETYPE
        {
            get
            {
                return _NATURETYPE;
            }
            set
            {
                _NATURETYPE = value;
            }
        }
        public string PTYPENAME
        {
            get
            {
                return _PTYPENAME;
            }
            set
            {
                _PTYPENAME = value;
            }
        }


    }
}
