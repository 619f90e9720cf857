/*
 * Web API actions for payroll, leave and employee data. Each action either fills a positional
 * ArrayList for a named stored procedure through DBHandler, DBCall or General, or builds T-SQL
 * text and runs it through ReportLayout.GetDataSet. Most actions first copy the caller's user,
 * role and language ids into SessionManager, because later query text and parameter lists read
 * them back from there. GetQueryData is a dispatcher keyed on a type string. SqlText, SqlNumbers
 * and SqlDateList format the caller values that it splices into the SQL. Results go back as a
 * whole DataSet, a single DataTable or a plain text message, and nearly all of them use status
 * 200.
 */
using System;
using System.Net;
using System.Web.Http;
using System.Net.Http;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;

using MelnoTor._0.Models;

using PACT.MODEL;
using PACT.VIEWMODEL;
using PACT.DBHandler;
using PACT.COMMON;
using Newtonsoft.Json;
using System.Data;


namespace MelnoTor._0.Controllers
{
    /// <summary>
    /// The JwtAuthentication attribute sits on the class, so it applies to every action below.
    /// Several actions read SessionManager.CompanyIndex without setting it, so they rely on a value
    /// that is already in place when the request arrives.
    /// </summary>
    [Auth.JwtAuthentication]
    public class ESSController : BaseController
    {
        #region HttpGets
        /// <summary>
        /// Builds the eight positional arguments for DBHandler.GetDocumentDefinition and returns
        /// the resulting DataSet. The order of the Add calls is the contract with the handler, so
        /// inserting or reordering an argument shifts every later slot.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCostCenterDefDetails(int UserID, int RoleID, int LanguageID, string UserName, int CostCenterID, int LocID, int DivID)
        {
            DataSet ds = null;
            // Any exception from the handler becomes a 200 response whose body starts with
            // "ErrorMessage:". Callers have to inspect the body text, because the status code
            // never signals the failure.
            try
            {
                DBHandler dbh = new DBHandler();
                ArrayList procParams = new ArrayList();
                procParams.Add(CostCenterID);
                // A LocID or DivID of zero or below is sent as empty text instead of the number.
                // For example, LocID 0 with DivID 7 gives the slots "" and 7.
                if(LocID > 0) { procParams.Add(LocID); } else { procParams.Add(""); }
                if(DivID > 0) { procParams.Add(DivID); } else { procParams.Add(""); }
                // The fourth slot is always sent as empty text; only its position matters here.
                procParams.Add("");
                procParams.Add(UserName);
                procParams.Add(UserID);
                procParams.Add(RoleID);
                procParams.Add(LanguageID);
                ds = dbh.GetDocumentDefinition(SessionManager.CompanyIndex, procParams);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex) { return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message); }
            finally { }
        }
        /// <summary>
        /// Fetches link reference data for one cost-center column. It fills the eighteen-slot list
        /// that DBHandler.GetReferenceData reads by position.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLinkReferenceData(int UserID, int RoleID, int LanguageID, int CostCenterColId, int DocId, int NodeId, string dt, int AccID, string cc, string DefaultProfileID)
        {
            // cc must be a JSON string literal, with its surrounding quotes. For example, the text
            // "\"abc\"" yields abc, while bare unquoted text fails to parse and throws, because
            // this method has no try/catch.
            string formula = JsonConvert.DeserializeObject<string>(cc, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
                TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
                NullValueHandling = NullValueHandling.Ignore,
                ObjectCreationHandling = ObjectCreationHandling.Auto,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });
            // Whatever dt held on input is discarded. The date sent on is today's date, formatted
            // with the current culture's month abbreviation.
            dt = System.DateTime.Now.ToString("dd/MMM/yyyy");
            ArrayList ocmRef = new ArrayList();
            ocmRef.Add(CostCenterColId);
            ocmRef.Add(DocId);
            ocmRef.Add(NodeId);
            // The formatted text is parsed back with Convert.ToDateTime under the current culture,
            // so the slot carries a DateTime with no time part.
            ocmRef.Add(Convert.ToDateTime(dt));
            ocmRef.Add(AccID);
            ocmRef.Add(formula);
            ocmRef.Add(DefaultProfileID);
            // Slots eight to fifteen hold fixed values ("0", null and empty text). The handler
            // reads only their positions, so the count of these Add calls has to stay the same.
            ocmRef.Add("0");
            ocmRef.Add("0");
            ocmRef.Add("0");
            ocmRef.Add(null);
            ocmRef.Add("0");
            ocmRef.Add("0");
            ocmRef.Add("0");
            ocmRef.Add("");
            // The last three slots are user, language and role, in that order. This differs from
            // the user, role, language order used elsewhere in this controller.
            ocmRef.Add(UserID);
            ocmRef.Add(LanguageID);
            ocmRef.Add(RoleID);

