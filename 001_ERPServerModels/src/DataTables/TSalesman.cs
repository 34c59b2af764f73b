/*
 * Carries one salesman record through properties that each read and write a private backing field
 * without validation. DOB is a string, so no date format is enforced.
 */
namespace ERPServer.Models.DataTables
{
	public class TSalesman
    {
        public TSalesman()
		{
		}
        private string _NAME;
		private string _DOB;
		private string _ADDRESS;
		private string _TELNO;
		private string _MOBILE;
		private string _EMAIL;
		/// <summary>
		/// Int id that reads as 0 until it is assigned.
		/// </summary>
		private int _SALESMANID;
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
		public string DOB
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
		public string ADDRESS
		{
		get
		{
				return _ADDRESS;
		}
		set
		{
				_ADDRESS = value;
		}
}
		public string TELNO
		{
		get
		{
				return _TELNO;
		}
		set
		{
				_TELNO = value;
		}
}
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
}
}
