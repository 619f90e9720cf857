/*
 * Turns the list-view definition rows held in SessionManager.ListViewDef into SQL fragments and
 * grid column settings for one cost center's list. PrepareList is the entry point: it picks the
 * rows whose ColumnType is 1 and builds the plain select list (strColumns), the computed select
 * list (StrCalcColumns), the extra joins (strJoin) and one ListViewColProperties per column. It
 * then calls FillSearchDetails, which picks the rows whose ColumnType is 2 and builds an OR-joined
 * LIKE filter (SearchWhere) with a {0} placeholder for the search text. Both passes share a
 * TablesAdded dictionary, so a table joined in one pass is reused by the other. GetQuery supplies
 * the subqueries for quantity and balance columns, and GetTableName and GetPrimaryCol map cost
 * center IDs to table and key names.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Data;
using PACT.COMMON;
using Newtonsoft.Json;
namespace MelnoTor._0.Controllers
{
    public class PactMvcListView
    {
        /// <summary>
        /// Excluded from JSON output; PrepareList appends one entry per displayed column, in
        /// definition-row order.
        /// </summary>
        [JsonIgnore]
        public List<ListViewColProperties> ListViewColumnsData { get; set; }

        public long ProductID;
        public Int32 TypeID { get; set; }
        public Int32 CostCenterID { get; set; }
        public Int32 ListViewID { get; set; }
        /// <summary>
        /// Comma-separated plain select expressions such as "a.ProductName" or " CC4.Name as
        /// CC4Name ", built by PrepareList and reset there unless CostCenterID is 61.
        /// </summary>
        public string strColumns { get; set; }
        /// <summary>
        /// Join text for the final query; PrepareList seeds it from Join, both passes append LEFT
        /// JOINs, and it becomes null when nothing was added.
        /// </summary>
        public string strJoin { get; set; }
        /// <summary>
        /// Set by PrepareList to the field name of the first grid column, the same value as
        /// textField.
        /// </summary>
        public string StrFilterColumn { get; set; }
        /// <summary>
        /// Comma-separated computed select expressions (subqueries and dbo.fnRPT_AssignedData
        /// calls), each with its own alias.
        /// </summary>
        public string StrCalcColumns { get; set; }
        /// <summary>
        /// Held as text but parsed with Convert.ToInt64 in PrepareList, so it must be empty, null
        /// or numeric; the constructor sets it to "0".
        /// </summary>
        public string SelectedValue { get; set; }
        public Int32 DivisionId { get; set; }
        public Int32 LocationID { get; set; }
        public bool ExcludeFilter { get; set; }
        public string CustomWhere { get; set; }
        /// <summary>
        /// OR-joined LIKE conditions built by FillSearchDetails; each condition carries a {0}
        /// placeholder where the search text goes.
        /// </summary>
        public string SearchWhere { get; set; }
        public string FilterCondition { get; set; }
        public string Where { get; set; }

        public bool SearchOldValue { get; set; }

        /// <summary>
        /// Numeric form of the selection that PrepareList resolves from SelectedValue or from the
        /// session division or location.
        /// </summary>
        long SelVal;

        /// <summary>
        /// Set to true by PrepareList whenever SelVal receives a value.
        /// </summary>
        bool valueSelected = false;
        [JsonIgnore]
        public string QtyWhere = "";
        [JsonIgnore]
        public string ColumnDocumentsList = "";
        /// <summary>
        /// Caller-supplied join text copied into strJoin at the start of PrepareList, so the
        /// generated joins are appended after it.
        /// </summary>
        public string Join = string.Empty;
        /// <summary>
        /// Set by PrepareList to the cost center's primary key column.
        /// </summary>
        public string idField;
        /// <summary>
        /// Set by PrepareList to the field of the first grid column.
        /// </summary>
        public string textField;
        [JsonIgnore]
        public string dataOptions = string.Empty;
        public int InActiveItems;
        /// <summary>
        /// Read from the definition rows; when it equals 1, FillSearchDetails wraps each searched
        /// column in dbo.fnStr_IgnoreSpecialchar before the LIKE.
        /// </summary>
        public int IgnoreSpecial;
        /// <summary>
        /// Primary key column for CostCenterID, resolved by PrepareList through GetPrimaryCol and
        /// used by the joins and assignment calls built from it.
        /// </summary>
        string strPrimaryKey;
        SessionManager objSession;
        /// <summary>
        /// Running total of column widths; PrepareList adds each column's width here and never
        /// resets it, so repeated calls keep adding to it.
        /// </summary>
        public int iWidth;

        public PactMvcListView()
        {
            // ListViewColumnsData is created only when a user is in the session; otherwise it
            // stays null, and PrepareList adds to it without checking.
            if (SessionManager.UserID != 0)
            {
                if (SessionManager.UserID != 0)
                {
                    ListViewColumnsData = new List<ListViewColProperties>();
                    SelectedValue = "0";
                }
            }
        }
        /// <summary>
        /// Maps a cost center ID to its table name: eight fixed IDs have named tables, and any
        /// other ID gets "COM_CC" plus the number, so 50010 becomes "COM_CC50010" and 2 becomes
        /// "ACC_Accounts".
        /// </summary>
        public string GetTableName(int CCID)
        {
            if (CCID == 2)
                return "ACC_Accounts";
            if (CCID == 3)
                return "INV_Product";
            if (CCID == 50001)
                return "COM_Division";
            if (CCID == 50002)
                return "COM_Location";
            if (CCID == 50003)
                return "COM_Branch";
            if (CCID == 50004)
                return "COM_Department";
            if (CCID == 50005)
                return "COM_Salesman";
            if (CCID == 50006)
                return "COM_Category";
            if (CCID == 50007)
                return "COM_Area";
            if (CCID == 50008)
                return "COM_Teritory";
            return "COM_CC" + CCID;
        }
        /// <summary>
        /// Returns the key column for a cost center ID, with "NodeID" for any ID not listed; ty
        /// matters only for 400, where ty 2 gives "DocID" and any other value gives
        /// "INvDocdetailsID".
        /// </summary>
        public static string GetPrimaryCol(int cid, int ty)
        {
            string strPrimaryKey = String.Empty;
            if (cid == 2)
                strPrimaryKey = "AccountID";
            else if (cid == 3)
                strPrimaryKey = "ProductID";
            else if (cid == 8)
                strPrimaryKey = "FeatureID";
            else if (cid == 16)
                strPrimaryKey = "BatchID";
            else if (cid == 61)
                strPrimaryKey = "vehicleID";
            else if (cid == 59)
                strPrimaryKey = "ServiceTicketID";
            else if (cid == 11)
                strPrimaryKey = "UOMID";
            else if (cid == 12)
                strPrimaryKey = "CurrencyID";
            else if (cid == 51)
                strPrimaryKey = "CustomerID";
            else if (cid == 58)
                strPrimaryKey = "InsuranceID";
            else if (cid == 56)
                strPrimaryKey = "ServiceTypeID";
            else if (cid == 71 || cid == 80)
                strPrimaryKey = "ResourceID";
            else if (cid == 76)
                strPrimaryKey = "BOMID";
            else if (cid == 72)
                strPrimaryKey = "AssetID";
            else if (cid == 74)
                strPrimaryKey = "AssetClassID";
            else if (cid == 75)
                strPrimaryKey = "DeprBookID";
            else if (cid == 77)
                strPrimaryKey = "PostingGroupID";
            else if (cid == 81)
                strPrimaryKey = "ContractTemplID";
            else if (cid == 400 && ty == 2)
                strPrimaryKey = "DocID";
            else if (cid == 400)
                strPrimaryKey = "INvDocdetailsID";
            else if (cid == 200)
                strPrimaryKey = "ReportID";
            else if (cid == 83)
                strPrimaryKey = "CustomerID";
            else if (cid == 65)
                strPrimaryKey = "ContactID";
            else if (cid == 88)
                strPrimaryKey = "CampaignID";
            else if (cid == 84)
                strPrimaryKey = "SvcContractID";
            else if (cid == 73)
                strPrimaryKey = "CaseID";
            else if (cid == 92)
                strPrimaryKey = "NodeID";
            else if (cid == 93)
                strPrimaryKey = "UnitID";
            else if (cid == 86)
                strPrimaryKey = "LeadID";
            else if (cid == 89)
                strPrimaryKey = "OpportunityID";
            else if (cid == 94)
                strPrimaryKey = "TenantID";
            else if (cid == 300)
                strPrimaryKey = "CostCenterID";
            else if (cid == 7)
                strPrimaryKey = "UserID";
            else if (cid == 6)
                strPrimaryKey = "RoleID";
            else if (cid == 502)
                strPrimaryKey = "AccountTypeID";
            else if (cid == 23)
                strPrimaryKey = "SubstituteGroupID";
            else if (cid == 117)
                strPrimaryKey = "DashBoardID";
            else if (cid == 42)
                strPrimaryKey = "SerialProductID";
            else
                strPrimaryKey = "NodeID";
            return strPrimaryKey;
        }
        /// <summary>
        /// Call this before reading the SQL fragments or column data; it fills every list-related
        /// field from the session definitions and finishes by running the search pass through
        /// FillSearchDetails.
        /// </summary>
        public void PrepareList(int costCenterId, int typeID, string AppPath)
        {
            CostCenterID = costCenterId;
            TypeID = typeID;
            strJoin = string.Empty;
            SearchWhere = string.Empty;
            // Caller-supplied join text comes first, so the joins generated below are appended
            // after it.
            if (Join != "")
            {
                strJoin = Join;
            }
            strPrimaryKey = GetPrimaryCol(CostCenterID, TypeID);
            // Cost center 0 exits here with strJoin and SearchWhere left as empty strings rather
            // than null, because the normalisation at the end is skipped.
            if (CostCenterID == 0)
                return;
            if (SessionManager.ListViewDef != null)
            {
                // Builds a DataTable.Select filter; for cost center 3 with no type it reads
                // "CostCenterID=3 and ListViewTypeID=1 and ColumnType=1" when the ColumnType
                // column exists, and type 1 is the default when TypeID is 0 or less.
                string sExpression = "CostCenterID=" + CostCenterID;
                if (TypeID > 0)
                {
                    sExpression = sExpression + " and ListViewTypeID=" + TypeID;
                }
                else
                {
                    sExpression += " and ListViewTypeID=1";
                }
                // ColumnType 1 marks displayed columns; the search pass selects ColumnType 2 from
                // the same table.
                if (SessionManager.ListViewDef.Columns.Contains("ColumnType"))
                {

                    sExpression += " and ColumnType=1";
                }
                DataRow[] drList = SessionManager.ListViewDef.Select(sExpression);
                bool isParent = false;
                // Shared with FillSearchDetails; maps a table name or alias key to the alias
                // already joined, so later columns reuse a join instead of adding a second one.
                Dictionary<string, string> TablesAdded = new Dictionary<string, string>();
                if (drList.Count() > 0)
                {
                    // List-level settings (ListViewID, SearchOldValue, IgnoreSpecial) come from
                    // the first matching row only.
                    ListViewID = Convert.ToInt32(drList[0]["ListViewID"].ToString());
                    if (drList[0]["SearchOldValue"].ToString() != "")
                        SearchOldValue = Convert.ToBoolean(drList[0]["SearchOldValue"].ToString());

                    if (SessionManager.ListViewDef.Columns.Contains("IgnoreSpecial"))
                        if (drList[0]["IgnoreSpecial"].ToString() != "")
                            IgnoreSpecial = Convert.ToInt32(drList[0]["IgnoreSpecial"].ToString());

                    // Cost center 61 builds no columns here, but the selection handling and the
                    // search pass below still run for it.
                    if (CostCenterID != 61)
                    {
                        StrCalcColumns = string.Empty;
                        strColumns = string.Empty;
                        string syscolName = string.Empty;
                        for (int i = 0; i < drList.Count(); i++)
                        {
                            ListViewColProperties ColProperties = new ListViewColProperties();
                            syscolName = drList[i]["SysColumnName"].ToString();
                            // Set per row so that GetQuery("Balance Credit"), called a few lines
                            // below, sees this row's document list.
                            ColumnDocumentsList = drList[i]["DocumentsList"].ToString();
                            int assignCCid = 0;
                            // A negative CostCenterColID below -50000 marks an assignment column:
                            // -50006 gives assignCCid 50006, while -300 or any positive value
                            // leaves it at 0.
                            if (drList[i]["CostCenterColID"].ToString() != "" && -Convert.ToInt64(drList[i]["CostCenterColID"].ToString()) > 50000)
                                assignCCid = -Convert.ToInt32(drList[i]["CostCenterColID"].ToString());
                            // Rows with no system column name are skipped unless they are
                            // assignment columns.
                            if (syscolName == "" && assignCCid == 0)
                                continue;
                            // Picks which list receives the separating comma: assignment columns,
                            // the 26428 balance column and the four quantity columns of cost
                            // center 3, and Balance and Balance Credit of cost center 2 are
                            // computed columns; every other row is a plain column.
                            if ((CostCenterID == 3 && (((drList[i]["CostCenterColID"].ToString() != ""
                                                    && Convert.ToInt64(drList[i]["CostCenterColID"].ToString()) == 26428)
                                                    && (drList[i]["Description"].ToString() != "" && drList[i]["Description"].ToString() != "Description"))
                                                        || (drList[i]["SysColumnName"].ToString() == "CommittedQty" || drList[i]["SysColumnName"].ToString() == "QOH" || drList[i]["SysColumnName"].ToString() == "HOLDQTY" || drList[i]["SysColumnName"].ToString() == "RESERVEQTY")))
                                                        || (CostCenterID == 2 && (syscolName == "Balance Credit" || syscolName == "Balance")) || assignCCid > 0)
                            {
                                // Uses the row index rather than a count of added columns, so the
                                // comma is added whenever the list already has text, even if
                                // earlier rows were skipped.
                                if (i > 0 && StrCalcColumns != "")
                                    StrCalcColumns += ",";
                            }
                            else
                            {
                                if (i > 0 && strColumns != "")
                                    strColumns += ",";
                            }

                            // An assignment column calls dbo.fnRPT_AssignedData(cost center, key,
                            // assigned cost center, '') aliased [Assign<id>], for example
                            // [Assign50006].
                            if (assignCCid > 0)
                            {
                                if (SessionManager.ListViewDef.Columns.Contains("IsParent"))
                                {
                                    // Parent-based assignment reads the parent's data, so
                                    // a.ParentID is added to the plain columns once, no matter how
                                    // many such rows there are.
                                    if (!String.IsNullOrEmpty(drList[i]["IsParent"].ToString()) && Convert.ToBoolean(drList[i]["IsParent"].ToString()))
                                    {
                                        if (!isParent)
                                        {
                                            isParent = true;
                                            if (i > 0 && strColumns != "")
                                                strColumns += ",";
                                            strColumns += "a.ParentID";
                                        }
                                        StrCalcColumns += "dbo.[fnRPT_AssignedData](" + CostCenterID.ToString() + " ,a.ParentID," + assignCCid.ToString() + ",'') as [Assign" + assignCCid + "]";
                                    }
                                    else
                                        StrCalcColumns += "dbo.[fnRPT_AssignedData](" + CostCenterID.ToString() + " ,a." + strPrimaryKey + "," + assignCCid.ToString() + ",'') as [Assign" + assignCCid + "]";
                                }
                                else
                                {
                                    StrCalcColumns += "dbo.[fnRPT_AssignedData](" + CostCenterID.ToString() + " ,a." + strPrimaryKey + "," + assignCCid.ToString() + ",'') as [Assign" + assignCCid + "]";
                                }
                            }
                            else if (CostCenterID == 3 && drList[i]["CostCenterColID"].ToString() != "" && Convert.ToInt64(drList[i]["CostCenterColID"].ToString()) == 26428)
                            {
                                string Query = "";

                                Query = drList[i]["Description"].ToString();
                                if (Query == "" || drList[i]["Description"].ToString() == "Description")
                                {
                                    Query = GetQuery("BalQty");
                                }
                                else
                                {
                                    // Case-sensitive token swaps, so a Description of
                                    // "QOH-HOLDQTY" becomes the QOH subquery minus the HOLDQTY
                                    // subquery; the result is always aliased BalQty.
                                    Query = Query.Replace("QOH", GetQuery("QOH"));
                                    Query = Query.Replace("HOLDQTY", GetQuery("HOLDQTY"));
                                    Query = Query.Replace("RESERVEQTY", GetQuery("RESERVEQTY"));
                                    Query = Query.Replace("CommittedQty", GetQuery("CommittedQty"));
                                    Query = Query.Replace("BalQty", GetQuery("BalQty"));
                                }
                                StrCalcColumns = StrCalcColumns + Query + " as BalQty";
                            }
                            else if ((CostCenterID == 3 && (drList[i]["SysColumnName"].ToString() == "CommittedQty" || drList[i]["SysColumnName"].ToString() == "QOH" || drList[i]["SysColumnName"].ToString() == "HOLDQTY" || drList[i]["SysColumnName"].ToString() == "RESERVEQTY")))
                            {
                                // Cost center 3 quantity columns become a subquery aliased with
                                // the column's own name, such as [QOH].
                                StrCalcColumns += GetQuery(syscolName) + " as [" + syscolName + "]";
                            }
                            else if ((CostCenterID == 2 && syscolName == "Balance"))
                            {
                                // The Balance subquery also appends ",a.AccountTypeID acctype" to
                                // strColumns as a side effect of GetQuery.
                                StrCalcColumns += GetQuery(syscolName) + " as [" + syscolName + "]";
                            }
                            else if ((CostCenterID == 2 && syscolName == "Balance Credit"))
                            {
                                StrCalcColumns += GetQuery(syscolName) + " as [" + syscolName + "]";
                            }
                            else if (drList[i]["SysColumnName"].ToString().ToLower() == "uomid" && CostCenterID == 3)
                            {
                                // Unit columns select u.UnitName; this class adds no join for
                                // alias u.
                                strColumns += "u.UnitName";
                            }
                            else if (drList[i]["SysColumnName"].ToString().ToLower() == "accounttypeid" && CostCenterID == 2)
                            {
                                strColumns += "at.accounttype AccountTypeID";
                                // Account type IDs are shown by name, with the original column
                                // name kept as alias so the grid field still matches.
                                strJoin += " LEFT JOIN acc_accounttypes at WITH(NOLOCK)  on  at.AccountTypeid=a.AccountTypeid  ";
                            }
                            else if (drList[i]["SysColumnName"].ToString().ToLower() == "description" && CostCenterID == 3)
                            {
                                strColumns += "a." + drList[i]["SysColumnName"].ToString();
                            }
                            else if (drList[i]["SysColumnName"].ToString().ToLower() == "producttypeid" && CostCenterID == 3)
                            {
                                strColumns += "pt.ProductType ProductTypeID";
                                // Product type IDs are shown by name in the same way as account
                                // types above.
                                strJoin += " LEFT JOIN inv_producttypes pt WITH(NOLOCK)  on  pt.ProductTypeID=a.ProductTypeID  ";
                            }
                            else if (drList[i]["SysColumnName"].ToString() != "" && Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString()) > 50000)
                            {
                                if (SessionManager.ListViewDef.Columns.Contains("IsCode"))
                                {
                                    if (!String.IsNullOrEmpty(drList[i]["IsCode"].ToString()) && Convert.ToBoolean(drList[i]["IsCode"].ToString()))
                                        strColumns += " CC" + i + ".Code as CC" + i + "Code ";
                                    else
                                        strColumns += " CC" + i + ".Name as CC" + i + "Name ";
                                }
                                else
                                {
                                    strColumns += " CC" + i + ".Name as CC" + i + "Name ";
                                }

                                if (SessionManager.ListViewDef.Columns.Contains("IsParent"))
                                {
                                    if (!String.IsNullOrEmpty(drList[i]["IsParent"].ToString()) && Convert.ToBoolean(drList[i]["IsParent"].ToString()))
                                    {
                                        if (!TablesAdded.ContainsKey("COM_CCCCData"))
                                        {
                                            TablesAdded.Add("COM_CCCCData", "PCC");
                                            // Parent-based dimension lookup: COM_CCCCData for the
                                            // parent node is joined once as PCC and recorded so
                                            // the search pass reuses it.
                                            strJoin += " LEFT JOIN COM_CCCCData PCC with(nolock) ON PCC.COSTCENTERID=" + CostCenterID + " and PCC.NodeID=a.ParentID ";
                                        }
                                        // Dictionary.Add throws when the key is already present,
                                        // so this path expects each dimension table to occur in at
                                        // most one displayed column.
                                        TablesAdded.Add(GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString())), "CC" + i);

                                        // Joins the dimension table through the parent's link
                                        // column; ColumnCostCenterID 50002 joins COM_Location as
                                        // CC<i> on CC<i>.NodeID=PCC.CCNID2.
                                        strJoin += " LEFT JOIN " + GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString())) + " CC" + i + "  WITH(NOLOCK)  on  CC" + i + ".NodeID=PCC.CCNID" + (Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString()) - 50000).ToString() + " ";
                                    }
                                    else
                                    {
                                        TablesAdded.Add(GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString())), "CC" + i);

                                        // Same as above but through alias CC, which the consuming
                                        // query must provide; this class never adds it to strJoin.
                                        strJoin += " LEFT JOIN " + GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString())) + " CC" + i + "  WITH(NOLOCK)  on  CC" + i + ".NodeID=CC.CCNID" + (Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString()) - 50000).ToString() + " ";
                                    }
                                }
                                else
                                {
                                    TablesAdded.Add(GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString())), "CC" + i);

                                    strJoin += " LEFT JOIN " + GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString())) + " CC" + i + "  WITH(NOLOCK)  on  CC" + i + ".NodeID=CC.CCNID" + (Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString()) - 50000).ToString() + " ";
                                }
                            }
                            else if ((CostCenterID == 3 || CostCenterID == 2) && (drList[i]["SysColumnName"].ToString().ToLower().Contains("alpha")))
                            {
                                // For cost centers 2 and 3, columns whose name contains "alpha"
                                // are read from alias e, which this class does not join.
                                strColumns += "e." + drList[i]["SysColumnName"].ToString();
                            }
                            else if (drList[i]["SysColumnName"].ToString() == "CreatedDate" || drList[i]["SysColumnName"].ToString() == "ModifiedDate" || (drList[i]["SysColumnName"].ToString() == "CreateDate" && CostCenterID == 73))
                            {
                                // Created and modified dates are converted to datetime and keep
                                // their column name as alias; CreateDate is treated this way only
                                // for cost center 73.
                                strColumns += "Convert(Datetime,a." + drList[i]["SysColumnName"].ToString() + ") as " + drList[i]["SysColumnName"].ToString();
                            }
                            else
                            {
                                // When the POSItemCodeDimension preference names this cost center,
                                // a productid column is shown as the product name through an inner
                                // join to Inv_Product.
                                if (SessionManager.Preferences.ContainsKey("POSItemCodeDimension")
                                    && SessionManager.Preferences["POSItemCodeDimension"] == CostCenterID.ToString() && drList[i]["SysColumnName"].ToString().ToLower() == "productid")
                                {
                                    strColumns += " CC" + i + ".ProductName as " + drList[i]["SysColumnName"].ToString();
                                    // The key "Inv_Product" differs in case from the "INV_Product"
                                    // that GetTableName returns for cost center 3, so the two
                                    // lookups use separate dictionary entries.
                                    TablesAdded.Add("Inv_Product", "3");
                                    strJoin += " JOIN Inv_Product CC" + i + "  WITH(NOLOCK)  on  CC" + i + ".ProductID=a.ProductID ";
                                }
                                else if (drList[i]["SysColumnName"].ToString() == "ParentID")
                                {
                                    // ParentID is shown as the parent's name or code only for cost
                                    // centers 2, 3 and above 50000; any other cost center shows
                                    // the raw a.ParentID.
                                    if (CostCenterID > 50000 || CostCenterID == 2 || CostCenterID == 3)
                                    {
                                        // The cost center's own table is joined to itself once on
                                        // its primary key, and the stored alias (with a leading
                                        // space) is reused by the select expressions below.
                                        if (!TablesAdded.ContainsKey(GetTableName(Convert.ToInt32(CostCenterID))))
                                        {
                                            strJoin += " LEFT JOIN " + GetTableName(Convert.ToInt32(CostCenterID)) + " CC" + i + " WITH(NOLOCK) on CC" + i + "." + strPrimaryKey + "=a.ParentID";
                                            TablesAdded.Add(GetTableName(Convert.ToInt32(CostCenterID)), " CC" + i);
                                        }
                                        if (CostCenterID == 2)
                                        {
                                            if (SessionManager.ListViewDef.Columns.Contains("IsCode"))
                                            {
                                                if (!String.IsNullOrEmpty(drList[i]["IsCode"].ToString()) && Convert.ToBoolean(drList[i]["IsCode"].ToString()))
                                                    strColumns += TablesAdded[GetTableName(Convert.ToInt32(CostCenterID))] + ".AccountCode  as CC" + i + "Code ";
                                                else
                                                    strColumns += TablesAdded[GetTableName(Convert.ToInt32(CostCenterID))] + ".AccountName as CC" + i + "Name ";
                                            }
                                            else
                                            {
                                                strColumns += TablesAdded[GetTableName(Convert.ToInt32(CostCenterID))] + ".AccountName as CC" + i + "Name ";
                                            }
                                        }
                                        else if (CostCenterID == 3)
                                        {
                                            if (SessionManager.ListViewDef.Columns.Contains("IsCode"))
                                            {
                                                if (!String.IsNullOrEmpty(drList[i]["IsCode"].ToString()) && Convert.ToBoolean(drList[i]["IsCode"].ToString()))
                                                    strColumns += TablesAdded[GetTableName(Convert.ToInt32(CostCenterID))] + ".ProductCode  as CC" + i + "Code ";
                                                else
                                                    strColumns += TablesAdded[GetTableName(Convert.ToInt32(CostCenterID))] + ".ProductName as CC" + i + "Name ";
                                            }
                                            else
                                            {
                                                strColumns += TablesAdded[GetTableName(Convert.ToInt32(CostCenterID))] + ".ProductName as CC" + i + "Name ";
                                            }
                                        }
                                        else
                                        {
                                            if (SessionManager.ListViewDef.Columns.Contains("IsCode"))
                                            {
                                                if (!String.IsNullOrEmpty(drList[i]["IsCode"].ToString()) && Convert.ToBoolean(drList[i]["IsCode"].ToString()))
                                                    strColumns += TablesAdded[GetTableName(Convert.ToInt32(CostCenterID))] + ".Code  as CC" + i + "Code ";
                                                else
                                                    strColumns += TablesAdded[GetTableName(Convert.ToInt32(CostCenterID))] + ".Name as CC" + i + "Name ";
                                            }
                                            else
                                            {
                                                strColumns += TablesAdded[GetTableName(Convert.ToInt32(CostCenterID))] + ".Name as CC" + i + "Name ";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        strColumns = strColumns + "a." + drList[i]["SysColumnName"].ToString();
                                    }
                                }
                                else
                                {
                                    strColumns = strColumns + "a." + drList[i]["SysColumnName"].ToString();
                                }
                            }
                            // The grid field must match the select alias chosen above, so the
                            // branches below mirror the column branches: Assign<id>, BalQty,
                            // UnitName, CC<i>Code or CC<i>Name, or else the system column name.
                            ColProperties.title = drList[i]["ResourceData"].ToString();
                            if (assignCCid > 0)
                                ColProperties.@field = "Assign" + assignCCid;
                            else if (CostCenterID == 3 && drList[i]["CostCenterColID"].ToString() != "" && Convert.ToInt64(drList[i]["CostCenterColID"].ToString()) == 26428)
                            {
                                ColProperties.@field = "BalQty";
                            }
                            else if (drList[i]["SysColumnName"].ToString().ToLower() == "uomid" && CostCenterID == 3)
                            {
                                ColProperties.@field = "UnitName";
                            }
                            else if (drList[i]["SysColumnName"].ToString() != "" && Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString()) > 50000
                                || (drList[i]["SysColumnName"].ToString() == "ParentID" && (CostCenterID > 50000 || CostCenterID == 2 || CostCenterID == 3)))
                            {
                                if (SessionManager.ListViewDef.Columns.Contains("IsCode"))
                                {
                                    if (!String.IsNullOrEmpty(drList[i]["IsCode"].ToString()) && Convert.ToBoolean(drList[i]["IsCode"].ToString()))
                                        ColProperties.@field = "CC" + i + "Code";
                                    else
                                        ColProperties.@field = "CC" + i + "Name";
                                }
                                else
                                {
                                    ColProperties.@field = "CC" + i + "Name";
                                }
                            }
                            else
                                ColProperties.@field = drList[i]["SysColumnName"].ToString();

                            // Columns with no stored width get 80.
                            Int32 iColWidth = 80;
                            if (drList[i]["ColumnWidth"] != System.DBNull.Value)
                                iColWidth = Convert.ToInt32(drList[i]["ColumnWidth"].ToString());

                            ColProperties.width = iColWidth;
                            iWidth += ColProperties.width;
                            ListViewColumnsData.Add(ColProperties);
                        }

                        // The first built column becomes the text and filter field, and the key
                        // column is the value field.
                        if (ListViewColumnsData.Count > 0)
                        {
                            textField = StrFilterColumn = ListViewColumnsData[0].@field;
                            idField = strPrimaryKey;
                        }
                    }

                    // Positive values are selections, and 0 counts only for cost center 3; a
                    // non-numeric SelectedValue makes Convert.ToInt64 throw.
                    if (SelectedValue != null && SelectedValue.ToString() != ""
                        && (Convert.ToInt64(SelectedValue) > 0 || (Convert.ToInt64(SelectedValue) == 0 && CostCenterID == 3)))
                    {
                        SelVal = Convert.ToInt64(SelectedValue);
                        valueSelected = true;
                    }
                    else if (CostCenterID == 50001 && SessionManager.DivisionID > 0)
                    {
                        SelVal = SessionManager.DivisionID;
                        SelectedValue = SelVal.ToString();
                        valueSelected = true;
                    }
                    else if (CostCenterID == 50002 && SessionManager.LocationID > 0)
                    {
                        SelVal = SessionManager.LocationID;
                        SelectedValue = SelVal.ToString();
                        valueSelected = true;
                    }
                }
                // Runs even when no display rows matched; passing true stops it from reading
                // IgnoreSpecial a second time.
                FillSearchDetails(TablesAdded, true);
            }
            // Empty fragments become null so callers can tell "nothing to add" from text.
            if (strJoin == "")
                strJoin = null;
            if (SearchWhere == "")
                SearchWhere = null;
            // dataOptions is cleared on every call that gets past the cost center 0 check.
            dataOptions = string.Empty;
        }

        /// <summary>
        /// Builds SearchWhere from the ColumnType 2 rows for the same cost center and type, adding
        /// any joins the search needs to strJoin and reusing aliases already listed in TablesAdded;
        /// IsfromLIst tells it whether PrepareList has already read IgnoreSpecial.
        /// </summary>
        public void FillSearchDetails(Dictionary<string, string> TablesAdded, bool IsfromLIst)
        {
            string sExpression = "CostCenterID=" + CostCenterID;
            if (TypeID > 0)
            {
                sExpression = sExpression + " and ListViewTypeID=" + TypeID;
            }
            else
            {
                sExpression += " and ListViewTypeID=1";
            }
            if (SessionManager.ListViewDef.Columns.Contains("ColumnType"))
            {

                sExpression += " and ColumnType=2";
            }
            // Rows are sorted by CostCenterColID, so assignment columns, whose IDs are negative,
            // come first.
            DataRow[] drList = SessionManager.ListViewDef.Select(sExpression, "CostCenterColID");
            if (drList.Count() > 0)
            {
                // Called outside PrepareList, the first search row supplies IgnoreSpecial; called
                // from PrepareList, the value from the display rows is kept.
                if (!IsfromLIst)
                    if (SessionManager.ListViewDef.Columns.Contains("IgnoreSpecial"))
                        if (drList[0]["IgnoreSpecial"].ToString() != "")
                            IgnoreSpecial = Convert.ToInt32(drList[0]["IgnoreSpecial"].ToString());

                string syscolName;
                for (int i = 0; i < drList.Count(); i++)
                {
                    syscolName = drList[i]["SysColumnName"].ToString();
                    ColumnDocumentsList = drList[i]["DocumentsList"].ToString();
                    int assignCCid = 0;
                    // Assignment rows are found with the same rule as in PrepareList: a
                    // CostCenterColID below -50000 gives its negated value.
                    if (drList[i]["CostCenterColID"].ToString() != "" && -Convert.ToInt64(drList[i]["CostCenterColID"].ToString()) > 50000)
                        assignCCid = -Convert.ToInt32(drList[i]["CostCenterColID"].ToString());
                    if (syscolName == "" && assignCCid == 0)
                        continue;

                    // Conditions are OR-joined, so a match in any search column selects the row.
                    if (i > 0 && SearchWhere != "")
                        SearchWhere += " or ";
                    if (assignCCid > 0)
                    {
                        string strjalias = string.Empty;
                        string lalias = string.Empty;
                        // Assignment search goes through COM_CostCenterCostCenterMap, joined once
                        // as assignCCPar on a.ParentID when IsParent is true, or once as assignCC
                        // on the primary key otherwise, in both cases with ParentCostCenterID
                        // fixed at 3.
                        if (SessionManager.ListViewDef.Columns.Contains("IsParent") && !String.IsNullOrEmpty(drList[i]["IsParent"].ToString()) && Convert.ToBoolean(drList[i]["IsParent"].ToString()))
                        {
                            strjalias = "assignCCPar";
                            if (!TablesAdded.ContainsKey(strjalias))
                            {
                                strJoin += " left join COM_CostCenterCostCenterMap " + strjalias + " with(nolock) on " + strjalias + ".ParentCostCenterID=3  and " + strjalias + ".ParentNodeID=a.ParentID ";
                                TablesAdded.Add(strjalias, strjalias);
                            }
                        }
                        else
                        {
                            strjalias = "assignCC";
                            if (!TablesAdded.ContainsKey(strjalias))
                            {
                                strJoin += " left join COM_CostCenterCostCenterMap " + strjalias + " with(nolock) on " + strjalias + ".ParentCostCenterID=3  and " + strjalias + ".ParentNodeID=a." + strPrimaryKey;
                                TablesAdded.Add(strjalias, strjalias);
                            }
                        }
                        // The assigned dimension table is joined once under the key "assign" plus
                        // its table name, so its alias stays apart from any display join of the
                        // same table; a later row reuses the stored " ft<i>" alias.
                        if (!TablesAdded.ContainsKey("assign" + GetTableName(assignCCid)))
                        {
                            lalias = " ft" + i;
                            strJoin += " left join " + GetTableName(assignCCid) + lalias + " with(nolock) on " + lalias + ".NodeID=" + strjalias + ".NodeID ";
                            TablesAdded.Add("assign" + GetTableName(assignCCid), lalias);
                        }
                        else
                        {
                            lalias = TablesAdded["assign" + GetTableName(assignCCid)];
                        }
                        // For assignCCid 50006 using alias ft2 this yields "(
                        // assignCC.CostCenterID=50006 AND ft2.Name like '%{0}%' )", with
                        // SearchColName taking the place of Name when it is set.
                        SearchWhere += "( " + strjalias + ".CostCenterID=" + assignCCid;
                        if (drList[i]["SearchColName"].ToString() != "")
                        {
                            if (IgnoreSpecial == 1)
                                SearchWhere += " AND dbo.fnStr_IgnoreSpecialchar(" + lalias + "." + drList[i]["SearchColName"].ToString() + ") like '%{0}%' )";
                            else
                                SearchWhere += " AND " + lalias + "." + drList[i]["SearchColName"].ToString() + " like '%{0}%' )";
                        }
                        else
                        {
                            if (IgnoreSpecial == 1)
                                SearchWhere += " AND dbo.fnStr_IgnoreSpecialchar(" + lalias + ".Name) like '%{0}%' )";
                            else
                                SearchWhere += " AND " + lalias + ".Name like '%{0}%' )";
                        }
                    }
                    else if (drList[i]["SysColumnName"].ToString().ToLower() == "uomid" && CostCenterID == 3)
                    {
                        SearchWhere += " u.UnitName like '%{0}%' ";
                    }
                    else if (drList[i]["SysColumnName"].ToString() != "" && Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString()) > 50000)
                    {
                        string alias = "";
                        if (SessionManager.ListViewDef.Columns.Contains("IsParent"))
                        {
                            if (!String.IsNullOrEmpty(drList[i]["IsParent"].ToString()) && Convert.ToBoolean(drList[i]["IsParent"].ToString()))
                            {
                                if (!TablesAdded.ContainsKey("COM_CCCCData"))
                                {
                                    TablesAdded.Add("COM_CCCCData", "PCC");
                                    strJoin += " LEFT JOIN COM_CCCCData PCC with(nolock) ON PCC.COSTCENTERID=" + CostCenterID + " and PCC.NodeID=a.ParentID ";
                                }
                                if (!TablesAdded.ContainsKey(GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString()))))
                                {
                                    TablesAdded.Add(GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString())), " CC" + i);
                                    alias = " CC" + i;
                                    strJoin += " LEFT JOIN " + GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString())) + " CC" + i + "  WITH(NOLOCK)  on  CC" + i + ".NodeID=PCC.CCNID" + (Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString()) - 50000).ToString() + " ";
                                }
                                else
                                {
                                    alias = TablesAdded[GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString()))];
                                }
                            }
                            else if (!TablesAdded.ContainsKey(GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString()))))
                            {
                                TablesAdded.Add(GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString())), " CC" + i);
                                alias = " CC" + i;
                                strJoin += " LEFT JOIN " + GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString())) + " CC" + i + "  WITH(NOLOCK)  on  CC" + i + ".NodeID=CC.CCNID" + (Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString()) - 50000).ToString() + " ";
                            }
                            else
                            {
                                alias = TablesAdded[GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString()))];
                            }
                        }
                        else if (!TablesAdded.ContainsKey(GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString()))))
                        {
                            TablesAdded.Add(GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString())), " CC" + i);
                            alias = " CC" + i;
                            strJoin += " LEFT JOIN " + GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString())) + " CC" + i + "  WITH(NOLOCK)  on  CC" + i + ".NodeID=CC.CCNID" + (Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString()) - 50000).ToString() + " ";
                        }
                        else
                        {
                            alias = TablesAdded[GetTableName(Convert.ToInt32(drList[i]["ColumnCostCenterID"].ToString()))];
                        }

                        // SearchColName, when set, picks which column of the dimension table is
                        // searched; otherwise Name is searched.
                        if (drList[i]["SearchColName"].ToString() != "")
                        {
                            if (IgnoreSpecial == 1)
                                SearchWhere += " dbo.fnStr_IgnoreSpecialchar(" + alias + "." + drList[i]["SearchColName"].ToString() + ") like '%{0}%'  ";
                            else
                                SearchWhere += alias + "." + drList[i]["SearchColName"].ToString() + " like '%{0}%'  ";
                        }
                        else
                        {
                            if (IgnoreSpecial == 1)
                                SearchWhere += " dbo.fnStr_IgnoreSpecialchar(" + alias + ".Name) like '%{0}%'  ";
                            else
                                SearchWhere += alias + ".Name like '%{0}%'  ";
                        }
                    }
                    else if ((CostCenterID == 3 || CostCenterID == 2 || CostCenterID == 40064) && (drList[i]["SysColumnName"].ToString().ToLower().Contains("alpha")))
                    {
                        if (IgnoreSpecial == 1)
                            SearchWhere += " dbo.fnStr_IgnoreSpecialchar(e." + syscolName + ") like '%{0}%' ";
                        else
                            SearchWhere += "e." + syscolName + " like '%{0}%' ";
                    }
                    else
                    {
                        if (IgnoreSpecial == 1)
                            SearchWhere += " dbo.fnStr_IgnoreSpecialchar(a." + syscolName + ") like '%{0}%' ";
                        else
                            SearchWhere += "a." + syscolName + " like '%{0}%' ";
                    }
                }
                // When the last fragment ends with ")", the text " 1=1 " is appended; the whole
                // filter is then wrapped, and escape '\' (the C# "\\" is one backslash) goes after
                // the final LIKE, as in "(a.ProductName like '%{0}%'  escape '\' )".
                if (SearchWhere != "")
                {
                    if (SearchWhere.EndsWith(")"))
                        SearchWhere += " 1=1 ";
                    SearchWhere = "(" + SearchWhere + " escape '\\' )";
                }

            }
        }

        /// <summary>
        /// Returns the SQL expression for a computed column, correlated to the outer row through
        /// a.ProductID or a.AccountID; names it does not handle give an empty string.
        /// </summary>
        private string GetQuery(string syscolName)
        {
            string Query = "";
            // Quantity subqueries round to the DecimalsinQty preference when it is set and
            // non-empty, otherwise to 2 places.
            string decimalsInSearch = "2";
            if (SessionManager.Preferences.ContainsKey("DecimalsinQty") && SessionManager.Preferences["DecimalsinQty"] != "")
            {
                decimalsInSearch = SessionManager.Preferences["DecimalsinQty"];
            }
            if (syscolName == "QOH")
            {
                // On-hand quantity is the sum of UOMConvertedQty times VoucherType (1 or -1) over
                // lines with StatusID 369 that are not quantity-ignored, dated up to today and
                // filtered by QtyWhere.
                Query = Query + " (SELECT round(isnull(sum(UOMConvertedQty*VoucherType),0)," + decimalsInSearch + ") FROM INV_DocDetails i  WITH(NOLOCK) ";
                Query += "   join COM_DocCCData d  WITH(NOLOCK) on i.InvDocDetailsID=d.InvDocDetailsID ";
                Query = Query + " \tWHERE ProductID= a.ProductID AND IsQtyIgnored=0 and i.StatusID=369 AND " + QtyWhere + " (VoucherType=1 OR VoucherType=-1) ";
                // The cutoff is today formatted as dd/MMM/yyyy; .NET uses the current culture for
                // the month abbreviation and replaces "/" with the culture's date separator.
                Query = Query + " and convert(datetime,DocDate)<='" + DateTime.Now.ToString("dd/MMM/yyyy") + "') ";
            }
            else if (syscolName == "BalQty")
            {
                // BalQty is the same signed sum as QOH, but without QtyWhere.
                Query = Query + " (SELECT round(isnull(sum(UOMConvertedQty*VoucherType),0)," + decimalsInSearch + ") FROM INV_DocDetails i  WITH(NOLOCK) ";
                Query += "   join COM_DocCCData d  WITH(NOLOCK) on i.InvDocDetailsID=d.InvDocDetailsID ";
                Query += " \tWHERE ProductID= a.ProductID AND IsQtyIgnored=0 and i.StatusID=369 AND  (VoucherType=1 OR VoucherType=-1) ";
                // With the "BalQty On Assigned Dimensions" action on cost center 43, the literal
                // tokens AssignDims, AssignLocs and AssignDivs are left in the text; nothing in
                // this class replaces them.
                if (SessionManager.IsActionAssigned(43, "BalQty On Assigned Dimensions"))
                {
                    int DimensionWiseStock;
                    if (SessionManager.Preferences.ContainsKey("Maintain Dimensionwise stock") && int.TryParse(SessionManager.Preferences["Maintain Dimensionwise stock"], out DimensionWiseStock) && DimensionWiseStock > 0)
                    {
                        // The dimension-wise stock preference holds a cost center ID, so 50006
                        // restricts dcCCNID6.
                        Query += " and dcCCNID" + (DimensionWiseStock - 50000) + " in (AssignDims) ";
                    }
                    // Location (dcCCNID2) and division (dcCCNID1) limits each need both their
                    // Enable...Wise preference and their ... Stock preference set to "true",
                    // ignoring case.
                    if (SessionManager.Preferences.ContainsKey("EnableLocationWise") && SessionManager.Preferences["EnableLocationWise"].ToLower() == "true" && SessionManager.Preferences.ContainsKey("Location Stock") && SessionManager.Preferences["Location Stock"].ToLower() == "true")
                    {
                        Query += " and dcCCNID2 in (AssignLocs) ";
                    }
                    if (SessionManager.Preferences.ContainsKey("EnableDivisionWise") && SessionManager.Preferences["EnableDivisionWise"].ToLower() == "true" && SessionManager.Preferences.ContainsKey("Division Stock") && SessionManager.Preferences["Division Stock"].ToLower() == "true")
                    {
                        Query += " and dcCCNID1 in (AssignDivs) ";
                    }
                }

                Query = Query + " and convert(datetime,DocDate)<='" + DateTime.Now.ToString("dd/MMM/yyyy") + "') ";
            }
            else if (syscolName == "Balance")
            {
                // Adds the account type to the plain column list under alias acctype, which the
                // CASE below tests.
                strColumns += ",a.AccountTypeID acctype";
                string txtFDate = "";
                string strExcludeDocs = string.Empty;
                // Fiscal year start: with AccountingFromMonth 4 and the current month 6 it is
                // "1/Apr/" plus this year; with the current month 4 or earlier it uses last year,
                // because the test is strictly greater.
                if (DateTime.Now.Month > SessionManager.AccountingFromMonth)
                    txtFDate = "1/" + GetMonthName(SessionManager.AccountingFromMonth) + "/" + DateTime.Now.Year;
                else
                    txtFDate = "1/" + GetMonthName(SessionManager.AccountingFromMonth) + "/" + (DateTime.Now.Year - 1);
                bool IncludePDC = false;
                bool IncludeUnPostedDocs = false;
                if (SessionManager.Preferences.ContainsKey("IncludePDCs"))
                {
                    bool.TryParse(SessionManager.Preferences["IncludePDCs"], out IncludePDC);
                }
                if (SessionManager.Preferences.ContainsKey("IncludeUnPostedDocs"))
                {
                    bool.TryParse(SessionManager.Preferences["IncludeUnPostedDocs"], out IncludeUnPostedDocs);
                }
                // PDC and unposted preferences pick the document filter: neither gives
                // "DocumentType not in(14,19) and StatusID=369"; PDCs only keep those types at
                // StatusID 370 and others at 369; both keep those types at 370 and others at any
                // status; unposted only drops types 14 and 19 entirely.
                if (IncludePDC)
                {
                    if (!IncludeUnPostedDocs)
                    {
                        strExcludeDocs += " and ((DocumentType not in(14,19) and StatusID=369) or (DocumentType in(14,19) and StatusID=370)) ";
                    }
                    else
                    {
                        strExcludeDocs += " and (DocumentType not in(14,19) or (DocumentType in(14,19) and StatusID=370)) ";
                    }
                }
                else
                {
                    strExcludeDocs += " and DocumentType not in(14,19) ";
                }
                if (!IncludeUnPostedDocs && !IncludePDC)
                {
                    strExcludeDocs += " and StatusID=369 ";
                }

                // Account types 4, 5, 8, 9, 11 and 12 get debit minus credit from the fiscal start
                // date up to today; all other types get debit minus credit up to today with no
                // start date.
                Query += " case when acctype in (4,5,8,9,11,12) THEN  isnull((select SUM(isnull(amount,0)) from ACC_DocDetails  WITH(NOLOCK) where convert(datetime,DocDate) >='" + txtFDate + "' and convert(datetime,DocDate) <='" + DateTime.Now.ToString("dd/MMM/yyyy") + "' " + strExcludeDocs + " and debitaccount=a.AccountID ),0)-";
                Query += " isnull((select SUM(isnull(amount,0)) from ACC_DocDetails  WITH(NOLOCK) where  convert(datetime,DocDate) >='" + txtFDate + "' and convert(datetime,DocDate) <='" + DateTime.Now.ToString("dd/MMM/yyyy") + "' " + strExcludeDocs + " and creditaccount=a.AccountID),0)  ELSE ";
                Query += " isnull((select SUM(isnull(amount,0)) from ACC_DocDetails  WITH(NOLOCK) where convert(datetime,DocDate) <='" + DateTime.Now.ToString("dd/MMM/yyyy") + "' " + strExcludeDocs + " and debitaccount=a.AccountID ),0)-";
                Query += " isnull((select SUM(isnull(amount,0)) from ACC_DocDetails  WITH(NOLOCK) where convert(datetime,DocDate) <='" + DateTime.Now.ToString("dd/MMM/yyyy") + "' " + strExcludeDocs + " and creditaccount=a.AccountID),0) END ";
            }
            else if (syscolName == "HOLDQTY")
            {
                // Per hold line, release is the sum of its linked lines that match QtyWhere (their
                // converted qty, or their reserve qty if they ignore quantity), capped at the
                // hold; hold 10 with linked 4 and 8 releases 10 and leaves 0, while hold 10 with
                // linked 3 leaves 7.
                Query += "   ( select isnull(sum(HoldQuantity-rel),0) from (select HoldQuantity,case when release>HoldQuantity then HoldQuantity else release end rel from ";
                Query += " (SELECT D.HoldQuantity,isnull(sum(case when LDCC.InvDocDetailsID is not null and l.IsQtyIgnored=0 then l.UOMConvertedQty when LDCC.InvDocDetailsID is not null then l.ReserveQuantity else 0 end),0) release  ";
                Query += " FROM INV_DocDetails D WITH(NOLOCK)    INNER JOIN COM_DocCCData DCC WITH(NOLOCK)  ON DCC.InvDocDetailsID=D.InvDocDetailsID ";
                // QtyWhere's dcCCNID references are prefixed with LDCC for the linked lines and
                // with DCC for the hold lines, so the same filter applies to both.
                Query += " left join INV_DocDetails l  WITH(NOLOCK) on d.InvDocDetailsID=l.LinkedInvDocDetailsID left join COM_DocCCData LDCC WITH(NOLOCK) ON " + QtyWhere.Replace("dcCCNID", "LDCC.dcCCNID") + " LDCC.InvDocDetailsID=L.InvDocDetailsID ";
                // HOLDQTY counts quantity-ignored outgoing lines (VoucherType -1) of document
                // types 7, 9, 11, 12 and 24 with StatusID 369.
                Query = Query + " WHERE D.ProductID=a.ProductID AND D.IsQtyIgnored=1 and D.StatusID=369   and D.DocumentType in (7,9,11,12,24) and D.VoucherType=-1 AND  " + QtyWhere.Replace("dcCCNID", "DCC.dcCCNID") + " convert(datetime,D.DocDate)<='" + DateTime.Now.ToString("dd/MMM/yyyy") + "'";
                Query += " group by D.InvDocDetailsID,D.HoldQuantity) as t)as temp) ";
            }
            else if (syscolName == "CommittedQty")
            {
                // Committed quantity uses the same release-capped formula over incoming lines
                // (VoucherType 1) of document types 1, 2, 4, 10, 25, 26 and 27.
                Query += "   ( select isnull(sum(HoldQuantity-rel),0) from (select HoldQuantity,case when release>HoldQuantity then HoldQuantity else release end rel from ";
                Query += " (SELECT D.HoldQuantity,isnull(sum(case when LDCC.InvDocDetailsID is not null and l.IsQtyIgnored=0 then l.UOMConvertedQty when LDCC.InvDocDetailsID is not null then l.ReserveQuantity else 0 end),0) release  ";
                Query += " FROM INV_DocDetails D WITH(NOLOCK)    INNER JOIN COM_DocCCData DCC WITH(NOLOCK)  ON DCC.InvDocDetailsID=D.InvDocDetailsID ";
                Query += " left join INV_DocDetails l  WITH(NOLOCK) on d.InvDocDetailsID=l.LinkedInvDocDetailsID left join COM_DocCCData LDCC WITH(NOLOCK) ON " + QtyWhere.Replace("dcCCNID", "LDCC.dcCCNID") + "  LDCC.InvDocDetailsID=L.InvDocDetailsID ";
                Query = Query + " WHERE D.ProductID=a.ProductID AND D.IsQtyIgnored=1 and D.StatusID=369  and D.DocumentType in (1,2,4,10,25,26,27) and D.VoucherType=1 AND " + QtyWhere.Replace("dcCCNID", "DCC.dcCCNID") + "  convert(datetime,D.DocDate)<='" + DateTime.Now.ToString("dd/MMM/yyyy") + "'";
                Query += " group by D.InvDocDetailsID,D.HoldQuantity) as t)as temp) ";
            }
            else if (syscolName == "RESERVEQTY")
            {
                Query += "  ( select isnull(sum(HoldQuantity-rel),0) from (select HoldQuantity,case when release>HoldQuantity then HoldQuantity else release end rel from ";
                // Reserved quantity uses the same line selection as HOLDQTY but measures
                // ReserveQuantity, aliased HoldQuantity so the outer formula is shared.
                Query += " (SELECT D.ReserveQuantity HoldQuantity,isnull(sum(case when LDCC.InvDocDetailsID is not null and l.IsQtyIgnored=0 then l.UOMConvertedQty when LDCC.InvDocDetailsID is not null then l.ReserveQuantity else 0 end),0) release  ";
                Query += " FROM INV_DocDetails D WITH(NOLOCK)    INNER JOIN COM_DocCCData DCC WITH(NOLOCK)  ON DCC.InvDocDetailsID=D.InvDocDetailsID ";
                Query += " left join INV_DocDetails l  WITH(NOLOCK) on d.InvDocDetailsID=l.LinkedInvDocDetailsID  left join COM_DocCCData LDCC WITH(NOLOCK) ON " + QtyWhere.Replace("dcCCNID", "LDCC.dcCCNID") + "  LDCC.InvDocDetailsID=L.InvDocDetailsID ";
                Query = Query + " WHERE D.ProductID=a.ProductID AND D.IsQtyIgnored=1 and D.StatusID=369  and D.DocumentType in (7,9,11,12,24) and D.VoucherType=-1 AND " + QtyWhere.Replace("dcCCNID", "DCC.dcCCNID") + "  convert(datetime,D.DocDate)<='" + DateTime.Now.ToString("dd/MMM/yyyy") + "'";
                Query += " group by D.InvDocDetailsID,D.ReserveQuantity) as t)as temp) ";
            }
            else if (syscolName == "Balance Credit")
            {
                // Remaining credit is CreditLimit minus all-time debit minus credit, with no
                // document-type or status filter.
                Query += "a.CreditLimit - (isnull((select SUM(isnull(amount,0)) from ACC_DocDetails with(nolock) where convert(datetime,DocDate) < ='" + DateTime.Now.ToString("dd/MMM/yyyy") + "' and debitaccount=a.AccountID ),0)";
                Query += "-isnull((select SUM(isnull(amount,0)) from ACC_DocDetails with(nolock) where convert(datetime,DocDate) < ='" + DateTime.Now.ToString("dd/MMM/yyyy") + "' and creditaccount=a.AccountID),0)";
                // When the row lists document cost centers, their stock value is added inside the
                // subtracted amount: debit-side StockValue plus, credit-side minus.
                if (!string.IsNullOrEmpty(ColumnDocumentsList))
                {
                    Query += "+ isnull((select SUM(isnull(StockValue,0)) from INV_DocDetails with(nolock) where costcenterid in (" + ColumnDocumentsList + ") and convert(datetime,DocDate) < ='" + DateTime.Now.ToString("dd/MMM/yyyy") + "' and debitaccount=a.AccountID ),0)-";
                    Query += " isnull((select SUM(isnull(StockValue,0)) from INV_DocDetails with(nolock) where costcenterid in (" + ColumnDocumentsList + ") and convert(datetime,DocDate) < ='" + DateTime.Now.ToString("dd/MMM/yyyy") + "' and creditaccount=a.AccountID),0)";
                }
                // Closes the parenthesis opened after CreditLimit, so everything after the minus
                // sign is subtracted as one amount.
                Query += ")";
            }
            return Query;
        }

        /// <summary>
        /// Returns the three-letter English month abbreviation; values 13 to 24 wrap once (13 gives
        /// "Jan"), and anything outside 1 to 24 gives an empty string.
        /// </summary>
        public string GetMonthName(int Mnth)
        {
            if (Mnth > 12)
                Mnth = Mnth - 12;
            string monthName = "";
            switch (Mnth)
            {
                case 1:
                    monthName = "Jan"; break;
                case 2:
                    monthName = "Feb"; break;
                case 3:
                    monthName = "Mar"; break;
                case 4:
                    monthName = "Apr"; break;
                case 5:
                    monthName = "May"; break;
                case 6:
                    monthName = "Jun"; break;
                case 7:
                    monthName = "Jul"; break;
                case 8:
                    monthName = "Aug"; break;
                case 9:
                    monthName = "Sep"; break;
                case 10:
                    monthName = "Oct"; break;
                case 11:
                    monthName = "Nov"; break;
                case 12:
                    monthName = "Dec"; break;
            }
            return monthName;
        }
    }
}
