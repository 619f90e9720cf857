/*
 * Serves HTTP GET actions that check whether payroll was processed, fetch vacation, rejoin and
 * document data, build the approval report grid, count pending approvals, list approval remarks,
 * and look up device-linked, linked and offline document details. Every action first copies the
 * caller's company, user, role or language into SessionManager, and only then runs its data calls.
 * Data is read in one of two ways: SQL text built in the method and run through ReportLayout, or a
 * stored procedure name with an ordered ArrayList passed to General.Get or DBHandler. Each result
 * returns with status 200, as a DataSet, a DataTable, a list of dictionaries or a plain message
 * string, so callers must tell "not found" and "ErrorMessage:" replies apart by their content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using PACT.VIEWMODEL;
using Newtonsoft.Json;
using MelnoTor._0.Models;


namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {

        /// <summary>
        /// Returns a one-item list holding a single dictionary whose "Msg" key is "Payroll
        /// Processed" when at least one INV_DocDetails row for cost center 40054 has a DueDate
        /// equal to PayrollMonth, and "No Payroll Processed" otherwise. When EmpID is above zero,
        /// only rows linked to that employee through COM_DocCCData count.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage CheckIsPayrollProcessed(int CompanyIndex, int EmpID, string PayrollMonth, int UserID, int RoleID, int LanguageID)
        {
            List<Dictionary<string, string>> lstRows = new List<Dictionary<string, string>>();
            Dictionary<string, string> dctRow = new Dictionary<string, string>();

            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            string sSQL = @"Select a.VoucherNo 
                          FROM INV_DocDetails a WITH(NOLOCK) ";

            // The join to alias b is added under the same EmpID > 0 test as the dcCCNID51 filter
            // below, so the filter never refers to a missing alias; EmpID 0 checks whether any
            // payroll exists for the month.
            if (Convert.ToInt64(EmpID) > 0)
            {
                sSQL += @" JOIN COM_DocCCData b WITH(NOLOCK) ON b.InvDocDetailsID=a.InvDocDetailsID ";
            }

            // PayrollMonth is quoted text that SQL Server converts to DATETIME, so it must be a
            // date string the server can parse; a null becomes an empty string, and single quotes
            // are doubled to keep the value inside the literal.
            sSQL += @" Where a.CostCenterID=40054 AND CONVERT(DATETIME,a.DueDate)=CONVERT(DATETIME,'" + (PayrollMonth ?? string.Empty).Replace("'", "''") + @"') ";

            if (Convert.ToInt64(EmpID) > 0)
            {
                sSQL += @" AND b.dcCCNID51=" + EmpID;
            }
            Logger.DebugLog("CheckIsPayrollProcessed", sSQL, "");

            ReportLayout oDLayout = new ReportLayout();
            DataTable dt = oDLayout.GetDataTable( sSQL );

            // A null table and a table with no rows both give the "No Payroll Processed" reply.
            if (dt != null && dt.Rows.Count > 0)
            {
                dctRow.Add("Msg", "Payroll Processed");
                lstRows.Add(dctRow);
            }
            else
            {
                dctRow.Add("Msg", "No Payroll Processed");
                lstRows.Add(dctRow);
            }


            return Request.CreateResponse<List<Dictionary<string, string>>>(HttpStatusCode.OK, lstRows);
        }

        
        /// <summary>
        /// Packs seven positional values for GetEmployeePayrollInfo, so the order of the Add calls
        /// must match what that method expects; the whole DataSet is returned only when its first
        /// table has rows.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetEmployeeVacatioDaysInfo(int CompanyIndex, int EmpID, int LeaveCompID, DateTime dtDate, int AccountingMonth, int UserID, int RoleID, int LanguageID, int Flag)
        {
            SessionManager.CompanyIndex = CompanyIndex;

            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.AccountingFromMonth = AccountingMonth;

            ArrayList prmsVaca = new ArrayList();
            prmsVaca.Add(EmpID);
            prmsVaca.Add(LeaveCompID);
            // The "/" in this custom format is the current culture's date separator, and MMM uses
            // its month abbreviation; under an invariant culture, day 5 of March gives text
            // starting "05/Mar/".
            prmsVaca.Add(Convert.ToDateTime(dtDate).ToString("dd/MMM/yyyy"));
            prmsVaca.Add(Flag);
            prmsVaca.Add(AccountingMonth);
            // Reads back the value just assigned from the UserID parameter, so it equals that
            // argument.
            prmsVaca.Add(SessionManager.UserID);
            prmsVaca.Add(SessionManager.LanguageID);

            DBHandler oDb = new DBHandler();
            DataSet ds = oDb.GetEmployeePayrollInfo(SessionManager.CompanyIndex, prmsVaca);

            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse<DataSet>(HttpStatusCode.OK, ds);
            }
            else
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "No Record Found");
            }
        }

        /// <summary>
        /// Calls spPAY_ExtGetCompensatoryLeaveDates with the rejoin date text, employee, user and
        /// language in that positional order, and returns the DataSet only when its first table has
        /// rows.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetRejoinDateDetails(int CompanyIndex, int EmpID, DateTime rjDate, int UserID, int LanguageID)
        {
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.LanguageID = LanguageID;

            ArrayList prms = new ArrayList();
            prms.Add(Convert.ToDateTime(rjDate).ToString("dd/MMM/yyyy"));
            prms.Add(EmpID);
            prms.Add(SessionManager.UserID);
            prms.Add(SessionManager.LanguageID);

            Models.General oGnrl = new Models.General();
            DataSet ds = oGnrl.Get(SessionManager.CompanyIndex, prms, "spPAY_ExtGetCompensatoryLeaveDates");

            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse<DataSet>(HttpStatusCode.OK, ds);
            }
            else
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "No Record Found");
            }
        }

        
        /// <summary>
        /// Builds the ESS approvals grid for the report named ReportName and returns two lists: the
        /// first holds one style dictionary per column, and the second holds one dictionary per
        /// data row, keyed by trimmed header text.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ESSApprovalData(int CompanyIndex, string ReportName, int UserID, string UserName, DateTime AccDate, int AccMonth, int LocID, int RoleID)
        {
            List<List<Dictionary<string, string>>> lstAllData = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> lstColumnDetails = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> lstRowData = new List<Dictionary<string, string>>();


            // Turns escaped quotes back into plain quotes and then strips quotes from both ends,
            // so a value sent as "\"Leave Approvals\"" becomes Leave Approvals.
            UserName = UserName.Replace(@"\""", @"""");
            UserName = UserName.Trim('"');

            ReportName = ReportName.Replace(@"\""", @"""");
            ReportName = ReportName.Trim('"');




            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.UserName = UserName;
            SessionManager.LocationID = LocID;
            SessionManager.AccountingDate = AccDate;
            SessionManager.AccountingFromMonth = AccMonth;
            SessionManager.RoleID = RoleID;


            SessionManager.IsWebApplication = true;
            SessionManager.IsMobile = true;



            // The two flags are set before this call and again after it, so they are true for
            // every later step whatever the call does to them.
            GetUserDetails_StoreToSession();

            SessionManager.IsWebApplication = true;
            SessionManager.IsMobile = true;

            // Failures while setting the employee filter or the payroll month are caught and
            // ignored, so the report is still built without them.
            try
            {
                SessionManager.GetEmpWhere();
                Util.SetPayrollMonth(DateTime.Now.Date);
            }
            catch (Exception)
            {

            }
            Dictionary<string, string> fieldnames;

            DataSet ds = new RibbonGenerator().GetRibbonView();
            new RibbonGenerator().GetRibbon(ds);

            ObservableCollection<TabData> lsttabData = new RibbonGenerator().GetRibbon(ds);


            // The ribbon's first table is put in the HTTP session under "RibbonData" only when it
            // has rows.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                HttpContext.Current.Session["RibbonData"] = ds.Tables[0];
            }

            SessionManager.ReportsFromDate = AccDate;
            SessionManager.RoleID = RoleID;
            SessionManager.UserID = UserID;


            // XML is passed by ref to FilterXMLTags, which may replace it with filter tags built
            // from the report's filter data before the view model reads it.
            string XML = "<XML><XML>";
            ReportLayout oDLayout = new ReportLayout();

            DataSet dsFilterViewData = new DataSet();

            // Looks up the report by name, with quotes doubled; when no row matches, ReportID
            // stays 0 and GetReport and ReportViewModel both receive 0.
            DataSet dsReportName = oDLayout.GetDataSet( @"select * from adm_revenureports with (nolock) where reportname='" + ReportName.Replace("'", "''") + "'");
            long ReportID = 0;

            if (dsReportName != null && dsReportName.Tables.Count > 0 && dsReportName.Tables[0].Rows.Count > 0)
            {
                ReportID = Convert.ToInt64(dsReportName.Tables[0].Rows[0]["ReportID"].ToString());
            }

            dsFilterViewData = GetReport(0, ReportID);

            FilterXMLTags(string.Empty, ref XML, dsFilterViewData);

            eReportViewType vwType = eReportViewType.RepVwTypeESSApprovals;
            ReportViewModel vmodel = new ReportViewModel(ReportID, vwType, null, null, XML, null);



            // Boolean header flags become style words: bold or normal, italic or normal, underline
            // or none, and visible or hidden; FontSize is sent as text.
            for (int i = 0; i < vmodel.ReportColumns.Count; i++)
            {


                fieldnames = new Dictionary<string, string>();
                fieldnames.Add("backgroundColor", vmodel.ReportColumns[i].HeaderAppearance.BackColor);
                fieldnames.Add("fontfamily", vmodel.ReportColumns[i].HeaderAppearance.FontFamilyName);
                fieldnames.Add("FontSize", Convert.ToString(vmodel.ReportColumns[i].HeaderAppearance.FontSize));
                fieldnames.Add("color", vmodel.ReportColumns[i].HeaderAppearance.ForeColor);
                fieldnames.Add("Bold", vmodel.ReportColumns[i].HeaderAppearance.IsBold?"bold":"normal");
                fieldnames.Add("Italic", vmodel.ReportColumns[i].HeaderAppearance.IsItalics?"italic":"normal");
                fieldnames.Add("Underline", vmodel.ReportColumns[i].HeaderAppearance.IsUnderline?"underline":"none");
                fieldnames.Add("Visible", vmodel.ReportColumns[i].HeaderAppearance.IsVisible?"visible":"hidden");




                fieldnames.Add("HeaderText", vmodel.ReportColumns[i].HeaderText);








                lstColumnDetails.Add(fieldnames);
            }

            lstAllData.Add(lstColumnDetails);

            // Cells are read by column index, so each row's Cells must line up with ReportColumns;
            // two columns whose trimmed header texts match make Add throw an ArgumentException for
            // the duplicate key.
            for (int j = 0; j < vmodel.Data.Count; j++)
            {

                fieldnames = new Dictionary<string, string>();
                for (int i = 0; i < vmodel.ReportColumns.Count; i++)
                {
                    fieldnames.Add(vmodel.ReportColumns[i].HeaderText.Trim(), vmodel.Data[j].Cells[i].Text);


                }
                lstRowData.Add(fieldnames);

            }
            lstAllData.Add(lstRowData);


            return Request.CreateResponse<List<List<Dictionary<string, string>>>>(HttpStatusCode.OK, lstAllData);
        }

        /// <summary>
        /// Counts, for each feature, the distinct voucher numbers in the ESS cost centers between
        /// AccDate and ToDate that wait on a workflow level held by the user; it returns "No
        /// Records Found" when nothing matches.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ESSApprovalReportCount(int CompanyIndex, DateTime AccDate, DateTime ToDate, int UserID, int RoleID, int LanguageID)
        {
            SessionManager.CompanyIndex = CompanyIndex;

            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            string sSQL = "";
            // #TblUsrWF is created before the EXEC, so it exists for the procedure and the SELECT
            // within the same batch. A row counts when the user holds a level above the document's
            // current level and one of three tests holds: the user's row has Type 1, or the user's
            // level is exactly the next one and StatusID is not 372, or CtWef is set, the document
            // has reached LvWef, and CreatedDate plus CtWef is not later than now. Converting a
            // datetime to float gives days, so with CtWef 2 a document created three days ago
            // passes the last test. The CASE labels each cost center, for example 40062 as
            // 'Leave'. BETWEEN includes both dates.
            sSQL = @"create table #TblUsrWF(WID int,LevelID int,Type int,CtWef float,LvWef int)
                    EXEC spRPT_GetReportData @Type=8,@Param1=@USERID@,@strXML=null,@RoleID=@ROLEID@

                    SELECT CASE WHEN INV.CostCenterID=40056 THEN 'Loan' WHEN INV.CostCenterID=40062 THEN 'Leave' WHEN INV.CostCenterID=40065 THEN 'JFVacation' WHEN INV.CostCenterID=40069 THEN 'Resignation' WHEN INV.CostCenterID=40072 THEN 'Vacation' WHEN INV.CostCenterID=40082 THEN 'Request'
                    WHEN INV.CostCenterID=40086 THEN 'Time off Request' WHEN INV.CostCenterID=40089 THEN 'Attendance' WHEN INV.CostCenterID=40090 THEN 'Time Sheet' WHEN INV.CostCenterID=40091 THEN 'HR-Forms'
                     ELSE '' END Feature
                    ,COUNT (DISTINCT INV.VoucherNo) No
                     FROM INV_DocDetails INV with(nolock)
                     JOIN COM_DocCCData TDCC with(nolock) ON INV.InvDocDetailsID=TDCC.InvDocDetailsID
                     JOIN COM_DocTextData T6 with(nolock) ON INV.INVDOCDETAILSID=T6.INVDOCDETAILSID
                     JOIN #TblUsrWF WF with(nolock) ON WF.WID=INV.WorkflowID  and WF.LevelID>INV.WorkFlowLevel
                     WHERE INV.CostCenterID IN (40056,40062,40065,40069,40072,40082,40086,40089,40090,40091)  AND CONVERT(DATETIME,INV.DocDate) BETWEEN '" + Convert.ToDateTime(AccDate).ToString("dd/MMM/yyyy") + @"' AND '" + Convert.ToDateTime(ToDate).ToString("dd/MMM/yyyy") + @"' AND INV.WorkFlowID>0 AND INV.StatusID IN (371 ,372 ,441) 
                      AND (WF.Type=1 or (INV.WorkFlowLevel+1=WF.LevelID and INV.StatusID!=372)  or (WF.CtWef is not null and INV.WorkFlowLevel>=WF.LvWef and INV.CreatedDate+WF.CtWef<=convert(float,getdate()))) 
                     GROUP BY INV.CostCenterID
                     DROP TABLE #TblUsrWF";

            Logger.DebugLog("ESSApprovalReportCount", sSQL, "");

            ReportLayout oDLayout = new ReportLayout();
            DataTable dt = oDLayout.GetDataTable( sSQL );


            if (dt != null && dt.Rows.Count > 0)
            {
                return Request.CreateResponse<DataTable>(HttpStatusCode.OK, dt);
            }
            else
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "No Records Found");
            }
        }

        /// <summary>
        /// Loads an inventory document or an accounting document, chosen by IsInv, by prefix and
        /// number. Flag 1 returns only table 6 when it has rows, and Flag 0 returns the whole
        /// DataSet. Any other Flag, or Flag 1 with table 6 empty, reaches the final "No Record
        /// Found".
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocumentData(int CompanyIndex, int CostCenterID, string DocPrefix, string DocNumber, string LockWhere, bool IsInv, int UserID,
                                                    int RoleID, string UserName, int LanguageID, int Flag)
        {
            DocPrefix = DocPrefix.Replace(@"\""", @"""");
            DocPrefix = DocPrefix.Trim('"');
            // After unquoting, "-1" stands for an empty value, so a client can send "\"-1\"" to
            // pass an empty DocPrefix; LockWhere and UserName below follow the same rule, but
            // DocNumber is passed as received.
            if(DocPrefix== "-1")
            {
                DocPrefix = "";
            }
            LockWhere = LockWhere.Replace(@"\""", @"""");
            LockWhere = LockWhere.Trim('"');
            if(LockWhere=="-1")
            {
                LockWhere = "";
            }
            UserName = UserName.Replace(@"\""", @"""");
            UserName = UserName.Trim('"');
            if(UserName=="-1")
            {
                UserName = "";
            }
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.UserName = UserName;
            SessionManager.LanguageID = LanguageID;

            // The list is positional, so its order must match the stored procedure's parameters.
            ArrayList prms = new ArrayList();
            prms.Add(CostCenterID);
            prms.Add(DocPrefix);
            prms.Add(DocNumber);
            prms.Add(0);    //DocID   
            prms.Add(0);    //CCnid
            prms.Add(LockWhere);
            prms.Add(SessionManager.UserID);
            prms.Add(SessionManager.RoleID);
            prms.Add(SessionManager.UserName);
            prms.Add(SessionManager.LanguageID);

            DBHandler oDb = new DBHandler();
            DataSet ds = null;

            Models.General oGnrl = new Models.General();

            if (IsInv)
            {
                ds = oGnrl.Get(SessionManager.CompanyIndex, prms, "spDOC_GetInvDocument");
            }
            else
            {
                ds = oGnrl.Get(SessionManager.CompanyIndex, prms, "spDOC_GetAccDocument");
            }


            if (ds != null && ds.Tables.Count > 0)
            {
                // Table 6 exists only when the procedure returns at least seven tables.
                if (Flag==1 && ds.Tables[6].Rows.Count > 0)
                {
                    return Request.CreateResponse<DataTable>(HttpStatusCode.OK, ds.Tables[6]);
                }
                else if (Flag==0)
                {
                    return Request.CreateResponse<DataSet>(HttpStatusCode.OK, ds);
                }
            }
            else
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "No Record Found");
            }
            return Request.CreateResponse<string>(HttpStatusCode.OK, "No Record Found");
        }



        /// <summary>
        /// Lists the approval history of one voucher: remarks with null shown as '', status name,
        /// approval date, workflow level, row type and creator. SessionManager user and role are
        /// fixed at 1 whatever the caller passes; UserID only filters the rows.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetApprovalRemarks(int CompanyIndex, int CostCenterID, string VNo, int UserID, int LanguageID)
        {
            SessionManager.CompanyIndex = CompanyIndex;

            SessionManager.UserID = 1;
            SessionManager.RoleID = 1;
            SessionManager.LanguageID = LanguageID;

            string sSQL = "";
            // The join conditions are in the WHERE clause; DISTINCT merges identical rows that the
            // join can produce when several detail rows share one DocID.
            sSQL = @"Select distinct isnull(A.Remarks,'') Remarks,A.StatusID,S.Status,convert(datetime,date) ApprovedDate,A.WorkFlowLevel,A.RowType,A.CreatedBy UserName
                                                    From COM_Approvals A,COM_Status S,Inv_DocDetails ID where ID.DocID=A.CCNodeID and A.StatusID=S.StatusID and A.CCID=" + CostCenterID + " and ID.VoucherNo='" + (VNo ?? string.Empty).Replace("'", "''") + "'";

            // A UserID of zero or less returns remarks from every approver.
            if (UserID > 0)
            {
                sSQL = sSQL + " and A.UserID=" + UserID + " ";
            }
            Logger.DebugLog("GetApprovalRemarks", sSQL, "");

            ReportLayout oDLayout = new ReportLayout();
            DataTable dt = oDLayout.GetDataTable( sSQL );

            if (dt != null && dt.Rows.Count > 0)
            {
                return Request.CreateResponse<DataTable>(HttpStatusCode.OK, dt);
            }
            else
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "No Records Found");
            }
        }


        /// <summary>
        /// Lists the documents of one cost center, dated between dtfrom and dtTo, that are tagged
        /// with the given device dimension node, newest DocID first.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetOnLineVouchersByCostCenterID(int CompanyIndex, int CostCenterID, DateTime dtfrom, DateTime dtTo, int DeviceDimID,
                                                                    int DeviceDimNodeID,int UserID)
        {
            try
            {
                DataSet Ds = null;
                SessionManager.CompanyIndex = CompanyIndex;

                SessionManager.UserID = UserID;

                // Builds the dimension column name from the dimension ID minus 50000, so
                // DeviceDimID 50003 gives DCCCNID3.
                string strDCCCCNID = "DCCCNID" + Convert.ToString(DeviceDimID-50000);

                ReportLayout oDLayout = new ReportLayout();
                DataSet ds = oDLayout.GetDataSet("Select TabID  From ADM_RibbonView where FeatureID=" + CostCenterID + "");
                // Only the first column of the first TabID row is read: TabID 2 queries accounting
                // details and marks each row 'False' for IsInventory, and TabID 3 queries
                // inventory details and marks each row 'True'.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    if (Convert.ToInt32(ds.Tables[0].Rows[0][0]) == 2)
                    {
                        // dtfrom and dtTo go into the SQL through DateTime's default string form,
                        // which follows the current culture, and SQL Server then converts that
                        // text back to DATETIME.
                        Ds = oDLayout.GetDataSet( "SELECT DISTINCT DOCID,DOCPREFIX,DOCNUMBER,VOUCHERNO,'False' IsInventory FROM ACC_DOCDETAILS ID WITH(NOLOCK),COM_DOCCCDATA DC WITH(NOLOCK) WHERE " +
                                                                    "ID.ACCDOCDETAILSID=DC.ACCDOCDETAILSID AND ID.COSTCENTERID=" + CostCenterID + " AND DC." + strDCCCCNID + "=" + DeviceDimNodeID + " AND CONVERT(DATETIME,ID.DOCDATE) BETWEEN CONVERT(DATETIME,'" + dtfrom + "') AND CONVERT(DATETIME,'" + dtTo + "') ORDER BY DOCID DESC");
                    }
                    else if (Convert.ToInt32(ds.Tables[0].Rows[0][0]) == 3)
                    {
                        Ds = oDLayout.GetDataSet( "SELECT DISTINCT DOCID,DOCPREFIX,DOCNUMBER,VOUCHERNO,'True' IsInventory FROM INV_DOCDETAILS ID WITH(NOLOCK),COM_DOCCCDATA DC WITH(NOLOCK) WHERE " +
                                                                    "ID.INVDOCDETAILSID=DC.INVDOCDETAILSID AND ID.COSTCENTERID=" + CostCenterID + " AND DC." + strDCCCCNID + "=" + DeviceDimNodeID + " AND CONVERT(DATETIME,ID.DOCDATE) BETWEEN CONVERT(DATETIME,'" + dtfrom + "') AND CONVERT(DATETIME,'" + dtTo + "') ORDER BY DOCID DESC");

                   
                    }

                    return Request.CreateResponse<DataTable>(HttpStatusCode.OK, Ds.Tables[0]);
                }
                else
                {
                    return Request.CreateResponse<string>(HttpStatusCode.OK, "No data exist");
                }
            }
            catch (Exception Ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + Ex.Message);
            }

        }





        /// <summary>
        /// Returns the first link definition where this cost center is the linked side and
        /// IsQtyExecuted is 1 (null counts as 0), with the base cost center, base column, its
        /// SysColumnName, the base document type's GUID and name, and the link ID. With Top 1 and
        /// no ORDER BY, the row picked among several matches is not fixed.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLinkedDocumentDetails(int CompanyIndex, int CostCenterID, int UserID)
        {
            try
            {
                DataSet Ds = null;
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;

                ReportLayout oDLayout = new ReportLayout();
                Ds = oDLayout.GetDataSet( "select Top 1  CostCenterIDBase CostCenterID, CostCenterColIDBase CostCenterColID,c.SysColumnName,d.GUID,c.CostCenterName,a.DocumentLinkDefID from COM_DocumentLinkDef a   WITH(NOLOCK)  \r\n" +
                                                        " left  join ADM_Features  b  WITH(NOLOCK) on a.[CostCenterIDLinked]=b.FeatureID \r\n" +
                                                           " join ADM_CostCenterDef c on c.costcenterid=a.CostCenterIDBase and c.costcentercolid=a.CostCenterColIDBase  \r\n" +
                                                           " join ADM_DocumentTypes d on d.CostCenterID=a.CostCenterIDBase\r\n" +
                                                            "where CostCenterIDlinked=" + CostCenterID + " and isnull(IsQtyExecuted,0)=1");
                if (Ds != null && Ds.Tables[0].Rows.Count > 0)
                    return Request.CreateResponse<DataTable>(HttpStatusCode.OK, Ds.Tables[0]);
                else
                {
                    return Request.CreateResponse<string>(HttpStatusCode.OK, "No LinkedDocument exist");
                }
            }
            catch (Exception Ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + Ex.Message);
            }

        }


        /// <summary>
        /// Returns the ID and name of whichever of the columns dcAlpha1 to dcAlpha4 are defined for
        /// the cost center, sorted by column name; exceptions come back as an "ErrorMessage:"
        /// string.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetOfflineDocumentDefColNotinUseDetails(int CompanyIndex, int CostCenterID, int UserID)
        {
            try
            {
                DataSet Ds = null;
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;

                ReportLayout oDLayout = new ReportLayout();
                Ds = oDLayout.GetDataSet( "Select CostCenterColID,SysColumnName From ADM_CostCenterDef where CostCenterID=" + CostCenterID + " and sysColumnname in ('dcAlpha1','dcAlpha2','dcAlpha3','dcAlpha4') order by SysColumnName");
                if (Ds != null && Ds.Tables[0].Rows.Count > 0)
                    return Request.CreateResponse<DataTable>(HttpStatusCode.OK, Ds.Tables[0]);
                else
                {
                    return Request.CreateResponse<string>(HttpStatusCode.OK, "No Columns exist");
                }
            }
            catch (Exception Ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + Ex.Message);
            }

        }


        /// <summary>
        /// Finds the first inventory document of the cost center with the given RefNo and returns
        /// its DocID, VoucherNo, DocPrefix (null shown as '') and DocNumber. A null RefNo searches
        /// for an empty RefNo, and quotes are doubled.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetOfflineLinkedDocDetails(int CompanyIndex, int CostCenterID, string RefNo, int UserID)
        {
            try
            {
                DataSet Ds = null;
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;

                ReportLayout oDLayout = new ReportLayout();
                Ds = oDLayout.GetDataSet( "Select Top 1 DocID,VoucherNo,isnull(DocPrefix,'') DocPrefix,DocNumber from INV_DocDetails Where CostCenterID=" + CostCenterID + " and RefNo='" + (RefNo ?? string.Empty).Replace("'", "''") + "'");
                if (Ds != null && Ds.Tables[0].Rows.Count > 0)
                    return Request.CreateResponse<DataTable>(HttpStatusCode.OK, Ds.Tables[0]);
                else
                {
                    return Request.CreateResponse<string>(HttpStatusCode.OK, "No Record exist");
                }
            }
            catch (Exception Ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "ErrorMessage:" + Ex.Message);
            }

        }
    }
}
