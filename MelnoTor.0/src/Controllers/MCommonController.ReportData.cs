/*
 * Web API GET actions that sign a caller in through shared SessionManager state and return report
 * content as plain string dictionaries. Each action first copies its query arguments into
 * SessionManager, decrypts the password with the user name, and calls SetSessionManager. Only
 * after that does it build a ReportViewModel, because the model is created after the session
 * values it may read are in place. GetReportCostCenterFilters returns a name-to-value map of cost
 * centres. GetReportData and GetPayrollReportData both return a two-element list: header style
 * dictionaries first, then one dictionary per data row. NextFreeKey turns a repeated key into one
 * the dictionary does not yet hold.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using PACT.VIEWMODEL;
using PACT.VIEWMODEL.Base;
using PACT.VIEWMODEL.Reports;
using Reports = PACT.VIEWMODEL.Reports;
using System.Security.Cryptography;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// Returns the cost centres a report offers as a filter, keyed by display name. Every
        /// outcome is sent with status 200, so the client tells them apart by body. A dictionary
        /// means success, the plain string "No Filters Found" means none of the three sources had a
        /// list, and a string starting "ErrorMessage:" carries the text of any exception.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetReportCostCenterFilters(int CompanyIndex, int ReportID, int UserID, int RoleID, int LanguageID, string UserName, string pass)
        {
            // Maps trimmed cost-centre name to trimmed id or value. Names are made unique because
            // a Dictionary cannot hold the same key twice.
            Dictionary<string, string> Dictkeys = new Dictionary<string, string>();

            try
            {


                DBHandler objData = new DBHandler();
                // Session fields are set before SetSessionManager and the ReportViewModel
                // constructor run. The model is built after these calls, so it sees this caller's
                // company, user and language.
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;
                SessionManager.UserName = UserName;
                // The password arrives encrypted, and the user name is passed as the second
                // argument to DecryptString.
                string pass1 = (Util.DecryptString(pass, UserName));
                SetSessionManager(CompanyIndex, UserName, pass1);
                // RoleID is assigned again after SetSessionManager, so the caller's role is what
                // the session holds when the view model is built.
                SessionManager.RoleID = RoleID;


                // The view model is built for the filters panel with an empty filter string, so
                // only the report's filter definitions are needed here.
                ReportViewModel viewmodel = new ReportViewModel((long)ReportID, eReportViewType.FiltersPanel, null, null, "", null);

                // The three sources are tried in a fixed order, and only the first non-null one is
                // read. Filter.CostCenters wins over the dialog's CostCenterFilters, which wins
                // over the dialog's CostCenters.
                if (viewmodel.Filter.CostCenters != null)
                {
                    for (int i = 0; i < viewmodel.Filter.CostCenters.Items.Count; i++)
                    {
                        if (!Dictkeys.ContainsKey(viewmodel.Filter.CostCenters.Items[i].Name.Trim()))
                        {
                            Dictkeys.Add(viewmodel.Filter.CostCenters.Items[i].Name.Trim(), viewmodel.Filter.CostCenters.Items[i].Value.Trim());
                        }
                        else
                        {
                            // A repeated name gets "1" appended, and NextFreeKey keeps appending
                            // until the key is free. For example, a third "Sales" after "Sales"
                            // and "Sales1" is stored as "Sales11".
                            Dictkeys.Add(NextFreeKey(Dictkeys, viewmodel.Filter.CostCenters.Items[i].Name.Trim() + "1"), viewmodel.Filter.CostCenters.Items[i].Value.Trim());
                        }
                    }

                }
                else if (viewmodel.oReportDialog.CostCenterFilters != null)
                {
                    for (int i = 0; i < viewmodel.oReportDialog.CostCenterFilters.Count; i++)
                    {
                        if (!Dictkeys.ContainsKey(viewmodel.oReportDialog.CostCenterFilters[i].CostCenter.Trim()))
                        {
                            // For this source the value is the numeric CostCenterID turned into a
                            // string, not a text value.
                            Dictkeys.Add(viewmodel.oReportDialog.CostCenterFilters[i].CostCenter.Trim(), viewmodel.oReportDialog.CostCenterFilters[i].CostCenterID.ToString().Trim());
                        }
                        else
                        {
                            // A repeated name is stored under the name with "1" appended.
                            Dictkeys.Add(viewmodel.oReportDialog.CostCenterFilters[i].CostCenter.Trim() + "1", viewmodel.oReportDialog.CostCenterFilters[i].CostCenterID.ToString().Trim());
                        }
                    }

                }

                else if (viewmodel.oReportDialog.CostCenters != null)
                {
                    for (int i = 0; i < viewmodel.oReportDialog.CostCenters.Items.Count; i++)
                    {
                        if (!Dictkeys.ContainsKey(viewmodel.oReportDialog.CostCenters.Items[i].Name.Trim()))
                        {
                            Dictkeys.Add(viewmodel.oReportDialog.CostCenters.Items[i].Name.Trim(), viewmodel.oReportDialog.CostCenters.Items[i].Value.Trim());
                        }
                        else
                        {
                            Dictkeys.Add(viewmodel.oReportDialog.CostCenters.Items[i].Name.Trim() + "1", viewmodel.oReportDialog.CostCenters.Items[i].Value.Trim());
                        }
                    }
                }
                else
                {
                    // None of the three sources exists, so a text message is returned instead of
                    // an empty dictionary.
                    return Request.CreateResponse(HttpStatusCode.OK, "No Filters Found");
                }
                return Request.CreateResponse(HttpStatusCode.OK, Dictkeys);
            }
            catch (Exception ex)
            {
                // Exceptions are reported in the body with status 200, never as an HTTP error
                // code.
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Runs a report and returns its column headers and rows for display. The filter string may
        /// be supplied by the caller. If it is empty or "-1", the report's own filter template is
        /// used, with date keywords filled in. The response is MainDict: element 0 holds the header
        /// list, and element 1 holds one dictionary per row.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetReportData(int ReportID, int CompanyIndex, string UserName, string pass, int AccMonth, int UserID, int RoleID, int LanguageID, string FilterXML)
        {
            List<List<Dictionary<string, string>>> MainDict = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> HeaderResult = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> DataResult = new List<Dictionary<string, string>>();
            List<KeyValuePair<string, string>> FilterParamResult = new List<KeyValuePair<string, string>>();
            // Arguments may arrive JSON-quoted. Escaped quotes are unescaped first, then the outer
            // quotes are trimmed. For example, "\"jdoe\"" becomes jdoe.
            UserName = UserName.Replace("\\\"", "\"");
            UserName = UserName.Trim('"');
            pass = pass.Replace("\\\"", "\"");
            pass = pass.Trim('"');
            if (!string.IsNullOrEmpty(FilterXML))
            {
                FilterXML = FilterXML.Replace("\\\"", "\"");
                FilterXML = FilterXML.Trim('"');
                // "-1" is the caller's way of asking for no explicit filter. It is treated the
                // same as an empty or missing FilterXML, which sends the flow to the default
                // filter template below.
                if (FilterXML == "-1")
                {
                    FilterXML = "";
                }
            }
            else
            {
                FilterXML = "";
            }

            // The session is flagged as a web and mobile request before the remaining user fields
            // are copied in.
            SessionManager.IsWebApplication = true;
            SessionManager.IsMobile = true;
            SessionManager.UserID = UserID;
            SessionManager.UserName = UserName;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.CompanyIndex = CompanyIndex;
            string pass1 = (Util.DecryptString(pass, UserName));

            SetSessionManager(CompanyIndex, UserName, pass1);
            // AccountingFromMonth comes straight from the AccMonth argument and is set after
            // SetSessionManager.
            SessionManager.AccountingFromMonth = AccMonth;
            SessionManager.RoleID = RoleID;

            // This block fills session dates from the user's database list. Any exception inside
            // it is caught and discarded, so the report still runs with the session values set
            // above.
            try
            {
                SessionManager.GetEmpWhere();
                long CompanyID = 0;
                int NDBIndex = 0;
                string accdate = string.Empty;
                // Table 1 of the returned DataSet is read as the list of databases. Each row has a
                // DBIndex and an AccountingDate.
                DataSet dsDBs = objAdministration.GetClientUserDetails(0, UserName, out CompanyID);


                if (dsDBs.Tables.Count > 1 && dsDBs.Tables[1].Rows.Count > 0)
                {
                    for (int i = 0; i < dsDBs.Tables[1].Rows.Count; i++)
                    {
                        NDBIndex = Convert.ToInt32(dsDBs.Tables[1].Rows[i]["DBIndex"]);

                        // The row whose DBIndex equals the requested company index supplies the
                        // accounting date. The loop stops at the first match.
                        if (SessionManager.CompanyIndex == NDBIndex)
                        {
                            // Formatting the date as day, abbreviated month and year and then
                            // parsing it back drops any time of day. AccountingDate and
                            // ReportsFromDate therefore hold a midnight value.
                            accdate = Convert.ToDateTime(dsDBs.Tables[1].Rows[i]["AccountingDate"]).ToString("dd/MMM/yyyy");
                            SessionManager.AccountingDate = Convert.ToDateTime(accdate);
                            SessionManager.ReportsFromDate= Convert.ToDateTime(accdate);
                            break;
                        }
                    }
                }

                // The payroll month is set from today's date, not from the accounting date just
                // read.
                Util.SetPayrollMonth(DateTime.Now.Date);


            }
            catch (Exception)
            {

            }


           


            string fil = FilterXML.ToString();
            // With no filter given, the report definition is loaded, and FilterXMLTags writes a
            // default filter string into FilterXML through its ref argument.
            if (fil == "")
            {
                DataSet dsReport = GetReport(0, (long)ReportID);
                FilterXMLTags(String.Empty, ref FilterXML, dsReport);
                fil = FilterXML;
                // Order matters here. "YEAR_END(DEFAULT_DATE)" must be replaced before the plain
                // DEFAULT_DATE and YEAR_END steps. Otherwise those steps would each rewrite part
                // of the compound token.
                if (fil.Contains("YEAR_END(DEFAULT_DATE)"))
                {
                    fil = fil.Replace("YEAR_END(DEFAULT_DATE)", GetDateFromKeyWord("YEAR_END(DEFAULT_DATE)").ToString("dd/MMM/yyyy"));
                }

                // Each keyword is replaced by the date GetDateFromKeyWord gives for it. Every
                // replacement uses the same day/abbreviated-month/four-digit-year format.
                if (fil.Contains("DEFAULT_DATE"))
                {

                    fil = fil.Replace("DEFAULT_DATE", GetDateFromKeyWord("DEFAULT_DATE").ToString("dd/MMM/yyyy"));
                }

                if (fil.Contains("TODAY"))
                {
                    fil = fil.Replace("TODAY", GetDateFromKeyWord("TODAY").ToString("dd/MMM/yyyy"));
                }

                if (fil.Contains("ACCOUNTING_DATE"))
                {
                    fil = fil.Replace("ACCOUNTING_DATE", GetDateFromKeyWord("ACCOUNTING_DATE").ToString("dd/MMM/yyyy"));
                }

                if (fil.Contains("WEEK_START"))
                {
                    fil = fil.Replace("WEEK_START", GetDateFromKeyWord("WEEK_START").ToString("dd/MMM/yyyy"));
                }

                if (fil.Contains("WEEK_END"))
                {
                    fil = fil.Replace("WEEK_END", GetDateFromKeyWord("WEEK_END").ToString("dd/MMM/yyyy"));
                }

                if (fil.Contains("MONTH_START"))
                {
                    fil = fil.Replace("MONTH_START", GetDateFromKeyWord("MONTH_START").ToString("dd/MMM/yyyy"));
                }
                if (fil.Contains("MONTH_END"))
                {
                    fil = fil.Replace("MONTH_END", GetDateFromKeyWord("MONTH_END").ToString("dd/MMM/yyyy"));
                }

                if (fil.Contains("QUARTER_START"))
                {
                    fil = fil.Replace("QUARTER_START", GetDateFromKeyWord("QUARTER_START").ToString("dd/MMM/yyyy"));
                }
                if (fil.Contains("QUARTER_END"))
                {
                    fil = fil.Replace("QUARTER_END", GetDateFromKeyWord("QUARTER_END").ToString("dd/MMM/yyyy"));
                }

                // FISCAL_YEAR_START and FISCAL_YEAR_END are handled before YEAR_START and
                // YEAR_END. Each fiscal keyword contains the shorter one, so running the shorter
                // replacement first would leave "FISCAL_" in front of a date.
                if (fil.Contains("FISCAL_YEAR_START"))
                {
                    fil = fil.Replace("FISCAL_YEAR_START", GetDateFromKeyWord("FISCAL_YEAR_START").ToString("dd/MMM/yyyy"));
                }
                if (fil.Contains("FISCAL_YEAR_END"))
                {
                    fil = fil.Replace("FISCAL_YEAR_END", GetDateFromKeyWord("FISCAL_YEAR_END").ToString("dd/MMM/yyyy"));
                }

                if (fil.Contains("YEAR_START"))
                {
                    fil = fil.Replace("YEAR_START", GetDateFromKeyWord("YEAR_START").ToString("dd/MMM/yyyy"));
                }
                if (fil.Contains("YEAR_END"))
                {
                    fil = fil.Replace("YEAR_END", GetDateFromKeyWord("YEAR_END").ToString("dd/MMM/yyyy"));
                }


            }

            // This code is outside the try block, so an exception while building the model or
            // reading its columns and rows leaves the action uncaught.
            ReportViewModel viewmodel = new ReportViewModel((long)ReportID, eReportViewType.FiltersPanel, null, null, fil, null);
            string filename;

            // ExportPDF is called on the model before its columns and data are read. The payroll
            // action below skips this call and otherwise matches this one.
            filename = viewmodel.ExportPDF(false, null, out filename);


            // One style dictionary per report column. Booleans are turned into CSS-like words,
            // such as bold/normal and visible/hidden, so the client can use them directly.
            for (int i = 0; i < viewmodel.ReportColumns.Count; i++)
            {
                Dictionary<string, string> Header = new Dictionary<string, string>();
                Header.Add("backgroundColor", viewmodel.ReportColumns[i].HeaderAppearance.BackColor);
                Header.Add("fontfamily", viewmodel.ReportColumns[i].HeaderAppearance.FontFamilyName);
                Header.Add("FontSize", Convert.ToString(viewmodel.ReportColumns[i].HeaderAppearance.FontSize));
                Header.Add("color", viewmodel.ReportColumns[i].HeaderAppearance.ForeColor);
                Header.Add("Bold", viewmodel.ReportColumns[i].HeaderAppearance.IsBold == true ? "bold" : "normal");
                Header.Add("Italic", viewmodel.ReportColumns[i].HeaderAppearance.IsItalics == true ? "italic" : "normal");
                Header.Add("Underline", viewmodel.ReportColumns[i].HeaderAppearance.IsUnderline == true ? "underline" : "none");
                Header.Add("Visible", viewmodel.ReportColumns[i].HeaderAppearance.IsVisible == true ? "visible" : "hidden");
                Header.Add("HeaderText", viewmodel.ReportColumns[i].HeaderText);
                Header.Add("Width", viewmodel.ReportColumns[i].width.ToString());
                Header.Add("Height", viewmodel.ReportColumns[i].HeaderHeight.ToString());
                // DAL is the data alignment. Columns of type float or int (compared
                // case-insensitively) align right. Every other type, date included, aligns left,
                // and a null type also aligns left.
                if (viewmodel.ReportColumns[i].DataAppearance.ColumnType != null && (viewmodel.ReportColumns[i].DataAppearance.ColumnType.ToLower() == "float" || viewmodel.ReportColumns[i].DataAppearance.ColumnType.ToLower() == "int"))
                {
                    Header.Add("DAL", "right");
                }
                else
                {
                    if (viewmodel.ReportColumns[i].DataAppearance.ColumnType != null && viewmodel.ReportColumns[i].DataAppearance.ColumnType.ToLower() == "date")
                    {
                        Header.Add("DAL", "left");
                    }
                    else
                    {
                        Header.Add("DAL", "left");
                    }
                }
                // If an earlier header has the same text, this one gets "1" appended, and the loop
                // stops at the first match. For example, columns "Total" and "Total" come out as
                // "Total" and "Total1".
                try
                {
                    if (HeaderResult.Count > 0)
                    {
                        for (int j = 0; j < HeaderResult.Count; j++)
                        {
                            if (HeaderResult[j]["HeaderText"] == Header["HeaderText"])
                            {
                                Header["HeaderText"] = viewmodel.ReportColumns[i].HeaderText.ToString() + "1";
                                break;
                            }
                        }
                    }

                }
                catch (Exception ex)
                { }
                // Headers are added in column order, so index i here matches cell index i in each
                // data row.
                HeaderResult.Add(Header);
            }
            MainDict.Add(HeaderResult);

            string fore;

            // Each row becomes a dictionary keyed by trimmed header text. Each value is
            // "text~colspan~colour", for example "250~1~#000000". Cells are indexed by column
            // position, so each row needs at least as many cells as there are report columns.
            for (int i = 0; i < viewmodel.Data.Count; i++)
            {
                Dictionary<string, string> Datas = new Dictionary<string, string>();
                for (int j = 0; j < viewmodel.ReportColumns.Count; j++)
                {
                    // A cell with no appearance gets black text.
                    if (viewmodel.Data[i].Cells[j].CellAppearance != null)
                    {
                        fore = viewmodel.Data[i].Cells[j].CellAppearance.ForeColor.ToString();
                    }
                    else
                    {
                        fore = "#000000";
                    }
                    // A header text repeated within the row is given a free key by NextFreeKey.
                    // This stops the Add call from throwing on a duplicate key.
                    if (!Datas.ContainsKey(viewmodel.ReportColumns[j].HeaderText.Trim()))
                    {
                        Datas.Add(viewmodel.ReportColumns[j].HeaderText.Trim(), viewmodel.Data[i].Cells[j].Text + "~" + viewmodel.Data[i].Cells[j].ColSpan + "~" + fore);
                    }
                    else
                    {
                        Datas.Add(NextFreeKey(Datas, viewmodel.ReportColumns[j].HeaderText.Trim() + "1"), viewmodel.Data[i].Cells[j].Text + "~" + viewmodel.Data[i].Cells[j].ColSpan + "~" + fore);
                    }
                }
                DataResult.Add(Datas);
            }
            MainDict.Add(DataResult);

            // The result always has exactly two entries: headers, then rows.
            return Request.CreateResponse(HttpStatusCode.OK, MainDict);
        }

        /// <summary>
        /// Payroll version of GetReportData. It uses the same argument cleanup, session setup,
        /// keyword substitution and response layout, but it does not call ExportPDF before reading
        /// columns and rows.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPayrollReportData(int ReportID, int CompanyIndex, string UserName, string pass, int AccMonth, int UserID, int RoleID, int LanguageID, string FilterXML)
        {
            List<List<Dictionary<string, string>>> MainDict = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> HeaderResult = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> DataResult = new List<Dictionary<string, string>>();
            List<KeyValuePair<string, string>> FilterParamResult = new List<KeyValuePair<string, string>>();
            // Escaped quotes are unescaped and outer quotes trimmed, as for report data.
            UserName = UserName.Replace("\\\"", "\"");
            UserName = UserName.Trim('"');
            pass = pass.Replace("\\\"", "\"");
            pass = pass.Trim('"');
            if (!string.IsNullOrEmpty(FilterXML))
            {
                FilterXML = FilterXML.Replace("\\\"", "\"");
                FilterXML = FilterXML.Trim('"');
                // "-1" and an empty filter both lead to the report's default filter template.
                if(FilterXML=="-1")
                {
                    FilterXML = "";
                }
            }
            else
            {
                FilterXML = "";
            }


            SessionManager.IsWebApplication = true;
            SessionManager.IsMobile = true;
            SessionManager.UserID = UserID;
            SessionManager.UserName = UserName;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.CompanyIndex = CompanyIndex;
           // The password is decrypted with the user name before SetSessionManager runs. RoleID is
           // set again afterwards.
           string pass1= (Util.DecryptString(pass, UserName));


            SetSessionManager(CompanyIndex, UserName, pass1);
            SessionManager.AccountingFromMonth = AccMonth;
            SessionManager.RoleID = RoleID;


            #region Fill AccountingToDate Of Database
            // Failures while reading the accounting date are swallowed, and the session keeps
            // whatever values were already set.
            try
            {
                SessionManager.GetEmpWhere();
                long CompanyID = 0;
                int NDBIndex = 0;
                string accdate = string.Empty;
                DataSet dsDBs = objAdministration.GetClientUserDetails(0, UserName, out CompanyID);


                if (dsDBs.Tables.Count > 1 && dsDBs.Tables[1].Rows.Count > 0)
                {
                    for (int i = 0; i < dsDBs.Tables[1].Rows.Count; i++)
                    {
                        NDBIndex = Convert.ToInt32(dsDBs.Tables[1].Rows[i]["DBIndex"]);

                        if (SessionManager.CompanyIndex == NDBIndex)
                        {
                            // The date is round-tripped through the text format so that any time
                            // of day is dropped.
                            accdate= Convert.ToDateTime(dsDBs.Tables[1].Rows[i]["AccountingDate"]).ToString("dd/MMM/yyyy");
                            SessionManager.AccountingDate = Convert.ToDateTime(accdate);
                            SessionManager.ReportsFromDate = Convert.ToDateTime(accdate);
                            break;
                        }
                    }
                }

                // The payroll month is taken from the current date.
                Util.SetPayrollMonth(DateTime.Now.Date);
            }

            catch (Exception)
            {
                
            }
            #endregion
            string fil = FilterXML.ToString();
            if (fil == "")
            {
                // FilterXMLTags fills FilterXML through its ref argument from the loaded report
                // definition.
                DataSet dsReport = GetReport(0, (long)ReportID);
                FilterXMLTags(String.Empty, ref FilterXML, dsReport);
                fil = FilterXML;
                #region Filter Replace
                // The compound keyword is replaced first, before its parts DEFAULT_DATE and
                // YEAR_END are replaced separately.
                if (fil.Contains("YEAR_END(DEFAULT_DATE)"))
                {
                    fil = fil.Replace("YEAR_END(DEFAULT_DATE)", GetDateFromKeyWord("YEAR_END(DEFAULT_DATE)").ToString("dd/MMM/yyyy"));
                }

                if (fil.Contains("DEFAULT_DATE"))
                {

                    fil = fil.Replace("DEFAULT_DATE", GetDateFromKeyWord("DEFAULT_DATE").ToString("dd/MMM/yyyy"));
                }

                if (fil.Contains("TODAY"))
                {
                    fil = fil.Replace("TODAY", GetDateFromKeyWord("TODAY").ToString("dd/MMM/yyyy"));
                }

                if (fil.Contains("ACCOUNTING_DATE"))
                {
                    fil = fil.Replace("ACCOUNTING_DATE", GetDateFromKeyWord("ACCOUNTING_DATE").ToString("dd/MMM/yyyy"));
                }

                if (fil.Contains("WEEK_START"))
                {
                    fil = fil.Replace("WEEK_START", GetDateFromKeyWord("WEEK_START").ToString("dd/MMM/yyyy"));
                }

                if (fil.Contains("WEEK_END"))
                {
                    fil = fil.Replace("WEEK_END", GetDateFromKeyWord("WEEK_END").ToString("dd/MMM/yyyy"));
                }

                if (fil.Contains("MONTH_START"))
                {
                    fil = fil.Replace("MONTH_START", GetDateFromKeyWord("MONTH_START").ToString("dd/MMM/yyyy"));
                }
                if (fil.Contains("MONTH_END"))
                {
                    fil = fil.Replace("MONTH_END", GetDateFromKeyWord("MONTH_END").ToString("dd/MMM/yyyy"));
                }

                if (fil.Contains("QUARTER_START"))
                {
                    fil = fil.Replace("QUARTER_START", GetDateFromKeyWord("QUARTER_START").ToString("dd/MMM/yyyy"));
                }
                if (fil.Contains("QUARTER_END"))
                {
                    fil = fil.Replace("QUARTER_END", GetDateFromKeyWord("QUARTER_END").ToString("dd/MMM/yyyy"));
                }

                // The fiscal keywords must be replaced before YEAR_START and YEAR_END, which are
                // substrings of them.
                if (fil.Contains("FISCAL_YEAR_START"))
                {
                    fil = fil.Replace("FISCAL_YEAR_START", GetDateFromKeyWord("FISCAL_YEAR_START").ToString("dd/MMM/yyyy"));
                }
                if (fil.Contains("FISCAL_YEAR_END"))
                {
                    fil = fil.Replace("FISCAL_YEAR_END", GetDateFromKeyWord("FISCAL_YEAR_END").ToString("dd/MMM/yyyy"));
                }

                if (fil.Contains("YEAR_START"))
                {
                    fil = fil.Replace("YEAR_START", GetDateFromKeyWord("YEAR_START").ToString("dd/MMM/yyyy"));
                }
                if (fil.Contains("YEAR_END"))
                {
                    fil = fil.Replace("YEAR_END", GetDateFromKeyWord("YEAR_END").ToString("dd/MMM/yyyy"));
                }
                #endregion

            }

            // The model is built with the resolved filter string and read straight away, with no
            // export step.
            ReportViewModel viewmodel = new ReportViewModel((long)ReportID, eReportViewType.FiltersPanel, null, null, fil, null);

            for (int i = 0; i < viewmodel.ReportColumns.Count; i++)
            {
                Dictionary<string, string> Header = new Dictionary<string, string>();
                Header.Add("backgroundColor", viewmodel.ReportColumns[i].HeaderAppearance.BackColor);
                Header.Add("fontfamily", viewmodel.ReportColumns[i].HeaderAppearance.FontFamilyName);
                Header.Add("FontSize", Convert.ToString(viewmodel.ReportColumns[i].HeaderAppearance.FontSize));
                Header.Add("color", viewmodel.ReportColumns[i].HeaderAppearance.ForeColor);
                Header.Add("Bold", viewmodel.ReportColumns[i].HeaderAppearance.IsBold == true ? "bold" : "normal");
                Header.Add("Italic", viewmodel.ReportColumns[i].HeaderAppearance.IsItalics == true ? "italic" : "normal");
                Header.Add("Underline", viewmodel.ReportColumns[i].HeaderAppearance.IsUnderline == true ? "underline" : "none");
                Header.Add("Visible", viewmodel.ReportColumns[i].HeaderAppearance.IsVisible == true ? "visible" : "hidden");
                Header.Add("HeaderText", viewmodel.ReportColumns[i].HeaderText);
                Header.Add("Width", viewmodel.ReportColumns[i].width.ToString());
                Header.Add("Height", viewmodel.ReportColumns[i].HeaderHeight.ToString());
                // Numeric columns (float, int) align right, and all others align left.
                if (viewmodel.ReportColumns[i].DataAppearance.ColumnType != null && (viewmodel.ReportColumns[i].DataAppearance.ColumnType.ToLower() == "float" || viewmodel.ReportColumns[i].DataAppearance.ColumnType.ToLower() == "int"))
                {
                    Header.Add("DAL", "right");
                }
                else
                {
                    if (viewmodel.ReportColumns[i].DataAppearance.ColumnType != null && viewmodel.ReportColumns[i].DataAppearance.ColumnType.ToLower() == "date")
                    {
                        Header.Add("DAL", "left");
                    }
                    else
                    {
                        Header.Add("DAL", "left");
                    }
                }
                // A repeated header text gets a single "1" suffix from its first match.
                try
                {
                    if (HeaderResult.Count > 0)
                    {
                        for (int j = 0; j < HeaderResult.Count; j++)
                        {
                            if (HeaderResult[j]["HeaderText"] == Header["HeaderText"])
                            {
                                Header["HeaderText"] = viewmodel.ReportColumns[i].HeaderText.ToString() + "1";
                                break;
                            }
                        }
                    }

                }
                catch (Exception ex)
                { }
                HeaderResult.Add(Header);
            }
            MainDict.Add(HeaderResult);

            string fore;

            // Row values use the same "text~colspan~colour" layout, with black as the default
            // colour.
            for (int i = 0; i < viewmodel.Data.Count; i++)
            {
                Dictionary<string, string> Datas = new Dictionary<string, string>();
                for (int j = 0; j < viewmodel.ReportColumns.Count; j++)
                {
                    if (viewmodel.Data[i].Cells[j].CellAppearance != null)
                    {
                        fore = viewmodel.Data[i].Cells[j].CellAppearance.ForeColor.ToString();
                    }
                    else
                    {
                        fore = "#000000";
                    }
                    if (!Datas.ContainsKey(viewmodel.ReportColumns[j].HeaderText.Trim()))
                    {
                        Datas.Add(viewmodel.ReportColumns[j].HeaderText.Trim(), viewmodel.Data[i].Cells[j].Text + "~" + viewmodel.Data[i].Cells[j].ColSpan + "~" + fore);
                    }
                    else
                    {
                        // A repeated key is resolved by NextFreeKey so that Add never hits an
                        // existing key.
                        Datas.Add(NextFreeKey(Datas, viewmodel.ReportColumns[j].HeaderText.Trim() + "1"), viewmodel.Data[i].Cells[j].Text + "~" + viewmodel.Data[i].Cells[j].ColSpan + "~" + fore);
                    }
                }
                DataResult.Add(Datas);
            }
            MainDict.Add(DataResult);

            return Request.CreateResponse(HttpStatusCode.OK, MainDict);
        }

        /// <summary>
        /// Appends "1" until the key is unused and returns that key. For example, with "Qty" and
        /// "Qty1" present, a call with "Qty1" returns "Qty11". A key that is already free is
        /// returned unchanged. The dictionary is only read here; the caller adds the entry.
        /// </summary>
        private static string NextFreeKey(Dictionary<string, string> dict, string key)
        {
            while (dict.ContainsKey(key))
            {
                key += "1";
            }
            return key;
        }
    }
}
