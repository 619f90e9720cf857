/*
 * Builds the JSON payloads for the portal's analytics dashboard and report views by flattening
 * report, chart and widget view models into lists of string dictionaries. Dashboard and ReportData
 * each take credentials from the query string, strip JSON-style quoting, decrypt the password with
 * the user name and load the static SessionManager before any view model is built. The view models
 * then read their data under that session. Dashboard looks up the screen's dashboard, walks its
 * entries and hands each one to LoadWidget, LoadReports or LoadCharts by type. GetReportIDData
 * returns the stored preference and definition columns for one report.
 */
using PACT.COMMON;
using PACT.DBHandler;
using PACT.VIEWMODEL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using PACT.MODEL;

namespace MelnoTor._0.Controllers
{
    /// <summary>
    /// These APIs are to get the Analytics information displayed in the dashboard for the Portal.
    /// </summary>
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// This return back the Dashboards and the widgets configured in the dashboard.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage Dashboard(int CompanyIndex, string UserName, string pass, int AccMonth, string DrpName, DateTime AccDate, DateTime RptDate, int UserID, int RoleID, int LanguageID)
        {
            // Outer list of the response: one inner list per widget or chart, and two per report.
            // The client reads them in the order the dashboard entries are listed.
            var finallstDB = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> dynamicLst = new List<Dictionary<string, string>>();

            // Setting Username & Password for Converting to Session Object
            UserName = UserName.Replace(@"\" + '"', @"" + '"');
            // The client can send values wrapped in JSON quotes. Escaped quotes are unescaped
            // first, then quotes are trimmed from both ends. For example, \"admin\" becomes
            // "admin" and then admin.
            UserName = UserName.Trim(@"""".ToCharArray());

            pass = pass.Replace(@"\" + '"', @"" + '"');
            pass = pass.Trim(@"""".ToCharArray());

            // DrpName gets the same unquoting because it is matched against ScreenName in the
            // lookup query below.
            DrpName = DrpName.Replace(@"\" + '"', @"" + '"');
            DrpName = DrpName.Trim(@"""".ToCharArray());
            // The user name serves as the decryption input alongside the cipher text, so it must
            // already be unquoted here or the decrypted password will not match.
            string ePass = Util.DecryptString(pass, UserName);
            SetSessionManager(CompanyIndex, UserName, ePass);
            // These assignments come after SetSessionManager, so the values from the request are
            // the ones in effect for the rest of this call.
            SessionManager.UserName = UserName;
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.AccountingDate = AccDate;
            SessionManager.ReportsFromDate = RptDate;
            SessionManager.AccountingFromMonth = AccMonth;
            // Employee filtering and the payroll month are prepared from the session just set. An
            // exception from either call is caught and the dashboard load still goes on.
            try
            {
                SessionManager.GetEmpWhere();
                Util.SetPayrollMonth(DateTime.Now.Date);
            }
            catch (Exception ex)
            { }

            // Single quotes in the screen name are doubled to stay inside the SQL string literal.
            // For example, Sales'Q1 becomes Sales''Q1.
            string Qry = "SELECT * FROM ADM_RibbonView WHERE ScreenName='" + DrpName.Replace("'", "''") + "'";
            DataSet mDS = new PACT.MODEL.ReportLayout().GetDataSet(Qry);
            // If no ribbon row matches the screen name, the empty outer list is returned with
            // status OK.
            if (mDS != null && mDS.Tables.Count > 0 && mDS.Tables[0].Rows.Count > 0)
            {
                // Only the first matching row's FeatureActionID picks the dashboard whose entries
                // are loaded.
                DBViewViewModel dbViewModel = new DBViewViewModel(Convert.ToInt32(mDS.Tables[0].Rows[0]["FeatureActionID"].ToString()));

                // DBList and the rows of ds.Tables[0] are read with the same index i, so row i
                // must describe entry i. A TypeID other than 6, 1 or 2 adds nothing to the
                // response.
                for (int i = 0; i < dbViewModel.DBList.Count; i++)
                {
                    // TypeID 6 is a widget. Its report and widget XML come from the row, and
                    // Refresh runs before LoadWidget reads the widget's header and sub-field
                    // values.
                    if (Convert.ToInt32(dbViewModel.ds.Tables[0].Rows[i]["TypeID"]) == 6)
                    {
                        int ReportID = Convert.ToInt32(dbViewModel.ds.Tables[0].Rows[i]["ReportID"]);
                        string widgetXML = dbViewModel.ds.Tables[0].Rows[i]["WidgetXML"].ToString();
                        var widget = new WidgetViewModel(dbViewModel.DBList[i], ReportID, widgetXML);
                        widget.Refresh();
                        dynamicLst = LoadWidget(dbViewModel.ds.Tables[0].Rows[i]["ReportName"].ToString(), widget);
                        finallstDB.Add(dynamicLst);
                    }

                    // TypeID 1 is a report. It adds two inner lists: first the column header
                    // styles (flag 1), then the data rows (flag 2).
                    if (Convert.ToInt32(dbViewModel.ds.Tables[0].Rows[i]["TypeID"]) == 1)
                    {
                        dynamicLst = LoadReports(dbViewModel.DBList[i].Report, 1);
                        finallstDB.Add(dynamicLst);
                        dynamicLst = LoadReports(dbViewModel.DBList[i].Report, 2);
                        finallstDB.Add(dynamicLst);
                    }

                    // TypeID 2 is a chart. Its name, data table, selected chart type, series
                    // colours and numeric field names are passed to LoadCharts.
                    if (Convert.ToInt32(dbViewModel.ds.Tables[0].Rows[i]["TypeID"]) == 2)
                    {
                        int ReportID = Convert.ToInt32(dbViewModel.ds.Tables[0].Rows[i]["ReportID"]);
                        dynamicLst = LoadCharts(dbViewModel.DBList[i].Chart.ChartName, dbViewModel.DBList[i].Chart.ChartData, dbViewModel.DBList[i].Chart.ChartTypes.SelectedValue, dbViewModel.DBList[i].Chart.NumSeriesColor, dbViewModel.DBList[i].Chart.NumericFields);
                        finallstDB.Add(dynamicLst);
                    }
                }
                // Each inner list starts with a dictionary that names its entry. A widget's first
                // dictionary holds DisplayName, a chart's holds DisplayName and Charts, and a
                // report's header dictionaries each carry DisplayName, so the client can tell them
                // apart.
                return Request.CreateResponse(HttpStatusCode.OK, finallstDB);
            }
            return Request.CreateResponse(HttpStatusCode.OK, finallstDB);
        }

        /// <summary>
        /// This API returns the Charts configured in the dashboard for the portal.
        /// Multiple Charts can be configured for a single dashboard.
        /// </summary>
        private List<Dictionary<string, string>> LoadCharts(string ChartName, System.Data.DataTable dtChart, string ChartType, string[] sSeriesColor, string[] sSeriesName)
        {
            // The result always has at least two dictionaries: a title dictionary first, then one
            // per data row, then one colour dictionary last.
            var finallstDB = new List<Dictionary<string, string>>();
            var dynamicLst = new Dictionary<string, string>();
            dynamicLst.Add("DisplayName", ChartName);
            dynamicLst.Add("Charts", ChartType.ToString());
            finallstDB.Add(dynamicLst);
            // Each data row becomes a dictionary with positional keys Column1 to ColumnN. For
            // example, a row ("Jan", 120) gives {Column1: Jan, Column2: 120}.
            for (int row = 0; row < dtChart.Rows.Count; row++)
            {
                dynamicLst = new Dictionary<string, string>();
                for (int j = 0; j < dtChart.Columns.Count; j++)
                {
                    dynamicLst.Add("Column" + (j + 1).ToString(), dtChart.Rows[row][j].ToString());
                }
                finallstDB.Add(dynamicLst);
            }

            // Colour entries use the format name~colour, keyed Color1, Color2 and so on.
            // sSeriesName is indexed in step with sSeriesColor, so it needs at least as many
            // entries.
            dynamicLst = new Dictionary<string, string>();
            if (sSeriesColor != null)
            {
                for (int i = 0; i < sSeriesColor.Length; i++)
                {
                    dynamicLst.Add("Color" + (i + 1).ToString(), sSeriesName[i].ToString() + "~" + sSeriesColor[i].ToString());
                }
                finallstDB.Add(dynamicLst);
            }
            else
            {
                // With no series colours, one entry with an empty series name and a single default
                // colour is sent, so the client always gets a colour dictionary.
                dynamicLst.Add("Color1", "~#0077B9");
                finallstDB.Add(dynamicLst);
            }
            return finallstDB;
        }

        /// <summary>
        /// This API returns the Widget configured in the dashboard for the portal.
        /// Multiple Widgets can be configured for a single dashboard.
        /// </summary>
        private List<Dictionary<string, string>> LoadWidget(string WidgetName, WidgetViewModel Widget)
        {
            // The first dictionary describes the widget header. Each following dictionary
            // describes one sub-field, in SubFields order.
            Dictionary<string, string> dynamicLst;
            var finallstDB = new List<Dictionary<string, string>>();
            // Every step is wrapped in the try block. If any step throws, the dictionaries added
            // before the exception are returned, which may be none, so a failing widget does not
            // fail the dashboard.
            try
            {
                dynamicLst = new Dictionary<string, string>();
                dynamicLst.Add("DisplayName", WidgetName);
                dynamicLst.Add("Background", Widget.BackgroundColor.ToString());
                dynamicLst.Add("HFontFamily", Widget.Header.FontFamily.ToString());
                dynamicLst.Add("HFontSize", Widget.Header.FontSize.ToString());
                dynamicLst.Add("HForeColor", Widget.Header.ForeColor.ToString());
                dynamicLst.Add("HHeader", Widget.Header.Label.ToString());
                // An empty or null header value is sent as an empty string instead of null.
                dynamicLst.Add("HValue", !string.IsNullOrEmpty(Widget.Header.Value) ? Widget.Header.Value.ToString() : string.Empty);
                dynamicLst.Add("HVisible", Widget.Header.Visible.ToString());
                finallstDB.Add(dynamicLst);

                for (int k = 0; k < Widget.SubFields.Count; k++)
                {
                    dynamicLst = new Dictionary<string, string>();
                    // Empty style values fall back to fixed defaults: Calibri font, size 12,
                    // colour #000000 and centre alignment. Text values fall back to an empty
                    // string. Each sub-field always sends the same 24 keys.
                    dynamicLst.Add("FontFamily", (!string.IsNullOrEmpty(Widget.SubFields[k].FontFamily) ? Widget.SubFields[k].FontFamily.ToString() : "Calibri"));
                    dynamicLst.Add("FontSize", (!string.IsNullOrEmpty(Widget.SubFields[k].FontSize.ToString()) ? Widget.SubFields[k].FontSize.ToString() : "12"));
                    dynamicLst.Add("ForeColor", (!string.IsNullOrEmpty(Widget.SubFields[k].ForeColor) ? Widget.SubFields[k].ForeColor.ToString() : "#000000"));
                    dynamicLst.Add("txtLblText", (!string.IsNullOrEmpty(Widget.SubFields[k].txtLbl.Text) ? Widget.SubFields[k].txtLbl.Text.ToString() : string.Empty));
                    dynamicLst.Add("txtLblAlign", (!string.IsNullOrEmpty(Widget.SubFields[k].txtLbl.Align) ? Widget.SubFields[k].txtLbl.Align.ToString() : "Center"));
                    dynamicLst.Add("txtLblFontFamily", (!string.IsNullOrEmpty(Widget.SubFields[k].txtLbl.FontFamily) ? Widget.SubFields[k].txtLbl.FontFamily.ToString() : "Calibri"));
                    dynamicLst.Add("txtLblFontSize", (!string.IsNullOrEmpty(Convert.ToString(Widget.SubFields[k].txtLbl.FontSize)) ? Widget.SubFields[k].txtLbl.FontSize.ToString() : "12"));
                    dynamicLst.Add("txtLblForeColor", (!string.IsNullOrEmpty(Widget.SubFields[k].txtLbl.ForeColor) ? Widget.SubFields[k].txtLbl.ForeColor.ToString() : "#000000"));
                    dynamicLst.Add("txtSepText", (!string.IsNullOrEmpty(Widget.SubFields[k].txtSep.Text) ? Widget.SubFields[k].txtSep.Text.ToString() : string.Empty));
                    dynamicLst.Add("txtSepAlign", (!string.IsNullOrEmpty(Widget.SubFields[k].txtSep.Align) ? Widget.SubFields[k].txtSep.Align.ToString() : "Center"));
                    dynamicLst.Add("txtSepFontFamily", (!string.IsNullOrEmpty(Widget.SubFields[k].txtSep.FontFamily) ? Widget.SubFields[k].txtSep.FontFamily.ToString() : "Calibri"));
                    dynamicLst.Add("txtSepFontSize", (!string.IsNullOrEmpty(Convert.ToString(Widget.SubFields[k].txtSep.FontSize)) ? Widget.SubFields[k].txtSep.FontSize.ToString() : "12"));
                    dynamicLst.Add("txtSepForeColor", (!string.IsNullOrEmpty(Widget.SubFields[k].txtSep.ForeColor) ? Widget.SubFields[k].txtSep.ForeColor.ToString() : "#000000"));
                    dynamicLst.Add("txtValueText", (!string.IsNullOrEmpty(Widget.SubFields[k].txtValue.Text) ? Widget.SubFields[k].txtValue.Text.ToString() : string.Empty));
                    dynamicLst.Add("txtValueAlign", (!string.IsNullOrEmpty(Widget.SubFields[k].txtValue.Align) ? Widget.SubFields[k].txtValue.Align.ToString() : "Center:"));
                    dynamicLst.Add("txtValueFontFamily", (!string.IsNullOrEmpty(Widget.SubFields[k].txtValue.FontFamily) ? Widget.SubFields[k].txtValue.FontFamily.ToString() : "Calibri"));
                    dynamicLst.Add("txtValueFontSize", (!string.IsNullOrEmpty(Convert.ToString(Widget.SubFields[k].txtValue.FontSize)) ? Widget.SubFields[k].txtValue.FontSize.ToString() : "12"));
                    dynamicLst.Add("txtValueForeColor", (!string.IsNullOrEmpty(Widget.SubFields[k].txtValue.ForeColor) ? Widget.SubFields[k].txtValue.ForeColor.ToString() : "#000000"));
                    dynamicLst.Add("txtPercentText", (!string.IsNullOrEmpty(Widget.SubFields[k].txtPercent.Text) ? Widget.SubFields[k].txtPercent.Text.ToString() : string.Empty));
                    dynamicLst.Add("txtPercentAlign", (!string.IsNullOrEmpty(Widget.SubFields[k].txtPercent.Align) ? Widget.SubFields[k].txtPercent.Align.ToString() : "Center"));
                    dynamicLst.Add("txtPercentFontFamily", (!string.IsNullOrEmpty(Widget.SubFields[k].txtPercent.FontFamily) ? Widget.SubFields[k].txtPercent.FontFamily.ToString() : "Calibri"));
                    dynamicLst.Add("txtPercentFontSize", (!string.IsNullOrEmpty(Convert.ToString(Widget.SubFields[k].txtPercent.FontSize)) ? Widget.SubFields[k].txtPercent.FontSize.ToString() : "12"));
                    dynamicLst.Add("txtPercentForeColor", (!string.IsNullOrEmpty(Widget.SubFields[k].txtPercent.ForeColor) ? Widget.SubFields[k].txtPercent.ForeColor.ToString() : "#000000"));
                    // Visibility is sent as the bool's ToString text, True or False.
                    dynamicLst.Add("subVisible", Widget.SubFields[k].Visible.ToString());
                    finallstDB.Add(dynamicLst);
                }
                return finallstDB;
            }
            catch (Exception ex)
            { return finallstDB; }
        }

        /// <summary>
        /// This API returns the grouped and non-grouped report configured in the dashboard for the portal.
        /// Multiple Reports can be configured for a single dashboard.
        /// </summary>
        private List<Dictionary<string, string>> LoadReports(ReportViewModel objRptVM, int flag)
        {
            var finallstDB = new List<List<Dictionary<string, string>>>();
            var dynamicLst = new List<Dictionary<string, string>>();
            Dictionary<string, string> dynamicDict;
            // The flag picks the output. Flag 1 gives one style dictionary per report column, flag
            // 2 gives one dictionary per data row, and any other value gives an empty list.
            if (flag == 1)
            {
                // Header style flags are turned into CSS-like words, such as bold/normal and
                // visible/hidden, so the client can apply them directly.
                for (int cols = 0; cols < objRptVM.ReportColumns.Count; cols++)
                {
                    dynamicDict = new Dictionary<string, string>();
                    dynamicDict.Add("backgroundColor", objRptVM.ReportColumns[cols].HeaderAppearance.BackColor);
                    dynamicDict.Add("fontfamily", objRptVM.ReportColumns[cols].HeaderAppearance.FontFamilyName);
                    dynamicDict.Add("FontSize", Convert.ToString(objRptVM.ReportColumns[cols].HeaderAppearance.FontSize));
                    dynamicDict.Add("color", objRptVM.ReportColumns[cols].HeaderAppearance.ForeColor);
                    dynamicDict.Add("Bold", objRptVM.ReportColumns[cols].HeaderAppearance.IsBold ? "bold" : "normal");
                    dynamicDict.Add("Italic", objRptVM.ReportColumns[cols].HeaderAppearance.IsItalics ? "italic" : "normal");
                    dynamicDict.Add("Underline", objRptVM.ReportColumns[cols].HeaderAppearance.IsUnderline ? "underline" : "none");
                    dynamicDict.Add("Visible", objRptVM.ReportColumns[cols].HeaderAppearance.IsVisible ? "visible" : "hidden");
                    dynamicDict.Add("HeaderText", objRptVM.ReportColumns[cols].HeaderText);
                    dynamicDict.Add("Width", objRptVM.ReportColumns[cols].width.ToString());
                    dynamicDict.Add("Height", objRptVM.ReportColumns[cols].HeaderHeight.ToString());
                    // DAL is the data alignment. A column type of float (compared without regard
                    // to case) aligns right, and every other type, including date and null, aligns
                    // left.
                    if (objRptVM.ReportColumns[cols].DataAppearance.ColumnType != null && objRptVM.ReportColumns[cols].DataAppearance.ColumnType.ToLower() == "float")
                    {
                        dynamicDict.Add("DAL", "right");
                    }
                    else if (objRptVM.ReportColumns[cols].DataAppearance.ColumnType != null && objRptVM.ReportColumns[cols].DataAppearance.ColumnType.ToLower() == "date")
                    {
                        dynamicDict.Add("DAL", "left");
                    }
                    else
                    {
                        dynamicDict.Add("DAL", "left");
                    }
                    // Each column dictionary repeats the report's DisplayName, so any one of them
                    // can title the report on the client.
                    dynamicDict.Add("DisplayName", objRptVM.DisplayName.ToString());
                    dynamicLst.Add(dynamicDict);
                }
            }
            else if (flag == 2)
            {
                if (objRptVM.Data.Count > 0)
                {
                    for (int row = 0; row < objRptVM.Data.Count; row++)
                    {
                        dynamicDict = new Dictionary<string, string>();
                        for (int col = 0; col < objRptVM.ReportColumns.Count; col++)
                        {
                            // Row keys are the trimmed header texts, and cells are read by column
                            // index, so Cells must line up with ReportColumns. For a repeated
                            // header, "1" is appended: Amount, Amount gives Amount and Amount1. A
                            // third Amount column would repeat Amount1, and Dictionary.Add throws
                            // ArgumentException.
                            if (!dynamicDict.ContainsKey(objRptVM.ReportColumns[col].HeaderText.Trim()))
                            {
                                dynamicDict.Add(objRptVM.ReportColumns[col].HeaderText.Trim(), objRptVM.Data[row].Cells[col].Text);
                            }
                            else
                            {
                                dynamicDict.Add(objRptVM.ReportColumns[col].HeaderText.Trim() + "1", objRptVM.Data[row].Cells[col].Text);
                            }
                        }
                        dynamicLst.Add(dynamicDict);
                    }
                }
                else
                {
                    // When the report has no rows, one {NRD: NRD} marker dictionary is sent in
                    // place of data, so the data list is never empty.
                    dynamicDict = new Dictionary<string, string>();
                    dynamicDict.Add("NRD", "NRD"); // NRD REFERES NO REPORT DATA
                    dynamicLst.Add(dynamicDict);
                }
            }
            // The list of lists declared at the top of this method is not returned. Only the flat
            // list built for the chosen flag is returned.
            return dynamicLst;
        }

        /// <summary>
        /// This API returns the data associated with the grouped and non-grouped report attached in the portal.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ReportData(int ReportID, int CompanyIndex, string UserName, string pass, int AccMonth, int UserID, int RoleID, int LanguageID)
        {
            // The response has exactly two inner lists: the column header styles first, then the
            // data rows.
            var finallstDB = new List<List<Dictionary<string, string>>>();
            var dynamicLst = new List<Dictionary<string, string>>();
            var dynamicDataLst = new List<Dictionary<string, string>>();
            Dictionary<string, string> dynamicDict;

            // Setting Username & Password for Converting to Session Object
            UserName = UserName.Replace(@"\" + '"', @"" + '"');
            // Unquoting works as in Dashboard. DrpName is not part of this call, so only the user
            // name and password are cleaned.
            UserName = UserName.Trim(@"""".ToCharArray());

            pass = pass.Replace(@"\" + '"', @"" + '"');
            pass = pass.Trim(@"""".ToCharArray());
            // Unlike Dashboard, these fields are set before SetSessionManager runs, and only
            // AccountingFromMonth and RoleID are set again after it. RoleID is assigned a second
            // time, so the request's value is the one that stays in effect.
            SessionManager.UserID = UserID;
            SessionManager.UserName = UserName;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.CompanyIndex = CompanyIndex;
            string ePass = Util.DecryptString(pass, UserName);
            SetSessionManager(CompanyIndex, UserName, ePass);
            SessionManager.AccountingFromMonth = AccMonth;
            SessionManager.RoleID = RoleID;
            // A fixed filter definition is applied to every report loaded through this call. It is
            // passed as the last argument of the view model constructor.
            string ApplyAdvFilters = "<Filters><PreDataFetch><StaticFilters></StaticFilters><CCSelected>3</CCSelected><TreeFilters><TreeFilter><CCID>3</CCID><CCName>PRODUCT</CCName><DefaultValues></DefaultValues></TreeFilter></TreeFilters></PreDataFetch></Filters>";
            // The report is built with the Widget view type under the session loaded above.
            ReportViewModel objRptVM = new ReportViewModel(ReportID, eReportViewType.Widget, null, null, ApplyAdvFilters);
            // Header dictionaries here carry only style and header text. They have no Width,
            // Height, DAL or DisplayName, unlike LoadReports flag 1.
            for (int cols = 0; cols < objRptVM.ReportColumns.Count; cols++)
            {
                dynamicDict = new Dictionary<string, string>();
                dynamicDict.Add("backgroundColor", objRptVM.ReportColumns[cols].HeaderAppearance.BackColor);
                dynamicDict.Add("fontfamily", objRptVM.ReportColumns[cols].HeaderAppearance.FontFamilyName);
                dynamicDict.Add("FontSize", Convert.ToString(objRptVM.ReportColumns[cols].HeaderAppearance.FontSize));
                dynamicDict.Add("color", objRptVM.ReportColumns[cols].HeaderAppearance.ForeColor);
                dynamicDict.Add("Bold", objRptVM.ReportColumns[cols].HeaderAppearance.IsBold ? "bold" : "normal");
                dynamicDict.Add("Italic", objRptVM.ReportColumns[cols].HeaderAppearance.IsItalics ? "italic" : "normal");
                dynamicDict.Add("Underline", objRptVM.ReportColumns[cols].HeaderAppearance.IsUnderline ? "underline" : "none");
                dynamicDict.Add("Visible", objRptVM.ReportColumns[cols].HeaderAppearance.IsVisible ? "visible" : "hidden");
                dynamicDict.Add("HeaderText", objRptVM.ReportColumns[cols].HeaderText);
                dynamicLst.Add(dynamicDict);
            }
            finallstDB.Add(dynamicLst);
            // If there are no rows, the second list is empty. No NRD marker is added here, unlike
            // LoadReports.
            for (int row = 0; row < objRptVM.Data.Count; row++)
            {
                dynamicDict = new Dictionary<string, string>();
                for (int col = 0; col < objRptVM.ReportColumns.Count; col++)
                {
                    // The key for each cell is the column's trimmed header text passed through
                    // NextFreeKey, which is given the keys already in this row's dictionary.
                    dynamicDict.Add(NextFreeKey(dynamicDict, objRptVM.ReportColumns[col].HeaderText.Trim()), objRptVM.Data[row].Cells[col].Text);
                }
                dynamicDataLst.Add(dynamicDict);
            }
            finallstDB.Add(dynamicDataLst);
            return Request.CreateResponse(HttpStatusCode.OK, finallstDB);
        }

        /// <summary>
        /// This API returns the default and custom preferences and the definition XML of a report.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetReportIDData(int CompanyIndex, int ReportID, int UserID, int RoleID, int LanguageID)
        {
            try
            {
                DBHandler handler = new DBHandler();
                // Only company, user, role and language are set. No credentials are decrypted and
                // SetSessionManager is not called here.
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;
                ReportViewModel objRptVM = new ReportViewModel(ReportID, eReportViewType.Widget, null, null, "");
                // ISNULL turns missing columns into empty strings, so the client gets strings and
                // not DBNull. ReportID is an int, so only a number can be placed in the query.
                // WITH(NOLOCK) reads without taking shared locks.
                DataSet ds = new ReportLayout().GetDataSet("Select isnull(DefaultPreferences,'') DefaultPreferences,isnull(CustomPreferences,'') CustomPreferences,isnull(ReportDefnXML,'') ReportDefnXML from ADM_DalranoUReports with(nolock) where ReportId=" + ReportID);
                // The first table is returned as is. An unknown ReportID gives an empty table with
                // the three columns.
                return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);

            }
            catch (Exception ex)
            {
                // Errors are still returned with status OK. The client must check for the
                // ErrorMessage: prefix in the body.
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }

        }
    }
}
