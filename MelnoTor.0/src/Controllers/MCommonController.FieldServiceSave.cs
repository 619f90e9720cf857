/*
 * Handles the save of a field-service or attendance document posted as several JSON strings for
 * user, static fields, header fields, line items and footer. For four specific cost-center IDs it
 * first looks for an existing document of this employee on the check-in date. If one is found, it
 * gathers that document's lines into a table and hands them, with the new check-in or check-out
 * values, to EditFieldService. Otherwise, when no document ID came in, it builds a new document
 * through AddEditDocumentViewModel, fills its header, custom-tab and grid fields from the JSON,
 * and saves it as an inventory or accounting voucher. Either outcome is answered with HTTP 201 and
 * a nested list holding "msg" and "type".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using PACT.COMMON;
using PACT.VIEWMODEL;
using Newtonsoft.Json;
using System.Data.SqlClient;
using PACT.MODEL;
using System.Text.RegularExpressions;
using PACT.DBHandler;
using System.Security.Cryptography;
using PACT.VIEWMODEL.Base;
using System.Web.Http.Controllers;
using System.Xml.Serialization;
namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        #region SaveField
        /// <summary>
        /// Takes a SaveObject whose string members are JSON, possibly wrapped in escaped quotes.
        /// The response body is [[{"msg":...,"type":...}]]. Exceptions from parsing or missing keys
        /// are not caught here.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveFieldService([FromBody]SaveObject so)
        {
            string retmsg = "";
            int _msgtype = 0;
            List<Dictionary<string, string>> retDupStringList = new List<Dictionary<string, string>>();
            Dictionary<string, string> _retDict = new Dictionary<string, string>();
            Dictionary<string, object> _Data = new Dictionary<string, object>();
            // Footeritems starts empty only as a declaration; it is overwritten from
            // so.Footeritems a few lines down.
            String Userarray = so.Userarray, StaticfieldsJson = so.StaticfieldsJson, HeaderfieldsJson = so.HeaderfieldsJson, lineitems = so.lineitems, Footeritems = "";
            string ccguid = "", guid = "", ChkType = "";
            int DDocID = 0;
            int EmpCode = 0;
            string DVoucherNo = "";
            DateTime dtCheckInDate;

            string ctext = "", cDocumentName = "";
            Footeritems = so.Footeritems;
            DDocID = so.DDocID;
            DVoucherNo = so.DVoucherNo;
            ccguid = so.ccguid;
            guid = so.guid;
            ChkType = so.ChkType;
            EmpCode = so.EmpCode;
            // Formatting as "dd/MMM/yyyy" and parsing back drops the time of day, leaving midnight
            // of the check-in date; the parse uses the current culture.
            dtCheckInDate = Convert.ToDateTime(so.dtCheckInDate.ToString("dd/MMM/yyyy"));
            Logger.DebugLog("SaveAttendanceDocument", "Start", "");
            // The regex masks the password value in the logged user payload, for both plain and
            // escaped JSON: "Password":"abc" and \"Password\":\"abc\" both log with *** in place
            // of abc.
            Logger.DebugLog("SaveAttendanceDocument", "Userarray", Userarray == null ? null : Regex.Replace(Userarray, "(Password\\\\?\"\\s*:\\s*\\\\?\")[^\"\\\\]*", "$1***"));
            Logger.DebugLog("SaveAttendanceDocument", "StaticfieldsJson", StaticfieldsJson);
            Logger.DebugLog("SaveAttendanceDocument", "HeaderfieldsJson", HeaderfieldsJson);
            Logger.DebugLog("SaveAttendanceDocument", "lineitems", lineitems);
            Logger.DebugLog("SaveAttendanceDocument", "Footeritems", Footeritems);
            Logger.DebugLog("SaveAttendanceDocument", "DDocID", DDocID.ToString());
            Logger.DebugLog("SaveAttendanceDocument", "DVoucherNo", DVoucherNo);
            Logger.DebugLog("SaveAttendanceDocument", "ccguid", ccguid);
            Logger.DebugLog("SaveAttendanceDocument", "guid", guid);
            Logger.DebugLog("SaveAttendanceDocument", "ChkType", ChkType);
            AddEditDocumentViewModel AddEditDocumentViewModel;
            List<List<Dictionary<string, string>>> retrundata;
            List<Dictionary<string, string>> dynmastData;
            dynmastData = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> Footer = new List<Dictionary<string, string>>();
            // Each JSON string is unwrapped the same way: escaped quotes become plain quotes and
            // the outer quotes are trimmed, so "\"{\\\"a\\\":\\\"1\\\"}\"" becomes {"a":"1"}.
            Userarray = Userarray.Replace("\\\"", "\"");
            Userarray = Userarray.Trim(new char[] { '"' });
            StaticfieldsJson = StaticfieldsJson.Replace("\\\"", "\"");
            StaticfieldsJson = StaticfieldsJson.Trim(new char[] { '"' });
            HeaderfieldsJson = HeaderfieldsJson.Replace("\\\"", "\"");
            HeaderfieldsJson = HeaderfieldsJson.Trim(new char[] { '"' });
            ccguid = ccguid.Replace("\\\"", "\"");
            ccguid = ccguid.Trim(new char[] { '"' });
            guid = guid.Replace("\\\"", "\"");
            guid = guid.Trim(new char[] { '"' });
            DVoucherNo = DVoucherNo.Replace("\\\"", "\"");
            DVoucherNo = DVoucherNo.Trim(new char[] { '"' });
            // "-1" marks an absent voucher number and is replaced by an empty string.
            if (DVoucherNo.ToString() == "-1")
                DVoucherNo = "";
            bool? MainTransaction = false;
            Dictionary<string, string> _usrdata = JsonConvert.DeserializeObject<Dictionary<string, string>>(Userarray);
            Dictionary<string, string> _StaticData = JsonConvert.DeserializeObject<Dictionary<string, string>>(StaticfieldsJson);
            Dictionary<string, string> _HeaderData = JsonConvert.DeserializeObject<Dictionary<string, string>>(HeaderfieldsJson);
            // Line items are a list of rows keyed by column name. The edit path reads
            // dynmastData[0], so it needs at least one line.
            dynmastData = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(lineitems);
            // Any footer text containing "NoData" skips parsing and leaves Footer as an empty
            // list; a null Footeritems would throw here.
            if (!Footeritems.Contains("NoData"))
            {
                Footer = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(Footeritems);
            }
            // Copies the caller's identity and accounting period from the user JSON into
            // SessionManager before any query. Keys must match exactly, including "LocatiomID", or
            // the indexer throws KeyNotFoundException.
            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = Convert.ToInt32(_usrdata["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(_usrdata["UserID"]);
            SessionManager.UserName = _usrdata["UserName"];
            SessionManager.RoleID = Convert.ToInt32(_usrdata["RoleID"]);
            SessionManager.LocationID = Convert.ToInt32(_usrdata["LocatiomID"]);
            SessionManager.DivisionID = Convert.ToInt32(_usrdata["DivisionID"]);
            SessionManager.LanguageID = Convert.ToInt32(_usrdata["LangID"]);
            SessionManager.Password = _usrdata["Password"];
            // The language code is fixed to "en-US" regardless of LangID.
            SessionManager.LanguageCode = "en-US";
            SessionManager.AccountingDate = Convert.ToDateTime(_usrdata["AccountingDate"]);
            SessionManager.AccountingFromMonth = Convert.ToInt32(_usrdata["AccountingFromMonth"]);
            SessionManager.AccountingToMonth = Convert.ToInt32(_usrdata["AccountingToMonth"]);
            SessionManager.CompanyName = Convert.ToString(_usrdata["CompanyName"]);
            SessionManager.CompanyGUID = Convert.ToString(_usrdata["CompanyGUID"]);
            int ccID = Convert.ToInt32(_usrdata["CCID"]);
            string DeviceID = Convert.ToString(_usrdata["DeviceUnID"]);

            // These four IDs take the check-in/out lookup path; every other cost center goes
            // straight to the new-document path below.
            if (ccID == 40089 || ccID == -1001 || ccID == -1002||ccID==40090)
            {
                // Table handed to EditFieldService: one row per existing document line, fixed text
                // columns for times, coordinates, source, device and address, plus an int "_Key"
                // column per dimension column added below.
                DataTable retdata = new DataTable();
                retdata.Columns.Add("DocDetailsID", typeof(int));
                retdata.Columns.Add("CheckInDate", typeof(string));
                retdata.Columns.Add("CheckInTime", typeof(string));
                retdata.Columns.Add("CheckOutDate", typeof(string));
                retdata.Columns.Add("CheckOutTime", typeof(string));
                retdata.Columns.Add("TotalTime", typeof(string));


                retdata.Columns.Add("InLongitude", typeof(string));
                retdata.Columns.Add("InLatitude", typeof(string));
                retdata.Columns.Add("InSourceType", typeof(string));
                retdata.Columns.Add("InDeviceID", typeof(string));
                retdata.Columns.Add("InAddress1", typeof(string));
                retdata.Columns.Add("InAddress2", typeof(string));
                retdata.Columns.Add("InCity", typeof(string));
                retdata.Columns.Add("InState", typeof(string));
                retdata.Columns.Add("InCountry", typeof(string));
                retdata.Columns.Add("InPINCODE", typeof(string));

                retdata.Columns.Add("OutLongitude", typeof(string));
                retdata.Columns.Add("OutLatitude", typeof(string));
                retdata.Columns.Add("OutSourceType", typeof(string));
                retdata.Columns.Add("OutDeviceID", typeof(string));
                retdata.Columns.Add("OutAddress1", typeof(string));
                retdata.Columns.Add("OutAddress2", typeof(string));
                retdata.Columns.Add("OutCity", typeof(string));
                retdata.Columns.Add("OutState", typeof(string));
                retdata.Columns.Add("OutCountry", typeof(string));
                retdata.Columns.Add("OutPINCODE", typeof(string));


                retdata.Columns.Add("LocCheckInDate", typeof(string));
                retdata.Columns.Add("LocCheckInTime", typeof(string));
                retdata.Columns.Add("LocCheckOutDate", typeof(string));
                retdata.Columns.Add("LocCheckOutTime", typeof(string));
                retdata.Columns.Add("CheckInMode", typeof(string));
                retdata.Columns.Add("CheckOutMode", typeof(string));
                // Everything except 40090 is normalized to 40089, so -1001 and -1002 are looked up
                // and saved under 40089 from here on.
                if (ccID != 40090)
                    ccID = 40089;

                DataRow dr;
                string strCcColumns = "";
                // Reads the in-use dimension columns of section 3, in descending column order.
                // Each adds a "<name>_Key" column and is appended to strCcColumns with a leading
                // comma. For example, rows dcCCNID2 and dcCCNID1 give ",dcCCNID2,dcCCNID1", which
                // is appended as-is after CheckOutMode in the select lists below.
                DataSet ds = new ReportLayout().GetDataSet("Select syscolumnname from Adm_CostCenterDef with(nolock) where CostCenterID=" + ccID + " and IsColumnInUse=1 and SysColumnName like 'dcccnid%' and SectionID=3 order by CostCenterColID Desc");
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        retdata.Columns.Add(ds.Tables[0].Rows[i]["syscolumnname"] + "_Key".ToString(), typeof(int));
                        strCcColumns = strCcColumns + "," + ds.Tables[0].Rows[i]["syscolumnname"].ToString();
                    }
                }
                string strUnPostedData = "";
                bool IsUnpstedData = false;
                DataSet dsUnposted = null;
                DataSet dsUnposteddata = null;
                // First lookup: this employee's lines whose check-in text (dcAlpha1) is an
                // 11-character valid date equal to the check-in date. 11 is the length of the
                // "dd/MMM/yyyy" form: 2 + 1 + 3 + 1 + 4.
                strUnPostedData = "Select distinct DocNumber,isnull(DocPrefix,'') DocPrefix,guid,DocID,VoucherNo,id.invdocdetailsid DocDetailsID,isnull(td.dcAlpha1,'') CheckInDate,isnull(td.dcAlpha2,'') CheckInTime,isnull(td.dcAlpha3,'') CheckOutDate,isnull(td.dcAlpha4,'') CheckOutTime,isnull(td.dcAlpha5,'') TotalTime,isnull(td.dcAlpha6,'') InLongitude,\r\n                        isnull(td.dcAlpha7,'') InLatitude,isnull(td.dcAlpha8,'') InSourceType,isnull(td.dcAlpha9,'') InDeviceUnID,isnull(td.dcAlpha10,'') InAddress1,isnull(td.dcAlpha11,'') InAddress2,isnull(td.dcAlpha12,'') InCity,isnull(td.dcAlpha13,'') InState,isnull(td.dcAlpha14,'') InCountry,\r\n                        isnull(td.dcAlpha15,'') InPINCODE \r\n                        ,isnull(td.dcAlpha16,'') OutLongitude,\r\n                        isnull(td.dcAlpha17,'') OutLatitude,isnull(td.dcAlpha18,'') OutSourceType,isnull(td.dcAlpha19,'') OutDeviceUnID,isnull(td.dcAlpha20,'') OutAddress1,isnull(td.dcAlpha21,'') OutAddress2,isnull(td.dcAlpha22,'') OutCity,isnull(td.dcAlpha23,'') OutState,isnull(td.dcAlpha24,'') OutCountry,\r\n                        isnull(td.dcAlpha25,'') OutPINCODE,isnull(td.dcAlpha28,'') LocCheckInDate,isnull(td.dcAlpha29,'') LocCheckInTime,isnull(td.dcAlpha30,'') LocCheckOutDate,isnull(td.dcAlpha31,'') LocCheckOutTime,isnull(td.dcAlpha33,'') CheckInMode,isnull(td.dcAlpha34,'') CheckOutMode  " + strCcColumns.ToString() + " from Inv_DocDetails id with(nolock),COM_DocCCData cc with(nolock) ,COM_DocTextData td with(nolock)  where id.invdocdetailsid=cc.invdocdetailsid and id.invdocdetailsid=td.invdocdetailsid and id.costcenterid=" + ccID + " and cc.dcccnid51=" + EmpCode + " and LEN(td.dcAlpha1)=11 and isdate(td.dcAlpha1)=1 and convert(datetime,td.dcAlpha1)='" + dtCheckInDate.ToString("dd/MMM/yyyy") + "'";
                dsUnposted = new ReportLayout().GetDataSet(strUnPostedData);

                // A match only identifies the document; the second query reloads every line of
                // that DocID so the edit sees the whole document and not just the matching lines.
                if (dsUnposted != null && dsUnposted.Tables.Count > 0 && dsUnposted.Tables[0].Rows.Count > 0)
                {
                    IsUnpstedData = true;
                    strUnPostedData = "";
                    strUnPostedData = "Select distinct DocNumber,isnull(DocPrefix,'') DocPrefix,guid,DocID,VoucherNo,id.invdocdetailsid DocDetailsID,isnull(td.dcAlpha1,'') CheckInDate,isnull(td.dcAlpha2,'') CheckInTime,isnull(td.dcAlpha3,'') CheckOutDate,isnull(td.dcAlpha4,'') CheckOutTime,isnull(td.dcAlpha5,'') TotalTime,isnull(td.dcAlpha6,'') InLongitude,\r\n                        isnull(td.dcAlpha7,'') InLatitude,isnull(td.dcAlpha8,'') InSourceType,isnull(td.dcAlpha9,'') InDeviceUnID,isnull(td.dcAlpha10,'') InAddress1,isnull(td.dcAlpha11,'') InAddress2,isnull(td.dcAlpha12,'') InCity,isnull(td.dcAlpha13,'') InState,isnull(td.dcAlpha14,'') InCountry,\r\n                        isnull(td.dcAlpha15,'') InPINCODE \r\n                        ,isnull(td.dcAlpha16,'') OutLongitude,\r\n                        isnull(td.dcAlpha17,'') OutLatitude,isnull(td.dcAlpha18,'') OutSourceType,isnull(td.dcAlpha19,'') OutDeviceUnID,isnull(td.dcAlpha20,'') OutAddress1,isnull(td.dcAlpha21,'') OutAddress2,isnull(td.dcAlpha22,'') OutCity,isnull(td.dcAlpha23,'') OutState,isnull(td.dcAlpha24,'') OutCountry,\r\n                        isnull(td.dcAlpha25,'') OutPINCODE,isnull(td.dcAlpha28,'') LocCheckInDate,isnull(td.dcAlpha29,'') LocCheckInTime,isnull(td.dcAlpha30,'') LocCheckOutDate,isnull(td.dcAlpha31,'') LocCheckOutTime,isnull(td.dcAlpha33,'') CheckInMode,isnull(td.dcAlpha34,'') CheckOutMode   " + strCcColumns.ToString() + " from Inv_DocDetails id with(nolock),COM_DocCCData cc with(nolock) ,COM_DocTextData td with(nolock)  where id.invdocdetailsid=cc.invdocdetailsid and id.invdocdetailsid=td.invdocdetailsid and id.costcenterid=" + ccID + " and ID.DocID=" + Convert.ToInt32(dsUnposted.Tables[0].Rows[0]["DocID"].ToString()) + "";
                    dsUnposteddata = new ReportLayout().GetDataSet(strUnPostedData);
                }
                else
                {

                    strUnPostedData = "";
                    // Fallback lookup on the check-out date (dcAlpha3) instead of check-in, so a
                    // document whose check-out falls on this date is also found.
                    strUnPostedData = "Select distinct DocNumber,isnull(DocPrefix,'') DocPrefix,guid,DocID,VoucherNo,id.invdocdetailsid DocDetailsID,isnull(td.dcAlpha1,'') CheckInDate,isnull(td.dcAlpha2,'') CheckInTime,isnull(td.dcAlpha3,'') CheckOutDate,isnull(td.dcAlpha4,'') CheckOutTime,isnull(td.dcAlpha5,'') TotalTime,isnull(td.dcAlpha6,'') InLongitude,\r\n                        isnull(td.dcAlpha7,'') InLatitude,isnull(td.dcAlpha8,'') InSourceType,isnull(td.dcAlpha9,'') InDeviceUnID,isnull(td.dcAlpha10,'') InAddress1,isnull(td.dcAlpha11,'') InAddress2,isnull(td.dcAlpha12,'') InCity,isnull(td.dcAlpha13,'') InState,isnull(td.dcAlpha14,'') InCountry,\r\n                        isnull(td.dcAlpha15,'') InPINCODE \r\n                        ,isnull(td.dcAlpha16,'') OutLongitude,\r\n                        isnull(td.dcAlpha17,'') OutLatitude,isnull(td.dcAlpha18,'') OutSourceType,isnull(td.dcAlpha19,'') OutDeviceUnID,isnull(td.dcAlpha20,'') OutAddress1,isnull(td.dcAlpha21,'') OutAddress2,isnull(td.dcAlpha22,'') OutCity,isnull(td.dcAlpha23,'') OutState,isnull(td.dcAlpha24,'') OutCountry,\r\n                        isnull(td.dcAlpha25,'') OutPINCODE,isnull(td.dcAlpha28,'') LocCheckInDate,isnull(td.dcAlpha29,'') LocCheckInTime,isnull(td.dcAlpha30,'') LocCheckOutDate,isnull(td.dcAlpha31,'') LocCheckOutTime,isnull(td.dcAlpha33,'') CheckInMode,isnull(td.dcAlpha34,'') CheckOutMode   " + strCcColumns.ToString() + " from Inv_DocDetails id with(nolock),COM_DocCCData cc with(nolock) ,COM_DocTextData td with(nolock)  where id.invdocdetailsid=cc.invdocdetailsid and id.invdocdetailsid=td.invdocdetailsid and id.costcenterid=" + ccID + " and cc.dcccnid51=" + EmpCode + " and LEN(td.dcAlpha3)=11  and isdate(td.dcAlpha3)=1 and convert(datetime,td.dcAlpha3)='" + dtCheckInDate.ToString("dd/MMM/yyyy") + "'";
                    dsUnposted = new ReportLayout().GetDataSet(strUnPostedData);
                    if (dsUnposted != null && dsUnposted.Tables.Count > 0 && dsUnposted.Tables[0].Rows.Count > 0)
                    {
                        IsUnpstedData = true;
                        strUnPostedData = "";
                        strUnPostedData = "Select distinct DocNumber,isnull(DocPrefix,'') DocPrefix,guid,DocID,VoucherNo,id.invdocdetailsid DocDetailsID,isnull(td.dcAlpha1,'') CheckInDate,isnull(td.dcAlpha2,'') CheckInTime,isnull(td.dcAlpha3,'') CheckOutDate,isnull(td.dcAlpha4,'') CheckOutTime,isnull(td.dcAlpha5,'') TotalTime,isnull(td.dcAlpha6,'') InLongitude,\r\n                        isnull(td.dcAlpha7,'') InLatitude,isnull(td.dcAlpha8,'') InSourceType,isnull(td.dcAlpha9,'') InDeviceUnID,isnull(td.dcAlpha10,'') InAddress1,isnull(td.dcAlpha11,'') InAddress2,isnull(td.dcAlpha12,'') InCity,isnull(td.dcAlpha13,'') InState,isnull(td.dcAlpha14,'') InCountry,\r\n                        isnull(td.dcAlpha15,'') InPINCODE \r\n                        ,isnull(td.dcAlpha16,'') OutLongitude,\r\n                        isnull(td.dcAlpha17,'') OutLatitude,isnull(td.dcAlpha18,'') OutSourceType,isnull(td.dcAlpha19,'') OutDeviceUnID,isnull(td.dcAlpha20,'') OutAddress1,isnull(td.dcAlpha21,'') OutAddress2,isnull(td.dcAlpha22,'') OutCity,isnull(td.dcAlpha23,'') OutState,isnull(td.dcAlpha24,'') OutCountry,\r\n                        isnull(td.dcAlpha25,'') OutPINCODE,isnull(td.dcAlpha28,'') LocCheckInDate,isnull(td.dcAlpha29,'') LocCheckInTime,isnull(td.dcAlpha30,'') LocCheckOutDate,isnull(td.dcAlpha31,'') LocCheckOutTime,isnull(td.dcAlpha33,'') CheckInMode,isnull(td.dcAlpha34,'') CheckOutMode   " + strCcColumns.ToString() + " from Inv_DocDetails id with(nolock),COM_DocCCData cc with(nolock) ,COM_DocTextData td with(nolock)  where id.invdocdetailsid=cc.invdocdetailsid and id.invdocdetailsid=td.invdocdetailsid and id.costcenterid=" + ccID + " and ID.DocID=" + Convert.ToInt32(dsUnposted.Tables[0].Rows[0]["DocID"].ToString()) + "";
                        dsUnposteddata = new ReportLayout().GetDataSet(strUnPostedData);
                    }
                    else
                    {
                        IsUnpstedData = false;
                    }

                }

                // Edit path. The document number, prefix, guid, DocID and voucher number are taken
                // from the first returned row and replace any values the request supplied.
                // _msgtype -1 marks that this path ran.
                if (IsUnpstedData && dsUnposteddata != null && dsUnposteddata.Tables.Count > 0 && dsUnposteddata.Tables[0].Rows.Count > 0)
                {
                    _msgtype = -1;
                    ctext = Convert.ToString(dsUnposteddata.Tables[0].Rows[0]["DocNumber"].ToString());
                    // The prefix is set only when non-empty; otherwise cDocumentName keeps its
                    // initial empty value.
                    if (Convert.ToString(dsUnposteddata.Tables[0].Rows[0]["DocPrefix"].ToString()) != "")
                    {
                        cDocumentName = dsUnposteddata.Tables[0].Rows[0]["DocPrefix"].ToString();
                    }
                    guid = Convert.ToString(dsUnposteddata.Tables[0].Rows[0]["guid"].ToString());
                    DDocID = Convert.ToInt32(dsUnposteddata.Tables[0].Rows[0]["DocID"].ToString());
                    DVoucherNo = Convert.ToString(dsUnposteddata.Tables[0].Rows[0]["VoucherNo"].ToString());
                    for (int j = 0; j < dsUnposteddata.Tables[0].Rows.Count; j++)
                    {
                        // Copies each stored line into retdata. The query's InDeviceUnID and
                        // OutDeviceUnID fill the InDeviceID and OutDeviceID columns.
                        dr = retdata.NewRow();
                        dr["DocDetailsID"] = Convert.ToInt32(dsUnposteddata.Tables[0].Rows[j]["DocDetailsID"].ToString());
                        dr["CheckInDate"] = dsUnposteddata.Tables[0].Rows[j]["CheckInDate"].ToString();
                        dr["CheckInTime"] = dsUnposteddata.Tables[0].Rows[j]["CheckInTime"].ToString();
                        dr["CheckOutDate"] = dsUnposteddata.Tables[0].Rows[j]["CheckOutDate"].ToString();
                        dr["CheckOutTime"] = dsUnposteddata.Tables[0].Rows[j]["CheckOutTime"].ToString();
                        dr["TotalTime"] = dsUnposteddata.Tables[0].Rows[j]["TotalTime"].ToString();

                        dr["InLongitude"] = dsUnposteddata.Tables[0].Rows[j]["InLongitude"].ToString();
                        dr["InLatitude"] = dsUnposteddata.Tables[0].Rows[j]["InLatitude"].ToString();
                        dr["InSourceType"] = dsUnposteddata.Tables[0].Rows[j]["InSourceType"].ToString();
                        dr["InDeviceID"] = dsUnposteddata.Tables[0].Rows[j]["InDeviceUnID"].ToString();
                        dr["InAddress1"] = dsUnposteddata.Tables[0].Rows[j]["InAddress1"].ToString();
                        dr["InAddress2"] = dsUnposteddata.Tables[0].Rows[j]["InAddress2"].ToString();
                        dr["InCity"] = dsUnposteddata.Tables[0].Rows[j]["InCity"].ToString();
                        dr["InState"] = dsUnposteddata.Tables[0].Rows[j]["InState"].ToString();
                        dr["InCountry"] = dsUnposteddata.Tables[0].Rows[j]["InCountry"].ToString();
                        dr["InPINCODE"] = dsUnposteddata.Tables[0].Rows[j]["InPINCODE"].ToString();


                        dr["OutLongitude"] = dsUnposteddata.Tables[0].Rows[j]["OutLongitude"].ToString();
                        dr["OutLatitude"] = dsUnposteddata.Tables[0].Rows[j]["OutLatitude"].ToString();
                        dr["OutSourceType"] = dsUnposteddata.Tables[0].Rows[j]["OutSourceType"].ToString();
                        dr["OutDeviceID"] = dsUnposteddata.Tables[0].Rows[j]["OutDeviceUnID"].ToString();
                        dr["OutAddress1"] = dsUnposteddata.Tables[0].Rows[j]["OutAddress1"].ToString();
                        dr["OutAddress2"] = dsUnposteddata.Tables[0].Rows[j]["OutAddress2"].ToString();
                        dr["OutCity"] = dsUnposteddata.Tables[0].Rows[j]["OutCity"].ToString();
                        dr["OutState"] = dsUnposteddata.Tables[0].Rows[j]["OutState"].ToString();
                        dr["OutCountry"] = dsUnposteddata.Tables[0].Rows[j]["OutCountry"].ToString();
                        dr["OutPINCODE"] = dsUnposteddata.Tables[0].Rows[j]["OutPINCODE"].ToString();

                        dr["LocCheckInDate"] = dsUnposteddata.Tables[0].Rows[j]["LocCheckInDate"].ToString();
                        dr["LocCheckInTime"] = dsUnposteddata.Tables[0].Rows[j]["LocCheckInTime"].ToString();
                        dr["LocCheckOutDate"] = dsUnposteddata.Tables[0].Rows[j]["LocCheckOutDate"].ToString();
                        dr["LocCheckOutTime"] = dsUnposteddata.Tables[0].Rows[j]["LocCheckOutTime"].ToString();
                        dr["CheckInMode"] = dsUnposteddata.Tables[0].Rows[j]["CheckInMode"].ToString();
                        dr["CheckOutMode"] = dsUnposteddata.Tables[0].Rows[j]["CheckOutMode"].ToString();
                        if (strCcColumns.ToString() != "")
                        {
                            // Splitting ",a,b" yields an empty first element, which the check
                            // below skips. Each remaining name reads its value from the stored row
                            // into the matching int "_Key" column.
                            string[] s = strCcColumns.Split(',');
                            foreach (string sValue in s)
                            {
                                if (sValue != "")
                                {
                                    dr[sValue + "_Key"] = dsUnposteddata.Tables[0].Rows[j][sValue].ToString();
                                }
                            }
                        }
                        retdata.Rows.Add(dr);
                    }
                    // Builds "name=value," pairs from the first incoming line for every dimension
                    // it carries. For example, ",dcCCNID2,dcCCNID1" with only dcCCNID2_Key = "15"
                    // present gives "dcCCNID2=15,", trailing comma included.
                    string CostCentercolumns = "";
                    if (strCcColumns.ToString() != "")
                    {
                        string[] s = strCcColumns.Split(',');
                        foreach (string sValue in s)
                        {
                            if (sValue != "" && dynmastData[0].ContainsKey(sValue + "_Key"))
                            {
                                CostCentercolumns = CostCentercolumns + sValue.ToString() + "=" + dynmastData[0][sValue + "_Key"].ToString() + ",";
                            }

                        }
                    }
                    // Bundle of values handed to EditFieldService together with retdata; the keys
                    // are fixed strings that must stay as written.
                    _Data.Add("DeviceID", DeviceID);
                    _Data.Add("CostCenterCols", strCcColumns);
                    _Data.Add("LineCCdata", CostCentercolumns);
                    _Data.Add("CCID", ccID);
                    _Data.Add("DocID", DDocID);
                    _Data.Add("DocPrefix", Convert.ToString(cDocumentName));
                    // DocNumber is parsed as an int; a non-numeric stored number throws
                    // FormatException, which nothing in this method catches.
                    _Data.Add("DocNo", Convert.ToInt32(ctext));
                    _Data.Add("DocDate", Convert.ToDateTime(_StaticData["DocDate"]));
                    _Data.Add("ProductID", Convert.ToInt32(dynmastData[0]["ProductID_Key"].ToString()));
                    // When the incoming line has no credit account, the debit account is used for
                    // both sides.
                    if (dynmastData[0].ContainsKey("CreditAccount_Key"))
                    {
                        _Data.Add("CreditAccount", Convert.ToInt32(dynmastData[0]["CreditAccount_Key"].ToString()));
                    }
                    else
                    {
                        _Data.Add("CreditAccount", Convert.ToInt32(dynmastData[0]["DebitAccount_Key"].ToString()));
                    }
                    _Data.Add("DebitAccount", Convert.ToInt32(dynmastData[0]["DebitAccount_Key"].ToString()));


                    // Only the fields of the side being recorded are passed on: "In" sends the
                    // check-in date, time, location and mode fields, and "Out" sends the check-out
                    // set. Any other ChkType sends neither. Each key read must exist in the first
                    // line, or the indexer throws.
                    if (ChkType == "In")
                    {
                        _Data.Add("dcAlpha1", dynmastData[0]["dcAlpha1"].ToString());
                        _Data.Add("dcAlpha2", dynmastData[0]["dcAlpha2"].ToString());
                        _Data.Add("dcAlpha7", dynmastData[0]["dcAlpha7"].ToString());
                        _Data.Add("dcAlpha6", dynmastData[0]["dcAlpha6"].ToString());
                        _Data.Add("dcAlpha8", dynmastData[0]["dcAlpha8"].ToString());
                        _Data.Add("dcAlpha10", dynmastData[0]["dcAlpha10"].ToString());
                        _Data.Add("dcAlpha11", dynmastData[0]["dcAlpha11"].ToString());
                        _Data.Add("dcAlpha12", dynmastData[0]["dcAlpha12"].ToString());
                        _Data.Add("dcAlpha13", dynmastData[0]["dcAlpha13"].ToString());
                        _Data.Add("dcAlpha14", dynmastData[0]["dcAlpha14"].ToString());
                        _Data.Add("dcAlpha15", dynmastData[0]["dcAlpha15"].ToString());
                        _Data.Add("dcAlpha28", dynmastData[0]["dcAlpha28"].ToString());
                        _Data.Add("dcAlpha29", dynmastData[0]["dcAlpha29"].ToString());
                        _Data.Add("dcAlpha33", dynmastData[0]["dcAlpha33"].ToString());
                    }
                    else if (ChkType == "Out")
                    {
                        _Data.Add("dcAlpha3", dynmastData[0]["dcAlpha3"].ToString());
                        _Data.Add("dcAlpha4", dynmastData[0]["dcAlpha4"].ToString());
                        _Data.Add("dcAlpha16", dynmastData[0]["dcAlpha16"].ToString());
                        _Data.Add("dcAlpha17", dynmastData[0]["dcAlpha17"].ToString());
                        _Data.Add("dcAlpha18", dynmastData[0]["dcAlpha18"].ToString());
                        _Data.Add("dcAlpha19", dynmastData[0]["dcAlpha19"].ToString());
                        _Data.Add("dcAlpha20", dynmastData[0]["dcAlpha20"].ToString());
                        _Data.Add("dcAlpha21", dynmastData[0]["dcAlpha21"].ToString());
                        _Data.Add("dcAlpha22", dynmastData[0]["dcAlpha22"].ToString());
                        _Data.Add("dcAlpha23", dynmastData[0]["dcAlpha23"].ToString());
                        _Data.Add("dcAlpha24", dynmastData[0]["dcAlpha24"].ToString());
                        _Data.Add("dcAlpha25", dynmastData[0]["dcAlpha25"].ToString());
                        _Data.Add("dcAlpha30", dynmastData[0]["dcAlpha30"].ToString());
                        _Data.Add("dcAlpha31", dynmastData[0]["dcAlpha31"].ToString());
                        _Data.Add("dcAlpha34", dynmastData[0]["dcAlpha34"].ToString());
                    }
                    _Data.Add("UserID", SessionManager.UserID);
                    _Data.Add("ChkType", ChkType);
                    _Data.Add("LineNarration", dynmastData[0]["LineNarration"].ToString());



                    // The result text is kept for the response; a value of "Error on Save" makes
                    // the reported type "-1" below.
                    retmsg = EditFieldService(retdata, _Data);
                }
            }
            // The new-document path runs only when the edit path did not run and no document ID
            // came in with the request. A request DocID with no edit produces the else branch
            // instead, with an empty message.
            if (_msgtype == 0 && DDocID == 0)
            {
                //-- Set session manager variables and POPULATE global dropdowns
                FillSessionMangerPreferences();
                GetSessionManger(SessionManager.UserID, SessionManager.RoleID, SessionManager.LanguageID, SessionManager.CompanyIndex);

                // Created with the normalized ccID. GenratePrefix is set so a prefix is generated
                // for the new document on save.
                AddEditDocumentViewModel = new AddEditDocumentViewModel(ccID, "", MainTransaction);
                AddEditDocumentViewModel.ScreenObject.CCguid = ccguid;
                AddEditDocumentViewModel.GenratePrefix = true;
                // Both grid type maps must contain "id" as Int64 before the remaining columns are
                // registered from their DataTable types.
                if (!AddEditDocumentViewModel.ScreenObject.GridColumnType.ContainsKey("id"))
                {
                    AddEditDocumentViewModel.ScreenObject.GridColumnType.Add("id", "Int64");
                }
                if (!AddEditDocumentViewModel.ScreenObject.footerGridColumnType.ContainsKey("id"))
                {
                    AddEditDocumentViewModel.ScreenObject.footerGridColumnType.Add("id", "Int64");
                }
                // The "Action" key is read unconditionally, so it must be present in the user
                // JSON; "BillWise" adds a BillWise entry to the fields ignored on save.
                if (_usrdata["Action"] == "BillWise")
                {
                    AddEditDocumentViewModel.IgnoreOnSave.Add("BillWise", "");
                }

                // Registers each grid column's .NET type name, such as "Double", "Int64", "String"
                // or "DateTime". The value copy at the end switches on exactly these names, so
                // columns of other types are not filled from the line items.
                for (int i = 0; i < AddEditDocumentViewModel.ScreenObject.GridData.Columns.Count; i++)
                {

                    if (!AddEditDocumentViewModel.ScreenObject.GridColumnType.ContainsKey(AddEditDocumentViewModel.ScreenObject.GridData.Columns[i].ColumnName))
                    {
                        AddEditDocumentViewModel.ScreenObject.GridColumnType.Add(AddEditDocumentViewModel.ScreenObject.GridData.Columns[i].ColumnName, AddEditDocumentViewModel.ScreenObject.GridData.Columns[i].DataType.Name);
                    }
                }
                for (int i = 0; i < AddEditDocumentViewModel.ScreenObject.FooterGridData.Columns.Count; i++)
                {

                    if (!AddEditDocumentViewModel.ScreenObject.footerGridColumnType.ContainsKey(AddEditDocumentViewModel.ScreenObject.FooterGridData.Columns[i].ColumnName))
                    {
                        AddEditDocumentViewModel.ScreenObject.footerGridColumnType.Add(AddEditDocumentViewModel.ScreenObject.FooterGridData.Columns[i].ColumnName, AddEditDocumentViewModel.ScreenObject.FooterGridData.Columns[i].DataType.Name);
                    }
                }
                // Header and custom-tab fields are filled from two JSON maps: static fields for
                // the header and header fields for custom tabs. For cost centers other than 40090
                // most lookups use DBColumnName as the key; the 40090 branch below uses
                // DBColumnID.
                if (ccID != 40090)
                {
                    for (int i = 0; i < AddEditDocumentViewModel.ScreenObject.HeaderFields.Count; i++)
                    {
                        if (AddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactVoucherDateData)
                        {
                            PactVoucherDateData pdate = (PactVoucherDateData)AddEditDocumentViewModel.ScreenObject.HeaderFields[i];
                            // Only visible fields with a matching key are set. The voucher date
                            // also sets the view model's DocumentDate used for the document
                            // itself.
                            if (pdate.Visible && _StaticData.ContainsKey(pdate.DBColumnName.ToString()))
                            {
                                pdate.Date = Convert.ToDateTime(_StaticData[pdate.DBColumnName.ToString()]);
                                AddEditDocumentViewModel.DocumentDate = Convert.ToDateTime(_StaticData[pdate.DBColumnName.ToString()]);
                            }
                        }
                        else if (AddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactExtraFieldDateData)
                        {
                            PactExtraFieldDateData pdate = (PactExtraFieldDateData)AddEditDocumentViewModel.ScreenObject.HeaderFields[i];
                            if (pdate.Visible && _StaticData.ContainsKey(pdate.DBColumnName.ToString()))
                            {
                                if (Convert.ToDateTime(_StaticData[pdate.DBColumnName.ToString()]).ToString() != "01/01/1900")
                                {
                                    pdate.Date = Convert.ToDateTime(_StaticData[pdate.DBColumnName.ToString()]);
                                }
                            }
                        }
                        else if (AddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactListBoxData)
                        {
                            PactListBoxData plist = (PactListBoxData)AddEditDocumentViewModel.ScreenObject.HeaderFields[i];

                            // Empty strings are skipped for list boxes; any other value must parse
                            // as Int64 or Convert throws.
                            if (plist.Visible && _StaticData.ContainsKey(plist.DBColumnName.ToString()) && !string.IsNullOrEmpty(_StaticData[plist.DBColumnName.ToString()]))
                            {
                                plist.SelectedValue = Convert.ToInt64(_StaticData[plist.DBColumnName.ToString()]);
                            }
                        }
                        else if (AddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactCodeNameListBoxData)
                        {
                            PactCodeNameListBoxData plist = (PactCodeNameListBoxData)AddEditDocumentViewModel.ScreenObject.HeaderFields[i];

                            if (plist.Visible && _StaticData.ContainsKey(plist.DBColumnName.ToString()) && !string.IsNullOrEmpty(_StaticData[plist.DBColumnName.ToString()]))
                            {
                                plist.SelectedValue = Convert.ToInt64(_StaticData[plist.DBColumnName.ToString()]);
                            }
                        }
                        else if (AddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactTextBoxData)
                        {
                            PactTextBoxData ptext = (PactTextBoxData)AddEditDocumentViewModel.ScreenObject.HeaderFields[i];

                            if (ptext.Visible)
                            {
                                // Text boxes are matched by DBColumnID even in this branch, unlike
                                // the other header field types.
                                if (_StaticData.ContainsKey(ptext.DBColumnID.ToString()))
                                {
                                    ptext.Text = _StaticData[ptext.DBColumnID.ToString()];
                                }
                            }
                        }
                        else if (AddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactCurrencyData)
                        {
                            PactCurrencyData ptext = (PactCurrencyData)AddEditDocumentViewModel.ScreenObject.HeaderFields[i];

                            if (ptext.Visible && _StaticData.ContainsKey(ptext.DBColumnName.ToString()))
                            {
                                ptext.Currency.SelectedValue = _StaticData[ptext.DBColumnName.ToString()];
                                // A visible currency field with a matching key also requires an
                                // "ExchangeRate" entry in the static data.
                                ptext.ExchangeRate.Text = _StaticData["ExchangeRate"];
                            }
                        }
                        else if (AddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactComboTextData)
                        {
                            // For 40089 an already selected prefix is kept. The "<column>txt" key
                            // is read only when the combo has no selection, because the
                            // conditional evaluates just one side.
                            if (ccID == 40089)
                            {
                                PactComboTextData ptext = (PactComboTextData)AddEditDocumentViewModel.ScreenObject.HeaderFields[i];

                                if (ptext.Visible && _StaticData.ContainsKey(ptext.DBColumnName.ToString()))
                                {
                                    ptext.TextBox.Text = ptext.TextBox.Text;
                                }
                                AddEditDocumentViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue = AddEditDocumentViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue != null ? AddEditDocumentViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue.ToString() : _StaticData[ptext.DBColumnName.ToString() + "txt"];
                            }
                            else
                            {
                                PactComboTextData ptext = (PactComboTextData)AddEditDocumentViewModel.ScreenObject.HeaderFields[i];

                                if (ptext.Visible && _StaticData.ContainsKey(ptext.DBColumnName.ToString()))
                                {
                                    ptext.TextBox.Text = _StaticData[ptext.DBColumnName.ToString()];
                                }

                                // For the other cost centers the prefix is always taken from
                                // "<column>txt", so that key must exist whenever a combo-text
                                // field is present, visible or not.
                                AddEditDocumentViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue = _StaticData[ptext.DBColumnName.ToString() + "txt"];
                            }
                        }
                    }

                    // Custom-tab fields on every page are filled the same way, but from the
                    // header-field JSON.
                    for (int j = 0; j < AddEditDocumentViewModel.ScreenObject.CustomTab.Pages.Count; j++)
                    {
                        for (int k = 0; k < AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields.Count; k++)
                        {
                            if (AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k] is PactTextBoxData)
                            {
                                PactTextBoxData ptext = (PactTextBoxData)AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k];

                                if (ptext.Visible && _HeaderData.ContainsKey(ptext.DBColumnName.ToString()))
                                {
                                    ptext.Text = _HeaderData[ptext.DBColumnName.ToString()];
                                }
                            }
                            else if (AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k] is PactListBoxData)
                            {
                                PactListBoxData plist = (PactListBoxData)AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k];

                                if (plist.Visible && _HeaderData.ContainsKey(plist.DBColumnName.ToString()) && !string.IsNullOrEmpty(_HeaderData[plist.DBColumnName.ToString()]))
                                {
                                    plist.SelectedValue = Convert.ToInt64(_HeaderData[plist.DBColumnName.ToString()]);
                                }
                            }
                            else if (AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k] is PactCodeNameListBoxData)
                            {
                                PactCodeNameListBoxData plist = (PactCodeNameListBoxData)AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k];

                                if (plist.Visible && _HeaderData.ContainsKey(plist.DBColumnName.ToString()) && !string.IsNullOrEmpty(_HeaderData[plist.DBColumnName.ToString()]))
                                {
                                    plist.SelectedValue = Convert.ToInt64(_HeaderData[plist.DBColumnName.ToString()]);
                                }
                            }
                            else if (AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k] is PactExtraFieldDateData)
                            {
                                PactExtraFieldDateData pdate = (PactExtraFieldDateData)AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k];

                                if (pdate.Visible && _HeaderData.ContainsKey(pdate.DBColumnName.ToString()))
                                {
                                    pdate.Date = Convert.ToDateTime(_HeaderData[pdate.DBColumnName.ToString()]);
                                }
                            }
                            else if (AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k] is PactSelectionBoxData)
                            {
                                PactSelectionBoxData ptext = (PactSelectionBoxData)AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k];

                                if (ptext.Visible && _HeaderData.ContainsKey(ptext.DBColumnName.ToString()))
                                {
                                    ptext.Text = _HeaderData[ptext.DBColumnName.ToString()];
                                }
                            }
                            else if (AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k] is PactDateTimeData)
                            {
                                PactDateTimeData pPdate = (PactDateTimeData)AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k];

                                // Time-only pickers get the incoming time on a fixed 1/1/1900
                                // date: "09:30" becomes 1/1/1900 09:30. The continue then skips
                                // the plain date assignment below, which would fail on a time-only
                                // value.
                                if (pPdate.ShowTimePicker && pPdate.Visible)
                                {
                                    if (_HeaderData.ContainsKey(pPdate.DBColumnID.ToString()))
                                    {
                                        pPdate.Date = Convert.ToDateTime("1/1/1900" + " " + _HeaderData[pPdate.DBColumnID.ToString()]);
                                        continue;
                                    }
                                } 
                                if (pPdate.Visible)
                                {
                                    if (_HeaderData.ContainsKey(pPdate.DBColumnID.ToString()))
                                    {
                                        pPdate.Date = Convert.ToDateTime(_HeaderData[pPdate.DBColumnID.ToString()]);
                                    }

                                }
                            }
                            else if (AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k] is PactComboBoxData)
                            {
                                PactComboBoxData plist = (PactComboBoxData)AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k];

                                if (plist.Visible)
                                {
                                    if (_HeaderData.ContainsKey(plist.DBColumnName.ToString()))
                                    {
                                        plist.SelectedValue = _HeaderData[plist.DBColumnName.ToString()];
                                    }
                                }
                            }

                        }
                    }
                }
                else
                {

                    // The 40090 branch keys every header field by DBColumnID, except the currency
                    // field, which still uses DBColumnName.
                    for (int i = 0; i < AddEditDocumentViewModel.ScreenObject.HeaderFields.Count; i++)
                    {
                        if (AddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactVoucherDateData)
                        {
                            PactVoucherDateData pdate = (PactVoucherDateData)AddEditDocumentViewModel.ScreenObject.HeaderFields[i];
                            if (pdate.Visible)
                            {
                                if (_StaticData.ContainsKey(pdate.DBColumnID.ToString()))
                                {
                                    pdate.Date = Convert.ToDateTime(_StaticData[pdate.DBColumnID.ToString()]);
                                    AddEditDocumentViewModel.DocumentDate = Convert.ToDateTime(_StaticData[pdate.DBColumnID.ToString()]);
                                }
                            }
                        }
                        else if (AddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactExtraFieldDateData)
                        {
                            PactExtraFieldDateData pdate = (PactExtraFieldDateData)AddEditDocumentViewModel.ScreenObject.HeaderFields[i];
                            if (pdate.Visible)
                            {
                                if (_StaticData.ContainsKey(pdate.DBColumnID.ToString()))
                                {
                                    if (Convert.ToDateTime(_StaticData[pdate.DBColumnID.ToString()]).ToString() != "01/01/1900")
                                    {
                                        pdate.Date = Convert.ToDateTime(_StaticData[pdate.DBColumnID.ToString()]);
                                    }
                                }
                            }
                        }
                        else if (AddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactListBoxData)
                        {
                            PactListBoxData plist = (PactListBoxData)AddEditDocumentViewModel.ScreenObject.HeaderFields[i];

                            if (plist.Visible)
                            {
                                if (_StaticData.ContainsKey(plist.DBColumnID.ToString()))
                                {
                                    if (!string.IsNullOrEmpty(_StaticData[plist.DBColumnID.ToString()]))
                                    {
                                        plist.SelectedValue = Convert.ToInt64(_StaticData[plist.DBColumnID.ToString()]);
                                    }
                                }
                            }
                        }
                        else if (AddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactCodeNameListBoxData)
                        {
                            PactCodeNameListBoxData plist = (PactCodeNameListBoxData)AddEditDocumentViewModel.ScreenObject.HeaderFields[i];

                            if (plist.Visible)
                            {
                                if (_StaticData.ContainsKey(plist.DBColumnID.ToString()))
                                {
                                    if (!string.IsNullOrEmpty(_StaticData[plist.DBColumnID.ToString()]))
                                    {
                                        plist.SelectedValue = Convert.ToInt64(_StaticData[plist.DBColumnID.ToString()]);
                                    }
                                }
                            }
                        }
                        else if (AddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactTextBoxData)
                        {
                            PactTextBoxData ptext = (PactTextBoxData)AddEditDocumentViewModel.ScreenObject.HeaderFields[i];

                            if (ptext.Visible)
                            {
                                if (_StaticData.ContainsKey(ptext.DBColumnID.ToString()))
                                {
                                    ptext.Text = _StaticData[ptext.DBColumnID.ToString()];
                                }
                            }
                        }
                        else if (AddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactCurrencyData)
                        {
                            PactCurrencyData ptext = (PactCurrencyData)AddEditDocumentViewModel.ScreenObject.HeaderFields[i];

                            if (ptext.Visible && _StaticData.ContainsKey(ptext.DBColumnName.ToString()))
                            {
                                ptext.Currency.SelectedValue = _StaticData[ptext.DBColumnName.ToString()];
                                ptext.ExchangeRate.Text = _StaticData["ExchangeRate"];
                            }
                        }
                        else if (AddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactComboTextData)
                        {
                            PactComboTextData ptext = (PactComboTextData)AddEditDocumentViewModel.ScreenObject.HeaderFields[i];

                            if (ptext.Visible)
                            {
                                if (_StaticData.ContainsKey(ptext.DBColumnID.ToString()))
                                {
                                    ptext.TextBox.Text = _StaticData[ptext.DBColumnID.ToString()];
                                }
                            }
                            // The "<column>txt" prefix key is read for every combo-text field,
                            // outside the visibility check, so it must be present in the static
                            // data.
                            AddEditDocumentViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue = _StaticData[ptext.DBColumnID.ToString() + "txt"];
                        }
                    }
                    for (int j = 0; j < AddEditDocumentViewModel.ScreenObject.CustomTab.Pages.Count; j++)
                    {
                        for (int k = 0; k < AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields.Count; k++)
                        {
                            if (AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k] is PactTextBoxData)
                            {
                                PactTextBoxData ptext = (PactTextBoxData)AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k];

                                if (ptext.Visible)
                                {
                                    if (_HeaderData.ContainsKey(ptext.DBColumnID.ToString()))
                                    {
                                        ptext.Text = _HeaderData[ptext.DBColumnID.ToString()];
                                    }
                                }
                            }
                            else if (AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k] is PactListBoxData)
                            {
                                PactListBoxData plist = (PactListBoxData)AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k];

                                if (plist.Visible)
                                {
                                    if (_HeaderData.ContainsKey(plist.DBColumnID.ToString()))
                                    {
                                        if (!string.IsNullOrEmpty(_HeaderData[plist.DBColumnID.ToString()]))
                                        {
                                            plist.SelectedValue = Convert.ToInt64(_HeaderData[plist.DBColumnID.ToString()]);
                                        }
                                    }
                                }
                            }
                            else if (AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k] is PactCodeNameListBoxData)
                            {
                                PactCodeNameListBoxData plist = (PactCodeNameListBoxData)AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k];

                                if (plist.Visible && _HeaderData.ContainsKey(plist.DBColumnID.ToString()) && !string.IsNullOrEmpty(_HeaderData[plist.DBColumnID.ToString()]))
                                {
                                    plist.SelectedValue = Convert.ToInt64(_HeaderData[plist.DBColumnID.ToString()]);
                                }
                            }
                            else if (AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k] is PactExtraFieldDateData)
                            {
                                PactExtraFieldDateData pdate = (PactExtraFieldDateData)AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k];

                                if (pdate.Visible)
                                {
                                    if (_HeaderData.ContainsKey(pdate.DBColumnID.ToString()))
                                    {
                                        pdate.Date = Convert.ToDateTime(_HeaderData[pdate.DBColumnID.ToString()]);
                                    }
                                }
                            }
                            else if (AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k] is PactSelectionBoxData)
                            {
                                PactSelectionBoxData ptext = (PactSelectionBoxData)AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k];

                                if (ptext.Visible)
                                {
                                    if (_HeaderData.ContainsKey(ptext.DBColumnID.ToString()))
                                    {
                                        ptext.Text = _HeaderData[ptext.DBColumnID.ToString()];
                                    }
                                }
                            }
                            else if (AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k] is PactDateTimeData)
                            {
                                PactDateTimeData pPdate = (PactDateTimeData)AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k];

                                if (pPdate.Visible)
                                {
                                    if (_HeaderData.ContainsKey(pPdate.DBColumnID.ToString()))
                                    {
                                        // In this branch date-time fields receive the raw text
                                        // instead of a parsed Date.
                                        pPdate.Text = _HeaderData[pPdate.DBColumnID.ToString()];
                                    }
                                }
                            }
                            else if (AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k] is PactComboBoxData)
                            {
                                PactComboBoxData plist = (PactComboBoxData)AddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[k];

                                if (plist.Visible)
                                {
                                    if (_HeaderData.ContainsKey(plist.DBColumnID.ToString()))
                                    {
                                        plist.SelectedValue = _HeaderData[plist.DBColumnID.ToString()];
                                    }
                                }
                            }

                        }
                    }
                }

                // Pads the grid with blank rows until it has as many rows as there are incoming
                // lines. For example, with 1 grid row and 3 lines, two rows are added with
                // DocSeqNo 2 and 3, because the count grows as each row is added, and with
                // DocDetailsID 0 marking new lines.
                if (Convert.ToInt32(AddEditDocumentViewModel.ScreenObject.GridData.Rows.Count) < Convert.ToInt32(dynmastData.Count))
                {
                    var differencecount = Convert.ToInt32(dynmastData.Count) - Convert.ToInt32(AddEditDocumentViewModel.ScreenObject.GridData.Rows.Count);

                    for (int i = 0; i < (differencecount); i++)
                    {
                        DataRow newrow = AddEditDocumentViewModel.ScreenObject.GridData.NewRow();
                        newrow["DocSeqNo"] = AddEditDocumentViewModel.ScreenObject.GridData.Rows.Count + 1;
                        newrow["DocDetailsID"] = 0;
                        AddEditDocumentViewModel.ScreenObject.GridData.Rows.Add(newrow);
                    }

                }
                if (DDocID > 0)
                {
                    AddEditDocumentViewModel.ScreenObject.UpdateSequence();
                }

                // Grid row i receives incoming line i. Only columns present in both the line and
                // the type map are written. An empty string becomes 0 for Double and Int64, leaves
                // DateTime cells untouched, and stays empty for String.
                for (int i = 0; i < dynmastData.Count; i++)
                {
                    for (int j = 0; j < AddEditDocumentViewModel.ScreenObject.GridData.Columns.Count; j++)
                    {
                        if (dynmastData[i].ContainsKey(AddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()) && AddEditDocumentViewModel.ScreenObject.GridData.Columns.Contains(AddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName))
                        {
                            if (AddEditDocumentViewModel.ScreenObject.GridColumnType.ContainsKey(AddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName))
                            {
                                switch (AddEditDocumentViewModel.ScreenObject.GridColumnType[AddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()])
                                {
                                    case "Double":
                                        AddEditDocumentViewModel.ScreenObject.GridData.Rows[i][AddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName] = dynmastData[i][AddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName] == "" ? 0 : Convert.ToDouble(dynmastData[i][AddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName]);
                                        break;
                                    case "DateTime":
                                        if (dynmastData[i][AddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()] != "")
                                        {
                                            AddEditDocumentViewModel.ScreenObject.GridData.Rows[i][AddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName] = Convert.ToDateTime(dynmastData[i][AddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()]);
                                        }
                                        break;
                                    case "Int64":
                                        AddEditDocumentViewModel.ScreenObject.GridData.Rows[i][AddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName] = dynmastData[i][AddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()] == "" ? 0 : Convert.ToInt64(dynmastData[i][AddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()]);
                                        break;
                                    case "String":
                                        AddEditDocumentViewModel.ScreenObject.GridData.Rows[i][AddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName] = Convert.ToString(dynmastData[i][AddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()]);
                                        break;
                                }
                            }
                        }
                    }
                }
                // Set again right before saving so a prefix is generated during the save call.
                AddEditDocumentViewModel.GenratePrefix = true;
                // The view model's own inventory flag, decided by the cost center, chooses between
                // the inventory and accounting save.
                if (AddEditDocumentViewModel.IsInventoryVoucher)
                {
                    AddEditDocumentViewModel.SaveInventoryDocument("Save", true, true, null, false, false);
                }
                else
                {
                    AddEditDocumentViewModel.SaveAccountingDocument("Save");
                }
                // The save reports its outcome through DisplayMessage and RetValue, which become
                // the "msg" and "type" of the response.
                _retDict.Add("msg", AddEditDocumentViewModel.DisplayMessage);
                _retDict.Add("type", AddEditDocumentViewModel.RetValue.ToString());
            }
            else if (DDocID > 0)
            {
                // Edit-path result: type "1" when the edit ran and did not report "Error on Save",
                // otherwise "-1". A request that brought its own DocID but skipped the edit also
                // lands here, with an empty msg and type "-1".
                _retDict.Add("msg", retmsg);
                _retDict.Add("type", _msgtype == -1 && retmsg != "Error on Save" ? "1" : "-1");
            }
            Logger.DebugLog("SaveAttendanceDocument", "End", "");

            // The single result dictionary is wrapped twice to give the [[{...}]] shape the client
            // expects. If neither branch above ran, the dictionary is sent empty.
            retrundata = new List<List<Dictionary<string, string>>>();
            retDupStringList.Add(_retDict);
            retrundata.Add(retDupStringList);

            // Success and handled outcomes alike are answered with 201 Created; the outcome itself
            // is in "type".
            return Request.CreateResponse(System.Net.HttpStatusCode.Created, retrundata);
        }
        #endregion
    }
}
