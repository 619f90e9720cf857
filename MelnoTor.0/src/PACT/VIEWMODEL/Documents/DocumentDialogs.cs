/*
 * View models for the dialogs opened from a document screen: bill-wise adjustment, linking lines
 * of other documents, attachments, activities and batch codes. Several are only property holders
 * whose constructors put empty tables, lists or controls in place of null. LinkDocument is built
 * from the document's screen object and loads and prepares the link lines; OnSave then writes the
 * chosen lines back into that same screen object's grid. ViewActivitiesViewModel builds its table
 * layout by asking ActivitiesViewModel for the cost center's custom fields. ControlGenerator turns
 * a code definition row into the parts of an automatic code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using PACT.COMMON;
using PACT.VIEWMODEL.Base;
using PACT.VIEWMODEL.Common;

namespace PACT.VIEWMODEL
{
    /// <summary>The bills of an account to adjust against (the bill-wise popup of a document).</summary>
    public class BillWiseViewModel
    {
        /// <summary>
        /// Every table and text box exists from the start, so the popup can bind before any account
        /// is loaded.
        /// </summary>
        public BillWiseViewModel()
        {
            GridData = new DataTable();
            NewReferenceDetails = new DataTable();
            Accounts = new PactComboBoxData();
            AdjustAmt = new PactTextBoxData { Text = "" };
            AmtToAdjust = new PactTextBoxData { Text = "" };
            NewReference = new PactTextBoxData { Text = "" };
        }

        public DataTable GridData { get; set; }
        public DataTable NewReferenceDetails { get; set; }
        public PactComboBoxData Accounts { get; set; }
        public PactTextBoxData AdjustAmt { get; set; }
        public PactTextBoxData AmtToAdjust { get; set; }
        public PactTextBoxData NewReference { get; set; }
    }

    /// <summary>
    /// The lines of the documents linked to a document (DBHandler.GetLinkDocDetails Tables[0]); OnSave copies the lines
    /// marked Select into the document's grid, with TobeUsed as their quantity.
    /// </summary>
    public class LinkDocument
    {
        private readonly AddEditDocumentViewModel document;
        private readonly long linkDefID;

        /// <summary>
        /// Works on a copy of the first returned table, so editing Select or TobeUsed here leaves
        /// the fetched DataSet untouched. A null or empty result gives an empty table that holds
        /// only the four helper columns added below.
        /// </summary>
        public LinkDocument(AddEditDocumentViewModel document, string docIDs, long linkDefID, long nodeID, bool isBOM)
        {
            this.document = document;
            this.linkDefID = linkDefID;
            ColumnSource = document.ScreenObject.ColumnSource;
            DataSet ds = document.ScreenObject.GetLinkDocDetails(docIDs, linkDefID);
            GridData = ds != null && ds.Tables.Count > 0 ? ds.Tables[0].Copy() : new DataTable();
            // Adds only the helper columns that are missing. TobeUsed is a double so the quantity
            // to use can be edited as a number, and the other three are strings. Columns already
            // returned keep their own type.
            foreach (string col in new[] { "Select", "TobeUsed", "ScannedBarcodes", "LinkedDocID" })
            {
                if (!GridData.Columns.Contains(col))
                {
                    GridData.Columns.Add(col, col == "TobeUsed" ? typeof(double) : typeof(string));
                }
            }
            // Every line starts unselected. TobeUsed defaults to the line's full Quantity only
            // when it is empty (Quantity 5 gives TobeUsed 5), and LinkedDocID falls back to the
            // line's DocID.
            foreach (DataRow dr in GridData.Rows)
            {
                dr["Select"] = "False";
                if (dr["TobeUsed"] == DBNull.Value && GridData.Columns.Contains("Quantity") && dr["Quantity"] != DBNull.Value)
                {
                    dr["TobeUsed"] = Convert.ToDouble(dr["Quantity"]);
                }
                if (dr["LinkedDocID"] == DBNull.Value && GridData.Columns.Contains("DocID"))
                {
                    dr["LinkedDocID"] = dr["DocID"].ToString();
                }
            }
        }

        public DataTable GridData { get; set; }
        public ObservableCollection<DgColumn> ColumnSource { get; set; }

        /// <summary>
        /// Gets the document grid ready for link data and then appends one new row per selected
        /// line. Lines already in the grid stay, except for a lone empty line.
        /// </summary>
        public void OnSave(string action)
        {
            DataTable target = document.ScreenObject.GridData;
            foreach (string col in new[] { "LinkedInvDocDetailsID", "LinkedDocID", "BatchXML" })
            {
                if (!target.Columns.Contains(col))
                {
                    target.Columns.Add(col, col == "LinkedInvDocDetailsID" ? typeof(long) : typeof(string));
                    // Records the new column's type name ("Int64" for LinkedInvDocDetailsID,
                    // "String" for the others) so the grid's type map matches the table.
                    document.ScreenObject.GridColumnType[col] = target.Columns[col].DataType.Name;
                }
            }
            // the empty first line of a new document gives way to the linked lines
            if (target.Rows.Count == 1 && target.Columns.Contains("ProductID_Key") && target.Rows[0]["ProductID_Key"] == DBNull.Value)
            {
                // Only a single row whose ProductID_Key is empty is removed. With two or more
                // rows, nothing is cleared and the linked lines go after them.
                target.Rows.Clear();
            }
            foreach (DataRow line in GridData.Rows)
            {
                // Select is compared as lowercase text, so "True" and "true" both count. Anything
                // else, including DBNull (which becomes ""), skips the line.
                if (Convert.ToString(line["Select"]).ToLower() != "true")
                {
                    continue;
                }
                DataRow dr = target.NewRow();
                foreach (DataColumn col in target.Columns)
                {
                    // Copies only the columns both tables share that hold a value. DocSeqNo and
                    // DocDetailsID are left out because the row gets its sequence from
                    // UpdateSequence and its DocDetailsID of 0 below. Convert.ChangeType throws if
                    // a value can't be converted, such as non-numeric text going into a numeric
                    // column.
                    if (GridData.Columns.Contains(col.ColumnName) && line[col.ColumnName] != DBNull.Value && col.ColumnName != "DocSeqNo" && col.ColumnName != "DocDetailsID")
                    {
                        dr[col] = Convert.ChangeType(line[col.ColumnName], col.DataType);
                    }
                }
                // The quantity brought over is the amount to use, not the source quantity: a
                // source line with Quantity 10 and TobeUsed 4 adds a line of 4.
                if (target.Columns.Contains("Quantity") && line["TobeUsed"] != DBNull.Value)
                {
                    dr["Quantity"] = Convert.ToDouble(line["TobeUsed"]);
                }
                // The source line's DocDetailsID is kept as LinkedInvDocDetailsID, or 0 when it
                // has none. The document grid must have a DocDetailsID column, because it is
                // assigned without a check.
                dr["LinkedInvDocDetailsID"] = GridData.Columns.Contains("DocDetailsID") && line["DocDetailsID"] != DBNull.Value ? Convert.ToInt64(line["DocDetailsID"]) : 0;
                dr["DocDetailsID"] = 0;
                target.Rows.Add(dr);
            }
            // Renumbering runs once, after all rows are added. The link combo is then set to this
            // link definition.
            document.ScreenObject.UpdateSequence();
            document.ScreenObject.Link.LinkCombo.SelectedValue = linkDefID.ToString();
        }
    }

    public class AddAttachmentViewModel
    {
        public long AttachmentID { get; set; }
        public string FilePath { get; set; }
        public string ActualFileName { get; set; }
        public string RelativeFileName { get; set; }
        public string FileExtension { get; set; }
        public string FileDescription { get; set; }
        public string guid { get; set; }
        public bool AllowInPrintVisible { get; set; }
        public bool isfrmProduct { get; set; }
    }


    /// <summary>The custom fields of an activity (DBHandler.GetActivitiesCustomFields).</summary>
    public class ActivitiesViewModel
    {
        public ActivitiesViewModel()
        {
            Fields = new ObservableCollection<PactControlData>();
        }

        public ObservableCollection<PactControlData> Fields { get; set; }
        public ViewActivitiesViewModel ViewActivities { get; set; }

        public void LoadCustomFields(int costCenterID)
        {
            // The parameters are positional in the ArrayList, so their order is what
            // GetActivitiesCustomFields receives: cost center, 0, user name, user ID, language.
            ArrayList param = new ArrayList();
            param.Add(costCenterID);
            param.Add(0L);
            param.Add(SessionManager.UserName);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.LanguageID);
            DataSet ds = new PACT.DBHandler.DBHandler().GetActivitiesCustomFields(SessionManager.CompanyIndex, param);
            // Fields is cleared before the result is checked, so a failed or unusable lookup
            // leaves the list empty rather than stale. Each returned row then becomes one control
            // through QuickAddScreenObject.CreateField.
            Fields.Clear();
            if (ds == null || ds.Tables.Count == 0 || !ds.Tables[0].Columns.Contains("SysColumnName"))
            {
                return;
            }
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                Fields.Add(QuickAddScreenObject.CreateField(row));
            }
        }
    }

    /// <summary>The activities of a document: ActivityGridData has one row per scheduled activity.</summary>
    public class ViewActivitiesViewModel
    {
        public int CostCenterID { get; set; }
        public DataTable ActivityGridData { get; set; }

        /// <summary>
        /// Fixed activity columns. Only CStartDate, CEndDate and StartTime are typed DateTime, and
        /// every other column is a string.
        /// </summary>
        private static readonly string[] Columns =
        {
            "View", "ActivityID", "ActivityTypeID", "ScheduleID", "SchID", "CostCenterID", "NodeID", "Activity", "Subject", "Priority", "Status",
            "schStatus", "PctComplete", "Location", "IsAllDayActivity", "CustomerID", "ContactID", "Remarks", "AssignUserID", "AssignRoleID",
            "AssignGroupID", "AttachmentXML", "UserName", "FreqType", "FreqInterval", "FreqSubdayType", "FreqSubdayInterval", "FreqRelativeInterval",
            "FreqRecurrenceFactor", "CStartDate", "CEndDate", "StartTime", "ActStartDate", "ActStartDate_Key", "ActEndDate", "ActEndDate_Key",
            "ActStartTime", "ActEndTime", "ActualCloseDate", "ActualCloseTime"
        };

        /// <summary>The empty activity table: the fixed activity columns and one column per custom field.</summary>
        public void ActivitisActualData()
        {
            // Each call replaces the table, dropping any rows, and reloads the custom fields from
            // the database. A custom field adds a column named after its SysColumnName unless that
            // name is blank or already present. Date fields get DateTime columns, and a list box
            // field X also gets an X_Key column.
            ActivityGridData = new DataTable("Activities");
            foreach (string col in Columns)
            {
                ActivityGridData.Columns.Add(col, col == "CStartDate" || col == "CEndDate" || col == "StartTime" ? typeof(DateTime) : typeof(string));
            }
            ActivitiesViewModel custom = new ActivitiesViewModel();
            custom.LoadCustomFields(CostCenterID);
            foreach (PactControlData field in custom.Fields)
            {
                if (!string.IsNullOrEmpty(field.SysColumnName) && !ActivityGridData.Columns.Contains(field.SysColumnName))
                {
                    ActivityGridData.Columns.Add(field.SysColumnName, field is PactDateTimeData || field is PactDatePickerData ? typeof(DateTime) : typeof(string));
                    if (field is PactListBoxData)
                    {
                        ActivityGridData.Columns.Add(field.SysColumnName + "_Key", typeof(string));
                    }
                }
            }
        }
    }

    /// <summary>Batch code entry: BatchCode with its prefix/suffix; ControlGen builds an automatic code.</summary>
    public class BatchNumberViewModel
    {
        public BatchNumberViewModel()
        {
            BatchCode = new PactAutoCodeData();
            ControlGen = new ControlGenerator();
        }

        public PactAutoCodeData BatchCode { get; set; }
        public ControlGenerator ControlGen { get; set; }
    }


}

namespace PACT.VIEWMODEL.Base
{
    public class ViewAttachmentsViewModel
    {
        public ViewAttachmentsViewModel()
        {
            // The list starts empty rather than null, so callers can add to it at once.
            AttachmentsList = new List<AddAttachmentViewModel>();
        }

        public List<AddAttachmentViewModel> AttachmentsList { get; set; }
    }
}

namespace PACT.VIEWMODEL.Common
{
    public class PactAutoCodeData : PactControlData
    {
        public string Text { get; set; }
        public string PrefixCode { get; set; }
        public string SuffixCode { get; set; }
        public bool PrefixVisibility { get; set; }
        public bool SuffixVisibility { get; set; }
    }

    public class ControlGenerator
    {
        /// <summary>
        /// The next code from the code definition (COM_CostCenterCodeDef row: CodePrefix, CodeNumberRoot, CodeNumberInc, CurrentCodeNumber,
        /// CodeNumberLength, CodeSuffix); the parts go to the code control and to code/prefix/number.
        /// </summary>
        public string SetAutoCodeParams(PactAutoCodeData codeData, object group, DataTable codeDef, ref string code, ref string prefix, ref string number)
        {
            // With no definition row, the incoming code is returned and codeData, prefix and
            // number are left unchanged. Otherwise only the first row is used.
            if (codeDef == null || codeDef.Rows.Count == 0)
            {
                return code;
            }
            DataRow row = codeDef.Rows[0];
            // A missing column or a DBNull value reads as "", which TryParse turns into 0 and the
            // code parts treat as empty.
            Func<string, string> col = c => codeDef.Columns.Contains(c) && row[c] != DBNull.Value ? row[c].ToString() : "";
            long current;
            long root;
            long inc;
            long.TryParse(col("CurrentCodeNumber"), out current);
            long.TryParse(col("CodeNumberRoot"), out root);
            // An increment that is unparsable or 0 becomes 1, so the number always moves on when a
            // current number exists.
            if (!long.TryParse(col("CodeNumberInc"), out inc) || inc == 0)
            {
                inc = 1;
            }
            // A positive current number advances by the increment. Otherwise the root is used,
            // with a floor of 1. For example, current 41 and increment 1 give 42, while current 0
            // and root 0 give 1.
            long next = current > 0 ? current + inc : Math.Max(root, 1);
            int length;
            int.TryParse(col("CodeNumberLength"), out length);
            prefix = col("CodePrefix");
            // PadLeft only widens the number and never cuts it. With length 5, 42 becomes "00042",
            // and with prefix "P-" the code is "P-00042". The definition row is only read, so
            // calling this twice gives the same code.
            number = length > 0 ? next.ToString().PadLeft(length, '0') : next.ToString();
            code = prefix + number + col("CodeSuffix");
            codeData.PrefixCode = prefix;
            codeData.SuffixCode = col("CodeSuffix");
            codeData.Text = number;
            // The prefix and suffix are shown only when they are non-empty.
            codeData.PrefixVisibility = prefix != "";
            codeData.SuffixVisibility = codeData.SuffixCode != "";
            return code;
        }
    }
}
