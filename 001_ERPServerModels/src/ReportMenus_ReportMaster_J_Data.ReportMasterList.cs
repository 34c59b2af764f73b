/*
 * Builds an in-memory catalogue of report definitions. Each entry pairs a stored procedure name
 * with several JSON strings produced by Json.NET. ProcParamVsReportParam links '@'-prefixed
 * procedure parameters to report parameter names. reportQuery lists those report parameters,
 * sometimes with a fixed value. reportGrid describes the table columns, controls describes the
 * input dialog as nested arrays of control groups, and reportDrill, where present, names another
 * report in the same catalogue. Every nested structure is serialized while the list is built, so
 * the stored fields hold plain strings, not live objects.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ERPServer.Models
{
    public partial class ReportMenus_ReportMaster_J_Data
    {

        /// <summary>
        /// Fills the list through fifteen Add calls in a fixed order. No entry depends on another
        /// while it is built, so reordering them changes only the list order. The exception is that
        /// debitorsreport and creditorsreport refer to partyLedger by its name string, not by
        /// position. Every value comes from the literals below. The only value that can differ
        /// between calls is DateTime.Today, which is used as a date default. After each call the
        /// list holds exactly these fifteen entries, with the distinct names acledger through
        /// tranactivitylog.
        /// </summary>
        public void InitializeReportMaster_JList()
        {
            // A new ObservableCollection is assigned instead of clearing the existing one.
            // Repeated calls therefore never pile up duplicate entries. However, any
            // CollectionChanged handler or held reference on the previous instance stays attached
            // to that old collection and sees none of the entries added below. Code bound to
            // ReportMaster_J_DataList has to read the property again after this method runs to
            // reach the new entries.
            ReportMaster_J_DataList = new ObservableCollection<ReportMaster_J>();
            // Account ledger definition. The twelve ProcParamVsReportParam pairs and the twelve
            // reportQuery entries name the same report parameters but in different orders. The
            // mapping runs ACID, DATE1, DATE2, COSTCENTER, while the query runs ACID, DIVISION,
            // DATE1, DATE2, so pairing the two lists by index would mismatch them. Names also
            // differ across the sides: ShowBsDate reaches the procedure as @showNdate and DIVISION
            // as @DIV. The seven grid columns add up to 10+10+30+10+10+10+10 = 90%.
            ReportMaster_J_DataList.Add(new ReportMaster_J
            {
                name = "acledger",
                title = "Account Ledger",
                procName = "NSP_LEDGERREPORT",
                ProcParamVsReportParam = JsonConvert.SerializeObject(new List<ProcParamVsReportParam> {
                    new ProcParamVsReportParam { procparam= "@ACID", reportparam= "ACID" },
                    new ProcParamVsReportParam { procparam= "@DATE1", reportparam= "DATE1" },
                    new ProcParamVsReportParam { procparam= "@DATE2", reportparam= "DATE2" },
                    new ProcParamVsReportParam { procparam= "@CostCenter", reportparam= "COSTCENTER" },
                    new ProcParamVsReportParam { procparam= "@InSingleLedger", reportparam= "InSingleLedger" },
                    new ProcParamVsReportParam { procparam= "@showNdate", reportparam= "ShowBsDate" },
                    new ProcParamVsReportParam { procparam= "@IsAccountLedger", reportparam= "IsAccountLedger" },
                    new ProcParamVsReportParam { procparam= "@REPORTBYCOSTCENTER", reportparam= "REPORTBYCOSTCENTER" },
                    new ProcParamVsReportParam { procparam= "@HASMULTILEDGER", reportparam= "HASMULTILEDGER" },
                    new ProcParamVsReportParam { procparam= "@SHOWPRODUCTDETAIL", reportparam= "SHOWPRODUCTDETAIL" },
                    new ProcParamVsReportParam { procparam= "@DIV", reportparam= "DIVISION" },
                    new ProcParamVsReportParam { procparam= "@SUMMARYREPORT", reportparam= "SUMMARYREPORT" }
                }),

                reportGrid = JsonConvert.SerializeObject(new header
                {
                    mainHeader = new List<reportGrid>
                    {
                        new reportGrid (){ title="Date",type="string",mappingname="DATE",width="10%"},
                        new reportGrid(){ title="Voucher No",type="string",mappingname="VNO",width="10%"},
                        new reportGrid(){ title="Particular",type="string",mappingname="PARTICULAR",width="30%"},
                        new reportGrid(){ title="Division",type="string",mappingname="DIVISION",width="10%"},
                        new reportGrid(){ title="Dr Amnt",type="number",mappingname="DRAMNT",width="10%"},
                        new reportGrid(){ title="Cr Amnt",type="number",mappingname="CRAMNT",width="10%"},
                        new reportGrid(){ title="Balance",type="number",mappingname="BALANCE",width="10%"}
                    }
                }),

                reportQuery = JsonConvert.SerializeObject(new List<reportQuery>
                {
                    new reportQuery { param= "ACID"},
                    new reportQuery { param= "DIVISION"},
                    new reportQuery { param= "DATE1"},
                    new reportQuery { param= "DATE2"},
                    new reportQuery { param= "COSTCENTER"},
                    new reportQuery { param= "SHOWPRODUCTDETAIL"},
                    new reportQuery { param= "ShowBsDate"},
                    new reportQuery { param= "InSingleLedger"},
                    new reportQuery { param= "IsAccountLedger"},
                    new reportQuery { param= "REPORTBYCOSTCENTER"},
                    new reportQuery { param= "HASMULTILEDGER"},
                    new reportQuery { param= "SUMMARYREPORT"}
                }),


                controls = JsonConvert.SerializeObject(new List<Object>
                {
                    new List<reportDialog>{new reportDialog {
                        // The first dialog row holds only the account selector. Its
                        // MultiDoubleSelect type draws options from ledgerAccountList, shows
                        // ACNAME and ACCODE, and uses ACID as the value. ACID is also the first
                        // report parameter. The dropDownOption names InSingleLedger through
                        // singleLedgerOption, which is the only place in this definition where
                        // InSingleLedger appears outside the parameter lists. IsAccountLedger and
                        // HASMULTILEDGER appear in both parameter lists but in no control of this
                        // dialog.
                        name="ACID",
                        label="Ledger A/c ",
                        type="MultiDoubleSelect",
                        listName="ledgerAccountList",
                        column="col-md-12",
                        options= new dropDownOption{displayname="ACNAME",displayCode="ACCODE",value="ACID",singleLedgerOption="InSingleLedger"}}
                    },
                    new List<reportDialog>{new reportDialog {
                        // The second row holds the two dates and the report-type radio. Only DATE1
                        // has a default, DateTime.Today, which is read when this method runs. If
                        // the catalogue is built once and kept, the serialized default stays on
                        // the build day and does not move with the calendar. Under Json.NET's
                        // default settings the value is written in ISO 8601 form. DATE2 sets no
                        // defaultValue, so that property keeps whatever the reportDialog type
                        // gives it when no value is assigned.
                        name="DATE1",
                        label="From",
                        type="date",
                        defaultValue=DateTime.Today,
                        column="col-md-3"},

                        new reportDialog {
                        name="DATE2",
                        label="To",
                        type="date",
                        column="col-md-3" },

                         new reportDialog {
                        type="reportOptions",
                             column="col-md-3",
                            reportOptions= new List<reportOptions>
                            {new reportOptions{
                                // A reportDialog of type reportOptions sets no name of its own.
                                // The value it controls is named by the inner reportOptions'
                                // mappingname, here SUMMARYREPORT, which appears in both parameter
                                // lists. The radio offers summary with value 1 and details with
                                // value 0, so the choice is carried as the integer, not the option
                                // name. This radio sets no defaultValue, unlike the trial balance
                                // radio, so this definition does not fix which option starts
                                // selected.
                                description="Report Type",
                                type="radio",
                                mappingname="SUMMARYREPORT",
                                options= new List<Dic>{new Dic { name="summary",value=1  },
                                                        new Dic { name="details",value=0  }
                                                       }}
                                                        }
                            }

                    },
                    new List<reportDialog>{new reportDialog {
                        // The third row pairs a single-choice division select with a multi-choice
                        // cost-center select. Division options come from divisionList, showing
                        // NAME and yielding INITIAL. The division default is the string "%", the
                        // same default every division control in this catalogue uses. The cost
                        // center uses CostCenterName for both display and value, so the value
                        // carried is the name itself, not a code. The column strings in this row
                        // are col-md-3 and col-md-9.
                        name="DIVISION",
                        label="Division",
                        type="select",
                        defaultValue="%",
                        listName="divisionList",
                        column="col-md-3",
                        options= new dropDownOption{displayname="NAME",value="INITIAL" },

                    },
                         new reportDialog {
                        name="COSTCENTER",
                        label="Cost Center",
                        type="MultiSelect",
                        listName="costcenterlist",
                        column="col-md-9",
                        options= new dropDownOption{displayname="CostCenterName",value="CostCenterName" }
                    } },

                    new List<reportDialog>{new reportDialog {
                        // The last row holds three checkboxes, each defaulting to the integer 0,
                        // named SHOWPRODUCTDETAIL, ShowBsDate and REPORTBYCOSTCENTER. These names
                        // match the report-parameter strings exactly, including the mixed case of
                        // ShowBsDate. Renaming a control without renaming the matching reportQuery
                        // and ProcParamVsReportParam entries would put the three lists out of
                        // step. ShowBsDate is the one whose procedure parameter, @showNdate, has a
                        // different name.
                        name="SHOWPRODUCTDETAIL",
                        label="Show Product Details Also",
                        type="checkbox",
                        defaultValue=0,
                        column="col-md-3"},

                         new reportDialog {
                        name="ShowBsDate",
                        label="Show BS Date in Report",
                        type="checkbox",
                        defaultValue=0,
                        column="col-md-3" },

                          new reportDialog {
                        name="REPORTBYCOSTCENTER",
                        label="Segregate Report By CostCenter",
                        type="checkbox",
                        defaultValue=0,
                        column="col-md-3" }

                    }
             })

        });


            // Party ledger definition. It uses the same procedure, NSP_LEDGERREPORT, the same
            // twelve parameter pairs, the same seven-column grid and the same twelve reportQuery
            // entries as the account ledger above. The differences are only in the dialog. The
            // name partyLedger, with its capital L, is the exact string used as reportName by the
            // drill blocks of debitorsreport and creditorsreport further down. Renaming this entry
            // means changing those two strings as well.
            ReportMaster_J_DataList.Add(new ReportMaster_J
            {
                name = "partyLedger",
                title = "Party Ledger",
                procName = "NSP_LEDGERREPORT",
                ProcParamVsReportParam = JsonConvert.SerializeObject(new List<ProcParamVsReportParam> {
                    new ProcParamVsReportParam { procparam= "@ACID", reportparam= "ACID" },
                    new ProcParamVsReportParam { procparam= "@DATE1", reportparam= "DATE1" },
                    new ProcParamVsReportParam { procparam= "@DATE2", reportparam= "DATE2" },
                    new ProcParamVsReportParam { procparam= "@CostCenter", reportparam= "COSTCENTER" },
                    new ProcParamVsReportParam { procparam= "@InSingleLedger", reportparam= "InSingleLedger" },
                    new ProcParamVsReportParam { procparam= "@showNdate", reportparam= "ShowBsDate" },
                    new ProcParamVsReportParam { procparam= "@IsAccountLedger", reportparam= "IsAccountLedger" },
                    new ProcParamVsReportParam { procparam= "@REPORTBYCOSTCENTER", reportparam= "REPORTBYCOSTCENTER" },
                    new ProcParamVsReportParam { procparam= "@HASMULTILEDGER", reportparam= "HASMULTILEDGER" },
                    new ProcParamVsReportParam { procparam= "@SHOWPRODUCTDETAIL", reportparam= "SHOWPRODUCTDETAIL" },
                    new ProcParamVsReportParam { procparam= "@DIV", reportparam= "DIVISION" },
                    new ProcParamVsReportParam { procparam= "@SUMMARYREPORT", reportparam= "SUMMARYREPORT" }
                }),

                reportGrid = JsonConvert.SerializeObject(new header
                {
                    mainHeader = new List<reportGrid>
                    {
                        new reportGrid (){ title="Date",type="string",mappingname="DATE",width="10%"},
                        new reportGrid(){ title="Voucher No",type="string",mappingname="VNO",width="10%"},
                        new reportGrid(){ title="Particular",type="string",mappingname="PARTICULAR",width="30%"},
                        new reportGrid(){ title="Division",type="string",mappingname="DIVISION",width="10%"},
                        new reportGrid(){ title="Dr Amnt",type="number",mappingname="DRAMNT",width="10%"},
                        new reportGrid(){ title="Cr Amnt",type="number",mappingname="CRAMNT",width="10%"},
                        new reportGrid(){ title="Balance",type="number",mappingname="BALANCE",width="10%"}
                    }
                }),

                reportQuery = JsonConvert.SerializeObject(new List<reportQuery>
                {
                    new reportQuery { param= "ACID"},
                    new reportQuery { param= "DIVISION"},
                    new reportQuery { param= "DATE1"},
                    new reportQuery { param= "DATE2"},
                    new reportQuery { param= "COSTCENTER"},
                    new reportQuery { param= "SHOWPRODUCTDETAIL"},
                    new reportQuery { param= "ShowBsDate"},
                    new reportQuery { param= "InSingleLedger"},
                    new reportQuery { param= "IsAccountLedger"},
                    new reportQuery { param= "REPORTBYCOSTCENTER"},
                    new reportQuery { param= "HASMULTILEDGER"},
                    new reportQuery { param= "SUMMARYREPORT"}
                }),


                controls = JsonConvert.SerializeObject(new List<Object>
                {
                    new List<reportDialog>{new reportDialog {
                        // The selector reads PartyList instead of ledgerAccountList and is
                        // labelled as a party account. It keeps ACNAME, ACCODE and ACID as the
                        // display, code and value fields, and the same singleLedgerOption, so the
                        // chosen value is still an ACID paired with @ACID. The list name and label
                        // are the only differences between this dialog and the account ledger's.
                        // Every later row repeats the account ledger's rows.
                        name="ACID",
                        label="Party A/c ",
                        type="MultiDoubleSelect",
                        listName="PartyList",
                        column="col-md-12",
                        options= new dropDownOption{displayname="ACNAME",displayCode="ACCODE", value="ACID",singleLedgerOption="InSingleLedger"}}
                    },
                    new List<reportDialog>{new reportDialog {
                        // Same date pair as the account ledger: DATE1 defaults to DateTime.Today
                        // as of the build, and DATE2 has no default. The drill blocks in the
                        // debtor and creditor definitions that target this report mark DATE1 and
                        // DATE2 with valueFrom dialog. The same blocks mark ACID, DIVISION and
                        // COSTCENTER with valueFrom table.
                        name="DATE1",
                        label="From",
                        type="date",
                        defaultValue=DateTime.Today,
                        column="col-md-3"},

                        new reportDialog {
                        name="DATE2",
                        label="To",
                        type="date",
                        column="col-md-3" },

                         new reportDialog {
                        type="reportOptions",
                             column="col-md-3",
                            reportOptions= new List<reportOptions>
                            {new reportOptions{
                                // Report-type radio for SUMMARYREPORT, offering summary = 1 and
                                // details = 0, again without a defaultValue. SUMMARYREPORT is also
                                // one of the nine drill parameters marked valueFrom dialog in the
                                // debtor and creditor drill blocks that point here. Changing these
                                // option values would change what the ledger procedure's
                                // @SUMMARYREPORT is paired with, whether this report is opened
                                // directly or through a drill.
                                description="Report Type",
                                type="radio",
                                mappingname="SUMMARYREPORT",
                                options= new List<Dic>{new Dic { name="summary",value=1 },
                                                        new Dic { name="details",value=0 }
                                                       }}
                                                        }
                            }

                    },
                    new List<reportDialog>{new reportDialog {
                        // Division and cost-center row, matching the account ledger's. COSTCENTER
                        // is a MultiSelect here. The trial balance and the debtor and creditor
                        // dialogs use a single select for the same parameter name. So the same
                        // report parameter is fed by a multi-choice control in the ledgers and by
                        // a single-choice control elsewhere, and each report's procedure receives
                        // whatever its own dialog produces.
                        name="DIVISION",
                        label="Division",
                        type="select",
                        defaultValue="%",
                        listName="divisionList",
                        column="col-md-3",
                        options= new dropDownOption{displayname="NAME",value="INITIAL" }

                    },
                         new reportDialog {
                        name="COSTCENTER",
                        label="Cost Center",
                        type="MultiSelect",
                        listName="costcenterlist",
                        column="col-md-9",
                        options= new dropDownOption{displayname="CostCenterName",value="CostCenterName" }

                    } },

                     new List<reportDialog>{new reportDialog {
                        // Checkbox row with integer 0 defaults for SHOWPRODUCTDETAIL, ShowBsDate
                        // and REPORTBYCOSTCENTER. All three also appear in the debtor and creditor
                        // drill lists with valueFrom dialog. Renaming any of them here would leave
                        // those drill entries pointing at a name this report no longer uses.
                        name="SHOWPRODUCTDETAIL",
                        label="Show Product Details Also",
                        type="checkbox",
                        defaultValue=0,
                        column="col-md-3"},
                         new reportDialog {
                        name="ShowBsDate",
                        label="Show BS Date in Report",
                        type="checkbox",
                        defaultValue=0,
                        column="col-md-3" },
                        new reportDialog {
                        name="REPORTBYCOSTCENTER",
                        label="Segregate Report By CostCenter",
                        type="checkbox",
                        defaultValue=0,
                        column="col-md-3" }

                    }
             })

        });

            // Ledger group report, calling NSP_GROUPLEDGER. The seven mappings include
            // @ISPARYGROUPLEDGER, paired with ISPARTYGROUPLEDGER. In reportQuery that parameter
            // has the fixed value 0, which is what separates this entry from the party group entry
            // below, which sends 1 to the same procedure. No control in this dialog is named
            // ISPARTYGROUPLEDGER. The grid has two untitled 5% columns, O_DRCR and C_DRCR, beside
            // the balance columns, and its widths add up to 35+12+5+10+10+10+5 = 87%.
            ReportMaster_J_DataList.Add(new ReportMaster_J
            {
                name = "ledgergroup",
                title = "Ledger Group Report",
                procName = "NSP_GROUPLEDGER",
                ProcParamVsReportParam = JsonConvert.SerializeObject(new List<ProcParamVsReportParam> {
                    new ProcParamVsReportParam { procparam= "@PARENT", reportparam= "PARENT" },
                    new ProcParamVsReportParam { procparam= "@ACTYPE", reportparam= "ACTYPE" },
                    new ProcParamVsReportParam { procparam= "@DATE1", reportparam= "DATE1" },
                    new ProcParamVsReportParam { procparam= "@DATE2", reportparam= "DATE2" },
                    new ProcParamVsReportParam { procparam= "@DIV", reportparam= "DIVISION" },
                    new ProcParamVsReportParam { procparam= "@SHOWINDETAIL", reportparam= "SHOWINDETAIL" },
                    new ProcParamVsReportParam { procparam= "@ISPARYGROUPLEDGER", reportparam= "ISPARTYGROUPLEDGER" }
                }),
                reportGrid = JsonConvert.SerializeObject(new header
                {
                    mainHeader = new List<reportGrid>
                    {
                        new reportGrid (){ title="ACCOUNT NAME",type="string",mappingname="ACNAME",width="35%"},
                        new reportGrid(){ title="OPENING B/L",type="number",mappingname="OPENING_BL",width="12%"},
                        new reportGrid(){ title="",type="string",mappingname="O_DRCR",width="5%"},
                        new reportGrid(){ title="RUNNING DR",type="number",mappingname="RUNNING_DR",width="10%"},
                        new reportGrid(){ title="RUNNING CR",type="number",mappingname="RUNNING_CR",width="10%"},
                        new reportGrid(){ title="CLOSING B/L",type="number",mappingname="CLOSING_BL",width="10%"},
                        new reportGrid(){ title="",type="string",mappingname="C_DRCR",width="5%"}
                    }
                }),

                reportQuery = JsonConvert.SerializeObject(new List<reportQuery>
                {
                    new reportQuery { param= "PARENT"},
                    new reportQuery { param= "ACTYPE"},
                    new reportQuery { param= "DATE1"},
                    new reportQuery { param= "DATE2"},
                    new reportQuery { param= "DIVISION"},
                    new reportQuery { param= "SHOWINDETAIL"},
                    new reportQuery { param= "ISPARTYGROUPLEDGER",value=0}
                }),


                controls = JsonConvert.SerializeObject(new List<Object>
                {
                    new List<reportDialog>{new reportDialog {
                        // A single dialog row holds a tree, two dates, division and an expand
                        // checkbox. The tree's name, GPLEDGERTREE, is not one of the report
                        // parameters. PARENT and ACTYPE are in both parameter lists but no control
                        // is named after them. Neither date has a default here, unlike the ledger
                        // dialogs. SHOWINDETAIL defaults to integer 0. The column strings in this
                        // row run col-md-5, col-md-3, col-md-3, col-md-5 and col-md-5.
                        name="GPLEDGERTREE",
                        label="",
                        type="tree",
                        listName="LedgerGroupList",
                        column="col-md-5" },

                        new reportDialog {
                        name="DATE1",
                        label="From",
                        type="date",
                        column="col-md-3"},

                        new reportDialog {
                        name="DATE2",
                        label="To",
                        type="date",
                        column="col-md-3" },


                         new reportDialog {
                        name="DIVISION",
                        label="Division",
                        type="select",
                        defaultValue="%",
                        listName="divisionList",
                        column="col-md-5",
                        options= new dropDownOption{displayname="NAME",value="INITIAL" }

                    },
                         new reportDialog {
                        name="SHOWINDETAIL",
                        label="Show Report in  Expanded Mode",
                        type="checkbox",
                        defaultValue=0,
                        column="col-md-5" }


                    }
             })

        });

            // Party group report. It uses the same procedure, NSP_GROUPLEDGER, the same seven
            // mappings and the same grid as the ledger group entry, with ISPARTYGROUPLEDGER fixed
            // at 1 instead of 0. That 0 versus 1 is the only difference between the two entries'
            // parameter lists. Setting both to the same number would make both menu entries send
            // the same flag to the procedure.
            ReportMaster_J_DataList.Add(new ReportMaster_J
            {
                name = "partygroup",
                title = "Party Group Report",
                procName = "NSP_GROUPLEDGER",
                ProcParamVsReportParam = JsonConvert.SerializeObject(new List<ProcParamVsReportParam> {
                    new ProcParamVsReportParam { procparam= "@PARENT", reportparam= "PARENT" },
                    new ProcParamVsReportParam { procparam= "@ACTYPE", reportparam= "ACTYPE" },
                    new ProcParamVsReportParam { procparam= "@DATE1", reportparam= "DATE1" },
                    new ProcParamVsReportParam { procparam= "@DATE2", reportparam= "DATE2" },
                    new ProcParamVsReportParam { procparam= "@DIV", reportparam= "DIVISION" },
                    new ProcParamVsReportParam { procparam= "@SHOWINDETAIL", reportparam= "SHOWINDETAIL" },
                    new ProcParamVsReportParam { procparam= "@ISPARYGROUPLEDGER", reportparam= "ISPARTYGROUPLEDGER" }
                }),
                reportGrid = JsonConvert.SerializeObject(new header
                {
                    mainHeader = new List<reportGrid>
                    {
                        new reportGrid (){ title="ACCOUNT NAME",type="string",mappingname="ACNAME",width="35%"},
                        new reportGrid(){ title="OPENING B/L",type="number",mappingname="OPENING_BL",width="12%"},
                        new reportGrid(){ title="",type="string",mappingname="O_DRCR",width="5%"},
                        new reportGrid(){ title="RUNNING DR",type="number",mappingname="RUNNING_DR",width="10%"},
                        new reportGrid(){ title="RUNNING CR",type="number",mappingname="RUNNING_CR",width="10%"},
                        new reportGrid(){ title="CLOSING B/L",type="number",mappingname="CLOSING_BL",width="10%"},
                        new reportGrid(){ title="",type="string",mappingname="C_DRCR",width="5%"}
                    }
                }),

                reportQuery = JsonConvert.SerializeObject(new List<reportQuery>
                {
                    new reportQuery { param= "PARENT"},
                    new reportQuery { param= "ACTYPE"},
                    new reportQuery { param= "DATE1"},
                    new reportQuery { param= "DATE2"},
                    new reportQuery { param= "DIVISION"},
                    new reportQuery { param= "SHOWINDETAIL"},
                    new reportQuery { param= "ISPARTYGROUPLEDGER",value=1}
                }),


                controls = JsonConvert.SerializeObject(new List<Object>
                {
                    new List<reportDialog>{new reportDialog {
                        // The tree control is named GPPARTYTREE and reads PartyGroupList, in place
                        // of GPLEDGERTREE and LedgerGroupList. The remaining controls repeat the
                        // ledger group dialog: dates without defaults, division defaulting to "%",
                        // and SHOWINDETAIL defaulting to 0. As there, PARENT and ACTYPE have no
                        // control named after them.
                        name="GPPARTYTREE",
                        label="",
                        type="tree",
                         listName="PartyGroupList",
                        column="col-md-5" },

                        new reportDialog {
                        name="DATE1",
                        label="From",
                        type="date",
                        column="col-md-3"},

                        new reportDialog {
                        name="DATE2",
                        label="To",
                        type="date",
                        column="col-md-3" },


                         new reportDialog {
                        name="DIVISION",
                        label="Division",
                        type="select",
                        defaultValue="%",
                        listName="divisionList",
                        column="col-md-5",
                        options= new dropDownOption{displayname="NAME",value="INITIAL" }

                    },
                         new reportDialog {
                        name="SHOWINDETAIL",
                        label="Show Report in  Expanded Mode",
                        type="checkbox",
                        defaultValue=0,
                        column="col-md-5" }


                    }
             })

        });

            // Trial balance, calling NSP_TRIALBALANCE with ten mappings. Its cost-center procedure
            // parameter is spelled @COSTCENTER, while the ledger definitions use @CostCenter, so
            // each entry's procparam strings stay exactly as written. optionalHeader spans
            // 1+1+2+2+2 = 8 columns, matching the eight mainHeader columns, and both rows total
            // 100%. The replacement pair keeps that alignment on a smaller scale:
            // replacementOptionalHeader spans 1+1+2 = 4 columns over four replacementMainHeader
            // columns, both totalling 30+10+20 = 60%.
            ReportMaster_J_DataList.Add(new ReportMaster_J
            {
                name = "trialbalance",
                title = "Trial Balance",
                procName = "NSP_TRIALBALANCE",
                ProcParamVsReportParam = JsonConvert.SerializeObject(new List<ProcParamVsReportParam> {
                    new ProcParamVsReportParam { procparam= "@DATE1", reportparam= "DATE1" },
                    new ProcParamVsReportParam { procparam= "@DATE2", reportparam= "DATE2" },
                    new ProcParamVsReportParam { procparam= "@DIV", reportparam= "DIVISION" },
                    new ProcParamVsReportParam { procparam= "@COSTCENTER", reportparam= "COSTCENTER" },
                    new ProcParamVsReportParam { procparam= "@SHOWSUBLEDGER", reportparam= "SHOWSUBLEDGER" },
                    new ProcParamVsReportParam { procparam= "@SHOWDEBTORSCREDITORS", reportparam= "SHOWDEBTORSCREDITORS" },
                    new ProcParamVsReportParam { procparam= "@ONLYOPENINGTRIAL", reportparam= "ONLYOPENINGTRIAL" },
                    new ProcParamVsReportParam { procparam= "@SUMMARYREPORT", reportparam= "SUMMARYREPORT" },
                    new ProcParamVsReportParam { procparam= "@LEV", reportparam= "LEV" },
                    new ProcParamVsReportParam { procparam= "@LEDGERWISE", reportparam= "LEDGERWISE" }
                }),







                reportGrid = JsonConvert.SerializeObject(
                    new header
                    {
                        optionalHeader = new List<reportGrid>
                        {
                            new reportGrid{ title="",width="30%"},
                            new reportGrid{ title="",width="10%"},
                            new reportGrid{ title="OPENING B/L",colspan=2,width="20%"},
                            new reportGrid{ title="TRANSACTION B/L",colspan=2,width="20%"},
                            new reportGrid{ title="CLOSING B/L",colspan=2,width="20%"}
                        },
                        mainHeader = new List<reportGrid>
                        {
                            new reportGrid (){ title="ACCOUNT NAME",type="string",mappingname="ACNAME",width="30%"},
                            new reportGrid(){ title="ACCOUNT CODE",type="string",mappingname="ACCODE",width="10%"},
                            new reportGrid(){ title="DR BALANCE",type="number",mappingname="OPENING_DR",width="10%"},
                            new reportGrid(){ title="CR BALANCE",type="number",mappingname="OPENING_CR",width="10%"},
                            new reportGrid(){ title="DR BALANCE",type="number",mappingname="RUNNING_DR",width="10%"},
                            new reportGrid(){ title="CR BALANCE",type="number",mappingname="RUNNING_CR",width="10%"},
                            new reportGrid(){ title="DR BALANCE",type="number",mappingname="CLOSING_DR",width="10%"},
                            new reportGrid(){ title="CR BALANCE",type="number",mappingname="CLOSING_CR",width="10%"}
                        },
                        replacementMainHeader =new List<reportGrid>
                        {
                            new reportGrid (){ title="ACCOUNT NAME",type="string",mappingname="ACNAME",width="30%"},
                            new reportGrid(){ title="ACCOUNT CODE",type="string",mappingname="ACCODE",width="10%"},
                            new reportGrid(){ title="DR BALANCE",type="number",mappingname="OPENING_DR",width="10%"},
                            new reportGrid(){ title="CR BALANCE",type="number",mappingname="OPENING_CR",width="10%"}
                        },
                        replacementOptionalHeader = new List<reportGrid>
                        {
                            new reportGrid{ title="",width="30%"},
                            new reportGrid{ title="",width="10%"},
                            new reportGrid{ title="OPENING B/L",colspan=2,width="20%"}
                        }

                    }
                ),

                reportQuery = JsonConvert.SerializeObject(new List<reportQuery>
                {
                    new reportQuery { param= "COSTCENTER"},
                    new reportQuery { param= "SHOWSUBLEDGER"},
                    new reportQuery { param= "DATE1"},
                    new reportQuery { param= "DATE2"},
                    new reportQuery { param= "DIVISION"},
                    new reportQuery { param= "SHOWDEBTORSCREDITORS"},
                    new reportQuery { param= "ONLYOPENINGTRIAL"},
                    new reportQuery { param= "SUMMARYREPORT"},
                    new reportQuery { param= "LEV"},
                    new reportQuery { param= "LEDGERWISE"}
                }),


                controls = JsonConvert.SerializeObject(new List<Object>
                {
                    new List<reportDialog>{new reportDialog {
                        // First row: dates without defaults, the report-type radio, and a Level
                        // input. LEV is a text control, but its defaultValue is the integer 1, so
                        // the serialized default is a JSON number, not a quoted string. Its column
                        // string, col-md-1, is the narrowest in the catalogue. LEV reaches the
                        // procedure as @LEV and appears in both parameter lists.
                        name="DATE1",
                        label="From",
                        type="date",
                        column="col-md-3"},

                        new reportDialog {
                        name="DATE2",
                        label="To",
                        type="date",
                        column="col-md-3" },

                         new reportDialog {
                        type="reportOptions",
                        column="col-md-3",
                        reportOptions= new List<reportOptions>{new reportOptions{
                            // Unlike the ledger radios, this one sets defaultValue to 1, so
                            // summary (value 1) is the configured starting choice for
                            // SUMMARYREPORT, and choosing details selects 0. This method provides
                            // both the full header set and the opening-only replacement set, but
                            // nothing in it picks between them.
                            description="Report Type",
                            type="radio",
                            mappingname="SUMMARYREPORT",
                            defaultValue=1,
                            options= new List<Dic>{new Dic { name="summary",value=1  },
                                                    new Dic { name="details",value=0  }
                                                   }}
                                                    }
                        },

                         new reportDialog {
                        name="LEV",
                        label="Level",
                        type="text",
                        defaultValue=1,
                        column="col-md-1" }

                    },

                    new List<reportDialog>{new reportDialog {
                        // Second row: division and cost center. Unlike the ledgers, COSTCENTER
                        // here is a single select with defaultValue "%", the same default as
                        // division. It still uses CostCenterName as both display and value, and it
                        // reads costcenterlist like the ledger dialogs. The debtor and creditor
                        // cost-center selects use the same list but set no default.
                        name="DIVISION",
                        label="Division",
                        type="select",
                        defaultValue="%",
                        listName="divisionList",
                        column="col-md-3",
                        options= new dropDownOption{displayname="NAME",value="INITIAL" }
                        },

                         new reportDialog {
                        name="COSTCENTER",
                        label="CostCenter",
                        type="select",
                        defaultValue="%",
                        listName="costcenterlist",
                        column="col-md-3",
                        options= new dropDownOption{displayname="CostCenterName",value="CostCenterName" }
                        },

                        new reportDialog {
                        type="reportOptions",
                        column="col-md-4",
                        reportOptions= new List<reportOptions>{new reportOptions{
                            // Report Format radio for LEDGERWISE: GroupWiseFormat = 0 and
                            // LedgerWiseFormat = 1, with default 1. The debtor and creditor
                            // GROUPWISEFORMAT radios reverse this, with LedgerWiseFormat = 0 and
                            // GroupWiseFormat = 1. Copying one radio block into the other report
                            // without swapping the values would invert the format chosen. For
                            // example, picking GroupWiseFormat here sets LEDGERWISE to 0, which is
                            // paired with @LEDGERWISE.
                            description="Report Format",
                            type="radio",
                            mappingname="LEDGERWISE",
                            defaultValue=1,
                            options= new List<Dic>{new Dic { name="GroupWiseFormat",value=0},
                                                    new Dic { name="LedgerWiseFormat",value=1 }
                                                   }}
                                                    }
                        }
                    },
              new List<reportDialog>{
                  new reportDialog {
                        // Third row: three checkboxes defaulting to 0, for ONLYOPENINGTRIAL,
                        // SHOWSUBLEDGER and SHOWDEBTORSCREDITORS. Each has a matching reportQuery
                        // entry and a procedure parameter of the same name with '@' added.
                        // ONLYOPENINGTRIAL's label refers to opening balances, which are also the
                        // only column group in the replacement header pair. This method contains
                        // no link between the checkbox and that header choice.
                        name="ONLYOPENINGTRIAL",
                        label="Show Opening Trial Balance Only",
                        type="checkbox",
                        defaultValue=0,
                        column="col-md-3" },
                    new reportDialog {
                        name="SHOWSUBLEDGER",
                        label="Show SubLedger In Trial Balance",
                        type="checkbox",
                        defaultValue=0,
                        column="col-md-3" },
                        new reportDialog {
                        name="SHOWDEBTORSCREDITORS",
                        label="Show Debitors/Creditors Details In Trial Balance",
                        type="checkbox",
                        defaultValue=0,
                        column="col-md-4" }
                    }
             })

        });

            // Debitors report, calling NSP_DEBTORSREPORT with fifteen mappings. Several names
            // differ across the sides: FLAG goes to @FLG, OPENINGONLY to @OPNINGONLY,
            // EXCLUDENEGATIVE to @EXNEGETIVE and GROUPWISEFORMAT to @TREE. FLAG is fixed at 1 in
            // reportQuery and has no control. The header carries seven column sets, mainHeader
            // plus replacementMainHeader through replacementMainHeader6, with different totals:
            // mainHeader is 10+30+10+10+10+10 = 80%, while replacementMainHeader2 is 8+20+9×8 =
            // 100%.
            ReportMaster_J_DataList.Add(new ReportMaster_J
            {
                name = "debitorsreport",
                title = "Debitors Report",
                procName = "NSP_DEBTORSREPORT",
                ProcParamVsReportParam = JsonConvert.SerializeObject(new List<ProcParamVsReportParam> {
                    new ProcParamVsReportParam { procparam= "@DATE1", reportparam= "DATE1" },
                    new ProcParamVsReportParam { procparam= "@DATE2", reportparam= "DATE2" },
                    new ProcParamVsReportParam { procparam= "@DIV", reportparam= "DIVISION" },
                    new ProcParamVsReportParam { procparam= "@FLG", reportparam= "FLAG" },
                    new ProcParamVsReportParam { procparam= "@SHOWDETAIL", reportparam= "SHOWDETAIL" },
                    new ProcParamVsReportParam { procparam= "@OPNINGONLY", reportparam= "OPENINGONLY" },
                    new ProcParamVsReportParam { procparam= "@EXNEGETIVE", reportparam= "EXCLUDENEGATIVE" },
                    new ProcParamVsReportParam { procparam= "@CostCenter", reportparam= "COSTCENTER" },
                    new ProcParamVsReportParam { procparam= "@TREE", reportparam= "GROUPWISEFORMAT" },
                    new ProcParamVsReportParam { procparam= "@D1", reportparam= "D1" },
                    new ProcParamVsReportParam { procparam= "@D2", reportparam= "D2" },
                    new ProcParamVsReportParam { procparam= "@D3", reportparam= "D3" },
                    new ProcParamVsReportParam { procparam= "@D4", reportparam= "D4" },
                    new ProcParamVsReportParam { procparam= "@AGEINGOFPARTYOPENING", reportparam= "AGEINGOFPARTYOPENING" },
                    new ProcParamVsReportParam { procparam= "@SHOWAGEINGREPORT", reportparam= "SHOWAGEINGREPORT" }
                }),

                reportGrid = JsonConvert.SerializeObject(new header
                {
                    mainHeader = new List<reportGrid>
                    {
                        new reportGrid (){ title="PARTY CODE",type="string",mappingname="ACCODE",width="10%"},
                        new reportGrid(){ title="PARTY NAME",type="string",mappingname="PARTYNAME",width="30%"},
                        new reportGrid(){ title="OPENING B/L",type="number",mappingname="OPAMNT",width="10%"},
                        new reportGrid(){ title="DR AMOUNT",type="number",mappingname="DRAMNT",width="10%"},
                        new reportGrid(){ title="CR AMOUNT",type="number",mappingname="CRAMNT",width="10%"},
                        new reportGrid(){ title="B/L AMOUNT",type="number",mappingname="AMOUNT",width="10%"}

                    },
                    replacementMainHeader =new List<reportGrid>
                    {
                        new reportGrid (){ title="PARTY CODE",type="string",mappingname="ACCODE",width="10%"},
                        new reportGrid(){ title="PARTY NAME",type="string",mappingname="PARTYNAME",width="30%"},
                        new reportGrid(){ title="OPENING B/L",type="number",mappingname="OPAMNT",width="10%"},
                        new reportGrid(){ title="RECEIVED AMOUNT",type="number",mappingname="DRAMNT",width="10%"},
                        new reportGrid(){ title="DUE AMOUNT",type="number",mappingname="DUEMANT",width="10%"}
                    },
                    replacementMainHeader2 = new List<reportGrid>
                    {
                        new reportGrid (){ title="PARTY CODE",type="string",mappingname="ACCODE",width="8%"},
                        new reportGrid(){ title="PARTY NAME",type="string",mappingname="PARTYNAME",width="20%"},
                        new reportGrid(){ title="OPENING B/L",type="number",mappingname="OPAMNT",width="8%"},
                        new reportGrid(){ title="DR AMOUNT",type="number",mappingname="DRAMNT",width="8%"},
                        new reportGrid(){ title="CR AMOUNT",type="number",mappingname="CRAMNT",width="8%"},
                        new reportGrid(){ title="B/L AMOUNT",type="number",mappingname="AMOUNT",width="8%"},
                        new reportGrid(){ title="ADDRESS",type="string",mappingname="ADDRESS",width="8%"},
                        new reportGrid(){ title="TEL NO",type="string",mappingname="PHONE",width="8%"},
                        new reportGrid(){ title="CONTACT NAME",type="string",mappingname="CONTACTNAME",width="8%"},
                        new reportGrid(){ title="DEGISNATION",type="string",mappingname="CDESIGNATION",width="8%"},
                        new reportGrid(){ title="CONTACT NO",type="string",mappingname="CCONTACT_A",width="8%"}
                     },
                    replacementMainHeader3 = new List<reportGrid>
                    {
                        new reportGrid (){ title="PARTY CODE",type="string",mappingname="ACCODE",width="8%"},
                        new reportGrid(){ title="PARTY NAME",type="string",mappingname="ACNAME",width="28%"},
                        new reportGrid(){ title="B/L AMOUNT",type="number",mappingname="BALANCE",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D1",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D2",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D3",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D4",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D5",width="8%"},
                        new reportGrid(){ title="OPENING DUES",type="number",mappingname="D6",width="8%"},
                        new reportGrid(){ title="NEGATIVE DUES",type="number",mappingname="D7",width="8%"}
                    },
                    replacementMainHeader4 = new List<reportGrid>
                    {
                        new reportGrid (){ title="PARTY NAME",type="string",mappingname="ACNAME",width="30%"},
                        new reportGrid(){ title="PARTY CODE",type="string",mappingname="ACCODE",width="10%"},
                        new reportGrid(){ title="OPENING B/L",type="number",mappingname="OPAMNT",width="10%"},
                        new reportGrid(){ title="DR AMOUNT",type="number",mappingname="DRAMNT",width="10%"},
                        new reportGrid(){ title="CR AMOUNT",type="number",mappingname="CRAMNT",width="10%"},
                        new reportGrid(){ title="B/L AMOUNT",type="number",mappingname="AMOUNT",width="10%"}
                    },
                    replacementMainHeader5 = new List<reportGrid>
                    {
                        new reportGrid (){ title="PARTY NAME",type="string",mappingname="ACNAME",width="20%"},
                        new reportGrid(){ title="PARTY CODE",type="string",mappingname="ACCODE",width="8%"},
                        new reportGrid(){ title="OPENING B/L",type="number",mappingname="OPAMNT",width="8%"},
                        new reportGrid(){ title="DR AMOUNT",type="number",mappingname="DRAMNT",width="8%"},
                        new reportGrid(){ title="CR AMOUNT",type="number",mappingname="CRAMNT",width="8%"},
                        new reportGrid(){ title="CLOSING B/L",type="number",mappingname="AMOUNT",width="8%"},
                        new reportGrid(){ title="ADDRESS",type="string",mappingname="ADDRESS",width="8%"},
                        new reportGrid(){ title="TEL NO",type="string",mappingname="PHONE",width="8%"},
                        new reportGrid(){ title="CONTACT NAME",type="string",mappingname="CONTACTNAME",width="8%"},
                        new reportGrid(){ title="DEGISNATION",type="string",mappingname="CDESIGNATION",width="8%"},
                        new reportGrid(){ title="CONTACT NO",type="string",mappingname="CCONTACT_A",width="8%"}
                     },
                    replacementMainHeader6 = new List<reportGrid>
                    {
                        new reportGrid (){ title="PARTY NAME",type="string",mappingname="ACNAME",width="28%"},
                        new reportGrid(){ title="PARTY CODE",type="string",mappingname="ACCODE",width="8%"},
                        new reportGrid(){ title="B/L AMOUNT",type="string",mappingname="BALANCE",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D1",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D2",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D3",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D4",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D5",width="8%"},
                        new reportGrid(){ title="OPENING DUES",type="number",mappingname="D6",width="8%"},
                        new reportGrid(){ title="NEGATIVE DUES",type="number",mappingname="D7",width="8%"}
                    }

                }),

                reportQuery = JsonConvert.SerializeObject(new List<reportQuery>
                {
                    new reportQuery { param= "DATE1"},
                    new reportQuery { param= "DATE2"},
                    new reportQuery { param= "DIVISION"},
                    new reportQuery { param= "FLAG",value=1},
                    new reportQuery { param= "SHOWDETAIL"},
                    new reportQuery { param= "OPENINGONLY"},
                    new reportQuery { param= "EXCLUDENEGATIVE"},
                    new reportQuery { param= "COSTCENTER"},
                    new reportQuery { param= "GROUPWISEFORMAT"},
                    new reportQuery { param= "D1"},
                    new reportQuery { param= "D2"},
                    new reportQuery { param= "D3"},
                    new reportQuery { param= "D4"},
                    new reportQuery { param= "AGEINGOFPARTYOPENING"},
                    new reportQuery { param= "SHOWAGEINGREPORT"}
                }),


                reportDrill = JsonConvert.SerializeObject(new List<Object>
                {
                    new reportDrill{ reportName="partyLedger",
                        title="Drill To Ledger",

                         reportParam= new List<DrillParam>{
                             new  DrillParam { param="ACID", valueFrom="table" },
                             new  DrillParam { param="DIVISION", valueFrom="table" },
                             new  DrillParam { param="DATE1", valueFrom="dialog" },
                             new  DrillParam { param="DATE2", valueFrom="dialog" },
                             new  DrillParam { param="COSTCENTER", valueFrom="table" },
                             new  DrillParam { param="SHOWPRODUCTDETAIL", valueFrom="dialog" },
                             new  DrillParam { param="ShowBsDate", valueFrom="dialog" },
                             new  DrillParam { param="InSingleLedger", valueFrom="dialog" },
                             new  DrillParam { param="IsAccountLedger", valueFrom="dialog" },
                             new  DrillParam { param="REPORTBYCOSTCENTER", valueFrom="dialog" },
                             new  DrillParam { param="HASMULTILEDGER", valueFrom="dialog" },
                             new  DrillParam { param="SUMMARYREPORT", valueFrom="dialog" }
                         }}

                }),


                controls = JsonConvert.SerializeObject(new List<Object>
                {
                    new List<reportDialog>{new reportDialog {
                        // First row: dates without defaults and a Report Format radio. These DATE1
                        // and DATE2 controls are the only ones in this dialog carrying the names
                        // that the drill block marks valueFrom dialog. The radio sets
                        // GROUPWISEFORMAT, which is paired with the procedure's @TREE.
                        name="DATE1",
                        label="From",
                        type="date",
                        column="col-md-3"},

                        new reportDialog {
                        name="DATE2",
                        label="To",
                        type="date",
                        column="col-md-3" },

                         new reportDialog {
                        type="reportOptions",
                             column="col-md-3",
                            reportOptions= new List<reportOptions>
                            {new reportOptions{
                                // Radio with LedgerWiseFormat = 0 and GroupWiseFormat = 1,
                                // defaulting to 0. The drill block above passes twelve parameters
                                // to partyLedger in exactly the order of partyLedger's own
                                // reportQuery. ACID, DIVISION and COSTCENTER are marked valueFrom
                                // table, and the other nine are marked valueFrom dialog. Adding a
                                // parameter to partyLedger's query would need a matching
                                // DrillParam here and in the creditors entry.
                                description="Report Format",
                                type="radio",
                                mappingname="GROUPWISEFORMAT",
                                 defaultValue=0,
                                options= new List<Dic>{new Dic { name="LedgerWiseFormat",value=0  },
                                                        new Dic { name="GroupWiseFormat",value=1  }
                                                       }}
                                                        }
                            }
                    },
                   new List<reportDialog>{new reportDialog {
                        // The second row holds one control, of type
                        // DebitorsReportOptionsAndDueAging, with listName debitors and no name.
                        // SHOWDETAIL, OPENINGONLY, EXCLUDENEGATIVE, D1 to D4, AGEINGOFPARTYOPENING
                        // and SHOWAGEINGREPORT are in reportQuery, but no control in this dialog
                        // is named after any of them. Apart from this control, the dialog holds
                        // only the dates, the format radio, division and cost center. The
                        // creditors entry uses the same control type with listName creditors.
                        type="DebitorsReportOptionsAndDueAging",
                        listName="debitors",
                        column="col-md-12"},
                   },
                    new List<reportDialog>{new reportDialog {
                        // Division and cost-center row. COSTCENTER is a single select with no
                        // defaultValue, unlike the trial balance, where it defaults to "%".
                        // COSTCENTER is also one of the drill parameters marked valueFrom table,
                        // while this control provides the COSTCENTER value for the report itself.
                        name="DIVISION",
                        label="Division",
                        type="select",
                        defaultValue="%",
                        listName="divisionList",
                        column="col-md-3",
                        options= new dropDownOption{displayname="NAME",value="INITIAL" }

                    },
                                             new reportDialog {
                        name="COSTCENTER",
                        label="CostCenter",
                        type="select",
                        listName="costcenterlist",
                        column="col-md-3",
                        options= new dropDownOption{displayname="CostCenterName",value="CostCenterName" }
                         }}
                })

        });

            // Creditors report, calling NSP_CREDITORSREPORT. Its fifteen mappings, its reportQuery
            // with FLAG again fixed at 1, its seven column sets and its drill block to partyLedger
            // largely repeat the debitors entry. A change to one of these definitions usually has
            // to be made twice, once in each entry, to keep the two reports aligned.
            ReportMaster_J_DataList.Add(new ReportMaster_J
            {
                name = "creditorsreport",
                title = "Creditors Report",
                procName = "NSP_CREDITORSREPORT",
                ProcParamVsReportParam = JsonConvert.SerializeObject(new List<ProcParamVsReportParam> {
                    new ProcParamVsReportParam { procparam= "@DATE1", reportparam= "DATE1" },
                    new ProcParamVsReportParam { procparam= "@DATE2", reportparam= "DATE2" },
                    new ProcParamVsReportParam { procparam= "@DIV", reportparam= "DIVISION" },
                    new ProcParamVsReportParam { procparam= "@FLG", reportparam= "FLAG" },
                    new ProcParamVsReportParam { procparam= "@SHOWDETAIL", reportparam= "SHOWDETAIL" },
                    new ProcParamVsReportParam { procparam= "@OPNINGONLY", reportparam= "OPENINGONLY" },
                    new ProcParamVsReportParam { procparam= "@EXNEGETIVE", reportparam= "EXCLUDENEGATIVE" },
                    new ProcParamVsReportParam { procparam= "@CostCenter", reportparam= "COSTCENTER" },
                    new ProcParamVsReportParam { procparam= "@TREE", reportparam= "GROUPWISEFORMAT" },
                    new ProcParamVsReportParam { procparam= "@D1", reportparam= "D1" },
                    new ProcParamVsReportParam { procparam= "@D2", reportparam= "D2" },
                    new ProcParamVsReportParam { procparam= "@D3", reportparam= "D3" },
                    new ProcParamVsReportParam { procparam= "@D4", reportparam= "D4" },
                    new ProcParamVsReportParam { procparam= "@AGEINGOFPARTYOPENING", reportparam= "AGEINGOFPARTYOPENING" },
                    new ProcParamVsReportParam { procparam= "@SHOWAGEINGREPORT", reportparam= "SHOWAGEINGREPORT" }

                }),

                reportGrid = JsonConvert.SerializeObject(new header
                {
                    mainHeader = new List<reportGrid>
                    {
                        new reportGrid (){ title="PARTY CODE",type="string",mappingname="ACCODE",width="10%"},
                        new reportGrid(){ title="PARTY NAME",type="string",mappingname="PARTYNAME",width="30%"},
                        new reportGrid(){ title="OPENING B/L",type="number",mappingname="OPAMNT",width="10%"},
                        new reportGrid(){ title="DR AMOUNT",type="number",mappingname="DRAMNT",width="10%"},
                        new reportGrid(){ title="CR AMOUNT",type="number",mappingname="CRAMNT",width="10%"},
                        new reportGrid(){ title="B/L AMOUNT",type="number",mappingname="AMOUNT",width="10%"}

                    },
                    replacementMainHeader =new List<reportGrid>
                    {
                        new reportGrid (){ title="PARTY CODE",type="string",mappingname="ACCODE",width="10%"},
                        new reportGrid(){ title="PARTY NAME",type="string",mappingname="PARTYNAME",width="30%"},
                        new reportGrid(){ title="OPENING B/L",type="number",mappingname="OPAMNT",width="10%"},
                        new reportGrid(){ title="RECEIVED AMOUNT",type="number",mappingname="DRAMNT",width="10%"},
                        new reportGrid(){ title="DUE AMOUNT",type="number",mappingname="DUEMANT",width="10%"}
                    },
                    replacementMainHeader2 = new List<reportGrid>
                    {
                        new reportGrid (){ title="PARTY CODE",type="string",mappingname="ACCODE",width="8%"},
                        new reportGrid(){ title="PARTY NAME",type="string",mappingname="PARTYNAME",width="20%"},
                        new reportGrid(){ title="OPENING B/L",type="number",mappingname="OPAMNT",width="8%"},
                        new reportGrid(){ title="DR AMOUNT",type="number",mappingname="DRAMNT",width="8%"},
                        new reportGrid(){ title="CR AMOUNT",type="number",mappingname="CRAMNT",width="8%"},
                        new reportGrid(){ title="B/L AMOUNT",type="number",mappingname="AMOUNT",width="8%"},
                        new reportGrid(){ title="ADDRESS",type="string",mappingname="ADDRESS",width="8%"},
                        new reportGrid(){ title="TEL NO",type="string",mappingname="PHONE",width="8%"},
                        new reportGrid(){ title="CONTACT NAME",type="string",mappingname="CONTACTNAME",width="8%"},
                        new reportGrid(){ title="DEGISNATION",type="string",mappingname="CDESIGNATION",width="8%"},
                        new reportGrid(){ title="CONTACT NO",type="string",mappingname="CCONTACT_A",width="8%"}
                     },
                    replacementMainHeader3 = new List<reportGrid>
                    {
                        new reportGrid (){ title="PARTY CODE",type="string",mappingname="ACCODE",width="8%"},
                        new reportGrid(){ title="PARTY NAME",type="string",mappingname="ACNAME",width="28%"},
                        new reportGrid(){ title="B/L AMOUNT",type="number",mappingname="BALANCE",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D1",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D2",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D3",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D4",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D5",width="8%"},
                        new reportGrid(){ title="OPENING DUES",type="number",mappingname="D6",width="8%"},
                        new reportGrid(){ title="NEGATIVE DUES",type="number",mappingname="D7",width="8%"}
                    },
                    replacementMainHeader4 = new List<reportGrid>
                    {
                        new reportGrid (){ title="PARTY NAME",type="string",mappingname="ACNAME",width="30%"},
                        new reportGrid(){ title="PARTY CODE",type="string",mappingname="ACCODE",width="10%"},
                        new reportGrid(){ title="OPENING B/L",type="number",mappingname="OPAMNT",width="10%"},
                        new reportGrid(){ title="DR AMOUNT",type="number",mappingname="DRAMNT",width="10%"},
                        new reportGrid(){ title="CR AMOUNT",type="number",mappingname="CRAMNT",width="10%"},
                        new reportGrid(){ title="B/L AMOUNT",type="number",mappingname="AMOUNT",width="10%"}
                    },
                    replacementMainHeader5 = new List<reportGrid>
                    {
                        new reportGrid (){ title="PARTY NAME",type="string",mappingname="ACNAME",width="20%"},
                        new reportGrid(){ title="PARTY CODE",type="string",mappingname="ACCODE",width="8%"},
                        new reportGrid(){ title="OPENING B/L",type="number",mappingname="OPAMNT",width="8%"},
                        new reportGrid(){ title="DR AMOUNT",type="number",mappingname="DRAMNT",width="8%"},
                        new reportGrid(){ title="CR AMOUNT",type="number",mappingname="CRAMNT",width="8%"},
                        new reportGrid(){ title="CLOSING B/L",type="number",mappingname="AMOUNT",width="8%"},
                        new reportGrid(){ title="ADDRESS",type="string",mappingname="ADDRESS",width="8%"},
                        new reportGrid(){ title="TEL NO",type="string",mappingname="PHONE",width="8%"},
                        new reportGrid(){ title="CONTACT NAME",type="string",mappingname="CONTACTNAME",width="8%"},
                        new reportGrid(){ title="DEGISNATION",type="string",mappingname="CDESIGNATION",width="8%"},
                        new reportGrid(){ title="CONTACT NO",type="string",mappingname="CCONTACT_A",width="8%"}
                     },
                    replacementMainHeader6 = new List<reportGrid>
                    {
                        new reportGrid (){ title="PARTY NAME",type="string",mappingname="ACNAME",width="28%"},
                        new reportGrid(){ title="PARTY CODE",type="string",mappingname="ACCODE",width="8%"},
                        new reportGrid(){ title="B/L AMOUNT",type="number",mappingname="BALANCE",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D1",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D2",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D3",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D4",width="8%"},
                        new reportGrid(){ title="",type="number",mappingname="D5",width="8%"},
                        new reportGrid(){ title="OPENING DUES",type="number",mappingname="D6",width="8%"},
                        new reportGrid(){ title="NEGATIVE DUES",type="number",mappingname="D7",width="8%"}
                    }

                }),

                reportQuery = JsonConvert.SerializeObject(new List<reportQuery>
                {
                    new reportQuery { param= "DATE1"},
                    new reportQuery { param= "DATE2"},
                    new reportQuery { param= "DIVISION"},
                    new reportQuery { param= "FLAG",value=1},
                    new reportQuery { param= "SHOWDETAIL"},
                    new reportQuery { param= "OPENINGONLY"},
                    new reportQuery { param= "EXCLUDENEGATIVE"},
                    new reportQuery { param= "COSTCENTER"},
                    new reportQuery { param= "GROUPWISEFORMAT"},
                    new reportQuery { param= "D1"},
                    new reportQuery { param= "D2"},
                    new reportQuery { param= "D3"},
                    new reportQuery { param= "D4"},
                    new reportQuery { param= "AGEINGOFPARTYOPENING"},
                    new reportQuery { param= "SHOWAGEINGREPORT"}
                }),





                reportDrill = JsonConvert.SerializeObject(new List<Object>
                {
                    new reportDrill{ reportName="partyLedger",
                        title="Drill To Ledger",

                         reportParam= new List<DrillParam>{
                             new  DrillParam { param="ACID", valueFrom="table" },
                             new  DrillParam { param="DIVISION", valueFrom="table" },
                             new  DrillParam { param="DATE1", valueFrom="dialog" },
                             new  DrillParam { param="DATE2", valueFrom="dialog" },
                             new  DrillParam { param="COSTCENTER", valueFrom="table" },
                             new  DrillParam { param="SHOWPRODUCTDETAIL", valueFrom="dialog" },
                             new  DrillParam { param="ShowBsDate", valueFrom="dialog" },
                             new  DrillParam { param="InSingleLedger", valueFrom="dialog" },
                             new  DrillParam { param="IsAccountLedger", valueFrom="dialog" },
                             new  DrillParam { param="REPORTBYCOSTCENTER", valueFrom="dialog" },
                             new  DrillParam { param="HASMULTILEDGER", valueFrom="dialog" },
                             new  DrillParam { param="SUMMARYREPORT", valueFrom="dialog" }
                         }}

                }),

                controls = JsonConvert.SerializeObject(new List<Object>
                {
                    new List<reportDialog>{new reportDialog {
                        // Date pair without defaults, as in the debitors dialog. In this
                        // definition these are the only controls named DATE1 and DATE2, the names
                        // the drill block marks valueFrom dialog.
                        name="DATE1",
                        label="From",
                        type="date",
                        column="col-md-3"},

                        new reportDialog {
                        name="DATE2",
                        label="To",
                        type="date",
                        column="col-md-3" },

                         new reportDialog {
                        type="reportOptions",
                             column="col-md-3",
                            reportOptions= new List<reportOptions>
                            {new reportOptions{
                                // Report Format radio, with LedgerWiseFormat = 0 and
                                // GroupWiseFormat = 1, defaulting to 0. For example, picking
                                // GroupWiseFormat sets GROUPWISEFORMAT to 1, which the mapping
                                // pairs with @TREE. The values are reversed relative to the trial
                                // balance's LEDGERWISE radio.
                                description="Report Format",
                                type="radio",
                                mappingname="GROUPWISEFORMAT",
                                 defaultValue=0,
                                options= new List<Dic>{new Dic { name="LedgerWiseFormat",value=0  },
                                                        new Dic { name="GroupWiseFormat",value=1  }
                                                       }}
                                                        }
                            }
                    },
                   new List<reportDialog>{new reportDialog {
                        // Same composite control type as in the debitors dialog, but with listName
                        // creditors. This list name is the only difference between the two
                        // dialogs.
                        type="DebitorsReportOptionsAndDueAging",
                        listName="creditors",
                        column="col-md-12"},
                   },

                    new List<reportDialog>{new reportDialog {
                        // Division defaulting to "%" and a single-select cost center without a
                        // default, matching the debitors dialog row for row.
                        name="DIVISION",
                        label="Division",
                        type="select",
                        defaultValue="%",
                        listName="divisionList",
                        column="col-md-3",
                        options= new dropDownOption{displayname="NAME",value="INITIAL" }

                    },
                                             new reportDialog {
                        name="COSTCENTER",
                        label="CostCenter",
                        type="select",
                        listName="costcenterlist",
                        column="col-md-3",
                        options= new dropDownOption{displayname="CostCenterName",value="CostCenterName" }
                         }}
                })

        });

            // Abbreviated sales register, calling NSP_ABBSALESREGISTER with only DATE1, DATE2 and
            // DIVISION. Here reportQuery is assigned before reportGrid, which only changes the
            // order in which the properties are set. The nine main columns total 10+10+10+20+5×10
            // = 100%. optionalHeader spans 3+1+1+1+1+2 = 9 columns and also totals 100%. The four
            // AMOUNT columns are told apart only by mappingname, and one of them, "ZERO RATED",
            // contains a space.
            ReportMaster_J_DataList.Add(new ReportMaster_J
            {
                name = "abbreviatedsalesreport",
                title = "Abbreviated Sales Register Report",
                procName = "NSP_ABBSALESREGISTER",
                ProcParamVsReportParam = JsonConvert.SerializeObject(new List<ProcParamVsReportParam> {
                    new ProcParamVsReportParam { procparam= "@DATE1", reportparam= "DATE1" },
                    new ProcParamVsReportParam { procparam= "@DATE2", reportparam= "DATE2" },
                    new ProcParamVsReportParam { procparam= "@DIV", reportparam= "DIVISION" }
                }),
                reportQuery = JsonConvert.SerializeObject(new List<reportQuery>
                {
                    new reportQuery { param= "DATE1"},
                    new reportQuery { param= "DATE2"},
                    new reportQuery { param= "DIVISION"}
                }),

                reportGrid = JsonConvert.SerializeObject(new header
                {
                    mainHeader = new List<reportGrid>
                    {
                        new reportGrid (){ title="DATE",type="string",mappingname="BSDATE",width="10%"},
                        new reportGrid(){ title="INVOICE NO",type="string",mappingname="VOUCHER",width="10%"},
                        new reportGrid(){ title="CUSTOMER VAT NO",type="string",mappingname="VATNO",width="10%"},
                        new reportGrid(){ title="CUSTOMER NAME",type="string",mappingname="PARTICULAR",width="20%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="NETSALES",width="10%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="NONTAXBLE",width="10%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="ZERO RATED",width="10%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="TAXABLE",width="10%"},
                        new reportGrid(){ title="TAX",type="number",mappingname="VAT",width="10%"},

                    },
                    optionalHeader = new List<reportGrid>
                    {
                         new reportGrid(){ title="INVOICE",width="30%",colspan=3},
                         new reportGrid(){ title="",width="20%",},
                         new reportGrid(){ title="TOTAL SALES",width="10%"},
                         new reportGrid(){ title="NON TAXABLE SALES",width="10%"},
                         new reportGrid(){ title="ZERO RATED SALES",width="10%"},
                         new reportGrid(){ title="TAXABLE SALES",colspan=2,width="20%"}
                    }
                }),

                controls = JsonConvert.SerializeObject(new List<Object>
                {
                    new List<reportDialog>{new reportDialog {
                        // A single dialog row: dates without defaults and division defaulting to
                        // "%". There are no option controls, in line with the three-parameter
                        // mapping.
                        name="DATE1",
                        label="From",
                        type="date",
                        column="col-md-3"},

                        new reportDialog {
                        name="DATE2",
                        label="To",
                        type="date",
                        column="col-md-3" },

                         new reportDialog {
                        name="DIVISION",
                        label="Division",
                        type="select",
                        defaultValue="%",
                        listName="divisionList",
                        column="col-md-3",
                        options= new dropDownOption{displayname="NAME",value="INITIAL" }

                    }
                    }

                })
            });

            // VAT sales register, calling NSP_VATSALESREGISTERDETAILS with five mappings,
            // including TERMINAL as @TMR and WITHABB as @WITHABB. TERMINAL has no fixed value and
            // no dialog control here. The grid layout matches the abbreviated register, but the
            // mappingnames differ (VCHRNO, PARTICULARS, NET, NONTAXABLE, ZERORATED, VATAMNT), so
            // the two grids cannot share one column list.
            ReportMaster_J_DataList.Add(new ReportMaster_J
            {
                name = "vatsalesregistery",
                title = "VAT Sales Register",
                procName = "NSP_VATSALESREGISTERDETAILS",
                ProcParamVsReportParam = JsonConvert.SerializeObject(new List<ProcParamVsReportParam> {
                    new ProcParamVsReportParam { procparam= "@DATE1", reportparam= "DATE1" },
                    new ProcParamVsReportParam { procparam= "@DATE2", reportparam= "DATE2" },
                    new ProcParamVsReportParam { procparam= "@DIV", reportparam= "DIVISION" },
                    new ProcParamVsReportParam { procparam= "@TMR", reportparam= "TERMINAL" },
                    new ProcParamVsReportParam { procparam= "@WITHABB", reportparam= "WITHABB" }
                }),

                reportQuery = JsonConvert.SerializeObject(new List<reportQuery>
                {
                    new reportQuery { param= "DATE1"},
                    new reportQuery { param= "DATE2"},
                    new reportQuery { param= "DIVISION"},
                    new reportQuery { param= "TERMINAL"},
                     new reportQuery { param= "WITHABB"}
                }),

                reportGrid = JsonConvert.SerializeObject(new header
                {
                    mainHeader = new List<reportGrid>
                    {
                        new reportGrid (){ title="DATE",type="string",mappingname="BSDATE",width="10%"},
                        new reportGrid(){ title="INVOICE NO",type="string",mappingname="VCHRNO",width="10%"},
                        new reportGrid(){ title="CUSTOMER VAT NO",type="string",mappingname="VATNO",width="10%"},
                        new reportGrid(){ title="CUSTOMER NAME",type="string",mappingname="PARTICULARS",width="20%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="NET",width="10%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="NONTAXABLE",width="10%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="ZERORATED",width="10%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="TAXABLE",width="10%"},
                        new reportGrid(){ title="TAX",type="number",mappingname="VATAMNT",width="10%"},

                    },
                    optionalHeader = new List<reportGrid>
                    {
                         new reportGrid(){ title="INVOICE",width="30%",colspan=3},
                         new reportGrid(){ title="",width="20%",},
                         new reportGrid(){ title="TOTAL SALES",width="10%"},
                         new reportGrid(){ title="NON TAXABLE SALES",width="10%"},
                         new reportGrid(){ title="ZERO RATED SALES",width="10%"},
                         new reportGrid(){ title="TAXABLE SALES",colspan=2,width="20%"}
                    }
                }),

                controls = JsonConvert.SerializeObject(new List<Object>
                {
                    new List<reportDialog>{new reportDialog {
                        // One row: dates, division and WITHABB. WITHABB uses the type string
                        // rcheckbox instead of checkbox. It defaults to 1, while every checkbox of
                        // type checkbox in this catalogue defaults to 0.
                        name="DATE1",
                        label="From",
                        type="date",
                        column="col-md-3"},

                        new reportDialog {
                        name="DATE2",
                        label="To",
                        type="date",
                        column="col-md-3" },

                         new reportDialog {
                        name="DIVISION",
                        label="Division",
                        type="select",
                        defaultValue="%",
                        listName="divisionList",
                        column="col-md-3",
                        options= new dropDownOption{displayname="NAME",value="INITIAL" }

                    },
                         new reportDialog {
                        name="WITHABB",
                        label="Show Tax Invoice Only",
                        type="rcheckbox",
                        defaultValue=1,
                        column="col-md-4" }
                    }

                })
            });

            // Credit note register, calling NSP_CREDITNOTEREGISTER. TERMINAL has the fixed value
            // "%", a string, while the other fixed reportQuery values in this catalogue are
            // integers. TERMINAL has no control. The ten main columns total 4×9+12+4×9+16 = 100%.
            // optionalHeader spans 3+1+1+1+1+2+1 = 10 columns, with widths 27+12+9+9+9+18+16 =
            // 100%. The trailing comma after the last query entry is legal and adds no element.
            ReportMaster_J_DataList.Add(new ReportMaster_J
            {
                name = "creditnotesalesregister",
                title = "Credit Note Sales Register",
                procName = "NSP_CREDITNOTEREGISTER",
                ProcParamVsReportParam = JsonConvert.SerializeObject(new List<ProcParamVsReportParam> {
                    new ProcParamVsReportParam { procparam= "@DATE1", reportparam= "DATE1" },
                    new ProcParamVsReportParam { procparam= "@DATE2", reportparam= "DATE2" },
                    new ProcParamVsReportParam { procparam= "@DIV", reportparam= "DIVISION" },
                    new ProcParamVsReportParam { procparam= "@TMR", reportparam= "TERMINAL" }
                }),

                reportQuery = JsonConvert.SerializeObject(new List<reportQuery>
                {
                    new reportQuery { param= "DATE1"},
                    new reportQuery { param= "DATE2"},
                    new reportQuery { param= "DIVISION"},
                     new reportQuery { param= "TERMINAL" ,value="%"},
                }),

                reportGrid = JsonConvert.SerializeObject(new header
                {
                    mainHeader = new List<reportGrid>
                    {
                        new reportGrid (){ title="DATE",type="string",mappingname="BSDATE",width="9%"},
                        new reportGrid(){ title="INVOICE NO",type="string",mappingname="VCHRNO",width="9%"},
                        new reportGrid(){ title="CUSTOMER VAT NO",type="string",mappingname="VATNO",width="9%"},
                        new reportGrid(){ title="CUSTOMER NAME",type="string",mappingname="PARTICULARS",width="12%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="NET",width="9%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="NONTAXABLE",width="9%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="ZERORATED",width="9%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="TAXABLE",width="9%"},
                        new reportGrid(){ title="VAT",type="number",mappingname="VATAMNT",width="9%"},
                        new reportGrid(){ title="",type="string",mappingname="REMARKS",width="16%"},

                    },
                    optionalHeader = new List<reportGrid>
                    {
                         new reportGrid(){ title="INVOICE",width="27%",colspan=3},
                         new reportGrid(){ title="",width="12%",},
                         new reportGrid(){ title="TOTAL SALES",width="9%"},
                         new reportGrid(){ title="NON TAXABLE SALES",width="9%"},
                         new reportGrid(){ title="ZERO RATED SALES",width="9%"},
                         new reportGrid(){ title="TAXABLE SALES",colspan=2,width="18%"},
                         new reportGrid(){ title="REMARKS",width="16%"}
                    }
                }),

                controls = JsonConvert.SerializeObject(new List<Object>
                {
                    new List<reportDialog>{new reportDialog {
                        // Dates without defaults and division defaulting to "%"; TERMINAL is
                        // covered only by the fixed value above.
                        name="DATE1",
                        label="From",
                        type="date",
                        column="col-md-3"},

                        new reportDialog {
                        name="DATE2",
                        label="To",
                        type="date",
                        column="col-md-3" },

                         new reportDialog {
                        name="DIVISION",
                        label="Division",
                        type="select",
                        defaultValue="%",
                        listName="divisionList",
                        column="col-md-3",
                        options= new dropDownOption{displayname="NAME",value="INITIAL" }
                    }
                    }

                })
            });

            // Annex 7 report, calling VIEW_ANNEX7 with only the two date mappings and no division
            // parameter. The grid has fourteen columns, one at 8% and thirteen at 7%, which adds
            // up to 8+13×7 = 99%. Each mappingname is an upper-case, underscore-joined key that
            // must match the returned column name exactly for that column to be filled.
            ReportMaster_J_DataList.Add(new ReportMaster_J
            {
                name = "annex7",
                title = "Annex 7 Report",
                procName = "VIEW_ANNEX7",
                ProcParamVsReportParam = JsonConvert.SerializeObject(new List<ProcParamVsReportParam> {
                    new ProcParamVsReportParam { procparam= "@DATE1", reportparam= "DATE1" },
                    new ProcParamVsReportParam { procparam= "@DATE2", reportparam= "DATE2" }
                }),

                reportQuery = JsonConvert.SerializeObject(new List<reportQuery>
                {
                    new reportQuery { param= "DATE1"},
                    new reportQuery { param= "DATE2"}
                }),

                reportGrid = JsonConvert.SerializeObject(new header
                {
                    mainHeader = new List<reportGrid>
                    {
                        new reportGrid (){ title="FISCAL YEAR",type="string",mappingname="FISCAL_YEAR",width="7%"},
                        new reportGrid(){ title="BILL NO",type="string",mappingname="BILL_NO",width="7%"},
                        new reportGrid(){ title="CUSTOMER NAME",type="string",mappingname="CUSTOMER_NAME",width="8%"},
                        new reportGrid(){ title="CUSTOMER PAN",type="string",mappingname="CUSTOMER_PAN",width="7%"},
                        new reportGrid(){ title="BILL DATE",type="string",mappingname="BILL_DATE",width="7%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="AMOUNT",width="7%"},
                        new reportGrid(){ title="DISCOUNT",type="number",mappingname="DISCOUNT",width="7%"},
                        new reportGrid(){ title="TAXABLE AMOUNT",type="number",mappingname="TAXABLE_AMOUNT",width="7%"},
                        new reportGrid(){ title="TAX AMOUNT",type="number",mappingname="TAX_AMOUNT",width="7%"},
                        new reportGrid(){ title="IS PRINTED",type="string",mappingname="IS_PRINTED",width="7%"},
                        new reportGrid(){ title="IS ACTIVE",type="string",mappingname="IS_ACTIVE",width="7%"},
                        new reportGrid(){ title="PRINTED TIME",type="number",mappingname="PRINTED_TIME",width="7%"},
                        new reportGrid(){ title="ENTERED  BY",type="string",mappingname="ETERED_BY",width="7%"},
                        new reportGrid(){ title="PRINTED BY",type="string",mappingname="PRINTED_BY",width="7%"}
                    }
                }),

                controls = JsonConvert.SerializeObject(new List<Object>
                {
                    new List<reportDialog>{new reportDialog {
                        // The dialog is one row with just the two dates, neither with a default,
                        // which matches the two entries in both parameter lists.
                        name="DATE1",
                        label="From",
                        type="date",
                        column="col-md-3"},

                        new reportDialog {
                        name="DATE2",
                        label="To",
                        type="date",
                        column="col-md-3" }
                    }

                })
            });

            // User-wise sales collection, with six mappings. The division parameter is written
            // @div in lower case here, while most other entries write @DIV. VCHR1, SMODE and USER
            // keep the same names on both sides. The fifteen grid columns are Party at 9% and
            // fourteen others at 6.5%, totalling 9+14×6.5 = 100%.
            ReportMaster_J_DataList.Add(new ReportMaster_J
            {
                name = "salescollectionuserwise",
                title = "User Wise Sales Collection",
                procName = "NSP_GROUPLEDGER",
                ProcParamVsReportParam = JsonConvert.SerializeObject(new List<ProcParamVsReportParam> {
                    new ProcParamVsReportParam { procparam= "@DATE1", reportparam= "DATE1" },
                    new ProcParamVsReportParam { procparam= "@DATE2", reportparam= "DATE2" },
                    new ProcParamVsReportParam { procparam= "@div", reportparam= "DIVISION" },
                    new ProcParamVsReportParam { procparam= "@VCHR1", reportparam= "VCHR1" },
                    new ProcParamVsReportParam { procparam= "@SMODE", reportparam= "SMODE" },
                    new ProcParamVsReportParam { procparam= "@USER", reportparam= "USER" }
                }),

                reportQuery = JsonConvert.SerializeObject(new List<reportQuery>
                {
                    new reportQuery { param= "DATE1"},
                    new reportQuery { param= "DATE2"},
                    new reportQuery { param= "DIVISION"},
                    new reportQuery { param= "VCHR1"},
                    new reportQuery { param= "SMODE"},
                    new reportQuery { param= "USER"}
                }),

                reportGrid = JsonConvert.SerializeObject(new header
                {
                    mainHeader = new List<reportGrid>
                    {
                        new reportGrid (){ title="Date",type="string",mappingname="ACNAME",width="6.5%"},
                        new reportGrid(){ title="BS Date",type="string",mappingname="OPENING_BL",width="6.5%"},
                        new reportGrid(){ title="Voucher",type="string",mappingname="O_DRCR",width="6.5%"},
                        new reportGrid(){ title="RefNo",type="string",mappingname="RUNNING_DR",width="6.5%"},
                        new reportGrid(){ title="Party",type="string",mappingname="RUNNING_CR",width="9%"},
                        new reportGrid(){ title="Gross Amnt",type="number",mappingname="CLOSING_BL",width="6.5%"},
                        new reportGrid(){ title="Discount",type="number",mappingname="C_DRCR",width="6.5%"},
                        new reportGrid(){ title="Net Sales",type="number",mappingname="C_DRCR",width="6.5%"},
                        new reportGrid(){ title="Vat Amnt",type="number",mappingname="C_DRCR",width="6.5%"},
                        new reportGrid(){ title="Net Amnt",type="number",mappingname="C_DRCR",width="6.5%"},
                        new reportGrid(){ title="Cash Sales",type="number",mappingname="C_DRCR",width="6.5%"},
                        new reportGrid(){ title="C Card Sales",type="number",mappingname="C_DRCR",width="6.5%"},
                        new reportGrid(){ title="Credit Sales",type="number",mappingname="C_DRCR",width="6.5%"},
                        new reportGrid(){ title="Time",type="number",mappingname="C_DRCR",width="6.5%"},
                        new reportGrid(){ title="Authorized By",type="string",mappingname="C_DRCR",width="6.5%"}
                    }
                }),

                controls = JsonConvert.SerializeObject(new List<Object>
                {
                    new List<reportDialog>{new reportDialog {
                        // First row: dates, a USER select defaulting to "%" that reads userlist
                        // and uses UNAME for both display and value, and an All Users checkbox
                        // defaulting to 0. The tranactivitylog dialog also reads userlist but uses
                        // the field username.
                        name="DATE1",
                        label="From",
                        type="date",
                        column="col-md-3"},
                        new reportDialog {
                        name="DATE2",
                        label="To",
                        type="date",
                        column="col-md-3" },

                        new reportDialog {
                        name="USER",
                        label="User Selection",
                        type="select",
                        defaultValue="%",
                        listName="userlist",
                        column="col-md-3",
                        options= new dropDownOption{displayname="UNAME",value="UNAME" }
                    },
                        new reportDialog {
                        name="",
                        label="All Users",
                        type="checkbox",
                        defaultValue=0,
                        column="col-md-2" }

                    },
                        new List<reportDialog>{new reportDialog {
                        // Second row: division, an SMODE select from salesmodelist with no default
                        // that uses the NAME and INITIAL fields like division, and a VCHR1
                        // checkbox labelled Include Sales Return, defaulting to 0 and paired with
                        // @VCHR1.
                        name="DIVISION",
                        label="Division",
                        type="select",
                        defaultValue="%",
                        listName="divisionList",
                        column="col-md-3",
                        options= new dropDownOption{displayname="NAME",value="INITIAL" }

                    },
                        new reportDialog {
                        name="SMODE",
                        label="Sales Mode",
                        type="select",
                        listName="salesmodelist",
                        column="col-md-3",
                        options= new dropDownOption{displayname="NAME",value="INITIAL" }


                    },
                        new reportDialog {
                        name="VCHR1",
                        label="Include Sales Return",
                        type="checkbox",
                        defaultValue=0,
                        column="col-md-3" }

                    }
                })

        });

            // Purchase register, calling sp_PurchaseRegister. The division procedure parameter is
            // @DIVISION instead of @DIV. The twelve main columns total 7+7+7+13+6×8+9+9 = 100%.
            // optionalHeader spans 3+1+1+1+2+2+2 = 12 columns, with widths 21+13+8+8+16+16+18 =
            // 100%. The mappingnames here are mixed-case words with spaces, such as "Bill No" and
            // "Supplier PAN", unlike the keys of the other reports.
            ReportMaster_J_DataList.Add(new ReportMaster_J
            {
                name = "purchaseregisterreport",
                title = "Purchase Register Report",
                procName = "sp_PurchaseRegister",
                ProcParamVsReportParam = JsonConvert.SerializeObject(new List<ProcParamVsReportParam> {
                    new ProcParamVsReportParam { procparam= "@DATE1", reportparam= "DATE1" },
                    new ProcParamVsReportParam { procparam= "@DATE2", reportparam= "DATE2" },
                    new ProcParamVsReportParam { procparam= "@DIVISION", reportparam= "DIVISION" }
                }),

                reportQuery = JsonConvert.SerializeObject(new List<reportQuery>
                {
                    new reportQuery { param= "DATE1"},
                    new reportQuery { param= "DATE2"},
                    new reportQuery { param= "DIVISION"}
                }),

                reportGrid = JsonConvert.SerializeObject(new header
                {
                    mainHeader = new List<reportGrid>
                    {
                        new reportGrid (){ title="DATE",type="string",mappingname="Miti",width="7%"},
                        new reportGrid(){ title="INVOICE NO",type="string",mappingname="Bill No",width="7%"},
                        new reportGrid(){ title="SUPPLIER VAT NO",type="string",mappingname="Supplier PAN",width="7%"},
                        new reportGrid(){ title="SUPPLIER NAME",type="string",mappingname="Supplier Name",width="13%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="Total Amount",width="8%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="Non Taxable Amount",width="8%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="Purchase Amount",width="8%"},
                        new reportGrid(){ title="TAX",type="number",mappingname="Tax Amount",width="8%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="Import Purchase Amount",width="8%"},
                        new reportGrid(){ title="TAX",type="number",mappingname="Tax Amount",width="8%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="Capitalized Purchase Amount",width="9%"},
                        new reportGrid(){ title="TAX",type="number",mappingname="Tax Amount",width="9%"}

                    },
                    optionalHeader = new List<reportGrid>
                    {
                         new reportGrid(){ title="INVOICE",width="21%",colspan=3},
                         new reportGrid(){ title="",width="13%",},
                         new reportGrid(){ title="TOTAL",width="8%"},
                         new reportGrid(){ title="NON TAXABLE",width="8%"},
                         new reportGrid(){ title="TAXABLE PURCHASE",width="16%",colspan=2},
                         new reportGrid(){ title="TAXABLE IMPORT",colspan=2,width="16%"},
                         new reportGrid(){ title="CAPITAL TAXABLE PURCHASE/IMPORT",colspan=2,width="18%"}
                    }
                }),

                controls = JsonConvert.SerializeObject(new List<Object>
                {
                    new List<reportDialog>{new reportDialog {
                        // Dates without defaults and division defaulting to "%", the same single
                        // row as the other register reports.
                        name="DATE1",
                        label="From",
                        type="date",
                        column="col-md-3"},

                        new reportDialog {
                        name="DATE2",
                        label="To",
                        type="date",
                        column="col-md-3" },

                         new reportDialog {
                        name="DIVISION",
                        label="Division",
                        type="select",
                        defaultValue="%",
                        listName="divisionList",
                        column="col-md-3",
                        options= new dropDownOption{displayname="NAME",value="INITIAL" }

                    }
                    }

                })

        });

            // Debit note register, calling sp_DebitNoteRegister with the same three mappings as
            // the purchase register, including @DIVISION. The thirteen main columns total
            // 7+7+7+14+8×7+9 = 100%. optionalHeader spans 3+1+1+1+2+2+2+1 = 13 columns, one group
            // per main column. The three tax columns use the distinct keys Tax Amount, Tax
            // Amount_A and Tax Amount_B.
            ReportMaster_J_DataList.Add(new ReportMaster_J
            {
                name = "debitnoteregisterreport",
                title = "Debit Note Register Report",
                procName = "sp_DebitNoteRegister",
                ProcParamVsReportParam = JsonConvert.SerializeObject(new List<ProcParamVsReportParam> {
                    new ProcParamVsReportParam { procparam= "@DATE1", reportparam= "DATE1" },
                    new ProcParamVsReportParam { procparam= "@DATE2", reportparam= "DATE2" },
                    new ProcParamVsReportParam { procparam= "@DIVISION", reportparam= "DIVISION" }
                }),

                reportQuery = JsonConvert.SerializeObject(new List<reportQuery>
                {
                    new reportQuery { param= "DATE1"},
                    new reportQuery { param= "DATE2"},
                    new reportQuery { param= "DIVISION"}
                }),

                reportGrid = JsonConvert.SerializeObject(new header
                {
                    mainHeader = new List<reportGrid>
                    {
                        new reportGrid (){ title="DATE",type="string",mappingname="Miti",width="7%"},
                        new reportGrid(){ title="INVOICE NO",type="string",mappingname="Bill No",width="7%"},
                        new reportGrid(){ title="SUPPLIER VAT NO",type="string",mappingname="Supplier PAN",width="7%"},
                        new reportGrid(){ title="SUPPLIER NAME",type="string",mappingname="Supplier Name",width="14%"},
                        new reportGrid(){ title="D-NOTE VALUE",type="number",mappingname="Total Amount",width="7%"},
                        new reportGrid(){ title="D-NOTE AMNT",type="number",mappingname="Non Taxable Amount",width="7%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="Purchase Amount",width="7%"},
                        new reportGrid(){ title="TAX",type="number",mappingname="Tax Amount",width="7%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="Import Purchase Amount",width="7%"},
                        new reportGrid(){ title="TAX",type="number",mappingname="Tax Amount_A",width="7%"},
                        new reportGrid(){ title="AMOUNT",type="number",mappingname="Capitalized Purchase Amount",width="7%"},
                        new reportGrid(){ title="TAX",type="number",mappingname="Tax Amount_B",width="7%"},
                        new reportGrid(){ title="",type="string",mappingname="REMARKS",width="9%"}

                    },
                    optionalHeader = new List<reportGrid>
                    {
                         new reportGrid(){ title="INVOICE",width="21%",colspan=3},
                         new reportGrid(){ title="TOTAL",width="14%",},
                         new reportGrid(){ title="TOTAL",width="7%"},
                         new reportGrid(){ title="NON TAXABLE",width="7%"},
                         new reportGrid(){ title="TAXABLE DEBIT NOTE",width="14%",colspan=2},
                         new reportGrid(){ title="TAXABLE IMPORT DEBIT NOTE",colspan=2,width="14%"},
                         new reportGrid(){ title="TAXABLE CAPITALIZED DEBIT NOTE",colspan=2,width="24%"},
                         new reportGrid(){ title="REMARKS",width="9%"}
                    }
                }),

                controls = JsonConvert.SerializeObject(new List<Object>
                {
                    new List<reportDialog>{new reportDialog {
                        // One row: dates without defaults and division defaulting to "%", the same
                        // shape as the purchase register dialog.
                        name="DATE1",
                        label="From",
                        type="date",
                        column="col-md-3"},

                        new reportDialog {
                        name="DATE2",
                        label="To",
                        type="date",
                        column="col-md-3" },

                         new reportDialog {
                        name="DIVISION",
                        label="Division",
                        type="select",
                        defaultValue="%",
                        listName="divisionList",
                        column="col-md-3",
                        options= new dropDownOption{displayname="NAME",value="INITIAL" }

                    }
                    }

                })

        });

            // Transaction activities log, calling sp_UserWLogDetail. No procedure parameter here
            // shares its report name: DATE1 goes to @SDate, DATE2 to @EDate, USER to @UserID, HOST
            // to @HostNM, FORM to @FormNM, ACTION to @ActionNM and FLAG to @Flg. Within this
            // definition, the mapping list is the only link between the two sets of names. HOST
            // has no control. The three column sets total 100% each: 30+7×10, 10+20+7×10, and
            // 10+15+10+10+10+15+10+20.
            ReportMaster_J_DataList.Add(new ReportMaster_J
            {
                name = "tranactivitylog",
                title = "Transaction Activities Log",
                procName = "sp_UserWLogDetail",
                ProcParamVsReportParam = JsonConvert.SerializeObject(new List<ProcParamVsReportParam> {
                    new ProcParamVsReportParam { procparam= "@SDate", reportparam= "DATE1" },
                    new ProcParamVsReportParam { procparam= "@EDate", reportparam= "DATE2" },
                    new ProcParamVsReportParam { procparam= "@UserID", reportparam= "USER" },
                    new ProcParamVsReportParam { procparam= "@HostNM", reportparam= "HOST" },
                    new ProcParamVsReportParam { procparam= "@FormNM", reportparam= "FORM" },
                    new ProcParamVsReportParam { procparam= "@ActionNM", reportparam= "ACTION" },
                    new ProcParamVsReportParam { procparam= "@Flg", reportparam= "FLAG" }
                }),

                reportQuery = JsonConvert.SerializeObject(new List<reportQuery>
                {
                    new reportQuery { param= "DATE1"},
                    new reportQuery { param= "DATE2"},
                    new reportQuery { param= "USER"},
                    new reportQuery { param= "HOST"},
                    new reportQuery { param= "FORM"},
                    new reportQuery { param= "ACTION"},
                    new reportQuery { param= "FLAG"}
                }),

                reportGrid = JsonConvert.SerializeObject(new header
                {
                    mainHeader = new List<reportGrid>
                    {
                        new reportGrid (){ title="UserName",type="string",mappingname="UserId",width="30%"},
                        new reportGrid(){ title="New Entry",type="number",mappingname="TOT_NEW",width="10%"},
                        new reportGrid(){ title="Edit",type="number",mappingname="TOT_EDIT",width="10%"},
                        new reportGrid(){ title="Delete",type="number",mappingname="TOT_DELETE",width="10%"},
                        new reportGrid(){ title="Re-Print",type="number",mappingname="TOT_REPRINT",width="10%"},
                        new reportGrid(){ title="View",type="number",mappingname="TOT_VIEW",width="10%"},
                        new reportGrid(){ title="Import/Export",type="number",mappingname="TOT_IMP_EXP",width="10%"},
                        new reportGrid(){ title="Backup/Restore",type="number",mappingname="TOT_BKP_RES",width="10%"}

                    },
                    replacementMainHeader =new List<reportGrid>
                    {
                        new reportGrid (){ title="UserName",type="string",mappingname="UserId",width="10%"},
                        new reportGrid(){ title="Form Name",type="string",mappingname="FormName",width="20%"},
                        new reportGrid(){ title="New Entry",type="number",mappingname="TOT_NEW",width="10%"},
                        new reportGrid(){ title="Edit",type="number",mappingname="TOT_EDIT",width="10%"},
                        new reportGrid(){ title="Delete",type="number",mappingname="TOT_DELETE",width="10%"},
                        new reportGrid(){ title="Re-Print",type="number",mappingname="TOT_REPRINT",width="10%"},
                        new reportGrid(){ title="View",type="number",mappingname="TOT_VIEW",width="10%"},
                        new reportGrid(){ title="Import/Export",type="number",mappingname="TOT_IMP_EXP",width="10%"},
                        new reportGrid(){ title="Backup/Restore",type="number",mappingname="TOT_BKS_RKS",width="10%"}
                    },
                    replacementMainHeader2 = new List<reportGrid>
                    {
                        new reportGrid (){ title="UserName",type="string",mappingname="UserId",width="10%"},
                        new reportGrid(){ title="Form Name",type="string",mappingname="FormName",width="15%"},
                        new reportGrid(){ title="Date",type="number",mappingname="TrnDate",width="10%"},
                        new reportGrid(){ title="Time",type="number",mappingname="Trn Time",width="10%"},
                        new reportGrid(){ title="Action",type="string",mappingname="TrnMode",width="10%"},
                        new reportGrid(){ title="Work Detail",type="string",mappingname="WorkDetail",width="15%"},
                        new reportGrid(){ title="Vchr No",type="string",mappingname="VchrNo",width="10%"},
                        new reportGrid(){ title="Remarks",type="string",mappingname="Remarks",width="20%"}
                     }

                }),

                controls = JsonConvert.SerializeObject(new List<Object>
                {
                    new List<reportDialog>{new reportDialog {
                        // First row: dates without defaults and the FLAG radio.
                        name="DATE1",
                        label="From",
                        type="date",
                        column="col-md-3"},
                        new reportDialog {
                        name="DATE2",
                        label="To",
                        type="date",
                        column="col-md-3" },

                        new reportDialog {
                        type="reportOptions",
                             column="col-md-3",
                            reportOptions= new List<reportOptions>
                            {new reportOptions{
                                // FLAG radio with three choices: Summary(UserWise) = 3 as the
                                // default, Summary = 2 and Detail Report = 1. They are listed in
                                // descending value order, and the integer value is what gets set,
                                // not the position. The entry has three column sets and three FLAG
                                // values, but nothing in this method ties one to the other.
                                description="Report Option",
                                type="radio",
                                mappingname="FLAG",
                                defaultValue=3,
                                options= new List<Dic>{new Dic { name="Summary(UserWise)",value=3 },
                                                        new Dic { name="Summary",value=2 },
                                                        new Dic { name="Detail Report",value=1  }
                                                       }}
                                                        }
                            }

                    },
                        new List<reportDialog>{new reportDialog {
                        // Second row: USER, FORM and ACTION selects, each defaulting to "%". USER
                        // reads userlist with username as display and value. FORM reads formlist
                        // with NAME and INITIAL like division. ACTION reads actionlist with action
                        // as both display and value.
                        name="USER",
                        label="User",
                        type="select",
                        defaultValue="%",
                        listName="userlist",
                        column="col-md-3",
                        options= new dropDownOption{displayname="username",value="username" }

                    },
                         new reportDialog {
                        name="FORM",
                        label="Entry Form",
                        type="select",
                        defaultValue="%",
                        listName="formlist",
                        column="col-md-3",
                        options= new dropDownOption{displayname="NAME",value="INITIAL" }


                    },
                         new reportDialog {
                        name="ACTION",
                        label="Action",
                        type="select",
                        defaultValue="%",
                        listName="actionlist",
                        column="col-md-3",
                        options= new dropDownOption{displayname="action",value="action" }

                    }
                    }
                })

        });

        }

    }

}
