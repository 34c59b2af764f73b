/*
 * Flat record of fifty-seven private fields plus the auto-property ValidateSchemeID. Each field is
 * exposed through a property whose getter returns it and whose setter stores the value unchanged.
 * No member derives one value from another, so counts, dates and flags stay exactly as the caller
 * sets them. Unset value types read 0 or DateTime.MinValue and unset strings and PHOTO read null,
 * while WAD is the only date that can hold null.
 */
using System;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections.Concurrent;
namespace ERPServer.Models
{
    public class TMember
    {
        private string _MEMID;
        private string _FNAME;
        private string _MNAME;
        private string _LNAME;
        /// <summary>
        /// _DOB is a plain DateTime and _WAD a nullable one, so a missing DOB reads as
        /// DateTime.MinValue while a missing WAD reads as null.
        /// </summary>
        private DateTime _DOB;
        private DateTime? _WAD;
        private string _OCP;
        private string _OFFICE;
        private string _DEG;
        /// <summary>
        /// The five int counts and _TOTAL are separate fields: setting MALE to 2 and FEMALE to 3
        /// leaves TOTAL at whatever was last stored, or 0 if it was never set.
        /// </summary>
        private int _MALE;
        private int _FEMALE;
        private int _BOY;
        private int _GIRL;
        private int _BABY;
        private int _TOTAL;
        private string _T_NP;
        private string _T_TOLE;
        private string _T_STREET;
        private string _T_HOUSE;
        /// <summary>
        /// _T_WARD and _P_WARD are ints while the other parts of the T_ and P_ groups are strings,
        /// so a ward reads 0 when unset.
        /// </summary>
        private int _T_WARD;
        private string _P_NP;
        private string _P_TOLE;
        private string _P_STREET;
        private string _P_HOUSE;
        private int _P_WARD;
        private string _TEL_O;
        private string _TEL_R;
        private string _MOBILE;
        private string _EMAIL;
        private int _SALESMANID;
        private string _REFERENCEBY;
        private DateTime _REG_DATE;
        /// <summary>
        /// _DURATION is decimal and _VALIDITY is a separate DateTime. VALIDITY is not computed from
        /// REG_DATE and DURATION, so each must be set on its own.
        /// </summary>
        private decimal _DURATION;
        private DateTime _VALIDITY;
        private string _SCHEMEID;
        private string _FAX;
        private string _POBOX;
        /// <summary>
        /// _ISPOLICY, _ACTIVATE and _HASDEBITCARD are bytes, not bools, so values other than 0 and
        /// 1 are accepted.
        /// </summary>
        private byte _ISPOLICY;
        private string _POLICYNO;
        private byte _ACTIVATE;
        private DateTime _EDATE;
        private string _BARCODE;
        /// <summary>
        /// _PHOTO holds an array reference, and the getter hands back that same array, so changing
        /// its bytes changes this object's PHOTO.
        /// </summary>
        private byte[] _PHOTO;
        private string _CNO;
        private string _CSERIAL;
        /// <summary>
        /// _CDAMNT and _CCAMNT are strings, so amounts here keep their text form and this class
        /// does not parse or add them.
        /// </summary>
        private string _CDAMNT;
        private string _CCAMNT;
        private byte _HASDEBITCARD;
        private string _CORDER;
        /// <summary>
        /// _SCOUNT is decimal, so a fractional value like 2.5 is stored exactly.
        /// </summary>
        private decimal _SCOUNT;
        private string _PANNo;
        private string _AREA;
        private string _AGENT;
        private string _ACCOUNT;
        private string _PARTYTYPE;
        /// <summary>
        /// _LONGITUDE and _LATITUDE are strings, and no numeric range is checked here.
        /// </summary>
        private string _LONGITUDE;
        private string _LATITUDE;

