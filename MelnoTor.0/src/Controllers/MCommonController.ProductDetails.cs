/*
 * Exposes Web API endpoints that fetch product, price, tax, unit-price and batch data from the
 * database and return it as JSON. Each endpoint reads a flat JSON object of string values, either
 * from the Rarray field of the POST body or from the Referencearray query value. It copies the
 * company, user, role and language IDs into SessionManager. It then builds an ArrayList of
 * parameters whose order is positional for the DBHandler method it calls. Every table in the
 * returned DataSet is turned into a list of row dictionaries with text values. The two OL
 * endpoints repeat the database call for each account and product pair and tag each result with
 * its ProductID.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using PACT.COMMON;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// Returns one entry per account and product pair whose DataSet has tables. Accounts are
        /// the outer loop and products the inner one, so accid "5,7" with ProductID "10,11" calls
        /// the database in the order (5,10), (5,11), (7,10), (7,11). Each entry holds the tables in
        /// DataSet order, then a final one-row list naming the product. Any exception is logged and
        /// swallowed, and the response is still 200 with whatever pairs were collected before the
        /// failure.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetOLProductTypeDetails([FromBody] GetProductTyDetails Referencearray)
        {
            // This initial list is never returned; it is replaced for every pair inside the loop.
            List<List<Dictionary<string, string>>> result = new List<List<Dictionary<string, string>>>();
            // Holds one element per processed pair; this is what is serialized into the response.
            List<List<List<Dictionary<string, string>>>> mainresult = new List<List<List<Dictionary<string, string>>>>();
            try
            {
                // Rarray carries the raw JSON text, and it is logged before parsing. Reading a
                // required key that is absent throws KeyNotFoundException, which ends processing
                // through the catch below.
                string jsonbodyexpamp = Referencearray.Rarray;
                Logger.DebugLog("GPTDOL", "GPTDOL", jsonbodyexpamp);

                // Values stay as text here and are converted one by one with Convert.* as each
                // parameter is added.
                Dictionary<string, string> jsonValue =
                                         JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonbodyexpamp);
                // The session values must be set first, because UserID, RoleID and LanguageID are
                // read back from SessionManager when the parameter list is built, and CompanyIndex
                // selects the company for the database call.
                SessionManager.IsWebApplication = true;
                SessionManager.CompanyIndex = Convert.ToInt32(jsonValue["CompanyID"]);
                SessionManager.UserID = Convert.ToInt32(jsonValue["UserID"]);
                SessionManager.RoleID = Convert.ToInt32(jsonValue["RoleID"]);
                SessionManager.LanguageID = Convert.ToInt32(jsonValue["LangID"]);

                ArrayList prmproducts = null;

                // If none of the three account keys is present, accids stays empty, no database
                // call is made, and an empty list is returned.
                string accids = "";
                string productids = "";


                // The three checks run in sequence and each overwrites the last, so accid beats
                // DDebitAccount, which beats DCreditAccount; with DCreditAccount "3" and accid
                // "9", the value used is "9".
                if (jsonValue.ContainsKey("DCreditAccount"))
                {
                    accids = jsonValue["DCreditAccount"];
                }
                if (jsonValue.ContainsKey("DDebitAccount"))
                {
                    accids = jsonValue["DDebitAccount"];
                }
                if (jsonValue.ContainsKey("accid"))
                {
                    accids = jsonValue["accid"];
                }

                // ProductID is required even when no account is given, and it may hold several
                // comma-separated IDs.
                productids = jsonValue["ProductID"];
                if (accids.ToString() != "")
                {
                    // The pieces are not checked for blanks, so "5,,7" makes Convert.ToInt32("")
                    // throw a FormatException; pairs built for 5 are still returned, but 7 is
                    // never processed.
                    string[] strarr = accids.Split(',');
                    string[] productarr = productids.Split(',');

                    for (int i = 0; i < strarr.Length; i++)
                    {
                        Logger.DebugLog("GPTDOL", "GPTDOL", strarr[i].ToString());
                        // Negative account IDs are skipped without error, so "-1,4" only processes
                        // account 4.
                        if (Convert.ToInt32(strarr[i]) >= 0)
                        {
                            for (int j = 0; j < productarr.Length; j++)
                            {
                                // A fresh result per pair keeps each mainresult element
                                // independent of the others.
                                result = new List<List<Dictionary<string, string>>>();
                                // There are 27 entries, and their order is the parameter order
                                // DBHandler expects: product, stock code, UOM, cc, cost centre,
                                // due date, account, quantity, then flags, IDs and the profile.
                                prmproducts = new ArrayList();
                                prmproducts.Add(productarr[j]);
                                // StockCode must exist as a key; a null or empty value is sent as
                                // string.Empty.
                                prmproducts.Add((!string.IsNullOrEmpty(jsonValue["StockCode"])) ? jsonValue["StockCode"] : string.Empty);
                                // In this endpoint every product in the list shares the single
                                // UOMID from the request.
                                prmproducts.Add(Convert.ToInt64(jsonValue["UOMID"]));
                                prmproducts.Add(jsonValue["cc"]);
                                prmproducts.Add(Convert.ToInt32(jsonValue["CostCenterID"]));
                                // The date is re-emitted as text. Both the month abbreviation and
                                // the "/" separator in this custom format come from the current
                                // culture.
                                prmproducts.Add(Convert.ToDateTime(jsonValue["DueDate"]).ToString("dd/MMM/yyyy"));
                                // The account ID for the current outer iteration, already known to
                                // be zero or more.
                                prmproducts.Add(Convert.ToInt32(strarr[i]));
                                prmproducts.Add(Convert.ToDouble(jsonValue["Qty"]));
                                // Convert.ToBoolean on a string accepts only "true" or "false" in
                                // any letter case (null gives false), so a value such as "1"
                                // throws a FormatException and stops the loop.
                                prmproducts.Add(Convert.ToBoolean(jsonValue["AvgrateExists"]));
                                // DetailsID is passed as raw text, without conversion.
                                prmproducts.Add(jsonValue["DetailsID"]);
                                // These values are read back from SessionManager, where they were
                                // set from the same request.
                                prmproducts.Add(SessionManager.UserID);
                                prmproducts.Add(SessionManager.RoleID);
                                prmproducts.Add(SessionManager.LanguageID);
                                prmproducts.Add(Convert.ToBoolean(jsonValue["PW_LandingCost"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["PW_LastRate"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["LastLandingRate"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["LastPurchaseRate"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["QOH"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["BalQty"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["HOLDQTY"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["CommittedQty"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["RESERVEQTY"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["TotalReserve"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["LPRStockNonStock"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["IsTestCase"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["Islink"]));
                                prmproducts.Add(Convert.ToString(jsonValue["DefaultProfileID"]));

                                // A new handler is created for every pair.
                                PACT.DBHandler.DBHandler dbhandler = new PACT.DBHandler.DBHandler();
                                DataSet ds = dbhandler.GetProductTypeDetails(SessionManager.CompanyIndex, prmproducts);
                                // A null or table-less DataSet means the pair is skipped entirely,
                                // including its ProductID marker, so entries cannot be matched to
                                // pairs by position.
                                if (ds != null && ds.Tables.Count > 0)
                                {
                                    // Every table gives one inner list, and an empty table gives
                                    // an empty list, so table positions stay aligned with the
                                    // DataSet.
                                    for (int y = 0; y < ds.Tables.Count; y++)
                                    {
                                        List<Dictionary<string, string>> prodareas = new List<Dictionary<string, string>>();
                                        if (ds.Tables[y] != null && ds.Tables[y].Rows.Count > 0)
                                        {
                                            for (int j1 = 0; j1 < ds.Tables[y].Rows.Count; j1++)
                                            {
                                                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                                                for (int l = 0; l < ds.Tables[y].Columns.Count; l++)
                                                {
                                                    // Values are stringified with ToString, so DBNull
                                                    // becomes an empty string. Two columns with the same
                                                    // name would make Dictionary.Add throw.
                                                    dictionary.Add(ds.Tables[y].Columns[l].ColumnName, ds.Tables[y].Rows[j1][ds.Tables[y].Columns[l].ColumnName].ToString());
                                                }
                                                prodareas.Add(dictionary);
                                            }
                                        }


                                        result.Add(prodareas);
                                    }
                                    // The marker is appended after the tables, so a DataSet of
                                    // three tables yields four lists, the last being
                                    // [{"ProductID": "10"}]. The account ID is not included in it.
                                    Dictionary<string, string> dictlast = new Dictionary<string, string>();
                                    dictlast.Add("ProductID", productarr[j].ToString());
                                    List<Dictionary<string, string>> prodlast = new List<Dictionary<string, string>>();
                                    prodlast.Add(dictlast);
                                    result.Add(prodlast);
                                    mainresult.Add(result);
                                }
                            }
                        }
                    }
                }


                Logger.DebugLog("GPTDOL", "GPTDOL", "end");

            }
            catch (Exception ex)
            {
                // The message and stack trace are logged, and execution falls through to return
                // 200 with the partial mainresult.
                Logger.DebugLog("GPTDOLEX", "GPTDOLEX", ex.Message + ex.StackTrace);
            }
            return Request.CreateResponse(HttpStatusCode.OK, mainresult);
        }
        /// <summary>
        /// Works like GetOLProductTypeDetails, except that each ProductID entry has the form
        /// productId~uomId, for example "10~2,11~3", and the UOM comes from that entry instead of
        /// the UOMID key. An entry without a "~" throws IndexOutOfRangeException at the second
        /// split; the exception is caught and logged, and the pairs already gathered are returned.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetOLUOMProductTypeDetails([FromBody] GetProductTyDetails Referencearray)
        {
            List<List<Dictionary<string, string>>> result = new List<List<Dictionary<string, string>>>();
            List<List<List<Dictionary<string, string>>>> mainresult = new List<List<List<Dictionary<string, string>>>>();
            try
            {
                string jsonbodyexpamp = Referencearray.Rarray;
                Logger.DebugLog("GPTDOLUOM", "GPTDOLUOM", jsonbodyexpamp);

                Dictionary<string, string> jsonValue =
                                         JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonbodyexpamp);
                SessionManager.IsWebApplication = true;
                SessionManager.CompanyIndex = Convert.ToInt32(jsonValue["CompanyID"]);
                SessionManager.UserID = Convert.ToInt32(jsonValue["UserID"]);
                SessionManager.RoleID = Convert.ToInt32(jsonValue["RoleID"]);
                SessionManager.LanguageID = Convert.ToInt32(jsonValue["LangID"]);

                ArrayList prmproducts = null;

                string accids = "";
                string productids = "";


                if (jsonValue.ContainsKey("DCreditAccount"))
                {
                    accids = jsonValue["DCreditAccount"];
                }
                if (jsonValue.ContainsKey("DDebitAccount"))
                {
                    accids = jsonValue["DDebitAccount"];
                }
                if (jsonValue.ContainsKey("accid"))
                {
                    accids = jsonValue["accid"];
                }

                productids = jsonValue["ProductID"];
                if (accids.ToString() != "")
                {
                    // The account parsing and precedence are the same as in the method above:
                    // pieces must be integers, and negative IDs are skipped.
                    string[] strarr = accids.Split(',');
                    string[] productarr = productids.Split(',');

                    for (int i = 0; i < strarr.Length; i++)
                    {
                        Logger.DebugLog("GPTDOLUOM", "GPTDOLUOM", strarr[i].ToString());
                        if (Convert.ToInt32(strarr[i]) >= 0)
                        {
                            for (int j = 0; j < productarr.Length; j++)
                            {
                                result = new List<List<Dictionary<string, string>>>();

                                prmproducts = new ArrayList();
                                // Part 0 of the product entry is the product ID, sent as text.
                                prmproducts.Add(productarr[j].Split('~')[0].ToString());
                                prmproducts.Add((!string.IsNullOrEmpty(jsonValue["StockCode"])) ? jsonValue["StockCode"] : string.Empty);
                                // Part 1 is the UOM ID, sent as a string where the other endpoints
                                // send an Int64.
                                prmproducts.Add(productarr[j].Split('~')[1].ToString());
                                prmproducts.Add(jsonValue["cc"]);
                                prmproducts.Add(Convert.ToInt32(jsonValue["CostCenterID"]));
                                prmproducts.Add(Convert.ToDateTime(jsonValue["DueDate"]).ToString("dd/MMM/yyyy"));
                                prmproducts.Add(Convert.ToInt32(strarr[i]));
                                prmproducts.Add(Convert.ToDouble(jsonValue["Qty"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["AvgrateExists"]));
                                prmproducts.Add(jsonValue["DetailsID"]);
                                prmproducts.Add(SessionManager.UserID);
                                prmproducts.Add(SessionManager.RoleID);
                                prmproducts.Add(SessionManager.LanguageID);
                                prmproducts.Add(Convert.ToBoolean(jsonValue["PW_LandingCost"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["PW_LastRate"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["LastLandingRate"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["LastPurchaseRate"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["QOH"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["BalQty"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["HOLDQTY"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["CommittedQty"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["RESERVEQTY"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["TotalReserve"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["LPRStockNonStock"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["IsTestCase"]));
                                prmproducts.Add(Convert.ToBoolean(jsonValue["Islink"]));
                                prmproducts.Add(Convert.ToString(jsonValue["DefaultProfileID"]));

                                PACT.DBHandler.DBHandler dbhandler = new PACT.DBHandler.DBHandler();
                                DataSet ds = dbhandler.GetProductTypeDetails(SessionManager.CompanyIndex, prmproducts);
                                if (ds != null && ds.Tables.Count > 0)
                                {
                                    for (int y = 0; y < ds.Tables.Count; y++)
                                    {
                                        List<Dictionary<string, string>> prodareas = new List<Dictionary<string, string>>();
                                        if (ds.Tables[y] != null && ds.Tables[y].Rows.Count > 0)
                                        {
                                            for (int j1 = 0; j1 < ds.Tables[y].Rows.Count; j1++)
                                            {
                                                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                                                for (int l = 0; l < ds.Tables[y].Columns.Count; l++)
                                                {
                                                    dictionary.Add(ds.Tables[y].Columns[l].ColumnName, ds.Tables[y].Rows[j1][ds.Tables[y].Columns[l].ColumnName].ToString());
                                                }
                                                prodareas.Add(dictionary);
                                            }
                                        }


                                        result.Add(prodareas);
                                    }
                                    Dictionary<string, string> dictlast = new Dictionary<string, string>();
                                    // The marker keeps the whole "productId~uomId" entry, such as
                                    // "10~2", not just the product part.
                                    dictlast.Add("ProductID", productarr[j].ToString());
                                    List<Dictionary<string, string>> prodlast = new List<Dictionary<string, string>>();
                                    prodlast.Add(dictlast);
                                    result.Add(prodlast);
                                    mainresult.Add(result);
                                }
                            }

                        }
                    }
                }
                Logger.DebugLog("GPTDOLUOM", "GPTDOLUOM", "end");

            }
            catch (Exception ex)
            {
                // The message and stack trace are logged, and the partial mainresult is returned
                // with 200.
                Logger.DebugLog("GPTDOLUJOMEX", "GPTDOLUJOMEX", ex.Message + ex.StackTrace);
            }
            return Request.CreateResponse(HttpStatusCode.OK, mainresult);
        }

        /// <summary>
        /// Makes a single database call for one product and one account, returning the DataSet
        /// tables as lists of row dictionaries with no ProductID marker. There is no try/catch
        /// here, so a missing key or a bad conversion propagates out of the action instead of
        /// producing an empty 200 response.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetProductTypeDetails([FromBody] GetProductTyDetails Referencearray)
        {
            List<List<Dictionary<string, string>>> result = new List<List<Dictionary<string, string>>>();

            string jsonbodyexpamp = Referencearray.Rarray;
            Logger.DebugLog("GPTD", "GPTD", jsonbodyexpamp);

            Dictionary<string, string> jsonValue =
                                     JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonbodyexpamp);
            // This "end" entry is written right after parsing, before the database call runs.
            Logger.DebugLog("GPTD", "GPTD", "end");

            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = Convert.ToInt32(jsonValue["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(jsonValue["UserID"]);
            SessionManager.RoleID = Convert.ToInt32(jsonValue["RoleID"]);
            SessionManager.LanguageID = Convert.ToInt32(jsonValue["LangID"]);

            // Unlike the OL endpoints, this list adds LocQOH and DivQOH after LPRStockNonStock,
            // giving 29 positional entries.
            ArrayList prmproducts = new ArrayList();
            // The ProductID key is still required; only an empty or null value becomes "0".
            prmproducts.Add((!string.IsNullOrEmpty(jsonValue["ProductID"])) ? jsonValue["ProductID"] : "0");
            prmproducts.Add((!string.IsNullOrEmpty(jsonValue["StockCode"])) ? jsonValue["StockCode"] : string.Empty);
            prmproducts.Add(Convert.ToInt64(jsonValue["UOMID"]));
            prmproducts.Add(jsonValue["cc"]);
            prmproducts.Add(Convert.ToInt32(jsonValue["CostCenterID"]));
            prmproducts.Add(Convert.ToDateTime(jsonValue["DueDate"]).ToString("dd/MMM/yyyy"));

            // Account precedence matches the OL endpoints (accid, then DDebitAccount, then
            // DCreditAccount), but here it uses else-if. accid is boxed as Int32 while the others
            // are Int64, and with no key, 0L is sent. A comma-separated value fails to parse.
            if (jsonValue.ContainsKey("accid"))
            {
                prmproducts.Add(Convert.ToInt32(jsonValue["accid"]));
            }
            else if (jsonValue.ContainsKey("DDebitAccount"))
            {
                prmproducts.Add(Convert.ToInt64(jsonValue["DDebitAccount"]));
            }
            else if (jsonValue.ContainsKey("DCreditAccount"))
            {
                prmproducts.Add(Convert.ToInt64(jsonValue["DCreditAccount"]));
            }
            else
            {
                prmproducts.Add(0L);
            }
            // From here on, the order matches the OL list up to LPRStockNonStock.
            prmproducts.Add(Convert.ToDouble(jsonValue["Qty"]));
            prmproducts.Add(Convert.ToBoolean(jsonValue["AvgrateExists"]));
            prmproducts.Add(jsonValue["DetailsID"]);
            prmproducts.Add(SessionManager.UserID);
            prmproducts.Add(SessionManager.RoleID);
            prmproducts.Add(SessionManager.LanguageID);
            prmproducts.Add(Convert.ToBoolean(jsonValue["PW_LandingCost"]));
            prmproducts.Add(Convert.ToBoolean(jsonValue["PW_LastRate"]));
            prmproducts.Add(Convert.ToBoolean(jsonValue["LastLandingRate"]));
            prmproducts.Add(Convert.ToBoolean(jsonValue["LastPurchaseRate"]));
            prmproducts.Add(Convert.ToBoolean(jsonValue["QOH"]));
            prmproducts.Add(Convert.ToBoolean(jsonValue["BalQty"]));
            prmproducts.Add(Convert.ToBoolean(jsonValue["HOLDQTY"]));
            prmproducts.Add(Convert.ToBoolean(jsonValue["CommittedQty"]));
            prmproducts.Add(Convert.ToBoolean(jsonValue["RESERVEQTY"]));
            prmproducts.Add(Convert.ToBoolean(jsonValue["TotalReserve"]));
            prmproducts.Add(Convert.ToBoolean(jsonValue["LPRStockNonStock"]));
            prmproducts.Add(Convert.ToBoolean(jsonValue["LocQOH"]));
            prmproducts.Add(Convert.ToBoolean(jsonValue["DivQOH"]));
            prmproducts.Add(Convert.ToBoolean(jsonValue["IsTestCase"]));
            prmproducts.Add(Convert.ToBoolean(jsonValue["Islink"]));
            prmproducts.Add(Convert.ToString(jsonValue["DefaultProfileID"]));

            PACT.DBHandler.DBHandler dbhandler = new PACT.DBHandler.DBHandler();
            DataSet ds = dbhandler.GetProductTypeDetails(SessionManager.CompanyIndex, prmproducts);
            // A null or empty DataSet gives an empty list with status 200.
            if (ds != null && ds.Tables.Count > 0)
            {
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    List<Dictionary<string, string>> prodareas = new List<Dictionary<string, string>>();
                    if (ds.Tables[i] != null && ds.Tables[i].Rows.Count > 0)
                    {
                        for (int j = 0; j < ds.Tables[i].Rows.Count; j++)
                        {
                            Dictionary<string, string> dictionary = new Dictionary<string, string>();
                            for (int l = 0; l < ds.Tables[i].Columns.Count; l++)
                            {
                                dictionary.Add(ds.Tables[i].Columns[l].ColumnName, ds.Tables[i].Rows[j][ds.Tables[i].Columns[l].ColumnName].ToString());
                            }
                            prodareas.Add(dictionary);
                        }
                    }


                    // Empty tables are added as empty lists, so the client can address tables by
                    // index.
                    result.Add(prodareas);
                }
            }

            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// The JSON object arrives as the Referencearray query value, so the caller must URL-encode
        /// it. There is no logging and no try/catch here, so parse and conversion errors propagate
        /// out of the action. The result is the DataSet tables as lists of row dictionaries.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPriceTax(string Referencearray)
        {
            List<List<Dictionary<string, string>>> result = new List<List<Dictionary<string, string>>>();

            Dictionary<string, string> jsonValue =
                                     JsonConvert.DeserializeObject<Dictionary<string, string>>(Referencearray);

            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = Convert.ToInt32(jsonValue["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(jsonValue["UserID"]);
            SessionManager.RoleID = Convert.ToInt32(jsonValue["RoleID"]);
            SessionManager.LanguageID = Convert.ToInt32(jsonValue["LangID"]);

            // The trailing comments number positions from 1; this list has 19 entries in a
            // different order from the product-details lists.
            ArrayList prmproducts = new ArrayList();
            // A null or empty ProductID becomes "0"; the key itself must be present.
            prmproducts.Add((!string.IsNullOrEmpty(jsonValue["ProductID"])) ? jsonValue["ProductID"] : "0"); //1
            prmproducts.Add(jsonValue["cc"]);//2
            // The month name and separator come from the current culture, as in the other
            // endpoints.
            prmproducts.Add(Convert.ToDateTime(jsonValue["DueDate"]).ToString("dd/MMM/yyyy"));//3
            prmproducts.Add(jsonValue["DetailsID"]);//4
            prmproducts.Add(Convert.ToString(jsonValue["DefaultProfileID"]));//5
            prmproducts.Add(Convert.ToInt64(jsonValue["UOMID"]));//6
            prmproducts.Add(Convert.ToInt32(jsonValue["CostCenterID"]));//7
            prmproducts.Add(Convert.ToDouble(jsonValue["Qty"]));//8
            prmproducts.Add(Convert.ToBoolean(jsonValue["AvgrateExists"]));//9
            prmproducts.Add(Convert.ToBoolean(jsonValue["QOH"]));//10
            prmproducts.Add(Convert.ToBoolean(jsonValue["BalQty"]));//11
            prmproducts.Add(Convert.ToBoolean(jsonValue["HOLDQTY"]));//12
            prmproducts.Add(Convert.ToBoolean(jsonValue["CommittedQty"]));//13
            prmproducts.Add(Convert.ToBoolean(jsonValue["RESERVEQTY"]));//14
            // DocumentType and PT, both Int32, follow the numbered flags at positions 15 and 16,
            // and the user, role and language IDs take positions 17 to 19.
            prmproducts.Add(Convert.ToInt32(jsonValue["DocumentType"]));
            prmproducts.Add(Convert.ToInt32(jsonValue["PT"]));
            prmproducts.Add(SessionManager.UserID);
            prmproducts.Add(SessionManager.RoleID);
            prmproducts.Add(SessionManager.LanguageID);

            PACT.DBHandler.DBHandler dbhandler = new PACT.DBHandler.DBHandler();
            // The same company index set from this request selects the company.
            DataSet ds = dbhandler.GetPriceTax(SessionManager.CompanyIndex, prmproducts);
            if (ds != null && ds.Tables.Count > 0)
            {
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    List<Dictionary<string, string>> prodareas = new List<Dictionary<string, string>>();
                    if (ds.Tables[i] != null && ds.Tables[i].Rows.Count > 0)
                    {
                        for (int j = 0; j < ds.Tables[i].Rows.Count; j++)
                        {
                            Dictionary<string, string> dictionary = new Dictionary<string, string>();
                            for (int l = 0; l < ds.Tables[i].Columns.Count; l++)
                            {
                                dictionary.Add(ds.Tables[i].Columns[l].ColumnName, ds.Tables[i].Rows[j][ds.Tables[i].Columns[l].ColumnName].ToString());
                            }
                            prodareas.Add(dictionary);
                        }
                    }
                    // Each table, even an empty one, becomes one list, which keeps its index.
                    result.Add(prodareas);
                }
            }

            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Sends 8 positional parameters to GetPriceofUnit. RoleID is set in the session but not
        /// passed, and the language ID directly follows the user ID.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPriceofUnit(string Referencearray)
        {
            List<List<Dictionary<string, string>>> result = new List<List<Dictionary<string, string>>>();


            Dictionary<string, string> jsonValue =
                                      JsonConvert.DeserializeObject<Dictionary<string, string>>(Referencearray);

            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = Convert.ToInt32(jsonValue["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(jsonValue["UserID"]);
            SessionManager.RoleID = Convert.ToInt32(jsonValue["RoleID"]);
            SessionManager.LanguageID = Convert.ToInt32(jsonValue["LangID"]);

            ArrayList prmproducts = new ArrayList();
            prmproducts.Add((!string.IsNullOrEmpty(jsonValue["ProductID"])) ? jsonValue["ProductID"] : "0");
            prmproducts.Add(Convert.ToInt64(jsonValue["UOMID"]));
            prmproducts.Add(jsonValue["cc"]);
            prmproducts.Add(Convert.ToInt32(jsonValue["CostCenterID"]));
            prmproducts.Add(Convert.ToDateTime(jsonValue["DueDate"]).ToString("dd/MMM/yyyy"));
            // The account comes only from the required Account key, parsed as Int32; there is no
            // fallback to accid or the debit and credit keys here.
            prmproducts.Add(Convert.ToInt32(jsonValue["Account"]));
            prmproducts.Add(SessionManager.UserID);
            prmproducts.Add(SessionManager.LanguageID);

            PACT.DBHandler.DBHandler dbhandler = new PACT.DBHandler.DBHandler();
            // A null DataSet, or one with no tables, gives an empty list.
            DataSet ds = dbhandler.GetPriceofUnit(SessionManager.CompanyIndex, prmproducts);

            if (ds != null && ds.Tables.Count > 0)
            {
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    List<Dictionary<string, string>> prodareas = new List<Dictionary<string, string>>();
                    if (ds.Tables[i] != null && ds.Tables[i].Rows.Count > 0)
                    {
                        for (int j = 0; j < ds.Tables[i].Rows.Count; j++)
                        {
                            Dictionary<string, string> dictionary = new Dictionary<string, string>();
                            for (int l = 0; l < ds.Tables[i].Columns.Count; l++)
                            {
                                dictionary.Add(ds.Tables[i].Columns[l].ColumnName, ds.Tables[i].Rows[j][ds.Tables[i].Columns[l].ColumnName].ToString());
                            }
                            prodareas.Add(dictionary);
                        }
                    }
                    result.Add(prodareas);
                }
            }
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Sends 13 positional parameters to GetTempBatches and returns each table as a list of row
        /// dictionaries. Like the other GET endpoints, it has no try/catch and no logging.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetProductwiseBatches(string Referencearray)
        {
            List<List<Dictionary<string, string>>> result = new List<List<Dictionary<string, string>>>();

            Dictionary<string, string> jsonValue =
                                      JsonConvert.DeserializeObject<Dictionary<string, string>>(Referencearray);

            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = Convert.ToInt32(jsonValue["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(jsonValue["UserID"]);
            SessionManager.RoleID = Convert.ToInt32(jsonValue["RoleID"]);
            SessionManager.LanguageID = Convert.ToInt32(jsonValue["LangID"]);

            ArrayList prmproducts = new ArrayList();
            prmproducts.Add((!string.IsNullOrEmpty(jsonValue["ProductID"])) ? jsonValue["ProductID"] : "0");
            // Here DetailsID is parsed as Int64, while the other endpoints pass it as raw text.
            prmproducts.Add(Convert.ToInt64(jsonValue["DetailsID"]));
            // DocID and VoucherType are passed as raw strings without conversion.
            prmproducts.Add(jsonValue["DocID"]);
            prmproducts.Add(jsonValue["VoucherType"]);
            prmproducts.Add(Convert.ToDateTime(jsonValue["DueDate"]).ToString("dd/MMM/yyyy"));
            prmproducts.Add(Convert.ToInt32(jsonValue["DivisionID"]));
            prmproducts.Add(Convert.ToInt32(jsonValue["LocationID"]));
            prmproducts.Add(Convert.ToInt32(jsonValue["CostCenterID"]));
            // DimensionNodeID and BatchFilterDim must be Int32 text; a missing key throws before
            // the database call.
            prmproducts.Add(Convert.ToInt32(jsonValue["DimensionNodeID"]));
            prmproducts.Add(Convert.ToInt32(jsonValue["BatchFilterDim"]));
            prmproducts.Add(SessionManager.UserID);
            prmproducts.Add(SessionManager.RoleID);
            prmproducts.Add(SessionManager.LanguageID);

            PACT.DBHandler.DBHandler dbhandler = new PACT.DBHandler.DBHandler();
            DataSet ds = dbhandler.GetTempBatches(SessionManager.CompanyIndex, prmproducts);

            if (ds != null && ds.Tables.Count > 0)
            {
                // These two are declared outside the loops but reassigned for each table and each
                // row, so every table and row still gets its own instance; their first values are
                // discarded.
                List<Dictionary<string, string>> prodareas = new List<Dictionary<string, string>>();
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    prodareas = new List<Dictionary<string, string>>();
                    if (ds.Tables[i] != null && ds.Tables[i].Rows.Count > 0)
                    {
                        for (int j = 0; j < ds.Tables[i].Rows.Count; j++)
                        {
                            dictionary = new Dictionary<string, string>();
                            for (int l = 0; l < ds.Tables[i].Columns.Count; l++)
                            {
                                dictionary.Add(ds.Tables[i].Columns[l].ColumnName, ds.Tables[i].Rows[j][ds.Tables[i].Columns[l].ColumnName].ToString());
                            }
                            prodareas.Add(dictionary);
                        }
                    }
                    // An empty or null table adds an empty list, so the table positions stay
                    // aligned.
                    result.Add(prodareas);
                }
            }

            return Request.CreateResponse(HttpStatusCode.OK, result);
        }
    }
}
