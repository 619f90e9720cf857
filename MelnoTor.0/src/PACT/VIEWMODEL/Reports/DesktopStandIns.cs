// Plain stand-ins for desktop-only parts (dialogs, shell window, resource manager, login/filter screens) that the web
// code still calls. No dialog can open on a server: each member does the plainest thing that lets the web code run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using PACT.COMMON;

namespace PACT.VIEWMODEL
{
    /// <summary>The layout chooser: answers at once as if OK were clicked on the default layout (IsDefault), else the first.</summary>
    public class VPTDialogViewModel
    {
        public VPTDialogViewModel(DataTable dtLayouts) : this(dtLayouts, false, false)
        {
        }

        public VPTDialogViewModel(DataTable dtLayouts, bool IsExport, bool IsExcelChecked)
        {
            IsExcelVisible = IsExport;
            this.IsExcelChecked = IsExcelChecked;
            IsPDFChecked = !IsExcelChecked;
            if (dtLayouts != null && dtLayouts.Rows.Count > 0)
            {
                SelectedRow = dtLayouts.Columns.Contains("IsDefault")
                    ? dtLayouts.Rows.Cast<DataRow>().FirstOrDefault(r => r["IsDefault"].ToString() == "1" || r["IsDefault"].ToString().ToUpper() == "TRUE")
                    : null;
                if (SelectedRow == null)
                    SelectedRow = dtLayouts.Rows[0];
            }
            IsOkClicked = SelectedRow != null;
        }

        public bool IsOkClicked { get; set; }
        public DataRow SelectedRow { get; set; }
        public bool IsPDFChecked { get; set; }
        public bool IsExcelChecked { get; set; }
        public bool IsExcelVisible { get; set; }
    }

    /// <summary>The desktop shell: PopViewModel only keeps the view model that would have been shown.</summary>
    public class ShellWindowViewModel
    {
        private static readonly ShellWindowViewModel _Instance = new ShellWindowViewModel();

        public static ShellWindowViewModel Instance()
        {
            return _Instance;
        }

        public object PopViewModel { get; set; }
    }

    /// <summary>Texts of the desktop resources the web code shows; an unknown key comes back as it is.</summary>
    public static class ViewResourceManager
    {
        private static readonly Dictionary<string, string> Resources = new Dictionary<string, string>
        {
            { "Err_PrintLayoutNotDefined", "Print layout not defined." }
        };

        public static string GetResource(string Key)
        {
            string text;
            return Key != null && Resources.TryGetValue(Key, out text) ? text : Key;
        }
    }

    /// <summary>The CRM follow-up filter dialog: no filter is chosen on the server (null, as for other cost centers).</summary>
    public static class RibbonExtCrm
    {
        public static string[] ShowFollowUpFilterViewModel(long DocPrintLayoutID)
        {
            return null;
        }
    }

    public static class AddUsersViewModel
    {
        /// <summary>The user's password from a user row (Password, UserName, IsPassEncr), as CommonController.Decrypt reads it.</summary>
        public static string Decrypt(DataRow dr)
        {
            string password = dr["Password"].ToString();
            if (dr.Table.Columns.Contains("IsPassEncr") && dr["IsPassEncr"] != DBNull.Value && Convert.ToBoolean(dr["IsPassEncr"]))
            {
                string decrypted = Util.DecryptString(password, dr["UserName"].ToString());
                if (decrypted == password)
                    decrypted = Util.DecryptString(password, "");
                return decrypted;
            }
            return password;
        }
    }

    public static class LoginViewModel
    {
        /// <summary>Reads the list view definitions again and empties the caches built from them (as MCommonController.RefreshListViewDef).</summary>
        public static void RefreshListViewDef()
        {
            DataSet ds = new PACT.MODEL.Administration().GetAllListViewsDef();
            SessionManager.ListViewDef = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
            SessionManager.ListViewCache.Clear();
            SessionManager.LandingPageCache.Clear();
        }
    }

    public static class Document
    {
        /// <summary>The documents waiting for approval: spDOC_GetUnApprovedDocuments (LocationID, StatusID, UserID, RoleID, LanguageID).</summary>
        public static DataTable GetUnApprovedDocuments(string LocationID, int StatusID)
        {
            ArrayList param = new ArrayList { LocationID, StatusID, SessionManager.UserID, SessionManager.RoleID, SessionManager.LanguageID };
            DataSet ds = new PACT.DBHandler.DBHandler().GetUnApprovedDocuments(SessionManager.CompanyIndex, param);
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }
    }

    public static class AddEditFilterViewModel
    {
        private static readonly string[] KeyWords = { "DEFAULT_DATE", "TODAY", "DATE", "ACCOUNTING_DATE", "WEEK_START", "WEEK_END", "MONTH_START",
            "MONTH_END", "QUARTER_START", "QUARTER_END", "YEAR_START", "YEAR_END", "FISCAL_YEAR_START", "FISCAL_YEAR_END", "YEAR_END(DEFAULT_DATE)" };

        /// <summary>A filter's default value: a date key word (as MCommonController.GetDateFromKeyWord), a date, or DateTime.MinValue.</summary>
        public static DateTime GetDateFromKeyWord(string KeyWord)
        {
            string key = (KeyWord ?? "").Trim();
            if (KeyWords.Contains(key.ToUpperInvariant()))
                return MelnoTor._0.Controllers.MCommonController.GetDateFromKeyWord(key.ToUpperInvariant());
            DateTime date;
            if (DateTime.TryParse(key, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return DateTime.MinValue;
        }
    }
}
