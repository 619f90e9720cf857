/*
 * Exposes HTTP GET endpoints that build document-number prefixes, look up currency rates and
 * currency lists, and read bill-wise account data and document links. Every endpoint first copies
 * its company, user and language arguments into SessionManager, then calls DBHandler,
 * Administration or GetDataSet and returns a DataTable, a dictionary or text. The two prefix
 * builders walk the default rows of a document definition and join code, name and date segments
 * with their delimiters. They then append "~" and the next running number, and the fiscal-year
 * helpers supply the start year for the "YY-YY" segment. Failures are returned as status 200 with
 * text starting "ErrorMessage:", so callers must inspect the body rather than the status code.
 */
using PACT.COMMON;
using PACT.DBHandler;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using PACT.MODEL;



namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        #region Document Auto Generate

        /// <summary>
        /// Builds a prefix for the document type CostCenterID, with date segments taken from the
        /// server clock. The result is "prefix~number": for example, Code length 3 with delimiter
        /// "/" and EmpCode "E1001" gives "E10/"; an "MM" row with delimiter "-" in March adds
        /// "03-"; a CurrentCodeNumber of 17 then yields "E10/03-~17".
        /// </summary>
        [HttpGet]
        public HttpResponseMessage FillEssDocumentPrefix(int CompanyIndex, int CostCenterID, string UserName, int UserID, int RoleID, int LanguageID, int EmpID, string EmpCode, string EmpName)

        {
            var dtSet = new DataSet();
            string Prefix = "";
            try
            {
                DBHandler objDBHandler = new DBHandler();
                // The session values are set before any DBHandler call in this request.
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;
                // GetDocumentDefinition takes positional parameters, so the order here matters:
                // cost center, three empty document/prefix slots, user name, user ID, role and
                // language.
                var alParms = new ArrayList();
                alParms.Add(CostCenterID);
                alParms.Add(""); //InvDocID
                alParms.Add(""); //AccDocID
                alParms.Add(""); //DocPrefixValue
                alParms.Add(UserName);
                alParms.Add(UserID);
                alParms.Add(RoleID);
                alParms.Add(LanguageID);
                dtSet = objDBHandler.GetDocumentDefinition(CompanyIndex, alParms);

                DataTable dt = new DataTable();
                // Segment rows come from the ninth table of the definition result set.
                if (dtSet != null && dtSet.Tables.Count > 0 && dtSet.Tables[8].Rows.Count > 0)
                {

                    DataView view1 = new DataView();
                    view1 = dtSet.Tables[8].AsDataView();
                    // Only rows flagged as default are used, in the order the view returns them,
                    // and each row adds one segment to Prefix.
                    view1.RowFilter = "Isdefault = True";

                    if (view1.Count > 0)
                    {
                        dt = view1.ToTable();
                    }
                    if (dt.Rows.Count > 0)
                    {
                        // value is declared outside the loop, so a Code or Name row whose CCID is
                        // 50000 or below reuses the text set by an earlier row, or the empty
                        // string if there was none.
                        string value = "";
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // sysColumnName picks the segment kind: "Code" uses EmpCode, "Name"
                            // uses EmpName, and a blank value makes Length hold a date format
                            // token instead of a number.
                            if (dt.Rows[i]["sysColumnName"].ToString() == "Code")
                            {

                                // Only a CCID above 50000 loads the employee code into value.
                                if (Convert.ToInt32(dt.Rows[i]["CCID"].ToString()) > 50000)
                                {
                                    value = EmpCode;

                                }
                                // A Length of -1 keeps the whole value: -1 fails the first test
                                // and reaches the second branch. Otherwise a value shorter than
                                // Length is kept whole, and a longer or equal one is cut to Length
                                // characters; "E1001" with Length 3 becomes "E10".
                                if (value.Length < Convert.ToInt32(dt.Rows[i]["Length"]))
                                {
                                    Prefix = Prefix + value + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else if (Convert.ToInt32(dt.Rows[i]["Length"]) == -1)
                                {
                                    Prefix = Prefix + value + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else
                                {
                                    Prefix = Prefix + value.Substring(0, Convert.ToInt32(dt.Rows[i]["Length"])) + dt.Rows[i]["Delimiter"].ToString();
                                }
                            }
                            else if (dt.Rows[i]["sysColumnName"].ToString() == "Name")
                            {
                                // Same rule as the Code branch, but it loads the employee name.
                                if (Convert.ToInt32(dt.Rows[i]["CCID"].ToString()) > 50000)
                                {
                                    value = EmpName;

                                }
                                // This branch joins both keep-whole cases into one test; the
                                // result matches the Code branch.
                                if (Convert.ToInt32(dt.Rows[i]["Length"]) == -1 || value.Length < Convert.ToInt32(dt.Rows[i]["Length"]))
                                {
                                    Prefix = Prefix + value + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else
                                {
                                    Prefix = Prefix + value.Substring(0, Convert.ToInt32(dt.Rows[i]["Length"])) + dt.Rows[i]["Delimiter"].ToString();
                                }

                            }
                            else if (dt.Rows[i]["sysColumnName"].ToString() == "")
                            {
                                // Each token appends the current date's part: MM gives the
                                // two-digit month, MMM the month abbreviation in the current
                                // culture, DD the day, YY the two-digit year and YYYY the
                                // four-digit year. Any other token adds nothing, not even the
                                // delimiter.
                                DateTime dtDate;
                                if (dt.Rows[i]["Length"].ToString() == "MM")
                                {
                                    dtDate = DateTime.Now; dtDate = Convert.ToDateTime(dtDate.Date);
                                    Prefix = Prefix + Convert.ToDateTime(dtDate).ToString("MM") + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else if (dt.Rows[i]["Length"].ToString() == "MMM")
                                {
                                    dtDate = DateTime.Now; dtDate = Convert.ToDateTime(dtDate.Date);
                                    Prefix = Prefix + Convert.ToDateTime(dtDate).ToString("MMM") + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else if (dt.Rows[i]["Length"].ToString() == "DD")
                                {
                                    dtDate = DateTime.Now; dtDate = Convert.ToDateTime(dtDate.Date);
                                    Prefix = Prefix + Convert.ToDateTime(dtDate).ToString("dd") + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else if (dt.Rows[i]["Length"].ToString() == "YY")
                                {
                                    dtDate = DateTime.Now; dtDate = Convert.ToDateTime(dtDate.Date);
                                    Prefix = Prefix + Convert.ToDateTime(dtDate).ToString("yy") + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else if (dt.Rows[i]["Length"].ToString() == "YYYY")
                                {
                                    dtDate = DateTime.Now; dtDate = Convert.ToDateTime(dtDate.Date);
                                    Prefix = Prefix + Convert.ToDateTime(dtDate).ToString("yyyy") + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else if (dt.Rows[i]["Length"].ToString() == "YY-YY")
                                {
                                    // The fiscal year start comes from the user's company settings
                                    // rather than from today's calendar year.
                                    var dYear = GetFiscalYearDate(UserName);
                                    var year = Convert.ToDateTime(dYear).ToString("dd/MMM/yyyy");
                                    dtDate = Convert.ToDateTime(year);
                                    // The start year and the following year are printed as two
                                    // digits each, so a start in year 2023 gives "23-24". If no
                                    // company row matched, the default DateTime of year 1 gives
                                    // "01-02".
                                    Prefix = Prefix + Convert.ToDateTime(dtDate).ToString("yy") + "-" + Convert.ToDateTime(dtDate).AddYears(1).ToString("yy") + dt.Rows[i]["Delimiter"].ToString();
                                }


                            }
                        }

                    }


                }
                // The prefix is logged before the running number is added.
                Logger.DebugLog("DocPrefix", ":: PrefixValue: " + Prefix, "");

                // A failure here is absorbed, so the response still carries the bare prefix
                // without the "~" part.
                try
                {
                    objDBHandler = new DBHandler();
                    alParms = new ArrayList();
                    alParms.Add(CostCenterID);
                    alParms.Add(Prefix);
                    alParms.Add(UserID);
                    alParms.Add(LanguageID);
                    // The running number is looked up for this cost center and the exact prefix
                    // text just built, so different prefixes can have separate counters.
                    dtSet = objDBHandler.GetCurrentCodeNumber(CompanyIndex, alParms);
                    if (dtSet != null && dtSet.Tables.Count > 0 && dtSet.Tables[0].Rows.Count > 0)
                    {
                        // When the stored number is blank, numbering starts at 1.
                        if (!string.IsNullOrEmpty(dtSet.Tables[0].Rows[0]["CurrentCodeNumber"].ToString()))
                        {
                            Prefix = Prefix + "~" + dtSet.Tables[0].Rows[0]["CurrentCodeNumber"].ToString();
                        }
                        else
                        {
                            Prefix = Prefix + "~" + "1";
                        }


                    }
                    Logger.DebugLog("DocPrefixwithDocNo", ":: PrefixValue: " + Prefix, "");
                }
                catch (Exception)
                {
                }




                // The body is plain text; callers split it on "~" to get the prefix and the
                // number.
                return Request.CreateResponse(HttpStatusCode.OK, Prefix);
            }
            catch (Exception ex)
            {
                // Errors still return status 200; the text marker is the only error signal.
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }
        /// <summary>
        /// Returns the first day of the accounting year that contains today, for the company
        /// matching the CompanyIndex app setting. For example, with from-month 4 and today in
        /// February of year N, 1 April of N is later than today, so 1 April of N-1 is returned.
        /// With no matching row, the default DateTime is returned.
        /// </summary>
        public DateTime GetFiscalYearDate(string UNM)
        {
            Administration _Administration = new Administration();
            long Remaning = 0;
            var FiscalYear = new DateTime();
            // The second table of the client user details holds one row per company database the
            // user can reach.
            DataSet dtClientUser = _Administration.GetClientUserDetails(0, UNM, out Remaning);
            // A result that contains an ErrorMessage column is treated as a failure, and the
            // default date is kept.
            if (dtClientUser.Tables.Count > 0 && dtClientUser.Tables[1].Rows.Count > 0 && !dtClientUser.Tables[1].Columns.Contains("ErrorMessage"))
            {
                for (int i = 0; i < dtClientUser.Tables[1].Rows.Count; i++)
                {
                    // The match uses the configured CompanyIndex, not any index passed by the
                    // caller, and only the first matching row is used.
                    if (Convert.ToInt32(dtClientUser.Tables[1].Rows[i]["DBIndex"].ToString()) == Convert.ToInt32(ConfigurationManager.AppSettings["CompanyIndex"].ToString()))
                    {
                        // AccountingFromMonth must be 1–12, or the DateTime constructor throws.
                        var objFroma = new DateTime(DateTime.Now.Year, Convert.ToInt32(dtClientUser.Tables[1].Rows[i]["AccountingFromMonth"].ToString()), 1);

                        // A start later than today belongs to the next accounting year, so it is
                        // moved back one year; a start equal to today is kept.
                        if (Convert.ToDateTime(objFroma) > Convert.ToDateTime(DateTime.Today))
                        {
                            objFroma = objFroma.Date.AddYears(-1);
                        }

                        FiscalYear = objFroma;
                        Logger.DebugLog("FiscalYear", ":: FiscalYear: " + Convert.ToDateTime(FiscalYear).ToString("dd/MMM/yyyy"), "");
                        break;
                    }

                }
            }
            return FiscalYear;
        }
        /// <summary>
        /// Same as FillEssDocumentPrefix, except that every date segment and the fiscal year come
        /// from sDate instead of the current clock. This lets a prefix be rebuilt for a document
        /// date chosen by the user.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage FillEssSelectedDataDocPrefix(int CompanyIndex, int CostCenterID, DateTime sDate, string UserName, int UserID, int RoleID, int LanguageID, int EmpID, string EmpCode, string EmpName)

        {
            var dtSet = new DataSet();
            string Prefix = "";
            try
            {
                DBHandler objDBHandler = new DBHandler();
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;
                var alParms = new ArrayList();
                alParms.Add(CostCenterID);
                alParms.Add(""); //InvDocID
                alParms.Add(""); //AccDocID
                alParms.Add(""); //DocPrefixValue
                alParms.Add(UserName);
                alParms.Add(UserID);
                alParms.Add(RoleID);
                alParms.Add(LanguageID);
                // The parameter order is the same as in FillEssDocumentPrefix, and the ninth table
                // again supplies the segment rows.
                dtSet = objDBHandler.GetDocumentDefinition(CompanyIndex, alParms);

                DataTable dt = new DataTable();
                if (dtSet != null && dtSet.Tables.Count > 0 && dtSet.Tables[8].Rows.Count > 0)
                {

                    DataView view1 = new DataView();
                    view1 = dtSet.Tables[8].AsDataView();
                    view1.RowFilter = "Isdefault = True";

                    if (view1.Count > 0)
                    {
                        dt = view1.ToTable();
                    }
                    if (dt.Rows.Count > 0)
                    {
                        string value = "";
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            if (dt.Rows[i]["sysColumnName"].ToString() == "Code")
                            {

                                // value again carries over between rows when CCID is 50000 or
                                // below.
                                if (Convert.ToInt32(dt.Rows[i]["CCID"].ToString()) > 50000)
                                {
                                    value = EmpCode;

                                }
                                if (value.Length < Convert.ToInt32(dt.Rows[i]["Length"]))
                                {
                                    Prefix = Prefix + value + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else if (Convert.ToInt32(dt.Rows[i]["Length"]) == -1)
                                {
                                    Prefix = Prefix + value + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else
                                {
                                    Prefix = Prefix + value.Substring(0, Convert.ToInt32(dt.Rows[i]["Length"])) + dt.Rows[i]["Delimiter"].ToString();
                                }
                            }
                            else if (dt.Rows[i]["sysColumnName"].ToString() == "Name")
                            {
                                if (Convert.ToInt32(dt.Rows[i]["CCID"].ToString()) > 50000)
                                {
                                    value = EmpName;

                                }
                                if (Convert.ToInt32(dt.Rows[i]["Length"]) == -1 || value.Length < Convert.ToInt32(dt.Rows[i]["Length"]))
                                {
                                    Prefix = Prefix + value + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else
                                {
                                    Prefix = Prefix + value.Substring(0, Convert.ToInt32(dt.Rows[i]["Length"])) + dt.Rows[i]["Delimiter"].ToString();
                                }

                            }
                            else if (dt.Rows[i]["sysColumnName"].ToString() == "")
                            {
                                DateTime dtDate;
                                if (dt.Rows[i]["Length"].ToString() == "MM")
                                {
                                    // Only the date part of sDate is used, so any time component
                                    // does not affect the segment.
                                    dtDate = Convert.ToDateTime(sDate.Date);
                                    Prefix = Prefix + Convert.ToDateTime(dtDate).ToString("MM") + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else if (dt.Rows[i]["Length"].ToString() == "MMM")
                                {
                                    dtDate = Convert.ToDateTime(sDate.Date);
                                    Prefix = Prefix + Convert.ToDateTime(dtDate).ToString("MMM") + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else if (dt.Rows[i]["Length"].ToString() == "DD")
                                {
                                    dtDate = Convert.ToDateTime(sDate.Date);
                                    Prefix = Prefix + Convert.ToDateTime(dtDate).ToString("dd") + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else if (dt.Rows[i]["Length"].ToString() == "YY")
                                {
                                    dtDate = Convert.ToDateTime(sDate.Date);
                                    Prefix = Prefix + Convert.ToDateTime(dtDate).ToString("yy") + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else if (dt.Rows[i]["Length"].ToString() == "YYYY")
                                {
                                    dtDate = Convert.ToDateTime(sDate.Date);
                                    Prefix = Prefix + Convert.ToDateTime(dtDate).ToString("yyyy") + dt.Rows[i]["Delimiter"].ToString();
                                }
                                else if (dt.Rows[i]["Length"].ToString() == "YY-YY")
                                {
                                    // The fiscal year is resolved against sDate, so a date before
                                    // the from-month falls into the previous accounting year.
                                    var dYear = GetFiscalYearDate1(UserName, sDate);
                                    var year = Convert.ToDateTime(dYear).ToString("dd/MMM/yyyy");
                                    dtDate = Convert.ToDateTime(year);
                                    Prefix = Prefix + Convert.ToDateTime(dtDate).ToString("yy") + "-" + Convert.ToDateTime(dtDate).AddYears(1).ToString("yy") + dt.Rows[i]["Delimiter"].ToString();
                                }


                            }
                        }

                    }


                }
                Logger.DebugLog("DocPrefix", ":: PrefixValue: " + Prefix, "");

                // As in the other builder, a failed number lookup leaves the prefix without "~"
                // and a number.
                try
                {
                    objDBHandler = new DBHandler();
                    alParms = new ArrayList();
                    alParms.Add(CostCenterID);
                    alParms.Add(Prefix);
                    alParms.Add(UserID);
                    alParms.Add(LanguageID);
                    dtSet = objDBHandler.GetCurrentCodeNumber(CompanyIndex, alParms);
                    if (dtSet != null && dtSet.Tables.Count > 0 && dtSet.Tables[0].Rows.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(dtSet.Tables[0].Rows[0]["CurrentCodeNumber"].ToString()))
                        {
                            Prefix = Prefix + "~" + dtSet.Tables[0].Rows[0]["CurrentCodeNumber"].ToString();
                        }
                        else
                        {
                            Prefix = Prefix + "~" + "1";
                        }


                    }
                    Logger.DebugLog("DocPrefixwithDocNo", ":: PrefixValue: " + Prefix, "");
                }
                catch (Exception)
                {
                }




                // Same "prefix~number" text contract as FillEssDocumentPrefix.
                return Request.CreateResponse(HttpStatusCode.OK, Prefix);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }
        /// <summary>
        /// Same as GetFiscalYearDate, but stdate replaces today. For example, from-month 4 with
        /// stdate in month 7 of year N returns 1 April of N, while stdate in month 3 returns 1
        /// April of N-1.
        /// </summary>
        public DateTime GetFiscalYearDate1(string UNM, DateTime stdate)
        {
            Administration _Administration = new Administration();
            long Remaning = 0;
            var FiscalYear = new DateTime();
            DataSet dtClientUser = _Administration.GetClientUserDetails(0, UNM, out Remaning);
            if (dtClientUser.Tables.Count > 0 && dtClientUser.Tables[1].Rows.Count > 0 && !dtClientUser.Tables[1].Columns.Contains("ErrorMessage"))
            {
                for (int i = 0; i < dtClientUser.Tables[1].Rows.Count; i++)
                {
                    if (Convert.ToInt32(dtClientUser.Tables[1].Rows[i]["DBIndex"].ToString()) == Convert.ToInt32(ConfigurationManager.AppSettings["CompanyIndex"].ToString()))
                    {
                        // The candidate start uses stdate's year with the configured from-month,
                        // on day 1.
                        var objFroma = new DateTime(stdate.Year, Convert.ToInt32(dtClientUser.Tables[1].Rows[i]["AccountingFromMonth"].ToString()), 1);

                        // The comparison uses stdate's date only, so a stdate on the first day of
                        // the from-month keeps the same year.
                        if (Convert.ToDateTime(objFroma) > Convert.ToDateTime(stdate.Date))
                        {
                            objFroma = objFroma.Date.AddYears(-1);
                        }

                        FiscalYear = objFroma;
                        Logger.DebugLog("FiscalYear", ":: FiscalYear: " + Convert.ToDateTime(FiscalYear).ToString("dd/MMM/yyyy"), "");
                        break;
                    }

                }
            }
            return FiscalYear;
        }

        /// <summary>
        /// Returns the raw numbering row for a cost center and prefix, so the next number can be
        /// fetched without rebuilding the prefix.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocPrefixDocumentNo(int CompanyIndex, int CostCenterID, string Prefix, int UserID, int LanguageID)

        {
            var alParms = new ArrayList();
            var dsPrefixDetails = new DataSet();

            try
            {
                DBHandler objDBHandler = new DBHandler();
                // Cost center IDs -1001 and -1002 are both mapped to 40089, and only in this case
                // are the session values set here.
                if (CostCenterID == -1001 || CostCenterID == -1002)
                {
                    CostCenterID = 40089;
                    SessionManager.CompanyIndex = CompanyIndex;
                    SessionManager.UserID = UserID;
                    SessionManager.LanguageID = LanguageID;
                    alParms.Add(CostCenterID);
                }
                else
                {
                    alParms.Add(CostCenterID);
                }
                // "-1" stands for no prefix and is sent as an empty string; any other text is
                // passed unchanged.
                if (Prefix.ToString() == "-1")
                {
                    alParms.Add("");
                }
                else
                {
                    alParms.Add(Prefix);
                }
                alParms.Add(UserID);
                alParms.Add(LanguageID);

                dsPrefixDetails = objDBHandler.GetCurrentCodeNumber(CompanyIndex, alParms);

                // The first table of GetCurrentCodeNumber is returned as is, including a
                // CurrentCodeNumber column that may be blank.
                return Request.CreateResponse(HttpStatusCode.OK, dsPrefixDetails.Tables[0]);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("DocPrefixDocNo", "DocPrefixDocNo", ex.Message);
                // The error is logged and also returned as text with status 200.
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }
        #endregion

        #region Currency Data
        /// <summary>
        /// Returns "currency name  -   rate" for the currency and date, or an empty string when
        /// CurrId is not positive or no rate is found.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCurrencyExchangeRate(int CompanyIndex, int CurrId, DateTime dt, long NodeID, int LanguageID)
        {
            DataSet dsCurrency = null;
            try
            {
                double currencyExchange = 1;
                string strQuery
                    , templateName = string.Empty;

                // Session values are set only when a currency is requested; the user ID is fixed
                // at 1 for this lookup.
                if (CurrId > 0)
                {
                    SessionManager.CompanyIndex = CompanyIndex;
                    SessionManager.UserID = 1;
                    SessionManager.LanguageID = LanguageID;

                    #region Get Currency Exchange
                    var objDBHandler = new DBHandler();
                    ArrayList alParams = new ArrayList();
                    alParams.Add(CurrId);
                    // The rate lookup receives the date as day-month-abbreviation-year text, then
                    // the node and language.
                    alParams.Add(dt.ToString("dd-MMM-yyyy"));
                    alParams.Add(NodeID);
                    alParams.Add(LanguageID);

                    // Only the first row of the first table is read for the Rate column.
                    var dsExchange = objDBHandler.GetCurrencyExchange(CompanyIndex, alParams);
                    if (dsExchange != null && dsExchange.Tables.Count > 0 && dsExchange.Tables[0].Rows.Count > 0)
                    {
                        // A blank rate leaves templateName empty, so the caller gets an empty
                        // string instead of the default rate of 1.
                        if (dsExchange.Tables[0].Rows[0]["Rate"].ToString() != "")
                        {
                            currencyExchange = Convert.ToDouble(dsExchange.Tables[0].Rows[0]["Rate"].ToString());

                            strQuery = "select Name from COM_Currency where CurrencyID=" + CurrId + "" ?? string.Empty;
                            var compDs = GetDataSet(strQuery);
                            if (compDs != null && compDs.Tables.Count > 0)
                            {
                                // The currency name and the rate are joined with a fixed
                                // separator; for example, a rate of 3.67 prints with the double's
                                // default ToString formatting.
                                templateName = Convert.ToString(compDs.Tables[0].Rows[0]["Name"].ToString()) + "  -   " + currencyExchange;
                            }
                        }
                    }
                    #endregion
                }
                // The response is always text, never a number, so callers must parse the rate out
                // of the string.
                return Request.CreateResponse(HttpStatusCode.OK, templateName.ToString());
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }
        /// <summary>
        /// Returns every row of the currency table for the given company, with the session user
        /// fixed at 1.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCurrencies(int CompanyIndex)
        {
            DataSet dsCurrency = null;
            try
            {
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = 1;
                // The query selects all columns, so the table passed back matches the database
                // table's columns.
                string strQuery = "select * from COM_Currency";
                var compDs = GetDataSet(strQuery);
                if (compDs != null && compDs.Tables.Count > 0)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, compDs.Tables[0]);
                }
                // When the query yields no tables, the action returns null instead of a response
                // built from Request.
                return null;
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }

        }
        #endregion

        /// <summary>
        /// Passes the account, user and language to IsAccountBillWise and returns its first table.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage IsBillWiseAccount(int CompanyIndex, int AccountID, int UserID, int LanguageID)
        {
            try
            {
                DBHandler objDBHandler = new DBHandler();
                SessionManager.CompanyIndex = CompanyIndex;
                ArrayList alParams = new ArrayList();
                alParams.Add(AccountID);
                alParams.Add(UserID);
                alParams.Add(LanguageID);
                // The company index is read back from SessionManager just after being set, so it
                // equals the CompanyIndex argument.
                DataSet ds = objDBHandler.IsAccountBillWise(SessionManager.CompanyIndex, alParams);
                return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
            }
            catch (Exception ex)
            {

                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }
        /// <summary>
        /// Fetches bill-wise details for an account and returns one table chosen by Flag: 1 returns
        /// table 0, 2 returns table 2, 3 returns table 3, and any other value returns null. The
        /// stored call is always made first, whatever the Flag.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBillWiseDetails(int CompanyIndex, int CostCenterID, bool IsInventory, int DocID, int AccountID, string Accxml, bool IsCredit, string VoucherNo, int DocSeqNo, string dr, int UserID, int LanguageID, bool GetAmt, int Flag)
        {
            try
            {
                Logger.DebugLog("GetBillWiseDetails", "GetBillWiseDetails", "start");
                Logger.DebugLog("GetBillWiseDetails", "GetBillWiseDetails", AccountID.ToString());
                long CostCenterId = 0;
                DateTime date = DateTime.Now.Date;
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
                SessionManager.LanguageID = LanguageID;
                // CostCenterId is set only when the UseasCrossDimension preference is "true" (in
                // any case) and CrossDimension parses as a long; TryParse has already stored the
                // value before the assignment below.
                if (SessionManager.Preferences.ContainsKey("UseasCrossDimension") && SessionManager.Preferences["UseasCrossDimension"].ToLower() == "true" && SessionManager.Preferences.ContainsKey("CrossDimension") && SessionManager.Preferences["CrossDimension"].ToString() != "" && long.TryParse(SessionManager.Preferences["CrossDimension"].ToString(), out CostCenterId))
                {
                    CostCenterId = Convert.ToInt64(SessionManager.Preferences["CrossDimension"].ToString());
                }
                ArrayList alParams = new ArrayList();
                alParams.Add(AccountID);
                // "-1" marks an empty account XML and is sent as an empty string.
                if (Accxml.ToString() == "-1")
                {
                    alParams.Add("");
                }
                else
                {
                    alParams.Add(Accxml);
                }
                alParams.Add(IsCredit);
                // "-1" also marks an empty voucher number.
                if (VoucherNo.ToString() == "-1")
                {
                    alParams.Add("");
                }
                else
                {
                    alParams.Add(VoucherNo);
                }
                alParams.Add(DocSeqNo);
                alParams.Add("");
                alParams.Add("");
                alParams.Add("");
                // GetBillWiseDetails takes positional parameters. After the three fixed empty
                // slots, it receives today's date as day/month-abbreviation/year text, then cost
                // center, inventory flag, another empty slot, the amount flag, user and language.
                alParams.Add(date.ToString("dd/MMM/yyyy"));
                alParams.Add(CostCenterID);
                alParams.Add(IsInventory);
                alParams.Add(string.Empty);
                alParams.Add(GetAmt);
                alParams.Add(SessionManager.UserID);
                alParams.Add(SessionManager.LanguageID);

                DBHandler objDBHandler = new DBHandler();
                DataSet ds = objDBHandler.GetBillWiseDetails(SessionManager.CompanyIndex, alParams);
                Logger.DebugLog("GetBillWiseDetails", "GetBillWiseDetails", "end");
                // Table 1 of the result set is never returned by any Flag value.
                if (Flag == 1)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
                }
                else if (Flag == 2)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[2]);
                }
                else if (Flag == 3)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[3]);
                }
                else
                    return null;

            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns the first row of the bill-wise cost-center details as a column-name-to-text
        /// dictionary, or an empty dictionary when there are no rows. There is no try/catch, so a
        /// failure surfaces as an unhandled exception rather than the "ErrorMessage:" text.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBillwiseCCDetails(int CompanyIndex, int UserID, long AccountID, string VoucherNo, int ccid)
        {
            Logger.InfoLog("VoucherGenerator:: Inside IsBillWiseAccount");
            DBHandler objDBHandler = new DBHandler();
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            ArrayList alParams = new ArrayList();
            alParams.Add(AccountID);
            alParams.Add(VoucherNo);
            alParams.Add(ccid);
            alParams.Add(SessionManager.UserID);
            alParams.Add(1);
            // The last parameter is always 1 and the user comes from SessionManager, which was
            // just set from UserID.
            DataSet ds = objDBHandler.GetBillwiseCCDetails(SessionManager.CompanyIndex, alParams);
            Logger.InfoLog("VoucherGenerator:: Exiting IsBillWiseAccount");
            Dictionary<string, string> _dict = new Dictionary<string, string>();
            // Only row 0 is read, even if the query returns more rows.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                for (int iCol = 0; iCol < dt.Columns.Count; iCol++)
                {
                    // Column names in a DataTable are unique, so Add does not meet a duplicate
                    // key; DBNull values become empty strings through ToString.
                    _dict.Add(dt.Columns[iCol].ColumnName, dt.Rows[0][dt.Columns[iCol].ColumnName].ToString());
                }
            }

            // The dictionary is serialized as a JSON object whose keys are the column names.
            return Request.CreateResponse(HttpStatusCode.OK, _dict);
        }

        /// <summary>
        /// Checks for document link definitions whose base is CostCenterID. Flag 0 returns "True"
        /// when links exist, Flag 1 returns the link rows, and any other Flag, or no rows, returns
        /// "False".
        /// </summary>
        [HttpGet]
        public HttpResponseMessage IsLinkExist(int CompanyIndex, int CostCenterID, int Flag)
        {
            try
            {
                SessionManager.CompanyIndex = CompanyIndex;
                var objDBHandler = new DBHandler();
                string value = "False";
                // Each link row carries the linked cost center, its document name (empty when the
                // left join finds no document type), column mappings, defaults and view ID.
                string strQuery = "SELECT C.IsQtyExecuted,C.AutoSelect,C.DocumentLinkDefID,C.[CostCenterColIDBase],C.[CostCenterIDLinked],C.[CostCenterColIDLinked],C.[IsDefault],C.[LinkedVouchers] ,isnull(A.DocumentName,'') DocumentName ,C.ViewID            " +
		                   "                FROM  [COM_DocumentLinkDef] C WITH(NOLOCK) " +
		                   "                left join ADM_DocumentTypes A WITH(NOLOCK) on C.[CostCenterIDLinked]=A.CostCenterID  " +
		                   "                        WHERE C.[CostCenterIDBase]=" + CostCenterID + "" ?? string.Empty;
                var compDs = GetDataSet(strQuery);
                if (compDs != null && compDs.Tables[0].Rows.Count > 0)
                {
                    // Flag picks the shape of the response, text or table, only when at least one
                    // link row exists.
                    if (Flag==0)
                    {
                        value = "True";
                        return Request.CreateResponse(HttpStatusCode.OK, value.ToString());
                    }
                    else if (Flag == 1)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, compDs.Tables[0]);
                    }

                }

                // Reached when there are no link rows or the Flag is other than 0 or 1; both cases
                // answer "False".
                return Request.CreateResponse(HttpStatusCode.OK, value.ToString());
            }
            catch (Exception ex)
            {
                // As in the other endpoints, errors come back as status 200 text with the
                // "ErrorMessage:" marker.
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }
    }
}
