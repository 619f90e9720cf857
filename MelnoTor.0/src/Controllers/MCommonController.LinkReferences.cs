/*
 * Serves Web API endpoints that look up reference data, code/name pairs and formula results for
 * client forms. Most endpoints parse a JSON string of string values or take query arguments, and
 * copy the company, user, language and sometimes role values into the shared SessionManager before
 * calling DBHandler or ReportLayout. Database calls take a positional ArrayList of arguments. The
 * first row of each returned table is flattened into a string-to-string dictionary, and that
 * dictionary is wrapped in nested lists. Every response produced here uses status 200, including
 * most failure paths, and those paths return empty or partial data instead.
 */
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

using Newtonsoft.Json;

using PACT.VIEWMODEL;
using PACT.VIEWMODEL.Report;

using ExpnParseEval;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// Returns the first row of the first table from DBHandler.GetCCListViewDataID as a
        /// column-name-to-string dictionary, wrapped twice as [[{...}]]. If the data set is null or
        /// has no tables, the method returns null rather than a response object. Any exception,
        /// including a missing JSON key or an empty first table, is answered with the flat
        /// ResultList instead.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetCCListViewDataID(string CCListViewDataXML)
        {

            string strSelect = "";            
                     
            List<Dictionary<string, string>> ResultList = new List<Dictionary<string, string>>();
            var ResultNestedList = new List<List<Dictionary<string, string>>>();
            Dictionary<string, string> ResultDict = new Dictionary<string, string>();

            System.Data.DataSet DS = new System.Data.DataSet();
            DBHandler dBHandler = new DBHandler();
            try
            {
                // The parameter is parsed as a flat JSON object whose values are strings. A
                // missing key makes the indexer throw KeyNotFoundException, which the catch below
                // handles.
                var json = JsonConvert.DeserializeObject<Dictionary<string, string>>(CCListViewDataXML);

                // The session values are set first because UserID and LanguageID are read back
                // from SessionManager when the argument list is built.
                SessionManager.CompanyIndex = Convert.ToInt32(json["CompanyID"]);
                SessionManager.UserID = Convert.ToInt32(json["UserID"]);
                SessionManager.LanguageID = Convert.ToInt32(json["LangID"]);

                // Five positional arguments in this order: cost center, type, value, user,
                // language. For example, {"CostCenterID":"2","TypeID":"1","Value":"x",...} gives
                // [2, 1, "x", UserID, LanguageID].
                ArrayList arrayList = new ArrayList();
                arrayList.Add(Convert.ToInt32(json["CostCenterID"]));
                arrayList.Add(Convert.ToInt32(json["TypeID"]));
                arrayList.Add(Convert.ToString(json["Value"]));
                arrayList.Add(SessionManager.UserID);
                arrayList.Add(SessionManager.LanguageID);

                DS = dBHandler.GetCCListViewDataID(SessionManager.CompanyIndex, arrayList);
                // A data set whose first table has no rows passes this check. The read of Rows[0]
                // below then throws, and the catch handles it.
                if (DS != null && DS.Tables.Count > 0)
                {
                    DataTable tblResult = new DataTable();
                    tblResult = DS.Tables[0];
                    

                    // Only row 0 is read. Each column name becomes a key, and each value is turned
                    // into a string with ToString, so a DBNull value becomes an empty string.
                    for (int j = 0; j < tblResult.Columns.Count; j++)
                    {
                        ResultDict.Add(tblResult.Columns[j].ColumnName, tblResult.Rows[0][tblResult.Columns[j].ColumnName].ToString());
                    }
                    ResultList.Add(ResultDict);
                }
                else
                {
                    return null;
                }

                // The final shape is a list holding one list that holds one dictionary.
                ResultNestedList.Add(ResultList);

                return Request.CreateResponse(HttpStatusCode.OK, ResultNestedList);
            }
            catch (Exception EX)
            {
                // This path responds with the single-level list, which has one less level of
                // nesting than the success path. It is empty if the failure happened before
                // ResultDict was added.
                return Request.CreateResponse(HttpStatusCode.OK, ResultList);
            }
        }
        /// <summary>
        /// This web API is used to GetLink References
        /// </summary>
        /// <param name="Referencearray">Inputs-CCID,DocID,AccID,NodeId,dt,DefProfID,cc</param>
        /// <returns>Reference data of each node and account</returns>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage GetOLLinkReferenceData([FromBody]GetLinkRefDetails Referencearray)
        {
            // Each element added here stands for one account/node pair that produced data: [
            // [merged row dictionary], [ {"ProductID": "node~account"} ] ]. Any exception is
            // logged and swallowed. The pairs already collected are still returned with status
            // 200.
            List<List<List<Dictionary<string, string>>>> ResultNestedList = new List<List<List<Dictionary<string, string>>>>();
            try
            {
                // Refarray carries the JSON text. A null body makes this line throw, and the
                // request then ends with an empty result.
                string Refarray = Referencearray.Refarray;
                Logger.DebugLog("GetLinkRef", "GetLinkRef", "start");
                var json = JsonConvert.DeserializeObject<Dictionary<string, string>>(Refarray);
                //Retrieve multiname refrences
                List<List<Dictionary<string, string>>> NestedSubList = new List<List<Dictionary<string, string>>>();
                List<Dictionary<string, string>> SubList = new List<Dictionary<string, string>>();
                Dictionary<string, string> SubDict = new Dictionary<string, string>();
                // RoleID is set here as well as in the other lookups, because it is the last entry
                // of the GetReferenceData argument list.
                SessionManager.IsWebApplication = true;
                SessionManager.CompanyIndex = Convert.ToInt32(json["CompanyID"]);
                SessionManager.UserID = Convert.ToInt32(json["UserID"]);
                SessionManager.RoleID = Convert.ToInt32(json["RoleID"]);
                SessionManager.LanguageID = Convert.ToInt32(json["LangID"]);
                string NodeId = "";
                string AccountID = "";
                AccountID = json["AccID"];
                NodeId = json["NodeId"];
                // An empty AccID means no database call is made and the response is an empty list.
                // NodeId is only read inside this branch.
                if (AccountID.ToString() != "")
                {
                    ArrayList arrayList;
                    // Both keys hold comma-separated lists. With AccID "5,7" and NodeId "10,11",
                    // the outer loop runs over accounts and the inner loop over nodes. That gives
                    // up to four calls, in the order 10~5, 11~5, 10~7, 11~7.
                    string[] ids = AccountID.Split(',');
                    string[] Nodes = NodeId.Split(',');
                    for (int k = 0; k < ids.Length; k++)
                    {
                        Logger.DebugLog("GetLinkRef", "GetLinkRef", ids[k].ToString());
                        // Negative account ids are skipped without any query. A non-numeric id
                        // throws here, which stops every remaining pair. Earlier results are kept.
                        if (Convert.ToInt32(ids[k]) >= 0)
                        {
                            for (int i = 0; i < Nodes.Length; i++)
                            {
                                // New containers are built for every pair, so each result entry
                                // owns its own dictionary. Reusing one dictionary would make the
                                // first column Add throw a duplicate-key error on the second pair.
                                NestedSubList = new List<List<Dictionary<string, string>>>();
                                SubList = new List<Dictionary<string, string>>();
                                SubDict = new Dictionary<string, string>();
                                arrayList = new ArrayList();
                                // There are 18 positional entries in this order: cost center
                                // column, document, node, date, account, cc, default profile,
                                // eight fixed filler values, then user, language and role. Nothing
                                // names the entries, so inserting or removing one shifts every
                                // entry after it.
                                arrayList.Add(Convert.ToInt64(json["CostCenterColId"]));
                                arrayList.Add(Convert.ToInt64(json["DocId"]));
                                arrayList.Add(Convert.ToInt64(Nodes[i]));
                                // The date is parsed with the current culture and passed on as
                                // text in day/abbreviated-month/year form. An unparsable dt throws
                                // and ends the whole request.
                                arrayList.Add(Convert.ToDateTime(json["dt"]).ToString("dd/MMM/yyyy"));
                                arrayList.Add(Convert.ToInt64(ids[k]));
                                arrayList.Add(Convert.ToString(json["cc"]));
                                arrayList.Add(Convert.ToString(json["DefaultProfileID"]));

                                // These eight filler values are fixed for every call and are the
                                // same across all three reference methods in this file.
                                arrayList.Add("0");
                                arrayList.Add("0");
                                arrayList.Add("0");
                                arrayList.Add(null);
                                arrayList.Add("0");
                                arrayList.Add("0");
                                arrayList.Add("0");
                                arrayList.Add("");
                                arrayList.Add(SessionManager.UserID);
                                arrayList.Add(SessionManager.LanguageID);
                                arrayList.Add(SessionManager.RoleID);
                                System.Data.DataSet ds = new System.Data.DataSet();
                                DBHandler dBHandler = new DBHandler();
                                // A new DBHandler is created for every pair, so each database call
                                // is independent of the others.
                                ds = dBHandler.GetReferenceData(SessionManager.CompanyIndex, arrayList);
                                // Only the first table's row count decides whether a pair produces
                                // an entry. This means the result can hold fewer entries than
                                // there are pairs. A non-null set with no tables throws here.
                                if (ds != null && ds.Tables[0].Rows.Count > 0)
                                {
                                    DataTable tbl = ds.Tables[0];
                                    // Every column of the first table's first row is copied.
                                    // Because this dictionary is new, these Adds cannot collide.
                                    for (int j = 0; j < tbl.Columns.Count; j++)
                                    {
                                        SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                                    }
                                    // In this method Tables[n] is merged only when the set holds
                                    // at least n+2 tables. For example, a set of three tables
                                    // merges Tables[0] and Tables[1].
                                    if (ds.Tables.Count > 2)
                                    {
                                        tbl = ds.Tables[1];
                                        if (tbl.Rows.Count > 0)
                                        {
                                            for (int j = 0; j < tbl.Columns.Count; j++)
                                            {
                                                // When two tables share a column name, the table
                                                // merged earlier keeps its value and the later one
                                                // is ignored.
                                                if (!SubDict.ContainsKey(tbl.Columns[j].ColumnName))
                                                {
                                                    SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                                                }
                                            }
                                        }
                                    }
                                    if (ds.Tables.Count > 3)
                                    {
                                        tbl = ds.Tables[2];
                                        if (tbl.Rows.Count > 0)
                                        {
                                            for (int j = 0; j < tbl.Columns.Count; j++)
                                            {
                                                if (!SubDict.ContainsKey(tbl.Columns[j].ColumnName))
                                                {
                                                    SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                                                }
                                            }
                                        }
                                    }
                                    if (ds.Tables.Count > 4)
                                    {
                                        tbl = ds.Tables[3];
                                        if (tbl.Rows.Count > 0)
                                        {
                                            for (int j = 0; j < tbl.Columns.Count; j++)
                                            {
                                                if (!SubDict.ContainsKey(tbl.Columns[j].ColumnName))
                                                {
                                                    SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                                                }
                                            }
                                        }
                                    }
                                    SubList.Add(SubDict);
                                    NestedSubList.Add(SubList);
                                    // The second inner list tags the entry with its pair, so node
                                    // 10 and account 5 give "10~5". This lets the caller match
                                    // rows back to its inputs.
                                    Dictionary<string, string> SubDict2 = new Dictionary<string, string>();
                                    SubDict2.Add("ProductID", Nodes[i].ToString() + "~" + ids[k].ToString());
                                    List<Dictionary<string, string>> SubList2 = new List<Dictionary<string, string>>();
                                    SubList2.Add(SubDict2);
                                    NestedSubList.Add(SubList2);
                                    ResultNestedList.Add(NestedSubList);
                                }
                            }
                        }
                    }
                }
                Logger.DebugLog("GetLinkRef", "GetLinkRef", "end");
            }
            catch (Exception e)
            {
               
                // The message and stack trace are logged. Execution then falls through to the
                // normal response with whatever was collected before the failure.
                Logger.DebugLog("GetLinkRefEX", "GetLinkRefEX", e.Message + e.StackTrace);
            }

            

            return Request.CreateResponse(HttpStatusCode.OK, ResultNestedList);
        }
        /// <summary>
        /// Follows the same flow as GetOLLinkReferenceData, but loops only over the comma-separated
        /// NodeId list. The account slot is fixed to 0, and each entry is tagged with {"AccountID":
        /// node}. Its errors are also logged and swallowed, so partial results are returned with
        /// status 200.
        /// </summary>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage GetOLAccLinkReferenceData([FromBody]GetLinkRefDetails Referencearray)
        {
            List<List<List<Dictionary<string, string>>>> ResultNestedList = new List<List<List<Dictionary<string, string>>>>();
            try
            {
                string Refarray = Referencearray.Refarray;
                // The entire raw request string is logged before it is parsed.
                Logger.DebugLog("GetAccLinkRef", "GetAccLinkRef", Refarray);
                var json = JsonConvert.DeserializeObject<Dictionary<string, string>>(Refarray);
                //Retrieve multiname refrences
                List<List<Dictionary<string, string>>> NestedSubList = new List<List<Dictionary<string, string>>>();
                List<Dictionary<string, string>> SubList = new List<Dictionary<string, string>>();
                Dictionary<string, string> SubDict = new Dictionary<string, string>();
                SessionManager.IsWebApplication = true;
                SessionManager.CompanyIndex = Convert.ToInt32(json["CompanyID"]);
                SessionManager.UserID = Convert.ToInt32(json["UserID"]);
                SessionManager.RoleID = Convert.ToInt32(json["RoleID"]);
                SessionManager.LanguageID = Convert.ToInt32(json["LangID"]);

                   string NodeId = "";

                
                NodeId = json["NodeId"];
                    // An empty NodeId means nothing is queried and the response is an empty list.
                    if (NodeId.ToString() != "")
                    {
                        ArrayList arrayList;
                        string[] Nodes = NodeId.Split(',');

                            // A NodeId of "4,9" gives up to two calls with nodes 4 and 9. A
                            // non-numeric entry throws at Convert.ToInt64 and ends the loop.
                            for (int i = 0; i < Nodes.Length; i++)
                            {
                                Logger.DebugLog("GetAccLinkRef", "GetAccLinkRef", Nodes[i].ToString());
                                NestedSubList = new List<List<Dictionary<string, string>>>();
                                SubList = new List<Dictionary<string, string>>();
                                SubDict = new Dictionary<string, string>();
                                arrayList = new ArrayList();
                                arrayList.Add(Convert.ToInt64(json["CostCenterColId"]));
                                arrayList.Add(Convert.ToInt64(json["DocId"]));
                                arrayList.Add(Convert.ToInt64(Nodes[i]));
                                arrayList.Add(Convert.ToDateTime(json["dt"]).ToString("dd/MMM/yyyy"));
                                // The account argument is a boxed int 0 here, whereas the other
                                // reference methods pass a long.
                                arrayList.Add(0);
                                arrayList.Add(Convert.ToString(json["cc"]));
                                arrayList.Add(Convert.ToString(json["DefaultProfileID"]));

                                arrayList.Add("0");
                                arrayList.Add("0");
                                arrayList.Add("0");
                                arrayList.Add(null);
                                arrayList.Add("0");
                                arrayList.Add("0");
                                arrayList.Add("0");
                                arrayList.Add("");
                                arrayList.Add(SessionManager.UserID);
                                arrayList.Add(SessionManager.LanguageID);
                                arrayList.Add(SessionManager.RoleID);
                                System.Data.DataSet ds = new System.Data.DataSet();
                                DBHandler dBHandler = new DBHandler();
                                ds = dBHandler.GetReferenceData(SessionManager.CompanyIndex, arrayList);
                                // As in GetOLLinkReferenceData, only the row count of Tables[0]
                                // decides whether a node contributes an entry.
                                if (ds != null && ds.Tables[0].Rows.Count > 0)
                                {
                                DataTable tbl = ds.Tables[0];
                                for (int j = 0; j < tbl.Columns.Count; j++)
                                    {
                                        SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                                    }
                                    // The table thresholds are the same as in
                                    // GetOLLinkReferenceData: Tables[n] is merged only when the
                                    // set holds at least n+2 tables.
                                    if (ds.Tables.Count > 2)
                                    {
                                        tbl = ds.Tables[1];
                                        if (tbl.Rows.Count > 0)
                                        {
                                            for (int j = 0; j < tbl.Columns.Count; j++)
                                            {
                                                if (!SubDict.ContainsKey(tbl.Columns[j].ColumnName))
                                                {
                                                    SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                                                }
                                            }
                                        }
                                    }
                                    if (ds.Tables.Count > 3)
                                    {
                                        tbl = ds.Tables[2];
                                        if (tbl.Rows.Count > 0)
                                        {
                                            for (int j = 0; j < tbl.Columns.Count; j++)
                                            {
                                                if (!SubDict.ContainsKey(tbl.Columns[j].ColumnName))
                                                {
                                                    SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                                                }
                                            }
                                        }
                                    }
                                    if (ds.Tables.Count > 4)
                                    {
                                        tbl = ds.Tables[3];
                                        if (tbl.Rows.Count > 0)
                                        {
                                            for (int j = 0; j < tbl.Columns.Count; j++)
                                            {
                                                if (!SubDict.ContainsKey(tbl.Columns[j].ColumnName))
                                                {
                                                    SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                                                }
                                            }
                                        }
                                    }
                                    SubList.Add(SubDict);
                                    NestedSubList.Add(SubList);
                                    Dictionary<string, string> SubDict2 = new Dictionary<string, string>();
                                    // The node value from the request is stored under the
                                    // "AccountID" key.
                                    SubDict2.Add("AccountID", Nodes[i].ToString());                                    
                                    List<Dictionary<string, string>> SubList2 = new List<Dictionary<string, string>>();
                                    SubList2.Add(SubDict2);
                                    NestedSubList.Add(SubList2);
                                    ResultNestedList.Add(NestedSubList);
                                }
                            }
                        }
                    
                Logger.DebugLog("GetAccLinkRef", "GetAccLinkRef", "end");
            }
            catch (Exception e)
            {
                // The error is logged under its own tag, and the partial list is still returned.
                Logger.DebugLog("GetAccLinkRefEX", "GetAccLinkRefEX", e.Message + e.StackTrace);
            }

            return Request.CreateResponse(HttpStatusCode.OK, ResultNestedList);
        }
        /// <summary>
        /// Looks up reference data for a single node and account pair and returns [[merged
        /// dictionary]], or [] when the first table has no rows. There is no try block, so a
        /// missing key, a bad number or date, or a set with no tables surfaces as an unhandled
        /// exception.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetLinkReferenceData(string Referencearray)
        {
            var json = JsonConvert.DeserializeObject<Dictionary<string, string>>(Referencearray);
            //Retrieve multiname refrences
            List<List<Dictionary<string, string>>> NestedSubList = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> SubList = new List<Dictionary<string, string>>();
            Dictionary<string, string> SubDict = new Dictionary<string, string>();
            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = Convert.ToInt32(json["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(json["UserID"]);
            SessionManager.RoleID = Convert.ToInt32(json["RoleID"]);
            SessionManager.LanguageID = Convert.ToInt32(json["LangID"]);
            ArrayList arrayList = new ArrayList();
            arrayList.Add(Convert.ToInt64(json["CostCenterColId"]));
            arrayList.Add(Convert.ToInt64(json["DocId"]));
            // NodeId and AccID are read as single numbers here. A comma-separated list throws
            // FormatException.
            arrayList.Add(Convert.ToInt64(json["NodeId"]));
            arrayList.Add(Convert.ToDateTime(json["dt"]).ToString("dd/MMM/yyyy"));
            arrayList.Add(Convert.ToInt64(json["AccID"]));
            arrayList.Add(Convert.ToString(json["cc"]));
            arrayList.Add(Convert.ToString(json["DefaultProfileID"]));

            arrayList.Add("0");
            arrayList.Add("0");
            arrayList.Add("0");
            arrayList.Add(null);
            arrayList.Add("0");
            arrayList.Add("0");
            arrayList.Add("0");
            arrayList.Add("");
            arrayList.Add(SessionManager.UserID);
            arrayList.Add(SessionManager.LanguageID);
            arrayList.Add(SessionManager.RoleID);

            DataSet ds = new System.Data.DataSet();
            DBHandler dBHandler = new DBHandler();
            ds = dBHandler.GetReferenceData(SessionManager.CompanyIndex, arrayList);

            // Only Tables[0] must have rows. The later tables add their columns only when they
            // exist and are not empty.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                DataTable tbl = ds.Tables[0];

                for (int j = 0; j < tbl.Columns.Count; j++)
                {
                    SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                }
                // Unlike the OL variants, Tables[n] is merged as soon as the set has more than n
                // tables. Tables[1] through Tables[7] are merged.
                if (ds.Tables.Count > 1)
                {
                    tbl = ds.Tables[1];
                    if (tbl.Rows.Count > 0)
                    {
                        for (int j = 0; j < tbl.Columns.Count; j++)
                        {
                            if (!SubDict.ContainsKey(tbl.Columns[j].ColumnName))
                            {
                                SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                            }
                        }
                    }
                }
                if (ds.Tables.Count > 2)
                {
                    tbl = ds.Tables[2];
                    if (tbl.Rows.Count > 0)
                    {
                        for (int j = 0; j < tbl.Columns.Count; j++)
                        {
                            if (!SubDict.ContainsKey(tbl.Columns[j].ColumnName))
                            {
                                SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                            }
                        }
                    }
                }
                if (ds.Tables.Count > 3)
                {
                    tbl = ds.Tables[3];
                    if (tbl.Rows.Count > 0)
                    {
                        for (int j = 0; j < tbl.Columns.Count; j++)
                        {
                            if (!SubDict.ContainsKey(tbl.Columns[j].ColumnName))
                            {
                                SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                            }
                        }
                    }
                }
                // Tables 4 to 7 treat columns whose names start with "CCNID" differently: each is
                // stored under a "dc" prefix. Because of this, a set can give both "CCNID3" from
                // an early table and "dcCCNID3" from a late one.
                if (ds.Tables.Count > 4)
                {
                    tbl = ds.Tables[4];
                    if (tbl.Rows.Count > 0)
                    {
                        for (int j = 0; j < tbl.Columns.Count; j++)
                        {
                              // Worked case: a column "CCNID3" holding 15 adds "dcCCNID3" = "15",
                              // unless an earlier table among 4 to 7 already added that key. Other
                              // columns are added under their own names, and only if no earlier
                              // table used them.
                              if (tbl.Columns[j].ColumnName.StartsWith("CCNID"))
                              {
                                  if (tbl.Columns[j].ColumnName.StartsWith("CCNID"))
                                  {
                                      if (!SubDict.ContainsKey("dc"+tbl.Columns[j].ColumnName))
                                        {
                                          SubDict.Add("dc"+tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                                        }
                                  }
                                  
                              }
                              else if (!SubDict.ContainsKey(tbl.Columns[j].ColumnName))
                                {
                                    SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                                }
                          
                        }
                    }
                }
                // This table follows the same "dc" renaming and first-seen-wins rules as
                // Tables[4].
                if (ds.Tables.Count > 5)
                {
                    tbl = ds.Tables[5];
                    if (tbl.Rows.Count > 0)
                    {
                        for (int j = 0; j < tbl.Columns.Count; j++)
                        {
                            if (tbl.Columns[j].ColumnName.StartsWith("CCNID"))
                            {
                                if (tbl.Columns[j].ColumnName.StartsWith("CCNID"))
                                {
                                    if (!SubDict.ContainsKey("dc" + tbl.Columns[j].ColumnName))
                                    {
                                        SubDict.Add("dc" + tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                                    }
                                }

                            }
                            else if (!SubDict.ContainsKey(tbl.Columns[j].ColumnName))
                            {

                                SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                            }
                        }
                    }
                }
                // This table follows the same rules for Tables[6].
                if (ds.Tables.Count > 6)
                {
                    tbl = ds.Tables[6];
                    if (tbl.Rows.Count > 0)
                    {
                        for (int j = 0; j < tbl.Columns.Count; j++)
                        {
                            if (tbl.Columns[j].ColumnName.StartsWith("CCNID"))
                            {
                                if (tbl.Columns[j].ColumnName.StartsWith("CCNID"))
                                {
                                    if (!SubDict.ContainsKey("dc" + tbl.Columns[j].ColumnName))
                                    {
                                        SubDict.Add("dc" + tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                                    }
                                }

                            }
                            else if (!SubDict.ContainsKey(tbl.Columns[j].ColumnName))
                            {

                                SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                            }
                        }
                    }
                }
                // Tables[7] is the last table read. Any further tables in the set are ignored.
                if (ds.Tables.Count > 7)
                {
                    tbl = ds.Tables[7];
                    if (tbl.Rows.Count > 0)
                    {
                        for (int j = 0; j < tbl.Columns.Count; j++)
                        {
                            if (tbl.Columns[j].ColumnName.StartsWith("CCNID"))
                            {
                                if (tbl.Columns[j].ColumnName.StartsWith("CCNID"))
                                {
                                    if (!SubDict.ContainsKey("dc" + tbl.Columns[j].ColumnName))
                                    {
                                        SubDict.Add("dc" + tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                                    }
                                }

                            }
                            else if (!SubDict.ContainsKey(tbl.Columns[j].ColumnName))
                            {

                                SubDict.Add(tbl.Columns[j].ColumnName, tbl.Rows[0][tbl.Columns[j].ColumnName].ToString());
                            }
                        }
                    }
                }


                // One dictionary holds the merged first rows of every table that was read.
                SubList.Add(SubDict);

                NestedSubList.Add(SubList);
            }
            // When the first table is empty, NestedSubList is still the empty list created at the
            // start, so the client receives [].
            return Request.CreateResponse(HttpStatusCode.OK, NestedSubList);
        }
        /// <summary>
        /// Evaluates a client formula against field values. Both query strings arrive with escaped
        /// quotes and may be wrapped in quotes. The formula is then turned back from its word
        /// tokens into operators, and the evaluator's result object is returned as it is. A null
        /// formula or temp throws.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage EvaluateExpression(string formula, string temp)
        {
            // The first line turns \" into ", and the second strips quotes from both ends. For
            // example, "\"abc\"" becomes abc.
            temp = temp.Replace("\\\"", "\"");
            temp = temp.Trim(new char[] {'"'});

            formula = formula.Replace("\\\"", "\"");
            formula = formula.Trim(new char[] {'"'});
            // Token decoding must run after unquoting, so that only the inner text is decoded.
            formula = DecryptFormula(formula);

            // A new evaluator is assigned to eval on every call, so no evaluator state carries
            // over between requests.
            eval = new ExpnParseEval.ExpnParseEval();
            object Result = string.Empty;
			Dictionary<string, MimizField> col1;

            // temp must be a JSON object that maps each field name to a MimizField.
            col1 = JsonConvert.DeserializeObject<Dictionary<string, MimizField>>(temp);

			// The dictionary is boxed as an object because the evaluator takes it by ref as
			// object. The method does not read anything back from htcol after the call.
			object htcol = col1;
            Result = eval.EvaluateExpression(formula, ref htcol);

            return Request.CreateResponse(HttpStatusCode.OK, Result);            
        }
        /// <summary>
        /// Turns word tokens back into the characters they stand for, in the fixed order listed.
        /// For example, "a(plus)b(eqll)c(empt)" becomes "a+b=c". Text without any token is returned
        /// unchanged.
        /// </summary>
        public string DecryptFormula(string formula)
        {
            if (formula.Contains("(plus)"))
            {
                formula = formula.Replace("(plus)", "+");
            }
            if (formula.Contains("(minus)"))
            {
                formula = formula.Replace("(minus)", "-");
            }
            if (formula.Contains("(divide)"))
            {
                formula = formula.Replace("(divide)", "/");
            }
            if (formula.Contains("(Ques)"))
            {
                formula = formula.Replace("(Ques)", "?");
            }
            if (formula.Contains("(semi)"))
            {
                formula = formula.Replace("(semi)", ";");
            }
            if (formula.Contains("(colons)"))
            {
                formula = formula.Replace("(colons)", ":");
            }
            if (formula.Contains("(dollor)"))
            {
                formula = formula.Replace("(dollor)", "$");
            }
            if (formula.Contains("(atd)"))
            {
                formula = formula.Replace("(atd)", "@");
            }
            if (formula.Contains("(ad)"))
            {
                formula = formula.Replace("(ad)", "&");
            }
            if (formula.Contains("(eqll)"))
            {
                formula = formula.Replace("(eqll)", "=");
            }
            // "(empt)" is removed outright rather than replaced with a character.
            if (formula.Contains("(empt)"))
            {
                formula = formula.Replace("(empt)", "");
            }
            return formula;
        }
        /// <summary>
        /// this web api is used to get the Name of a Profile
        /// </summary>
        /// <param name="CCID">Inputs- CCID</param>
        /// <param name="DefaultValue">Inputs- DefaultValue= Profileid</param>
        /// <param name="CompanyID">Inputs- CompanyID</param>
        /// <param name="UserID">Inputs-UserID</param>
        /// <returns>Name</returns>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetNames(long CCID, string DefaultValue, int CompanyID, int UserID)
        {
            // Only company and user are set here. LanguageID keeps whatever value SessionManager
            // already holds.
            SessionManager.CompanyIndex = CompanyID;
            SessionManager.UserID = UserID;
            DataView DV = new DataView();
            // The quotes are handled the same way as in EvaluateExpression, so "\"12\"" becomes 12
            // before the lookup.
            DefaultValue = DefaultValue.Replace("\\\"", "\"");
            DefaultValue = DefaultValue.Trim(new char[] { '"' });
            ReportLayout ReportModel = new ReportLayout();


            DataTable DT = ReportModel.GetNames(CCID, DefaultValue);
            if (DT != null && DT.Rows.Count > 0)
            {
                // When more than one row comes back, the row whose PK equals DefaultValue is
                // preferred. If no row matches, the first row's Name is returned instead.
                if (DT.Rows.Count > 1)
                {
                    DV = DT.AsDataView();
                    // DefaultValue is placed into the filter text as it is, so a value of 12 gives
                    // the filter "PK=12".
                    DV.RowFilter = "PK=" + @DefaultValue + "";
                    if (DV.Count > 0)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, DV[0]["Name"]);
                    }
                    else
                    {
                        // This fallback returns the first row's Name even though no row matched
                        // DefaultValue.
                        return Request.CreateResponse(HttpStatusCode.OK, DT.Rows[0]["Name"]);
                    }
                }

                else return Request.CreateResponse(HttpStatusCode.OK, DT.Rows[0]["Name"]);
            }
            else return Request.CreateResponse(HttpStatusCode.OK, "");
        }
        /// <summary>
        /// this web api is used to get the CodeName of a Profile
        /// </summary>
        /// <param name="CostCenterID">Inputs- CostCenterID</param>
        /// <param name="DefaultValue">Inputs- DefaultValue=Profileid</param>
        /// <param name="CompanyID">Inputs- CompanyID</param>
        /// <param name="UserID">Inputs-UserID</param>
        /// <returns>Code and Name</returns>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetCodeName(long CostCenterID,string DefaultValue,int CompanyID,int UserID)
        {
            // Builds a single-row query for the table that matches CostCenterID and returns
            // "Code,Name" as text. Unknown ids, a non-numeric DefaultValue, an empty result or any
            // exception all produce "".
            SessionManager.CompanyIndex = CompanyID;
            SessionManager.UserID = UserID;
            try
            {
                string strSelect = string.Empty;

                // These defaults apply to every branch that does not override them, which covers
                // 44 and 50001 to 50008 and above.
                string Id = "NodeID";
                string Name = "Name";
                string Code = "Code";
                string TableName = null;

                // Each branch picks the table, the key column and the code/name columns for one
                // cost-center id. An id that matches no branch, such as 1 or 4, leaves TableName
                // null.
                if (CostCenterID == 2)
                {
                    Id = "AccountID";
                    Code = "AccountCode";
                    Name = "AccountName";
                    TableName = "ACC_Accounts";
                }
                else if (CostCenterID == 3)
                {
                    Id = "ProductID";
                    Code = "ProductCode";
                    Name = "ProductName";
                    TableName = "INV_Product";
                }
                else if (CostCenterID == 44)
                {
                    // For 44, the Name column serves as both the code and the name.
                    TableName = "COM_Lookup";
                    Code = "Name";
                }
                else if (CostCenterID == 65)
                {
                    Id = "ContactID";                    
                    TableName = "COM_Contacts";
                    Code = "FirstName";
                    Name = "FirstName";
                }
                else if (CostCenterID == 73)
                {
                    Id = "CaseID";                    
                    Code = Name = "CaseNumber";
                    TableName = "CRM_Cases";
                }
                else if (CostCenterID == 83)
                {
                    Id = "CustomerID";
                    TableName = "CRM_Customer";
                    Code = "CustomerName";
                    Name = "CustomerName";
                }
                else if (CostCenterID == 50001)
                {                    
                    TableName = "COM_Division";
                }
                else if (CostCenterID == 50002)
                {                    
                    TableName = "COM_Location";
                }
                else if (CostCenterID == 50003)
                {                    
                    TableName = "COM_Branch";
                }
                else if (CostCenterID == 50004)
                {                    
                    TableName = "COM_Department";
                }
                else if (CostCenterID == 50005)
                {                    
                    TableName = "COM_Salesman";
                }
                else if (CostCenterID == 50006)
                {
                    TableName = "COM_Category";
                }
                else if (CostCenterID == 50007)
                {                    
                    TableName = "COM_Area";
                }
                else if (CostCenterID == 50008)
                {
                    TableName = "COM_Teritory";
                }
                else if (CostCenterID > 50008)
                {
                    // Ids above 50008 map to a numbered table, so 50010 gives COM_CC50010.
                    TableName = "COM_CC"+ CostCenterID + "";
                }

                if (@TableName != null)
                {
                    long NodeValue;
                    // DefaultValue must parse as a long. This also means the value placed in the
                    // query text below is always a number.
                    if (!long.TryParse(DefaultValue, out NodeValue))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, "");
                    }

                    // For CostCenterID 50001 and DefaultValue 7, the query selects NodeID PK, Code
                    // Code, Name Name from COM_Division WITH(NOLOCK) where NodeID=7.
                    strSelect = @"
                                select "+ Id + " PK," + Code + " Code," + Name + " Name from "+@TableName+@" WITH(NOLOCK) where "+ Id + "="+NodeValue;

                    ArrayList sqlParams = new ArrayList();

                    // The first entry is the SQL text, followed by user and language. LanguageID
                    // is not assigned in this method, so the value passed is whatever
                    // SessionManager already holds.
                    sqlParams.Add(strSelect);
                    sqlParams.Add(SessionManager.UserID);
                    sqlParams.Add(SessionManager.LanguageID);

                    DBHandler dBHandler = new DBHandler();

                    // A null data set or a missing table throws here, and the catch below turns
                    // that into "".
                    DataTable DT = dBHandler.GetDataSet(SessionManager.CompanyIndex, sqlParams).Tables[0];
                    if (DT != null && DT.Rows.Count > 0)
                    {
                        // A row with Code C01 and Name Main yields "C01,Main". A comma inside
                        // either value cannot be told apart from the separator.
                        return Request.CreateResponse(HttpStatusCode.OK, DT.Rows[0]["Code"]+","+ DT.Rows[0]["Name"]);
                    }
                    else return Request.CreateResponse(HttpStatusCode.OK, "");
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, "");
                }
            }
            catch (Exception e)
            {
                // Only the stack trace is logged, with a prefix that names ReportLayout. The
                // caller still receives "" with status 200.
                Logger.ErrorLog("ReportLayout:: GetCodeName" + e.StackTrace);
                return Request.CreateResponse(HttpStatusCode.OK, "");
            }
        }
        /// <summary>
        /// This web api is used to get the NodeNames 
        /// </summary>
        /// <param name="CCID">Inputs-CCID</param>
        /// <param name="DefaultValue">Inputs-DefaultValue</param>
        /// <param name="CompanyID">Inputs-CompanyID</param>
        /// <param name="UserID">Inputs-UserID</param>
        /// <returns>Name</returns>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetNodeNames(long CCID, string DefaultValue, int CompanyID, int UserID)
        {
            // Sets company and user, unquotes DefaultValue, and returns the Name of the first row
            // from ReportLayout.GetNodeNames, or "" when no rows come back. Unlike GetNames, this
            // method does not filter by PK.
            SessionManager.CompanyIndex = CompanyID;
            SessionManager.UserID = UserID;
            DefaultValue = DefaultValue.Replace("\\\"", "\"");
            DefaultValue = DefaultValue.Trim(new char[] { '"' });
            ReportLayout ReportModel = new ReportLayout();


            DataTable DT = ReportModel.GetNodeNames(CCID, DefaultValue);
            if (DT != null && DT.Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, DT.Rows[0]["Name"]);
            }
            else return Request.CreateResponse(HttpStatusCode.OK, "");
        }


    }
}
