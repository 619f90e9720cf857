/*
 * Web API actions for activities, favorites, cost centers and batches. Most actions take their
 * input either as query values or as one JSON string whose values are all read as text. Before any
 * database call, each of those actions writes the caller's company, user and, where given, role
 * and language into the static SessionManager. ActivityDocXml makes no database call: it turns a
 * JSON array of activities into rows of the grid table held by the view model. The other actions
 * answer with HTTP 200 both on success and in their catch blocks, with a DataTable, a value or a
 * message string as the body.
 */
using System;
using System.Collections;
using System.Web.Http;
using System.Collections.Generic;
using PACT.COMMON;
using System.Net.Http;
using System.Net;
using System.Data;
using PACT.DBHandler;
using PACT.MODEL;
using Newtonsoft.Json;
using PACT.VIEWMODEL;
using System.Collections.ObjectModel;
namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        #region Activities
        /// <summary>
        /// Returns the same DataTable object held in dtActivity.ActivityGridData, so rows added
        /// here also appear in the view model's grid. No try block: a missing key, a bad number or
        /// date, or an unknown column throws out of the method.
        /// </summary>
        [HttpGet]
        public DataTable ActivityDocXml(ViewActivitiesViewModel dtActivity, string Activityarray, ObservableCollection<PactControlData> Fields)
        {
            DataTable dt = new DataTable();
            dt = dtActivity.ActivityGridData;
            PactTextBoxData txtdata = null;
            PactDatePickerData datedata = null;
            PactListBoxData cmbdata;
            PACT.COMMON.PactComboBoxData cmblkdata = null;
            PactTextAreaData txtareadata = null;
            PactComboTextData cmblktxt = null;
            PactDateTimeData datetimedata = null;
            // Arguments may arrive as a quoted string with escaped quotes, such as
            // "[{\"FreqType\":\"1\"}]". Replacing \" with " and then trimming the outer quote
            // characters leaves plain JSON that the deserializer can read.
            Activityarray = Activityarray.Replace("\\\"", "\"");
            Activityarray = Activityarray.Trim('"');
            // Each array element becomes a string-to-string dictionary. Keys read with the
            // indexer, such as FreqType or ActivityTypeID, must be present, or a
            // KeyNotFoundException is thrown.
            List<Dictionary<string, string>> jarr = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(Activityarray);

            for (int n = 0; n < jarr.Count; n++)
            {

                // One new row per JSON object. Every column assigned below must already exist in
                // the grid table; assigning an unknown column name throws.
                DataRow row = dt.NewRow();
                row["View"] = "View";
                row["FreqType"] = jarr[n]["FreqType"];
                row["FreqInterval"] = jarr[n]["FreqInterval"];
                row["FreqSubdayType"] = jarr[n]["FreqSubdayType"];
                row["FreqSubdayInterval"] = jarr[n]["FreqSubdayInterval"];
                row["FreqRelativeInterval"] = jarr[n]["FreqRelativeInterval"];
                row["FreqRecurrenceFactor"] = jarr[n]["FreqRecurrenceFactor"];
                // UserName is copied only when the grid table has that column, so grids without it
                // still work.
                if (row.Table.Columns.Contains("UserName") == true)
                {
                    row["UserName"] = Convert.ToString(jarr[n]["UserName"]);
                }

                // Only activity types other than 3 and 4 get the schedule fields; for types 3 and
                // 4 these columns keep their defaults. The three placeholder values are midnight
                // on 1 Jan 1900. For each field, an upper-case key such as STARTDATE wins when
                // present; otherwise the key named after the column, such as ActStartDate_Key, is
                // used. Dates are parsed with the current culture and written back as dd/MMM/yyyy
                // text.
                if (Convert.ToInt32(jarr[n]["ActivityTypeID"]) != 3 && Convert.ToInt32(jarr[n]["ActivityTypeID"]) != 4)
                {
                    row["CStartDate"] = Convert.ToDateTime("01/jan/1900 12:00:00 AM");
                    row["CEndDate"] = Convert.ToDateTime("01/jan/1900 12:00:00 AM");
                    row["StartTime"] = Convert.ToDateTime("01/jan/1900 12:00:00 AM");
                    row["ActStartDate"] = jarr[n].ContainsKey("STARTDATE")?Convert.ToDateTime(jarr[n]["STARTDATE"]).ToString("dd/MMM/yyyy"):Convert.ToDateTime(jarr[n]["ActStartDate_Key"]).ToString("dd/MMM/yyyy");
                    row["ActStartDate_Key"] = jarr[n].ContainsKey("STARTDATE") ? Convert.ToDateTime(jarr[n]["STARTDATE"]).ToString("dd/MMM/yyyy") : Convert.ToDateTime(jarr[n]["ActStartDate_Key"]).ToString("dd/MMM/yyyy");
                    row["ActEndDate"] = jarr[n].ContainsKey("ENDDATE") ? Convert.ToDateTime(jarr[n]["ENDDATE"]).ToString("dd/MMM/yyyy") : Convert.ToDateTime(jarr[n]["ActEndDate_Key"]).ToString("dd/MMM/yyyy");
                    row["ActEndDate_Key"] = jarr[n].ContainsKey("ENDDATE") ? Convert.ToDateTime(jarr[n]["ENDDATE"]).ToString("dd/MMM/yyyy") : Convert.ToDateTime(jarr[n]["ActEndDate_Key"]).ToString("dd/MMM/yyyy");
                    row["ActStartTime"] = jarr[n].ContainsKey("STARTTIME") ? Convert.ToString(jarr[n]["STARTTIME"]) : Convert.ToString(jarr[n]["ActStartTime"]);
                    row["ActEndTime"] = jarr[n].ContainsKey("ENDTIME") ? Convert.ToString(jarr[n]["ENDTIME"]) : Convert.ToString(jarr[n]["ActEndTime"]);
                    row["SchID"] = 0;
                    row["ScheduleID"] = 0;
                }
                // These columns are fixed for every row, whatever the JSON holds: ActivityID "0",
                // CostCenterID 89, NodeID "1". PctComplete, AssignGroupID and AssignRoleID below
                // are fixed the same way.
                row["ActivityID"] = "0";
                row["ActivityTypeID"] = Convert.ToInt32(jarr[n]["ActivityTypeID"]);
                row["CostCenterID"] = 89;
                row["NodeID"] = "1";
                // The status comes from STATUS when present, else from SchStatus. A non-numeric
                // value throws a FormatException. The same choice decides the Status text further
                // down.
                row["schStatus"] = jarr[n].ContainsKey("STATUS") ? Convert.ToInt32(jarr[n]["STATUS"]) : Convert.ToInt32(jarr[n]["SchStatus"]);
                row["Subject"] = jarr[n].ContainsKey("SUBJECT") ? Convert.ToString(jarr[n]["SUBJECT"]) : Convert.ToString(jarr[n]["Subject"]);
                row["Priority"] = jarr[n].ContainsKey("PRIORITY") ? Convert.ToInt32( jarr[n]["PRIORITY"]):Convert.ToInt32(jarr[n]["Priority"]);
                row["PctComplete"] = "0";
                row["Location"] = jarr[n].ContainsKey("LOCATION") ? Convert.ToString(jarr[n]["LOCATION"]): Convert.ToString(jarr[n]["Location"]);
                // Accepts "0" and "1" as well as any text Convert.ToBoolean takes, such as "true"
                // or "False". Any other text throws a FormatException.
                if (jarr[n]["IsAllDayActivity"].ToString() == "0")
                {
                    row["IsAllDayActivity"] = "False";
                }
                else if (jarr[n]["IsAllDayActivity"].ToString() == "1")
                {
                    row["IsAllDayActivity"] = "True";
                }
                else
                {
                    row["IsAllDayActivity"] = Convert.ToBoolean(jarr[n]["IsAllDayActivity"]);
                }
                row["ActualCloseDate"] = "";
                row["ActualCloseTime"] = "";
                row["CustomerID"] = jarr[n].ContainsKey("CUSTOMERID") ? Convert.ToString(jarr[n]["CUSTOMERID"]): Convert.ToString(jarr[n]["CustomerID"]);
                // ContactID has no upper-case alternative and must be present. An empty value is
                // stored as 0.
                if (jarr[n]["ContactID"].ToString() != "")
                {
                    row["ContactID"] =  jarr[n]["ContactID"]; 
                }
                else
                {
                    row["ContactID"] = 0;
                }
                row["Remarks"] =  jarr[n].ContainsKey("REMARKS") ? Convert.ToString(jarr[n]["REMARKS"]): Convert.ToString(jarr[n]["Remarks"]);
                row["AssignGroupID"] = "1";
                row["AssignRoleID"] = "1";
                // The assignee comes from AssignedUser when present, else from AssignUserID.
                // Either way it must parse as an integer.
                row["AssignUserID"] = jarr[n].ContainsKey("AssignedUser") ? Convert.ToInt32(jarr[n]["AssignedUser"]) : Convert.ToInt32(jarr[n]["AssignUserID"]);
                row["Activity"] = "";
                row["AttachmentXML"] = jarr[n].ContainsKey("AttachmentData") ? Convert.ToString(jarr[n]["AttachmentData"]) : Convert.ToString(jarr[n]["AttachmentXML"]);
                // Maps the numeric status to its text: 412 gives Open, 413 Close, 8 Confirmed and
                // 414 Re-Schedule. Any other code leaves the Status column unassigned. For
                // example, STATUS "413" sets schStatus to 413 and Status to "Close".
                if ((jarr[n].ContainsKey("STATUS") ? Convert.ToInt32(jarr[n]["STATUS"]) : Convert.ToInt32(jarr[n]["SchStatus"])) == 412)
                {
                    row["Status"] = "Open";
                }
                else if((jarr[n].ContainsKey("STATUS") ? Convert.ToInt32(jarr[n]["STATUS"]) : Convert.ToInt32(jarr[n]["SchStatus"])) == 413)
                {
                    row["Status"] = "Close";
                }
                else if ((jarr[n].ContainsKey("STATUS") ? Convert.ToInt32(jarr[n]["STATUS"]) : Convert.ToInt32(jarr[n]["SchStatus"])) == 8)
                {
                    row["Status"] = "Confirmed";
                }
                else if ((jarr[n].ContainsKey("STATUS") ? Convert.ToInt32(jarr[n]["STATUS"]) : Convert.ToInt32(jarr[n]["SchStatus"])) == 414)
                {
                    row["Status"] = "Re-Schedule";
                } 
                // Form control values are laid over the row after the JSON fields. A control whose
                // SysColumnName matches a column set above replaces that value. Fields does not
                // depend on n, so every row gets the same control values. Controls of types not
                // listed here are skipped.
                for (int i = 0; i < Fields.Count; i++)
                {
                    PactControlData cntrl1 = Fields[i];
                    if (cntrl1 is PactTextBoxData)
                    {

                        txtdata = (PactTextBoxData)cntrl1;
                        row[txtdata.SysColumnName] = txtdata.Text;

                    }
                    else if (cntrl1 is PactDateTimeData)
                    {
                        datetimedata = (PactDateTimeData)cntrl1;
                        row[datetimedata.SysColumnName] = datetimedata.Date;
                    }
                    else if (cntrl1 is PactDatePickerData)
                    {
                        datedata = (PactDatePickerData)cntrl1;
                        row[datedata.SysColumnName] = datedata.Date;
                    }
                    else if (cntrl1 is PactComboBoxData)
                    {
                        cmblkdata = (PactComboBoxData)cntrl1;
                        row[cmblkdata.SysColumnName] = cmblkdata.SelectedValue;
                    }
                    else if(cntrl1 is PactComboTextData)
                    {
                        cmblktxt = (PactComboTextData)cntrl1;
                        row[cmblktxt.SysColumnName] = cmblktxt.TextBox.Text;
                    }
                    else if (cntrl1 is PactTextAreaData)
                    {
                        txtareadata = (PactTextAreaData)cntrl1;
                        row[txtareadata.SysColumnName] = txtareadata.Text;
                    }
                    else if (cntrl1 is PactListBoxData)
                    {
                        // A list box fills two columns: SysColumnName plus "_Key" gets the
                        // selected value and SysColumnName gets the display text. For example,
                        // SysColumnName "Region" writes Region_Key and Region.
                        cmbdata = (PactListBoxData)cntrl1;
                        string key = cmbdata.SysColumnName + "_Key";
                        row[key] = cmbdata.SelectedValue;
                        row[cmbdata.SysColumnName] = cmbdata.Text;
                    }


                }
                // The row joins the table only after every field is set, so a row that fails
                // part-way is never added.
                dt.Rows.Add(row);
            }

       
            return dt;
        }

        /// <summary>
        /// Expects a JSON object with CompanyID, UserID, CCID and ActivityID, all numeric text. The
        /// handler's result string is passed back as it is.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteActivity(string DelActivityarray)
        {
            try
            {
                Dictionary<string, string> jarr = JsonConvert.DeserializeObject<Dictionary<string, string>>(DelActivityarray);
                long int64retVal = 0;
                SessionManager.CompanyIndex = Convert.ToInt32(jarr["CompanyID"]);
                SessionManager.UserID = Convert.ToInt32(jarr["UserID"]);
                int CCID = Convert.ToInt32(jarr["CCID"]);
                int ActivityID = Convert.ToInt32(jarr["ActivityID"]);
                // The handler reads parameters by position: ActivityID, then CCID, then the user
                // id. Changing this order changes what the handler receives.
                ArrayList parms = new ArrayList();
                parms.Add(ActivityID);
                parms.Add(CCID);
                parms.Add(SessionManager.UserID);
                PACT.DBHandler.DBHandler dBHandler = new PACT.DBHandler.DBHandler();
                // int64retVal is filled by reference but not used in the response.
                string result = dBHandler.DeleteActivity(SessionManager.CompanyIndex, parms, ref int64retVal);
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch(Exception e)
            {
                // Only the stack trace is logged. The caller gets a fixed message with status OK
                // instead of an error status.
                Logger.ErrorLog("Activity::DeleteActivity" + e.StackTrace.ToString());
                return Request.CreateResponse(HttpStatusCode.OK, "Error while deleting the Activity");
            }
        }

        /// <summary>
        /// Lists rows of CRM_Activities. NodeID 0 returns every row plus ActualCloseDate1,
        /// StartDate1 and EndDate1, which are those columns converted to datetime. Any other NodeID
        /// returns only matching rows without the extra columns. For example, NodeID 5 builds
        /// "where NodeID=5".
        /// </summary>
        [HttpGet]
        public HttpResponseMessage LoadTasks(int CompanyIndex,int UserID,int CostCenterID,int NodeID)
        {
            try
            {
                PACT.DBHandler.DBHandler dBHandler = new PACT.DBHandler.DBHandler();
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
                DataSet dstask = null;
                if (NodeID == 0)
                {  
                    dstask = new ReportLayout().GetDataSet("select *,convert(datetime,ActualCloseDate) ActualCloseDate1,convert(datetime,StartDate) StartDate1,convert(datetime,EndDate) EndDate1 from CRM_Activities with(nolock)");
                }
                else
                { 
                    dstask = new ReportLayout().GetDataSet("select * from CRM_Activities with(nolock) where NodeID=" + NodeID + "" ?? "");
                }
                // An empty result and any exception both answer with the same "No Activities
                // Exists" text.
                if (dstask != null && dstask.Tables.Count > 0 && dstask.Tables[0].Rows.Count > 0)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, dstask.Tables[0]);
                }
                return Request.CreateResponse(HttpStatusCode.OK, "No Activities Exists");
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "No Activities Exists");
            }
        }
        #endregion
        #region Get Favorites
        /// <summary>
        /// FavID 0 returns the list of favorites with a default flag. A nonzero FavID returns that
        /// favorite's entries, filtered to those shown on mobile. Any exception, including a
        /// missing second result table, yields "No Favorites".
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetFavorites(string FavName,int FavID, int CompanyIndex, int UserID, int RoleID, int LanguageID)
        {
            int favRelevanceID = 0;
            try
            {
                DataTable dt = new DataTable("Favorites");
                DataRow dr;
                PACT.DBHandler.DBHandler dBHandler = new PACT.DBHandler.DBHandler();
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID= LanguageID;
                // FavName may arrive quoted with escaped quotes, like the JSON arguments, and is
                // unescaped the same way.
                FavName = FavName.Replace("\\\"", "\"");
                FavName = FavName.Trim('"');
                 
                // The handler takes these values by position: name, id, user, role, language.
                ArrayList arridxParams = new ArrayList();
                arridxParams.Add(FavName);
                arridxParams.Add(FavID);
                arridxParams.Add(UserID);
                arridxParams.Add(RoleID);
                arridxParams.Add(LanguageID);
                DataSet ds = dBHandler.GetFavorites(SessionManager.CompanyIndex, arridxParams);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // The list form has columns ID, FavName and FavDefID. The default id is the
                    // first FavID of the second result table; if that table is empty, it is the
                    // first listed ID. For example, with the second table empty and IDs 7 and 9,
                    // row 7 gets FavDefID 1 and row 9 gets 0.
                    if (FavID == 0)
                    {
                        dt.Columns.Add("ID", typeof(int));
                        dt.Columns.Add("FavName", typeof(string));
                        dt.Columns.Add("FavDefID", typeof(int));
                        if (ds.Tables[1].Rows.Count > 0)
                        {
                            favRelevanceID =Convert.ToInt32(ds.Tables[1].Rows[0]["FavID"].ToString()) ;
                        }
                        else if (ds.Tables[0].Rows.Count > 0)
                        {
                            favRelevanceID = Convert.ToInt32(ds.Tables[0].Rows[0]["ID"].ToString());
                        }

                        for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                        {
                            dr = dt.NewRow();
                            dr["ID"] = Convert.ToInt32(ds.Tables[0].Rows[j]["ID"].ToString());
                            dr["FavName"] = ds.Tables[0].Rows[j]["FavName"].ToString();
                            if (Convert.ToInt32(ds.Tables[0].Rows[j]["ID"].ToString()) == favRelevanceID)
                            {
                                dr["FavDefID"] = 1;
                            }
                            else
                            {
                                dr["FavDefID"] = 0;
                            }
                            dt.Rows.Add(dr);
                        }
                        // Returns straight away, so the mobile filter below never applies to the
                        // list form.
                        return Request.CreateResponse(HttpStatusCode.OK, dt);
                    }
                    else
                    {
                        // The detail form copies every source column as a string column. It then
                        // adds TabID and ShowInMobile, which are filled from the ribbon lookup.
                        for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                        {
                            dt.Columns.Add(ds.Tables[0].Columns[j].ColumnName.ToString());
                        }
                        dt.Columns.Add("TabID");
                        dt.Columns.Add("ShowInMobile");
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            dr = dt.NewRow();
                            for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                            {
                                dr[ds.Tables[0].Columns[j].ColumnName] = ds.Tables[0].Rows[i][j].ToString();
                            }
                            //Condition to show only fav which has checked IsMobile
                            try
                            {
                                SessionManager.UserID = UserID;
                                SessionManager.CompanyIndex = CompanyIndex;
                                DataSet dataset=new DataSet();
                                // Entries whose ScreenName is "Reports" are matched in
                                // ADM_RibbonView by FeatureActionID, all others by FeatureID. Only
                                // the first matching row is used, and isnull turns missing values
                                // into 0.
                                if (ds.Tables[0].Rows[i]["ScreenName"].ToString() == "Reports")
                                {
                                    dataset = new ReportLayout().GetDataSet("Select isnull(TabID,0) TabID,isnull(ShowInMobile,0) ShowInMobile from ADM_RibbonView where FeatureActionID=" + ds.Tables[0].Rows[i]["FeatureActionID"].ToString() + "" ?? "");
                                }
                                else
                                {
                                    dataset = new ReportLayout().GetDataSet("Select isnull(TabID,0) TabID,isnull(ShowInMobile,0) ShowInMobile from ADM_RibbonView where FeatureID=" + ds.Tables[0].Rows[i]["FeatureID"].ToString() + "" ?? "");
                                }
                                if (dataset != null && dataset.Tables.Count > 0 && dataset.Tables[0].Rows.Count > 0)
                                {
                                    dr["TabID"] = Convert.ToString(dataset.Tables[0].Rows[0]["TabID"].ToString());
                                    dr["ShowInMobile"] = Convert.ToString(dataset.Tables[0].Rows[0]["ShowInMobile"].ToString());
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                            dt.Rows.Add(dr);
                        }
                    }
                    if (dt.Rows.Count > 0)
                    {
                        // To Show the Mobile View only if the Mobile Check Box is Clicked in the Favourite
                        DataView dataview= dt.AsDataView();
                        // Keeps only rows whose ShowInMobile equals 1. If none match, an empty
                        // table is returned, not the "No Favorites" text.
                        dataview.RowFilter = "ShowInMobile=1";
                        return Request.CreateResponse(HttpStatusCode.OK, dataview.ToTable());
                    }
                }
                
                // Reached when the handler returns no rows, or when the detail form produced no
                // rows at all.
                return Request.CreateResponse(HttpStatusCode.OK, "No Favorites");
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "No Favorites");
            }
        }
        #endregion
        #region CostCenters
        /// <summary>
        /// Returns the CostCenterID and DocumentName of every ADM_DocumentTypes row, renamed
        /// CostCenterId and CostCenterName. There is no try block, so a database exception leaves
        /// the action unhandled.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCostCenterNames(int CompanyIndex,string UserName)
        {

                UserName = UserName.Replace("\\\"", "\"");
                UserName = UserName.Trim('"');

                SessionManager.CompanyIndex = CompanyIndex;
                // User and language are fixed at 1 here rather than taken from the caller.
                SessionManager.UserID = 1;
                SessionManager.LanguageID = 1;
                DataSet dataset = new DataSet();
                 dataset = new ReportLayout().GetDataSet("SELECT CostCenterID CostCenterId,DocumentName CostCenterName FROM ADM_DocumentTypes with(nolock) ");  
                if (dataset != null && dataset.Tables.Count > 0 && dataset.Tables[0].Rows.Count > 0)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, dataset.Tables[0]);
                }
                return Request.CreateResponse(HttpStatusCode.OK, "No CostCenters");
             
        }
        #endregion
        #region Is BatchwiseProduct
        /// <summary>
        /// Answers with the text "True" only when the product's ProductTypeID is 5. An unknown
        /// product or any other type gives "False". An exception gives "ErrorMessage:" followed by
        /// its message.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage IsBatchWiseProduct(int CompanyIndex,int ProductID,int UserID,int LanguageID)
        {
            try
            {
                PACT.DBHandler.DBHandler dBHandler = new PACT.DBHandler.DBHandler();
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
                SessionManager.LanguageID = LanguageID;
                DataSet dataset = new ReportLayout().GetDataSet("select ProductID,ProductName,ProductTypeID from INV_Product with (nolock) where ProductID=" + ProductID + "" ?? "");
                if(dataset != null && dataset.Tables.Count > 0 && dataset.Tables[0].Rows.Count > 0)
                {
                    if(dataset.Tables[0].Rows[0]["ProductTypeID"].ToString() == "5")
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, "True");//Batchwise Product
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, "False");

                }
                return Request.CreateResponse(HttpStatusCode.OK, "False");
            }
            catch(Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + e.Message);
            }
        }
        #endregion
        #region GetBatchWiseQOH
        /// <summary>
        /// Expects a JSON object with CompanyID, UserID, RoleID, LangID and Query. The unescaped
        /// query goes to the handler together with user, role and language, in that order.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBatchWiseQOH(string Referencearray)
        {
            try
            {
                List<List<Dictionary<string, string>>> jarrnew = new List<List<Dictionary<string, string>>>();
                Dictionary<string, string> jarr = JsonConvert.DeserializeObject<Dictionary<string, string>>(Referencearray);
                // Session values must be set before the handler call that follows.
                PACT.COMMON.SessionManager.IsWebApplication = true;
                PACT.COMMON.SessionManager.CompanyIndex = Convert.ToInt32(jarr["CompanyID"]);
                PACT.COMMON.SessionManager.UserID = Convert.ToInt32(jarr["UserID"]);
                PACT.COMMON.SessionManager.RoleID = Convert.ToInt32(jarr["RoleID"]);
                PACT.COMMON.SessionManager.LanguageID = Convert.ToInt32(jarr["LangID"]);
                ArrayList arr = new ArrayList();
                string query = Convert.ToString(jarr["Query"]);
                query = query.Replace("\\\"", "\"");
                query = query.Trim('"');
                arr.Add(query);
                arr.Add(PACT.COMMON.SessionManager.UserID);
                arr.Add(PACT.COMMON.SessionManager.RoleID);
                arr.Add(PACT.COMMON.SessionManager.LanguageID);
                PACT.DBHandler.DBHandler dBHandler = new PACT.DBHandler.DBHandler();
                DataSet ds = dBHandler.GetDataSet(PACT.COMMON.SessionManager.CompanyIndex, arr);
                Double dob;
                // Only the first cell of the first row counts. If it parses as a double it is
                // returned as a number, so "12.5" gives 12.5. Otherwise, or when there are no
                // rows, the text "0" is returned.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && double.TryParse(ds.Tables[0].Rows[0][0].ToString(), out dob))
                {

                    return Request.CreateResponse(HttpStatusCode.OK, Convert.ToDouble(ds.Tables[0].Rows[0][0].ToString()));
                }
                return Request.CreateResponse(HttpStatusCode.OK, "0");
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + e.Message);
            }
        }
        #endregion
        #region SetBatch
        /// <summary>
        /// Reads the batch fields from one JSON object; every key indexed below must be present.
        /// The code before the try block is not protected: a missing key or bad number throws out
        /// of the action. Only the save call answers with the fixed error text.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage QuickAddBatch(string Batcharray)
        {
            PACT.COMMON.Logger.InfoLog("ControlGenerator:: Inside QuickAddBatch");
            Dictionary<string, string> jarrnew = JsonConvert.DeserializeObject<Dictionary<string, string>>(Batcharray); 
            PACT.MODEL.Batch objBatch = new Batch();
            BatchNumberViewModel objBatchNo = new BatchNumberViewModel();

            PACT.COMMON.SessionManager.CompanyIndex = Convert.ToInt32(jarrnew["CompanyID"]);
            PACT.COMMON.SessionManager.UserName = Convert.ToString(jarrnew["UserName"]);
            PACT.COMMON.SessionManager.UserID = Convert.ToInt32(jarrnew["UserID"]);
            PACT.COMMON.SessionManager.RoleID = Convert.ToInt32(jarrnew["RoleID"]);
            PACT.COMMON.SessionManager.LanguageID = Convert.ToInt32(jarrnew["LanguageID"]);

            // Both objects are newly built in this method, so which branch runs depends on their
            // initial state. In the auto-code branch, SetAutoCodeParams fills BatchCode,
            // CodePrefix and CodeNumber of objBatch through ref parameters, using the
            // code-definition rows read here; its returned string is not used.
            if (objBatch.BatchID == 0 && objBatchNo.ControlGen != null)
            {
                DataSet ds = new ReportLayout().GetDataSet("select * from com_costcentercodedef WHERE CostCenterID=16");
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    string strval = objBatchNo.ControlGen.SetAutoCodeParams(objBatchNo.BatchCode, objBatch.BatchGroup, ds.Tables[0], ref objBatch.BatchCode, ref objBatch.CodePrefix, ref objBatch.CodeNumber);
                };
            }
            else
            {
                // With neither a prefix nor a suffix visible, the batch code is taken from the
                // request. Otherwise it is prefix, text and suffix joined together.
                if(objBatchNo.BatchCode.PrefixVisibility == false && objBatchNo.BatchCode.SuffixVisibility == false)
                {
                    objBatch.BatchCode = jarrnew["BatchCode"];
                }
                else
                {
                    objBatch.BatchCode = objBatchNo.BatchCode.PrefixCode + objBatchNo.BatchCode.Text + objBatchNo.BatchCode.SuffixCode;
                }                
            }

            // Each query field is unescaped like the other JSON inputs. The value "-1" means there
            // is no query and becomes an empty string.
            jarrnew["StaticFieldsQuery"] = jarrnew["StaticFieldsQuery"].Replace("\\\"", "\"");
            jarrnew["StaticFieldsQuery"] = jarrnew["StaticFieldsQuery"].Trim('"');
            if (jarrnew["StaticFieldsQuery"].ToString() == "-1")
            {
                jarrnew["StaticFieldsQuery"] = "";
            }
            jarrnew["CustomFieldsQuery"] = jarrnew["CustomFieldsQuery"].Replace("\\\"", "\"");
            jarrnew["CustomFieldsQuery"] = jarrnew["CustomFieldsQuery"].Trim('"');
            if (jarrnew["CustomFieldsQuery"].ToString() == "-1")
            {
                jarrnew["CustomFieldsQuery"] = "";
            }
            jarrnew["CustomCostCenterFieldsQuery"] = jarrnew["CustomCostCenterFieldsQuery"].Replace("\\\"", "\"");
            jarrnew["CustomCostCenterFieldsQuery"] = jarrnew["CustomCostCenterFieldsQuery"].Trim('"');
            if (jarrnew["CustomCostCenterFieldsQuery"].ToString() == "-1")
            {
                jarrnew["CustomCostCenterFieldsQuery"] = "";
            }
              
            // The save call reads parms by position, as the trailing comments mark. The order is
            // BatchID, IsBatchSeqNoExists, the nine batch values, false, the three queries, the
            // batch code, an empty string, 0, CompanyGUID, the existing GUID, and then user name,
            // id, role and language.
            ArrayList parms = new ArrayList();
            ArrayList arraylist = new ArrayList();
            arraylist.Add(jarrnew["BatchNo"]);
            arraylist.Add(jarrnew["FromDate"]);
            arraylist.Add(jarrnew["ExpDate"]);
            arraylist.Add(jarrnew["BatMRate"]);
            arraylist.Add(jarrnew["BatRRate"]);
            arraylist.Add(jarrnew["BatSRate"]);
            arraylist.Add(jarrnew["ProductID"]);
            arraylist.Add(jarrnew["RetestDate"]);
            arraylist.Add(jarrnew["SelectedNodeID"]);
            parms.Add(jarrnew["BatchID"]); //@BatchID
            parms.Add(jarrnew["IsBatchSeqNoExists"]);
            // AddRange puts the nine batch values in one after another rather than as one nested
            // list.
            parms.AddRange(arraylist); //@BatchNumber
            parms.Add(false); //@BatchNumberForedit
            parms.Add(jarrnew["StaticFieldsQuery"]);
            parms.Add(jarrnew["CustomFieldsQuery"]);
            parms.Add(jarrnew["CustomCostCenterFieldsQuery"]);
            // The request's BatchCode is sent when objBatch has a code; otherwise an empty string
            // is sent.
            parms.Add(objBatch.BatchCode != null ? jarrnew["BatchCode"] : "");
            parms.Add(objBatch.CodePrefix != null ? "" : "");
            parms.Add(0);
            parms.Add(jarrnew["CompanyGUID"]);
            // An existing batch, one with BatchID above 0, sends its stored GUID (isnull turns a
            // null GUID into an empty string). A new batch sends an empty string in that position.
            if (Convert.ToInt32(jarrnew["BatchID"]) > 0)
            {
                DataSet ds = new ReportLayout().GetDataSet("select isnull(GUID,'') GUID FROM [INV_Batches]  WITH(NOLOCK) WHERE BatchID=" + Convert.ToInt32(jarrnew["BatchID"]) + "");
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    parms.Add(ds.Tables[0].Rows[0]["GUID"].ToString());
                }

            }
            else
            {
                parms.Add("");
            }
          
            parms.Add(PACT.COMMON.SessionManager.UserName); //@UserName
            parms.Add(PACT.COMMON.SessionManager.UserID); //@UserID
            parms.Add(PACT.COMMON.SessionManager.RoleID); //@RoleID
            parms.Add(PACT.COMMON.SessionManager.LanguageID);//@LanguageID

            long int64retVal = -1;


            try
            {
                PACT.DBHandler.DBHandler dBHandler = new PACT.DBHandler.DBHandler();
                // The out value int64retVal is not used. The handler's result string becomes the
                // response body.
                string result = dBHandler.SetQuickBatch(PACT.COMMON.SessionManager.CompanyIndex, parms, out int64retVal);
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception e)
            {
                // Any failure in the save call answers with this fixed text and status OK; the
                // exception itself is not logged.
                return Request.CreateResponse(HttpStatusCode.OK, "Error While Saving the Batch");
            }

        }
        #endregion

    } 
}
