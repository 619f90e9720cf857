/*
 * Quick-add screens for accounts and products, plus the delete and node-list screens of masters,
 * all run with the session in SessionManager. QuickAddScreenObject loads a master's field
 * definitions once, in its constructor. It sorts them into quick-add and static lists of typed
 * controls. The account and product view models read the edited values back from those controls
 * and turn them into "Column='value', " text with GetFieldsQuery. They pass that text to the
 * model's quick-save call, whose returned id and optional message decide DisplayMessage. Column
 * values of definition rows are read through VoucherGenerator.Col, imported by the using static
 * directive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using PACT.COMMON;
using PACT.MODEL;
using PACT.VIEWMODEL.Common;
using PACT.VIEWMODEL.Base;
using static PACT.VIEWMODEL.VoucherGenerator;

namespace PACT.VIEWMODEL
{

    /// <summary>Quick add/edit of an account (CostCenterID 2), saved through PACT.MODEL.Data.Accounts.SaveAccountQuick.</summary>
    public class QuickAddAccountScreenViewModel
    {
        public QuickAddAccountScreenViewModel(int accountID, int nodeID, long groupID, bool isCopy, int accountTypeID, int controlType)
        {
            AccountID = accountID;
            // The field lists of master 2 must exist before AccountCode is picked from them, and
            // obj gets a fresh GUID even when accountID names an existing account.
            ScreenObject = new QuickAddScreenObject(2);
            obj = new PACT.MODEL.Data.Accounts();
            obj.AccountID = accountID;
            obj.AccountGroup = groupID;
            obj.AccountTypeID = accountTypeID;
            obj.GUID = Guid.NewGuid().ToString();
            // AccountCode is the first code control in QuickAddFields, then in StaticFields; when
            // neither list has one, it is a new PactCodeData that belongs to no list.
            AccountCode = ScreenObject.QuickAddFields.Concat(ScreenObject.StaticFields).OfType<PactCodeData>().FirstOrDefault() ?? new PactCodeData();
            DisplayMessage = "";
        }

        public QuickAddScreenObject ScreenObject { get; set; }
        public PACT.MODEL.Data.Accounts obj { get; set; }
        public PactCodeData AccountCode { get; set; }
        public int AccountID { get; set; }
        public long RetValue { get; set; }
        public string DisplayMessage { get; set; }

        /// <summary>
        /// AccountID is copied again from the property, so a change made after construction is
        /// saved. When AccountCode came from the lists, its text goes into obj.AccountCode and also
        /// into StaticFieldsQuery, unless its column counts as user-defined. Fields whose name
        /// starts with dc or CCNID form CustomFieldsQuery; the rest form StaticFieldsQuery.
        /// </summary>
        public void SaveMethod(string action)
        {
            long id;
            obj.AccountID = AccountID;
            obj.AccountCode = AccountCode.Text;
            obj.AccountName = ScreenObject.GetValue("AccountName");
            obj.StaticFieldsQuery = ScreenObject.GetFieldsQuery(false);
            obj.CustomFieldsQuery = ScreenObject.GetFieldsQuery(true);
            string message = obj.SaveAccountQuick(out id);
            RetValue = id;
            // A non-empty message from the save wins; otherwise an id above 0 means success. For
            // example, id 0 with an empty message shows "Error While Saving".
            DisplayMessage = !string.IsNullOrEmpty(message) ? message : id > 0 ? "Saved Successfully" : "Error While Saving";
        }
    }

    /// <summary>Quick add/edit of a product (CostCenterID 3), saved through PACT.MODEL.Product.SetProductQuick.</summary>
    public class QuickAddProductViewModel
    {
        public QuickAddProductViewModel(int productID, int groupID, string title, int parentID, bool isCopy)
        {
            // Loads the field lists of master 3; the model only gets the product id and a new GUID
            // here.
            ScreenObject = new QuickAddScreenObject(3);
            objProduct = new Product();
            objProduct.ProductID = productID;
            objProduct.GUID = Guid.NewGuid().ToString();
            DisplayMessage = "";
        }

        public QuickAddScreenObject ScreenObject { get; set; }
        public Product objProduct { get; set; }
        public long RetValue { get; set; }
        public string DisplayMessage { get; set; }

        /// <summary>
        /// Only fields that are not user-defined are sent. The static query is stored on the model
        /// and is also passed as the argument of SetProductQuick. The returned id and message
        /// decide DisplayMessage by the same rule as the account save.
        /// </summary>
        public void onSaveProduct(string action)
        {
            string result;
            objProduct.QuickStaticFieldsQuery = ScreenObject.GetFieldsQuery(false);
            RetValue = objProduct.SetProductQuick(objProduct.QuickStaticFieldsQuery, out result);
            DisplayMessage = !string.IsNullOrEmpty(result) ? result : RetValue > 0 ? "Saved Successfully" : "Error While Saving";
        }
    }

    /// <summary>The node list of a dimension/master (Ptree.GetCostCenterGridViewList Tables[0]).</summary>
    public class CostCenterViewModel
    {
        public CostCenterViewModel(int costCenterID, string title)
        {
            DataSet ds = new Ptree().GetCostCenterGridViewList(SessionManager.CompanyIndex, costCenterID, SessionManager.UserID, false);
            tree = new List<CostCenterTree>();
            // The tree always holds exactly one entry, and its Data is an empty table when the
            // call returns null or no tables, so the binding never gets a null table.
            tree.Add(new CostCenterTree { Data = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable() });
        }

        public List<CostCenterTree> tree { get; set; }
    }


    /// <summary>Deletes a node of a master: accounts (2), products (3) or a dimension (&gt; 50000).</summary>
    public class DeleteCostCenterViewModel
    {
        private readonly int costCenterID;
        private readonly int nodeID;

        public DeleteCostCenterViewModel(int costCenterID, int nodeID, bool isGroup, int controlType)
        {
            this.costCenterID = costCenterID;
            this.nodeID = nodeID;
            DisplayMessage = "";
        }

        public string DisplayMessage { get; set; }
        public bool IsError { get; set; }

        /// <summary>
        /// The delete call is chosen by master id: 2 goes through the account model, 3 through
        /// DBHandler.DeleteProduct, and any other id through DBHandler.DeleteCostCenter. The
        /// parameter lists are positional. Products take UserID before RoleID; other masters take
        /// RoleID before UserID.
        /// </summary>
        public void OnDelete(string action)
        {
            long ret = 0;
            ArrayList param = new ArrayList();
            PACT.DBHandler.DBHandler db = new PACT.DBHandler.DBHandler();
            if (costCenterID == 2)
            {
                DisplayMessage = new PACT.MODEL.Data.Accounts().DeleteAccount(nodeID, out ret);
            }
            else if (costCenterID == 3)
            {
                param.Add(nodeID);
                param.Add(SessionManager.UserID);
                param.Add(SessionManager.RoleID);
                param.Add(SessionManager.LanguageID);
                DisplayMessage = db.DeleteProduct(SessionManager.CompanyIndex, param, ref ret);
            }
            else
            {
                param.Add(costCenterID);
                param.Add(nodeID);
                param.Add(SessionManager.RoleID);
                param.Add(SessionManager.UserID);
                param.Add(SessionManager.LanguageID);
                DisplayMessage = db.DeleteCostCenter(SessionManager.CompanyIndex, param, ref ret);
            }
            // ret starts at 0, so a call that leaves it unchanged or returns 0 or less counts as
            // an error. DisplayMessage keeps the returned text either way.
            IsError = ret <= 0;
        }
    }
}

namespace PACT.VIEWMODEL.Common
{
    /// <summary>
    /// The fields of a master's quick-add screen: DBHandler.GetCostCenterScreenDetails (CostCenterID, UserID, RoleID, LanguageID)
    /// Tables[0], the ADM_CostCenterDef rows; ShowInQuickAdd rows are QuickAddFields, the others StaticFields.
    /// </summary>
    public class QuickAddScreenObject
    {
        /// <summary>
        /// Fields are built in QuickAddOrder when the definition has that column, otherwise in row
        /// order. When the call returns nothing, or the first table lacks SysColumnName, both lists
        /// stay empty, and GetValue and GetFieldsQuery then return "".
        /// </summary>
        public QuickAddScreenObject(int costCenterID)
        {
            QuickAddFields = new ObservableCollection<object>();
            StaticFields = new ObservableCollection<object>();
            ArrayList param = new ArrayList();
            param.Add(costCenterID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);
            DataSet ds = new PACT.DBHandler.DBHandler().GetCostCenterScreenDetails(SessionManager.CompanyIndex, param);
            if (ds == null || ds.Tables.Count == 0 || !ds.Tables[0].Columns.Contains("SysColumnName"))
            {
                return;
            }
            DataRow[] rows = ds.Tables[0].Columns.Contains("QuickAddOrder") ? ds.Tables[0].Select("", "QuickAddOrder") : ds.Tables[0].Select();
            foreach (DataRow row in rows)
            {
                PactControlData field = CreateField(row);
                // ShowInQuickAdd may be "1" or boolean text. Any other value, including a missing
                // column (which Col reads as ""), puts the field in StaticFields.
                string quick = Col(row, "ShowInQuickAdd").ToLower();
                if (quick == "1" || quick == "true")
                {
                    QuickAddFields.Add(field);
                }
                else
                {
                    StaticFields.Add(field);
                }
            }
        }

        public ObservableCollection<object> QuickAddFields { get; set; }
        public ObservableCollection<object> StaticFields { get; set; }

        /// <summary>A control for one ADM_CostCenterDef row (CostCenterColID, SysColumnName, UserColumnName, ColumnDataType, SysTableName ...).</summary>
        public static PactControlData CreateField(DataRow row)
        {
            string sysName = Col(row, "SysColumnName");
            string dataType = Col(row, "ColumnDataType").ToUpper();
            PactControlData field;
            // && binds tighter than ||. A column named exactly Code is always a code control;
            // other names ending in Code become code controls only when their type is not LISTBOX.
            // For example, ProductCode of type TEXT gives PactCodeData, and GroupCode of type
            // LISTBOX gives PactListBoxData.
            if (sysName == "Code" || sysName.EndsWith("Code") && dataType != "LISTBOX")
            {
                field = new PactCodeData();
            }
            else if (dataType == "LISTBOX")
            {
                field = new PactListBoxData();
            }
            else if (dataType == "HISTORY")
            {
                field = new PactHistoryData();
            }
            else if (dataType == "DATE")
            {
                field = new PactExtraFieldDateData();
            }
            else if (dataType == "DATETIME" || dataType == "TIME")
            {
                field = new PactDateTimeData { ShowTimePicker = dataType == "TIME" };
            }
            else if (dataType == "COMBOBOX")
            {
                field = new PactComboBoxData();
            }
            else if (dataType == "TEXTAREA")
            {
                field = new PactTextAreaData();
            }
            else
            {
                field = new PactTextBoxData();
            }
            long colID;
            // Missing or unparseable ids leave colID and ccid at 0.
            long.TryParse(Col(row, "CostCenterColID"), out colID);
            int ccid;
            int.TryParse(Col(row, "ColumnCostCenterID"), out ccid);
            string visible = Col(row, "IsVisible").ToLower();
            field.DBColumnID = colID;
            field.DBColumnName = sysName;
            field.SysColumnName = sysName;
            field.SysTableName = Col(row, "SysTableName");
            field.Lbl = Col(row, "UserColumnName");
            field.Label = field.Lbl;
            field.DataType = dataType;
            field.DefaultValue = Col(row, "UserDefaultValue");
            field.SectionID = Col(row, "SectionID");
            field.CCID = ccid;
            // This flag decides which query of GetFieldsQuery takes the field: names starting with
            // dc or CCNID, in any letter case, count as user-defined.
            field.IsColumnUserDefined = sysName.StartsWith("dc", StringComparison.OrdinalIgnoreCase) || sysName.StartsWith("CCNID", StringComparison.OrdinalIgnoreCase);
            // A field is hidden only when IsVisible is 0 or false; a missing column keeps it
            // visible.
            field.Visible = visible != "0" && visible != "false";
            return field;
        }

        /// <summary>The value of the field with that SysColumnName, "" when none.</summary>
        public string GetValue(string sysColumnName)
        {
            // The first field with that name wins, searching QuickAddFields before StaticFields.
            // No match and a null value both give "".
            PactControlData field = QuickAddFields.Concat(StaticFields).OfType<PactControlData>().FirstOrDefault(f => f.SysColumnName == sysColumnName);
            return field == null ? "" : GetValue(field) ?? "";
        }

        private static string GetValue(PactControlData field)
        {
            // The first matching control type in this order gives the value. A history selection
            // of 0 or less and an unset date give null, which GetFieldsQuery treats as no value.
            // Dates use the dd/MMM/yyyy pattern, with the month name of the current culture.
            string value = null;
            if (field is PactCodeData) value = ((PactCodeData)field).Text;
            else if (field is PactTextBoxData) value = ((PactTextBoxData)field).Text;
            else if (field is PactTextAreaData) value = ((PactTextAreaData)field).Text;
            else if (field is PactListBoxData) value = Convert.ToString(((PactListBoxData)field).SelectedValue);
            else if (field is PactHistoryData) value = ((PactHistoryData)field).SelectedValue > 0 ? ((PactHistoryData)field).SelectedValue.ToString() : null;
            else if (field is PactComboBoxData) value = ((PactComboBoxData)field).SelectedValue;
            else if (field is PactExtraFieldDateData && ((PactExtraFieldDateData)field).Date.HasValue) value = ((PactExtraFieldDateData)field).Date.Value.ToString("dd/MMM/yyyy");
            else if (field is PactDateTimeData) value = Convert.ToString(((PactDateTimeData)field).Text);
            return value;
        }

        /// <summary>"Column='value', " for every static (userDefined false) or user-defined field that has a value: the queries the quick save procedures take.</summary>
        public string GetFieldsQuery(bool userDefined)
        {
            StringBuilder query = new StringBuilder();
            // Fields with an empty value or no column name are left out. Single quotes are
            // doubled: AccountName holding A'B gives AccountName='A''B', . Each part ends in a
            // comma and a space, the last one included.
            foreach (PactControlData field in QuickAddFields.Concat(StaticFields).OfType<PactControlData>().Where(f => f.IsColumnUserDefined == userDefined))
            {
                string value = GetValue(field);
                if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(field.SysColumnName))
                {
                    query.Append(field.SysColumnName + "='" + value.Replace("'", "''") + "', ");
                }
            }
            return query.ToString();
        }
    }

    /// <summary>
    /// One entry of CostCenterViewModel.tree: the node table, plus an add button created with it.
    /// </summary>
    public class CostCenterTree
    {
        public CostCenterTree()
        {
            ButtonAdd = new PactButtonData();
        }

        public DataTable Data { get; set; }
        public PactButtonData ButtonAdd { get; set; }
    }
}
