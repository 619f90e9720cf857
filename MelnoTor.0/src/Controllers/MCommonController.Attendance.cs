/*
 * Serves attendance data to a client over Web API GET actions on this part of MCommonController.
 * Each action first copies the caller's company, user, role and language into the static
 * SessionManager, then builds SQL text or a parameter list and reads a DataSet through
 * ReportLayout.GetDataSet or General.Get. Results are turned into string dictionaries or returned
 * as a DataTable, always with status 200, even when nothing is found.
 * GetFieldServiceDocumentDetails and ShiftDetails use chains of fallback queries, so the first
 * query that returns rows decides the result; CalculateTotalTime and GetActivityXML are private
 * helpers for turning times and detail rows into text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using System.Web.Http;
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using PACT.VIEWMODEL;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// Merges the date part of each date argument with the time part of its time argument, then
        /// formats the gap as hours.minutes with two digits each; for example 09:00 to 17:30 on the
        /// same date gives "08.30", and a gap of one day and two hours gives "26.xx", since whole
        /// days are folded into the hour count.
        /// </summary>
        private string CalculateTotalTime(DateTime dtFromDate, DateTime dtFromTime, DateTime dtToDate, DateTime dtToTime)
        {
            string strTotTime = "";
            try
            {
                dtFromTime = new DateTime(dtFromDate.Year, dtFromDate.Month, dtFromDate.Day, dtFromTime.Hour, dtFromTime.Minute, dtFromTime.Second);
                dtToTime = new DateTime(dtToDate.Year, dtToDate.Month, dtToDate.Day, dtToTime.Hour, dtToTime.Minute, dtToTime.Second);
                TimeSpan ts = dtToTime - dtFromTime;

                // When the end time lies before the start time on the same date, a day is added so
                // the span counts past midnight: 22:30 to 06:15 gives -16:15, Hours is -16, and
                // adding a day yields 07:45, formatted "07.45".
                if (ts.Hours < 0)
                {
                    ts += TimeSpan.FromDays(1);
                }

                strTotTime = (ts.Days * 24 + ts.Hours).ToString("00") + '.' + (ts.Minutes).ToString("00");
            }
            catch (Exception)
            {
                // Any failure while building the dates, such as a day that does not exist, yields
                // the fixed text "00.00" instead of an exception.
                strTotTime = "00.00";
            }
            return strTotTime;
        }

        /// <summary>
        /// Joins the DocDetailsID of every row with '~' into one attribute of an XML element; rows
        /// 12 and 15 give &lt;XML DetailIds="12~15" &gt;&lt;/XML&gt;, and an empty table gives
        /// DetailIds="".
        /// </summary>
        private string GetActivityXML(DataTable dt)
        {
            StringBuilder sb1 = new StringBuilder();
            string strDetIds = "";

            strDetIds = "";
            sb1.Append("<XML ");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                strDetIds = strDetIds + dt.Rows[i]["DocDetailsID"].ToString() + "~";
            }

            // Each ID is written with a trailing '~', so the last one is dropped here; the length
            // check keeps Remove from failing when the table has no rows.
            if (strDetIds.Length > 0)
            {
                strDetIds = strDetIds.Remove(strDetIds.Length - 1, 1);
            }

            sb1.Append("DetailIds=\"" + strDetIds);
            sb1.Append("\" ></XML>");

            return sb1.ToString();
        }

        #region FieldServices

        /// <summary>
        /// Returns a flat dictionary describing one employee's attendance document for
        /// DocumentDate: last in and out times, the first detail row's check-in and check-out
        /// fields, shift times, a leave count and a week-holiday flag. When the cost center is not
        /// a known document type, the only key is IsDocFound.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetFieldServiceDocumentDetails(int CompanyIndex, int CostCenterID, DateTime DocumentDate, int UserID, int RoleID, int LanguageID, string DeviceID, int EmpID)
        {
            int DocId = 0;
            Dictionary<string, string> _DocDetails = new Dictionary<string, string>();

            // The session values are set before any database call in this action runs.
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            // Turns escaped quotes (\") into plain quotes and then strips quotes from both ends,
            // so "\"ABC\"" becomes ABC.
            DeviceID = DeviceID.Replace(@"\""", @"""");
            DeviceID = DeviceID.Trim('"');

            DocId = CostCenterID;
            
            // The two negative IDs are mapped onto one fixed document cost center before it is
            // looked up.
            if (DocId == -1001 || DocId == -1002)
            {
                DocId = 40089;
            }

            if (DocId > 0)
            {
                // Confirms that the cost center exists in ADM_DocumentTypes; without a row, the
                // response holds only IsDocFound.
                DataSet ds1 = new ReportLayout().GetDataSet("Select CostCenterID from ADM_DocumentTypes where CostCenterID=" + DocId + "");

                int _docid = 0;
                if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                {
                    // Looks for the employee's documents whose check-in date (dcAlpha1) equals
                    // DocumentDate; the LEN=11 and ISDATE tests keep CONVERT away from text that
                    // is not an 11-character date like the dd/MMM/yyyy form used here. MAX picks
                    // the latest in (dcAlpha2) and out (dcAlpha4) time per document as HH:mm.
                    DataSet _dsQry1 = new ReportLayout().GetDataSet("Select isnull(max(convert(varchar(5),cast(isnull(td.dcAlpha2,'') as time),108 )),'') LastInTime,isnull(max(convert(varchar(5),cast(isnull(td.dcAlpha4,'') as time),108 )),'') LastOutTime,id.DocID DocID\r\n                                                from Inv_DocDetails id with(nolock),COM_DocCCData cc with(nolock) ,COM_DocTextData td with(nolock) \r\n                                                where id.invdocdetailsid=cc.invdocdetailsid and id.invdocdetailsid=td.invdocdetailsid and id.costcenterid=" + DocId + "  and LEN(dcAlpha1)=11 and ISDATE(dcAlpha1)=1 and convert(datetime,td.dcAlpha1)='" + DocumentDate.Date.ToString("dd/MMM/yyyy") + "' and isnull(cc.dcCCNID51,'')=" + EmpID + " group by id.docid");

                    // Results are grouped per document, but only the first row is read, so with
                    // several matching documents the others are ignored.
                    if (_dsQry1 != null && _dsQry1.Tables.Count > 0 && _dsQry1.Tables[0].Rows.Count > 0)
                    {
                        // An empty value or midnight "00:00" is reported as "-" so the client
                        // shows no time rather than a zero.
                        _DocDetails.Add("LastInTime", (_dsQry1.Tables[0].Rows[0]["LastInTime"].ToString() != "" && _dsQry1.Tables[0].Rows[0]["LastInTime"].ToString() != "00:00") ? _dsQry1.Tables[0].Rows[0]["LastInTime"].ToString() : "-");
                        _DocDetails.Add("LastOutTime", (_dsQry1.Tables[0].Rows[0]["LastOutTime"].ToString() != "" && _dsQry1.Tables[0].Rows[0]["LastOutTime"].ToString() != "00:00") ? _dsQry1.Tables[0].Rows[0]["LastOutTime"].ToString() : "-");
                        _DocDetails.Add("DocID", _dsQry1.Tables[0].Rows[0]["DocID"].ToString());
                        _docid = Convert.ToInt32(_dsQry1.Tables[0].Rows[0]["DocID"].ToString());
                    }
                    else
                    {
                        // Second try, matching on the check-out date (dcAlpha3) instead, for a
                        // document whose check-in fell on another day.
                        DataSet _dsQry2 = new ReportLayout().GetDataSet(@"Select isnull(max(convert(varchar(5),cast(isnull(td.dcAlpha2,'') as time),108 )),'') LastInTime,isnull(max(convert(varchar(5),cast(isnull(td.dcAlpha4,'') as time),108 )),'')  LastOutTime,id.DocID DocID
                                                from Inv_DocDetails id with(nolock),COM_DocCCData cc with(nolock) ,COM_DocTextData td with(nolock) 
                                                where id.invdocdetailsid=cc.invdocdetailsid and id.invdocdetailsid=td.invdocdetailsid and id.costcenterid=" + DocId + @"  and LEN(dcAlpha3)=11  and ISDATE(dcAlpha3)=1 and convert(datetime,td.dcAlpha3)='" + DocumentDate.Date.ToString("dd/MMM/yyyy") + "' and isnull(cc.dcCCNID51,'')=" + EmpID + "  group by id.docid");
                        if (_dsQry2 != null && _dsQry2.Tables.Count > 0 && _dsQry2.Tables[0].Rows.Count > 0)
                        {
                            _DocDetails.Add("LastInTime", (_dsQry2.Tables[0].Rows[0]["LastInTime"].ToString() != "" && _dsQry2.Tables[0].Rows[0]["LastInTime"].ToString() != "00:00") ? _dsQry2.Tables[0].Rows[0]["LastInTime"].ToString() : "-");
                            _DocDetails.Add("LastOutTime", (_dsQry2.Tables[0].Rows[0]["LastOutTime"].ToString() != "" && _dsQry2.Tables[0].Rows[0]["LastOutTime"].ToString() != "00:00") ? _dsQry2.Tables[0].Rows[0]["LastOutTime"].ToString() : "-");
                            _DocDetails.Add("DocID", _dsQry2.Tables[0].Rows[0]["DocID"].ToString());
                            _docid = Convert.ToInt32(_dsQry2.Tables[0].Rows[0]["DocID"].ToString());
                        }
                        else
                        {
                            // With no match on either date, DocID is "0" and the detail block
                            // below is skipped, while shift and leave data are still added.
                            _DocDetails.Add("LastInTime", "-");
                            _DocDetails.Add("LastOutTime", "-");
                            _DocDetails.Add("DocID", "0");
                            _docid = 0;
                        }
                    }

                    // Detail keys are added only when a document was found, so a client must not
                    // expect them when DocID is "0".
                    if (_docid > 0)
                    {
                        string _strQry = "";
                        // Reads every line of the found document; the dcAlpha columns are given
                        // readable aliases, and the keys below are taken from those aliases.
                        _strQry = "Select DocNumber,isnull(DocPrefix,'') DocPrefix,guid,VoucherNo,id.invdocdetailsid DocDetailsID,isnull(td.dcAlpha1,'') CheckInDate,isnull(td.dcAlpha2,'') CheckInTime,isnull(td.dcAlpha3,'') CheckOutDate,isnull(td.dcAlpha4,'') CheckOutTime,isnull(td.dcAlpha5,'') TotalTime,isnull(td.dcAlpha6,'') InLongitude,\r\n                        isnull(td.dcAlpha7,'') InLatitude,isnull(td.dcAlpha8,'') InSourceType,isnull(td.dcAlpha9,'') InDeviceUnID,isnull(td.dcAlpha10,'') InAddress1,isnull(td.dcAlpha11,'') InAddress2,isnull(td.dcAlpha12,'') InCity,isnull(td.dcAlpha13,'') InState,isnull(td.dcAlpha14,'') InCountry,\r\n                        isnull(td.dcAlpha15,'') InPINCODE \r\n                        ,isnull(td.dcAlpha16,'') OutLongitude,\r\n                        isnull(td.dcAlpha17,'') OutLatitude,isnull(td.dcAlpha18,'') OutSourceType,isnull(td.dcAlpha19,'') OutDeviceUnID,isnull(td.dcAlpha20,'') OutAddress1,isnull(td.dcAlpha21,'') OutAddress2,isnull(td.dcAlpha22,'') OutCity,isnull(td.dcAlpha23,'') OutState,isnull(td.dcAlpha24,'') OutCountry,\r\n                        isnull(td.dcAlpha25,'') OutPINCODE,isnull(td.dcAlpha28,'') LocCheckInDate,isnull(td.dcAlpha29,'') LocCheckInTime,isnull(td.dcAlpha30,'') LocCheckOutDate,isnull(td.dcAlpha31,'') LocCheckOutTime,isnull(td.dcAlpha33,'') CheckInMode,isnull(td.dcAlpha34,'') CheckOutMode,isnull(LineNarration,'') LineNarration,isnull(id.guid,'') GUID ";
                        _strQry = _strQry + " from Inv_DocDetails id with(nolock),COM_DocCCData cc with(nolock) ,COM_DocTextData td with(nolock) ";
                        _strQry = _strQry + " where id.invdocdetailsid=cc.invdocdetailsid and id.invdocdetailsid=td.invdocdetailsid and id.costcenterid=" + DocId + " and ID.DocID=" + _docid + "";

                        _dsQry1 = new ReportLayout().GetDataSet(_strQry);

                        if (_dsQry1 != null && _dsQry1.Tables.Count > 0 && _dsQry1.Tables[0].Rows.Count > 0)
                        {
                            // Only the first detail line is copied; every key is distinct, so
                            // Dictionary.Add cannot throw for a duplicate here.
                            _DocDetails.Add("DocPrefix", _dsQry1.Tables[0].Rows[0]["DocPrefix"].ToString());
                            _DocDetails.Add("DocNumber", _dsQry1.Tables[0].Rows[0]["DocNumber"].ToString());
                            _DocDetails.Add("GUID", _dsQry1.Tables[0].Rows[0]["GUID"].ToString());
                            _DocDetails.Add("DocDetailsID", _dsQry1.Tables[0].Rows[0]["DocDetailsID"].ToString());
                            _DocDetails.Add("CheckInDate", _dsQry1.Tables[0].Rows[0]["CheckInDate"].ToString());
                            _DocDetails.Add("CheckOutDate", _dsQry1.Tables[0].Rows[0]["CheckOutDate"].ToString());
                            _DocDetails.Add("TotalTime", _dsQry1.Tables[0].Rows[0]["TotalTime"].ToString());
                            _DocDetails.Add("InLongitude", _dsQry1.Tables[0].Rows[0]["InLongitude"].ToString());
                            _DocDetails.Add("InLatitude", _dsQry1.Tables[0].Rows[0]["InLatitude"].ToString());
                            _DocDetails.Add("InSourceType", _dsQry1.Tables[0].Rows[0]["InSourceType"].ToString());
                            // The column alias InDeviceUnID is exposed under the key InDeviceID,
                            // and OutDeviceUnID below as OutDeviceID.
                            _DocDetails.Add("InDeviceID", _dsQry1.Tables[0].Rows[0]["InDeviceUnID"].ToString());
                            _DocDetails.Add("InAddress1", _dsQry1.Tables[0].Rows[0]["InAddress1"].ToString());
                            _DocDetails.Add("InAddress2", _dsQry1.Tables[0].Rows[0]["InAddress2"].ToString());
                            _DocDetails.Add("InCity", _dsQry1.Tables[0].Rows[0]["InCity"].ToString());
                            _DocDetails.Add("InState", _dsQry1.Tables[0].Rows[0]["InState"].ToString());
                            _DocDetails.Add("InCountry", _dsQry1.Tables[0].Rows[0]["InCountry"].ToString());
                            _DocDetails.Add("InPINCODE", _dsQry1.Tables[0].Rows[0]["InPINCODE"].ToString());
                            _DocDetails.Add("OutLongitude", _dsQry1.Tables[0].Rows[0]["OutLongitude"].ToString());
                            _DocDetails.Add("OutLatitude", _dsQry1.Tables[0].Rows[0]["OutLatitude"].ToString());
                            _DocDetails.Add("OutSourceType", _dsQry1.Tables[0].Rows[0]["OutSourceType"].ToString());
                            _DocDetails.Add("OutDeviceID", _dsQry1.Tables[0].Rows[0]["OutDeviceUnID"].ToString());
                            _DocDetails.Add("OutAddress1", _dsQry1.Tables[0].Rows[0]["OutAddress1"].ToString());
                            _DocDetails.Add("OutAddress2", _dsQry1.Tables[0].Rows[0]["OutAddress2"].ToString());
                            _DocDetails.Add("OutCity", _dsQry1.Tables[0].Rows[0]["OutCity"].ToString());
                            _DocDetails.Add("OutState", _dsQry1.Tables[0].Rows[0]["OutState"].ToString());
                            _DocDetails.Add("OutCountry", _dsQry1.Tables[0].Rows[0]["OutCountry"].ToString());
                            _DocDetails.Add("OutPINCODE", _dsQry1.Tables[0].Rows[0]["OutPINCODE"].ToString());
                            _DocDetails.Add("LocCheckInDate", _dsQry1.Tables[0].Rows[0]["LocCheckInDate"].ToString());
                            _DocDetails.Add("LocCheckInTime", (_dsQry1.Tables[0].Rows[0]["LocCheckInTime"].ToString() != "" && _dsQry1.Tables[0].Rows[0]["LocCheckInTime"].ToString() != "00:00") ? _dsQry1.Tables[0].Rows[0]["LocCheckInTime"].ToString() : "-");
                            _DocDetails.Add("LocCheckOutDate", _dsQry1.Tables[0].Rows[0]["LocCheckOutDate"].ToString());
                            _DocDetails.Add("LocCheckOutTime", (_dsQry1.Tables[0].Rows[0]["LocCheckOutTime"].ToString() != "" && _dsQry1.Tables[0].Rows[0]["LocCheckOutTime"].ToString() != "00:00") ? _dsQry1.Tables[0].Rows[0]["LocCheckOutTime"].ToString() : "-");

                            _DocDetails.Add("CheckInMode", _dsQry1.Tables[0].Rows[0]["CheckInMode"].ToString());
                            _DocDetails.Add("CheckOutMode", _dsQry1.Tables[0].Rows[0]["CheckOutMode"].ToString());
                            // The line narration is exposed under the key Remarks.
                            _DocDetails.Add("Remarks", _dsQry1.Tables[0].Rows[0]["LineNarration"].ToString());
                        }
                    }

                    #region Shift Details
                    string _strQry1 = "";
                    // One T-SQL batch with three branches returns the shift start, end and name:
                    // first the shift on the employee's own non-excluded entry under cost center
                    // 40092 for DocumentDate, else the shift on the entry for employee node 1 on
                    // that date, else shift node 1 in com_cc50073.
                    _strQry1 = @"
                                        if((Select count(*) from  INV_DOCDETAILS ID,COM_DOCTEXTDATA TD,COM_DOCCCDATA cc where ID.InvDocDetailsID=TD.InvDocDetailsID and ID.InvDocDetailsID=cc.InvDocDetailsID 
                                        and ID.CostCenterID=40092 and ID.StatusID Not IN (372,376)  and LEN(TD.dcAlpha3)=11  and isdate(TD.dcAlpha3)=1 and convert(datetime,TD.dcAlpha3)='" +
                                DocumentDate.Date.ToString("dd/MMM/yyyy") +
                                "' and cc.dcCCNID51=" + EmpID + ")>0)" +
                                @"
                                        Begin 
	                                        Select ISNULL(ccAlpha2,'') StartTime,ISNULL(ccAlpha3,'') EndTime,Name ShiftName from com_cc50073 where NodeID=(Select cc.dcCCNID73 from  INV_DOCDETAILS ID,COM_DOCTEXTDATA TD,COM_DOCCCDATA cc 
	                                        where  ID.InvDocDetailsID=TD.InvDocDetailsID and ID.InvDocDetailsID=cc.InvDocDetailsID and ID.CostCenterID=40092 and ID.StatusID Not IN (372,376)   and LEN(TD.dcAlpha3)=11  and isdate(TD.dcAlpha3)=1 and convert(datetime,TD.dcAlpha3)='" +
                                DocumentDate.Date.ToString("dd/MMM/yyyy") +
                                "' and cc.dcCCNID51=" + EmpID + ")" +
                                @"
                                        End
                                        else if((Select count(*) from  INV_DOCDETAILS ID,COM_DOCTEXTDATA TD,COM_DOCCCDATA cc where ID.InvDocDetailsID=TD.InvDocDetailsID and ID.InvDocDetailsID=cc.InvDocDetailsID 
                                        and ID.CostCenterID=40092 and ID.StatusID Not IN (372,376)  and LEN(TD.dcAlpha3)=11   and isdate(TD.dcAlpha3)=1 and convert(datetime,TD.dcAlpha3)='" +
                                DocumentDate.Date.ToString("dd/MMM/yyyy") +
                                "' and cc.dcCCNID51=1)>0) " +
                                @"
                                        Begin 
	                                        Select ISNULL(ccAlpha2,'') StartTime,ISNULL(ccAlpha3,'') EndTime,Name ShiftName from com_cc50073 where NodeID=(Select cc.dcCCNID73 from  INV_DOCDETAILS ID,COM_DOCTEXTDATA TD,COM_DOCCCDATA cc 
                                            where ID.InvDocDetailsID=TD.InvDocDetailsID and ID.InvDocDetailsID=cc.InvDocDetailsID and  ID.CostCenterID=40092 and ID.StatusID Not IN (372,376) and LEN(TD.dcAlpha3)=11  and isdate(TD.dcAlpha3)=1 and convert(datetime,TD.dcAlpha3)='" +
                                           DocumentDate.Date.ToString("dd/MMM/yyyy") +
                                           "' and cc.dcCCNID51=1) " +
                                @"
                                        End
                                        else
                                        Begin
	                                        Select ISNULL(ccAlpha2,'') StartTime,ISNULL(ccAlpha3,'') EndTime,Name ShiftName from com_cc50073 where NodeID=1 
                                        End";
                    DataSet _dsShift = new ReportLayout().GetDataSet(_strQry1);
                    // Empty or "00:00" shift times become "-"; with no row at all every shift key
                    // is "-".
                    if (_dsShift != null && _dsShift.Tables[0].Rows.Count > 0)
                    {
                        _DocDetails.Add("ShiftStartTime", (_dsShift.Tables[0].Rows[0]["StartTime"].ToString() != "" && _dsShift.Tables[0].Rows[0]["StartTime"].ToString() != "00:00") ? _dsShift.Tables[0].Rows[0]["StartTime"].ToString() : "-");
                        _DocDetails.Add("ShiftEndTime", (_dsShift.Tables[0].Rows[0]["EndTime"].ToString() != "" && _dsShift.Tables[0].Rows[0]["EndTime"].ToString() != "00:00") ? _dsShift.Tables[0].Rows[0]["EndTime"].ToString() : "-");
                        _DocDetails.Add("ShiftName", _dsShift.Tables[0].Rows[0]["ShiftName"].ToString());
                    }
                    else
                    {
                        _DocDetails.Add("ShiftStartTime", "-");
                        _DocDetails.Add("ShiftEndTime", "-");
                        _DocDetails.Add("ShiftName", "-");
                    }
                    #endregion

                    #region Leave Exists
                    string _strQry2 = "";
                    // Counts the employee's non-excluded entries under cost center 40062 whose
                    // date range dcAlpha4 to dcAlpha5 touches DocumentDate: starting or ending on
                    // it, or spanning it.
                    _strQry2 = @"
                                        SELECT COUNT(*) LeavesCount FROM INV_DOCDETAILS ID WITH(NOLOCK) INNER JOIN COM_DocTextData TD WITH(NOLOCK) ON ID.INVDOCDETAILSID=TD.INVDOCDETAILSID INNER JOIN COM_DocCCData DC WITH(NOLOCK) ON ID.INVDOCDETAILSID=DC.INVDOCDETAILSID
			                 WHERE  ID.CostCenterID=40062 AND DC.dcCCNID51=" + EmpID + " AND ID.STATUSID NOT IN (372,376) and LEN(TD.dcAlpha4)=11 and LEN(TD.dcAlpha5)=11  AND ISDATE(TD.dcAlpha4)=1 AND ISDATE(TD.dcAlpha5)=1 AND " +
                                @"
			                (
			                 CONVERT(DATETIME,dcAlpha4) between '" + DocumentDate.Date.ToString("dd/MMM/yyyy") + "' and '" +
                                DocumentDate.Date.ToString("dd/MMM/yyyy") +
                                "' " +
                                @"
			                 or CONVERT(DATETIME,dcAlpha5) between '" + DocumentDate.Date.ToString("dd/MMM/yyyy") + "' and '" +
                                DocumentDate.Date.ToString("dd/MMM/yyyy") +
                                "' " +
                                @"
			                 or '" + DocumentDate.Date.ToString("dd/MMM/yyyy") + "' between CONVERT(DATETIME,dcAlpha4) and CONVERT(DATETIME,dcAlpha5) " +
                                @"
			                 or '" + DocumentDate.Date.ToString("dd/MMM/yyyy") + "' between CONVERT(DATETIME,dcAlpha4) and CONVERT(DATETIME,dcAlpha4))";
                    
                    DataSet _dsLeaves = new ReportLayout().GetDataSet(_strQry2);
                    if (_dsLeaves != null && _dsLeaves.Tables[0].Rows.Count > 0)
                    {
                        // The raw count is stored as text, so a client sees "2" rather than a
                        // yes/no value when two entries overlap the day. COUNT always yields one
                        // row, so the else branch runs only when no DataSet comes back.
                        _DocDetails.Add("IsLeavesExist", _dsLeaves.Tables[0].Rows[0]["LeavesCount"].ToString());
                    }
                    else
                    {
                        _DocDetails.Add("IsLeavesExist", "0");
                    }
                    #endregion

                    #region WeekDay Holiday
                    try
                    {
                        // The week-day holiday flag is the fixed value "0" in this code.
                        _DocDetails.Add("IsWHDay", "0");
                    }
                    catch (Exception)
                    {
                    }
                    #endregion
                    
                }
                else
                {
                    _DocDetails.Add("IsDocFound", "No Document Found");
                }
            }
            else
            {
                _DocDetails.Add("IsDocFound", "No Document Found");
            }
            // Every outcome, including a missing document, is sent as 200 OK; callers tell cases
            // apart by the keys present.
            return Request.CreateResponse(HttpStatusCode.OK, _DocDetails);
        }

        #endregion

        #region MyAttendanceCalendar

        /// <summary>
        /// Returns the rows from stored procedure spPAY_GetMyAttendance for one employee between
        /// StartDate and EndDate, or the plain string "No Records Found".
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetMyAttendanceDetails(int CompanyIndex, DateTime StartDate, DateTime EndDate, int UserID, int RoleID, int LanguageID,int EmpID, int CCID)
        {
            Dictionary<string, string> _UserDetails = new Dictionary<string, string>();
            PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
            PACT.COMMON.SessionManager.UserID = UserID;
            PACT.COMMON.SessionManager.RoleID = RoleID;
            PACT.COMMON.SessionManager.LanguageID = LanguageID;
            
            ArrayList parm = new ArrayList();

            // Dates go in as dd/MMM/yyyy text, followed by EmpID and CCID; the list is handed to
            // General.Get in this order.
            parm.Add(Convert.ToDateTime(StartDate).ToString("dd/MMM/yyyy"));
            parm.Add(Convert.ToDateTime(EndDate).ToString("dd/MMM/yyyy"));
            parm.Add(EmpID);
            parm.Add(CCID);

            DataSet ds = new MelnoTor._0.Models.General().Get(PACT.COMMON.SessionManager.CompanyIndex, parm, "spPAY_GetMyAttendance");

            // The body is either a table or a string, both with status 200, so a client must check
            // the shape of the body and not the status code.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.OK, "No Records Found");
            }
        }
        #endregion

        #region LeaveBalance

        /// <summary>
        /// Returns the leave status rows from spPAY_GetEmpAllLeavesStatus for one employee as of
        /// the month that StartDate falls in.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAllLeaveTypeLeaveDetails(int CompanyIndex, int EmpID, DateTime StartDate, int UserID, int RoleID, int LanguageID)
        {
            Dictionary<string, string> _UserDetails = new Dictionary<string, string>();
            PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
            PACT.COMMON.SessionManager.UserID = UserID;
            PACT.COMMON.SessionManager.RoleID = RoleID;
            PACT.COMMON.SessionManager.LanguageID = LanguageID;

            // Any day is moved to the first of its month, so the 17th and the 1st of the same
            // month give the same result.
            DateTime firstDayOfMonth = new DateTime(StartDate.Year, StartDate.Month, 1);
            ArrayList parm = new ArrayList();

            parm.Add(EmpID);
            // Passed as the second parameter, between EmpID and the month start date.
            parm.Add(50051);
            parm.Add(Convert.ToDateTime(firstDayOfMonth).ToString("dd/MMM/yyyy"));

            DataSet ds = new MelnoTor._0.Models.General().Get(PACT.COMMON.SessionManager.CompanyIndex, parm, "spPAY_GetEmpAllLeavesStatus");

            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.OK, "No Records Found");
            }
        }
        #endregion
        
        #region ShiftDetails

        /// <summary>
        /// Returns the employee's shift for CurrDate as a list of column-name to value
        /// dictionaries, trying three queries in turn and stopping at the first that returns rows.
        /// If all three are empty, the list is empty.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ShiftDetails(int CompanyIndex, int EmpID, DateTime CurrDate, int UserID, int RoleID, int LanguageID)
        {
            List<Dictionary<string, string>> _Exclusions = new List<Dictionary<string, string>>();
            PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
            PACT.COMMON.SessionManager.UserID = UserID;
            PACT.COMMON.SessionManager.RoleID = RoleID;
            PACT.COMMON.SessionManager.LanguageID = LanguageID;

            Dictionary<string, string> _Exclusion;
            string strSQL = "";
           

            // First choice: the employee's entry under cost center 40092 with status 369 whose
            // date range dcAlpha5 to dcAlpha6 includes CurrDate, joined to the shift node for
            // code, name and times in HH:mm:ss form.
            strSQL = @"SELECT b.dcCCNID51 as EmpSeqNo,b.dcCCNID73 as ShiftSeqNo,s.Code as ShiftCode,s.Name as ShiftName,
                        CONVERT(VARCHAR(8),CONVERT(DATETIME,s.ccAlpha2),108) as ShiftStartTime,CONVERT(VARCHAR(8),CONVERT(DATETIME,s.ccAlpha3),108) as ShiftEndTime
                        FROM INV_DocDetails a WITH(NOLOCK) 
                        JOIN COM_DocCCData b WITH(NOLOCK) ON b.InvDocDetailsID=a.InvDocDetailsID
                        JOIN COM_DocTextData d WITH(NOLOCK) ON d.InvDocDetailsID=a.InvDocDetailsID
                        JOIN COM_CC50073 s WITH(NOLOCK) on s.NodeID=b.dcCCNID73
                        WHERE a.CostCenterID=40092 and a.StatusID=369  and LEN(d.dcAlpha5)=11   and LEN(d.dcAlpha6)=11  and ISDATE(d.dcAlpha5)=1 and ISDATE(d.dcAlpha6)=1 and
                        Convert(datetime,d.dcAlpha5)<=Convert(datetime,'" + Convert.ToDateTime(CurrDate).ToString("dd/MMM/yyyy") + "') and Convert(datetime,d.dcAlpha6)>=Convert(datetime,'" + Convert.ToDateTime(CurrDate).ToString("dd/MMM/yyyy") + "') and b.dcCCNID51=" + EmpID + "";

            // The SQL text is written to the debug log before each of the three queries runs.
            PACT.COMMON.Logger.DebugLog("ShiftData",strSQL,"");

            DataSet ds = new ReportLayout().GetDataSet(strSQL);
            
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                // Each row becomes one dictionary keyed by trimmed column name, so several
                // covering entries produce several items.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    _Exclusion = new Dictionary<string, string>();

                    for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                    {
                        _Exclusion.Add(ds.Tables[0].Columns[j].ColumnName.Trim(), ds.Tables[0].Rows[i][ds.Tables[0].Columns[j].ColumnName.Trim()].ToString()); ;
                    }
                    _Exclusions.Add(_Exclusion);
                }
            }
            else
            {
                // Second choice: every status-369 entry under cost center 40052 whose shift is
                // named 'General'. This query has no employee or date filter, so it can return
                // rows for other employees.
                strSQL = @"SELECT b.dcCCNID51 as EmpSeqNo,b.dcCCNID73 as ShiftSeqNo,s.Code as ShiftCode,s.Name as ShiftName,
                        CONVERT(VARCHAR(8),CONVERT(DATETIME,s.ccAlpha2),108) as ShiftStartTime,CONVERT(VARCHAR(8),CONVERT(DATETIME,s.ccAlpha3),108) as ShiftEndTime
                        FROM INV_DocDetails a WITH(NOLOCK) 
                        JOIN COM_DocCCData b WITH(NOLOCK) ON b.InvDocDetailsID=a.InvDocDetailsID
                        JOIN COM_DocTextData d WITH(NOLOCK) ON d.InvDocDetailsID=a.InvDocDetailsID
                        JOIN COM_CC50073 s WITH(NOLOCK) on s.NodeID=b.dcCCNID73
                        WHERE a.CostCenterID=40052 and a.StatusID=369 and s.Name='General'";

                PACT.COMMON.Logger.DebugLog("GeneralShiftData", strSQL, "");
                
                DataSet dsGeneral = new ReportLayout().GetDataSet(strSQL);

                if (dsGeneral != null && dsGeneral.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < dsGeneral.Tables[0].Rows.Count; i++)
                    {
                        _Exclusion = new Dictionary<string, string>();

                        for (int j = 0; j < dsGeneral.Tables[0].Columns.Count; j++)
                        {
                            _Exclusion.Add(dsGeneral.Tables[0].Columns[j].ColumnName.Trim(), dsGeneral.Tables[0].Rows[i][dsGeneral.Tables[0].Columns[j].ColumnName.Trim()].ToString()); ;
                        }
                        _Exclusions.Add(_Exclusion);
                    }
                }
                else
                {
                    // Last choice: the single newest entry (highest DocID) under cost center 40052
                    // whose dcAlpha3 date is on or before CurrDate, with times from dcAlpha1 and
                    // dcAlpha2 and fixed 'General' values for shift number, code and name; it is
                    // not filtered by employee either.
                    strSQL = @"SELECT top 1 b.dcCCNID51 as EmpSeqNo,'1' as ShiftSeqNo,'General' as ShiftCode,'General' as ShiftName,
                        CONVERT(VARCHAR(8),CONVERT(DATETIME,d.dcAlpha1),108) as ShiftStartTime,CONVERT(VARCHAR(8),CONVERT(DATETIME,d.dcAlpha2),108) as ShiftEndTime
                        FROM INV_DocDetails a WITH(NOLOCK) 
                        JOIN COM_DocCCData b WITH(NOLOCK) ON b.InvDocDetailsID=a.InvDocDetailsID
                        JOIN COM_DocTextData d WITH(NOLOCK) ON d.InvDocDetailsID=a.InvDocDetailsID
                        WHERE a.CostCenterID=40052 and a.StatusID=369   and LEN(dcAlpha3)=11  AND ISDATE(d.dcAlpha3)=1 AND   CONVERT(DATETIME,d.dcAlpha3) <='" 
                        + CurrDate.Date.ToString("dd/MMM/yyyy") + "' order by a.docid desc";

                    PACT.COMMON.Logger.DebugLog("GShiftData", strSQL, "");
                    
                    DataSet dsnew = new ReportLayout().GetDataSet(strSQL);

                    if (dsnew != null && dsnew.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < dsnew.Tables[0].Rows.Count; i++)
                        {
                            _Exclusion = new Dictionary<string, string>();

                            for (int j = 0; j < dsnew.Tables[0].Columns.Count; j++)
                            {
                                _Exclusion.Add(dsnew.Tables[0].Columns[j].ColumnName.Trim(), dsnew.Tables[0].Rows[i][dsnew.Tables[0].Columns[j].ColumnName.Trim()].ToString()); ;
                            }
                            _Exclusions.Add(_Exclusion);
                        }
                    }
                }
            }

            // The list is returned with status 200 even when it is empty.
            return Request.CreateResponse(HttpStatusCode.OK, _Exclusions);
        }
        #endregion

    }
}
