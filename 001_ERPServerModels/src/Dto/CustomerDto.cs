/*
 * Models a member customer and the records nested under it: an address block, a location, a
 * purchase history with line items, a points summary and a membership record. MemberCustomer
 * aggregates these as properties, and Purchase in turn holds a List of PurchaseDetails. A separate
 * companies class lists its contacts, and CustomerEditLogs holds a date, memid, mobile, time and
 * user. Every class here only holds data.
 */
using System;
using System.Collections.Generic;

namespace ERPServer.Models.Dto
{
    public class MemberCustomer
    {
        public string id { get; set; }
        public string guid { get; set; }
        public string companyid { get; set; }
        public string memid { get; set; }
        public string fname { get; set; }
        public string lname { get; set; }
        public string uname { get; set; }
        public string email { get; set; }
        public string pwd { get; set; }
        public string mob { get; set; }
        public string oldmob { get; set; }
        public string phone { get; set; }
        public string sex { get; set; }
        public string agegroup { get; set; }
        public string scheme { get; set; }
        /// <summary>
        /// The address exists twice, structured in add and as free text in address. Nothing in this
        /// class keeps the two in step.
        /// </summary>
        public addredd_detail add { get; set; }
        public string PANNO { get; set; }
        public string address { get; set; }
        public Location_Detail location { get; set; }
        public string org { get; set; }
        public string post { get; set; }
        public string fcmid { get; set; }
        /// <summary>
        /// dob, aniversary and registerDate are nullable, so an unknown date stays null. edate is a
        /// plain DateTime and reads as DateTime.MinValue when unset.
        /// </summary>
        public DateTime? dob { get; set; }
        public DateTime? aniversary { get; set; }
        public DateTime edate { get; set; }
        public DateTime? registerDate { get; set; }

        public List<Purchase> purchaselist { get; set; }

        public Points points { get; set; }

        public Member member { get; set; }

        public int sno { get; set; }
        public string otp { get; set; }
        public string QRCodePath { get; set; }
        /// <summary>
        /// timeStamp is a double rather than a DateTime, and this class does not fix its unit.
        /// </summary>
        public double timeStamp{get;set;}
        /// <summary>
        /// isDiscontinue is stored as a byte rather than a bool, so any value from 0 to 255 fits.
        /// </summary>
        public byte isDiscontinue { get; set; }
        public string pickUpBranchId { get; set; }
        public string pickUpBranchName { get; set; }
        public string mode { get; set; }
    }
    public class addredd_detail
    {
        public string zone { get; set; }
        public string dist { get; set; }
        public string street { get; set; }
        public string tole { get; set; }
        public string hno { get; set; }
    }
    public class Location_Detail
    {
        /// <summary>
        /// log and lat are ints, so any fractional part is lost when a value is cast into them; for
        /// example, (int)27.7 gives 27.
        /// </summary>
        public int log { get; set; }
        public int lat { get; set; }
    }
    /// <summary>
    /// A company with PAN, phone and a List of contact name and mobile pairs. Like the other list
    /// properties here, contacts stays null until it is assigned.
    /// </summary>
    public class companies
    {
        public string id { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public string pan { get; set; }
        public string phone { get; set; }
        public List<company_contact_detail> contacts { get; set; }
    }
    public class company_contact_detail
    {
        public string name { get; set; }
        public string mobile { get; set; }

    }

    /// <summary>
    /// Totals are doubles stored as given. This class computes none of them, either from details or
    /// from each other.
    /// </summary>
    public class Purchase
    {
        public DateTime trndate { get; set; }
        public string trntime { get; set; }
        public string vchrno { get; set; }
        public string div { get; set; }
        public string fiscalid { get; set; }
        public double tot { get; set; }
        public double disc { get; set; }
        public double vat { get; set; }
        public double net { get; set; }
        public double taxable { get; set; }
        public double nonTaxable { get; set; }
        public DateTime eDate { get; set; }
        public List<PurchaseDetails> details { get; set; }
        public string divisionname { get; set; }

    }

    /// <summary>
    /// One purchase line. amount is stored as given, not computed from qty times rate.
    /// </summary>
    public class PurchaseDetails
    {
        public int sno { get; set; }
        public string code { get; set; }
        public string desc { get; set; }
        public string unit { get; set; }
        public double qty { get; set; }
        public double rate { get; set; }
        public double amount { get; set; }
    }
    /// <summary>
    /// Points balance with totals gained, actually gained and deducted, plus a details list and an
    /// eDate.
    /// </summary>
    public class Points
    {
        public double points { get; set; }
        public double totalPointsDeducted { get; set; }
        public double totalPointsGained { get; set; }
        public double totalPointsActualGained { get; set; }
        public List<PointsDetails> details { get; set; }
        public DateTime eDate { get; set; }
    }

    /// <summary>
    /// activatedate and expdate are non-nullable, so an unset value reads as DateTime.MinValue.
    /// </summary>
    public class Member
    {
        public string memid { get; set; }
        public string schemeid { get; set; }
        public DateTime activatedate { get; set; }
        public DateTime expdate { get; set; }
        public string salesman { get; set; }
        public DateTime eDate { get; set; }
    }


    /// <summary>
    /// One log row. The date is a DateTime, while Time is held separately as a string.
    /// </summary>
    public class CustomerEditLogs
    {
        public DateTime Edate { get; set; }
        public string memid { get; set; }
        public string mobile { get; set; }
        public string Time { get; set; }
        public string user { get; set; }
    }
}
