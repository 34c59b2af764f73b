/*
 * Builds a fixed report menu tree and declares the data shapes used for configurable reports, role
 * menus and schemes. InitializerReportMenus fills ReportMenus_DataList with entries whose parent
 * names another entry's name, or root, so the flat list encodes a tree. ReportMaster_J stores a
 * report's query, grid, drill, parameter mapping and controls as strings. Separate classes model
 * single query parameters, grid columns, drill targets and dialog controls. Role and Action form a
 * checkable menu tree, and the scheme classes share SCHEMENO as the key that ties detail rows to a
 * SCHEME_MASTER.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Http;

namespace ERPServer.Models
{
    public partial class ReportMenus_ReportMaster_J_Data
    {
        /// <summary>
        /// This field stays null until InitializerReportMenus runs. Each call replaces it with a
        /// new collection, so earlier entries are discarded rather than duplicated.
        /// </summary>
        public ObservableCollection<ReportMenus> ReportMenus_DataList;
        /// <summary>
        /// Each call rebuilds the list in a fixed order: the five top-level groups under root
        /// first, then their children. The tree exists only through parent strings that match
        /// another entry's name. No check confirms that a parent exists or that names are unique.
        /// </summary>
        public void InitializerReportMenus()
        {
            ReportMenus_DataList = new ObservableCollection<ReportMenus>();

            // Entries with an empty reportName are groups, and every leaf below repeats its name
            // as reportName. inventoryReport gets no children here, so it stays an empty branch.
            ReportMenus_DataList.Add(new ReportMenus() { name = "finance", title = "Financial Report", reportName = "", parent = "root", isVisible = 1 });
            ReportMenus_DataList.Add(new ReportMenus() { name = "inventoryReport", title = "Inventory Report", reportName = "", parent = "root", isVisible = 1 });
            ReportMenus_DataList.Add(new ReportMenus() { name = "purchaseReport", title = "Purchase Report", reportName = "", parent = "root", isVisible = 1 });
            ReportMenus_DataList.Add(new ReportMenus() { name = "salesReport", title = "Sales Report", reportName = "", parent = "root", isVisible = 1 });
            ReportMenus_DataList.Add(new ReportMenus() { name = "misReport", title = "MIS Report", reportName = "", parent = "root", isVisible = 1 });

            //Group Ledger strated
            ReportMenus_DataList.Add(new ReportMenus() { name = "groupreport", title = "Group Ledger", reportName = "", parent = "finance", isVisible = 1 });
            // These two reports sit under groupreport, which sits under finance, giving root >
            // finance > groupreport > ledgergroup.
            ReportMenus_DataList.Add(new ReportMenus() { name = "ledgergroup", title = "Account Group Report", reportName = "ledgergroup", parent = "groupreport", isVisible = 1 });
            ReportMenus_DataList.Add(new ReportMenus() { name = "partygroup", title = "Party Group Report", reportName = "partygroup", parent = "groupreport", isVisible = 1 });
            //Group Ledger stoped

            ReportMenus_DataList.Add(new ReportMenus() { name = "acledger", title = "Accounts Ledger", reportName = "acledger", parent = "finance", isVisible = 1 });
            // These, like acledger above, attach directly to finance, beside groupreport.
            ReportMenus_DataList.Add(new ReportMenus() { name = "partyLedger", title = "Party Ledger", reportName = "partyLedger", parent = "finance", isVisible = 1 });
            ReportMenus_DataList.Add(new ReportMenus() { name = "debitorsreport", title = "Debitors Report", reportName = "debitorsreport", parent = "finance", isVisible = 1 });
            ReportMenus_DataList.Add(new ReportMenus() { name = "creditorsreport", title = "Creditors Report", reportName = "creditorsreport", parent = "finance", isVisible = 1 });
            ReportMenus_DataList.Add(new ReportMenus() { name = "trialbalance", title = "Trial Balance", reportName = "trialbalance", parent = "finance", isVisible = 1 });

            // Parent strings repeat the group names with their exact casing, such as salesReport
            // and purchaseReport.
            ReportMenus_DataList.Add(new ReportMenus() { name = "abbreviatedsalesreport", title = "Abbreviated Sales Register Report", reportName = "abbreviatedsalesreport", parent = "salesReport", isVisible = 1 });
            ReportMenus_DataList.Add(new ReportMenus() { name = "vatsalesregistery", title = "VAT Sales Register", reportName = "vatsalesregistery", parent = "salesReport", isVisible = 1 });
            ReportMenus_DataList.Add(new ReportMenus() { name = "creditnotesalesregister", title = "Credit Note Sales Register", reportName = "creditnotesalesregister", parent = "salesReport", isVisible = 1 });

            ReportMenus_DataList.Add(new ReportMenus() { name = "purchaseregisterreport", title = "Purchase Register Report", reportName = "purchaseregisterreport", parent = "purchaseReport", isVisible = 1 });
            ReportMenus_DataList.Add(new ReportMenus() { name = "debitnoteregisterreport", title = "Debit Note Register Report", reportName = "debitnoteregisterreport", parent = "purchaseReport", isVisible = 1 });


            // With these two MIS leaves the list holds 5 top-level groups, 1 subgroup and 14
            // reports, 20 entries in all.
            ReportMenus_DataList.Add(new ReportMenus() { name = "annex7", title = "Annex 7 Report", reportName = "annex7", parent = "misReport", isVisible = 1 });
            ReportMenus_DataList.Add(new ReportMenus() { name = "tranactivitylog", title = "Transaction Activity Log Report", reportName = "tranactivitylog", parent = "misReport", isVisible = 1 });
        }
    }
    /// <summary>
    /// One menu entry. isVisible is a byte, and every entry built above sets it to 1.
    /// </summary>
    public class ReportMenus
    {
        public string name { get; set; }
        public string title { get; set; }
        public string reportName { get; set; }
        public string parent { get; set; }
        public byte isVisible { get; set; }
    }
    /// <summary>
    /// Holds a report definition whose query, grid, drill, parameter mapping and controls are plain
    /// strings; this class does not parse them.
    /// </summary>
    public class ReportMaster_J
    {
        public string name { get; set; }
        public string title { get; set; }
        public string reportQuery { get; set; }
        public string reportGrid { get; set; }
        public string reportDrill { get; set; }
        public string procName { get; set; }
        /// <summary>
        /// This string property has the same name as the ProcParamVsReportParam class declared
        /// below, but it is a string, not an instance of that class.
        /// </summary>
        public string ProcParamVsReportParam { get; set; }
        public string controls { get; set; }
    }
    /// <summary>
    /// Pairs a procparam name with a reportparam name.
    /// </summary>
    public class ProcParamVsReportParam
    {
        public string procparam { get; set; }
        public string reportparam { get; set; }
    }
    /// <summary>
    /// Names a target report with a title and a list of DrillParam entries.
    /// </summary>
    public class reportDrill
    {
        public string reportName { get; set; }
        public string title { get; set; }
        public List<DrillParam> reportParam { get; set; }
    }
    /// <summary>
    /// value is typed object, so it can hold a boxed number, a string or null, and readers must
    /// cast it back.
    /// </summary>
    public class DrillParam
    {
        public string param { get; set; }
        public object value { get; set; }
        public string valueFrom { get; set; }

    }
    //dynamic grid for report detail page
    public class reportGrid
    {
        public string title { get; set; }
        public string type { get; set; }
        public string mappingname { get; set; }
        public string width { get; set; }
        /// <summary>
        /// colspan and hidden are bytes, so both are limited to 0 to 255, and hidden is not a bool.
        /// </summary>
        public byte colspan { get; set; }
        public byte hidden { get; set; }
    }

    //dynamic query for sql server stored procedure parameters
    public class reportQuery
    {
        /// <summary>
        /// One stored-procedure parameter, given as a name and an object value that keeps whatever
        /// runtime type it was given.
        /// </summary>
        public string param { get; set; }
        public object value { get; set; }
    }
    /// <summary>
    /// An option control whose current value is a Dic and whose choices are a list of Dic;
    /// defaultValue is a byte.
    /// </summary>
    public class reportOptions
    {
        public string description { get; set; }
        public string type { get; set; }
        public Dic value { get; set; }
        public string mappingname { get; set; }
        public byte defaultValue { get; set; }
        public List<Dic> options { get; set; }
    }
    /// <summary>
    /// A name paired with a byte value, so option values range from 0 to 255.
    /// </summary>
    public class Dic
    {
        public string name { get; set; }
        public byte value { get; set; }
    }
    /// <summary>
    /// Groups the column lists for a grid: a main and an optional header, plus replacement lists.
    /// replacementMainHeader through replacementMainHeader6 are six separate properties, not one
    /// collection.
    /// </summary>
    public class header
    {
        public List<reportGrid> mainHeader { get; set; }
        public List<reportGrid> optionalHeader { get; set; }
        public List<reportGrid> replacementMainHeader { get; set; }
        public List<reportGrid> replacementOptionalHeader { get; set; }

        public List<reportGrid> replacementMainHeader2 { get; set; }
        public List<reportGrid> replacementMainHeader3 { get; set; }
        public List<reportGrid> replacementMainHeader4 { get; set; }
        public List<reportGrid> replacementMainHeader5 { get; set; }
        public List<reportGrid> replacementMainHeader6 { get; set; }
    }
    /// <summary>
    /// A dialog control. defaultValue is object, so its stored type depends on the control, and
    /// reportOptions adds a list of option controls.
    /// </summary>
    public class reportDialog
    {
        public string name { get; set; }
        public string label { get; set; }
        public object defaultValue { get; set; }
        public string type { get; set; }
        public dropDownOption options { get; set; } //only for dropdown
        public string listName { get; set; } //only for list object
        public string column { get; set; }
        public List<reportOptions> reportOptions { get; set; }
    }
    /// <summary>
    /// Despite the leading I, this is a class, not an interface.
    /// </summary>
    public class IControlOption
    {
        public string description { get; set; }
        public object value { get; set; }
        public byte defaultvalue { get; set; }
    }
    /// <summary>
    /// list is a List of object, so the type of each element is left to whoever fills it.
    /// </summary>
    public class dropDownOption
    {
        public string displayname { get; set; }
        public string displayCode { get; set; }
        public string value { get; set; }
        public string singleLedgerOption { get; set; } //ledger or party
        public List<object> list { get; set; }
    }
    /// <summary>
    /// A generic response holding a status string and an object payload of any type.
    /// </summary>
    public class Result
    {
        public string status { get; set; }
        public object result { get; set; }
    }

    /// <summary>
    /// A menu node that nests through CHILDREN and keeps PARENT as a string code. CHECKED and each
    /// Action's CHECKED are booleans.
    /// </summary>
    public class Role
    {
        public string MENUNAME { get; set; }
        public string MENUCODE { get; set; }
        public string PARENT { get; set; }
        public List<Role> CHILDREN { get; set; }
        public bool CHECKED { get; set; }
        public Action[] Actions { get; set; }
    }
    /// <summary>
    /// This class shares its name with System.Action. Inside ERPServer.Models it takes precedence
    /// over the imported System type, which is why Role.Actions is an array of this class. Code in
    /// other namespaces that imports both may need a qualified name.
    /// </summary>
    public class Action
    {
        public string ACTIONNAME { get; set; }
        public bool CHECKED { get; set; }
    }

    /// <summary>
    /// One product's two IMEI strings, COLOR and SIZE, with STOCK as an int.
    /// </summary>
    public class SalesInvoiceProductDetails
    {
        public string IMEI1 { get; set; }
        public string COLOR { get; set; }
        public string SIZE { get; set; }
        public string IMEI2 { get; set; }
        public int STOCK { get; set; }
    }
    /// <summary>
    /// The scheme header, referenced by the detail classes below through SCHEMENO. STATUS,
    /// CLAIMABLE, QPS, COMBI and RETAILERLEVELSCHEME are bools, while PRORATA is a string.
    /// APPROVEDDATE is non-nullable, so an unset value reads as DateTime.MinValue.
    /// </summary>
    public class SCHEME_MASTER
    {
        public string SCHEMENO { get; set; }
        public string SCHEMEDESCRIPTION { get; set; }
        public string TYPE { get; set; }
        public DateTime FROMDATE { get; set; }
        public DateTime TODATE { get; set; }
        public string SCHEMETYPE { get; set; }
        public decimal BUDGET { get; set; }
        public bool CLAIMABLE { get; set; }
        public string PRORATA { get; set; }
        public bool QPS { get; set; }
        public bool COMBI { get; set; }
        public bool RETAILERLEVELSCHEME { get; set; }
        public string BUDGETLEVEL { get; set; }
        public string APPROVEDBY { get; set; }
        public DateTime APPROVEDDATE { get; set; }
        public string PCL { get; set; }
        public bool STATUS { get; set; }
        public string CreateBy { get; set; }
        public string UpdatedBy { get; set; }
    }
    /// <summary>
    /// One tier of a scheme's discount: UPTOQTY with its type, and a decimal VALUE.
    /// </summary>
    public class SCHEME_DISCOUNT_RANGE
    {
        public string SCHEMENO { get; set; }
        public decimal UPTOQTY { get; set; }
        public string UPTOQTYTYPE { get; set; }
        public string SCHEMETYPE { get; set; }
        public decimal VALUE { get; set; }
    }
    /// <summary>
    /// A per-area row of a scheme with its own decimal BUDGET.
    /// </summary>
    public class SCHEME_AREA_DETAIL
    {
        public string SCHEMENO { get; set; }
        public string AREA { get; set; }
        public string AREATYPE { get; set; }
        public decimal BUDGET { get; set; }
    }
    /// <summary>
    /// A per-brand row of a scheme, which can also name an MCODE, a CHANNEL and a SUBTYPE.
    /// </summary>
    public class SCHEME_BRAND_DETAIL
    {
        public string SCHEMENO { get; set; }
        public string BRANDCODE { get; set; }
        public string BRANDNAME { get; set; }
        public string MCODE { get; set; }
        public string CHANNEL { get; set; }
        public string SUBTYPE { get; set; }
    }
    /// <summary>
    /// Pairs a SCHEMENO with one CHANNEL.
    /// </summary>
    public class SCHEME_CHANNEL_EXCLUSION
    {
        public string SCHEMENO { get; set; }
        public string CHANNEL { get; set; }
    }
    /// <summary>
    /// A per-retailer row under a DISTRIBUTOR, with its own decimal BUDGET.
    /// </summary>
    public class SCHEME_RETAILER_DETAIL
    {
        public string SCHEMENO { get; set; }
        public string DISTRIBUTOR { get; set; }
        public string RETAILERCODE { get; set; }
        public decimal BUDGET { get; set; }
    }
    /// <summary>
    /// Pairs a SCHEMENO with a SUBTYPE and its CHANNEL.
    /// </summary>
    public class SCHEME_SUBTYPE_EXCLUSION
    {
        public string SCHEMENO { get; set; }
        public string SUBTYPE { get; set; }
        public string CHANNEL { get; set; }
    }
    /// <summary>
    /// The public fields are set through the constructor's three arguments, in the order opened,
    /// disabled, selected. There is no parameterless constructor, so new State() does not compile.
    /// </summary>
    public class State
    {
        public bool opened;
        public bool disabled;
        public bool selected;
        public State(bool Opened, bool Disabled, bool Selected)
        {
            opened = Opened;
            disabled = Disabled;
            selected = Selected;
        }
    }
    /// <summary>
    /// Holds an uploaded File as IFormFile together with its FilePath and FileType strings.
    /// </summary>
    public class StudyMaterial
    {
        public string ID { get; set; }
        public string NAME { get; set; }
        public IFormFile File { get; set; }
        public string FilePath { get; set; }
        public string FileType { get; set; }
    }

}