        /// <summary>
        /// The MEMID setter stores the value as given, with no trimming or empty check, like every
        /// other setter in this class.
        /// </summary>
        public string MEMID
        {
            get
            {
                return _MEMID;
            }
            set
            {
                _MEMID = value;
            }
        }
        public string FNAME
        {
            get
            {
                return _FNAME;
            }
            set
            {
                _FNAME = value;
            }
        }
        public string MNAME
        {
            get
            {
                return _MNAME;
            }
            set
            {
                _MNAME = value;
            }
        }
        public string LNAME
        {
            get
            {
                return _LNAME;
            }
            set
            {
                _LNAME = value;
            }
        }
        /// <summary>
        /// DOB returns _DOB, which is DateTime.MinValue until set.
        /// </summary>
        public DateTime DOB
        {
            get
            {
                return _DOB;
            }
            set
            {
                _DOB = value;
            }
        }
        /// <summary>
        /// WAD is the only nullable date, so callers must handle null before using its value.
        /// </summary>
        public DateTime? WAD
        {
            get
            {
                return _WAD;
            }
            set
            {
                _WAD = value;
            }
        }
        public string OCP
        {
            get
            {
                return _OCP;
            }
            set
            {
                _OCP = value;
            }
        }
        public string OFFICE
        {
            get
            {
                return _OFFICE;
            }
            set
            {
                _OFFICE = value;
            }
        }
        public string DEG
        {
            get
            {
                return _DEG;
            }
            set
            {
                _DEG = value;
            }
        }
        /// <summary>
        /// MALE and the other counts accept negative values, since the int setter has no range
        /// check.
        /// </summary>
        public int MALE
        {
            get
            {
                return _MALE;
            }
            set
            {
                _MALE = value;
            }
        }
        public int FEMALE
        {
            get
            {
                return _FEMALE;
            }
            set
            {
                _FEMALE = value;
            }
        }
        public int BOY
        {
            get
            {
                return _BOY;
            }
            set
            {
                _BOY = value;
            }
        }
        public int GIRL
        {
            get
            {
                return _GIRL;
            }
            set
            {
                _GIRL = value;
            }
        }
        public int BABY
        {
            get
            {
                return _BABY;
            }
            set
            {
                _BABY = value;
            }
        }
        /// <summary>
        /// TOTAL returns only the stored _TOTAL; it is not the sum of MALE, FEMALE, BOY, GIRL and
        /// BABY unless the caller sets it that way.
        /// </summary>
        public int TOTAL
        {
            get
            {
                return _TOTAL;
            }
            set
            {
                _TOTAL = value;
            }
        }
        public string T_NP
        {
            get
            {
                return _T_NP;
            }
            set
            {
                _T_NP = value;
            }
        }
        public string T_TOLE
        {
            get
            {
                return _T_TOLE;
            }
            set
            {
                _T_TOLE = value;
            }
        }
        public string T_STREET
        {
            get
            {
                return _T_STREET;
            }
            set
            {
                _T_STREET = value;
            }
        }
        public string T_HOUSE
        {
            get
            {
                return _T_HOUSE;
            }
            set
            {
                _T_HOUSE = value;
            }
        }
        /// <summary>
        /// T_WARD defaults to 0, so a stored 0 cannot be told apart from an unset ward.
        /// </summary>
        public int T_WARD
        {
            get
            {
                return _T_WARD;
            }
            set
            {
                _T_WARD = value;
            }
        }
        public string P_NP
        {
            get
            {
                return _P_NP;
            }
            set
            {
                _P_NP = value;
            }
        }
        public string P_TOLE
        {
            get
            {
                return _P_TOLE;
            }
            set
            {
                _P_TOLE = value;
            }
        }
        public string P_STREET
        {
            get
            {
                return _P_STREET;
            }
            set
            {
                _P_STREET = value;
            }
        }
        public string P_HOUSE
        {
            get
            {
                return _P_HOUSE;
            }
            set
            {
                _P_HOUSE = value;
            }
        }
        /// <summary>
        /// P_WARD mirrors T_WARD: an int that reads 0 until set.
        /// </summary>
        public int P_WARD
        {
            get
            {
                return _P_WARD;
            }
            set
            {
                _P_WARD = value;
            }
        }
        public string TEL_O
        {
            get
            {
                return _TEL_O;
            }
            set
            {
                _TEL_O = value;
            }
        }
        public string TEL_R
        {
            get
            {
                return _TEL_R;
            }
            set
            {
                _TEL_R = value;
            }
        }
        public string MOBILE
        {
            get
            {
                return _MOBILE;
            }
            set
            {
                _MOBILE = value;
            }
        }
        public string EMAIL
        {
            get
            {
                return _EMAIL;
            }
            set
            {
                _EMAIL = value;
            }
        }
        /// <summary>
        /// SALESMANID is an int, so an unset value reads 0.
        /// </summary>
        public int SALESMANID
        {
            get
            {
                return _SALESMANID;
            }
            set
            {
                _SALESMANID = value;
            }
        }
        public string REFERENCEBY
        {
            get
            {
                return _REFERENCEBY;
            }
            set
            {
                _REFERENCEBY = value;
            }
        }
        /// <summary>
        /// REG_DATE is non-nullable and reads DateTime.MinValue when never set.
        /// </summary>
        public DateTime REG_DATE
        {
            get
            {
                return _REG_DATE;
            }
            set
            {
                _REG_DATE = value;
            }
        }
        /// <summary>
        /// DURATION is decimal, so a value like 1.5 keeps its fraction exactly.
        /// </summary>
        public decimal DURATION
        {
            get
            {
                return _DURATION;
            }
            set
            {
                _DURATION = value;
            }
        }
        /// <summary>
        /// VALIDITY is returned as stored, and changing REG_DATE or DURATION does not move it.
        /// </summary>
        public DateTime VALIDITY
        {
            get
            {
                return _VALIDITY;
            }
            set
            {
                _VALIDITY = value;
            }
        }
        public string SCHEMEID
        {
            get
            {
                return _SCHEMEID;
            }
            set
            {
                _SCHEMEID = value;
            }
        }
        public string FAX
        {
            get
            {
                return _FAX;
            }
            set
            {
                _FAX = value;
            }
        }
        public string POBOX
        {
            get
            {
                return _POBOX;
            }
            set
            {
                _POBOX = value;
            }
        }
        /// <summary>
        /// ISPOLICY accepts any byte from 0 to 255. Assigning an int needs a cast, and (byte)256
        /// wraps to 0 in an unchecked context.
        /// </summary>
        public byte ISPOLICY
        {
            get
            {
                return _ISPOLICY;
            }
            set
            {
                _ISPOLICY = value;
            }
        }
        public string POLICYNO
        {
            get
            {
                return _POLICYNO;
            }
            set
            {
                _POLICYNO = value;
            }
        }
        /// <summary>
        /// ACTIVATE is a byte like ISPOLICY and defaults to 0.
        /// </summary>
        public byte ACTIVATE
        {
            get
            {
                return _ACTIVATE;
            }
            set
            {
                _ACTIVATE = value;
            }
        }
        /// <summary>
        /// EDATE is a plain DateTime and reads DateTime.MinValue until set.
        /// </summary>
        public DateTime EDATE
        {
            get
            {
                return _EDATE;
            }
            set
            {
                _EDATE = value;
            }
        }
        public string BARCODE
        {
            get
            {
                return _BARCODE;
            }
            set
            {
                _BARCODE = value;
            }
        }
        /// <summary>
        /// The PHOTO setter keeps the caller's array itself, so later edits to that array show up
        /// here, and assigning null clears it.
        /// </summary>
        public byte[] PHOTO
        {
            get
            {
                return _PHOTO;
            }
            set
            {
                _PHOTO = value;
            }
        }
        public string CNO
        {
            get
            {
                return _CNO;
            }
            set
            {
                _CNO = value;
            }
        }
        public string CSERIAL
        {
            get
            {
                return _CSERIAL;
            }
            set
            {
                _CSERIAL = value;
            }
        }
        public string CDAMNT
        {
            get
            {
                return _CDAMNT;
            }
            set
            {
                _CDAMNT = value;
            }
        }
        public string CCAMNT
        {
            get
            {
                return _CCAMNT;
            }
            set
            {
                _CCAMNT = value;
            }
        }
        /// <summary>
        /// HASDEBITCARD is a byte flag with a default of 0.
        /// </summary>
        public byte HASDEBITCARD
        {
            get
            {
                return _HASDEBITCARD;
            }
            set
            {
                _HASDEBITCARD = value;
            }
        }
        public string CORDER
        {
            get
            {
                return _CORDER;
            }
            set
            {
                _CORDER = value;
            }
        }
        /// <summary>
        /// SCOUNT returns the decimal as stored, with no rounding.
        /// </summary>
        public decimal SCOUNT
        {
            get
            {
                return _SCOUNT;
            }
            set
            {
                _SCOUNT = value;
            }
        }

