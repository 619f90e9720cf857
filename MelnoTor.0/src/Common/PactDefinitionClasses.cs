/*
 * Turns the rows of column-definition and preference DataTables into lists, with indexers for
 * lookup. DimDefinition1 and DocDefinition build entries row by row and clean display names with
 * ReplaceName. DocDefinition also skips rows whose SysColumnName contains dcCurrID or dcExchRT,
 * and splits each transfer list box row into a From entry and a To entry. DocPreferences pairs
 * preference names with values. Every lookup is a linear scan that returns the first match or
 * null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MelnoTor._0.Common
{
    #region Dim Definition
    public class DimDefinitionList
    {
        public int CostCenterColID { get; set; }
        public string ResourceData { get; set; }
        public string SysColumnName { get; set; }
        public string UserColumnName { get; set; }
        public string ColumnDataType { get; set; }
        public string UserColumnType { get; set; }
        public string UserDefaultValue { get; set; }
        public string ActualValue { get; set; }
        /// <summary>
        /// DimDefinition1 fills this from the ColumnCostCenterID column, not from CostCenterColID.
        /// </summary>
        public string CostCenterID { get; set; }
    }

    public class DimDefinition1
    {

        public List<DimDefinitionList> lstColumn = new List<DimDefinitionList>();

        /// <summary>
        /// Every named column must exist in dt, or the row indexer throws. All fields except
        /// CostCenterColID go through ToString, so DBNull becomes an empty string, while a DBNull
        /// CostCenterColID makes Convert.ToInt32 throw.
        /// </summary>
        public DimDefinition1(DataTable dt)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                lstColumn.Add(new DimDefinitionList
                {
                    CostCenterColID = Convert.ToInt32(dt.Rows[i]["CostCenterColID"]),
                    ResourceData = ReplaceName(dt.Rows[i]["ResourceData"].ToString()),
                    SysColumnName = dt.Rows[i]["SysColumnName"].ToString(),
                    UserColumnName = ReplaceName(dt.Rows[i]["UserColumnName"].ToString()),
                    ColumnDataType = dt.Rows[i]["ColumnDataType"].ToString(),
                    UserColumnType = dt.Rows[i]["UserColumnType"].ToString(),
                    UserDefaultValue = dt.Rows[i]["UserDefaultValue"].ToString(),
                    ActualValue = "",
                    CostCenterID = dt.Rows[i]["ColumnCostCenterID"].ToString()                    
                });
            }
        }

        /// <summary>
        /// Compares against the cleaned ResourceData, case-sensitively. A raw value of Unit Price
        /// can only be found as UnitPrice.
        /// </summary>
        public DimDefinitionList this[string ResourceData]
        {
            get
            {
                foreach (DimDefinitionList valueslist in lstColumn)
                {
                    if (valueslist.ResourceData == ResourceData)
                    {
                        return valueslist;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Which keys take part depends on what is passed. A non-empty name and a positive ID must
        /// both match. A name alone matches by SysColumnName, and a positive ID alone matches by
        /// CostCenterColID. A null or empty name with an ID of zero or less matches nothing and
        /// returns null. Example: (0, "X") returns the first entry whose SysColumnName is X,
        /// whatever its ID.
        /// </summary>
        public DimDefinitionList this[int CostCenterColID, string SysColumnName]
        {
            get
            {
                foreach (DimDefinitionList valueslist in lstColumn)
                {
                    // && binds tighter than ||, so this reads as a non-empty name or a positive
                    // ID.
                    if ((SysColumnName != null && SysColumnName != "" || CostCenterColID > 0))
                    {
                        if ((SysColumnName != null && SysColumnName != "") && CostCenterColID > 0)
                        {
                            if (valueslist.SysColumnName == SysColumnName && valueslist.CostCenterColID == CostCenterColID)
                            {
                                return valueslist;
                            }
                        }
                        else if (SysColumnName != null && SysColumnName != "")
                        {
                            if (valueslist.SysColumnName == SysColumnName)
                            {
                                return valueslist;
                            }
                        }
                        else
                        {
                            if (valueslist.CostCenterColID == CostCenterColID)
                            {
                                return valueslist;
                            }
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Null or empty input returns an empty string. Spaces and slashes are removed. Ampersand,
        /// single and double quotes, &lt;, %, parentheses and dots become underscores, and other
        /// characters such as &gt; pass through. Example: Qty (Net) becomes Qty(Net), then
        /// Qty_Net), then Qty_Net_.
        /// </summary>
        public string ReplaceName(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            text = text.Replace(" ", "");
            text = text.Replace("/", "");
            text = text.Replace("&", "_");
            text = text.Replace("'", "_");
            text = text.Replace("\"", "_");
            text = text.Replace("<", "_");
            text = text.Replace("%", "_");
            text = text.Replace("(", "_");
            text = text.Replace(")", "_");
            text = text.Replace(".", "_");
            return text;
        }
    }


    #endregion

    #region To set Report Preferences
    public class RepPreferencesList
    {  
        public string Name { get; set; }
        public string Column { get; set; }
        public string MapField { get; set; }
        public string Value { get; set; }
        public string Condition { get; set; }
        public int CostCenterID { get; set; }
    }
    #endregion

    #region Doc Definition
    public class DocDefinitionList
    {
        public int CostCenterColID { get; set; }
        public string SysColumnName { get; set; }
        public string UserColumnName { get; set; }
        public string DataType { get; set; }
        public string UserDefaultValue { get; set; }
        public string ActualValue { get; set; }
        public string CostCenterID { get; set; }
        public int LocalReference { get; set; }
        public int LinkData { get; set; }
        /// <summary>
        /// DocDefinition sets this to 1 when the source value is DBNull. The other integer fields
        /// built there default to 0.
        /// </summary>
        public int PostingType { get; set; }
        public int DebitAccount { get; set; }
        public int CreditAccount { get; set; }

        public int CrRefID { get; set; }
        public int CrRefColID { get; set; }
        public string CRSysColumnName { get; set; }
        public int DrRefID { get; set; }
        public int DrRefColID { get; set; }
        public string DRSysColumnName { get; set; }
        public int IsTransfer { get; set; }
        public int SectionID { get; set; }
        public int IsMandatory { get; set; }

    }

    public class DocDefinition
    {

        public List<DocDefinitionList> lstColumn = new List<DocDefinitionList>();

        /// <summary>
        /// Nullable integer columns are checked for DBNull first. CostCenterColID is not checked
        /// and throws on DBNull. Non-numeric text in any converted column throws FormatException.
        /// </summary>
        public DocDefinition(DataTable dt)
        {
            // IsForTransfer and TransfederSdColumnName are reassigned for each kept row before
            // use, so nothing carries over from earlier rows.
            int IsForTransfer=0;
            string TransfederSdColumnName = "";
            string SysColumnName1="";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Contains is a case-sensitive substring test, so a SysColumnName holding either
                // text anywhere is skipped, not only an exact match.
                if (!dt.Rows[i]["SysColumnName"].ToString().Contains("dcCurrID") && !dt.Rows[i]["SysColumnName"].ToString().Contains("dcExchRT"))
                {
                    IsForTransfer = dt.Rows[i]["IsTransfer"]==DBNull.Value ? 0 : Convert.ToInt32( dt.Rows[i]["IsTransfer"].ToString());
                    // Only the exact type LISTBOX with IsTransfer 1 produces two entries. This
                    // first entry gets a From prefix and keeps the row's SysColumnName. The
                    // second, added below, gets a To prefix and a SysColumnName with a leading
                    // minus. Example: a transfer list box Store Name on dcNum3 gives FromStoreName
                    // with dcNum3 and ToStoreName with -dcNum3.
                    if (dt.Rows[i]["ColumnDataType"].ToString() == "LISTBOX" && IsForTransfer == 1)
                        TransfederSdColumnName = "From" + ReplaceName(dt.Rows[i]["UserColumnName"].ToString());
                    else
                        TransfederSdColumnName = ReplaceName(dt.Rows[i]["UserColumnName"].ToString());
                    lstColumn.Add(new DocDefinitionList
                    {
                        CostCenterColID = Convert.ToInt32(dt.Rows[i]["CostCenterColID"]),
                        SysColumnName = dt.Rows[i]["SysColumnName"].ToString(),
                        UserColumnName = TransfederSdColumnName,
                        DataType = dt.Rows[i]["ColumnDataType"].ToString(),
                        UserDefaultValue = dt.Rows[i]["UserDefaultValue"].ToString(),
                        ActualValue = "",
                        CostCenterID = dt.Rows[i]["ColumnCostCenterID"].ToString(),
                        LocalReference = dt.Rows[i]["LocalReference"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["LocalReference"].ToString()),
                        LinkData = dt.Rows[i]["LinkData"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["LinkData"].ToString()),
                        PostingType = dt.Rows[i]["PostingType"] == DBNull.Value ? 1 : Convert.ToInt32(dt.Rows[i]["PostingType"].ToString()),
                        DebitAccount = dt.Rows[i]["DebitAccount"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["DebitAccount"].ToString()),
                        CreditAccount = dt.Rows[i]["CreditAccount"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["CreditAccount"].ToString()),
                        CrRefID = dt.Rows[i]["CrRefID"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["CrRefID"].ToString()),
                        CrRefColID = dt.Rows[i]["CrRefColID"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["CrRefColID"].ToString()),
                        CRSysColumnName = dt.Rows[i]["CRSysColumnName"].ToString(),
                        DrRefID = dt.Rows[i]["DrRefID"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["DrRefID"].ToString()),
                        DrRefColID = dt.Rows[i]["DrRefColID"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["DrRefColID"].ToString()),
                        DRSysColumnName = dt.Rows[i]["DRSysColumnName"].ToString(),
                        IsTransfer = dt.Rows[i]["IsTransfer"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["IsTransfer"].ToString()),
                        SectionID = dt.Rows[i]["SectionID"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["SectionID"].ToString()),
                        IsMandatory = dt.Rows[i]["IsMandatory"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["IsMandatory"].ToString()),



                    });

                    if (dt.Rows[i]["ColumnDataType"].ToString() == "LISTBOX" && IsForTransfer == 1)
                    {
                        
                        TransfederSdColumnName = "To" + ReplaceName(dt.Rows[i]["UserColumnName"].ToString());
                        // Because of the minus prefix, a lookup by the plain SysColumnName finds
                        // only the From entry. The To entry is found only by passing the name with
                        // the minus.
                        SysColumnName1 = "-" + dt.Rows[i]["SysColumnName"].ToString();
                        lstColumn.Add(new DocDefinitionList
                        {
                            CostCenterColID = Convert.ToInt32(dt.Rows[i]["CostCenterColID"]),
                            SysColumnName = SysColumnName1,
                            UserColumnName = TransfederSdColumnName,
                            DataType = dt.Rows[i]["ColumnDataType"].ToString(),
                            UserDefaultValue = dt.Rows[i]["UserDefaultValue"].ToString(),
                            ActualValue = "",
                            CostCenterID = dt.Rows[i]["ColumnCostCenterID"].ToString(),
                            LocalReference = dt.Rows[i]["LocalReference"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["LocalReference"].ToString()),
                            LinkData = dt.Rows[i]["LinkData"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["LinkData"].ToString()),
                            PostingType = dt.Rows[i]["PostingType"] == DBNull.Value ? 1 : Convert.ToInt32(dt.Rows[i]["PostingType"].ToString()),
                            DebitAccount = dt.Rows[i]["DebitAccount"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["DebitAccount"].ToString()),
                            CreditAccount = dt.Rows[i]["CreditAccount"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["CreditAccount"].ToString()),
                            CrRefID = dt.Rows[i]["CrRefID"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["CrRefID"].ToString()),
                            CrRefColID = dt.Rows[i]["CrRefColID"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["CrRefColID"].ToString()),
                            CRSysColumnName = dt.Rows[i]["CRSysColumnName"].ToString(),
                            DrRefID = dt.Rows[i]["DrRefID"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["DrRefID"].ToString()),
                            DrRefColID = dt.Rows[i]["DrRefColID"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["DrRefColID"].ToString()),
                            DRSysColumnName = dt.Rows[i]["DRSysColumnName"].ToString(),
                            IsTransfer = dt.Rows[i]["IsTransfer"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["IsTransfer"].ToString()),
                            SectionID = dt.Rows[i]["SectionID"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["SectionID"].ToString()),
                            IsMandatory = dt.Rows[i]["IsMandatory"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["IsMandatory"].ToString()),



                        });
                    }
                }
               
            }
        }

        /// <summary>
        /// Compares against the stored, cleaned UserColumnName. A transfer list box must be asked
        /// for with its From or To prefix, such as FromStoreName, and the first match wins.
        /// </summary>
        public DocDefinitionList this[string UserColumnName]
        {
            get
            {
                foreach (DocDefinitionList valueslist in lstColumn)
                {
                    if (valueslist.UserColumnName == UserColumnName)
                    {
                        return valueslist;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Uses the same rules for choosing keys as the DimDefinition1 two-key indexer. Entries
        /// skipped for dcCurrID or dcExchRT are never found.
        /// </summary>
        public DocDefinitionList this[int CostCenterColID, string SysColumnName]
        {
            get
            {
                foreach (DocDefinitionList valueslist in lstColumn)
                {
                    if ((SysColumnName != null && SysColumnName != "" || CostCenterColID > 0 ))
                    {
                        if ((SysColumnName != null && SysColumnName != "") && CostCenterColID > 0)
                        {
                            if (valueslist.SysColumnName == SysColumnName && valueslist.CostCenterColID == CostCenterColID)
                            {
                                return valueslist;
                            }
                        }
                        else if (SysColumnName != null && SysColumnName != "")
                        {
                            if (valueslist.SysColumnName == SysColumnName)
                            {
                                return valueslist;
                            }
                        }
                        else
                        {
                            if (valueslist.CostCenterColID == CostCenterColID)
                            {
                                return valueslist;
                            }
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Same rules as DimDefinition1.ReplaceName, but the code is separate, so a change to one
        /// does not reach the other.
        /// </summary>
        public string ReplaceName(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            text = text.Replace(" ", "");
            text = text.Replace("/", "");
            text = text.Replace("&", "_");
            text = text.Replace("'", "_");
            text = text.Replace("\"", "_");
            text = text.Replace("<", "_");
            text = text.Replace("%", "_");
            text = text.Replace("(", "_");
            text = text.Replace(")", "_");
            text = text.Replace(".", "_");
            return text;
        }
    }

    public class DocPreferencesList
    {
        public string PrefName { get; set; }
        public string PrefValue { get; set; }
    }

    public class DocPreferences
    {

        public List<DocPreferencesList> lstColumn = new List<DocPreferencesList>();

        /// <summary>
        /// Both columns go through ToString, so DBNull becomes an empty string. Rows with duplicate
        /// PrefName values are all kept in row order.
        /// </summary>
        public DocPreferences(DataTable dt)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                lstColumn.Add(new DocPreferencesList
                {
                    PrefName = dt.Rows[i]["PrefName"].ToString(),
                    PrefValue = dt.Rows[i]["PrefValue"].ToString()
                });
            }
        }

        /// <summary>
        /// Matches PrefName exactly and case-sensitively. With duplicate names, only the earliest
        /// row is ever returned, and an absent name returns null.
        /// </summary>
        public DocPreferencesList this[string PrefName]
        {
            get
            {
                foreach (DocPreferencesList prefvalueslist in lstColumn)
                {
                    if (prefvalueslist.PrefName == PrefName)
                    {
                        return prefvalueslist;
                    }
                }
                return null;
            }
        }
    }
    #endregion

}
