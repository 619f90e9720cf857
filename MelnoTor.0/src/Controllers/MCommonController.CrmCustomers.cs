/*
 * Web API actions for an online customer portal: cart reads and writes, customer, contact and
 * address saves, contact and address lookups, customer login, password change and order lookups.
 * Each action first writes company, user, role and language values into SessionManager. The GET
 * actions use fixed values of 1, and the save actions take them from posted JSON. It then either
 * passes a positional ArrayList to a stored procedure through General.Get or General.Set, or runs
 * SQL text through a GetDataSet helper. Save actions reply with 201 and "msg"/"type" dictionaries,
 * and read actions reply with 200 and a data set, a table or a plain message string. Posted
 * contact and address XML uses runs of single quotes that ordered Replace calls turn into
 * double-quoted attributes before saving.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using PACT.DBHandler;
using System.Collections;
using MelnoTor._0.Models;
using PACT.COMMON;
using System.Collections.Generic;
using PACT.MODEL;
using Newtonsoft.Json;


namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {

        /// <summary>
        /// Sends TypeID, the fixed user 1 and the fixed language 1 to spADM_GetOnlineData, in that
        /// order. Any non-null DataSet is returned whole with 200, even one whose tables have no
        /// rows. Only a null result gives the "No Record Found" text, also with 200, so clients
        /// must look at the body rather than the status.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetOnlineData(int CompanyIndex, int TypeID)
        {
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = 1;
            SessionManager.RoleID = 1;
            SessionManager.LanguageID = 1;

            ArrayList parameters = new ArrayList();

            parameters.Add(TypeID);
            parameters.Add(SessionManager.UserID);
            parameters.Add(SessionManager.LanguageID);

            DataSet ds = (new General()).Get(SessionManager.CompanyIndex, parameters, "spADM_GetOnlineData");

            if (ds != null)
            {
                return Request.CreateResponse(HttpStatusCode.OK, ds);
            }
            else
                return Request.CreateResponse(HttpStatusCode.OK, "No Record Found");
        }

        /// <summary>
        /// Reads the cart through the same procedure that saves and deletes it. The first value, 1,
        /// selects the read, and the cart id 0 and the empty XML fill positions the write modes
        /// use. The six positions (mode, contact, cart, type, XML, language) keep the same order in
        /// GetCart, SavetoCart and DeletefromCart, and the procedure relies on that order.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCart(int CompanyIndex, long ContactID, long TypeID)
        {
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = 1;
            SessionManager.RoleID = 1;
            SessionManager.LanguageID = 1;

            ArrayList parameters = new ArrayList();

            parameters.Add(1);
            parameters.Add(ContactID);
            parameters.Add(0);
            parameters.Add(TypeID);
            parameters.Add(string.Empty);
            parameters.Add(SessionManager.LanguageID);

            DataSet ds = (new General()).Get(SessionManager.CompanyIndex, parameters, "spADM_SetOnlineCart");

            if (ds != null)
            {
                return Request.CreateResponse(HttpStatusCode.OK, ds);
            }
            else
                return Request.CreateResponse(HttpStatusCode.OK, "No Record Found");
        }

        /// <summary>
        /// Mode 0 writes DataXml into the contact's cart under CartId and TypeID. The reply is
        /// always 201 with a one-element list holding the procedure's message and out value, so
        /// success or failure has to be read from "msg" and "type" rather than from the status.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SavetoCart(int CompanyIndex, long ContactID, long CartId, long TypeID, string DataXml)
        {
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = 1;
            SessionManager.RoleID = 1;
            SessionManager.LanguageID = 1;

            ArrayList parameters = new ArrayList();

            parameters.Add(0);// Save/Delete
            parameters.Add(ContactID);
            parameters.Add(CartId);
            parameters.Add(TypeID);
            parameters.Add(DataXml);
            parameters.Add(SessionManager.LanguageID);

            DBHandler db = new DBHandler();

            long returnValue;

            List<Dictionary<string, string>> returns = new List<Dictionary<string, string>>();
            Dictionary<string, string> retValue = new Dictionary<string, string>();
            // General.Set returns the procedure's message string and fills returnValue. The value
            // is stored as text, so an out value of 15 is sent as "15".
            string retdata = new General().Set(SessionManager.CompanyIndex, parameters, "spADM_SetOnlineCart", out returnValue);

            retValue.Add("msg", retdata);
            retValue.Add("type", returnValue.ToString());
            returns.Add(retValue);

            return Request.CreateResponse(HttpStatusCode.Created, returns);
        }


        /// <summary>
        /// Mode 2, with TypeID 0 and empty XML, removes CartId for the contact. The reply has the
        /// same shape and 201 status as SavetoCart, so one client handler can read both.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage DeletefromCart(int CompanyIndex, long ContactID, long CartId)
        {
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = 1;
            SessionManager.RoleID = 1;
            SessionManager.LanguageID = 1;

            ArrayList parameters = new ArrayList();

            parameters.Add(2);// Save/Delete
            parameters.Add(ContactID);
            parameters.Add(CartId);
            parameters.Add(0);
            parameters.Add(string.Empty);
            parameters.Add(SessionManager.LanguageID);

            DBHandler db = new DBHandler();

            long returnValue;

            List<Dictionary<string, string>> returns = new List<Dictionary<string, string>>();
            Dictionary<string, string> retValue = new Dictionary<string, string>();
            string retdata = new General().Set(SessionManager.CompanyIndex, parameters, "spADM_SetOnlineCart", out returnValue);

            retValue.Add("msg", retdata);
            retValue.Add("type", returnValue.ToString());
            returns.Add(retValue);

            return Request.CreateResponse(HttpStatusCode.Created, returns);
        }

        /// <summary>
        /// CRMCustarray must be a JSON object whose values deserialize as strings. CompanyID,
        /// UserID, UserName, RoleID, LangID, CustomerID, AddressID and AddressXML must all be
        /// present. A missing key or a non-numeric id throws and ends in the catch below.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveAddress([FromBody] SaveCRMCustomer CostCenterArray)
        {
            try
            {
                Dictionary<string, string> filterObjects = JsonConvert.DeserializeObject<Dictionary<string, string>>(CostCenterArray.CRMCustarray);

                // Here the session values come from the posted JSON instead of the fixed 1s used
                // by the GET actions. UserName is also passed to the procedure as the acting user.
                SessionManager.CompanyIndex = Convert.ToInt32(filterObjects["CompanyID"]);
                SessionManager.UserID = Convert.ToInt32(filterObjects["UserID"]);
                SessionManager.UserName = filterObjects["UserName"];
                SessionManager.RoleID = Convert.ToInt32(filterObjects["RoleID"]);
                SessionManager.LanguageID = Convert.ToInt32(filterObjects["LangID"]);

                // Turns quote runs into double-quoted attributes, and the order of the four calls
                // matters. Step one turns StaticFields='' into StaticFields=" to open the list.
                // Step two turns the five quotes in Password=''''' into Password=''" to close a
                // list ending in an empty value. Step three turns =''''  into ="" for empty
                // attributes such as CCFields. Step four turns City='b'''' into City='b'" to close
                // a list after a value. Step two must run before step three, or step three would
                // consume four of the five quotes and leave one stray quote.
                filterObjects["AddressXML"] = filterObjects["AddressXML"].Replace("StaticFields=''", "StaticFields=\"");
                filterObjects["AddressXML"] = filterObjects["AddressXML"].Replace("'''''", "''\"");
                filterObjects["AddressXML"] = filterObjects["AddressXML"].Replace("=''''", "=\"\"");
                filterObjects["AddressXML"] = filterObjects["AddressXML"].Replace("''''", "'\"");

                ArrayList parameters = new ArrayList();

                // 83 is the same FeatureID that the contact and address queries in this class
                // filter on. Convert.ToInt32 throws on text such as "12.5" or "", which sends the
                // request to the catch.
                parameters.Add(83);
                parameters.Add(Convert.ToInt32(filterObjects["CustomerID"]));
                parameters.Add(Convert.ToInt32(filterObjects["AddressID"]));
                parameters.Add(filterObjects["AddressXML"]);
                parameters.Add(SessionManager.UserName);
                parameters.Add(SessionManager.LanguageID);
                DBHandler db = new DBHandler();

                long returnValue;

                List<Dictionary<string, string>> returns = new List<Dictionary<string, string>>();
                Dictionary<string, string> retValue = new Dictionary<string, string>();
                // spCOM_SetCRMAddress receives, in order: feature 83, customer id, address id, the
                // rewritten XML, the user name and the language.
                string retdata = new General().Set(SessionManager.CompanyIndex, parameters, "spCOM_SetCRMAddress", out returnValue);

                retValue.Add("msg", retdata);
                retValue.Add("type", returnValue.ToString());
                returns.Add(retValue);

                return Request.CreateResponse(HttpStatusCode.Created, returns);

            }
            catch (Exception ex)
            {
                // Any failure, including a missing JSON key or bad XML text, is logged, and the
                // action then returns null instead of a response. All three save actions use the
                // same log prefix.
                Logger.ErrorLog("SaveCostCenter:: SaveCostCenter" + ex.Message.ToString());

                return null;
            }

        }

        /// <summary>
        /// Follows the same flow as SaveAddress, but uses ContactID and ContactsXML instead of
        /// AddressID and AddressXML and calls spCOM_SetContact.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveContact([FromBody] SaveCRMCustomer CostCenterArray)
        {
            try
            {
                Dictionary<string, string> filterObjects = JsonConvert.DeserializeObject<Dictionary<string, string>>(CostCenterArray.CRMCustarray);

                SessionManager.CompanyIndex = Convert.ToInt32(filterObjects["CompanyID"]);
                SessionManager.UserID = Convert.ToInt32(filterObjects["UserID"]);
                SessionManager.UserName = filterObjects["UserName"];
                SessionManager.RoleID = Convert.ToInt32(filterObjects["RoleID"]);
                SessionManager.LanguageID = Convert.ToInt32(filterObjects["LangID"]);

                // Applies the same ordered quote rewrite as SaveAddress to the contacts XML. The
                // five-quote step still has to come before the four-quote steps.
                filterObjects["ContactsXML"] = filterObjects["ContactsXML"].Replace("StaticFields=''", "StaticFields=\"");
                filterObjects["ContactsXML"] = filterObjects["ContactsXML"].Replace("'''''", "''\"");
                filterObjects["ContactsXML"] = filterObjects["ContactsXML"].Replace("=''''", "=\"\"");
                filterObjects["ContactsXML"] = filterObjects["ContactsXML"].Replace("''''", "'\"");

                ArrayList parameters = new ArrayList();

                parameters.Add(83);
                parameters.Add(Convert.ToInt32(filterObjects["CustomerID"]));
                parameters.Add(Convert.ToInt32(filterObjects["ContactID"]));
                parameters.Add(filterObjects["ContactsXML"]);
                parameters.Add(SessionManager.UserName);
                parameters.Add(SessionManager.LanguageID);
                DBHandler db = new DBHandler();

                long returnValue;

                List<Dictionary<string, string>> returns = new List<Dictionary<string, string>>();
                Dictionary<string, string> retValue = new Dictionary<string, string>();
                string retdata = new General().Set(SessionManager.CompanyIndex, parameters, "spCOM_SetContact", out returnValue);

                retValue.Add("msg", retdata);
                retValue.Add("type", returnValue.ToString());
                returns.Add(retValue);

                return Request.CreateResponse(HttpStatusCode.Created, returns);

            }
            catch (Exception ex)
            {
                Logger.ErrorLog("SaveCostCenter:: SaveCostCenter" + ex.Message.ToString());

                return null;
            }

        }
        /// <summary>
        /// For an existing customer (CustomerID above 0), it first reloads the stored contacts and
        /// addresses and appends them as MODIFY rows to the posted XML. It then rewrites the quote
        /// runs in every XML field and calls spCRM_SetCustomer with 32 positional values. A
        /// CustomerID of 0 or less skips the reload, so only the posted rows are sent.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveCRMCustomerData([FromBody] SaveCRMCustomer CostCenterArray)
        {
            try
            {
                // XML collects the reloaded contact rows and XMLQuery the address rows. Either
                // stays empty when the customer has none, and an empty string later stops that
                // merge.
                string XML = "";
                string XMLQuery = "";
                Dictionary<string, string> filterObjects = JsonConvert.DeserializeObject<Dictionary<string, string>>(CostCenterArray.CRMCustarray);

                SessionManager.CompanyIndex = Convert.ToInt32(filterObjects["CompanyID"]);
                SessionManager.UserID = Convert.ToInt32(filterObjects["UserID"]);
                SessionManager.UserName = filterObjects["UserName"];
                SessionManager.RoleID = Convert.ToInt32(filterObjects["RoleID"]);
                SessionManager.LanguageID = Convert.ToInt32(filterObjects["LangID"]);
                // Each of the two reloads has its own empty catch. The posted XML is replaced only
                // as the last step of each block, so a failed query leaves it as posted and the
                // save still goes ahead.
                if (Convert.ToInt32(filterObjects["CustomerID"]) > 0)
                {
                    try
                    {
                        // The id passes through Convert.ToInt32 before it is concatenated, so only
                        // an integer's digits reach the SQL text.
                        string ContactList = " select * from COM_Contacts with(nolock) where FeaturePK=" + Convert.ToInt32(filterObjects["CustomerID"]) + " and FeatureID=83";

                        Logger.DebugLog("COM_ContactsData", ContactList);

                        DataSet ContactListdataSet = GetDataSet(ContactList, "COM_ContactsData");

                        if (ContactListdataSet != null && ContactListdataSet.Tables.Count > 0 && ContactListdataSet.Tables[0].Rows.Count > 0)
                        {
                            // Each stored contact becomes one Row in the quote-run form the client
                            // posts. For example, a contact with ContactID 7 and FirstName Ann
                            // gives <Row Action='MODIFY' ContactID='7' ...
                            // StaticFields=''FirstName='Ann' ,... ExtraTextFields=''''
                            // CCFields='''' />, which the later Replace calls convert.
                            for (int i = 0; i < ContactListdataSet.Tables[0].Rows.Count; i++)
                            {

                                XML = XML + "<Row Action='MODIFY' ContactID='" + ContactListdataSet.Tables[0].Rows[i]["ContactID"] + "'";
                                XML = XML + " AddressTypeID='" + ContactListdataSet.Tables[0].Rows[i]["AddressTypeID"] + "'";
                                // Every contact value goes through EscapeStaticFieldValue, so no
                                // raw quote or angle bracket from stored data can end the
                                // attribute early or lengthen a quote run that the later Replace
                                // calls look for.
                                XML = XML + " StaticFields=''FirstName='" + EscapeStaticFieldValue(ContactListdataSet.Tables[0].Rows[i]["FirstName"]) + "'";
                                XML = XML + " ,MiddleName='" + EscapeStaticFieldValue(ContactListdataSet.Tables[0].Rows[i]["MiddleName"]) + "'";
                                XML = XML + " ,JobTitle='" + EscapeStaticFieldValue(ContactListdataSet.Tables[0].Rows[i]["JobTitle"]) + "'";
                                XML = XML + " ,Company='" + EscapeStaticFieldValue(ContactListdataSet.Tables[0].Rows[i]["Company"]) + "'";
                                XML = XML + " ,Phone1='" + EscapeStaticFieldValue(ContactListdataSet.Tables[0].Rows[i]["Phone1"]) + "'";
                                XML = XML + " ,Phone2='" + EscapeStaticFieldValue(ContactListdataSet.Tables[0].Rows[i]["Phone2"]) + "'";
                                XML = XML + " ,Email1='" + EscapeStaticFieldValue(ContactListdataSet.Tables[0].Rows[i]["Email1"]) + "'";
                                XML = XML + " ,Fax='" + EscapeStaticFieldValue(ContactListdataSet.Tables[0].Rows[i]["Fax"]) + "'";
                                XML = XML + " ,Department='" + EscapeStaticFieldValue(ContactListdataSet.Tables[0].Rows[i]["Department"]) + "'";
                                XML = XML + " ,Address1='" + EscapeStaticFieldValue(ContactListdataSet.Tables[0].Rows[i]["Address1"]) + "'";
                                XML = XML + " ,Address2='" + EscapeStaticFieldValue(ContactListdataSet.Tables[0].Rows[i]["Address2"]) + "'";
                                XML = XML + " ,UserName='" + EscapeStaticFieldValue(ContactListdataSet.Tables[0].Rows[i]["UserName"]) + "'";
                                XML = XML + " ,Password='" + EscapeStaticFieldValue(ContactListdataSet.Tables[0].Rows[i]["Password"]) + "'";
                                // Adds three quotes right after the closing quote of the Password
                                // value. This gives the four-quote run, or five when Password is
                                // empty, that the rewrite turns into the closing double quote.
                                XML = XML + "'''";
                                XML = XML + " ExtraTextFields=''''";
                                XML = XML + " CCFields=''''";
                                XML = XML + " />";


                            }
                            // The rows are inserted just before the closing </Data> tag, so
                            // merging needs one in the posted XML. A ContactsXML of -1 or empty
                            // means no contact payload was posted, and nothing is merged.
                            if (XML != "" && filterObjects["ContactsXML"] != "-1" && filterObjects["ContactsXML"] != "")
                            {
                                filterObjects["ContactsXML"] = filterObjects["ContactsXML"].Replace("</Data>", XML + "</Data>");

                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        // Addresses are reloaded the same way as contacts. Here the values go
                        // through Convert.ToString only, which turns a DBNull column into an empty
                        // string.
                        string AddressList = " select * from COM_Address with(nolock) where FeaturePK=" + Convert.ToInt32(filterObjects["CustomerID"]) + " and FeatureID=83";
                        Logger.DebugLog("COM_AddressData", AddressList);

                        DataSet AddressListdataSet = GetDataSet(AddressList, "COM_AddressData");

                        if (AddressListdataSet != null && AddressListdataSet.Tables.Count > 0 && AddressListdataSet.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i < AddressListdataSet.Tables[0].Rows.Count; i++)
                            {

                                XMLQuery = XMLQuery + "<Row Action='MODIFY' AddressID='" + AddressListdataSet.Tables[0].Rows[i]["AddressID"] + "'";
                                XMLQuery = XMLQuery + " AddressTypeID='" + AddressListdataSet.Tables[0].Rows[i]["AddressTypeID"] + "'";
                                XMLQuery = XMLQuery + " StaticFields=''AddressName='" + Convert.ToString(AddressListdataSet.Tables[0].Rows[i]["AddressName"]) + "'";
                                XMLQuery = XMLQuery + " ,ContactPerson='" + Convert.ToString(AddressListdataSet.Tables[0].Rows[i]["ContactPerson"]) + "'";
                                XMLQuery = XMLQuery + " ,City='" + Convert.ToString(AddressListdataSet.Tables[0].Rows[i]["City"]) + "'";
                                XMLQuery = XMLQuery + " ,State='" + Convert.ToString(AddressListdataSet.Tables[0].Rows[i]["State"]) + "'";
                                XMLQuery = XMLQuery + " ,Zip='" + Convert.ToString(AddressListdataSet.Tables[0].Rows[i]["Zip"]) + "'";
                                XMLQuery = XMLQuery + " ,Country='" + Convert.ToString(AddressListdataSet.Tables[0].Rows[i]["Country"]) + "'";
                                XMLQuery = XMLQuery + " ,Phone1='" + Convert.ToString(AddressListdataSet.Tables[0].Rows[i]["Phone1"]) + "'";
                                XMLQuery = XMLQuery + " ,Phone2='" + Convert.ToString(AddressListdataSet.Tables[0].Rows[i]["Phone2"]) + "'";
                                XMLQuery = XMLQuery + " ,Fax='" + Convert.ToString(AddressListdataSet.Tables[0].Rows[i]["Fax"]) + "'";
                                XMLQuery = XMLQuery + " ,Email1='" + Convert.ToString(AddressListdataSet.Tables[0].Rows[i]["Email1"]) + "'";
                                XMLQuery = XMLQuery + " ,Email2='" + Convert.ToString(AddressListdataSet.Tables[0].Rows[i]["Email2"]) + "'";
                                XMLQuery = XMLQuery + " ,Address1='" + Convert.ToString(AddressListdataSet.Tables[0].Rows[i]["Address1"]) + "'";
                                XMLQuery = XMLQuery + " ,Address2='" + Convert.ToString(AddressListdataSet.Tables[0].Rows[i]["Address2"]) + "'";
                                XMLQuery = XMLQuery + " ,Address3='" + Convert.ToString(AddressListdataSet.Tables[0].Rows[i]["Address3"]) + "'";
                                XMLQuery = XMLQuery + "'''";
                                XMLQuery = XMLQuery + " ExtraTextFields=''''";
                                XMLQuery = XMLQuery + " CCFields=''''";
                                XMLQuery = XMLQuery + " />";


                            }
                            // Uses the same merge rule as contacts: the address rows go before
                            // </Data> only when address XML was actually posted.
                            if (XMLQuery != "" && filterObjects["AddressXML"] != "-1" && filterObjects["AddressXML"] != "")
                            {
                                filterObjects["AddressXML"] = filterObjects["AddressXML"].Replace("</Data>", XMLQuery + "</Data>");

                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                }

                // The 32 values are positional for spCRM_SetCustomer and must follow its parameter
                // order. The constant false, 0, empty-string and fixed-XML entries fill positions
                // this action does not set.
                ArrayList parameters = new ArrayList();

                parameters.Add(Convert.ToInt32(filterObjects["CustomerID"]));
                parameters.Add(Convert.ToString(filterObjects["CustomerCode"]));
                parameters.Add(Convert.ToString(filterObjects["CustomerName"]));
                parameters.Add(Convert.ToString(filterObjects["AliasName"]));
                parameters.Add(Convert.ToInt32(filterObjects["SelectedTypeId"]));
                parameters.Add(Convert.ToInt32(filterObjects["StatusID"]));
                parameters.Add(Convert.ToInt32(filterObjects["AccountID"]));
                parameters.Add(Convert.ToInt32(filterObjects["SelectedNodeID"]));
                parameters.Add(false);
                parameters.Add(0);
                parameters.Add(0);
                parameters.Add("");
                parameters.Add("");
                // Two separate GUIDs are generated on each call, so every save sends fresh values
                // in these two positions.
                parameters.Add(System.Guid.NewGuid().ToString());
                parameters.Add(System.Guid.NewGuid().ToString());
                parameters.Add("");
                parameters.Add(SessionManager.UserName);

                // Double quotes in the custom-field text become single quotes. A value of -1 means
                // no custom fields and is sent as an empty string. The replacement runs before the
                // -1 check, which it cannot affect because -1 contains no quotes.
                filterObjects["CustomFieldsQuery"] = filterObjects["CustomFieldsQuery"].Replace("\"", "'");

                parameters.Add((filterObjects["CustomFieldsQuery"] == "-1" ? "" : filterObjects["CustomFieldsQuery"]));

                filterObjects["CustomCostCenterFieldsQuery"] = filterObjects["CustomCostCenterFieldsQuery"].Replace("\"", "'");

                parameters.Add((filterObjects["CustomCostCenterFieldsQuery"] == "-1" ? "" : filterObjects["CustomCostCenterFieldsQuery"]));


                // This rewrite runs after the merge above, so the reloaded rows, built in the same
                // quote-run form, are converted together with the posted ones.
                filterObjects["ContactsXML"] = filterObjects["ContactsXML"].Replace("StaticFields=''", "StaticFields=\"");
                filterObjects["ContactsXML"] = filterObjects["ContactsXML"].Replace("'''''", "''\"");
                filterObjects["ContactsXML"] = filterObjects["ContactsXML"].Replace("=''''", "=\"\"");
                filterObjects["ContactsXML"] = filterObjects["ContactsXML"].Replace("''''", "'\"");
                parameters.Add((filterObjects["ContactsXML"] == "-1" ? "" : filterObjects["ContactsXML"]));

                parameters.Add((""));
                parameters.Add((""));

                filterObjects["AddressXML"] = filterObjects["AddressXML"].Replace("StaticFields=''", "StaticFields=\"");
                filterObjects["AddressXML"] = filterObjects["AddressXML"].Replace("'''''", "''\"");
                filterObjects["AddressXML"] = filterObjects["AddressXML"].Replace("=''''", "=\"\"");
                filterObjects["AddressXML"] = filterObjects["AddressXML"].Replace("''''", "'\"");
                parameters.Add((filterObjects["AddressXML"] == "-1" ? "" : filterObjects["AddressXML"]));

                parameters.Add(("<ScheduleActivityXml></ScheduleActivityXml>"));
                parameters.Add(("<XML></XML>"));
                parameters.Add(false);

                // The primary-contact XML gets the same four ordered replacements and uses the
                // same -1 convention for "not posted".
                filterObjects["PrimaryContactQueryXML"] = filterObjects["PrimaryContactQueryXML"].Replace("StaticFields=''", "StaticFields=\"");
                filterObjects["PrimaryContactQueryXML"] = filterObjects["PrimaryContactQueryXML"].Replace("'''''", "''\"");
                filterObjects["PrimaryContactQueryXML"] = filterObjects["PrimaryContactQueryXML"].Replace("=''''", "=\"\"");
                filterObjects["PrimaryContactQueryXML"] = filterObjects["PrimaryContactQueryXML"].Replace("''''", "'\"");

                parameters.Add((filterObjects["PrimaryContactQueryXML"] == "-1" ? "" : filterObjects["PrimaryContactQueryXML"]));
                parameters.Add(SessionManager.RoleID);
                parameters.Add(SessionManager.LanguageID);
                parameters.Add((""));
                parameters.Add(0);
                parameters.Add(false);

                DBHandler db = new DBHandler();

                long returnValue;

                // Unlike the other save actions, this reply nests the msg/type dictionary one list
                // deeper, giving [[{msg, type}]] in JSON.
                var returns = new List<List<Dictionary<string, string>>>();
                List<Dictionary<string, string>> returnDetails = new List<Dictionary<string, string>>();
                Dictionary<string, string> retValue = new Dictionary<string, string>();
                string retdata = (new General()).Set(SessionManager.CompanyIndex, parameters, "spCRM_SetCustomer", out returnValue);
                retValue.Add("msg", retdata);
                retValue.Add("type", returnValue.ToString());
                returnDetails.Add(retValue);
                returns.Add(returnDetails);

                return Request.CreateResponse(HttpStatusCode.Created, returns);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("SaveCostCenter:: SaveCostCenter" + ex.Message.ToString());

                return null;
            }
        }

        /// <summary>
        /// Accepts a customer id that may arrive JSON-quoted. A value sent as \"42\" becomes "42"
        /// after the Replace and 42 after the Trim. Only text that long.TryParse accepts goes on to
        /// the query. The trimmed string, not customerKey, is what gets concatenated.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetContacts(int CompanyIndex, string CustomerID)
        {
            CustomerID = CustomerID.Replace("\\\"", "\"");
            CustomerID = CustomerID.Trim(new char[] { '"' });

            SessionManager.UserID = 1;
            SessionManager.CompanyIndex = CompanyIndex;

            long customerKey;
            if (!long.TryParse(CustomerID, out customerKey))
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:No Contacts");

            ReportLayout _ReportLayoutModel = new ReportLayout();

            DataSet ds = _ReportLayoutModel.GetDataSet("Select * from COM_Contacts WITH(NOLOCK) WHERE FeatureID=83 and FeaturePK=" + CustomerID);
            // The Password column is dropped before the table is serialized, so the contact list
            // sent back never includes it. The Contains check keeps this from throwing when the
            // column is absent.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Columns.Contains("Password"))
                ds.Tables[0].Columns.Remove("Password");


            // A null result and an empty table both give 200 with the ErrorMessage text, so
            // callers tell the cases apart by whether the body is a string or a table.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
            }
            else
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:No Contacts");
        }

        /// <summary>
        /// Uses the same quote stripping and numeric guard as GetContacts, but reads COM_Address
        /// rows. The failure text here is also "ErrorMessage:No Contacts", which callers may match
        /// on.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAddress(int CompanyIndex, string CustomerID)
        {
            CustomerID = CustomerID.Replace("\\\"", "\"");
            CustomerID = CustomerID.Trim(new char[] { '"' });

            SessionManager.UserID = 1;
            SessionManager.CompanyIndex = CompanyIndex;

            long customerKey;
            if (!long.TryParse(CustomerID, out customerKey))
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:No Contacts");

            ReportLayout _ReportLayoutModel = new ReportLayout();

            DataSet ds = _ReportLayoutModel.GetDataSet("Select * from COM_Address WITH(NOLOCK) WHERE FeatureID=83 and FeaturePK=" + CustomerID);


            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
            }
            else
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:No Contacts");
        }

        /// <summary>
        /// Strips JSON quoting from both inputs the same way GetContacts does. It then looks for
        /// feature-83 contacts whose Username and Password equal the inputs and whose customer has
        /// StatusID 393. A match returns distinct rows of contact id, customer id, code, name,
        /// alias and AddressTypeID, and no match returns the Invalid Credentials text with 200.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage LoginCustomer(int CompanyIndex, string UserName, string PassWord)
        {
            UserName = UserName.Replace("\\\"", "\"");
            UserName = UserName.Trim(new char[] { '"' });

            PassWord = PassWord.Replace("\\\"", "\"");
            PassWord = PassWord.Trim(new char[] { '"' });

            SessionManager.UserID = 1;
            SessionManager.CompanyIndex = CompanyIndex;

            ReportLayout _ReportLayoutModel = new ReportLayout();

            // Each single quote in the inputs is doubled so it stays inside the SQL string
            // literal. For example, O'Neil is sent as O''Neil.
            DataSet ds = _ReportLayoutModel.GetDataSet("Select Distinct ContactID,FeaturePK CustomerID,CS.CustomerCode,CS.CustomerName,CS.AliasName,CT.AddressTypeID from [COM_Contacts] CT,CRM_Customer CS where  CS.CustomerID=CT.FeaturePK and CT.Username='" + UserName.Replace("'", "''") + "' and CT.Password='" + PassWord.Replace("'", "''") + "' and CT.FeatureID=83 and CS.StatusID=393");


            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
            }
            else
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:Invalid Credentials");
        }

        /// <summary>
        /// Reads the password of the customer's AddressTypeID 1 contact and compares only the first
        /// returned row with OldPwd, using exact, case-sensitive string equality. CustomerID is an
        /// int, so the concatenation can only add digits and a sign.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ChangePassword(int CompanyIndex, int CustomerID, string OldPwd, string NewPwd)
        {
            OldPwd = OldPwd.Replace("\\\"", "\"");
            OldPwd = OldPwd.Trim(new char[] { '"' });

            NewPwd = NewPwd.Replace("\\\"", "\"");
            NewPwd = NewPwd.Trim(new char[] { '"' });

            SessionManager.UserID = 1;
            SessionManager.CompanyIndex = CompanyIndex;

            ReportLayout _ReportLayoutModel = new ReportLayout();
            DataSet ds1 = null;
            DataSet ds = _ReportLayoutModel.GetDataSet(@"SELECT CT.Password PWD FROM CRM_Customer C WITH(NOLOCK)
                                                                    JOIN COM_Contacts CT WITH(NOLOCK) ON CT.FeaturePK=C.CustomerID AND CT.FeatureID=83 
                                                                    WHERE CT.AddressTypeID=1 AND C.CustomerID= " + CustomerID ?? "");

            // On a match, the UPDATE sets NewPwd, with its quotes doubled, on every contact row
            // that the same join and filters select, not only the row that was compared. A
            // mismatch gives InCorrect Password, and no row gives Invalid User, both with 200.
            if (ds != null && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows[0]["PWD"].ToString() == OldPwd)
            {
                ds1 = new ReportLayout().GetDataSet(@"UPDATE CT SET CT.Password='" + NewPwd.Replace("'", "''") + @"'
                                                                    FROM CRM_Customer C WITH(NOLOCK)
                                                                    JOIN COM_Contacts CT WITH(NOLOCK) ON CT.FeaturePK=C.CustomerID AND CT.FeatureID=83 
                                                                    WHERE CT.AddressTypeID=1 AND C.CustomerID= " + CustomerID ?? "");
            }
            else if(ds != null && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows[0]["PWD"].ToString() != OldPwd)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "InCorrect Password");
            }
            else
                return Request.CreateResponse(HttpStatusCode.OK, "Invalid User");


                // Reached only through the UPDATE branch, because the other two branches return.
                // ds1 is not inspected, so this text is sent once the update call returns without
                // throwing.
                return Request.CreateResponse(HttpStatusCode.OK, "Password Updated Successfully");

        }

        /// <summary>
        /// Passes Type, customer, cost center, document id, the fixed user 1 and the fixed language
        /// 1 to spADM_GetOrderData, in that order. A null result is returned as the string "[]",
        /// which is serialized as a JSON string rather than an empty array.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetOnlineOrderInfo(int CompanyIndex, int Type, int CustomerID, long CostCenterID, long DocID)
        {
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = 1;
            SessionManager.RoleID = 1;
            SessionManager.LanguageID = 1;

            ArrayList parameters = new ArrayList();

            parameters.Add(Type);
            parameters.Add(CustomerID);
            parameters.Add(CostCenterID);
            parameters.Add(DocID);
            parameters.Add(SessionManager.UserID);
            parameters.Add(SessionManager.LanguageID);

            DataSet ds = (new General()).Get(SessionManager.CompanyIndex, parameters, "spADM_GetOrderData");

            if (ds != null)
            {
                return Request.CreateResponse(HttpStatusCode.OK, ds);
            }
            else
                return Request.CreateResponse(HttpStatusCode.OK, "[]");
        }

        /// <summary>
        /// Doubles each single quote, then XML-escapes the text with SecurityElement.Escape, which
        /// also turns each quote into &amp;apos;. O'Neil becomes O&amp;apos;&amp;apos;Neil, and
        /// after XML parsing the attribute reads O''Neil again. Convert.ToString maps null and
        /// DBNull to an empty string, so missing columns give empty values.
        /// </summary>
        private static string EscapeStaticFieldValue(object value)
        {
            return System.Security.SecurityElement.Escape(Convert.ToString(value).Replace("'", "''"));
        }


    }
}
