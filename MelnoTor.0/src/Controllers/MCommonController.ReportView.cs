/*
 * Serves mobile report requests. It unquotes the query-string credentials and filter string,
 * writes them into SessionManager along with the company's accounting date, and replaces date
 * keywords in the filter with concrete dates before building a ReportViewModel. ViewReport exports
 * that report to PDF and returns a folder/file path, while GetRptData returns column styling and
 * cell values as nested dictionaries. GetDocumentDetailsByVoucherNo returns the first table found
 * for a voucher number. GetDateFromKeyWord turns each keyword into a date by reading
 * SessionManager values (ReportsFromDate, AccountingDate, AccountingFromMonth, Preferences), so
 * the report methods set those values before substituting keywords.
 */
using PACT.COMMON;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Xml.Serialization;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : System.Web.Http.ApiController
    {
        #region reportview
        /* get date from filtervalue */
        public static DateTime GetDateFromKeyWord(string strKey)
        {
            // Starts from today with Kind Unspecified. This value is returned unchanged for any
            // key not listed, and the month, quarter and year cases build from it.
            DateTime Date = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);
            // Today's weekday as an enum whose numeric values run from Sunday 0 to Saturday 6, so
            // subtracting two weekdays gives a day offset.
            DayOfWeek WD = DateTime.Now.DayOfWeek;
            DateTime WDate = new DateTime();
            int DaysBefore = 0;
            switch (strKey)
            {
                // ReportsFromDate is filled by the report methods from the company's accounting
                // date, so this key depends on that lookup having run.
                case "DEFAULT_DATE": Date = Convert.ToDateTime(SessionManager.ReportsFromDate); break;
                // TODAY and DATE both give today's date with no time part.
                case "TODAY": Date = Convert.ToDateTime(DateTime.Now.Date); break;
                case "DATE": Date = Convert.ToDateTime(DateTime.Now.Date); break;
                case "ACCOUNTING_DATE": Date = Convert.ToDateTime(SessionManager.AccountingDate); break;
                // Counts how many days back the configured first weekday fell. It uses the WeekDay
                // preference, or Monday when that preference is missing, empty or unknown.
                // Example: WeekDay Friday (5) on a Wednesday (3) gives -2; adding 7 gives 5, so
                // the result is the Friday five days earlier.
                case "WEEK_START":
                    if (SessionManager.Preferences.ContainsKey("WeekDay") && SessionManager.Preferences["WeekDay"] != "")
                    {
                        switch (SessionManager.Preferences["WeekDay"])
                        {
                            case "Monday": DaysBefore = WD - DayOfWeek.Monday; break;
                            case "Tuesday": DaysBefore = WD - DayOfWeek.Tuesday; break;
                            case "Wednesday": DaysBefore = WD - DayOfWeek.Wednesday; break;
                            case "Thursday": DaysBefore = WD - DayOfWeek.Thursday; break;
                            case "Friday": DaysBefore = WD - DayOfWeek.Friday; break;
                            case "Saturday": DaysBefore = WD - DayOfWeek.Saturday; break;
                            case "Sunday": DaysBefore = WD - DayOfWeek.Sunday; break;
                            default: DaysBefore = WD - DayOfWeek.Monday; break;
                        }
                    }
                    else DaysBefore = WD - DayOfWeek.Monday; if (DaysBefore < 0) DaysBefore += 7; WDate = DateTime.Now.AddDays(-DaysBefore);
                    // Rebuilding from year, month and day drops the time of day carried over from
                    // DateTime.Now.
                    Date = new DateTime(WDate.Year, WDate.Month, WDate.Day);
                    break;
                // Uses the same offset as WEEK_START, then moves six days on, giving the last day
                // of the seven-day week that starts there; a Monday start gives Sunday.
                case "WEEK_END":
                    if (SessionManager.Preferences.ContainsKey("WeekDay") && SessionManager.Preferences["WeekDay"] != "")
                    {
                        switch (SessionManager.Preferences["WeekDay"])
                        {
                            case "Monday": DaysBefore = WD - DayOfWeek.Monday; break;
                            case "Tuesday": DaysBefore = WD - DayOfWeek.Tuesday; break;
                            case "Wednesday": DaysBefore = WD - DayOfWeek.Wednesday; break;
                            case "Thursday": DaysBefore = WD - DayOfWeek.Thursday; break;
                            case "Friday": DaysBefore = WD - DayOfWeek.Friday; break;
                            case "Saturday": DaysBefore = WD - DayOfWeek.Saturday; break;
                            case "Sunday": DaysBefore = WD - DayOfWeek.Sunday; break;
                            default: DaysBefore = WD - DayOfWeek.Monday; break;
                        }
                    }
                    else DaysBefore = WD - DayOfWeek.Monday; if (DaysBefore < 0) DaysBefore += 7;
                    WDate = DateTime.Now.AddDays(-DaysBefore);
                    // Unlike WEEK_START, this result still carries the current time of day; the
                    // callers format it as dd/MMM/yyyy, which hides it.
                    Date = WDate.AddDays(6);
                    break;
                // First day of the current month.
                case "MONTH_START": Date = new DateTime(Date.Year, Date.Month, 1); break;
                // First of the month plus one month minus one day lands on the month's last day
                // whatever its length, e.g. February 28 or 29.
                case "MONTH_END": Date = new DateTime(Date.Year, Date.Month, 1); Date = Date.AddMonths(1).AddDays(-1); break;
                // (Month - 1) % 3 is how far into its quarter the month lies. For August, 8 - (7 %
                // 3) = 8 - 1 = 7, so the result is July 1.
                case "QUARTER_START": Date = new DateTime(Date.Year, Date.Month - (Date.Month - 1) % 3, 1); break;
                // Quarter start plus three months minus one day; July 1 gives September 30.
                case "QUARTER_END": Date = new DateTime(Date.Year, Date.Month - (Date.Month - 1) % 3, 1); Date = Date.AddMonths(3).AddDays(-1); break;
                case "YEAR_START": Date = new DateTime(Date.Year, 1, 1); break;
                case "YEAR_END": Date = new DateTime(Date.Year, 12, 31); break;
                // The fiscal year begins on day 1 of AccountingFromMonth, and if that day is still
                // ahead this calendar year, the previous year's start is used. Example: month 4 in
                // February gives April 1 of last year. An AccountingFromMonth outside 1 to 12
                // makes the DateTime constructor throw ArgumentOutOfRangeException.
                case "FISCAL_YEAR_START": Date = new DateTime(DateTime.Today.Year, SessionManager.AccountingFromMonth, 1); if (Date > DateTime.Today) Date = Date.AddYears(-1); break;
                // Fiscal start plus one year minus one day, so a start month of 4 ends on March
                // 31.
                case "FISCAL_YEAR_END": Date = new DateTime(DateTime.Today.Year, SessionManager.AccountingFromMonth, 1); if (Date > DateTime.Today) Date = Date.AddYears(-1); Date = Date.AddYears(1).AddDays(-1); break;
                // Same fiscal-year-end rule, but measured against ReportsFromDate instead of
                // today.
                case "YEAR_END(DEFAULT_DATE)": Date = new DateTime(Convert.ToDateTime(SessionManager.ReportsFromDate).Year, SessionManager.AccountingFromMonth, 1); if (Date > Convert.ToDateTime(SessionManager.ReportsFromDate)) Date = Date.AddYears(-1); Date = Date.AddYears(1).AddDays(-1); break;
                default: break;
            }
            return Date;
        } 
        #endregion
        #region report
        /// <summary>
        /// Builds the report as a PDF and returns its location as folder/file, e.g.
        /// Attachments/name.pdf, with status 200. UserName, pass and FilterXML may arrive wrapped
        /// in quotes with escaped inner quotes, which is why each is unescaped and trimmed first.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage ViewReport(int ReportID, int CompanyIndex, string UserName, string pass, int AccMonth, int UserID, int RoleID,int LanguageID,string FilterXML)
        {           
            // Turns each backslash-quote pair into a plain quote, then strips quote characters
            // from both ends.
            UserName = UserName.Replace("\\\"", "\"");
            UserName = UserName.Trim("\"".ToCharArray());
            pass = pass.Replace("\\\"", "\"");
            pass = pass.Trim("\"".ToCharArray());

            // Null, empty or the literal -1 all mean no filter, leaving FilterXML as an empty
            // string.
            if(!string.IsNullOrEmpty(FilterXML))
            {
                FilterXML = FilterXML.Replace("\\\"", "\"");
                FilterXML = FilterXML.Trim("\"".ToCharArray());
                if (FilterXML == "-1") FilterXML = "";
            }
            else FilterXML = "";

            // Request values go into SessionManager, where GetDateFromKeyWord later reads them.
            PACT.COMMON.SessionManager.IsWebApplication = true; PACT.COMMON.SessionManager.IsMobile = true;
            PACT.COMMON.SessionManager.UserID = UserID; PACT.COMMON.SessionManager.UserName = UserName; PACT.COMMON.SessionManager.RoleID = RoleID; PACT.COMMON.SessionManager.LanguageID = LanguageID;
            PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
            // pass is decrypted with UserName as the second argument before SetSessionManager
            // receives the result.
            string decrPass = PACT.COMMON.Util.DecryptString(pass, UserName);
            SetSessionManager(CompanyIndex, UserName, decrPass);
            // These are assigned after SetSessionManager runs, so the request's
            // AccountingFromMonth and RoleID are the values the fiscal-year keywords and later
            // code read.
            PACT.COMMON.SessionManager.AccountingFromMonth = AccMonth;
            PACT.COMMON.SessionManager.RoleID = RoleID;
            // Any failure in the lookup below is swallowed. AccountingDate and ReportsFromDate
            // then keep their earlier values, and the report still runs.
            try
            {
                PACT.COMMON.SessionManager.GetEmpWhere();
                long lTotalCount = 0;
                int iCompanyIndex = 0;
                string strAcdt = "";
                // Table 1 lists the user's companies. The row whose DBIndex equals CompanyIndex
                // supplies the accounting date, which becomes both AccountingDate and
                // ReportsFromDate, and also supplies the company name; the loop stops at the first
                // match.
                DataSet dsMasterDetails = objAdministration.GetClientUserDetails(0, UserName, out lTotalCount);
                if (dsMasterDetails.Tables.Count > 1)
                {
                    if (dsMasterDetails.Tables[1].Rows.Count > 0)
                    {
                        for (int i = 0; i < dsMasterDetails.Tables[1].Rows.Count; i++)
                        {
                            iCompanyIndex = Convert.ToInt32(dsMasterDetails.Tables[1].Rows[i]["DBIndex"]);
                            if (PACT.COMMON.SessionManager.CompanyIndex == iCompanyIndex)
                            {
                                // Formatting to dd/MMM/yyyy and parsing back drops the time part
                                // of the stored accounting date.
                                strAcdt = Convert.ToDateTime(dsMasterDetails.Tables[1].Rows[i]["AccountingDate"]).ToString("dd/MMM/yyyy");
                                PACT.COMMON.SessionManager.AccountingDate = Convert.ToDateTime(strAcdt);
                                PACT.COMMON.SessionManager.ReportsFromDate = Convert.ToDateTime(strAcdt);
                                PACT.COMMON.SessionManager.CompanyName = Convert.ToString(dsMasterDetails.Tables[1].Rows[i]["Name"]);
                                break;
                            }
                        }
                    }
                }
                // The payroll month is set from today's date.
                Util.SetPayrollMonth(DateTime.Now.Date);
            }
            catch(Exception)
            { }   
                
            // A filter containing ~ holds parameter~location~division, and location and division
            // replace the session values only when above zero. Without ~, the whole filter is the
            // parameter.
            string parameter = "";
            string[] filterValues = FilterXML.Split('~');
            if (filterValues.Length > 1)
            {
                parameter = filterValues[0].ToString();
                // -1 in the first part means no parameter text.
                if (parameter == "-1") parameter = "";
                if(Convert.ToInt32(filterValues[1].ToString()) > 0)
                     PACT.COMMON.SessionManager.LocationID = Convert.ToInt32(filterValues[1].ToString());
                if (Convert.ToInt32(filterValues[2].ToString()) > 0)
                    PACT.COMMON.SessionManager.DivisionID = Convert.ToInt32(filterValues[2].ToString());
            }
            else parameter = FilterXML.ToString();
            // Each keyword found in the parameter is replaced by its date formatted as
            // dd/MMM/yyyy. An exception stops further replacement but keeps the replacements
            // already made.
            try
            {
                // Longer keywords go first because shorter ones are their substrings.
                // FISCAL_YEAR_START contains YEAR_START, and YEAR_END(DEFAULT_DATE) contains both
                // DEFAULT_DATE and YEAR_END, so replacing the short ones first would leave
                // fragments behind.
                if (parameter.Contains("FISCAL_YEAR_START")) parameter = parameter.Replace("FISCAL_YEAR_START", GetDateFromKeyWord("FISCAL_YEAR_START").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("FISCAL_YEAR_END")) parameter = parameter.Replace("FISCAL_YEAR_END", GetDateFromKeyWord("FISCAL_YEAR_END").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("YEAR_END(DEFAULT_DATE)")) parameter = parameter.Replace("YEAR_END(DEFAULT_DATE)", GetDateFromKeyWord("YEAR_END(DEFAULT_DATE)").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("DEFAULT_DATE")) parameter = parameter.Replace("DEFAULT_DATE", GetDateFromKeyWord("DEFAULT_DATE").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("TODAY")) parameter = parameter.Replace("TODAY", GetDateFromKeyWord("TODAY").ToString("dd/MMM/yyyy"));

                if (parameter.Contains("ACCOUNTING_DATE")) parameter = parameter.Replace("ACCOUNTING_DATE", GetDateFromKeyWord("ACCOUNTING_DATE").ToString("dd/MMM/yyyy"));

                // This runs after every keyword containing DATE has already been replaced, so only
                // standalone DATE tokens remain, and they become today.
                if (parameter.ToUpper().Contains("DATE")) parameter = parameter.Replace("DATE", GetDateFromKeyWord("DATE").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("WEEK_START")) parameter = parameter.Replace("WEEK_START", GetDateFromKeyWord("WEEK_START").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("WEEK_END")) parameter = parameter.Replace("WEEK_END", GetDateFromKeyWord("WEEK_END").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("MONTH_START")) parameter = parameter.Replace("MONTH_START", GetDateFromKeyWord("MONTH_START").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("MONTH_END")) parameter = parameter.Replace("MONTH_END", GetDateFromKeyWord("MONTH_END").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("QUARTER_START")) parameter = parameter.Replace("QUARTER_START", GetDateFromKeyWord("QUARTER_START").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("QUARTER_END")) parameter = parameter.Replace("QUARTER_END", GetDateFromKeyWord("QUARTER_END").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("YEAR_START")) parameter = parameter.Replace("YEAR_START", GetDateFromKeyWord("YEAR_START").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("YEAR_END")) parameter = parameter.Replace("YEAR_END", GetDateFromKeyWord("YEAR_END").ToString("dd/MMM/yyyy"));
            }
            catch(Exception)
            { }

            // The model is built from the report ID and the substituted parameter string, in
            // mobile view mode.
            PACT.VIEWMODEL.ReportViewModel viewReport = new PACT.VIEWMODEL.ReportViewModel((long)ReportID, PACT.VIEWMODEL.eReportViewType.MobileReports, null, null, parameter, null);

            /* To export as pdf*/
            string VoucherPath = "";
            // The out argument and the return value share VoucherPath. The assignment from the
            // return value happens after the call, so the returned path is the one kept.
            VoucherPath = viewReport.ExportPDF(false, null,out VoucherPath);
            
            // A bare file name with no separator is placed under the site's Attachments folder.
            if (VoucherPath.Split('\\', '/').Length < 2)
                VoucherPath = Path.Combine(System.Web.HttpContext.Current.Server.MapPath("~/Attachments/"), "")+ VoucherPath;

            // Only the last two path segments are kept, joined by a forward slash; e.g.
            // C:\site\Attachments\r.pdf becomes Attachments/r.pdf.
            string[] folderName = VoucherPath.Split('\\', '/');
            VoucherPath = folderName[folderName.Length - 2].ToString() + "/" + folderName[folderName.Length - 1].ToString(); // /Attachments
            VoucherPath = VoucherPath.Replace("\\\"", "\"");
            VoucherPath = VoucherPath.Trim("\"".ToCharArray());
            VoucherPath = VoucherPath.Trim();
            return Request.CreateResponse(HttpStatusCode.OK, VoucherPath);                
        }
        
        #endregion
        
        /// <summary>
        /// Returns the report as serializable data: a list whose first entry holds one style
        /// dictionary per column and whose second entry holds one dictionary per row.
        /// </summary>
        public HttpResponseMessage GetRptData(int ReportID, int CompanyIndex, string UserName, string pass, int AccMonth, int UserID, int RoleID, int LanguageID, string FilterXML)
        {
            List<List<Dictionary<string, string>>> TodaysRecords = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> columnHolder = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> DataHolder = new List<Dictionary<string, string>>();

            // Unescaping, session setup, the company lookup and filter splitting repeat the steps
            // in ViewReport, except that CompanyName is not set here.
            UserName = UserName.Replace("\\\"", "\"");
            UserName = UserName.Trim("\"".ToCharArray());
            pass = pass.Replace("\\\"", "\"");
            pass = pass.Trim("\"".ToCharArray());

            if (!string.IsNullOrEmpty(FilterXML))
            {
                FilterXML = FilterXML.Replace("\\\"", "\"");
                FilterXML = FilterXML.Trim("\"".ToCharArray());
                if (FilterXML == "-1") FilterXML = "";
            }
            else FilterXML = "";

            PACT.COMMON.SessionManager.IsWebApplication = true; PACT.COMMON.SessionManager.IsMobile = true;
            PACT.COMMON.SessionManager.UserID = UserID; PACT.COMMON.SessionManager.UserName = UserName; PACT.COMMON.SessionManager.RoleID = RoleID; PACT.COMMON.SessionManager.LanguageID = LanguageID;
            PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
            string decrPass = PACT.COMMON.Util.DecryptString(pass, UserName);
            SetSessionManager(CompanyIndex, UserName, decrPass);
            PACT.COMMON.SessionManager.AccountingFromMonth = AccMonth;
            PACT.COMMON.SessionManager.RoleID = RoleID;
            try
            {
                PACT.COMMON.SessionManager.GetEmpWhere();
                long lTotalCount = 0;
                int iCompanyIndex = 0;
                string strAcdt = "";
                DataSet dsMasterDetails = objAdministration.GetClientUserDetails(0, UserName, out lTotalCount);
                if (dsMasterDetails.Tables.Count > 1)
                {
                    if (dsMasterDetails.Tables[1].Rows.Count > 0)
                    {
                        for (int i = 0; i < dsMasterDetails.Tables[1].Rows.Count; i++)
                        {
                            iCompanyIndex = Convert.ToInt32(dsMasterDetails.Tables[1].Rows[i]["DBIndex"]);
                            if (PACT.COMMON.SessionManager.CompanyIndex == iCompanyIndex)
                            {
                                strAcdt = Convert.ToDateTime(dsMasterDetails.Tables[1].Rows[i]["AccountingDate"]).ToString("dd/MMM/yyyy");
                                PACT.COMMON.SessionManager.AccountingDate = Convert.ToDateTime(strAcdt);
                                PACT.COMMON.SessionManager.ReportsFromDate = Convert.ToDateTime(strAcdt);
                                break;
                            }
                        }
                    }
                }
                Util.SetPayrollMonth(DateTime.Now.Date);
            }
            catch (Exception)
            { }

            string parameter = "";
            string[] filterValues = FilterXML.Split('~');
            if (filterValues.Length > 1)
            {
                parameter = filterValues[0].ToString();
                if (parameter == "-1") parameter = "";
                if (Convert.ToInt32(filterValues[1].ToString()) > 0)
                    PACT.COMMON.SessionManager.LocationID = Convert.ToInt32(filterValues[1].ToString());
                if (Convert.ToInt32(filterValues[2].ToString()) > 0)
                    PACT.COMMON.SessionManager.DivisionID = Convert.ToInt32(filterValues[2].ToString());
            }
            else parameter = FilterXML.ToString();
            try
            {
                // Keywords are replaced in the order listed, each by its date formatted as
                // dd/MMM/yyyy; an exception stops the remaining replacements.
                if (parameter.Contains("DEFAULT_DATE")) parameter = parameter.Replace("DEFAULT_DATE", GetDateFromKeyWord("DEFAULT_DATE").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("TODAY")) parameter = parameter.Replace("TODAY", GetDateFromKeyWord("TODAY").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("ACCOUNTING_DATE")) parameter = parameter.Replace("ACCOUNTING_DATE", GetDateFromKeyWord("ACCOUNTING_DATE").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("WEEK_START")) parameter = parameter.Replace("WEEK_START", GetDateFromKeyWord("WEEK_START").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("WEEK_END")) parameter = parameter.Replace("WEEK_END", GetDateFromKeyWord("WEEK_END").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("MONTH_START")) parameter = parameter.Replace("MONTH_START", GetDateFromKeyWord("MONTH_START").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("MONTH_END")) parameter = parameter.Replace("MONTH_END", GetDateFromKeyWord("MONTH_END").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("QUARTER_START")) parameter = parameter.Replace("QUARTER_START", GetDateFromKeyWord("QUARTER_START").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("QUARTER_END")) parameter = parameter.Replace("QUARTER_END", GetDateFromKeyWord("QUARTER_END").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("YEAR_START")) parameter = parameter.Replace("YEAR_START", GetDateFromKeyWord("YEAR_START").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("YEAR_END")) parameter = parameter.Replace("YEAR_END", GetDateFromKeyWord("YEAR_END").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("FISCAL_YEAR_START")) parameter = parameter.Replace("FISCAL_YEAR_START", GetDateFromKeyWord("FISCAL_YEAR_START").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("FISCAL_YEAR_END")) parameter = parameter.Replace("FISCAL_YEAR_END", GetDateFromKeyWord("FISCAL_YEAR_END").ToString("dd/MMM/yyyy"));
                if (parameter.Contains("YEAR_END(DEFAULT_DATE)")) parameter = parameter.Replace("YEAR_END(DEFAULT_DATE)", GetDateFromKeyWord("YEAR_END(DEFAULT_DATE)").ToString("dd/MMM/yyyy"));
            }
            catch (Exception)
            { }

            PACT.VIEWMODEL.ReportViewModel viewReport = new PACT.VIEWMODEL.ReportViewModel((long)ReportID, PACT.VIEWMODEL.eReportViewType.MobileReports, null, null, parameter, null);

            // Each column becomes a dictionary of header styling expressed as CSS-style words
            // (bold/normal, italic/normal, underline/none, visible/hidden), plus header text,
            // width and height.
            for (int i = 0; i < viewReport.ReportColumns.Count; i++)
            {
                Dictionary<string, string> columnData1 = new Dictionary<string, string>();
                columnData1.Add("backgroundColor", viewReport.ReportColumns[i].HeaderAppearance.BackColor);
                columnData1.Add("fontfamily", viewReport.ReportColumns[i].HeaderAppearance.FontFamilyName);
                columnData1.Add("FontSize", Convert.ToString(viewReport.ReportColumns[i].HeaderAppearance.FontSize));
                columnData1.Add("color", viewReport.ReportColumns[i].HeaderAppearance.ForeColor);
                columnData1.Add("Bold", viewReport.ReportColumns[i].HeaderAppearance.IsBold ? "bold" : "normal");
                columnData1.Add("Italic", viewReport.ReportColumns[i].HeaderAppearance.IsItalics ? "italic" : "normal");
                columnData1.Add("Underline", viewReport.ReportColumns[i].HeaderAppearance.IsUnderline ? "underline" : "none");
                columnData1.Add("Visible", viewReport.ReportColumns[i].HeaderAppearance.IsVisible ? "visible" : "hidden");
                columnData1.Add("HeaderText", viewReport.ReportColumns[i].HeaderText);
                columnData1.Add("Width", viewReport.ReportColumns[i].width.ToString());
                columnData1.Add("Height", viewReport.ReportColumns[i].HeaderHeight.ToString());
                // DAL is the data alignment: right for float and int columns, and left for dates
                // and every other type, including a null ColumnType.
                if (viewReport.ReportColumns[i].DataAppearance.ColumnType != null
                    && (viewReport.ReportColumns[i].DataAppearance.ColumnType.ToLower() == "float" || viewReport.ReportColumns[i].DataAppearance.ColumnType.ToLower() == "int"))
                {
                    columnData1.Add("DAL", "right");
                }
                else if (viewReport.ReportColumns[i].DataAppearance.ColumnType != null && viewReport.ReportColumns[i].DataAppearance.ColumnType.ToLower() == "date")
                {
                    columnData1.Add("DAL", "left");
                }
                else
                { columnData1.Add("DAL", "left"); }
                // A header text already used by an earlier column gets 1 appended, so Amount,
                // Amount becomes Amount, Amount1. The comparison checks the earlier entries as
                // they were stored, renames included.
                try
                {
                    if (columnHolder.Count > 0)
                    {
                        for (int j = 0; j < columnHolder.Count; j++)
                        {
                            if (columnHolder[j]["HeaderText"] == columnData1["HeaderText"])
                            {
                                columnData1["HeaderText"] = viewReport.ReportColumns[i].HeaderText.ToString() + "1";
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                { }
                columnHolder.Add(columnData1);
            }
            // First entry of the result: the column descriptors.
            TodaysRecords.Add(columnHolder);
            // Color used for a cell whose CellAppearance is null.
            string ForeColor = "#000000";
            // Each row becomes a dictionary keyed by trimmed header text. Each value packs the
            // text, column span and fore color joined by ~, e.g. 12.50~1~#000000.
            for (int j = 0; j < viewReport.Data.Count; j++)
            {                    
                Dictionary<string, string> DataAtPos = new Dictionary<string, string>();
                // Cells are read by column index, so each row is expected to have at least as many
                // cells as there are columns.
                for (int k = 0; k < viewReport.ReportColumns.Count; k++)
                {
                    if(viewReport.Data[j].Cells[k].CellAppearance!=null)
                    {
                        ForeColor = viewReport.Data[j].Cells[k].CellAppearance.ForeColor.ToString();
                    }else
                    {
                        ForeColor = "#000000";
                    }
                        
                    // A second column with the same trimmed header is stored under that header
                    // plus 1, matching the renaming done for the column descriptors.
                    if (!DataAtPos.ContainsKey(viewReport.ReportColumns[k].HeaderText.Trim()))
                        DataAtPos.Add(viewReport.ReportColumns[k].HeaderText.Trim(), viewReport.Data[j].Cells[k].Text + "~" + viewReport.Data[j].Cells[k].ColSpan + "~" + ForeColor);
                    else
                        DataAtPos.Add(viewReport.ReportColumns[k].HeaderText.Trim()+"1", viewReport.Data[j].Cells[k].Text + "~" + viewReport.Data[j].Cells[k].ColSpan + "~" + ForeColor);
                }                    
                DataHolder.Add(DataAtPos);
            }

            // Second entry of the result: the rows, placed after the columns.
            TodaysRecords.Add(DataHolder);

            return Request.CreateResponse(HttpStatusCode.OK, TodaysRecords);
        }

        /// <summary>
        /// Looks up a document by voucher number and returns its first table when the count is
        /// above zero. Otherwise it returns the text ErrorMessage:Invalid Data., still with status
        /// 200.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetDocumentDetailsByVoucherNo(int CompanyIndex, int UserID, int RoleID, int LanguageID, string VoucherNo)
        {
            // Only company, user, role and language go into SessionManager here; no password is
            // decrypted and SetSessionManager is not called.
            PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex; PACT.COMMON.SessionManager.UserID = UserID; PACT.COMMON.SessionManager.RoleID = RoleID; PACT.COMMON.SessionManager.LanguageID = LanguageID;
            // The voucher number is unescaped and unquoted the same way as the report inputs.
            VoucherNo = VoucherNo.Replace("\\\"", "\"");
            VoucherNo = VoucherNo.Trim("\"".ToCharArray());
            long lTotalCount;
            DataSet dsRequestDetails = new PACT.MODEL.ReportLayout().GetDocumentDetailsByVoucherNo(VoucherNo, out lTotalCount);
            if (lTotalCount > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, dsRequestDetails.Tables[0]);
            }

            return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:Invalid Data.");
        }
    }

}