            DBHandler dbh = new DBHandler();
            DataSet ds = dbh.GetReferenceData(SessionManager.CompanyIndex, ocmRef);
            // Wraps the DataSet in DataSetJson directly instead of calling GetDataSetResponse. Any
            // exception thrown above is not caught here.
            return Request.CreateResponse(HttpStatusCode.OK, new DataSetJson(ds, null));
        }

        /// <summary>
        /// Returns one employee's leave balances for a leave year as a list of
        /// column-name-to-string dictionaries. It reads the start month of the leave year from a
        /// global preference.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage LeavesBalanceSummary(int UserID, int RoleID, int LanguageID,int EmpID,int LeaveYear)
        {
            Administration admin = new Administration();
            
            List<Dictionary<string, string>> dicList = new List<Dictionary<string, string>>();
            Dictionary<string, string> rowDic;

            // These SessionManager values are written before any query runs. Code reached through
            // ReportLayout may read them from there.
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            DataSet ds;
            ReportLayout rl;
           
            DataSet dsPrefs;
            rl = new ReportLayout();
            // ISNULL gives month 1 when the preference row exists but its VALUE is null. When no
            // 'LeaveYear' row exists at all, the check below skips the whole query and the
            // response is an empty list.
            dsPrefs = rl.GetDataSet("SELECT ISNULL(VALUE,1) Monthvalue FROM ADM_GlobalPreferences WHERE NAME='LeaveYear'");

            if (dsPrefs != null && dsPrefs.Tables[0].Rows.Count > 0)
            {
                // The window starts on the first day of the preference month in LeaveYear. For
                // example, year Y with month value 4 starts on day 1 of month 4 in Y. A month
                // value outside 1 to 12 makes the DateTime constructor throw.
                DateTime FromDate = new DateTime(Convert.ToInt16(LeaveYear), Convert.ToInt16(dsPrefs.Tables[0].Rows[0]["Monthvalue"]), 1);
                // Adding twelve months and subtracting one day gives the last day of the leave
                // year. For month value 4 in year Y, that is the last day of month 3 in Y+1.
                DateTime ToDate = FromDate.AddMonths(12).AddDays(-1);

                string Query = "";

                // BALANCELEAVES is forced to 0 when opening balance plus assigned leaves is 0. For
                // example, an opening of 0 and assigned of 0 report 0 even if the stored balance
                // is not 0.
                Query = "SELECT C.NODEID AS LEAVETYPEID,C.CODE AS LEAVETYPECODE, C.NAME AS LEAVETYPE,A.ASSIGNEDLEAVES,A.DEDUCTEDLEAVES LEAVESTAKEN,"
                + " CASE CONVERT(FLOAT,A.OPENINGBALANCE)+CONVERT(FLOAT,A.ASSIGNEDLEAVES) WHEN 0 THEN 0 ELSE A.BALANCELEAVES "
                + " END AS BALANCELEAVES "
                + " FROM PAY_EMPLOYEELEAVEDETAILS A WITH(NOLOCK) "
                + " JOIN COM_CC50051 B WITH(NOLOCK) ON B.NODEID=A.EMPLOYEEID "
                + " JOIN COM_CC50052 C WITH(NOLOCK) ON C.NODEID=A.LEAVETYPEID "
                + " WHERE 1=1";

                // EmpID is an int, so only a number can reach the concatenated filter.
                Query += " AND B.NODEID=" + EmpID + "";
                // A.LEAVEYEAR is converted to DATETIME and compared with the two window ends,
                // which are sent as dd/MMM/yyyy text literals.
                Query += " AND CONVERT(DATETIME,A.LEAVEYEAR) BETWEEN '" + Convert.ToDateTime(FromDate.Date).ToString("dd/MMM/yyyy") + "' AND '" + Convert.ToDateTime(ToDate.Date).ToString("dd/MMM/yyyy") + "' "; 
              
                rl = new ReportLayout();
                ds = rl.GetDataSet(Query);

                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // Every row becomes a dictionary keyed by trimmed column name, with each value
                    // turned into a string via ToString. Database nulls therefore become empty
                    // strings.
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        rowDic = new Dictionary<string, string>();
                        for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                        {
                            rowDic.Add(ds.Tables[0].Columns[j].ColumnName.Trim(), ds.Tables[0].Rows[i][ds.Tables[0].Columns[j].ColumnName.Trim()].ToString());
                        }
                        dicList.Add(rowDic);
                    }
                }
            }
            // The response is 200 with a list in every case. An empty list means no preference row
            // or no leave rows.
            return Request.CreateResponse(HttpStatusCode.OK, dicList);
        }


        /// <summary>
        /// Lists one employee's leave documents, newest DocID first, optionally filtered by a
        /// status label.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage EmployeeLeaveDetails(int UserID, int RoleID, int LanguageID, int EmpID,string strStatus)
        {
            Administration admin = new Administration();        
           
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            DataSet ds;
            ReportLayout rl;
            string query;


            // Joins document rows to their text, cost-center and status rows. The leave type comes
            // from DCCCNID52 and the dates and days come from DCALPHA4, DCALPHA5 and DCALPHA7.
            query = @"SELECT ID.DOCID,ID.VOUCHERNO,LT.NODEID LEAVETYPEID,LT.NAME LEAVETYPE,TD.DCALPHA4 FROMDATE,TD.DCALPHA5 TODATE,TD.DCALPHA7 DAYS,ST.STATUS,ISNULL(ID.DocPrefix,'') DocPrefix,ID.DocNumber
                              FROM INV_DocDetails ID WITH(NOLOCK) JOIN COM_DocTextData TD WITH(NOLOCK) ON ID.INVDOCDETAILSID=TD.INVDOCDETAILSID 
	                          JOIN COM_DocCCData DC WITH(NOLOCK) ON ID.INVDOCDETAILSID=DC.INVDOCDETAILSID JOIN COM_CC50052 LT WITH(NOLOCK) ON LT.NODEID=DC.DCCCNID52
	                          JOIN COM_STATUS ST WITH(NOLOCK) ON ST.STATUSID=ID.STATUSID WHERE  ID.COSTCENTERID=40062 ";
         
            // Turns \" into " and then trims surrounding double quotes, so a JSON-quoted
            // "\"Pending\"" and plain Pending both match. strStatus must not be null, because
            // Replace is called on it directly.
            strStatus = strStatus.Replace(@"\""", "\"");
            strStatus = strStatus.Trim(new char[1] { '"' });
            // Each recognised label adds one STATUSID filter. Any other label, including empty
            // text, adds none, so documents of every status come back.
            if (strStatus == "Pending")
            {
                query += " AND ID.STATUSID =371";
            }
            else if (strStatus == "Approved")
            {
                query += " AND ID.STATUSID =441";
            }
            else if (strStatus == "Posted")
            {
                query += " AND ID.STATUSID =369";
            }
            else if (strStatus == "Rejected")
            {
                query += " AND ID.STATUSID =372";
            }
            else if (strStatus == "Cancelled")
            {
                query += " AND ID.STATUSID =376";
            }
            // The employee filter is always appended after the status branch, followed by the
            // ordering.
            query += " AND DC.DCCCNID51=" + EmpID + " ORDER BY DOCID DESC"; 

            rl = new ReportLayout();
            ds = rl.GetDataSet(query);

            // With rows, the body is the first DataTable. Otherwise it is a 200 response with the
            // text "ErrorMessage:No Data Exists.", so callers must tell the two apart by body
            // shape.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:No Data Exists.");
            }

        }

        /// <summary>
        /// Asks spPAY_ExtGetAssignedLeaves for the leaves available to an employee for a leave type
        /// as of a date.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAvailableLeaves(int UserID, int RoleID, int LanguageID, int EmpID, int LeaveTypeID, string Date, int DocID)
        {
            UserID = Convert.ToInt32(UserID);
            RoleID = Convert.ToInt32(RoleID);
            LanguageID = Convert.ToInt32(LanguageID);
            EmpID = Convert.ToInt32(EmpID);
            LeaveTypeID = Convert.ToInt32(LeaveTypeID);
            // Date is parsed with the current culture, and text that does not parse throws a
            // FormatException out of the action.
            DateTime paramDate = Convert.ToDateTime(Date);
            DocID = Convert.ToInt32(DocID);

            DBHandler dbh = new DBHandler();
            // The procedure receives employee, leave type, date, document, user and language in
            // this order. The role id is not passed.
            ArrayList contractAl = new ArrayList();
            contractAl.Add(EmpID);
            contractAl.Add(LeaveTypeID);
            contractAl.Add(paramDate);
            contractAl.Add(DocID);
            contractAl.Add(UserID);
            contractAl.Add(LanguageID);
            DataSet ds = dbh.GetData(SessionManager.CompanyIndex, contractAl, "spPAY_ExtGetAssignedLeaves");
            // The null, table-count and row-count checks mean an empty result gives the text "No
            // Leaves Available" with status 200 instead of an empty table.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.OK, "No Leaves Available");
            }
        }

        /// <summary>
        /// Asks spPAY_ExtGetNoofDays for the day count between two dates for an employee, leave
        /// type and session.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetNoOfDays(int UserID, int RoleID, int LanguageID, int EmpID, int LeaveTypeID, string FromDate, string ToDate, string Session, int DocID)
        {
            // Both dates are parsed and re-emitted as dd/MMM/yyyy text, so the procedure receives
            // strings and not DateTime values.
            string fromDate = Convert.ToDateTime(FromDate).ToString("dd/MMM/yyyy");
            string toDate = Convert.ToDateTime(ToDate).ToString("dd/MMM/yyyy");
            string session = Convert.ToString(Session);

            DBHandler dbh = new DBHandler();
            ArrayList contractAl = new ArrayList();
            contractAl.Add(fromDate);
            contractAl.Add(toDate);
            contractAl.Add(EmpID);
            contractAl.Add(LeaveTypeID);
            contractAl.Add(session);
            contractAl.Add(DocID);
            contractAl.Add(UserID);
            contractAl.Add(LanguageID);
            // Any empty outcome becomes the text "Please check the Dates" with status 200.
            DataSet ds = dbh.GetData(SessionManager.CompanyIndex, contractAl, "spPAY_ExtGetNoofDays");
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.OK, "Please check the Dates");
            }

        }

        /// <summary>
        /// Lists every non-group employee row in COM_CC50051 with NodeID above 1, with lookup
        /// names, status and reporting manager.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage EmployeeDOBData(int UserID, int RoleID, int LanguageID)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;


            string Query = "";
            // Date style 106 yields "dd mon yyyy", and replacing the spaces with '/' gives
            // dd/mon/yyyy. Missing lookup names, contact numbers and e-mails come back as empty
            // text, and a null RPTMANAGER comes back as 0.
            Query = @"SELECT C51.NodeID As EmployeeID,C51.Code as EmployeeCode,C51.Name as EmployeeName,REPLACE(CONVERT(VARCHAR(12),CONVERT(datetime,DOB,106),106),' ','/') DateOfBirth,ISNULL(LTT.Name,'') as EmpoyeeType,
	                          ISNULL(LTG.Name,'') as Gender,ISNULL(C51.ContactNo,'') ContactNo,ISNULL(C51.EMail,'') EMail,REPLACE(CONVERT(VARCHAR(12),CONVERT(datetime,DOJ,106),106),' ','/') DateOfJoining,REPLACE(CONVERT(VARCHAR(12),CONVERT(datetime,DOConfirmation,106),106),' ','/') DOConfirmation,CS.Status Status,ISNULL(C51.RPTMANAGER,0) RptManager
                       FROM COM_CC50051 C51 WITH(NOLOCK)
                       LEFT JOIN COM_LOOKUP LTT WITH(NOLOCK) ON LTT.NodeID=C51.EmpType
                       LEFT JOIN COM_LOOKUP LTG WITH(NOLOCK) ON LTG.NodeID=C51.Gender
                       JOIN COM_Status CS WITH(NOLOCK) ON CS.StatusID=C51.StatusID
                       WHERE C51.NodeID>1 and ISGroup=0";

            // The full query text is passed to Logger.DebugLog before it runs.
            Logger.DebugLog("EmployeeDOBData", Query, "");

            ReportLayout rl;
            DataSet ds;
            rl = new ReportLayout();
            ds = rl.GetDataSet(Query);

            return GetDataSetResponse(ds, null);
        }
        /// <summary>
        /// Lists the employees whose reporting manager is EmpID.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage TeamDetails(int EmpID, int UserID, int RoleID, int LanguageID)
        {
            List<Dictionary<string, string>> dicList = new List<Dictionary<string, string>>();
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            string Query = "";
            // ISNULL makes a missing manager count as 0. EmpID 0 therefore returns the employees
            // with no manager recorded.
            Query = "SELECT C51.NodeID As EmployeeID,C51.Code as EmployeeCode,C51.Name as EmployeeName,REPLACE(CONVERT(VARCHAR(12),CONVERT(datetime,DOB,106),106),' ','/') DateOfBirth,ISNULL(LTT.Name,'') as EmpoyeeType,"
                      + " ISNULL(LTG.Name,'') as Gender,ISNULL(C51.ContactNo,'') ContactNo,ISNULL(C51.EMail,'') EMail,REPLACE(CONVERT(VARCHAR(12),CONVERT(datetime,DOJ,106),106),' ','/') DateOfJoining,CS.Status Status"
                      + " FROM COM_CC50051 C51 WITH(NOLOCK)"
                      + " LEFT JOIN COM_LOOKUP LTT WITH(NOLOCK) ON LTT.NodeID=C51.EmpType"
                      + " LEFT JOIN COM_LOOKUP LTG WITH(NOLOCK) ON LTG.NodeID=C51.Gender"
                      + " JOIN COM_Status CS WITH(NOLOCK) ON CS.StatusID=C51.StatusID"
                      + " WHERE C51.NodeID>1 and ISNULL(C51.RPTMANAGER,0)=" + EmpID + "";

            Logger.DebugLog("TeamDetails", Query, "");

            ReportLayout rl;
            DataSet ds;
            rl = new ReportLayout();
            ds = rl.GetDataSet(Query);

            return GetDataSetResponse(ds, null);
        }
        /// <summary>
        /// Runs spPAY_GetEmployeeProfile with the employee id as its only argument.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetEmployeeProfile(int EmpID, int UserID, int RoleID, int LanguageID)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            ArrayList procParams = new ArrayList();            
            procParams.Add(EmpID);

            MelnoTor._0.Models.General m = new MelnoTor._0.Models.General();
            DataSet ds = m.Get(SessionManager.CompanyIndex, procParams, "spPAY_GetEmployeeProfile");
            // Tables[0] is read once ds is known to be non-null. An empty first table gives the
            // text "No Record Found" with status 200.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                return GetDataSetResponse(ds, null);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.OK, "No Record Found");
            }
        }

        #endregion


        /// <summary>
        /// A dispatcher on type. Most branches only build Query text, and a shared tail runs it
        /// through ReportLayout and picks the response shape. cmnAppr_Click and GetEmpWhere2 return
        /// early through their own procedure calls. p1, p2 and p3 mean something different in each
        /// branch.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetQueryData(int UserID,int RoleID ,int LanguageID, int NodeID, string strDate, string type,string p1,string p2,string p3)
        {
            // LanguageID and UserID are stored first because several branches splice
            // SessionManager.LanguageID or SessionManager.UserID into their query text.
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            // PayrollMonth is only overwritten when strDate has text. Otherwise this method leaves
            // it unchanged, and dsPayStructure reads whatever it holds.
            if (!string.IsNullOrEmpty(strDate))
                SessionManager.PayrollMonth = Convert.ToDateTime(strDate);


            string Query = "";
            #region Fill Query
            // Returns two result sets for the employee's grade. The first holds the pay structure
            // rows whose PayrollDate equals the session payroll month. The second holds the rows
            // at the latest PayrollDate on or before that month.
            if (type == "dsPayStructure")
            {
                // The grade is taken from the latest history row only when the
                // GradeWiseMonthlyPayroll preference is 1. A missing history row or a null
                // HistoryNodeID leaves the grade at 1.
                Query = @"
DECLARE @Grade int,@IsGradeWiseMP BIT
SELECT @IsGradeWiseMP=CONVERT(BIT,Value) FROM ADM_GlobalPreferences WITH(NOLOCK)
WHERE Name='GradeWiseMonthlyPayroll'
SET @Grade= 1

IF @IsGradeWiseMP=1
BEGIN
    SELECT TOP 1 @Grade= ISNULL(HistoryNodeID,1) FROM COM_HistoryDetails WITH(NOLOCK) 
	WHERE NodeID=" + NodeID + @" AND CostCenterID=50051 AND HistoryCCID=50053   
	ORDER BY FromDate DESC
END
IF @Grade IS NULL
    SET @Grade= 1

SELECT b.Name as ComponentName,CONVERT(DATETIME,a.PayrollDate) as PayrollMonth,a.* 
,ROW_NUMBER() OVER (PARTITION BY Type ORDER BY Type) AS Serial
FROM COM_CC50054 a WITH(NOLOCK) 
LEFT JOIN COM_CC50052 b WITH(NOLOCK) on b.NodeID=a.ComponentID
WHERE a.GradeID=@Grade AND DATEDIFF(DAY,PayrollDate,'" + SessionManager.PayrollMonth.ToString("dd/MMM/yyyy") + @"')=0
Order By a.Type,a.SNo 

SELECT b.Name as ComponentName,CONVERT(DATETIME,a.PayrollDate) as PayrollMonth,a.* 
,ROW_NUMBER() OVER (PARTITION BY Type ORDER BY Type) AS Serial
FROM COM_CC50054 a WITH(NOLOCK) 
LEFT JOIN COM_CC50052 b WITH(NOLOCK) on b.NodeID=a.ComponentID
WHERE a.GradeID=@Grade AND PayrollDate=(Select Max(PayrollDate) From COM_CC50054  WITH(NOLOCK) 
Where CONVERT(DATETIME,PAYROLLDATE)<= CONVERT(DATETIME,'" + SessionManager.PayrollMonth.ToString("dd/MMM/yyyy") + @"') AND GradeID=@Grade)
Order By a.Type,a.SNo ";

            }
            else if (type == "SetEmpAsOnStatus")
            {
                // Runs spPAY_GetEmpAsOnStatus as of today for the employee in NodeID and selects
                // its output parameter as a one-column AsOnStatus row.
                Query = @"
DECLARE	@return_value int, @AsOnStatus nvarchar(500)
EXEC	@return_value = [dbo].[spPAY_GetEmpAsOnStatus]
		@EmpSeqNo = " + NodeID + @",
		@AsOnDate = N'" + DateTime.Now.ToString("dd/MMM/yyyy") + @"',
		@LangID = " + SessionManager.LanguageID + @",
		@AsOnStatus = @AsOnStatus OUTPUT
SELECT	@AsOnStatus as AsOnStatus
";
            }
            else if (type == "GetBankDetails")
            {
                Query = "SELECT * FROM COM_CC50068 WITH(NOLOCK) WHERE NodeID=" + NodeID;
            }
            else if (type == "cmnAppr_Click")
            {
                // The DELETE runs only when the employee has some PAY_EMPPAY row whose SeqNo
                // differs from p1. An employee's last remaining row is therefore never removed by
                // this statement.
                Query = "IF EXISTS(SELECT SeqNo FROM PAY_EMPPAY WHERE EmployeeID=" + NodeID + @" AND SeqNo<>" + SqlNumbers(p1) + @")
                                          Delete From PAY_EMPPAY Where EmployeeID=" + NodeID + " AND SeqNo=" + SqlNumbers(p1);
                
                // The statement text is not run directly. It becomes the fourth argument of
                // spPAY_ExecuteQuery, next to the employee, p1, empty text and the value 2.
                ArrayList contractAl = new ArrayList();
                contractAl.Add(NodeID);
                contractAl.Add(p1);
                contractAl.Add("");
                contractAl.Add(Query);
                contractAl.Add(2);
                contractAl.Add(SessionManager.UserID);
                contractAl.Add(SessionManager.LanguageID);
                // This branch returns here, so the shared ReportLayout call at the end never sees
                // its Query.
                DataSet dsExec = new PACT.MODEL.DBCall().GetDataSet(contractAl, "spPAY_ExecuteQuery");
                return GetDataSetResponse(dsExec, null);
            }
            else if (type == "dtApprRes")
            {
                // Lists the renamed dcAlpha columns of cost center 40085, with their resource text
                // in the session language.
                Query = @"SELECT a.UserColumnName,a.SysColumnName,a.ResourceID,b.ResourceData
                        FROM ADM_CostCenterDef a WITH(NOLOCK)
                        JOIN COM_LanguageResources b WITH(NOLOCK) on b.ResourceID=a.ResourceID
                        WHERE CostCenterID=40085 AND UserColumnName<>SysColumnName
                        AND SysColumnName LIKE 'dcAlpha%' AND b.LanguageID=" + SessionManager.LanguageID;
            }
            else if (type == "dgvAppraisal")
            {
                // The appraisal history is joined to lookup type 119 for the appraisal type name.
                // ISNULL maps a missing type to node 0.
                Query = @"SELECT a.SeqNo,a.*,CONVERT(DATETIME,a.EffectFrom) AppraisalDate, b.Name as sAppraisalType
	                        FROM PAY_EmpPay a WITH(NOLOCK) 
                            LEFT JOIN COM_LookUp b WITH(NOLOCK) on b.LookUpType=119 AND b.NodeID=ISNULL(a.AppraisalType,0)
                            WHERE a.EmployeeID=" + NodeID + " ORDER BY a.EffectFrom ASC";
            }
            else if (type == "AllowencesData")
            {
                string Fd = "";
                Fd = "ISNULL(SUM(DN.dcNum1),0)";
                // Sums dcNum1 over documents of cost center 40072, leaving out document p1 and
                // statuses 372 and 376, which EmployeeLeaveDetails maps to Rejected and Cancelled.
                // p1, p2 and p3 go through Convert.ToInt32, so non-numeric text throws and null
                // becomes 0.
                Query = @" SELECT "+Fd+@"  FROM INV_DOCDETAILS ID WITH(NOLOCK) INNER JOIN COM_DOCNUMDATA DN WITH(NOLOCK) ON ID.INVDOCDETAILSID=DN.INVDOCDETAILSID
                                    INNER JOIN COM_DOCCCDATA CC WITH(NOLOCK) ON ID.INVDOCDETAILSID=CC.INVDOCDETAILSID  INNER JOIN COM_DOCTEXTDATA TD WITH(NOLOCK) ON ID.INVDOCDETAILSID=TD.INVDOCDETAILSID
		                            WHERE ID.STATUSID NOT IN(372,376) AND ID.DocID<>" + Convert.ToInt32(p1) + " AND  TD.DCALPHA20='" + Convert.ToInt32(p2) + "' AND TD.DCALPHA23='-1' AND ID.COSTCENTERID=40072 AND CC.DCCCNID51=" + Convert.ToInt32(p3) + "";
        

            }
            else if (type == "AllowencesData1")
            {
                string Fc = "";
                // The summed column name ends with SqlNumbers(p1). For example, p1 "3" gives
                // dcCalcNum3, and non-numeric p1 gives empty text, which leaves the bare prefix.
                Fc = "ISNULL(Sum(dcCalcNum" + SqlNumbers(p1) + "),0)";
                Query = @" SELECT  " + Fc + @"  FROM INV_DOCDETAILS ID WITH(NOLOCK) INNER JOIN PAY_DOCNUMDATA DN WITH(NOLOCK) ON ID.INVDOCDETAILSID=DN.INVDOCDETAILSID
                                    INNER JOIN COM_DOCCCDATA CC WITH(NOLOCK) ON ID.INVDOCDETAILSID=CC.INVDOCDETAILSID  INNER JOIN COM_DOCTEXTDATA TD WITH(NOLOCK) ON ID.INVDOCDETAILSID=TD.INVDOCDETAILSID
		                            WHERE ID.COSTCENTERID=40054 AND ID.STATUSID=369 AND CC.DCCCNID51=" + Convert.ToInt32(p2) + "";
            }
            else if (type == "AllowencesData2")
            {
                string Fdd = "";
                // Same sum as AllowencesData1, over posted documents of cost center 40054 for
                // employee p2.
                Fdd = "ISNULL(Sum(dcCalcNum" + SqlNumbers(p1) + "),0)";
                Query = @" SELECT  " + Fdd + @"  FROM INV_DOCDETAILS ID WITH(NOLOCK) INNER JOIN PAY_DOCNUMDATA DN WITH(NOLOCK) ON ID.INVDOCDETAILSID=DN.INVDOCDETAILSID
                                    INNER JOIN COM_DOCCCDATA CC WITH(NOLOCK) ON ID.INVDOCDETAILSID=CC.INVDOCDETAILSID  INNER JOIN COM_DOCTEXTDATA TD WITH(NOLOCK) ON ID.INVDOCDETAILSID=TD.INVDOCDETAILSID
		                            WHERE  ID.COSTCENTERID=40054 AND ID.STATUSID=369 AND CC.DCCCNID51=" + Convert.ToInt32(p2) + "";
            }
            else if (type == "DateOfJoining")
            {
                // p1 is the cut-off date, and only its date part is used in the filters below.
                DateTime d = Convert.ToDateTime(p1);                
                // Returns several result sets of voucher numbers for the employee. For two of
                // them, the date column is looked up in ADM_CostCenterDef at run time, so those
                // SELECTs go through EXEC, with quotes doubled inside the dynamic text. When no
                // matching column definition exists, @Name is null and the concatenated dynamic
                // text is null.
                Query = @"
                                             Declare @Name Nvarchar(max),@var Nvarchar(max)
                                             select top 1 @Name = SysColumnName from ADM_CostCenterDef where costcenterid =40067 and UserColumnName like '%Daily%'  and UserColumnType='Date'                                                                                  
                                             select i.VoucherNo from inv_docdetails i join com_docccdata cc on cc.invdocdetailsid=i.invdocdetailsid where (CostCenterID in (40067,40061,40056,40057,40058,40062,40067,40053,40066,40054) OR i.DocumentType=68 ) and dcCCNID51 =" + NodeID + @";
                                             select i.VoucherNo from inv_docdetails i join com_docccdata cc on cc.invdocdetailsid=i.invdocdetailsid where CostCenterID in (40054,40053) and dcCCNID51 =" + NodeID + @" and convert(datetime,i.duedate) < CONVERT(datetime,'" + d.Date.ToString("dd/MMM/yyyy") + @"'); 
                                             Exec('select i.VoucherNo from inv_docdetails i join com_docccdata cc on cc.invdocdetailsid=i.invdocdetailsid join com_doctextdata t on t.invdocdetailsid=i.InvDocDetailsID  where CostCenterID in (40067) and dcCCNID51 =" + NodeID + " and ISDATE('+@Name+')=1 AND convert(datetime,'+@Name+') < convert(datetime,''" + d.Date.ToString("dd/MMM/yyyy") + @"'')') 
                                             select top 1 @Name=SysColumnName from ADM_CostCenterDef where costcenterid = 40066 and (UserColumnName like '%WithEffect%' or UserColumnName like '%W.E%') and UserColumnType='Date'                                                                                  
                                             Exec('select i.VoucherNo from inv_docdetails i join com_docccdata cc on cc.invdocdetailsid=i.invdocdetailsid join com_doctextdata t on t.invdocdetailsid=i.InvDocDetailsID  where CostCenterID in (40066) and dcCCNID51 =" + NodeID + " and ISDATE('+@Name+')=1 AND convert(datetime,'+@Name+') < convert(datetime,''" + d.Date.ToString("dd/MMM/yyyy") + @"'')')
                                             select i.VoucherNo from inv_docdetails i  join com_docccdata cc on cc.invdocdetailsid=i.invdocdetailsid join com_doctextdata t on t.invdocdetailsid=i.InvDocDetailsID  where (CostCenterID in (40061,40056,40057,40058,40062) OR i.DocumentType=68 ) and dcCCNID51 =" + NodeID + @" and  convert(datetime,i.Docdate) < CONVERT(datetime,'" + d.Date.ToString("dd/MMM/yyyy") + @"')";
            }
            else if (type == "GradewiseSalarySlabs")
            {
                // Shared shape of the slab lookups: the grade defaults to 1, @WEF becomes the
                // latest effective date on or before today for that grade, and then the slab rows
                // at exactly that date are returned.
                Query = @"  
                                            DECLARE @GradeID INT,@WEF DATETIME,@AsOnDate DATETIME
                                            SET @AsOnDate='" + DateTime.Now.ToString("dd/MMM/yyyy") + @"' 
                                            SET @GradeID=1 ";

                if (!string.IsNullOrEmpty(p1))
                {
                    // A grade of "0" is treated as grade 1. Empty p1 skips the SET, so the default
                    // 1 stays.
                    if (p1.Equals("0"))
                        p1 = "1";
                    Query += @"   SET @GradeID=" + SqlNumbers(p1);
                }
                // If the grade has no effective date on or before today, @WEF stays NULL, WEF=@WEF
                // matches nothing, and the result is an empty table.
                Query += @"

                                            SELECT TOP 1 @WEF=WEF FROM PAY_GradeWiseSalarySlabs WITH(NOLOCK) 
                                            Where GradeID=@GradeID AND WEF<=@AsOnDate
                                            ORDER BY WEF DESC

                                            SELECT a.*,b.Code as ComponentCode,b.Name as ComponentName 
                                            FROM PAY_GradeWiseSalarySlabs a WITH(NOLOCK)
                                            LEFT JOIN COM_CC50052 b WITH(NOLOCK) on b.NodeID=a.ComponentID
                                            WHERE GradeID=@GradeID AND WEF=@WEF 
                                            ORDER BY SNo
                                            ";
            }
            else if (type == "GetDtGrSalSalbs")
            {
                // Builds the same query text as GradewiseSalarySlabs and differs only in the type
                // name, which is also listed in the single-table return below.
                Query = @"  
                                            DECLARE @GradeID INT,@WEF DATETIME,@AsOnDate DATETIME
                                            SET @AsOnDate='" + DateTime.Now.ToString("dd/MMM/yyyy") + @"' 
                                            SET @GradeID=1 ";
                if (!string.IsNullOrEmpty(p1))
                {
                    if (p1.Equals("0"))
                        p1 = "1";
                    Query += @"   SET @GradeID=" + SqlNumbers(p1);
                }
                Query += @"

                                            SELECT TOP 1 @WEF=WEF FROM PAY_GradeWiseSalarySlabs WITH(NOLOCK) 
                                            Where GradeID=@GradeID AND WEF<=@AsOnDate
                                            ORDER BY WEF DESC

                                            SELECT a.*,b.Code as ComponentCode,b.Name as ComponentName 
                                            FROM PAY_GradeWiseSalarySlabs a WITH(NOLOCK)
                                            LEFT JOIN COM_CC50052 b WITH(NOLOCK) on b.NodeID=a.ComponentID
                                            WHERE GradeID=@GradeID AND WEF=@WEF 
                                            ORDER BY SNo
                                            ";
            }
            else if (type == "LoginUserID")
            {
                // Finds employees who use login p2 under a code other than p1. Both values pass
                // through SqlText first.
                Query = @" SELECT * FROM COM_CC50051 WHERE  CODE<>'" + SqlText(p1) + @"' AND LoginUserID='" + SqlText(p2) + @"' ";
            }
            else if (type == "ValidateDtGrSalSalbs")
            {
                // Same text as GradewiseSalarySlabs, under a third type name.
                Query = @"  
                                            DECLARE @GradeID INT,@WEF DATETIME,@AsOnDate DATETIME
                                            SET @AsOnDate='" + DateTime.Now.ToString("dd/MMM/yyyy") + @"' 
                                            SET @GradeID=1 ";
                if (!string.IsNullOrEmpty(p1))
                {
                    if (p1.Equals("0"))
                        p1 = "1";
                    Query += @"   SET @GradeID=" + SqlNumbers(p1);
                }
                Query += @"

                                            SELECT TOP 1 @WEF=WEF FROM PAY_GradeWiseSalarySlabs WITH(NOLOCK) 
                                            Where GradeID=@GradeID AND WEF<=@AsOnDate
                                            ORDER BY WEF DESC

                                            SELECT a.*,b.Code as ComponentCode,b.Name as ComponentName 
                                            FROM PAY_GradeWiseSalarySlabs a WITH(NOLOCK)
                                            LEFT JOIN COM_CC50052 b WITH(NOLOCK) on b.NodeID=a.ComponentID
                                            WHERE GradeID=@GradeID AND WEF=@WEF 
                                            ORDER BY SNo
                                            ";
            }
            else if (type == "ExecuteFormulas")
            {
                // Each date defaults to now and is replaced only when its parameter has text.
                // Unparseable text throws from Convert.ToDateTime.
                DateTime PayrollMonth = DateTime.Now;
                DateTime PayrollStart = DateTime.Now;
                DateTime PayrollEnd = DateTime.Now;

                if (!string.IsNullOrEmpty(p1))
                    PayrollMonth = Convert.ToDateTime(p1);
                if (!string.IsNullOrEmpty(p2))
                    PayrollStart = Convert.ToDateTime(p2);
                if (!string.IsNullOrEmpty(p3))
                    PayrollEnd = Convert.ToDateTime(p3);

                // Reads the PayrollPTDimension preference. A value above 50000 names a dimension
                // column, so 50012 gives CCNID12. Either branch yields two result sets before the
                // PAY_PayrollPT select, which keeps that select as the third table. When the
                // preference is unset, the ELSE branch supplies two empty sets with the same
                // columns.
                Query = @"
DECLARE @SQL NVARCHAR(MAX),@Val nvarchar(50),@Val2 nvarchar(50),@PayrollMonth NVARCHAR(100),@PayrollStart NVARCHAR(100),@PayrollEnd NVARCHAR(100)
SET @PayrollMonth='" + PayrollMonth.ToString("dd/MMM/yyyy") + @"' SET @PayrollStart='" + PayrollStart.ToString("dd/MMM/yyyy") + @"' SET @PayrollEnd='" + PayrollEnd.ToString("dd/MMM/yyyy") + @"'

SELECT @Val= Value FROM ADM_GlobalPreferences WITH(NOLOCK) WHERE Name='PayrollPTDimension'
IF(@Val IS NOT NULL AND @Val<>'' and CONVERT(INT,@Val)>50000)
BEGIN
    Select @Val2='CCNID'+CONVERT(NVARCHAR,(CONVERT(INT,@Val)-50000))
	SET @SQL='	SELECT  NodeID as EmpSeqNo,HistoryNodeID as PTDimension FROM COM_HistoryDetails WITH(NOLOCK) 
				WHERE NodeID IN(" + NodeID + @")AND CostCenterID=50051 AND HistoryCCID='+@Val+'   
				AND (CONVERT(DATETIME,FromDate)<=CONVERT(DATETIME,'''+CONVERT(NVARCHAR,@PayrollMonth)+''') OR CONVERT(DATETIME,FromDate) BETWEEN CONVERT(DATETIME,'''+CONVERT(NVARCHAR,@PayrollStart)+''') AND CONVERT(DATETIME,'''+CONVERT(NVARCHAR,@PayrollEnd)+''')) 
				AND (CONVERT(DATETIME,ToDate)>=CONVERT(DATETIME,'''+CONVERT(NVARCHAR,@PayrollMonth)+''') OR ToDate IS NULL) 
                
 SELECT NodeID as EmpSeqNo,'+@Val2+' as PTDimension FROM COM_CCCCDATA WITH(NOLOCK) WHERE CostCenterID=50051 AND NodeID=" + NodeID + " '" + @"

EXEC(@SQL)
	
END
ELSE
BEGIN
	SELECT  NodeID as EmpSeqNo,HistoryNodeID as PTDimension FROM COM_HistoryDetails WITH(NOLOCK) WHERE 1<>1
	SELECT  NodeID as EmpSeqNo,HistoryNodeID as PTDimension FROM COM_HistoryDetails WITH(NOLOCK) WHERE 1<>1

END

SELECT CONVERT(DATETIME,PayrollDate) as PayrollMonth,*
FROM PAY_PayrollPT WITH(NOLOCK) 
WHERE CONVERT(DATETIME,PayrollDate)=@PayrollMonth 

";
            }
            else if (type == "GSTState")
            {
                DateTime PayrollMonth = DateTime.Now;
                DateTime PayrollStart = DateTime.Now;
                DateTime PayrollEnd = DateTime.Now;

                if (!string.IsNullOrEmpty(p1))
                    DateTime.TryParse(p1, out PayrollMonth);
                if (!string.IsNullOrEmpty(p2))
                    PayrollStart = Convert.ToDateTime(p2);
                if (!string.IsNullOrEmpty(p3))
                    PayrollEnd = Convert.ToDateTime(p3);
                // Looks up the code in com_cc50063 for node SqlNumbers(p1). The date variables
                // parsed above do not enter this query.
                Query = @"Select code from com_cc50063 where nodeid=" + SqlNumbers(p1); 
            }
            else if (type=="DimwiseBinsinUse")
            {
                // The column index is p1 minus 50000. For example, p1 "50006" selects CCNID6 for
                // the cost center p2 and node p3. Non-numeric p1 throws from Convert.ToInt32.
                Query = "SELECT CCNID" + (Convert.ToInt32(p1) - 50000) + " from COM_CCCCData with(nolock) where CostCenterID=" + SqlNumbers(p2) + " and nodeid=" + SqlNumbers(p3);
            }
            else if (type == "GetTestCaseDetails")
            {
                // Reads the table name for feature p1 from ADM_Features. It then returns node p2
                // and every row whose lft/rgt range lies inside node p2's range, ordered by lft,
                // so a node is listed before the rows inside it.
                Query = @"DECLARE @Table NVARCHAR(64), @SQL  NVARCHAR(MAX)
		                          SELECT @Table=TableName FROM ADM_Features WITH(NOLOCK) WHERE FeatureID="+SqlNumbers(p1)+@"
		                          SET @SQL='SELECT C2.NodeID,C2.Name,C2.ccAlpha46 [TestType],C2.ccAlpha47 [ProbableValues],C2.ccAlpha48 [Variance],C2.ccAlpha49 [Min],C2.ccAlpha50 [Max] FROM '+@Table+' C1 WITH(NOLOCK)  
		                          LEFT JOIN '+@Table+' C2 WITH(NOLOCK) ON C2.lft>=C1.lft AND C2.rgt<=C1.rgt
		                          WHERE C1.NodeID="+SqlNumbers(p2)+@"  
		                          ORDER BY C2.lft'
		                          EXEC (@SQL)";
            }
            else if (type == "GetProductShelfLife")
            {
                Query = "select ShelfLife from INV_Product WITH(NOLOCK) where ProductID="+SqlNumbers(p1);
            }
            else if (type == "GetUOMS")
            {
                Query = "select UOMID,UnitName from COM_UOM  WITH(NOLOCK) WHERE BaseID=" + SqlNumbers(p1);
            }
            else if (type == "LoadDocumentsEmp")
            {
                // Returns all COM_FILES rows for features 251 to 255, with no filter from the
                // request.
                Query = " SELECT * FROM COM_FILES WITH(NOLOCK) WHERE FEATUREID IN(251,252,253,254,255)";                
            }
            else if (type == "LoadActivityData")
            {
                // Three batches in one text: assignments for cost center p1 and node p2 marked as
                // from an activity, the files of feature 144, and the output of
                // spCRM_GetAssignedListForActivities for the same pair.
                Query = " SELECT * FROM CRM_ASSIGNMENT WITH(NOLOCK) WHERE CCID=" + SqlNumbers(p1) + " AND CCNODEID=" + SqlNumbers(p2) + " AND ISFROMACTIVITY IS NOT NULL " +
                    "     SELECT * FROM COM_FILES WITH(NOLOCK) WHERE FEATUREID=144   exec spCRM_GetAssignedListForActivities "+SqlNumbers(p1)+","+SqlNumbers(p2)+" ,0 ";
            }
            else if (type == "ActivityPref")
            {
                Query = " select Name,value from [com_Costcenterpreferences] with(nolock) where CostCenterID=1000 ";
            }
            else if (type == "LoadAssignedUsers")
            {
                // User id 1 sees every active, undeleted user. Any other user sees only users
                // mapped under their own id in COM_CostCenterCostCenterMap with parent and child
                // cost center 7.
                if (SessionManager.UserID == 1)
                    Query = "select UserName,UserID from dbo.adm_users with(nolock) where isuserdeleted=0 and StatusID=1";
                else
                    Query = "select UserName,UserID from dbo.adm_users with(nolock) where isuserdeleted=0 and StatusID=1 and userid in (select nodeid from dbo.COM_CostCenterCostCenterMap  with(nolock)  where Parentcostcenterid=7 and costcenterid=7 and ParentNodeid=" + SessionManager.UserID + ") ";
            }
            else if (type == "getdate")
            {
                Query = " select getdate() ";
            }
            else if (type == "GetVacancyDocumentType")
            {
                // Reads the preference named p1 for cost center NodeID. Only numeric values count,
                // and they are treated as a document cost center, whose type and
                // 'DonotupdateAccounts' preference are returned.
                Query = " select b.DocumentType,c.prefvalue from COM_CostCenterPreferences a with(nolock)";
                Query += " join ADM_DocumentTypes b with(nolock) on a.Value=b.CostCenterID ";
                Query += "    left join com_documentpreferences c with(nolock) on b.CostCenterID=c.CostCenterID and c.prefname='DonotupdateAccounts' ";
                Query += " where a.CostCenterID=" + NodeID + " and Name='" + SqlText(p1) + @"' ";
                Query += " and ISNUMERIC(a.Value)=1";
            }
            else if (type == "GetUnitNodeIDs")
            {
                // Matches units to com_cc50010 nodes by equal Name. A unit with several same-named
                // nodes gives several rows.
                Query = @"select UnitID,b.nodeid from REN_Units a WITH(NOLOCK)
                    join com_cc50010 b WITH(NOLOCK) on a.Name=b.Name
                    where a.UnitID in(" + SqlNumbers(p1) + ")";
            }
            else if (type == "ChangeStatus")
            {
                // Sets UnitStatus to p1 for the unit ids in p2, then returns error message number
                // 100 in the session language as the result.
                Query = @"     update REN_Units
                                set UnitStatus=" + SqlNumbers(p1) + "where UnitID in(" + SqlNumbers(p2) + @")  SELECT ErrorMessage,ErrorNumber FROM COM_ErrorMessages WITH(NOLOCK) WHERE  ErrorNumber=100 AND LanguageID=" + SessionManager.LanguageID + "";
            }
            else if (type == "IsUnapproveDocument")
            {
                // Returns IVAR 1 when any inventory document (ISACCDOC=0) or accounting document
                // (ISACCDOC=1) mapped to contract NodeID has status 371, which
                // EmployeeLeaveDetails maps to Pending. Otherwise IVAR is 0.
                Query = @"
declare @IVAR int
set @IVAR=0
IF EXISTS(SELECT STATUSID FROM INV_DOCDETAILS WITH(NOLOCK) WHERE DOCID IN (SELECT DOCID FROM REN_CONTRACTDOCMAPPING WITH(NOLOCK) WHERE CONTRACTID=" + NodeID + @" AND ISACCDOC=0) AND STATUSID=371)
    SET @IVAR = 1 
ELSE IF EXISTS( SELECT STATUSID FROM ACC_DOCDETAILS  WITH(NOLOCK) WHERE DOCID IN (SELECT DOCID FROM REN_CONTRACTDOCMAPPING WITH(NOLOCK) WHERE CONTRACTID=" + NodeID + @" AND ISACCDOC=1) AND STATUSID=371)
    SET @IVAR=1
select @IVAR IVAR";
            }
            else if (type == "dvDimsData")
            {
                // Builds one UNION query from a fixed RptManager SELECT plus one SELECT per in-use
                // CCNID column of cost center 50051, read from the table in its
                // ParentCostCenterSysName. Because @SQL already holds text before the loop, LEN is
                // above zero and a UNION precedes every added SELECT. With two column rows, three
                // SELECTs are joined by two UNIONs, and UNION also drops duplicate rows.
                Query = @"DECLARE @SQL NVARCHAR(MAX),@Rcnt INt,@RId INT,@UserColumnName NVARCHAR(MAX),@SysTableName NVARCHAR(MAX),@SysColName NVARCHAR(MAX)
                                DECLARE @TEMP TABLE(ID INT IDENTITY(1,1),SysColName NVARCHAR(MAX),UserColumnName NVARCHAR(MAX),SysTableName NVARCHAR(MAX))
                                SET @SQL=''
                                INSERT INTO @TEMP		
                                SELECT SysColumnName,UserColumnName,ParentCostCenterSysName FROM ADM_CostCenterDef WHERE CostCenterID=50051 AND SysColumnName LIKE'CCNID%' AND IsColumnInUse=1
                                SET @RCnt=@@ROWCOUNT
                                SET @RId=1
                                SET @SQL=@SQL+'SELECT ''RptManager'' as SysColName,''RptManager'' as UserColumnName,NODEID as NodeID,CODE as Code,NAME as Name FROM COM_CC50051 WHERE NODEID>0 and IsGroup=0'
                                WHILE(@RId<=@RCnt)
                                BEGIN
	
	                            SELECT @SysColName=SysColName,@UserColumnName=UserColumnName,@SysTableName=SysTableName FROM @TEMP WHERE ID=@RId
	
	                            IF(LEN(@SQL)>0)
	                            BEGIN
	                            SET @SQL=@SQL + ' 
	                            UNION '
	                            END

                                SET @SQL=@SQL+'SELECT '''+@SysColName+''' as SysColName,'''+@UserColumnName+''' as UserColumnName,NODEID as NodeID,CODE as Code,NAME as Name FROM '+@SysTableName+' WHERE NODEID>0 and IsGroup=0'
	                            SET @RId=@RId+1
	
                                END
                                EXEC(@SQL)";
            }
            else if (type == "EmpFilteredEmpSeqNos")
            {
                // p1 is a comma list of node ids. Rows come back ordered by lft, not in list
                // order.
                Query = "Select NodeID,Code,Name From COM_CC50051 WITH(NOLOCK) WHERE NodeID IN(" + SqlNumbers(p1) + ") ORDER BY lft ";
            }
            else if (type == "APP001")
            {
                // p1 is the payroll month and limits the children set to birth dates on or before
                // it. Unparseable text throws.
                DateTime PayrollMonth = Convert.ToDateTime(p1);
                // Five result sets, marked --0 to --4: the employee row with lookup names, the
                // renamed dcAlpha columns of 40085, the employee's 'Children' relation rows,
                // lookup type 119, and the employee's PAY_EmpPay rows.
                Query = @"
--0
SELECT a.NodeID as EmpSeqNo,CONVERT(DATETIME,DOJ) as DateOfJoining,CONVERT(DATETIME,a.DOJ) CDOJ,CONVERT(DATETIME,a.DOB) CDOB,CONVERT(DATETIME,a.DOConfirmation) CDOC,CONVERT(DATETIME,a.DORelieve) CDORelieve,
ISNULL(ET.Name,'''') as sEmpType,ISNULL(N.Name,'''') as sNationality,ISNULL(R.Name,'''') as sReligion,
ISNULL(G.Name,'''') as sGender,ISNULL(MS.Name,'''') as sMaritalStatus,a.*
FROM COM_CC50051 a WITH(NOLOCK)
LEFT JOIN COM_Lookup ET WITH(NOLOCK) on ET.NodeID=a.EmpType
LEFT JOIN COM_Lookup N WITH(NOLOCK) on N.NodeID=a.Nationality
LEFT JOIN COM_Lookup R WITH(NOLOCK) on R.NodeID=a.Religion
LEFT JOIN COM_Lookup G WITH(NOLOCK) on G.NodeID=a.Gender
LEFT JOIN COM_Lookup MS WITH(NOLOCK) on MS.NodeID=a.MaritalStatus
WHERE a.NodeID=" + NodeID + @"

--1
SELECT a.UserColumnName,a.SysColumnName,a.ResourceID,b.ResourceData
FROM ADM_CostCenterDef a WITH(NOLOCK)
JOIN COM_LanguageResources b WITH(NOLOCK) on b.ResourceID=a.ResourceID
WHERE CostCenterID=40085 AND UserColumnName<>SysColumnName
AND SysColumnName LIKE 'dcAlpha%' AND b.LanguageID=" + SessionManager.LanguageID + @"

--2
Select a.EmployeeID as EmpSeqNo,DType,Field1 as ChildName,Field2 as ChildDOB,ISNULL(b.Name,'''') as Relation,ISNULL(c.Name,'''') as Nationality,a.*
From PAY_EmpDetail a
LEFT JOIN COM_Lookup b WITH(NOLOCK) on b.NodeID=a.Field5
LEFT JOIN COM_Lookup c WITH(NOLOCK) on c.NodeID=a.Field15
Where a.DType=255 AND CONVERT(DATETIME,a.Field2)<='" + PayrollMonth.ToString("dd/MMM/yyyy") + @"' and b.Name='Children' AND a.EmployeeID=" + NodeID + @"

--3
Select * from COM_Lookup WITH(NOLOCK) WHERE LookupType=119            
           
--4

SELECT a.EmployeeID as EmpSeqNo,a.*,CONVERT(DATETIME,a.EffectFrom) AS CEffectFrom,CONVERT(DATETIME,a.ApplyFrom) AS CApplyFrom
FROM PAY_EmpPay a WITH(NOLOCK) 
WHERE a.EmployeeID =" + NodeID + @" 
        
             ";

            }
            else if (type == "APP002")
            {
                // Appraisal rows for the employee, ordered by the converted ApplyFrom date.
                Query = @"
                            SELECT a.SeqNo,*,CONVERT(DATETIME,a.EffectFrom) ApraisalDate,CONVERT(DATETIME,a.ApplyFrom) CApplyFrom 
                            FROM PAY_EmpPay a WITH(NOLOCK) 
                            WHERE a.EmployeeID="+NodeID+" ORDER BY CApplyFrom ";
            }

            else if (type == "APP003")
            {
                // p1 must be a whole number and p2 a date, or the conversions throw.
                Int64 id = Convert.ToInt64(p1);
                DateTime d = Convert.ToDateTime(p2);

                // Finds the employee's other appraisal rows in the same calendar month as p2,
                // leaving out SeqNo p1. For example, p2 in month 3 of year Y returns rows whose
                // EffectFrom falls in month 3 of Y.
                Query = @"Select * From PAY_EmpPay WITH(NOLOCK) 
                            Where EmployeeID=" + NodeID + @" AND SeqNo<>" + id + @"
                            AND Month(Convert(DateTime,EffectFrom))=" + d.Date.Month + @" AND YEAR(Convert(DateTime,EffectFrom))=" + d.Date.Year + "";
            }
            else if (type == "APP004")
            {
                Int64 id1 = Convert.ToInt64(p1);
                // Returns a posted 40054 document for the employee whose dcAlpha17 or dcAlpha18
                // date is later than the EffectFrom of appraisal SeqNo p1.
                Query = @" SELECT TOP 1 CONVERT(DATETIME,a.DueDate) as PayrollMonth  
                                FROM INV_DocDetails a WITH(NOLOCK) 
                                JOIN COM_DocCCData b WITH(NOLOCK) ON b.InvDocDetailsID=a.InvDocDetailsID
                                JOIN COM_DocTextData d WITH(NOLOCK) ON d.InvDocDetailsID=a.InvDocDetailsID
                                WHERE a.CostCenterID=40054 and a.StatusID=369 AND b.dcCCNID51="+NodeID+@" 
                                AND ( CONVERT(DATETIME,d.dcAlpha17) >(SELECT CONVERT(DATETIME,EffectFrom) FROM PAY_EmpPay WITH(NOLOCK) WHERE SeqNo=" + id1 + @") OR CONVERT(DATETIME,d.dcAlpha18) >(SELECT CONVERT(DATETIME,EffectFrom) FROM PAY_EmpPay  WITH(NOLOCK) WHERE SeqNo=" + id1 + @") ) ";
            }
            else if (type == "APP005")
            {
                DateTime d = Convert.ToDateTime(p1);
                // Same check as APP004, but the comparison date is p1, sent as dd MMM yyyy text.
                Query = @" SELECT TOP 1 CONVERT(DATETIME,a.DueDate) as PayrollMonth  
                                FROM INV_DocDetails a WITH(NOLOCK) 
                                JOIN COM_DocCCData b WITH(NOLOCK) ON b.InvDocDetailsID=a.InvDocDetailsID
                                JOIN COM_DocTextData d WITH(NOLOCK) ON d.InvDocDetailsID=a.InvDocDetailsID
                                WHERE a.CostCenterID=40054 and a.StatusID=369 AND b.dcCCNID51=" + NodeID + @" 
                                AND ( CONVERT(DATETIME,d.dcAlpha17) > '" + d.Date.ToString("dd MMM yyyy") + @"' OR CONVERT(DATETIME,d.dcAlpha18) > '" + d.Date.ToString("dd MMM yyyy") + @"' )";
            }
            else if (type == "APP006")
            {
                Query = @" 
                            DECLARE @GradeID INT,@WEF DATETIME,@AsOnDate DATETIME
                            SET @AsOnDate='" + DateTime.Now.ToString("dd/MMM/yyyy") + @"' 
                            SET @GradeID=1 ";
                // NodeID 0 keeps grade 1. Otherwise the grade is the employee's latest history
                // grade starting on or before today. TOP 1 leaves the variable untouched when no
                // row matches, so 1 remains, and the IF covers a null HistoryNodeID.
                if (NodeID == 0)
                    Query += @"   SET @GradeID=1 ";
                else
                    Query += @" 
                                            SELECT TOP 1 @GradeID= ISNULL(HistoryNodeID,1) FROM COM_HistoryDetails WITH(NOLOCK) 
                                            WHERE NodeID=" + NodeID + @" AND CostCenterID=50051 AND HistoryCCID=50053  
                                            AND CONVERT(DATETIME,FromDate)<=@AsOnDate 
                                            ORDER BY FromDate DESC 

                                            IF (@GradeID IS NULL)
	                                            SET @GradeID=1
                                            ";

                Query += @"

                                            SELECT TOP 1 @WEF=WEF FROM PAY_GradeWiseSalarySlabs WITH(NOLOCK) 
                                            Where GradeID=@GradeID AND WEF<=@AsOnDate
                                            ORDER BY WEF DESC

                                            SELECT a.*,b.Code as ComponentCode,b.Name as ComponentName 
                                            FROM PAY_GradeWiseSalarySlabs a WITH(NOLOCK)
                                            LEFT JOIN COM_CC50052 b WITH(NOLOCK) on b.NodeID=a.ComponentID
                                            WHERE GradeID=@GradeID AND WEF=@WEF 
                                            ORDER BY SNo
                                            ";
            }
            else if (type == "APP007")
            {
                // Same text as APP006 under a second type name.
                Query = @"  
                                            DECLARE @GradeID INT,@WEF DATETIME,@AsOnDate DATETIME
                                            SET @AsOnDate='" + DateTime.Now.ToString("dd/MMM/yyyy") + @"' 
                                            SET @GradeID=1 ";
                if (NodeID == 0)
                    Query += @"   SET @GradeID=1 ";
                else
                    Query += @" 
                                            SELECT TOP 1 @GradeID= ISNULL(HistoryNodeID,1) FROM COM_HistoryDetails WITH(NOLOCK) 
                                            WHERE NodeID=" + NodeID + @" AND CostCenterID=50051 AND HistoryCCID=50053  
                                            AND CONVERT(DATETIME,FromDate)<=@AsOnDate 
                                            ORDER BY FromDate DESC 

                                            IF (@GradeID IS NULL)
	                                            SET @GradeID=1
                                            ";

                Query += @"

                                            SELECT TOP 1 @WEF=WEF FROM PAY_GradeWiseSalarySlabs WITH(NOLOCK) 
                                            Where GradeID=@GradeID AND WEF<=@AsOnDate
                                            ORDER BY WEF DESC

                                            SELECT a.*,b.Code as ComponentCode,b.Name as ComponentName 
                                            FROM PAY_GradeWiseSalarySlabs a WITH(NOLOCK)
                                            LEFT JOIN COM_CC50052 b WITH(NOLOCK) on b.NodeID=a.ComponentID
                                            WHERE GradeID=@GradeID AND WEF=@WEF 
                                            ORDER BY SNo
                                            ";
            }
            else if (type == "APP008")
            {
                // Picks the grade from the employee's open history row (ToDate NULL) and that
                // grade's latest payroll date. When GradeWiseMonthlyPayroll is not 1 or nothing is
                // found, it falls back to grade 1's latest payroll date before now. It returns
                // that pay structure and then the appraisal history, newest first.
                Query = @" DECLARE @Grade int,@IsGradeWiseMP BIT,@PayrollMonth DateTime
                            SELECT @IsGradeWiseMP=CONVERT(BIT,Value) FROM ADM_GlobalPreferences WITH(NOLOCK)
                            WHERE Name='GradeWiseMonthlyPayroll'
                            IF @IsGradeWiseMP=1
	                            SELECT TOP 1 @Grade=GradeID,@PayrollMonth=PayrollDate FROM COM_CC50054 WITH(NOLOCK) 
	                            WHERE GradeID=(	SELECT TOP 1 HistoryNodeID FROM COM_HistoryDetails WITH(NOLOCK) 
					                            WHERE NodeID=" + NodeID + @" AND CostCenterID=50051 AND HistoryCCID=50053 AND ToDate IS NULL ORDER BY FromDate DESC ) 
	                            ORDER BY PayrollDate DESC
                            IF @Grade IS NULL
                            Begin
                                SELECT TOP 1 @Grade=GradeID,@PayrollMonth=PayrollDate FROM COM_CC50054 WITH(NOLOCK) 
	                            WHERE GradeID=1 AND PayrollDate<GETDATE() 
	                            ORDER BY PayrollDate DESC
                            End
                            SELECT b.Name as ComponentName,CONVERT(DATETIME,a.PayrollDate) as PayrollMonth,a.* 
                            FROM COM_CC50054 a WITH(NOLOCK) 
                            Left Join COM_CC50052 b on b.NodeID=a.ComponentID
                            WHERE GradeID=@Grade AND PayrollDate=@PayrollMonth
                            ORDER BY a.Type,a.SNo

                            SELECT a.SeqNo,*,CONVERT(DATETIME,a.EffectFrom) ApraisalDate,CONVERT(DATETIME,a.ApplyFrom) CApplyFrom,b.Name as sAppraisalType 
                            FROM PAY_EmpPay a WITH(NOLOCK) 
                            LEFT JOIN COM_LookUp b WITH(NOLOCK) on b.LookUpType=119 AND b.NodeID=ISNULL(a.AppraisalType,0)
                            WHERE a.EmployeeID=" + NodeID + @" ORDER BY a.EffectFrom DESC ";
            }
            else if (type == "APP009")
            {
                // Unlike ExecuteFormulas, all three dates are required here. Empty text throws
                // instead of defaulting to now.
                DateTime PayrollMonth = Convert.ToDateTime(p1);
                DateTime PayrollStart = Convert.ToDateTime(p2);
                DateTime PayrollEnd = Convert.ToDateTime(p3);
                // Same batch as ExecuteFormulas: two dimension result sets first, then the
                // PAY_PayrollPT rows for the month as the third table.
                Query = @"
DECLARE @SQL NVARCHAR(MAX),@Val nvarchar(50),@Val2 nvarchar(50),@PayrollMonth NVARCHAR(100),@PayrollStart NVARCHAR(100),@PayrollEnd NVARCHAR(100)
SET @PayrollMonth='" + PayrollMonth.ToString("dd/MMM/yyyy") + @"' SET @PayrollStart='" + PayrollStart.ToString("dd/MMM/yyyy") + @"' SET @PayrollEnd='" + PayrollEnd.ToString("dd/MMM/yyyy") + @"'

SELECT @Val= Value FROM ADM_GlobalPreferences WITH(NOLOCK) WHERE Name='PayrollPTDimension'
IF(@Val IS NOT NULL AND @Val<>'' and CONVERT(INT,@Val)>50000)
BEGIN
    Select @Val2='CCNID'+CONVERT(NVARCHAR,(CONVERT(INT,@Val)-50000))
	SET @SQL='	SELECT  NodeID as EmpSeqNo,HistoryNodeID as PTDimension FROM COM_HistoryDetails WITH(NOLOCK) 
				WHERE NodeID IN(" + NodeID + @")AND CostCenterID=50051 AND HistoryCCID='+@Val+'   
				AND (CONVERT(DATETIME,FromDate)<=CONVERT(DATETIME,'''+CONVERT(NVARCHAR,@PayrollMonth)+''') OR CONVERT(DATETIME,FromDate) BETWEEN CONVERT(DATETIME,'''+CONVERT(NVARCHAR,@PayrollStart)+''') AND CONVERT(DATETIME,'''+CONVERT(NVARCHAR,@PayrollEnd)+''')) 
				AND (CONVERT(DATETIME,ToDate)>=CONVERT(DATETIME,'''+CONVERT(NVARCHAR,@PayrollMonth)+''') OR ToDate IS NULL) 
                
 SELECT NodeID as EmpSeqNo,'+@Val2+' as PTDimension FROM COM_CCCCDATA WITH(NOLOCK) WHERE CostCenterID=50051 AND NodeID=" + NodeID + " '" + @"

EXEC(@SQL)
	
END
ELSE
BEGIN
	SELECT  NodeID as EmpSeqNo,HistoryNodeID as PTDimension FROM COM_HistoryDetails WITH(NOLOCK) WHERE 1<>1
	SELECT  NodeID as EmpSeqNo,HistoryNodeID as PTDimension FROM COM_HistoryDetails WITH(NOLOCK) WHERE 1<>1

END

SELECT CONVERT(DATETIME,PayrollDate) as PayrollMonth,*
FROM PAY_PayrollPT WITH(NOLOCK) 
WHERE CONVERT(DATETIME,PayrollDate)=@PayrollMonth 

";
            }
            
            else if (type == "APP010")
            {
                string SeqNo = p1;
                DateTime d = Convert.ToDateTime(p2);

                // Checks whether appraisal SeqNo p1 of this employee has its EffectFrom in the
                // month and year of p2. This is the inverse of the APP003 exclusion.
                Query = @"Select * From PAY_EmpPay WITH(NOLOCK) 
                            Where EmployeeID=" + NodeID + @" AND SeqNo=" + SqlNumbers(SeqNo) + @"
                            AND Month(Convert(DateTime,EffectFrom))=" + d.Date.Month + @" AND YEAR(Convert(DateTime,EffectFrom))=" + d.Date.Year + "";
            }
            else if (type == "MPL001")
            {
                // Finds the documents of cost center 40054 with voucher number p1, along with the
                // employee code and name.
                Query = @"SELECT b.dcCCNID51 as EmpSeqNo,c.Code as EmpCode,c.Name as EmpName,Convert(DateTime,a.DueDate) as PayrollMonth,a.*
FROM INV_DocDetails a WITH(NOLOCK) 
JOIN COM_DocCCData b WITH(NOLOCK) ON b.InvDocDetailsID=a.InvDocDetailsID
JOIN COM_CC50051 c WITH(NOLOCK) on c.NodeID=b.dcCCNID51
WHERE a.CostCenterID=40054 AND a.VoucherNo='" + SqlText(p1) + @"'";
            }
            else if (type == "MPL002")
            {
                // p1 arrives as a JSON string literal. Its content must be numbers, since it goes
                // through SqlNumbers, and is passed to fnPAY_CanApprove.
                Query = @"Select dbo.fnPAY_CanApprove( "+SqlNumbers(JsonConvert.DeserializeObject<string>(p1))+@" ) as CanApprove ";
            }
            else if (type == "MPL003")
            {
                // When the document has a workflow id above 0, returns its approval history in
                // creation order and the workflow's distinct levels. Otherwise two empty
                // one-column sets keep the result at two tables.
                Query = @"
DECLARE @WID BIGINT
SELECT @WID=WORKFLOWID FROM [INV_DOCDETAILS] WITH(NOLOCK) WHERE COSTCENTERID=" + NodeID + " AND DOCID=" + Convert.ToInt32(p1) + @"	
IF @WID IS NOT NULL AND @WID>0
BEGIN
	SELECT CONVERT(DATETIME, A.CREATEDDATE) DATE,A.WORKFLOWLEVEL,
		(SELECT TOP 1 LEVELNAME FROM COM_WORKFLOW L WITH(NOLOCK) WHERE L.WORKFLOWID=@WID AND L.LEVELID=A.WORKFLOWLEVEL) LEVELNAME,
	A.CREATEDBY,A.STATUSID,S.STATUS,A.REMARKS,U.FIRSTNAME,U.LASTNAME
	FROM COM_APPROVALS A WITH(NOLOCK),COM_STATUS S WITH(NOLOCK),ADM_USERS U WITH(NOLOCK)
	WHERE A.ROWTYPE=1 AND S.STATUSID=A.STATUSID AND CCID=" + NodeID + " AND CCNODEID=" + Convert.ToInt32(p1) + @" AND A.USERID=U.USERID
	ORDER BY A.CREATEDDATE
			
	SELECT @WID WID,LEVELID,LEVELNAME FROM COM_WORKFLOW WITH(NOLOCK) 
	WHERE WORKFLOWID=@WID
	GROUP BY LEVELID,LEVELNAME
	END
ELSE
BEGIN
	SELECT 1 WF WHERE 1!=1
	SELECT 1 WFL WHERE 1!=1
END
";
            }
            else if (type == "MPL004")
            {
                // Same text as dvDimsData, under a second type name.
                Query = @"DECLARE @SQL NVARCHAR(MAX),@Rcnt INt,@RId INT,@UserColumnName NVARCHAR(MAX),@SysTableName NVARCHAR(MAX),@SysColName NVARCHAR(MAX)
                                DECLARE @TEMP TABLE(ID INT IDENTITY(1,1),SysColName NVARCHAR(MAX),UserColumnName NVARCHAR(MAX),SysTableName NVARCHAR(MAX))
                                SET @SQL=''
                                INSERT INTO @TEMP		
                                SELECT SysColumnName,UserColumnName,ParentCostCenterSysName FROM ADM_CostCenterDef WHERE CostCenterID=50051 AND SysColumnName LIKE'CCNID%' AND IsColumnInUse=1
                                SET @RCnt=@@ROWCOUNT
                                SET @RId=1
                                SET @SQL=@SQL+'SELECT ''RptManager'' as SysColName,''RptManager'' as UserColumnName,NODEID as NodeID,CODE as Code,NAME as Name FROM COM_CC50051 WHERE NODEID>0 and IsGroup=0'
                                WHILE(@RId<=@RCnt)
                                BEGIN
	
	                            SELECT @SysColName=SysColName,@UserColumnName=UserColumnName,@SysTableName=SysTableName FROM @TEMP WHERE ID=@RId
	
	                            IF(LEN(@SQL)>0)
	                            BEGIN
	                            SET @SQL=@SQL + ' 
	                            UNION '
	                            END

                                SET @SQL=@SQL+'SELECT '''+@SysColName+''' as SysColName,'''+@UserColumnName+''' as UserColumnName,NODEID as NodeID,CODE as Code,NAME as Name FROM '+@SysTableName+' WHERE NODEID>0 and IsGroup=0'
	                            SET @RId=@RId+1
	
                                END
                                EXEC(@SQL)";
            }
            else if (type == "MPL005")
            {
                Query = "Select SeqNo,EmployeeID as EmpSeqNo,Convert(DateTime,ApplyFrom) as ApplyFrom,Convert(DateTime,EffectFrom ) as EffectFrom from PAY_EmpPay WITH(NOLOCK) Where EmployeeID=" + NodeID;
            }

            else if (type == "MPL006")
            {
                // Lists the columns of cost center 40079 whose Distributeon is numeric and above
                // 0, exposing that value as OTSNo.
                Query = @"Select CCD.SysColumnName,CCD.UserColumnName as OTName,Isnull(DD.Distributeon,0) as OTSNo
From Adm_CostCenterDef CCD join Adm_DocumentDef DD on CCD.CostCenterColID=DD.CostCenterColID 
AND ISNUMERIC(DD.Distributeon)=1 And CCD.CostCenterID=40079 And Convert(Int,Isnull(DD.Distributeon,0))>0";
            }
            else if (type == "MPL007")
            {
                Query = "SELECT SysColumnName FROM ADM_CostCenterDef WHERE CostCenterID=40077 AND SysColumnName LIKE'dcCCNID%' AND IsColumnInUse=1";
            }
            else if (type == "MPL008")
            {
                // p1 is a JSON string literal whose content is appended after PaidLeaves as more
                // select expressions. Only posted type-11 documents with due dates strictly before
                // p2 are included, for employee p3.
                Query = @"
SELECT CONVERT(FLOAT,dcAlpha4) as TotalDays,CONVERT(FLOAT,dcAlpha5) as DaysAttended,
CONVERT(FLOAT,dcAlpha6) as LeavesTaken,CONVERT(FLOAT,dcAlpha7) as WOffs,
CONVERT(FLOAT,dcAlpha8) as Holidays,CONVERT(FLOAT,dcAlpha9) as LOPDays,CONVERT(FLOAT,dcAlpha10) as UnpaidDays,CONVERT(FLOAT,dcAlpha24) as PaidLeaves,"+JsonConvert.DeserializeObject<string>(p1)+@"
FROM INV_DocDetails a WITH(NOLOCK) 
JOIN COM_DocCCData b WITH(NOLOCK) ON b.InvDocDetailsID=a.InvDocDetailsID
JOIN PAY_DocNumData c WITH(NOLOCK) ON c.InvDocDetailsID=a.InvDocDetailsID
JOIN COM_DocTextData d WITH(NOLOCK) ON d.InvDocDetailsID=a.InvDocDetailsID
WHERE a.CostCenterID=40054 and a.StatusID=369 AND a.VoucherType=11
AND CONVERT(DATETIME,a.DueDate)< CONVERT(DATETIME,'" + Convert.ToDateTime(p2).ToString("dd MMM yyyy") + @"') AND b.dcCCNID51="+SqlNumbers(p3)+@" ORDER BY a.DueDate ";
            }
            else if (type == "MPL009")
            {
                // RoleID is compared as text with NodeID inside quotes.
                Query = "Select * From PAY_CustomizePayrollFields with(nolock) where CostCenterID=260 and RoleID='"+NodeID+"'";
            }
            else if (type == "ETF001")
            {
                // The reverse of the DimwiseBinsinUse mapping: column CCNID6 gives the text 50006.
                Query = @"SELECT CONVERT(NVARCHAR,(50000+CONVERT(INT,REPLACE(SysColumnName,'CCNID','')))) AS CCIDs FROM ADM_CostCenterDef WITH(NOLOCK) WHERE CostCenterID=50051 and SysColumnName Like 'CCNID%' and IsColumnInUse=1";
            }
            else if (type == "EGS001")
            {
                // Unlike GradewiseSalarySlabs, this takes the grade's latest WEF with no
                // as-of-today limit, so slabs dated in the future can be chosen.
                Query = @" declare @SeqNo int,@WEF dateTime  
                                        select TOP 1 @SeqNo=SeqNo,@WEF=WEF From PAY_GradeWiseSalarySlabs WITH(NOLOCK) Where GradeID=" + SqlNumbers(p1) + @" Order By WEF DESC  
                                        Select a.*,b.Name as ComponentName
                                        From PAY_GradeWiseSalarySlabs a WITH(NOLOCK)  
                                        LEFT JOIN COM_CC50052 b WITH(NOLOCK) on b.NodeID=a.ComponentID    
                                        Where GradeID=" + SqlNumbers(p1) + @" AND WEF=@WEF";
            }
            else if (type == "ADJ001")
            {
                // One row per posted type-11 month. The day columns use MAX because each month
                // groups several detail rows, and missing adjustment days count as 0.
                Query = @"  SELECT b.dcCCNID51 as EmpSeqNo,CONVERT(DateTime,a.DueDate) as PayrollMonth,MAX(d.dcAlpha4) as TotalDays,MAX(d.dcAlpha5) as DaysWorked,MAX(d.dcAlpha6) as Leaves,ISNULL(SUM(ISNULL(e.Days,0)),0) as AdjDays
                            FROM INV_DocDetails a WITH(NOLOCK) 
                            JOIN COM_DocCCData b WITH(NOLOCK) ON b.INVDOCDETAILSID=a.INVDOCDETAILSID
                            JOIN COM_DocTextData d WITH(NOLOCK) ON d.INVDOCDETAILSID=a.INVDOCDETAILSID
                            LEFT JOIN PAY_EmpMonthlyAdjustments e WITH(NOLOCK) ON e.EmpSeqNo=b.dcCCNID51 AND e.AdjMonth=CONVERT(DateTime,a.DueDate) 
                            WHERE a.VoucherType=11 AND a.CostCenterID=40054 and a.StatusID=369 AND b.dcCCNID51=" + NodeID+ @" Group By b.dcCCNID51,a.DueDate ORDER BY a.DueDate DESC";
            }
            else if (type == "DUE001")
            {
                // Two result sets. In the first, dcAlpha1 '2' is labelled Earning and any other
                // value Deduction. In the second, PAY_EmpMonthlyDues rows with FieldType 1 are
                // labelled Earning.
                Query = @"  SELECT b.dcCCNID51 as EmpSeqNo,d.dcAlpha1 as FieldType,d.dcAlpha2 as ComponentID,e.Name as ComponentName,CONVERT(DATETIME,d.dcAlpha3) as PayrollMonth,SUM(c.dcNum1) as Amount,CASE WHEN d.dcAlpha1='2' THEN 'Earning' ELSE 'Deduction' END as sFieldType
                            FROM INV_DocDetails a WITH(NOLOCK) 
                            JOIN COM_DocCCData b WITH(NOLOCK) ON b.InvDocDetailsID=a.InvDocDetailsID
                            JOIN COM_DocNumData c WITH(NOLOCK) ON c.InvDocDetailsID=a.InvDocDetailsID
                            JOIN COM_DocTextData d WITH(NOLOCK) ON d.InvDocDetailsID=a.InvDocDetailsID
                            JOIN COM_CC50052 e WITH(NOLOCK) ON e.NodeID=CONVERT(BIGINT,d.dcAlpha2)
                            WHERE a.CostCenterID=40080 AND a.StatusID=369 AND b.dcCCNID51="+NodeID+@" 
                            Group By b.dcCCNID51,d.dcAlpha1,d.dcAlpha2,e.Name,d.dcAlpha3
                            ORDER BY CONVERT(DATETIME,d.dcAlpha3) 
    
                            SELECT *,CASE WHEN FieldType=1 THEN 'Earning' ELSE 'Deduction' END as sFieldType FROM PAY_EmpMonthlyDues WITH(NOLOCK) WHERE EmpSeqNo="+NodeID;
            }
            else if (type == "ARE001")
            {
                // Returns the employee's latest appraisal dates, then one string joining every
                // non-empty dcAlpha21 from posted 40054 documents due before p1, each followed by
                // ';'. For example, values A and B give "A;B;", and no documents give empty text.
                Query = @"SELECT TOP 1 CONVERT(DATETIME,ApplyFrom)as DtApplyFrom,CONVERT(DATETIME,EffectFrom)as DtEffectFrom
                                        FROM PAY_EMPPAY WITH(NOLOCK) WHERE EmployeeID="+NodeID+ @" ORDER BY EffectFrom DESC
            
                                        DECLARE @ArrCalcMonths NVARCHAR(MAX)
                                        SET @ArrCalcMonths=''
                                        SELECT @ArrCalcMonths=@ArrCalcMonths+d.dcAlpha21+';' From INV_DocDetails a  WITH(NOLOCK) 
                                        JOIN COM_DocCCData B ON B.INVDOCDETAILSID=a.INVDOCDETAILSID
                                        JOIN COM_DocTextData d ON d.INVDOCDETAILSID=a.INVDOCDETAILSID
                                        WHERE a.CostCenterID=40054 AND a.StatusID=369 AND CONVERT(DATETIME,a.DueDate)<'" + SqlText(p1) + @"' AND b.dcCCNID51=" + NodeID + @" AND  d.dcAlpha21 IS NOT NULL AND d.dcAlpha21<>''
                                        SELECT @ArrCalcMonths as ArrCalcMonths";
            }
            else if (type == "ARE002")
            {
                // PaidDays is days worked plus leaves plus adjustment days, with a missing
                // adjustment counting as 0. For example, 20, 2 and 1 give 23. p1 is a JSON string
                // of dates that SqlDateList turns into the IN list.
                Query = @"  SELECT CONVERT(DATETIME,a.DueDate) as PayrollMonth,CONVERT(FLOAT,d.dcAlpha4)as TotalDays,(CONVERT(FLOAT,d.dcAlpha5)+CONVERT(FLOAT,d.dcAlpha6)+ISNULL(e.Days,0)) as PaidDays,CONVERT(FLOAT,d.dcAlpha5) as DaysWorked,CONVERT(FLOAT,d.dcAlpha6) as LeavesTaken,CONVERT(FLOAT,d.dcAlpha7) as WOffs,CONVERT(FLOAT,d.dcAlpha8) as Holidays,CONVERT(FLOAT,d.dcAlpha9) as LOPDays,CONVERT(FLOAT,d.dcAlpha10) as UnpaidDays,ISNULL(e.Days,0) as AdjDays,*
                                            FROM INV_DocDetails a WITH(NOLOCK)   
                                            JOIN COM_DocCCData b WITH(NOLOCK) ON b.INVDOCDETAILSID=a.INVDOCDETAILSID
                                            JOIN PAY_DocNumData c ON c.INVDOCDETAILSID=a.INVDOCDETAILSID
                                            JOIN COM_DocTextData d WITH(NOLOCK) ON d.INVDOCDETAILSID=a.INVDOCDETAILSID
                                            LEFT JOIN PAY_EmpMonthlyAdjustments e WITH(NOLOCK) ON e.EmpSeqNo=b.dcCCNID51 AND e.AdjMonth=CONVERT(DateTime,a.DueDate) 
                                            WHERE a.CostCenterID=40054 AND a.StatusID=369 AND b.dcCCNID51="+NodeID+" AND CONVERT(DATETIME,a.DueDate) IN("+SqlDateList(JsonConvert.DeserializeObject<string>(p1))+@") ";
            }
            else if (type == "BulkInvoicePosting")
            {
                Query = @"select Value from COM_CostCenterPreferences WITH(NOLOCK) where CostCenterID=95 and Name='BulkInvoiceScreen'";

            }
            else if (type == "CONS001")
            {
                // OBJECT_ID resolves the name in p1. When it names no object, nothing is selected
                // and no table comes back. Otherwise the name is rebuilt with QUOTENAME and the
                // row for NodeID is read.
                Query = @"DECLARE @ObjID INT, @SQL NVARCHAR(MAX)
SET @ObjID=OBJECT_ID(N'" + SqlText(p1) + @"')
IF @ObjID IS NOT NULL
BEGIN
    SET @SQL='SELECT NodeID, Code, Name FROM '+QUOTENAME(OBJECT_SCHEMA_NAME(@ObjID))+'.'+QUOTENAME(OBJECT_NAME(@ObjID))+' WITH(NOLOCK) Where NodeID = " + NodeID + @"'
    EXEC(@SQL)
END";
            }
            else if (type == "CONS002")
            {
                // Same as MPL008, except the employee comes from NodeID instead of p3.
                Query = @"
SELECT CONVERT(FLOAT,dcAlpha4) as TotalDays,CONVERT(FLOAT,dcAlpha5) as DaysAttended,
CONVERT(FLOAT,dcAlpha6) as LeavesTaken,CONVERT(FLOAT,dcAlpha7) as WOffs,
CONVERT(FLOAT,dcAlpha8) as Holidays,CONVERT(FLOAT,dcAlpha9) as LOPDays,CONVERT(FLOAT,dcAlpha10) as UnpaidDays,CONVERT(FLOAT,dcAlpha24) as PaidLeaves," + JsonConvert.DeserializeObject<string>(p1) + @"
FROM INV_DocDetails a WITH(NOLOCK) 
JOIN COM_DocCCData b WITH(NOLOCK) ON b.InvDocDetailsID=a.InvDocDetailsID
JOIN PAY_DocNumData c WITH(NOLOCK) ON c.InvDocDetailsID=a.InvDocDetailsID
JOIN COM_DocTextData d WITH(NOLOCK) ON d.InvDocDetailsID=a.InvDocDetailsID
WHERE a.CostCenterID=40054 and a.StatusID=369 AND a.VoucherType=11
AND CONVERT(DATETIME,a.DueDate)< CONVERT(DATETIME,'" + Convert.ToDateTime(p2).ToString("dd MMM yyyy") + @"') AND b.dcCCNID51=" + NodeID + @" ORDER BY a.DueDate ";
            }
            else if (type == "PostCalculateAccural")
            {
                // Same query as CONS002, under a separate type name.
                Query = @"
SELECT CONVERT(FLOAT,dcAlpha4) as TotalDays,CONVERT(FLOAT,dcAlpha5) as DaysAttended,
CONVERT(FLOAT,dcAlpha6) as LeavesTaken,CONVERT(FLOAT,dcAlpha7) as WOffs,
CONVERT(FLOAT,dcAlpha8) as Holidays,CONVERT(FLOAT,dcAlpha9) as LOPDays,CONVERT(FLOAT,dcAlpha10) as UnpaidDays,CONVERT(FLOAT,dcAlpha24) as PaidLeaves," + JsonConvert.DeserializeObject<string>(p1) + @"
FROM INV_DocDetails a WITH(NOLOCK) 
JOIN COM_DocCCData b WITH(NOLOCK) ON b.InvDocDetailsID=a.InvDocDetailsID
JOIN PAY_DocNumData c WITH(NOLOCK) ON c.InvDocDetailsID=a.InvDocDetailsID
JOIN COM_DocTextData d WITH(NOLOCK) ON d.InvDocDetailsID=a.InvDocDetailsID
WHERE a.CostCenterID=40054 and a.StatusID=369 AND a.VoucherType=11
AND CONVERT(DATETIME,a.DueDate)< CONVERT(DATETIME,'" + Convert.ToDateTime(p2).ToString("dd MMM yyyy") + @"') AND b.dcCCNID51=" + NodeID+ @" ORDER BY a.DueDate ";
            }
            else if (type == "GetProductData")
            {
                Query = "SELECT P.ProductName,P.ProductCode,p.Description,p.UOMID,COM_UOM.UnitName FROM INV_Product P LEFT JOIN COM_UOM ON COM_UOM.UOMID=P.UOMID WHERE P.ProductID="+NodeID;
            }
            else if (type == "GetEmpWhere")
            {
                // Two sets: account and product column definitions of the cost centers between
                // 40000 and 50000 (exclusive), and every ADM_Features row.
                Query = @"Select CostCenterID,CostCenterColID,CostCenterName,SysTableName,UserColumnName,SysColumnName,ISNULL(UserDefaultValue,'') UserDefaultValue
From AdM_CostCenterDef WITH(NOLOCK)
Where SysColumnName IN('CreditAccount','DebitAccount','ProductID') 
AND CostCenterID>40000 AND CostCenterID<50000 

SELECT * FROM ADM_Features WITH(NOLOCK) ";
            }
            else if (type == "GetEmpWhere1")
            {
                // SessionManager.UserName is overwritten with p1 before the queries below read it.
                SessionManager.UserName = p1;

                Query = @"  --0
                                Select * FROM COM_CC50051 WITH(NOLOCK) WHERE IsGroup=0 AND LoginUserID='" + SqlText(SessionManager.UserName) + @"'";

                // Set 1 returns the user's direct reports, plus the reports of employees named in
                // posted 40098 documents that are marked 'Temporary', name this user in dcAlpha1,
                // and have a dcAlpha4 to dcAlpha5 range containing today. Sets 2 to 4 return the
                // ADM_USERS row and the cost-center maps under this user id.
                Query += @"
                                --1
                                Select * FROM COM_CC50051 WITH(NOLOCK) WHERE RptManager=(Select NodeID FROM COM_CC50051 WITH(NOLOCK) WHERE IsGroup=0 AND LoginUserID='" + SqlText(SessionManager.UserName) + @"')
                                UNION ALL
                                Select * FROM COM_CC50051 WITH(NOLOCK) WHERE RptManager IN 
                                (
	                                Select NodeID FROM COM_CC50051 WITH(NOLOCK) 
	                                WHERE IsGroup=0 AND LoginUserID IN
	                                (
	                                SELECT fe.LoginUserID
	                                FROM INV_DocDetails a WITH(NOLOCK) 
	                                JOIN COM_DocCCData b WITH(NOLOCK) ON b.InvDocDetailsID=a.InvDocDetailsID
	                                JOIN COM_DocNumData c WITH(NOLOCK) ON c.InvDocDetailsID=a.InvDocDetailsID
	                                JOIN COM_DocTextData d WITH(NOLOCK) ON d.InvDocDetailsID=a.InvDocDetailsID
	                                JOIN COM_CC50051 fe WITH(NOLOCK) on fe.NodeID=b.dcCCNID51
	                                JOIN COM_CC50051 te WITH(NOLOCK) on te.NodeID=CONVERT(BIGINT,d.dcAlpha1)
	                                WHERE a.CostCenterID=40098 and a.StatusID=369 AND d.dcAlpha3='Temporary'
	                                AND te.LoginUserID='" + SqlText(SessionManager.UserName) + @"' 
	                                AND ISDATE(d.dcAlpha4)=1 AND ISDATE(d.dcAlpha5)=1 
	                                AND CONVERT(DATETIME,'" + DateTime.Now.Date.ToString("dd MMM yyyy") + @"') BETWEEN CONVERT(DATETIME,d.dcAlpha4) AND CONVERT(DATETIME,d.dcAlpha5)
	                                )
                                )
                                --2
                                Select * FROM ADM_USERS WITH(NOLOCK) WHERE USERID=" + SessionManager.UserID +@"
                                --3
                                Select * FROM COM_CostCenterCostCenterMap WITH(NOLOCK) WHERE ParentCostCenterID=7 AND ParentNodeID="+SessionManager.UserID+@"
                                --4                                
                                Select * FROM COM_CostCenterCostCenterMap WITH(NOLOCK) WHERE ParentCostCenterID=7 AND ParentNodeID=" + SessionManager.UserID + @"
                                AND CostCenterID IN(Select ColumnCostCenterID From ADM_CostCenterDef Where CostCenterID=50051 AND IsColumnInUse=1 AND SysColumnName LIKE 'CCNID%')
                            ";
            }
            else if (type == "GetEmpWhere2")
            {
                #region GetEmpWhere2
                // Runs spPAY_GetEmpDimensionsAsOnDate for today with p1 and p2, turning null into
                // empty text. It returns here and skips the shared tail.
                DBHandler dbh = new DBHandler();
                ArrayList contractAl = new ArrayList();
                contractAl.Add(DateTime.Now.Date.ToString("dd/MMM/yyyy"));
                contractAl.Add(p1 == null ? "" : p1);
                contractAl.Add(p2 == null ? "" : p2);
                DataSet dsDims = dbh.GetData(SessionManager.CompanyIndex, contractAl, "spPAY_GetEmpDimensionsAsOnDate");

                return GetDataSetResponse(dsDims, null);
                #endregion
            }
            else if (type == "GetDtForEmp")
            {
                // The same employee row and lookup names as set --0 of APP001, except that missing
                // names become empty text.
                Query = @"
SELECT a.NodeID as EmpSeqNo,a.*,CONVERT(DATETIME,a.DOJ) CDOJ,CONVERT(DATETIME,a.DOB) CDOB,CONVERT(DATETIME,a.DOConfirmation) CDOC,CONVERT(DATETIME,a.DORelieve) CDORelieve,
ISNULL(ET.Name,'') as sEmpType,ISNULL(N.Name,'') as sNationality,ISNULL(R.Name,'') as sReligion,
ISNULL(G.Name,'') as sGender,ISNULL(MS.Name,'') as sMaritalStatus

FROM COM_CC50051 a WITH(NOLOCK)
LEFT JOIN COM_Lookup ET WITH(NOLOCK) on ET.NodeID=a.EmpType
LEFT JOIN COM_Lookup N WITH(NOLOCK) on N.NodeID=a.Nationality
LEFT JOIN COM_Lookup R WITH(NOLOCK) on R.NodeID=a.Religion
LEFT JOIN COM_Lookup G WITH(NOLOCK) on G.NodeID=a.Gender
LEFT JOIN COM_Lookup MS WITH(NOLOCK) on MS.NodeID=a.MaritalStatus
WHERE a.NodeID=" + NodeID + @"
";
            }
            #endregion


            // Every branch that did not return early ends here. An unrecognised type leaves Query
            // as the empty string it was initialised with, and that text is still passed on.
            ReportLayout rl = new ReportLayout();
            DataSet ds = rl.GetDataSet(Query);

            // These types return only the first DataTable, so ds must hold at least one table. All
            // other types return the whole DataSet.
            if (type == "GradewiseSalarySlabs" || type == "dtApprRes" || type == "dgvAppraisal" || type == "GetDtGrSalSalbs" || type == "LoginUserID" || type == "ValidateDtGrSalSalbs" || type == "AllowencesData" || type == "AllowencesData1" || type == "AllowencesData2" || type == "GSTState" || type == "dvDimsData" || type == "APP002" || type == "APP006" || type == "APP007" || type == "ADJ001" || type == "MPL005" || type == "MPL009" || type == "ARE002" || type == "EGS001" || type == "CONS002" || type == "CONS001" || type == "PostCalculateAccural" || type == "GetDtForEmp")
                return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
            else
                return GetDataSetResponse(ds, null);
            
           
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a T-SQL '...' literal. For
        /// example, O'Neil becomes O''Neil. Null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma list of dates into quoted dd MMM yyyy literals joined by commas. Spaces
        /// and single quotes around each part are trimmed first, and each part is parsed with the
        /// current culture. Null or empty input comes back unchanged. A part that does not parse
        /// throws.
        /// </summary>
        private static string SqlDateList(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            List<string> dates = new List<string>();
            foreach (string part in value.Split(','))
                dates.Add("'" + Convert.ToDateTime(part.Trim().Trim('\'')).ToString("dd MMM yyyy") + "'");
            return string.Join(",", dates);
        }

        /// <summary>
        /// Returns the input unchanged only when every comma-separated part parses as a decimal
        /// with an optional sign and point under the invariant culture. For example, "12,-3.5"
        /// passes and "12,abc" gives empty text. An empty part, as in "1,,2", also fails. Null or
        /// empty input comes back as is.
        /// </summary>
        private static string SqlNumbers(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            foreach (string part in value.Split(','))
            {
                decimal number;
                if (!decimal.TryParse(part.Trim(), System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out number))
                    return string.Empty;
            }
            return value;
        }


        /// <summary>
        /// param is a JSON array deserialized into the procedure's positional arguments. spName is
        /// the procedure that DBCall runs.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ExecuteQuery_SP(string param, string spName)
        {
            DBHandler dbh = new DBHandler();
            ArrayList contractAl = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = new PACT.MODEL.DBCall().GetDataSet(contractAl, spName);
            return GetDataSetResponse(ds, null);
        }
        /// <summary>
        /// The request body's p1 is parsed as the JSON argument array, and its p2, held in errmsg,
        /// is used as the procedure name for DBCall.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage ExecuteQueryPost_SP([FromBody] RequestObj obj)
        {

            ArrayList contractAl = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long result = 0;
            string errmsg = obj.p2;
            DBHandler dbh = new DBHandler();
            DataSet ds = new PACT.MODEL.DBCall().GetDataSet(contractAl, errmsg);
            return GetDataSetResponse(ds, null);
        }


        #region Employee Module
        /// <summary>
        /// Passes node, user, role and language to DBHandler.GetEmpMasterDetails, reading the last
        /// three back from SessionManager right after storing them.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetEmpMasterDetails(int UserID, int RoleID, int LanguageID, int NodeID)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            ArrayList Oarr = new ArrayList();
            Oarr.Add(NodeID);
            Oarr.Add(SessionManager.UserID);
            Oarr.Add(SessionManager.RoleID);
            Oarr.Add(SessionManager.LanguageID);

            DBHandler dbh = new DBHandler();
            DataSet ds = dbh.GetEmpMasterDetails(SessionManager.CompanyIndex, Oarr);
            
            return GetDataSetResponse(ds, null);
        }
        
        /// <summary>
        /// Fetches user roles for a screen through Administration.getUserRoles, using two values
        /// packed in arr.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage getUserRoles(int UserID, int RoleID, int LanguageID,string arr,string ScreenID)
        {
            DataSet ds = new System.Data.DataSet();
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            string ResultStr = JsonConvert.DeserializeObject<string>(arr, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
                TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
                NullValueHandling = NullValueHandling.Ignore,
                ObjectCreationHandling = ObjectCreationHandling.Auto,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });



            // arr is a JSON string such as "5~null". It must split on '~' into at least two parts,
            // or the index below throws.
            string[] includeProp = System.Text.RegularExpressions.Regex.Split(ResultStr, "~");
            ArrayList al = new ArrayList();
            // A part whose text contains "null" anywhere is sent as a real null. For example,
            // "5~null" gives the arguments "5", null, user id and language id.
            if (includeProp[0].ToString().Contains("null")) { al.Add(null); } else { al.Add(includeProp[0].ToString()); }
            if (includeProp[1].ToString().Contains("null")) { al.Add(null); } else { al.Add(includeProp[1].ToString()); }
            al.Add(SessionManager.UserID);
            al.Add(SessionManager.LanguageID);


            Administration admin = new Administration();
            ds = admin.getUserRoles(ScreenID, SessionManager.CompanyIndex.ToString(), al);


            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Stores five request values in SessionManager before calling EmpMaster.SaveEmpMaster,
        /// which returns a result string and the saved node id that GetResponse sends back.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveEmpMaster([FromBody] PACT.MODEL.EmpMaster obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName)
        {

            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;

            Int64 NodeID;
            string result = obj.SaveEmpMaster(out NodeID);

            return GetResponse(result, NodeID);
        }

        /// <summary>
        /// Calls spPAY_GetEmpPayrollDetailsMultiple for the employee list in sEmpSeqNo over one
        /// payroll month.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage LoadStructure(int UserID, int RoleID, int LanguageID, string sEmpSeqNo, string PayrollMonth, string PayrollMonthStart, string PayrollMonthEnd)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            DateTime paramPayrollMonth = DateTime.Now;
            DateTime paramPayrollMonthStart = DateTime.Now;
            DateTime paramPayrollMonthEnd = DateTime.Now;

            // Each date defaults to now when its text is empty. Every date is sent as dd/MMM/yyyy
            // text.
            if (!string.IsNullOrEmpty(PayrollMonth))
                paramPayrollMonth = Convert.ToDateTime(PayrollMonth);
            if (!string.IsNullOrEmpty(PayrollMonthStart))
                paramPayrollMonthStart = Convert.ToDateTime(PayrollMonthStart);
            if (!string.IsNullOrEmpty(PayrollMonthEnd))
                paramPayrollMonthEnd = Convert.ToDateTime(PayrollMonthEnd);

            DataSet ds = null;
            ArrayList procParams = new ArrayList();
            procParams.Add(sEmpSeqNo);
            procParams.Add(paramPayrollMonth.ToString("dd/MMM/yyyy"));
            procParams.Add(paramPayrollMonthStart.ToString("dd/MMM/yyyy"));
            procParams.Add(paramPayrollMonthEnd.ToString("dd/MMM/yyyy"));
            procParams.Add(SessionManager.UserID);
            procParams.Add(SessionManager.RoleID);
            procParams.Add(SessionManager.LanguageID);

            DBHandler dbh = new DBHandler();
            ds = dbh.GetData(SessionManager.CompanyIndex, procParams, "spPAY_GetEmpPayrollDetailsMultiple");


            return GetDataSetResponse(ds, null);
        }
        /// <summary>
        /// Calls spPAY_GetEmpMasterCCDetails as of a month end. Note the argument order here: role
        /// before user.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage LoadStructure_1(int UserID, int RoleID, int LanguageID, string PayrollMonthEnd, string sFilter)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            DateTime paramPayrollMonthEnd = DateTime.Now;
            if (!string.IsNullOrEmpty(PayrollMonthEnd))
                paramPayrollMonthEnd = Convert.ToDateTime(PayrollMonthEnd);

            ArrayList procParams = new ArrayList();            
            // This date is sent as dd MMM yyyy, with spaces instead of slashes, unlike
            // LoadStructure.
            procParams.Add(paramPayrollMonthEnd.ToString("dd MMM yyyy"));
            if (sFilter == null) sFilter = "";
            procParams.Add(sFilter);
            procParams.Add(SessionManager.RoleID);
            procParams.Add(SessionManager.UserID);
            procParams.Add(SessionManager.LanguageID);

            DBHandler dbh = new DBHandler();
            DataSet ds = dbh.GetData(SessionManager.CompanyIndex, procParams, "spPAY_GetEmpMasterCCDetails");
            
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Calls spPAY_ExtGetAvlblNoofDays for an employee and leave component between two dates.
        /// Empty dates default to now.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLeavesTaken(int UserID, int RoleID, int LanguageID, string sEmpSeqNo, string dtFrom, string dtTo,string sLeaveCompID)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            DateTime paramDtFrom = DateTime.Now;
            DateTime paramDtTo = DateTime.Now;
            DateTime paramPayrollMonthStart = DateTime.Now;

            if (!string.IsNullOrEmpty(dtFrom))
                paramDtFrom = Convert.ToDateTime(dtFrom);
            if (!string.IsNullOrEmpty(dtTo))
                paramDtTo = Convert.ToDateTime(dtTo);


            DataSet ds = null;
            ArrayList ocm_2 = new ArrayList();
            ocm_2.Add(paramDtFrom.ToString("dd/MMM/yyyy"));
            ocm_2.Add(paramDtTo.ToString("dd/MMM/yyyy"));
            ocm_2.Add(sEmpSeqNo);
            ocm_2.Add(sLeaveCompID);
            // The fifth argument is the fixed text "Both".
            ocm_2.Add("Both");
            ocm_2.Add(SessionManager.UserID);
            ocm_2.Add(SessionManager.LanguageID);

            DBHandler dbh = new DBHandler();
            ds = dbh.GetData(SessionManager.CompanyIndex, ocm_2, "spPAY_ExtGetAvlblNoofDays");


            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Builds six positional arguments from the Accounts body and the session and saves them
        /// through Accounts.SaveAddressQuick, which also yields the node id for the response.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveEmpDocument([FromBody] PACT.MODEL.Data.Accounts obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            ArrayList procParams = new ArrayList();
            procParams.Add(obj.AccountID);
            procParams.Add(obj.WID);
            procParams.Add(obj.CCMapXML);
            procParams.Add(SessionManager.UserName);
            procParams.Add(SessionManager.UserID);
            procParams.Add(SessionManager.LanguageID);
            Int64 NodeID = 0;
            string result = PACT.MODEL.Data.Accounts.SaveAddressQuick(procParams, out NodeID);

            return GetResponse(result, NodeID);
        }

        /// <summary>
        /// The positional list comes entirely from the caller's JSON. Failures are caught and
        /// returned as "ErrorMessage:" text with status 200.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLinkReferenceDataMontlyPayroll(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbh = new DBHandler();
                ArrayList ocmRef = JsonConvert.DeserializeObject<ArrayList>(param);                
                ds = dbh.GetReferenceData(SessionManager.CompanyIndex, ocmRef);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex) { return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message); }
            finally { }
        }

        /// <summary>
        /// Same procedure as LoadStructure_1, but the caller supplies the whole argument list as
        /// JSON.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage PopupEmployeesFilter(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbh = new DBHandler();
                ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbh.GetData(SessionManager.CompanyIndex, procParams, "spPAY_GetEmpMasterCCDetails");
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex) { return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message); }
            finally { }
        }

        /// <summary>
        /// Same procedure as LoadStructure, with all arguments taken from the caller's JSON.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetEmpPayrollDetailsMultiple(string param)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbh = new DBHandler();
                ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbh.GetData(SessionManager.CompanyIndex, procParams, "spPAY_GetEmpPayrollDetailsMultiple");
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex) { return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message); }
            finally { }
        }


        /// <summary>
        /// From here on, each GET action deserializes param into an ArrayList, calls the DBHandler
        /// method of the same name with SessionManager.CompanyIndex, and returns the DataSet. These
        /// actions have no try/catch, so exceptions leave the action unhandled.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAllEmployeesList(string param)
        {
            
            DBHandler dbh = new DBHandler();
            ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbh.GetAllEmployeesList(SessionManager.CompanyIndex, procParams);
            return GetDataSetResponse(ds, null);
        }

        [HttpGet]
        public HttpResponseMessage GetPayrollComponents(string param)
        {
            DBHandler dbh = new DBHandler();
            ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbh.GetPayrollComponents(SessionManager.CompanyIndex, procParams);
            return GetDataSetResponse(ds, null);
        }

        [HttpGet]
        public HttpResponseMessage GetVacationDetails(string param)
        {
            DBHandler dbh = new DBHandler();
            ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbh.GetVacationDetails(SessionManager.CompanyIndex, procParams);
            return GetDataSetResponse(ds, null);
        }

        [HttpGet]
        public HttpResponseMessage GetVacationDays(string param)
        {
            DBHandler dbh = new DBHandler();
            ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbh.GetVacationDays(SessionManager.CompanyIndex, procParams);
            return GetDataSetResponse(ds, null);
        }

        [HttpGet]
        public HttpResponseMessage GetEmployeePayrollInfo(string param)
        {
            DBHandler dbh = new DBHandler();
            ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbh.GetEmployeePayrollInfo(SessionManager.CompanyIndex, procParams);
            return GetDataSetResponse(ds, null);
        }

        [HttpGet]
        public HttpResponseMessage GetTDSMonthlyandQuarterlyDetails(string param)
        {
            DBHandler dbh = new DBHandler();
            ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbh.GetTDSMonthlyandQuarterlyDetails(SessionManager.CompanyIndex, procParams);
            return GetDataSetResponse(ds, null);
        }

        [HttpGet]
        public HttpResponseMessage GetAssignLeaves(string param)
        {
            DBHandler dbh = new DBHandler();
            ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbh.GetAssignLeaves(SessionManager.CompanyIndex, procParams);
            return GetDataSetResponse(ds, null);
        }
        
        [HttpGet]
        public HttpResponseMessage GetEmpDimensionDetails(string param)
        {
            DBHandler dbh = new DBHandler();
            ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbh.GetEmpDimensionDetails(SessionManager.CompanyIndex, procParams);
            return GetDataSetResponse(ds, null);
        }

        [HttpGet]
        public HttpResponseMessage GetLoanRepayAmountDetails(string param)
        {
            DBHandler dbh = new DBHandler();
            ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbh.GetLoanRepayAmountDetails(SessionManager.CompanyIndex, procParams);
            return GetDataSetResponse(ds, null);
        }

        [HttpGet]
        public HttpResponseMessage GetVacationAmount(string param)
        {
            DBHandler dbh = new DBHandler();
            ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbh.GetVacationAmount(SessionManager.CompanyIndex, procParams);
            return GetDataSetResponse(ds, null);
        }

        [HttpGet]
        public HttpResponseMessage GetAdjustmentLeaves(string param)
        {
            DBHandler dbh = new DBHandler();
            ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbh.GetAdjustmentLeaves(SessionManager.CompanyIndex, procParams);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Saves income tax declarations from the body's object array. The handler sets NodeID
        /// through ref, and it goes back with the result string.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetEmpIncomeTaxDeclarations([FromBody] RequestObj obj)
        {
            long NodeID = 0;
            DBHandler dbh = new DBHandler();
            string result = dbh.SetEmpIncomeTaxDeclarations(SessionManager.CompanyIndex, obj.getObjArray(), ref NodeID);
            return GetResponse(result, NodeID);
        }

        /// <summary>
        /// Same pattern as SetEmpIncomeTaxDeclarations, for the tax computation.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetEmpIncomeTaxComputation([FromBody] RequestObj obj)
        {
            long NodeID = 0;
            DBHandler dbh = new DBHandler();
            string result = dbh.SetEmpIncomeTaxComputation(SessionManager.CompanyIndex, obj.getObjArray(), ref NodeID);
            return GetResponse(result, NodeID);
        }

        [HttpGet]
        public HttpResponseMessage GetIncomeTaxComponents(string param)
        {
            DBHandler dbh = new DBHandler();
            ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param); ;
            DataSet ds = dbh.GetIncomeTaxComponents(SessionManager.CompanyIndex, procParams);
            return GetDataSetResponse(ds, null);
        }

        [HttpGet]
        public HttpResponseMessage GetIncomeTaxCalcDetails(string param)
        {
            DBHandler dbh = new DBHandler();
            ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param); ;
            DataSet ds = dbh.GetIncomeTaxCalcDetails(SessionManager.CompanyIndex, procParams);
            return GetDataSetResponse(ds, null);
        }

        [HttpGet]
        public HttpResponseMessage GetPayrollProcessedStatus(string param)
        {
            DBHandler dbh = new DBHandler();
            ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbh.GetPayrollProcessedStatus(SessionManager.CompanyIndex, procParams);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Runs any procedure named by spName with the JSON argument list. Errors come back as
        /// "ErrorMessage:" text with status 200.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetData(string param, string spName)
        {
            DataSet ds = null;
            try
            {
                DBHandler dbh = new DBHandler();
                ArrayList procParams = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbh.GetData(SessionManager.CompanyIndex, procParams, spName);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex) { return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message); }
            finally { }
        }

        #endregion

    }
}
