/*
 * Web API actions that take the caller's company, user, role and language from request parameters,
 * store them in SessionManager, and then either save an uploaded file or call database routines.
 * Those routines save and delete cost centers and read lookups, custom fields, assigned users,
 * linked names, branch addresses and activities. Each action sets the SessionManager values before
 * the data call, because later steps read them back, for example CompanyIndex passed to Set and
 * GetData, or the preferences loaded by FillSessionMangerPreferences. Each action catches its own
 * exceptions. Most read actions then answer 200 with a text message instead of a table, while the
 * upload and save actions return null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using PACT.DBHandler;
using PACT.MODEL;
using PACT.COMMON;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using PACT.VIEWMODEL;
using PACT.VIEWMODEL.Reports;
using System.Drawing.Imaging;
using System.Configuration;
using System.Web.Hosting;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        #region DocumentLaunch
        /// <summary>
        /// Decodes the Base64 file body carried in so.guid and names the file with a fresh GUID
        /// plus the extension from so.ChkType. It writes the file under the site's /Attachments/
        /// folder and, when the UseGlobalPrefForFileUploadPath preference is "1", also copies it to
        /// the FileUploadsPath folder from app settings. The generated file name is the response
        /// body; for ChkType "pdf" it is "&lt;guid&gt;.pdf".
        /// </summary>
        [HttpPost]
        public HttpResponseMessage DocUploadImage([FromBody] SaveObject so)
        {
            string str1;
            try
            {
                str1 = so.guid;
                string sdd = Guid.NewGuid().ToString();
                string extension = so.ChkType;

                // An invalid Base64 string throws FormatException here, which the catch below logs
                // before returning null.
                byte[] bytes = Convert.FromBase64String(str1);
                MemoryStream ms = new MemoryStream(bytes);
                // Userarray is tilde-separated in the order company index, user ID, user name,
                // role ID, language ID, e.g. "1~5~admin~2~1". Fewer than five parts throws
                // IndexOutOfRangeException, which is caught below.
                string[] User = so.Userarray.ToString().Split('~');
                if (User.Length >= 0)
                {
                    SessionManager.CompanyIndex = Convert.ToInt32(User[0]); //companyindex 
                    SessionManager.UserID = Convert.ToInt32(User[1]);
                    SessionManager.UserName = Convert.ToString(User[2]);
                    SessionManager.RoleID = Convert.ToInt32(User[3]);
                    SessionManager.LanguageID = Convert.ToInt32(User[4]);
                    // Preferences are loaded only after CompanyIndex and UserID are set, and must
                    // be, since the branch below reads SessionManager.Preferences.
                    FillSessionMangerPreferences();
                }

                string destinationPath = "";

                string uploadPath = "";

                // ContainsKey is checked first so a company without this preference falls to the
                // local-only branch instead of throwing KeyNotFoundException.
                if (SessionManager.Preferences.ContainsKey("UseGlobalPrefForFileUploadPath") && SessionManager.Preferences["UseGlobalPrefForFileUploadPath"] == "1")
                {
                    //**Code for copy attachments to another folder.

                    uploadPath = ConfigurationManager.AppSettings["FileUploadsPath"].ToString();

                    destinationPath = HostingEnvironment.MapPath("/Attachments/");



                    // Comparison is on the lowercased extension, so "PDF" and "pdf" both take this
                    // branch; documents are written as raw bytes without decoding.
                    if (extension.ToLower() == "pdf")
                    {
                        sdd = sdd + "." + extension;
                        System.IO.File.WriteAllBytes(destinationPath + sdd, bytes);
                    }
                    else if (extension.ToLower() == "txt" || extension.ToLower() == "docx" || extension.ToLower() == "doc" || extension.ToLower() == "xlsx" || extension.ToLower() == "xls")
                    {
                        sdd = sdd + "." + extension;
                        System.IO.File.WriteAllBytes(destinationPath + sdd, bytes);
                    }
                    else
                    {
                        // Any extension not listed above is treated as an image and decoded
                        // through System.Drawing; bytes that are not a readable image throw
                        // ArgumentException, which ends in the catch. The dot is removed only from
                        // the file name, not from the value compared below.
                        System.Drawing.Image returnImage = System.Drawing.Image.FromStream(ms);
                        sdd = sdd + "." + extension.Replace(".", "");
                        if (extension.ToLower() == "jpg")
                        {
                            returnImage.Save(destinationPath + sdd, ImageFormat.Jpeg);
                        }
                        else if (extension.ToLower() == "png")
                        {
                            returnImage.Save(destinationPath + sdd, ImageFormat.Png);
                        }
                        else if (extension.ToLower() == "gif")
                        {
                            returnImage.Save(destinationPath + sdd, ImageFormat.Gif);
                        }
                        else if (extension.ToLower() == "bmp")
                        {
                            returnImage.Save(destinationPath + sdd, ImageFormat.Bmp);
                        }
                        else if (extension.ToLower() == "icon")
                        {
                            returnImage.Save(destinationPath + sdd, ImageFormat.Icon);
                        }
                    }



                    // The copy starts from the file just written under /Attachments/, so the write
                    // above must happen first.
                    FileInfo fi = new FileInfo(destinationPath + sdd);


                    // The configured folder is created on first use; an existing folder is left as
                    // is.
                    if (!Directory.Exists(uploadPath)) Directory.CreateDirectory(uploadPath);


                    string pathString = System.IO.Path.Combine(uploadPath, sdd);
                    // CopyTo without an overwrite flag throws IOException if a file of the same
                    // name already exists in uploadPath.
                    fi.CopyTo(pathString);
                }




                else
                {
                    // Same save rules as the branch above, but the file stays only under
                    // /Attachments/ and no copy is made.
                    destinationPath = HostingEnvironment.MapPath("/Attachments/");

                    if (extension.ToLower() == "pdf")
                    {
                        sdd = sdd + "." + extension;
                        System.IO.File.WriteAllBytes(destinationPath + sdd, bytes);
                    }
                    else if (extension.ToLower() == "txt" || extension.ToLower() == "docx" || extension.ToLower() == "doc" || extension.ToLower() == "xlsx" || extension.ToLower() == "xls")
                    {
                        sdd = sdd + "." + extension;
                        System.IO.File.WriteAllBytes(destinationPath + sdd, bytes);
                    }
                    else
                    {
                        System.Drawing.Image returnImage = System.Drawing.Image.FromStream(ms);
                        sdd = sdd + "." + extension.Replace(".", "");
                        if (extension.ToLower() == "jpg")
                        {
                            returnImage.Save(destinationPath + sdd, ImageFormat.Jpeg);
                        }
                        else if (extension.ToLower() == "png")
                        {
                            returnImage.Save(destinationPath + sdd, ImageFormat.Png);
                        }
                        else if (extension.ToLower() == "gif")
                        {
                            returnImage.Save(destinationPath + sdd, ImageFormat.Gif);
                        }
                        else if (extension.ToLower() == "bmp")
                        {
                            returnImage.Save(destinationPath + sdd, ImageFormat.Bmp);
                        }
                        else if (extension.ToLower() == "icon")
                        {
                            returnImage.Save(destinationPath + sdd, ImageFormat.Icon);
                        }
                    }
                }
                return this.Request.CreateResponse(HttpStatusCode.OK, sdd);
            }

            catch (Exception ex)
            {
                Logger.ErrorLog("Upload Image Error: " + ex.Message.ToString());
                return null;
            }
        }

        #endregion
        #region CostCenter Methods

        /// <summary>
        /// Saves a cost-center node by passing a positional parameter list to spCOM_SetCostCenter.
        /// The JSON object in CostCenterArray supplies company, user, role, language, node, code,
        /// name, status, custom-field and XML values. The stored procedure's message and return
        /// value come back as a list holding one list with one "msg"/"type" entry.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage SaveCostCenter(string CostCenterArray)
        {
            try
            {


                // The query string may arrive JSON-escaped and wrapped in quotes. These two steps
                // turn "\"{\\\"Code\\\":\\\"A1\\\"}\"" into {"Code":"A1"} so it deserializes as a
                // flat string dictionary.
                CostCenterArray = CostCenterArray.Replace("\\\"", "\"");
                CostCenterArray = CostCenterArray.Trim('"');

                // Every key read below must be present and every numeric one must parse, else
                // KeyNotFoundException or FormatException sends control to the catch, which
                // returns null.
                Dictionary<string, string> COStCenterXMLlst = JsonConvert.DeserializeObject<Dictionary<string, string>>(CostCenterArray);
                SessionManager.CompanyIndex = Convert.ToInt32(COStCenterXMLlst["CompanyID"]); //companyindex 
                SessionManager.UserID = Convert.ToInt32(COStCenterXMLlst["UserID"]);
                SessionManager.UserName = COStCenterXMLlst["UserName"];
                SessionManager.RoleID = Convert.ToInt32(COStCenterXMLlst["RoleID"]);
                SessionManager.LanguageID = Convert.ToInt32(COStCenterXMLlst["LangID"]);
                // Values are bound by position, so adding, removing or reordering any entry shifts
                // every later parameter of spCOM_SetCostCenter.
                ArrayList values = new ArrayList();
                values.Add(Convert.ToInt32(COStCenterXMLlst["NodeID"]));           // NodeID
                values.Add(Convert.ToInt32(COStCenterXMLlst["SelectedNodeID"]));    // ParentNodeID
                values.Add(false);
                values.Add(Convert.ToString(COStCenterXMLlst["Code"]));            // For Code
                values.Add(Convert.ToString(COStCenterXMLlst["Name"]));            // For Name
                values.Add(Convert.ToString(COStCenterXMLlst["AliasName"]));       // For Alias
                values.Add(0);
                values.Add(0);
                values.Add(0);
                values.Add(0);
                values.Add(0);
                values.Add(0);
                values.Add(Convert.ToInt32(COStCenterXMLlst["StatusID"]));              // For CostCenterStatusID 
                values.Add(COStCenterXMLlst["CustomFieldsQuery"]);  // For CustomFieldsQuery 
                // "-1" is the client's marker for "no value" and is sent to the procedure as an
                // empty string; the same rule applies to AttachmentsXML and NotesXML below.
                values.Add(Convert.ToString(COStCenterXMLlst["CustomFieldsCCQuery"]) == "-1" ? "" : COStCenterXMLlst["CustomFieldsCCQuery"]);       // For CCQuery 
                values.Add("");
                values.Add("");
                values.Add(COStCenterXMLlst["AttachmentsXML"] == "-1" ? "" : COStCenterXMLlst["AttachmentsXML"]);       // For AttachmentsXML   
                values.Add(COStCenterXMLlst["NotesXML"] == "-1" ? "" : COStCenterXMLlst["NotesXML"]);                   // For NotesXML                                   
                values.Add("");                // For Contacts
                values.Add("<XML></XML>");     // For AddressQuery
                values.Add(Convert.ToInt32(COStCenterXMLlst["CostCenterID"]));       // For CostCenterID   
                values.Add("admin");      // For Username
                // A new GUID is generated on each call.
                values.Add(Guid.NewGuid().ToString());    // For GUID                    
                values.Add(SessionManager.UserName);
                values.Add(0);
                values.Add(SessionManager.RoleID);
                values.Add(SessionManager.UserID);                      // For @UserID                                                
                values.Add(SessionManager.LanguageID);                      // For @LangID INT,
                values.Add("");
                values.Add(0);
                values.Add(0);
                values.Add("");
                values.Add("");
                values.Add("");
                values.Add(""); //XmlDimMapping 
                values.Add(false);
                PACT.DBHandler.DBHandler objDbhandler = new PACT.DBHandler.DBHandler();
                long returnval;
                List<List<Dictionary<string, string>>> lstResults = new List<List<Dictionary<string, string>>>();

                List<Dictionary<string, string>> lstResult = new List<Dictionary<string, string>>();
                Dictionary<string, string> msgType = new Dictionary<string, string>();

                // Set receives the company index explicitly and returns the procedure's message
                // text; returnval carries its numeric result, sent back as "type".
                var message = new Models.General().Set(SessionManager.CompanyIndex, values, "spCOM_SetCostCenter", out returnval);

                msgType.Add("msg", message);
                msgType.Add("type", returnval.ToString());

                lstResult.Add(msgType);
                lstResults.Add(lstResult);

                // Answers 201 Created with the nested shape [[{"msg":..., "type":...}]].
                return this.Request.CreateResponse(HttpStatusCode.Created, lstResults);
            }
            catch(Exception ex)
            {
                Logger.ErrorLog("SaveCostCenter:: SaveCostCenter" + ex.Message.ToString());
                return null;
            }
        }
        #endregion

        #region CostCenter Methods

        /// <summary>
        /// Deletes a cost-center node through DeleteCostCenterViewModel. Identity and target come
        /// from a JSON object in Userarray, unwrapped the same way as in SaveCostCenter.
        /// IsWebApplication, the language code and the preferences are set before the view model is
        /// built.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteCostCenter(string Userarray)
        {
           
            try
            {
                Userarray = Userarray.Replace("\\\"", "\"");
                Userarray = Userarray.Trim('"');
                List<Dictionary<string, string>> lstResults = new List<Dictionary<string, string>>();
                Dictionary<string, string> result = new Dictionary<string, string>();
                Dictionary<string, string> userinfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(Userarray);
                SessionManager.IsWebApplication = true;
                SessionManager.CompanyIndex = Convert.ToInt32(userinfo["CompanyID"]); //companyindex 
                SessionManager.UserID = Convert.ToInt32(userinfo["UserID"]); 
                SessionManager.RoleID = Convert.ToInt32(userinfo["RoleID"]);
                SessionManager.LanguageID = Convert.ToInt32(userinfo["LangID"]); 
                // Language code is fixed to "en-US" regardless of LangID.
                SessionManager.LanguageCode = "en-US";
                int CostCenterID= Convert.ToInt32(userinfo["CostCenterID"]);
                int ControlType = Convert.ToInt32(userinfo["ControlType"]); 
                int ID = Convert.ToInt32(userinfo["ID"]);
                FillSessionMangerPreferences();
                // The third argument is passed as false and ControlType is forwarded as given;
                // OnDelete("Delete") fills DisplayMessage and IsError.
                var DeleteCCVM = new DeleteCostCenterViewModel(CostCenterID, ID,false,ControlType);
                DeleteCCVM.OnDelete("Delete");

                result.Add("msg", DeleteCCVM.DisplayMessage);
                // IsError is sent as the text "True" or "False", not as a JSON boolean.
                result.Add("error", DeleteCCVM.IsError.ToString());
                lstResults.Add(result);

                return this.Request.CreateResponse(HttpStatusCode.OK, lstResults);
            }
            catch (Exception ex1)
            {
                // Failures still answer 200, so clients detect them by the "ErrorMessage:" prefix
                // in the body instead of by status.
                return this.Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex1.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns the lookup rows of one LookupType as ItemID, ItemCode and ItemName. Name fills
        /// both code and name, and an empty result gives a null response.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLookupData(int CompanyIndex, int LookUpTypeID, int UserID)
        {
            try
            {
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
                ReportLayout objRL = new ReportLayout();
                DataSet ds = objRL.GetDataSet("Select NodeID ItemID,Name ItemCode,Name ItemName from COM_Lookup with(nolock) where LookupType=" + LookUpTypeID + "" ?? "");
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    return this.Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);

                }
                else
                {
                    return null;
                }

            }
            catch (Exception ex1)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex1.Message);
            }
        }
        /// <summary>
        /// Passes CostCenterID, user name, user ID and language ID in that order to
        /// SPCRM_GetActivitiesCustomFields and returns its first table. An empty result and an
        /// exception both answer 200 with "No custom fields found", so callers cannot tell them
        /// apart.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ActivitiesCustomFields(int CompanyIndex, int CostCenterID, string UserName,int UserID, int LanguageID)
        {
            try
            {
                PACT.DBHandler.DBHandler objDbHandler = new PACT.DBHandler.DBHandler();
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
                // The user name is unwrapped like the JSON parameters above, so a quoted value
                // such as "\"admin\"" becomes admin.
                UserName = UserName.Replace("\\\"", "\"");
                UserName = UserName.Trim('"');
                SessionManager.UserName = UserName;
                SessionManager.LanguageID = LanguageID;
                ArrayList values = new ArrayList();
                values.Add(CostCenterID);
                values.Add(SessionManager.UserName);
                values.Add(SessionManager.UserID);
                values.Add(SessionManager.LanguageID);

                DataSet ds = objDbHandler.GetData(SessionManager.CompanyIndex, values, "SPCRM_GetActivitiesCustomFields");

                if (ds != null && ds.Tables.Count>0 && ds.Tables[0].Rows.Count > 0)
                {
                    return this.Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);

                }
                else
                {
                    return this.Request.CreateResponse(HttpStatusCode.OK, "No custom fields found");
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("ActivitiesCustomFields: " + ex.Message.ToString());
                return this.Request.CreateResponse(HttpStatusCode.OK, "No custom fields found");
            }
        }
        /// <summary>
        /// Lists active, non-deleted users for assignment.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage LoadAssignedUsers(int CompanyIndex,int UserID)
        {
            try
            {
                PACT.DBHandler.DBHandler objDbhandler = new PACT.DBHandler.DBHandler();
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
                System.Data.DataSet ds = null;
                // User 1 sees every active user. Any other user sees only users mapped as nodes
                // under their own user ID in COM_CostCenterCostCenterMap, where both cost-center
                // columns equal 7.
                if (SessionManager.UserID == 1)
                {
                    ds = new ReportLayout().GetDataSet("select UserName,UserID from dbo.adm_users with(nolock) where isuserdeleted=0 and StatusID=1");
                }
                else
                {
                    ds = new ReportLayout().GetDataSet("select UserName,UserID from dbo.adm_users with(nolock) where isuserdeleted=0 and StatusID=1 and userid in (select nodeid from dbo.COM_CostCenterCostCenterMap  with(nolock)  where Parentcostcenterid=7 and costcenterid=7 and ParentNodeid=" + SessionManager.UserID + ") ");
                }
                // The braceless if governs only the inner if. The return of "No Users Exists" runs
                // whenever the table is missing or empty, or the result lacks a UserName column.
                if (ds != null && ds.Tables.Count>0 && ds.Tables[0].Rows.Count > 0)
                    if (ds.Tables[0].Columns.Contains("UserName"))
                    {
                        return this.Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
                    }
                    return this.Request.CreateResponse(HttpStatusCode.OK, "No Users Exists");
            }
            catch (Exception)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, "No Users Exists");
            }
        }
        /// <summary>
        /// Resolves a linked name in two lookups. First it reads the COM_CCCCDATA row for
        /// ParenctCCID and NodeID and takes the value of column ColName from its first row. Then it
        /// reads Name from the table GetTableName returns for CCID. For example, if ColName holds
        /// 15, the second query selects Name where NodeID=15.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage LoadVPTCCData(int CompanyIndex,int UserID,int ParenctCCID,int NodeID,string  ColName,int CCID)
        {
            try
            {
                PACT.DBHandler.DBHandler objDbhandler = new PACT.DBHandler.DBHandler();
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
               
                DataSet ds = null;
                ds = new ReportLayout().GetDataSet("select * from COM_CCCCDATA where CostCenterID=" + ParenctCCID + " and NodeID=" + NodeID + "" ?? "");
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    string tblname = GetTableName(CCID);

                    // Only the first COM_CCCCDATA row is used. A ColName absent from that table
                    // throws ArgumentException, which the catch turns into "No data Exists".
                    DataSet ds1 = new ReportLayout().GetDataSet("select Name from " + tblname + " where NodeID=" + ds.Tables[0].Rows[0][ColName] + "" ?? "");
                    if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                    {
                        return this.Request.CreateResponse(HttpStatusCode.OK, ds1.Tables[0]);
                    }
                }
                 
                return this.Request.CreateResponse(HttpStatusCode.OK, "No data Exists");
            }
            catch (Exception)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, "No data Exists");
            }
        }
        /// <summary>
        /// Reads address-style fields for one node from the table GetTableName returns for CCID.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage LoadBranchAddress(int CompanyIndex, int UserID, int ParenctCCID, int NodeID, string ColName, int CCID)
        {
            try
            {
                PACT.DBHandler.DBHandler objDbhandler = new PACT.DBHandler.DBHandler();
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
                string tblname = GetTableName(CCID);
                string squery="";
                // CCID 3 takes a separate path that looks up BarcodeID by ProductID. Every other
                // CCID reads Name plus ccAlpha5, ccAlpha3 and ccAlpha4, returned as Address, Pin1
                // and Pin2 by NodeID. isnull turns missing values into empty strings instead of
                // nulls.
                if (CCID == 3)
                {
                    squery = "select isnull(BarcodeID,'') Barcode from " + tblname + " where ProductID=" + NodeID + "" ?? "";
                }
                else
                {
                    squery = "select Name,isnull(ccAlpha5,'') Address,isnull(ccAlpha3,'') Pin1,isnull(ccAlpha4,'') Pin2 from " + tblname + " where NodeID=" + NodeID + "" ?? "";
                }
                DataSet ds1 = new ReportLayout().GetDataSet(squery);
                if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                {
                    return this.Request.CreateResponse(HttpStatusCode.OK, ds1.Tables[0]);
                }
                return this.Request.CreateResponse(HttpStatusCode.OK, "No data Exists");
            }
            catch (Exception)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, "No data Exists");
            }
        }

        /// <summary>
        /// Returns CRM activities, all of them when NodeID is 0, otherwise only the one with that
        /// NodeID.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage LoadActivities(int CompanyIndex, int UserID, int CostCenterID, int NodeID)
        {
            try
            {
                PACT.DBHandler.DBHandler objDbhandler = new PACT.DBHandler.DBHandler();
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
                DataSet ds = null;
                // Only the all-activities query adds ActualCloseDate1, StartDate1 and EndDate1 as
                // datetime conversions. Results for a single NodeID therefore lack those columns,
                // and clients must not rely on them in that case.
                if (NodeID == 0)
                {
                    ds = new ReportLayout().GetDataSet("select *,convert(datetime,ActualCloseDate) ActualCloseDate1,convert(datetime,StartDate) StartDate1,convert(datetime,EndDate) EndDate1 from CRM_Activities with(nolock)");
                }
                else
                {
                    ds = new ReportLayout().GetDataSet("select * from CRM_Activities with(nolock) where NodeID=" + NodeID + "" ?? "");
                }
                // An empty result and an exception both answer 200 with "No Activities Exists"
                // rather than an empty table.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    return this.Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
                }
                return this.Request.CreateResponse(HttpStatusCode.OK, "No Activities Exists");
            }
            catch (Exception)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, "No Activities Exists");
            }
        }
    }
}
