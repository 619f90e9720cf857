/*
 * Serves employee-related lookups and two attachment endpoints over Web API. Each action first
 * copies its company, user, role and language arguments into SessionManager, then queries through
 * ReportLayout, General, DBHandler or GetDataSet. Query endpoints either flatten rows into lists
 * of column-name-to-string dictionaries or return a DataTable directly. When nothing is found,
 * some of them return a plain text message instead. UploadImage writes bytes to the Attachments
 * folder and returns the generated file name, while SaveEmployeeImage applies an attachments XML
 * to one employee's COM_Files rows. Every response carries HTTP 200, so callers read success from
 * the body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using MelnoTor._0.Models;
using System.Data;
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// Returns holiday rows from documents with CostCenterID 40051, newest DocID first, as a
        /// list of column-to-string dictionaries, and an empty list when nothing matches. Year is
        /// either "all" in any letter case or a year value to filter on.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage HolidaysData(int CompanyIndex, string Year, int UserID, int RoleID, int LanguageID)
        {
            List<Dictionary<string, string>> WIPList = new List<Dictionary<string, string>>();
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            Dictionary<string, string> Row;
            string sQry = "";
            // Dates are kept as text in dcAlpha1. CONVERT style 106 renders them as dd mon yyyy
            // and REPLACE swaps the spaces for slashes, so the client receives the shape
            // dd/mon/yyyy.
            sQry = @"SELECT REPLACE(CONVERT(VARCHAR(12),CONVERT(datetime,TD.dcAlpha1,106),106),' ','/') HoliDayDate,ISNULL(TD.dcAlpha2,'') HoliDayName,ISNULL(LineNarration,'') Remarks
                           FROM Inv_DocDetails ID WITH(NOLOCK)
                           JOIN COM_DocTextData TD WITH(NOLOCK) on TD.InvDocDetailsID=ID.InvDocDetailsID 
                           JOIN COM_DocCCData CC WITH(NOLOCK) on CC.InvDocDetailsID=ID.InvDocDetailsID 
                           WHERE ID.CostCenterID=40051";
            if (Year.ToLower() != "all")
            {
                // Restricts to text of length 11 that SQL Server accepts as a date, then compares
                // its YEAR with Year. Year is placed inside a quoted literal with single quotes
                // doubled.
                sQry += "   and LEN(TD.dcAlpha1)=11   AND ISDATE(TD.dcAlpha1)=1 AND Year(CONVERT(DATETIME,TD.dcAlpha1))='" + Year.Replace("'", "''") + "' ";
            }
            sQry = sQry + " Order by ID.DocID desc";
            Logger.DebugLog("HolidaysData", sQry);
            DataSet DS = new ReportLayout().GetDataSet(sQry);
            // Only the first table is read. Each row becomes a dictionary keyed by trimmed column
            // name with every value turned into a string, and DBNull becomes an empty string.
            // Row.Add throws if two columns trim to the same name.
            if (DS != null && DS.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < DS.Tables[0].Rows.Count; i++)
                {
                    Row = new Dictionary<string, string>();
                    for (int j = 0; j < DS.Tables[0].Columns.Count; j++)
                    {
                        Row.Add(DS.Tables[0].Columns[j].ColumnName.Trim(), DS.Tables[0].Rows[i][DS.Tables[0].Columns[j].ColumnName.Trim()].ToString());
                    }
                    WIPList.Add(Row);
                }
            }
            return Request.CreateResponse(HttpStatusCode.OK, WIPList);
        }
        /// <summary>
        /// Lists every non-group employee node above 1 in the same flattened shape as HolidaysData.
        /// Each row has birth, joining and confirmation dates, type and gender names, status text
        /// and reporting manager, which is 0 when none is set. No parameter narrows the rows.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage EmployeeDOBData(int CompanyIndex, int UserID, int RoleID, int LanguageID)
        {
            List<Dictionary<string, string>> WIPList = new List<Dictionary<string, string>>();
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            Dictionary<string, string> Row;
            string sQry = "";
            // The LEFT JOINs keep employees that lack a type or gender lookup, and ISNULL gives
            // them empty names. The inner join on COM_Status drops any employee whose StatusID has
            // no status row.
            sQry = @"SELECT C51.NodeID As EmployeeID,C51.Code as EmployeeCode,C51.Name as EmployeeName,REPLACE(CONVERT(VARCHAR(12),CONVERT(datetime,DOB,106),106),' ','/') DateOfBirth,ISNULL(LTT.Name,'') as EmpoyeeType,
	                          ISNULL(LTG.Name,'') as Gender,ISNULL(C51.ContactNo,'') ContactNo,ISNULL(C51.EMail,'') EMail,REPLACE(CONVERT(VARCHAR(12),CONVERT(datetime,DOJ,106),106),' ','/') DateOfJoining,REPLACE(CONVERT(VARCHAR(12),CONVERT(datetime,DOConfirmation,106),106),' ','/') DOConfirmation,CS.Status Status,ISNULL(C51.RPTMANAGER,0) RptManager
                       FROM COM_CC50051 C51 WITH(NOLOCK)
                       LEFT JOIN COM_LOOKUP LTT WITH(NOLOCK) ON LTT.NodeID=C51.EmpType
                       LEFT JOIN COM_LOOKUP LTG WITH(NOLOCK) ON LTG.NodeID=C51.Gender
                       JOIN COM_Status CS WITH(NOLOCK) ON CS.StatusID=C51.StatusID
                       WHERE C51.NodeID>1 and ISGroup=0";
            Logger.DebugLog("EmployeeDOBData", sQry);
            DataSet DS = new ReportLayout().GetDataSet(sQry);
            if (DS != null && DS.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < DS.Tables[0].Rows.Count; i++)
                {
                    Row = new Dictionary<string, string>();
                    for (int j = 0; j < DS.Tables[0].Columns.Count; j++)
                    {
                        Row.Add(DS.Tables[0].Columns[j].ColumnName.Trim(), DS.Tables[0].Rows[i][DS.Tables[0].Columns[j].ColumnName.Trim()].ToString());
                    }
                    WIPList.Add(Row);
                }
            }
            return Request.CreateResponse(HttpStatusCode.OK, WIPList);
        }
        /// <summary>
        /// Lists employees whose RPTMANAGER equals EmpID, in the same row shape as EmployeeDOBData
        /// minus confirmation date and manager. Because of ISNULL, EmpID 0 matches employees with
        /// no manager set.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage TeamDetails(int CompanyIndex, int EmpID, int UserID, int RoleID, int LanguageID)
        {
            List<Dictionary<string, string>> WIPList = new List<Dictionary<string, string>>();
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            Dictionary<string, string> Row;
            string sQry = "";
            sQry = @"SELECT C51.NodeID As EmployeeID,C51.Code as EmployeeCode,C51.Name as EmployeeName,REPLACE(CONVERT(VARCHAR(12),CONVERT(datetime,DOB,106),106),' ','/') DateOfBirth,ISNULL(LTT.Name,'') as EmpoyeeType,
	                          ISNULL(LTG.Name,'') as Gender,ISNULL(C51.ContactNo,'') ContactNo,ISNULL(C51.EMail,'') EMail,REPLACE(CONVERT(VARCHAR(12),CONVERT(datetime,DOJ,106),106),' ','/') DateOfJoining,CS.Status Status
                       FROM COM_CC50051 C51 WITH(NOLOCK)
                       LEFT JOIN COM_LOOKUP LTT WITH(NOLOCK) ON LTT.NodeID=C51.EmpType
                       LEFT JOIN COM_LOOKUP LTG WITH(NOLOCK) ON LTG.NodeID=C51.Gender
                       JOIN COM_Status CS WITH(NOLOCK) ON CS.StatusID=C51.StatusID
                       WHERE C51.NodeID>1 and ISNULL(C51.RPTMANAGER,0)=" + EmpID + "";

            Logger.DebugLog("TeamDetails", sQry);
            DataSet DS = new ReportLayout().GetDataSet(sQry);
            if (DS != null && DS.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < DS.Tables[0].Rows.Count; i++)
                {
                    Row = new Dictionary<string, string>();
                    for (int j = 0; j < DS.Tables[0].Columns.Count; j++)
                    {
                        Row.Add(DS.Tables[0].Columns[j].ColumnName.Trim(), DS.Tables[0].Rows[i][DS.Tables[0].Columns[j].ColumnName.Trim()].ToString());
                    }
                    WIPList.Add(Row);
                }
            }
            return Request.CreateResponse(HttpStatusCode.OK, WIPList);
        }
        /// <summary>
        /// Writes the uploaded bytes to the Attachments folder under a new GUID-based name and
        /// replies with JSON {IsSuccess, Msg}. Msg holds the stored file name on success or the
        /// exception text on failure.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage UploadImage([FromBody] clsUpload uObj)
        {
            Dictionary<string, object> Result = new Dictionary<string, object>();
            bool Success = false;
            try
            {
                // A fresh GUID is the base name, so each upload gets its own file name. The
                // extension from Img.IE is appended below.
                string File_Name_Format = System.Guid.NewGuid().ToString();
                String filename1 = uObj.Img.IE;
                // Session values come from the upload payload, while role and language are fixed
                // at 1 rather than taken from the request.
                SessionManager.CompanyIndex = uObj.Img.CompanyIndex;
                SessionManager.UserID = uObj.Img.UID;
                SessionManager.UserName = uObj.Img.UN;
                SessionManager.RoleID = 1;
                SessionManager.LanguageID = 1;

                
                byte[] fileByteArraydata = uObj.Img.gid;

                MemoryStream ms = new MemoryStream(fileByteArraydata);
                // MapPath resolves the site-relative Attachments folder to a physical path ending
                // in a slash, so the file name is concatenated straight onto it.
                string path = System.Web.Hosting.HostingEnvironment.MapPath("/Attachments/");
                // PDF bytes are written unchanged. Every other type must first decode as an image,
                // so bytes that are not an image throw in Image.FromStream and reach the catch.
                if ((filename1.ToLower()) == ("pdf"))
                {
                    File_Name_Format = File_Name_Format + "." + filename1;
                    File.WriteAllBytes(path + File_Name_Format, fileByteArraydata);
                    
                }
                else
                {
                    System.Drawing.Image restoredImage = System.Drawing.Image.FromStream(ms);
                    // Dots are stripped from the extension before appending it, so the stored name
                    // is the GUID, one dot, then the extension.
                    File_Name_Format = File_Name_Format + "." + filename1.Replace(".", "");

                    // The decoded image is re-encoded in the format chosen by the extension. An
                    // extension outside the listed branches throws, so nothing is saved for it.
                    if ((filename1.ToLower()) == ("jpg") || (filename1.ToLower()) == "jpeg")
                    {
                        restoredImage.Save(path + File_Name_Format, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                    else if ((filename1.ToLower()) == "png")
                    {
                        restoredImage.Save(path + File_Name_Format, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    else if ((filename1.ToLower()) == "gif")
                    {
                        restoredImage.Save(path + File_Name_Format, System.Drawing.Imaging.ImageFormat.Gif);
                    }
                    else if (filename1 == "bmp")
                    {
                        restoredImage.Save(path + File_Name_Format, System.Drawing.Imaging.ImageFormat.Bmp);
                    }
                    else if (filename1 == "icon")
                    {
                        restoredImage.Save(path + File_Name_Format, System.Drawing.Imaging.ImageFormat.Icon);
                    }
                    else
                    {
                        throw new Exception("Unsupported file type: " + filename1);
                    }
                }
                // Success turns true only after the file is written, so any exception above leaves
                // it false for the catch branch.
                Success = true;
                Result.Add("IsSuccess", Success);
                Result.Add("Msg", File_Name_Format);
                var AttachImg = JsonConvert.SerializeObject(Result);
                // The JSON is built with Newtonsoft and set as StringContent, so the body is
                // exactly that string, sent as UTF-8 with the application/json type.
                var response = Request.CreateResponse(HttpStatusCode.OK);
                response.Content = new StringContent(AttachImg, System.Text.Encoding.UTF8, "application/json");
                return response;
                
            }
            catch (Exception ex)
            {
                // Failures are logged and reported in the JSON body rather than through an HTTP
                // error status.
                Logger.ErrorLog("Upload Image Error: " + ex.Message.ToString());
                Result.Add("IsSuccess", Success);
                Result.Add("Msg", ex.Message.ToString());
                var Msg = JsonConvert.SerializeObject(Result);
                var response = Request.CreateResponse(HttpStatusCode.OK);
                response.Content = new StringContent(Msg, System.Text.Encoding.UTF8, "application/json");
                return response;
            }           
        }
        /// <summary>
        /// Applies the attachments XML in UJ.ATX to one employee's COM_Files rows in a single SQL
        /// batch. Rows with Action NEW are inserted, MODIFY rows update the file matching
        /// AttachmentID, and DELETE rows remove it. The reply is JSON {IsSuccess, Msg}.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveEmployeeImage([FromBody] Employee CObj)
        {
            Dictionary<string, object> Result = new Dictionary<string, object>();
            string sQry = "";
            string Msg = "";
            bool Success = false;
            // ProCCID is stored as FeatureID on inserted rows. Together with FeaturePK equal to
            // EmpID, it limits updates and deletes to this employee's files, so an AttachmentID
            // belonging elsewhere is left untouched.
            int ProCCID = 50051;

            try
            {
                SessionManager.CompanyIndex = CObj.UJ.CompanyIndex;
                SessionManager.UserID = Convert.ToInt32(CObj.UJ.UID);
                SessionManager.LanguageID = 1;
                // An empty ATX skips the database and reports "Please check the attachments". A
                // null ATX throws on ToString and is reported through the catch.
                if (CObj.UJ.ATX.ToString() != "" && CObj.UJ.ATX.ToString() != "<AttachmentsXML></<AttachmentsXML>")
                {
                    // The user name and the XML both have single quotes doubled because each is
                    // embedded as a SQL string literal. A null user name becomes an empty string.
                    string UserName = (CObj.UJ.UN ?? "").Replace("'", "''");
                    // @Dt holds the current server time as a float and serves as both CreatedDate
                    // and ModifiedDate.
                    sQry = @" 
                                           DECLARE @XML XML,@Dt float
                                           SET @Dt=convert(float,getdate())
                                           SET @XML='" + CObj.UJ.ATX.Replace("'", "''") + @"'
      
                                           INSERT INTO COM_Files(FilePath,ActualFileName,RelativeFileName,      
                                           FileExtension,FileDescription,IsProductImage,AllowInPrint,FeatureID,FeaturePK,      
                                           GUID,CreatedBy,CreatedDate,RowSeqNo,ColName,IsDefaultImage)      
                                           SELECT X.value('@FilePath','NVARCHAR(500)'),X.value('@ActualFileName','NVARCHAR(50)'),X.value('@RelativeFileName','NVARCHAR(50)'),      
                                           X.value('@FileExtension','NVARCHAR(50)'),X.value('@FileDescription','NVARCHAR(500)'),X.value('@IsProductImage','bit'),X.value('@AllowInPrint','bit'),"
                                           + ProCCID + "," + Convert.ToInt32(CObj.UJ.EmpID) + @",      
                                           X.value('@GUID','NVARCHAR(50)'),'" + UserName + @"',@Dt,X.value('@RowSeqNo','int'),X.value('@ColName','NVARCHAR(100)'),X.value('@IsDefaultImage','smallint')      
                                           FROM @XML.nodes('/AttachmentsXML/Row') as Data(X)        
                                           WHERE X.value('@Action','NVARCHAR(10)')='NEW'      
      
                                           --If Action is MODIFY then update Attachments      
                                           UPDATE COM_Files      
                                           SET FilePath=X.value('@FilePath','NVARCHAR(500)'),      
                                            ActualFileName=X.value('@ActualFileName','NVARCHAR(50)'),      
                                            RelativeFileName=X.value('@RelativeFileName','NVARCHAR(50)'),      
                                            FileExtension=X.value('@FileExtension','NVARCHAR(50)'),      
                                            FileDescription=X.value('@FileDescription','NVARCHAR(500)'),      
                                            IsProductImage=X.value('@IsProductImage','bit'),
                                            AllowInPrint=X.value('@AllowInPrint','bit'),
	                                        IsDefaultImage=X.value('@IsDefaultImage','smallint'),
                                            GUID=X.value('@GUID','NVARCHAR(50)'),      
                                            ModifiedBy='" + UserName + @"',      
                                            ModifiedDate=@Dt
                                           FROM COM_Files C       
                                           INNER JOIN @XML.nodes('/AttachmentsXML/Row') as Data(X)        
                                           ON convert(bigint,X.value('@AttachmentID','bigint'))=C.FileID      
                                           WHERE X.value('@Action','NVARCHAR(500)')='MODIFY' AND C.FeatureID=" + ProCCID + " AND C.FeaturePK=" + Convert.ToInt32(CObj.UJ.EmpID) + @"      
      
                                           --If Action is DELETE then delete Attachments      
                                           DELETE FROM COM_Files      
                                           WHERE FileID IN(SELECT X.value('@AttachmentID','bigint')      
                                            FROM @XML.nodes('/AttachmentsXML/Row') as Data(X)      
                                            WHERE X.value('@Action','NVARCHAR(10)')='DELETE') AND FeatureID=" + ProCCID + " AND FeaturePK=" + Convert.ToInt32(CObj.UJ.EmpID) + "   ";
                    Logger.DebugLog("SaveEmployeeImage", sQry);
                    // GetDataSet runs the whole batch, and its result decides the outcome.
                    DataSet Ds = GetDataSet(sQry, "SaveEmployeeImage");
                    Msg = "";
                    // Msg stays empty, which means success, only when the call returns null or a
                    // DataSet with no tables. Any returned table marks the save as failed.
                    if (Ds != null && Ds.Tables.Count > 0)
                        Msg = "Unable to add attachments";
                }
                else
                {
                    Msg = "Please check the attachments";
                }
                // An empty Msg is the success signal. Both branches add the same two keys and
                // differ only in IsSuccess.
                if (Msg != "")
                {
                    Success = false;
                    Result.Add("IsSuccess", Success);
                    Result.Add("Msg", Msg);
                }
                else
                {
                    Success = true;
                    Result.Add("IsSuccess", Success);
                    Result.Add("Msg", Msg);
                }
                var Json = JsonConvert.SerializeObject(Result);
                var response = Request.CreateResponse(HttpStatusCode.OK); response.Content = new StringContent(Json, System.Text.Encoding.UTF8, "application/json"); return response;
            }
            catch (Exception ex)
            {
                // Exceptions are reported as IsSuccess false with the exception message. One
                // example is a UID or EmpID that Convert.ToInt32 cannot convert.
                Result.Add("IsSuccess", Success);
                Result.Add("Msg", ex.Message);
                var Json = JsonConvert.SerializeObject(Result);
                var response = Request.CreateResponse(HttpStatusCode.OK); response.Content = new StringContent(Json, System.Text.Encoding.UTF8, "application/json"); return response;
            }
        }
        /// <summary>
        /// Checks whether a document with CostCenterID 40069 already exists for the employee,
        /// ignoring DocID itself. Returns an empty list when there is none, or a one-entry list
        /// whose Msg names a voucher number.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ResgExistDetails(int CompanyIndex, int EmpID, int DocID, int UserID, int RoleID, int LanguageID)
        {
            List<Dictionary<string, string>> WIPList = new List<Dictionary<string, string>>();
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            Dictionary<string, string> Row;
            string sQry = "";
            sQry = @"SELECT a.VoucherNo
                                FROM INV_DocDetails a WITH(NOLOCK) 
                                JOIN COM_DocCCData b WITH(NOLOCK) ON b.InvDocDetailsID=a.InvDocDetailsID
                                WHERE a.CostCenterID=40069 AND a.DocID <>" + DocID + " AND b.dcCCNID51=" + EmpID + "";
            Logger.DebugLog("ResgExistDetails", sQry);
            DataSet DS = new ReportLayout().GetDataSet(sQry);
            // Only the first returned row is reported. With no ORDER BY, which voucher that is
            // depends on the database.
            if (DS != null && DS.Tables[0].Rows.Count > 0)
            {
                    Row = new Dictionary<string, string>();
                    Row.Add("Msg", "Employee Resignation document already exists, Check Document @ " + DS.Tables[0].Rows[0]["VoucherNo"].ToString());
                    WIPList.Add(Row);
            }
            return Request.CreateResponse(HttpStatusCode.OK, WIPList);
        }
        /// <summary>
        /// Calls spPAY_GetEmployeeProfile with EmpID as its only parameter and returns the first
        /// table unchanged. When that table is empty the body is the plain string "No Record
        /// Found", so callers must handle two shapes under the same 200 status.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetEmployeeProfile(int CompanyIndex, int EmpID, int UserID, int RoleID, int LanguageID)
        {
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            ArrayList Params = new ArrayList();
            Params.Add(EmpID);
            DataSet Ds = new General().Get(SessionManager.CompanyIndex, Params, "spPAY_GetEmployeeProfile");
            if (Ds != null && Ds.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK,Ds.Tables[0]);
            }
            return Request.CreateResponse(HttpStatusCode.OK,"No Record Found");
        }
        /// <summary>
        /// Returns the first table from DBHandler.GetVacationDays, or the text "No Vacation Days
        /// Available" when that table has no rows.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetProbationPeriodDetails(int CompanyIndex, int EmpID, int DocID, int OPVacDays, DateTime FromDate, DateTime ToDate,int UserID, int RoleID, int LanguageID)
        {
            Dictionary<string, string> Row = new Dictionary<string, string>();
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            DBHandler _DBHandler = new DBHandler();
            ArrayList Params = new ArrayList();
            // ArrayList parameters are positional, so GetVacationDays receives them in exactly
            // this order: from date, to date, EmpID, DocID, OPVacDays, user, language. Both dates
            // are sent as dd/MMM/yyyy text.
            Params.Add(Convert.ToDateTime(FromDate).ToString("dd/MMM/yyyy"));
            Params.Add(Convert.ToDateTime(ToDate).ToString("dd/MMM/yyyy"));
            Params.Add(EmpID);
            Params.Add(DocID);
            Params.Add(OPVacDays);
            Params.Add(SessionManager.UserID);
            Params.Add(SessionManager.LanguageID);
            DataSet Ds = _DBHandler.GetVacationDays(SessionManager.CompanyIndex, Params);
            if (Ds != null && Ds.Tables.Count > 0 && Ds.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK,Ds.Tables[0]);
            }
            return Request.CreateResponse(HttpStatusCode.OK,"No Vacation Days Available");
        }
        /// <summary>
        /// Makes the same GetVacationDays call as GetProbationPeriodDetails, with the same
        /// parameter order, but returns the second table.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetVacationDaysDetails(int CompanyIndex, int EmpID, int DocID, int OPVacDays, DateTime FromDate, DateTime ToDate,int UserID, int RoleID, int LanguageID)
        {
            Dictionary<string, string> Row = new Dictionary<string, string>();
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            DBHandler _DBHandler = new DBHandler();
            ArrayList Params = new ArrayList();
            Params.Add(Convert.ToDateTime(FromDate).ToString("dd/MMM/yyyy"));
            Params.Add(Convert.ToDateTime(ToDate).ToString("dd/MMM/yyyy"));
            Params.Add(EmpID);
            Params.Add(DocID);
            Params.Add(OPVacDays);
            Params.Add(SessionManager.UserID);
            Params.Add(SessionManager.LanguageID);
            DataSet Ds = _DBHandler.GetVacationDays(SessionManager.CompanyIndex, Params);
            if (Ds != null && Ds.Tables.Count > 0 && Ds.Tables[1].Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK,Ds.Tables[1]);
            }
            return Request.CreateResponse(HttpStatusCode.OK,"No Vacation Days Available");
        }
        /// <summary>
        /// Calls DBHandler.GetVacationDetails with EmpID, FromDate as dd/MMM/yyyy text, user and
        /// language. Flag then picks the table to return: 0 gives table 0, 1 gives table 1, 2 gives
        /// table 2, 3 gives table 7 and 4 gives table 5. Any other Flag, or an empty chosen table,
        /// gives the text "No Vacation Days Available".
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetVacationDetails(int CompanyIndex, int EmpID, DateTime FromDate, int UserID, int RoleID, int LanguageID,int Flag)
        {
            Dictionary<string, string> Row = new Dictionary<string, string>();
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            DBHandler _DBHandler = new DBHandler();
            ArrayList Params = new ArrayList();
            Params.Add(EmpID);
            Params.Add(Convert.ToDateTime(FromDate).ToString("dd/MMM/yyyy"));
            Params.Add(SessionManager.UserID);
            Params.Add(SessionManager.LanguageID);
            DataSet Ds = _DBHandler.GetVacationDetails(SessionManager.CompanyIndex, Params);
            // Flag is tested in the same condition as the row count. For example, Flag 3 returns
            // Tables[7] only if it has rows, and otherwise falls through to the message.
            if (Ds != null && Ds.Tables.Count > 0 && Ds.Tables[0].Rows.Count > 0 && Flag ==0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, Ds.Tables[0]);
            }
            else if (Ds != null && Ds.Tables.Count > 0 && Ds.Tables[1].Rows.Count > 0 && Flag == 1)
            {
                return Request.CreateResponse(HttpStatusCode.OK, Ds.Tables[1]);
            }
            else if (Ds != null && Ds.Tables.Count > 0 && Ds.Tables[2].Rows.Count > 0 && Flag == 2)
            {
                return Request.CreateResponse(HttpStatusCode.OK, Ds.Tables[2]);
            }
            else if (Ds != null && Ds.Tables.Count > 0 && Ds.Tables[7].Rows.Count > 0 && Flag == 3)
            {
                return Request.CreateResponse(HttpStatusCode.OK, Ds.Tables[7]);
            }
            else if (Ds != null && Ds.Tables.Count > 0 && Ds.Tables[5].Rows.Count > 0 && Flag == 4)
            {
                return Request.CreateResponse(HttpStatusCode.OK, Ds.Tables[5]);
            }
            return Request.CreateResponse(HttpStatusCode.OK, "No Vacation Days Available");
        } 
        /// <summary>
        /// Finds leave components flagged #REJOIN# and checks them one at a time against this
        /// employee's leave documents. At the first component with a pending document, returns a
        /// message naming that leave type. The result is always a one-entry list whose Msg is empty
        /// when nothing is pending.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage CheckingRejoiningDates(int CompanyIndex, int EmpID, int UserID, int RoleID, int LanguageID)
        {
            List<Dictionary<string, string>> WIPList = new List<Dictionary<string, string>>();
            Dictionary<string, string> Row = new Dictionary<string, string>();
            string Msg = string.Empty;
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            // MAX(PayrollDate) is taken over the whole table, not just rows with GradeID 1 and
            // TYPE 4. So only components defined at the latest payroll date overall are
            // considered.
            string sQry = @"
                                Select b.Name as ComponentName,a.* FROM COM_CC50054 a WITH(NOLOCK)
                                JOIN COM_CC50052 b WITH(NOLOCK) on b.NodeID=a.ComponentID
                                WHERE GradeID=1 AND TYPE=4 
                                AND PayrollDate=(SELECT MAX(PayrollDate) FROM COM_CC50054 )
                                AND LeaveOthFeatures LIKE '%#REJOIN#%'
                                ";
            Logger.DebugLog("Rejoin", sQry);
            DataTable DT = new ReportLayout().GetDataTable(sQry);
            if (DT != null && DT.Rows.Count > 0)
            {
                for (int i = 0; i < DT.Rows.Count; i++)
                {
                    // For each component, looks for documents with CostCenterID 40062 and StatusID
                    // 369 for this employee and component. A document counts when dcAlpha4 and
                    // dcAlpha5 are filled but dcAlpha15 is still empty.
                    sQry = @"
                                SELECT * FROM INV_DOCDETAILS ID WITH(NOLOCK) 
                                JOIN COM_DOCTEXTDATA TD WITH(NOLOCK) ON ID.INVDOCDETAILSID=TD.INVDOCDETAILSID 
                                JOIN COM_DOCCCDATA CC  WITH(NOLOCK) ON ID.INVDOCDETAILSID=CC.INVDOCDETAILSID 
                                WHERE  CC.DCCCNID51=" + EmpID + " AND CC.DCCCNID52=" + DT.Rows[i]["ComponentID"].ToString() + " AND ID.StatusID=369 AND ID.COSTCENTERID=40062 " +
    "AND ISNULL(TD.DCALPHA4,'')<>'' AND ISNULL(TD.DCALPHA5,'')<>'' AND ISNULL(TD.DCALPHA15,'')='' ";
                    Logger.DebugLog("Rejoin Date For Leaves", sQry);
                    DataTable DTW = new ReportLayout().GetDataTable(sQry);
                    if (DTW != null && DTW.Rows.Count > 0)
                    {
                        Msg = "Please enter Rejoining date of this Employee to the Leave Type : " + DT.Rows[i]["ComponentName"].ToString();
                        // The loop stops at the first component with a match, so the message names
                        // one leave type even if several are pending.
                        break;
                    }
                }
                    // Both branches add the same row, so the caller always gets exactly one entry
                    // to read Msg from.
                    Row.Add("Msg", Msg);
                    WIPList.Add(Row);
            }
            else
            {
                Row.Add("Msg", Msg);
                WIPList.Add(Row);
            }
            return Request.CreateResponse(HttpStatusCode.OK, WIPList);
        }
    }
}
