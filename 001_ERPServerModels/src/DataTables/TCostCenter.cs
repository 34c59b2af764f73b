/*
 * Carries one cost-center record, a name, division, parent, type and integer id, where each
 * property reads and writes its own private backing field with no checks.
 */
namespace ERPServer.Models.DataTables
{
    public class TCostCenter
    {
        public TCostCenter()
		{
		}
        private string _CostCenterName;
		private string _DIVISION;
		private string _PARENT;
		private string _TYPE;
		/// <summary>
		/// Int, so an id that was never assigned reads as 0.
		/// </summary>
		private int _CostCenterID;
        public string CostCenterName
		{
		get
		{
				return _CostCenterName;
		}
		set
		{
				_CostCenterName = value;
		}
}
		public string DIVISION
		{
		get
		{
				return _DIVISION;
		}
		set
		{
				_DIVISION = value;
		}
}
		public string PARENT
		{
		get
		{
				return _PARENT;
		}
		set
		{
				_PARENT = value;
		}
}
		public string TYPE
		{
		get
		{
				return _TYPE;
		}
		set
		{
				_TYPE = value;
		}
}
		public int CostCenterID
		{
		get
		{
				return _CostCenterID;
		}
		set
		{
				_CostCenterID = value;
		}
}
    }
}