        public string PANNo
        {
            get
            {
                return _PANNo;
            }
            set
            {
                _PANNo = value;
            }
        }

        public string AREA
        {
            get
            {
                return _AREA;
            }
            set
            {
                _AREA = value;
            }
        }
        public string AGENT
        {
            get
            {
                return _AGENT;
            }
            set
            {
                _AGENT = value;
            }
        }
        public string ACCOUNT
        {
            get
            {
                return _ACCOUNT;
            }
            set
            {
                _ACCOUNT = value;
            }
        }
        public string PARTYTYPE
        {
            get
            {
                return _PARTYTYPE;
            }
            set
            {
                _PARTYTYPE = value;
            }
        }

        /// <summary>
        /// ValidateSchemeID is an auto-property with no private field above and no check against
        /// SCHEMEID; setting it stores a string and nothing more.
        /// </summary>
        public string ValidateSchemeID { get; set; }
        /// <summary>
        /// LONGITUDE and LATITUDE are strings, so "85.3" and "85.30" are different values here.
        /// </summary>
        public string LONGITUDE
        {
            get
            {
                return _LONGITUDE;
            }
            set
            {
                _LONGITUDE = value;
            }
        }

        public string LATITUDE
        {
            get
            {
                return _LATITUDE;
            }
            set
            {
                _LATITUDE = value;
            }
        }

    }
}
