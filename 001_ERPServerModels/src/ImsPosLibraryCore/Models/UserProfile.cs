using System;
using System.Collections.Generic;
using ERPServer.Models.Dto;

namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// What a user gets at sign-in: the company, the fiscal year, the division and warehouse, and
    /// the menu rights.
    /// </summary>
    public class UserProfile
    {
        public string username { get; set; }
        public int isOffline { get; set; }
        public string userWarehouse { get; set; }
        public string userDivision { get; set; }
        public string divisionName { get; set; }
        public string SalesHierarchyName { get; set; }
        public CompanyInfo CompanyInfo { get; set; }
        public phiscalYearInfo PhiscalYearInfo { get; set; }
        public List<MenuRight> menuRights { get; set; }
    }

    /// <summary>
    /// The company row, with the fiscal year (PhiscalID, FBDATE to FEDATE) and the division
    /// (INITIAL) the user works in.
    /// </summary>
    public class CompanyInfo : Company
    {
        public string ORG_TYPE { get; set; }
        public string INITIAL { get; set; }
        public string PhiscalID { get; set; }
        public DateTime FBDATE { get; set; }
        public DateTime FEDATE { get; set; }
    }

    /// <summary>
    /// The company's name, id, address and phone, as a voucher mail names the sender.
    /// </summary>
    public class Company
    {
        public string COMPANYID { get; set; }
        public string NAME { get; set; }
        public string ADDRESS { get; set; }
        public string TELA { get; set; }
    }

    /// <summary>
    /// One menu entry and what the user may do there.
    /// </summary>
    public class MenuRight
    {
        public string menuCode { get; set; }
        public string right { get; set; }
        public int value { get; set; }
    }

    /// <summary>
    /// A user as USERPROFILES keeps it: the password, the role whose rights the user has, and
    /// the division and warehouse the user signs in to.
    /// </summary>
    public class Userprofile
    {
        public string username { get; set; }
        public string password { get; set; }
        public string role { get; set; }
        public string division { get; set; }
        public string warehouse { get; set; }
        public string SalesHierarchyName { get; set; }
    }
}
