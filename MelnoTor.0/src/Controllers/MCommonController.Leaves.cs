/*
 * Serves HTTP GET endpoints for employee leave, vacation, time-off, timesheet and payroll lookups.
 * Each action first copies its company, user, role and language values into SessionManager. It
 * then either builds a SQL string and runs it through ReportLayout.GetDataSet, or passes a
 * positional ArrayList to a stored procedure through DBHandler.GetData together with
 * SessionManager.CompanyIndex. Several actions receive a quoted string or JSON object in the query
 * string, strip escaped quotes and read named keys from it. Results always come back with status
 * 200, as a DataTable, a list of column-name-to-string dictionaries, or a plain message string, so
 * callers tell an empty result from a hit by the body, not the status code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using PACT.VIEWMODEL;
using PACT.VIEWMODEL.Base;
using PACT.VIEWMODEL.Common;
using PACT.VIEWMODEL.Reports;
using Newtonsoft.Json;

namespace MelnoTor._0.Controllers
{
    /// <summary>
    /// Common Controller for Rest Service Application
    /// </summary>
    public partial class MCommonController : ApiController
    {
        #region GetLeavesVacationExists

        /// <summary>
        /// Reports whether the employee has a leave document and a vacation document touching
        /// CurrDate, as a dictionary holding IsLeavesExist and IsVacationExist. Both values come
        /// from the same query shape run over different cost center ids and different text columns.
        /// The leave value is the raw count, while the vacation value is reduced to "1" whenever
        /// the count is one or more.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLeaveVacationExists(int CompanyIndex, int EmpID, DateTime CurrDate, int UserID,
            int RoleID, int LanguageID)
        {
            Dictionary<string, string> resData = new Dictionary<string, string>();
            // Session values are assigned before any query runs, and every action in this class
            // sets the same four values.
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            string qryLeaves = "";
            // Counts cost center 40062 documents for the employee, leaving out status ids 372 and
            // 376, which EmployeeLeaveDetails maps to Rejected and Cancelled. dcAlpha4 and
            // dcAlpha5 hold the from and to dates as text. LEN=11 matches the 11-character
            // dd/MMM/yyyy form (2+1+3+1+4), and ISDATE guards the CONVERT. A row matches when
            // either end equals CurrDate or CurrDate lies between the two ends, so a leave
            // spanning CurrDate counts. Only the date part is used, because the format drops the
            // time.
            qryLeaves =
                " SELECT COUNT(*) LeavesCount FROM INV_DOCDETAILS ID WITH(NOLOCK) INNER JOIN COM_DocTextData TD WITH(NOLOCK) ON ID.INVDOCDETAILSID=TD.INVDOCDETAILSID INNER JOIN COM_DocCCData DC WITH(NOLOCK) ON ID.INVDOCDETAILSID=DC.INVDOCDETAILSID\r\n\t\t\t                 WHERE  ID.CostCenterID=40062 AND DC.dcCCNID51=" + EmpID +
                " AND ID.STATUSID NOT IN (372,376)  and LEN(TD.dcAlpha4)=11  and LEN(TD.dcAlpha5)=11   AND ISDATE(TD.dcAlpha4)=1 AND ISDATE(TD.dcAlpha5)=1 AND \r\n\t\t\t\t            (\r\n\t\t\t                 CONVERT(DATETIME,dcAlpha4) between '" + CurrDate.Date.ToString("dd/MMM/yyyy") +
                "' and '" + CurrDate.ToString("dd/MMM/yyyy") + "'\r\n\t\t\t\t             or CONVERT(DATETIME,dcAlpha5) between '" + CurrDate.Date.ToString("dd/MMM/yyyy") +
                "' and '" + CurrDate.Date.ToString("dd/MMM/yyyy") +
                "'\r\n\t\t\t\t             or '" + CurrDate.Date.ToString("dd/MMM/yyyy") +
                "' between CONVERT(DATETIME,dcAlpha4) and CONVERT(DATETIME,dcAlpha5) \r\n\t\t\t\t             or '" + CurrDate.Date.ToString("dd/MMM/yyyy") +
                "' between CONVERT(DATETIME,dcAlpha4) and CONVERT(DATETIME,dcAlpha4))";
            // The full SQL text is written to the debug log under LeavesData before it is run.
            Logger.DebugLog("LeavesData", qryLeaves, "");
            ReportLayout objRpt1 = new ReportLayout();

            DataSet LdsLeaves = objRpt1.GetDataSet(qryLeaves);
            // A null DataSet or an empty first table yields "0". COUNT(*) returns a single row, so
            // the first row holds the count.
            if (LdsLeaves != null && LdsLeaves.Tables[0].Rows.Count > 0)
            {
                resData.Add("IsLeavesExist", LdsLeaves.Tables[0].Rows[0]["LeavesCount"].ToString());
            }
            else
            {
                resData.Add("IsLeavesExist", "0");
            }

            string qryVacation = "";
            // Same pattern as the leave query, but for cost center 40072, with the start date in
            // dcAlpha2 and the end date in dcAlpha3.
            qryVacation =
                " SELECT COUNT(*) VacationCount FROM INV_DOCDETAILS ID WITH(NOLOCK) INNER JOIN COM_DocTextData TD WITH(NOLOCK) ON ID.INVDOCDETAILSID=TD.INVDOCDETAILSID INNER JOIN COM_DocCCData DC WITH(NOLOCK) ON ID.INVDOCDETAILSID=DC.INVDOCDETAILSID\r\n\t\t\t                 WHERE  ID.CostCenterID=40072 AND DC.dcCCNID51=" + EmpID +
                " AND ID.STATUSID NOT IN (372,376)  and LEN(TD.dcAlpha2)=11  and LEN(TD.dcAlpha3)=11  AND ISDATE(TD.dcAlpha2)=1 AND ISDATE(TD.dcAlpha3)=1 AND \r\n\t\t\t\t            (\r\n\t\t\t                 CONVERT(DATETIME,dcAlpha2) between '" + CurrDate.Date.ToString("dd/MMM/yyyy") +
                "' and '" + CurrDate.ToString("dd/MMM/yyyy") + "'\r\n\t\t\t\t             or CONVERT(DATETIME,dcAlpha3) between '" + CurrDate.Date.ToString("dd/MMM/yyyy") +
                "' and '" + CurrDate.Date.ToString("dd/MMM/yyyy") +
                "'\r\n\t\t\t\t             or '" + CurrDate.Date.ToString("dd/MMM/yyyy") +
                "' between CONVERT(DATETIME,dcAlpha2) and CONVERT(DATETIME,dcAlpha3) \r\n\t\t\t\t             or '" + CurrDate.Date.ToString("dd/MMM/yyyy") +
                "' between CONVERT(DATETIME,dcAlpha2) and CONVERT(DATETIME,dcAlpha2))";
            Logger.DebugLog("VacationData", qryVacation, "");

            // A fresh ReportLayout is created for this second query, and nothing from the first
            // call is reused.
            DataSet LdsVacations = new ReportLayout().GetDataSet(qryVacation);
            if (LdsVacations != null && LdsVacations.Tables[0].Rows.Count > 0)
            {
                resData.Add("IsVacationExist",
                    Convert.ToDouble(LdsVacations.Tables[0].Rows[0]["VacationCount"].ToString()) >= 1
                        ? "1"
                        : LdsVacations.Tables[0].Rows[0]["VacationCount"].ToString());

            }
            else
            {
                resData.Add("IsVacationExist", "0");
            }
            // Both keys are always present, because each if/else pair adds exactly one of them.
            return Request.CreateResponse(HttpStatusCode.OK, resData);
        }
        #endregion

        #region Leaves Balance Summary

        /// <summary>
        /// Returns one dictionary per leave type assigned to EmpID within the leave year that
        /// begins in LeaveYear. The starting month comes from the LeaveYear global preference. If
        /// that preference row is missing, no balance query runs and an empty list is returned.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage LeavesBalanceSummary(int EmpID, int LeaveYear, int CompanyIndex, int UserID, int RoleID,int LanguageID)
        {
            Administration objADM = new Administration();
            List<Dictionary<string, string>> resData = new List<Dictionary<string, string>>();
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            Dictionary<string, string> nobj;
            // ISNULL makes a null preference VALUE count as month 1, so the leave year becomes the
            // calendar year.
            DataSet lds = new ReportLayout().GetDataSet("SELECT ISNULL(VALUE,1) Monthvalue FROM ADM_GlobalPreferences WHERE NAME='LeaveYear'");
            if (lds != null && lds.Tables[0].Rows.Count > 0)
            {
                // The window starts on day 1 of the preference month in LeaveYear and ends the day
                // before the same month a year later. With Monthvalue 4 it runs from the 1st of
                // month 4 to the last day of month 3 of the next year. Both values must fit
                // Convert.ToInt16, and the month must be 1 to 12, or the DateTime constructor
                // throws.
                DateTime systemdate = new DateTime(Convert.ToInt16(LeaveYear),
                Convert.ToInt16(lds.Tables[0].Rows[0]["Monthvalue"]), 1);
                DateTime systemenddate = systemdate.AddMonths(12).AddDays(-1);

                string qry = "";

                // BALANCELEAVES is forced to 0 when opening balance plus assigned leaves is 0;
                // otherwise the stored balance is passed through. DEDUCTEDLEAVES is returned under
                // the name LEAVESTAKEN.
                qry = "SELECT C.NODEID AS LEAVETYPEID,C.CODE AS LEAVETYPECODE, C.NAME AS LEAVETYPE,A.ASSIGNEDLEAVES,A.DEDUCTEDLEAVES LEAVESTAKEN,  CASE CONVERT(FLOAT,A.OPENINGBALANCE)+CONVERT(FLOAT,A.ASSIGNEDLEAVES) WHEN 0 THEN 0 ELSE A.BALANCELEAVES " +
                       " END AS BALANCELEAVES  FROM PAY_EMPLOYEELEAVEDETAILS A WITH(NOLOCK)  JOIN COM_CC50051 B WITH(NOLOCK) ON B.NODEID=A.EMPLOYEEID  JOIN COM_CC50052 C WITH(NOLOCK) ON C.NODEID=A.LEAVETYPEID  WHERE 1=1";


                qry += " AND B.NODEID=" + EmpID + ""??"";
                // A.LEAVEYEAR is converted to a date and must fall inside the computed window,
                // with both ends inclusive.
                qry += " AND CONVERT(DATETIME,A.LEAVEYEAR) BETWEEN '" + Convert.ToDateTime(systemdate.Date).ToString("dd/MMM/yyyy") + "' AND '" + Convert.ToDateTime(systemenddate.Date).ToString("dd/MMM/yyyy") + "' ";

                DataSet dsAddressDetails1 = new ReportLayout().GetDataSet(qry);
                if (dsAddressDetails1 != null && dsAddressDetails1.Tables[0].Rows.Count > 0)
                {
                    // Each row becomes a dictionary keyed by trimmed column name, with the value
                    // as a string. A DBNull value turns into an empty string through ToString.
                    for (int i = 0; i < dsAddressDetails1.Tables[0].Rows.Count; i++)
                    {
                        nobj = new Dictionary<string, string>();
                        for (int j = 0; j < dsAddressDetails1.Tables[0].Columns.Count; j++)
                        {
                            nobj.Add(dsAddressDetails1.Tables[0].Columns[j].ColumnName.Trim(), dsAddressDetails1.Tables[0].Rows[i][dsAddressDetails1.Tables[0].Columns[j].ColumnName.Trim()].ToString());
                        }
                        resData.Add(nobj);
                    }
                }
            }
            return Request.CreateResponse(HttpStatusCode.OK, resData);
        }

        #endregion

        #region EmployeeLeaveDetails

        /// <summary>
        /// Lists the employee's cost center 40062 documents with leave type, from and to dates, day
        /// count and status text, newest DocID first. The list can be narrowed to one status by
        /// name.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage EmployeeLeaveDetails(int CompanyIndex, int EmpID,string strStatus, int UserID, int RoleID,int LanguageID)
        {
            Administration objADM = new Administration();
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            string qry = "";
            qry = @"SELECT ID.DOCID,ID.VOUCHERNO,LT.NODEID LEAVETYPEID,LT.NAME LEAVETYPE,TD.DCALPHA4 FROMDATE,TD.DCALPHA5 TODATE,TD.DCALPHA7 DAYS,ST.STATUS,ISNULL(ID.DocPrefix,'') DocPrefix,ID.DocNumber
                              FROM INV_DocDetails ID WITH(NOLOCK) JOIN COM_DocTextData TD WITH(NOLOCK) ON ID.INVDOCDETAILSID=TD.INVDOCDETAILSID 
	                          JOIN COM_DocCCData DC WITH(NOLOCK) ON ID.INVDOCDETAILSID=DC.INVDOCDETAILSID JOIN COM_CC50052 LT WITH(NOLOCK) ON LT.NODEID=DC.DCCCNID52
	                          JOIN COM_STATUS ST WITH(NOLOCK) ON ST.STATUSID=ID.STATUSID WHERE  ID.COSTCENTERID=40062 ";

            // The status may arrive JSON-quoted, for example \"Pending\". Escaped quotes become
            // plain quotes, and outer quotes are trimmed, leaving Pending. A null strStatus throws
            // here.
            strStatus = strStatus.Replace("\\\"", "\"");
            strStatus = strStatus.Trim('\"');
            // Matching is exact and case-sensitive. Any other text, such as an empty string or
            // "All", adds no status condition, and documents of every status are returned.
            if (strStatus == "Pending")
            {
                qry = qry + " AND ID.STATUSID =371";
            }
            else if (strStatus == "Approved")
                {
                    qry = qry + " AND ID.STATUSID =441";
                }
                else if (strStatus == "Posted")
                    {
                        qry = qry + " AND ID.STATUSID =369";
                    }
                    else if (strStatus == "Rejected")
                        {
                            qry = qry + " AND ID.STATUSID =372";
                        }
                        else if (strStatus == "Cancelled")
                            {
                                qry = qry + " AND ID.STATUSID =376";
                            }


            // The employee filter and ORDER BY are appended last, so they follow whichever status
            // clause was added.
            qry = qry + " AND DC.DCCCNID51="+ EmpID + " ORDER BY DOCID DESC";
            // Only the first table of the result is used, and it is returned as is, with its
            // column names as the JSON field names.
            DataSet LdsLeaves = new ReportLayout().GetDataSet(qry);
            if (LdsLeaves != null && LdsLeaves.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, LdsLeaves.Tables[0]);
            }

            // An empty result still gets status 200, with a message string in place of a table.
            return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:No Data Exists.");
        }

        #endregion

        #region Get Available Leaves

        /// <summary>
        /// Reads Leavearray as a JSON object of string values and calls spPAY_ExtGetAssignedLeaves
        /// for the employee, leave type, date and document. The keys CompanyID, UserID, RoleID,
        /// LangID, EmpID, LeaveTypeID, Date and DocID are all read. A missing key throws
        /// KeyNotFoundException, and a non-numeric value throws FormatException.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAvailableLeaves(string Leavearray)
        {
            Dictionary<string, string> resData = new Dictionary<string, string>();
            // Unescapes quotes and strips the outer quotes, so a JSON object sent as a quoted
            // string deserializes as an object.
            Leavearray = Leavearray.Replace("\\\"", "\"");
            Leavearray = Leavearray.Trim('\"');
            var jss = JsonConvert.DeserializeObject<Dictionary<string, string>>(Leavearray);
            SessionManager.CompanyIndex = Convert.ToInt32(jss["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(jss["UserID"]);
            SessionManager.RoleID = Convert.ToInt32(jss["RoleID"]);
            SessionManager.LanguageID = Convert.ToInt32(jss["LangID"]);
            int EmpID = Convert.ToInt32(jss["EmpID"]);
            int LeaveTypeID = Convert.ToInt32(jss["LeaveTypeID"]);
            DateTime Date = Convert.ToDateTime(jss["Date"]);
            int DocID = Convert.ToInt32(jss["DocID"]);
            DBHandler objDH = new DBHandler();
            // The parameters are positional, in the order EmpID, LeaveTypeID, Date, DocID, UserID,
            // LanguageID, and this order must match the procedure's parameter list.
            ArrayList arrSPparam = new ArrayList();
            arrSPparam.Add(EmpID);
            arrSPparam.Add(LeaveTypeID);
            arrSPparam.Add(Date);
            arrSPparam.Add(DocID);
            arrSPparam.Add(SessionManager.UserID);
            arrSPparam.Add(SessionManager.LanguageID);
            // The company index read from the JSON is passed to GetData explicitly, alongside the
            // procedure name.
            DataSet LdsAvailableLeaves = objDH.GetData(SessionManager.CompanyIndex, arrSPparam,
                "spPAY_ExtGetAssignedLeaves");
            // Tables.Count is checked before indexing, so a DataSet with no tables falls through
            // to the message instead of throwing.
            if (LdsAvailableLeaves != null && LdsAvailableLeaves.Tables.Count > 0 &&
                LdsAvailableLeaves.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, LdsAvailableLeaves.Tables[0]);
            }
            return Request.CreateResponse(HttpStatusCode.OK, "No Leaves Available");
        }

        #endregion

        #region Get No OF Days

        /// <summary>
        /// Uses the same JSON handling as GetAvailableLeaves, reading FromDate, ToDate, Session and
        /// DocID as well, and calls spPAY_ExtGetNoofDays to work out the day count for a leave
        /// range.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetNoOfDays(string Leavearray)
        {
            Dictionary<string, string> resData = new Dictionary<string, string>();
            Leavearray = Leavearray.Replace("\\\"", "\"");
            Leavearray = Leavearray.Trim('\"');
            var jss = JsonConvert.DeserializeObject<Dictionary<string, string>>(Leavearray);
            SessionManager.CompanyIndex = Convert.ToInt32(jss["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(jss["UserID"]);
            SessionManager.RoleID = Convert.ToInt32(jss["RoleID"]);
            SessionManager.LanguageID = Convert.ToInt32(jss["LangID"]);
            int EmpID = Convert.ToInt32(jss["EmpID"]);
            int LeaveTypeID = Convert.ToInt32(jss["LeaveTypeID"]);
            // Dates are parsed with the server culture and passed on as dd/MMM/yyyy strings, not
            // as the DateTime values GetAvailableLeaves passes.
            string FromDate = Convert.ToDateTime(jss["FromDate"]).ToString("dd/MMM/yyyy");
            string ToDate = Convert.ToDateTime(jss["ToDate"]).ToString("dd/MMM/yyyy");
            string Session = Convert.ToString(jss["Session"]);
            int DocID = Convert.ToInt32(jss["DocID"]);
            DBHandler objDH = new DBHandler();
            ArrayList arrSPparam = new ArrayList();
            // Positional order: FromDate, ToDate, EmpID, LeaveTypeID, Session, DocID, UserID,
            // LanguageID.
            arrSPparam.Add(FromDate);
            arrSPparam.Add(ToDate);
            arrSPparam.Add(EmpID);
            arrSPparam.Add(LeaveTypeID);
            arrSPparam.Add(Session);
            arrSPparam.Add(DocID);
            arrSPparam.Add(SessionManager.UserID);
            arrSPparam.Add(SessionManager.LanguageID);
            DataSet LdsAvailableLeaves = objDH.GetData(SessionManager.CompanyIndex, arrSPparam,
                "spPAY_ExtGetNoofDays");
            if (LdsAvailableLeaves != null && LdsAvailableLeaves.Tables.Count > 0 &&
                LdsAvailableLeaves.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, LdsAvailableLeaves.Tables[0]);
            }
            // Returned with status 200 whenever the procedure yields no rows or no table.
            return Request.CreateResponse(HttpStatusCode.OK, "Please check the Dates");
        }
        #endregion

        #region Employee Payroll Information

        /// <summary>
        /// Reads CParray as JSON and calls spPAY_GetEmpPayrollInfo. Flag chooses the result table:
        /// 0 returns the second table and 2 returns the first. Any other flag, or an empty chosen
        /// table, returns the No Data Exists message.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetEmployeePayrollInfo(string CParray)
        {
            Dictionary<string, string> resData = new Dictionary<string, string>();
             CParray = CParray.Replace("\\\"", "\"");
            CParray = CParray.Trim('\"');
            var jss = JsonConvert.DeserializeObject<Dictionary<string, string>>(CParray);
            SessionManager.CompanyIndex = Convert.ToInt32(jss["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(jss["UserID"]);
            SessionManager.RoleID = Convert.ToInt32(jss["RoleID"]);
            SessionManager.LanguageID = Convert.ToInt32(jss["LangID"]);
            int EmpID = Convert.ToInt32(jss["EmpID"]);
            int LeaveTypeID = Convert.ToInt32(jss["LeaveTypeID"]);
            DateTime CurrDate = Convert.ToDateTime(jss["CurrDate"]);
            int Flag = Convert.ToInt32(jss["Flag"]);
            int AccountingFromMonth = Convert.ToInt32(jss["AccountingFromMonth"]);

            DBHandler objDH = new DBHandler();
            ArrayList arrSPparam = new ArrayList();
            // Positional order: EmpID, LeaveTypeID, CurrDate, Flag, AccountingFromMonth, UserID,
            // LanguageID.
            arrSPparam.Add(EmpID);
            arrSPparam.Add(LeaveTypeID);
            arrSPparam.Add(CurrDate);
            arrSPparam.Add(Flag);
            arrSPparam.Add(AccountingFromMonth);
            arrSPparam.Add(SessionManager.UserID);
            arrSPparam.Add(SessionManager.LanguageID);
            DataSet LdsEmpInfo = objDH.GetData(SessionManager.CompanyIndex, arrSPparam,
                "spPAY_GetEmpPayrollInfo");
            if (LdsEmpInfo != null && LdsEmpInfo.Tables.Count > 0)
            {
                // When Flag is 0 and the second table is empty, control drops into the else
                // branch. There Flag==2 is false, so the method ends with the message.
                if (Flag == 0 && LdsEmpInfo.Tables[1].Rows.Count > 0)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, LdsEmpInfo.Tables[1]);
                }
                else
                {
                    if (Flag == 2 && LdsEmpInfo.Tables[0].Rows.Count > 0)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, LdsEmpInfo.Tables[0]);
                    }
                }
            }
            return Request.CreateResponse(HttpStatusCode.OK, "No Data Exists");
        }
        #endregion

        /// <summary>
        /// Lists cost center 40086 documents whose request date in dcAlpha1 falls between FromDate
        /// and ToDate, newest DocID first. Each row is returned as a column dictionary.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage TimeOffData(int CompanyIndex, int EmpID, DateTime FromDate, DateTime ToDate, int UserID, int RoleID,int LanguageID)
        {
           List<Dictionary<string, string>> resData = new List<Dictionary<string, string>>();
           SessionManager.CompanyIndex = CompanyIndex;
           SessionManager.UserID = UserID;
           SessionManager.RoleID = RoleID;
           SessionManager.LanguageID = LanguageID;

           Dictionary<string, string> nobj;
            string qry = "";
            // DateRequested uses CONVERT style 106 (dd mon yyyy) with spaces replaced by slashes,
            // and OutTime and InTime use style 108 (hh:mi:ss). TotalTime defaults to 00:00:00.
            // TD.* and CC.* also add every text and cost center column, so some values appear
            // again under their raw names. Inner joins drop documents missing any joined row.
            qry = @"Select CONVERT(DATETIME,ID.DocDate) DocDate,DocID,ISNULL(DocPrefix,'') DocPrefix,DocNumber,VoucherNo,ID.InvDocDetailsID DocDetailsID,ISNULL(CommonNarration,'') CommonRemarks,ISNULL(LineNarration,'') Remarks,ID.guid,ID.StatusID,CS.Status,
                                  ID.DebitAccount,ID.CreditAccount,
                                  REPLACE(CONVERT(VARCHAR(12),CONVERT(datetime,TD.dcAlpha1,106),106),' ','/') DateRequested,CONVERT(VARCHAR(8),CONVERT(datetime,TD.dcAlpha2,108),108) OutTime,CONVERT(VARCHAR(8),CONVERT(datetime,TD.dcAlpha3,108),108) InTime,
                                  ISNULL(TD.dcAlpha4,'00:00:00') TotalTime,ISNULL(TD.dcAlpha5,'') DutyTimings,CC.dccCNID51 EmpID,C51.Code EmpCode,C51.Name EmpName
                                  ,TD.*,CC.*
                           FROM Inv_DocDetails ID WITH(NOLOCK)
                           JOIN COM_DocCCData CC WITH(NOLOCK) on CC.InvDocDetailsID=ID.InvDocDetailsID 
                           JOIN COM_DocTextData TD WITH(NOLOCK) on TD.InvDocDetailsID=ID.InvDocDetailsID 
                           JOIN COM_CC50051 C51 WITH(NOLOCK) ON CC.dccCNID51=C51.NodeID
                           JOIN COM_Status CS WITH(NOLOCK) ON CS.StatusID=ID.StatusID
                           WHERE ID.CostCenterID=40086";

            // Only dcAlpha1 values that are 11 characters long and accepted by ISDATE reach the
            // CONVERT.
            qry += @"   and LEN(TD.dcAlpha1)=11  AND ISDATE(TD.dcAlpha1)=1 AND CONVERT(DATETIME,TD.dcAlpha1) BETWEEN '" + Convert.ToDateTime(FromDate.Date).ToString("dd/MMM/yyyy") + "' AND '" + Convert.ToDateTime(ToDate.Date).ToString("dd/MMM/yyyy") + "' ";

            // An EmpID of 0 or less omits the employee filter, so every employee's records in the
            // range are returned.
            if (EmpID > 0)
            {
                qry += " AND CC.dccCNID51=" + EmpID +"" ??"";
            }
            qry = qry + " Order by ID.DocID desc";
            Logger.DebugLog("TimeOffData", qry, "");

            // The result is flattened row by row exactly as in LeavesBalanceSummary. An empty or
            // null result gives an empty list.
            DataSet lds = new ReportLayout().GetDataSet(qry);
            if (lds != null && lds.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < lds.Tables[0].Rows.Count; i++)
                {
                    nobj = new Dictionary<string, string>();
                    for (int j = 0; j < lds.Tables[0].Columns.Count; j++)
                    {
                        nobj.Add(lds.Tables[0].Columns[j].ColumnName.Trim(), lds.Tables[0].Rows[i][lds.Tables[0].Columns[j].ColumnName.Trim()].ToString());
                    }
                    resData.Add(nobj);
                }
            }
            return Request.CreateResponse(HttpStatusCode.OK, resData);
        }

        /// <summary>
        /// Lists cost center 40090 documents in the date range. A row matches when either dcAlpha1
        /// or dcAlpha3 is a valid 11-character date between FromDate and ToDate.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage TimeSheetData(int CompanyIndex, int EmpID, DateTime FromDate, DateTime ToDate, int UserID, int RoleID, int LanguageID)
        {
            List<Dictionary<string, string>> resData = new List<Dictionary<string, string>>();
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            Dictionary<string, string> nobj;
            string qry = "";
            qry = @"SELECT CONVERT(DATETIME,ID.DocDate) DocDate,DocID,ISNULL(DocPrefix,'') DocPrefix,DocNumber,VoucherNo,ID.InvDocDetailsID DocDetailsID,ISNULL(CommonNarration,'') CommonRemarks,ISNULL(LineNarration,'') Remarks,ID.guid,ID.StatusID,CS.Status,
                              ID.DebitAccount,ID.CreditAccount,
                              TD.*,CC.*,C51.Code EmpCode,C51.Name EmpName
                           FROM Inv_DocDetails ID WITH(NOLOCK)
                           JOIN COM_DocCCData CC WITH(NOLOCK) on CC.InvDocDetailsID=ID.InvDocDetailsID 
                           JOIN COM_DocTextData TD WITH(NOLOCK) on TD.InvDocDetailsID=ID.InvDocDetailsID 
                           JOIN COM_CC50051 C51 WITH(NOLOCK) ON CC.dccCNID51=C51.NodeID 
                           JOIN COM_Status CS WITH(NOLOCK) ON CS.StatusID=ID.StatusID
                           WHERE ID.CostCenterID=40090";

            qry += " AND ((LEN(TD.dcAlpha1)=11 and ISDATE(TD.dcAlpha1)=1 AND CONVERT(DATETIME,TD.dcAlpha1) BETWEEN '" + Convert.ToDateTime(FromDate.Date).ToString("dd/MMM/yyyy") + "' AND '" + Convert.ToDateTime(ToDate.Date).ToString("dd/MMM/yyyy") + "') OR ( LEN(TD.dcAlpha3)=11 and ISDATE(TD.dcAlpha3)=1 AND CONVERT(DATETIME,TD.dcAlpha3) BETWEEN '" + Convert.ToDateTime(FromDate.Date).ToString("dd/MMM/yyyy") + "' AND '" + Convert.ToDateTime(ToDate.Date).ToString("dd/MMM/yyyy") + "')) ";
            // As in TimeOffData, an EmpID of 0 or less returns all employees.
            if (EmpID > 0)
            {
                qry += " AND CC.dccCNID51=" + EmpID +"" ??"";
            }
            // Sorting ascending by the dcAlpha1 date puts the sheet in date order, with DocID
            // breaking ties.
            qry = qry + " Order by CONVERT(DATETIME,TD.dcAlpha1),DocID";
            Logger.DebugLog("TimeSheetData", qry, "");

            DataSet lds = new ReportLayout().GetDataSet(qry);
            if (lds != null && lds.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < lds.Tables[0].Rows.Count; i++)
                {
                    nobj = new Dictionary<string, string>();
                    for (int j = 0; j < lds.Tables[0].Columns.Count; j++)
                    {
                        nobj.Add(lds.Tables[0].Columns[j].ColumnName.Trim(), lds.Tables[0].Rows[i][lds.Tables[0].Columns[j].ColumnName.Trim()].ToString());
                    }
                    resData.Add(nobj);
                }
            }
            return Request.CreateResponse(HttpStatusCode.OK, resData);
        }

        /// <summary>
        /// Lists documents of any cost center given by CostCenterID, joined with their text, number
        /// and cost center data. The list can be narrowed by a caller-supplied SQL fragment and by
        /// an employee.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage LoadESSDocumentData(int CompanyIndex, int CostCenterID, int EmpID, string strWhere, int UserID, int RoleID, int LanguageID)
        {
            List<Dictionary<string, string>> resData = new List<Dictionary<string, string>>();
            // strWhere is unquoted like the other string parameters, and the value -1 stands for
            // no extra condition.
            strWhere=strWhere.Replace("\\\"", "\"");
            strWhere = strWhere.Trim('\"');
            if (strWhere == "-1")
            {
                strWhere = "";
            }
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            Dictionary<string, string> nobj;
            string qry = "";
            // The inner join to COM_DocNumData leaves out documents that have no number data row,
            // which TimeOffData and TimeSheetData do not require.
            qry = @"SELECT CONVERT(DATETIME,ID.DocDate) DocDate,DocID,ISNULL(DocPrefix,'') DocPrefix,DocNumber,VoucherNo,ID.InvDocDetailsID DocDetailsID,ISNULL(CommonNarration,'') CommonRemarks,ISNULL(LineNarration,'') Remarks,ID.guid,ID.StatusID,CS.Status,
                              ID.DebitAccount,ID.CreditAccount,ID.ProductID,
                              TD.*,CC.*,ND.*,C51.Code EmpCode,C51.Name EmpName
                           FROM Inv_DocDetails ID WITH(NOLOCK)
                           JOIN COM_DocCCData CC WITH(NOLOCK) on CC.InvDocDetailsID=ID.InvDocDetailsID 
                           JOIN COM_DocTextData TD WITH(NOLOCK) on TD.InvDocDetailsID=ID.InvDocDetailsID 
                           JOIN COM_DocNumData ND WITH(NOLOCK) on ND.InvDocDetailsID=ID.InvDocDetailsID 
                           JOIN COM_CC50051 C51 WITH(NOLOCK) ON CC.dccCNID51=C51.NodeID 
                           JOIN COM_Status CS WITH(NOLOCK) ON CS.StatusID=ID.StatusID
                           WHERE ID.CostCenterID=" + CostCenterID +"" ??"";
            // The fragment is appended verbatim right after the CostCenterID condition, so it has
            // to begin with a connector such as AND to form valid SQL.
            if (strWhere != "")
            {
                qry = qry + "  " + strWhere;
            }
            // An EmpID of 0 or less adds no employee condition.
            if (EmpID > 0)
            {
                qry += " AND CC.dccCNID51=" + EmpID +"" ??"";
            }
            qry = qry + " Order by ID.DocID desc";
            Logger.DebugLog("LoadESSDocumentData", qry, "");

            DataSet lds = new ReportLayout().GetDataSet(qry);
            if (lds != null && lds.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < lds.Tables[0].Rows.Count; i++)
                {
                    nobj = new Dictionary<string, string>();
                    for (int j = 0; j < lds.Tables[0].Columns.Count; j++)
                    {
                        nobj.Add(lds.Tables[0].Columns[j].ColumnName.Trim(), lds.Tables[0].Rows[i][lds.Tables[0].Columns[j].ColumnName.Trim()].ToString());
                    }
                    resData.Add(nobj);
                }
            }
            // Returns an empty list, not a message, when nothing matches, as the other
            // list-of-dictionary actions do.
            return Request.CreateResponse(HttpStatusCode.OK, resData);
        }

        }
}
