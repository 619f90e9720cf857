/*
 * An ASP.NET Web API controller for administration: it checks a signed XML license, hands out and
 * refreshes rows in ADM_Login that stand for login sessions, checks user credentials, and forwards
 * many grid, lookup and settings requests to DBHandler. Most actions follow the same path. They
 * read query or body values, pack them into an ArrayList in a fixed positional order, call one
 * DBHandler method with SessionManager.CompanyIndex, and wrap the result with the base-class
 * helpers GetResponse or GetDataSetResponse. Some actions write UserID, RoleID, LanguageID or
 * LocationID into SessionManager before the calls that follow. The session endpoints work together
 * through a GUID string that CheckClientLicenseWeb generates and the ADM_Login batches use as a
 * key.
 */
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using MelnoTor._0.Auth;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace MelnoTor._0.Controllers
{
    /// <summary>
    /// Applied at class level, so the JwtAuthentication filter covers every action here, including
    /// CheckLicense and Login.
    /// </summary>
    [JwtAuthentication]
    public class AdminController : BaseController
    {
        /// <summary>
        /// Web API builds a controller per request, so this and the fields below live for one
        /// request only. Login, GetUserCompanyDetails and GetDimDivision use this instance;
        /// GetDimLocations builds its own.
        /// </summary>
        private PACT.MODEL.Administration objAdministration = new PACT.MODEL.Administration();
        /// <summary>
        /// Shared handler used only by GetFavorite and GetDimensionTabGridData; every other action
        /// creates its own DBHandler.
        /// </summary>
        PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
        /// <summary>
        /// Assigned by Login from GetClientUserDetails before its Tables are read.
        /// </summary>
        DataSet ds;
        /// <summary>
        /// Receives the out error code from the Administration.GetClientUserDetails calls in Login,
        /// GetUserCompanyDetails and GetDimLocations.
        /// </summary>
        long ret;
        /// <summary>
        /// Always answers 200 with the dictionary from CheckClientLicenseWeb, even when the check
        /// fails, so callers must read RetVal and ErrorMsg rather than the status code.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage CheckLicense()
        {
            Dictionary<string, object> a = CheckClientLicenseWeb(PACT.COMMON.SessionManager.CompanyIndex);
            return Request.CreateResponse(HttpStatusCode.OK, a);
        }

        /// <summary>
        /// Loads the stored license for a company, checks its XML signature and expiry, and reads
        /// session timing and license-count values from it. Every path returns the same dictionary;
        /// only the full success path sets RetVal to true, adds LicenseSettings and issues a
        /// LoginGUID.
        /// </summary>
        public Dictionary<string, object> CheckClientLicenseWeb(int LCDBIndex)
        {
            // All keys are filled with defaults first, so every early return hands back the
            // complete set of keys with safe values. LicenseSettings is the only key that exists
            // only on success.
            Dictionary<string, object> retParams = new Dictionary<string, object>();
            retParams.Add("ErrorMsg", "");
            retParams.Add("RetVal", false);
            retParams.Add("SessionRefreshTime", 5);
            retParams.Add("LogoutAfter", 5);
            retParams.Add("IsSiteWise", false);
            retParams.Add("NoOfLicenses", 0);
            retParams.Add("LoginGUID", "");
            retParams.Add("LCDBIndex", 0);
            retParams.Add("Mods", "");
            try
            {
                string retVal;
                long dbError;
                // Mode 1 of GetAccessRights returns the stored license row. A null result or a
                // result with no tables is reported as a database connection error; dbError is not
                // examined.
                DataSet licenseSettingModDS = new PACT.DBHandler.DBHandler().GetAccessRights(1, LCDBIndex, out dbError);
                if (licenseSettingModDS == null || licenseSettingModDS.Tables.Count == 0)
                {
                    retParams["ErrorMsg"] = "Error in data base connection.";
                    retParams["RetVal"] = false;
                    return retParams;
                }
                // No row means no license has been stored, which produces the "Please upload
                // license at server." message.
                if (licenseSettingModDS.Tables[0].Rows.Count > 0)
                {
                    // The AccessRights column holds Base64 text of a UTF-8 XML document. Bad
                    // Base64 or bad XML throws, and the outer catch turns that into "Error in
                    // license check.".
                    byte[] licXML = Convert.FromBase64String(licenseSettingModDS.Tables[0].Rows[0]["AccessRights"].ToString());

                    // The response carries the LCDBIndex read from the license row, not the
                    // argument that was passed in.
                    retParams["LCDBIndex"] = Convert.ToInt32(licenseSettingModDS.Tables[0].Rows[0]["LCDBIndex"]);

                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(Encoding.UTF8.GetString(licXML));

                    // Only a public RSA key is loaded, so this code can verify the license
                    // signature but cannot sign one.
                    RSA rSA = RSA.Create();
                    rSA.FromXmlString("<RSAKeyValue>" +
                        "<Modulus>vUn5RdHJu2oX/hDPKiwR/Lqhj2/TU+hf2YJo+4lu5e8grbNa1KjHkfQvWsebxGB8FuW/Z0ab1W+LVC1AlHx/Y1ExCPt7B0v/W6xNpVZFdPDRLeD2Wkvr/nQKJ++8nz/uFucahxTkoMYR3IMe7VSSLdMHdfRbI7iSA31vp2IB440=</Modulus>" +
                        "<Exponent>AQAB</Exponent>" +
                        "</RSAKeyValue>");

                    // The signature is checked against the whole document, so changing any
                    // element, including LicExpiry or ID3, makes CheckSignature fail.
                    SignedXml signedXml = new SignedXml(xmlDocument);
                    // The first Signature element in the XML-DSig namespace is used. If there is
                    // none, the indexer yields null, LoadXml throws, and the outer catch reports a
                    // license-check error.
                    XmlNode xmlnod = xmlDocument.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")[0];
                    signedXml.LoadXml((XmlElement)xmlnod);
                    // A signature that does not match this key ends the check with "Invalid File
                    // Signature." before any license value is read.
                    if (!signedXml.CheckSignature(rSA))
                    {
                        retParams["ErrorMsg"] = "Invalid File Signature.";
                        retParams["RetVal"] = false;
                        return retParams;
                    }

                    // A missing or empty LicExpiry element skips the expiry test entirely, so such
                    // a license does not expire.
                    XmlNodeList xnl = xmlDocument.GetElementsByTagName("LicExpiry");
                    if (xnl[0] != null && xnl[0].InnerText != "")
                    {
                        DateTime licenseExpDate = DateTime.Now;
                        bool isValidDate = false;
                        // The first attempt parses with the current culture's date rules. If that
                        // throws, the exception is swallowed and the manual day/month/year split
                        // below is used instead.
                        try
                        {
                            licenseExpDate = Convert.ToDateTime(xnl[0].InnerText);
                            isValidDate = true;
                        }
                        catch (Exception ex)
                        {
                        }
                        if (!isValidDate)
                        {
                            // The text is split on '/' as day/month/year: parts d, m and y become
                            // new DateTime(y, m, d). Fewer than three parts or values out of range
                            // throw, and the outer catch reports a license-check error.
                            string[] temp = xnl[0].InnerText.Split(new char[] { '/' });
                            licenseExpDate = new DateTime(Convert.ToInt16(temp[2]), Convert.ToInt16(temp[1]), Convert.ToInt16(temp[0]));
                        }
                        // One day is added before comparing, so an expiry date stored at midnight
                        // stays valid until the end of that day. The license is expired only once
                        // the current time passes expiry plus 24 hours.
                        int chkDate = DateTime.Compare(licenseExpDate.AddDays(1), DateTime.Now);
                        if (chkDate < 0)
                        {
                            retVal = "6";
                            retParams["ErrorMsg"] = "License Expired";
                            retParams["RetVal"] = false;
                            return retParams;
                        }
                    }
                    // The inner text of the first ID2 element is passed through as Mods. If no ID2
                    // exists, Mods stays the empty string.
                    XmlNodeList xmlNodeList1 = xmlDocument.GetElementsByTagName("ID2");
                    if (xmlNodeList1.Count > 0)
                    {
                        retParams["Mods"] = xmlNodeList1[0].InnerText;
                    }

                    retVal = "0";
                    // Reached only after the signature and expiry checks pass, so
                    // LoadLicenseSettings is only ever handed a verified, unexpired document.
                    // LicenseSettings is read from SessionManager right after this call.
                    PACT.COMMON.ForwardProgress.LoadLicenseSettings(xmlDocument);
                    retParams["LicenseSettings"] = PACT.COMMON.SessionManager.LicenseSettings;
                    int RefreshCycle = 0;
                    // SelectSingleNode with a bare name matches only a direct child of the root
                    // element. int.TryParse writes 0 on failure, so a missing, non-numeric or
                    // non-positive RefreshCycle falls back to 5.
                    XmlNode xn = xmlDocument.DocumentElement.SelectSingleNode("RefreshCycle");
                    if (xn != null)
                    {
                        int.TryParse(xn.InnerText, out RefreshCycle);
                    }
                    if (RefreshCycle <= 0)
                    {
                        RefreshCycle = 5;
                    }
                    retParams["SessionRefreshTime"] = RefreshCycle;
                    // TryParse overwrites the initial 5 with 0 when it fails, which is why the <=
                    // 0 check is needed. For example, "abc" gives 0 and then 5, "-3" gives 5, and
                    // "12" stays 12.
                    int LogoutAfter = 5;
                    xn = xmlDocument.DocumentElement.SelectSingleNode("LogoutAfter");
                    if (xn != null)
                    {
                        int.TryParse(xn.InnerText, out LogoutAfter);
                    }
                    if (LogoutAfter <= 0)
                    {
                        LogoutAfter = 5;
                    }
                    retParams["LogoutAfter"] = LogoutAfter;
                    int lNodes = 0;
                    // Unlike the two values above, ID3 has no fallback: a missing or non-numeric
                    // value reports NoOfLicenses as 0.
                    xn = xmlDocument.DocumentElement.SelectSingleNode("ID3");
                    if (xn != null)
                    {
                        int.TryParse(xn.InnerText, out lNodes);
                    }
                    retParams["NoOfLicenses"] = lNodes;

                    // A new GUID is made on every successful check. InitLoginSession creates
                    // ADM_Login rows keyed by a GUID string of this form, and RefreshLoginSession
                    // later looks them up by it.
                    retParams["LoginGUID"] = Guid.NewGuid().ToString();
                    retParams["RetVal"] = true;
                    return retParams;
                }
                else
                {
                    retParams["ErrorMsg"] = "Please upload license at server.";
                    retParams["RetVal"] = false;
                    return retParams;
                }
            }
            catch (Exception ex)
            {
                // Catches Base64, XML, missing-signature and date-parsing failures alike; the
                // details go only to the log.
                retParams["ErrorMsg"] = "Error in license check.";
                Logger.ErrorLog("License", ex);
                retParams["RetVal"] = false;
                return retParams;
            }
        }

        /// <summary>
        /// Claims or reuses a login slot in ADM_Login for the caller's GUID by running one T-SQL
        /// batch, then maps the batch's AllowSession result to code 1 (allowed) or 0 with a
        /// message.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage InitLoginSession(string param)
        {
            // Runs DeleteTempFiles from the base class before every session initialisation.
            DeleteTempFiles();
            String message = "";

            // param is a JSON array read by position: [0] user name, [1] isEncr flag, [2] session
            // expiry in minutes, [3] system name or null, [4] GUID, [5] the count that ADM_Login
            // rows are compared against, [6] LCDBIndex, and an optional [7] that replaces the
            // remote host. Fewer than seven elements throw.
            ArrayList parameters = JsonConvert.DeserializeObject<ArrayList>(param);
            string uName = parameters[0].ToString();
            bool isEncr = Convert.ToBoolean(parameters[1]);
            int SessionExpireTime = Convert.ToInt32(parameters[2]);
            string SysName = parameters[3] != null ? parameters[3].ToString() : "";
            string GUID = parameters[4].ToString();
            int DBIndex = Convert.ToInt32(parameters[5]);
            int LCDBIndex = Convert.ToInt32(parameters[6]);
            // Element [7], when present, overrides REMOTE_HOST further down.
            string remoteHost = HttpContext.Current.Request.ServerVariables["REMOTE_HOST"];
            // The X-Forwarded-For header is preferred over REMOTE_ADDR when present. It is stored
            // as received, so it can hold a comma-separated chain of addresses.
            string userIP = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (string.IsNullOrEmpty(userIP))
            {
                userIP = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            }
            if (parameters.Count > 7)
                remoteHost = parameters[7].ToString();
            // Six minutes are added to the caller's expiry when computing the stale cutoff. For
            // example, SessionExpireTime 20 treats rows untouched for more than 26 minutes as
            // stale.
            int ClientSideExpTimeExtend = 6;
            StringBuilder query = new StringBuilder();
            // When isEncr is true, no batch is built and an empty string goes to GetAccessRights
            // below. Unless that call returns an AllowSession column anyway, the caller gets
            // "Error in creating login session".
            if (!isEncr)
            {
                // Strings are embedded with quotes doubled and integers are appended directly. A
                // known GUID is refreshed and allowed (1). Otherwise rows for LCDBIndex, excluding
                // the 'ACCESSRIGHTS' row, are counted. If the count is below [5], the session is
                // allowed; if not, the oldest row past the cutoff is deleted to make room. Then,
                // if the user's InstanceCount is nonzero and the user already has that many live
                // rows, the result is 2; otherwise a row is inserted. An unknown user leaves
                // @Instances NULL, so the limit test is not true and a row is inserted.
                query.Append(@"declare @Cnt int,@ExpiredGUID nvarchar(50),@AllowSession int,@GUID nvarchar(50),@CurrDate float,@UserID INT,@Instances INT,@InstancesExists INT,@LCDBIndex int
set @CurrDate= convert(float,dateadd(minute,-" + (SessionExpireTime + ClientSideExpTimeExtend) + @",getdate()))
set @AllowSession=0
set @GUID='" + GUID.Replace("'", "''") + @"'
set @LCDBIndex=" + LCDBIndex + @"
select top 1 @UserID=UserID,@Instances=InstanceCount from ADM_Users with(nolock) where UserName='" + uName.Replace("'", "''") + @"'
if exists(select [GUID] from ADM_Login with(nolock) where [GUID]=@GUID)
begin
	update ADM_Login 
	set LastAccessTime=convert(float,getdate()),UserID=@UserID
	where [GUID]=@GUID
    set @AllowSession=1
end
else
begin
	select @Cnt=count(*) from ADM_Login with(nolock) where LCDBIndex=@LCDBIndex and [GUID]!='ACCESSRIGHTS'
    if(@Cnt<" + DBIndex.ToString() + @")
		set @AllowSession=1
	else
	begin
		select top 1 @ExpiredGUID=[GUID] from ADM_Login with(nolock)
		where [GUID]!='ACCESSRIGHTS' and LCDBIndex=@LCDBIndex and LastAccessTime<@CurrDate
        order by LastAccessTime asc
		if @ExpiredGUID is not null
		begin
			delete from ADM_Login where [GUID]=@ExpiredGUID
			set @AllowSession=1
		end
	end
	if @AllowSession=1
	begin
        select @InstancesExists=COUNT(*) from ADM_Login with(nolock)
		where [GUID]!='ACCESSRIGHTS' and LCDBIndex=@LCDBIndex and LastAccessTime>=@CurrDate and UserID=@UserID
		if(@Instances!=0 and @Instances<=@InstancesExists)
			set @AllowSession=2
		else
		    INSERT INTO ADM_Login([GUID],[SysName],IPAddress,[Status],LoginTime,LastAccessTime,AccessRights,UserID,DBIndex,LCDBIndex)
		    VALUES(@GUID,'" + (remoteHost ?? "").Replace("'", "''") + @"','" + (userIP ?? "").Replace("'", "''") + @"',1,convert(float,getdate()),convert(float,getdate()),null,@UserID," + PACT.COMMON.SessionManager.CompanyIndex + @",@LCDBIndex)
	end
end
select @AllowSession AllowSession,@Instances Instances,@InstancesExists InstancesExists
");
            }
            long dbError;
            // Mode 4 of GetAccessRights runs the supplied batch. The result is used only if it has
            // an AllowSession column and at least one row.
            DataSet dsSession = new PACT.DBHandler.DBHandler().GetAccessRights(4, LCDBIndex, "", query.ToString(), out dbError);
            if (dsSession != null && dsSession.Tables.Count > 0 && dsSession.Tables[0].Columns.Contains("AllowSession") && dsSession.Tables[0].Rows.Count > 0)
            {
                // AllowSession 1 covers both a refreshed existing GUID and a newly inserted row;
                // either way the caller gets code 1 with an empty message.
                if (Convert.ToInt32(dsSession.Tables[0].Rows[0]["AllowSession"]) == 1)
                {
                    int count = Convert.ToInt32(dsSession.Tables[0].Rows[0]["Instances"]);
                    return GetResponse(message, 1);
                }
                else if (Convert.ToInt32(dsSession.Tables[0].Rows[0]["AllowSession"]) == 2)
                {
                    // 2 means the per-user InstanceCount was reached. With Instances 2, the
                    // message reads "Login sessions limit (2) exceeds for user".
                    message = "Login sessions limit (" + dsSession.Tables[0].Rows[0]["Instances"].ToString() + ") exceeds for user";
                }
                else
                {
                    // 0 means the pool was at its limit and no row was older than the stale
                    // cutoff, so nothing could be evicted.
                    message = "Login sessions not available";
                }
            }
            else
            {
                message = "Error in creating login session";
            }
            // Every path that did not return earlier answers with code 0 and the message chosen
            // above.
            return GetResponse(message, 0);
        }

        /// <summary>
        /// Passes a JSON array straight to the eight-argument GetAccessRights overload. Element [0]
        /// is the mode and [6] fills the second integer slot, which other calls fill with
        /// LCDBIndex. Elements [1], [2], [4] and [5] go in as strings, and an empty string stands
        /// in the slot where [3] would go.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetAccessRights(string param)
        {
            long dbError;
            // At least seven elements are required; a shorter array throws, and nothing here
            // catches it.
            ArrayList parameters = JsonConvert.DeserializeObject<ArrayList>(param);
            PACT.DBHandler.DBHandler DBHandler = new PACT.DBHandler.DBHandler();
            // dbError is not inspected; the DataSet is returned with an empty message and code 0
            // whatever happened.
            DataSet ds = DBHandler.GetAccessRights(Convert.ToInt32(parameters[0]), Convert.ToInt32(parameters[6]), parameters[1].ToString(), parameters[2].ToString(), "", parameters[4].ToString(), parameters[5].ToString(), out dbError);
            return GetResponse(new Tuple<DataSet, string, int>(ds, "", 0));
        }

        /// <summary>
        /// Keeps a login session alive by setting LastAccessTime on its ADM_Login row, so
        /// InitLoginSession does not treat the row as stale and evict it.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage RefreshLoginSession(string LoginGUID)
        {
            String message = "";
            StringBuilder query = new StringBuilder();
            // AllowSession stays 0 when the GUID has no row, for example after InitLoginSession
            // deleted it as stale or when it was never created.
            query.Append(@"declare @AllowSession bit,@GUID nvarchar(50)
set @AllowSession=0
set @GUID='" + (LoginGUID ?? "").Replace("'", "''") + @"'
if exists(select [GUID] from ADM_Login with(nolock) where [GUID]=@GUID)
begin
    update ADM_Login  set LastAccessTime=convert(float,getdate()) where [GUID]=@GUID
    set @AllowSession=1
end
select @AllowSession AllowSession
");
            long dbError;
            // LCDBIndex is passed as 0 here; the GUID alone identifies the row in the batch.
            DataSet dsSession = new PACT.DBHandler.DBHandler().GetAccessRights(4, 0, "", query.ToString(), out dbError);
            if (dsSession != null && dsSession.Tables.Count > 0 && dsSession.Tables[0].Columns.Contains("AllowSession") && dsSession.Tables[0].Rows.Count > 0)
            {
                if (Convert.ToInt32(dsSession.Tables[0].Rows[0]["AllowSession"]) == 1)
                {
                    return GetResponse("", 1);
                }
                else
                {
                    // The batch ran but found no row for the GUID, so the client is told to
                    // relaunch.
                    message = "Your session expired/terminated. Please relaunch.";
                }
            }
            else
            {
                // Logs the GUID whenever the first result cannot be used, before any retry.
                Logger.ErrorLog("Session ID Error: " + LoginGUID);
                // A retry happens only when there is no result set or the AllowSession column is
                // missing. A result with the column but zero rows goes straight to the message at
                // the end of this branch.
                if (dsSession == null || dsSession.Tables.Count == 0 || !dsSession.Tables[0].Columns.Contains("AllowSession"))
                {
                    // Blocks the request thread for 5 seconds and then reruns the same batch
                    // exactly once.
                    System.Threading.Thread.Sleep(5000);
                    dsSession = new PACT.DBHandler.DBHandler().GetAccessRights(4, 0, "", query.ToString(), out dbError);
                    if (dsSession != null && dsSession.Tables.Count > 0 && dsSession.Tables[0].Columns.Contains("AllowSession") && dsSession.Tables[0].Rows.Count > 0)
                    {
                        if (Convert.ToInt32(dsSession.Tables[0].Rows[0]["AllowSession"]) == 1)
                        {
                            return GetResponse("", 1);
                        }
                        else
                        {
                            message = "Your session expired/terminated. Please relaunch....";
                        }
                    }
                    else
                    {
                        // Messages ending in "...." come from the retry path; the single-period
                        // versions mean no retry was made. This lets logs and clients tell the two
                        // apart.
                        message = "Your session expired/terminated abnormally. Please relaunch....";
                    }
                }
                else
                {
                    // Reached when the first result had the AllowSession column but no rows, so no
                    // retry was attempted.
                    message = "Your session expired/terminated abnormally. Please relaunch.";
                }
            }
            return GetResponse(message, 0);
        }

        //Method to select user name login 
        [System.Web.Http.HttpGet]
        public HttpResponseMessage Login(string uname, string Password, int Flag)
        {
            // Flag 0 checks the user name and password against the stored user row, then returns
            // either that user's first table or an "ErrorMessage:" string. Flag 1 returns the
            // second table of the same lookup. Every outcome is sent with status 200, so callers
            // must look for the "ErrorMessage:" prefix.
            MelnoTor._0.Models.Login.LoginModel objLogin = new Models.Login.LoginModel();
            // Removes JSON-style quoting. The text "a\"b" becomes "a"b" after the replace, and
            // trimming the outer quotes leaves a"b. The password gets the same treatment.
            uname = uname.Replace("\\\"", "\"");
            uname = uname.Trim('"');
            Password = Password.Replace("\\\"", "\"");
            Password = Password.Trim('"');
            objLogin.UserName = uname.ToString();
            objLogin.PassWord = Password.ToString();
            string ErrorMessage = string.Empty;
            // Any Flag other than 0 or 1 gets "Invalid Credentials." without touching the
            // database.
            if (Flag == 0)
            {

                Logger.DebugLog("Login", "Login", "Login");
                if (objLogin.CompanyIndex < 1)
                {
                    // Company index 0 is used for the lookup, and the Flag 1 path below makes the
                    // same call.
                    ds = objAdministration.GetClientUserDetails(0, uname, out ret);
                }
                Logger.DebugLog("Login", "Administration", "Administration");
                #region Valid Credentials SessionManager
                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // An ErrorMessage column in the result marks a failure reported by the
                        // database; its text is passed to the caller behind the "ErrorMessage:"
                        // prefix.
                        if (ds.Tables[0].Columns.Contains("ErrorMessage"))
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ds.Tables[0].Rows[0]["ErrorMessage"].ToString());
                        }
                        else
                        {
                            //Decrypt password and compare
                            string encPassword = Decrypt(ds.Tables[0].Rows[0]);
                            // The password is checked before the status, so an inactive user who
                            // types a wrong password is told the password is incorrect.
                            if (encPassword != Password)
                            {
                                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:Password is Incorrect");
                            }
                            else if (ds.Tables[0].Rows[0]["Status"].ToString() != "Active")
                            {
                                // Status must equal "Active" exactly, including case; any other
                                // value blocks the login.
                                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:Username is inactive. Please contact your administrator");
                            }
                            else
                                return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
                        }
                    }
                    else
                    {
                        // An empty first table and a result with no tables get the same message,
                        // so a caller cannot tell an unknown user from a failed lookup.
                        return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:Invalid Credentials");
                    }
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:Invalid Credentials");
                }
                #endregion
            }
            else if (Flag == 1)
            {
                //Get company data.
                ds = objAdministration.GetClientUserDetails(0, uname, out ret);
                // Flag 1 needs at least two tables and reads the company list from the second one.
                if (ds.Tables.Count > 1)
                {
                    if (ds.Tables[1].Rows.Count > 0)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[1]);
                    }
                    else
                        return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:No Company Details.");
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:Invalid Credentials.");
                }
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:Invalid Credentials.");
            }
        }

        /// <summary>
        /// Returns the plain password for a user row. The result starts as the stored Password text
        /// and is decrypted only when an IsPassEncr column exists.
        /// </summary>
        public string Decrypt(DataRow dr)
        {
            string encPass = dr["Password"].ToString();
            // Without an IsPassEncr column, the stored value is returned unchanged and compared as
            // plain text.
            if (dr.Table.Columns.Contains("IsPassEncr"))
            {
                if (Convert.ToBoolean(dr["IsPassEncr"]))
                    encPass = Util.DecryptString(dr["Password"].ToString(), dr["UserName"].ToString());
                // When IsPassEncr is false, or when decrypting with the user name left the text
                // unchanged, decryption is tried again with an empty key.
                if (encPass == dr["Password"].ToString())
                    encPass = Util.DecryptString(dr["Password"].ToString(), "");
            }
            return encPass;
        }

        /// <summary>
        /// Encrypts the value of a "credentials" request header with a fixed key and wraps the
        /// result in a three-character prefix and suffix. DecryptString below strips exactly three
        /// characters from each end.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage EncryptString()
        {
            HttpRequestMessage reqMsg = Request;
            string retString = "";
            HttpRequestHeaders headers = reqMsg.Headers;
            if (headers.Contains("credentials"))
            {
                // If the header is repeated, only its first value is used.
                string credentials = headers.GetValues("credentials").First();
                if (credentials.ToString() != "")
                {
                    retString = Util.EncryptString(credentials.ToString(), "ENCRYPTION_KEY_PLACEHOLDER");
                }
                // Wrapping happens only when encryption produced more than one character. A
                // missing or empty header returns EncryptedString as "".
                if (retString.Length > 1)
                {
                    retString += "1Is";
                    retString = "Yk6" + retString;
                }
            }
            Dictionary<string, object> retParams = new Dictionary<string, object>();
            retParams.Add("EncryptedString", retString);
            retParams.Add("msg", "");
            return Request.CreateResponse(HttpStatusCode.OK, retParams);
        }

        /// <summary>
        /// Strips three characters from each end of the "credentials" header and decrypts the rest
        /// with an empty key, returning the result as DecryptString.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage DecryptString()
        {
            HttpRequestMessage reqMsg = Request;
            string retString = "";
            HttpRequestHeaders headers = reqMsg.Headers;
            if (headers.Contains("credentials"))
            {
                string credentials = headers.GetValues("credentials").First();
                // For "xxxABCDyyy", Substring leaves "ABCDyyy" and Remove leaves "ABCD". Values of
                // three characters or fewer are decrypted as they are. A 4- or 5-character value
                // leaves fewer than three characters, so Remove throws, and nothing here catches
                // it.
                if (credentials.Length > 3)
                {
                    credentials = credentials.Substring(3, credentials.Length - 3);
                    credentials = credentials.Remove(credentials.Length - 3);
                }
                // A six-character header reduces to "", so DecryptString comes back empty.
                if (credentials.ToString() != "")
                {
                    retString = Util.DecryptString(credentials.ToString(), "");
                }
            }
            Dictionary<string, object> retParams = new Dictionary<string, object>();
            retParams.Add("DecryptString", retString);
            retParams.Add("msg", "");
            return Request.CreateResponse(HttpStatusCode.OK, retParams);
        }

        //Checking the old password
        [System.Web.Http.HttpPost]
        public HttpResponseMessage CheckOldPassword([FromBody] RequestObj obj)
        {
            try
            {
                long ErrorMessage = 0;
                DBHandler dbhanlder = new DBHandler();
                // The body array is read by position: [0] is forwarded as the third lookup value,
                // and [1] is the password to compare against.
                ArrayList list = obj.getObjArray();
                ArrayList list_1 = new ArrayList();
                // The lookup list is [UserName, LangID, list[0]], in the order
                // GetClientUserDetails reads it.
                list_1.Add(obj.UserName);
                list_1.Add(obj.LangID);
                list_1.Add(list[0]);
                DataSet ds = dbhanlder.GetClientUserDetails(obj.CompanyIndex, list_1, ref ErrorMessage);
                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        if (!ds.Tables[0].Columns.Contains("ErrorMessage"))
                        {
                            //Decrypt password and compare
                            string encPassword = Util.DecryptString(ds.Tables[0].Rows[0]["Password"].ToString(), ds.Tables[0].Rows[0]["UserName"].ToString());
                            // Decrypts only with the UserName column as the key, unlike
                            // Decrypt(DataRow), which also tries an empty key and honours
                            // IsPassEncr.
                            if (encPassword != list[1].ToString())
                            {
                                return GetResponse("Invalid Password", 0);
                            }
                            return GetResponse("", 1);
                        }

                    }
                }
                // No tables, no rows, or an ErrorMessage column all end here as "Invalid Password"
                // with code 0.
                return GetResponse("Invalid Password", 0);
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + e.Message);
            }
        }

        /// <summary>
        /// Encrypts the new password in slot [2] with slot [1] as the key and writes it back into
        /// the same list before ResetPassword runs. CheckOldPassword decrypts with the stored
        /// UserName as the key, so the two agree only when slot [1] carries that name.
        /// </summary>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage ResetPassword([FromBody] RequestObj obj)
        {
            try
            {
                long ErrorMessage = 0;
                DBHandler dbhanlder = new DBHandler();
                ArrayList list = obj.getObjArray();
                list[2] = Util.EncryptString(list[2].ToString(), list[1].ToString());
                DataSet ds = dbhanlder.ResetPassword(obj.CompanyIndex, list, ref ErrorMessage);
                return GetDataSetResponse(ds, ErrorMessage);
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + e.Message);
            }
        }

        /// <summary>
        /// Returns the preferences table from AdminRepository with status 200 in every case,
        /// including when the table is null or empty or when an exception was logged.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetPreferences(int UserID, int RoleID, int LanguageID)
        {
            DataTable ds = null;
            try
            {
                MelnoTor._0.Models.AdminRepository obj = new Models.AdminRepository();
                ds = obj.Preferences(UserID, RoleID, LanguageID, PACT.COMMON.SessionManager.CompanyIndex);
                if ((ds != null) && (ds.Rows.Count > 0))
                {
                    return Request.CreateResponse(HttpStatusCode.OK, ds);

                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("RibbonGenerator:: GetRibbonView" + ex.StackTrace.ToString());
                return Request.CreateResponse(HttpStatusCode.OK, ds);
            }
            return Request.CreateResponse(HttpStatusCode.OK, ds);

        }
        /// <summary>
        /// Sends [UserID, CompanyID, 1] with company index 0, not SessionManager.CompanyIndex. The
        /// reply always carries code 1, together with whatever text the database returned.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage SetDefaultCompany(int UserID, int CompanyID)
        {
            long ErrorMessage;
            ArrayList list = new ArrayList();
            list.Add(UserID);
            list.Add(CompanyID);
            list.Add(1);
            DBHandler dbhanlder = new DBHandler();
            // The out error code is not used in the reply.
            string Errormessage = dbhanlder.SetDefaultCompany(0, list, out ErrorMessage);
            return GetResponse(Errormessage, 1);
        }
        /// <summary>
        /// The database call expects the values in this order: LocationID, UserID, RoleID,
        /// LanguageID.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetDivisions(int LocationID, int UserID, int RoleID, int LanguageID)
        {
            ArrayList list = new ArrayList();
            list.Add(LocationID);
            list.Add(UserID);
            list.Add(RoleID);
            list.Add(LanguageID);
            DBHandler dbhanlder = new DBHandler();
            DataSet ds = dbhanlder.GetDivisions(PACT.COMMON.SessionManager.CompanyIndex, list);
            return GetDataSetResponse(ds);
        }
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetFavorite(string objParams)
        {
            ArrayList list = JsonConvert.DeserializeObject<ArrayList>(objParams);
            DataSet ds = DBH.GetFavorites(PACT.COMMON.SessionManager.CompanyIndex, list);
            return GetDataSetResponse(ds);
        }

        /// <summary>
        /// Looks a user up by company, falling back to GetUserDetails when GetClientUserDetails
        /// returns no tables.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetClientUserDetails1(int CompanyIndex, string UserName, int LanguageID, string VersionNo)
        {
            Logger.InfoLog("Administration:: Entering GetUserDetails");
            long ErrorMessage = 0;
            DBHandler dbhanlder = new DBHandler();
            ArrayList Params = new ArrayList();
            // With company index 0 only [UserName, LanguageID] is sent; any other index also
            // appends VersionNo.
            if (CompanyIndex == 0)
            {
                Params.Add(UserName);
                Params.Add(LanguageID);
            }
            else
            {
                Params.Add(UserName);
                Params.Add(LanguageID);
                Params.Add(VersionNo);
            }
            DataSet ds = dbhanlder.GetClientUserDetails(CompanyIndex, Params, ref ErrorMessage);

            // On fallback, VersionNo is dropped so GetUserDetails gets two values. For example,
            // index 3 with ["u", 1, "v"] returns nothing and is retried as ["u", 1].
            if (ds.Tables.Count == 0)
            {
                if (Params.Count > 2)
                    Params.RemoveAt(2);
                ds = dbhanlder.GetUserDetails(CompanyIndex, Params, ref ErrorMessage);
            }
            Logger.InfoLog("AdminController:: Exiting GetUserDetails");
            return GetDataSetResponse(ds);
        }
        /// <summary>
        /// Sets the caller's UserID, RoleID and LanguageID on SessionManager, marks IsWeb, and then
        /// builds the list from those SessionManager values.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetCostCenterGridViewList(int UserID, int RoleID, int LanguageID, int CostCenterID, bool IsReportDB = false)
        {
            DataSet ds = new DataSet();
            try
            {
                // These values are written to SessionManager before the list is built, because the
                // list reads them back from there.
                PACT.COMMON.SessionManager.UserID = UserID;
                PACT.COMMON.SessionManager.LanguageID = LanguageID;
                PACT.COMMON.SessionManager.RoleID = RoleID;
                PACT.COMMON.SessionManager.IsWeb = true;
                ArrayList list = new ArrayList();
                list.Add(CostCenterID);
                list.Add(PACT.COMMON.SessionManager.UserID);
                list.Add(PACT.COMMON.SessionManager.RoleID);
                list.Add(PACT.COMMON.SessionManager.LanguageID);
                // IsReportDB is passed to the handler through its property rather than in the
                // list.
                DBHandler dbHandler = new DBHandler() { IsReportDB = IsReportDB };
                ds = dbHandler.GetCostCenterGridViewList(PACT.COMMON.SessionManager.CompanyIndex, list);
            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("RibbonGenerator:: GetRibbonView" + ex.StackTrace.ToString());
            }
            return GetDataSetResponse(ds);
        }
        /// <summary>
        /// Sends [UserID, LangID]; RoleID is taken as a parameter but not placed in the list.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetAllListViewsDef(int UserID, int RoleID, int LangID)
        {
            Logger.InfoLog("Administration:: Entering GetUserDetails");
            DBHandler dbhanlder = new DBHandler();
            ArrayList Params = new ArrayList();
            Params.Add(UserID);
            Params.Add(LangID);
            DataSet ds = dbhanlder.GetAllListViewsDef(PACT.COMMON.SessionManager.CompanyIndex, Params);
            Logger.InfoLog("Administration:: Exiting GetUserDetails");
            return GetDataSetResponse(ds);
        }

        /// <summary>
        /// Returns a copy of the user's first lookup table with every value as a string, plus an
        /// EmpSeqNos column. When the user record has an IndepDB column and an EmpCode, employee
        /// columns filled from COM_CC50051 are added.
        /// </summary>
        [System.Web.Http.HttpGet]

        public HttpResponseMessage GetUserCompanyDetails(string UserName)
        {
            UserName = UserName.Replace("\\\"", "\"");
            UserName = UserName.Trim('"');
            if (!Util.VerifyUser(UserName))
            {
                // A user name that fails VerifyUser gets a one-row table whose UserCompanyDetails
                // column holds "Failed", instead of the user data.
                DataTable dtfail = new DataTable();
                dtfail.Columns.Add("UserCompanyDetails");
                DataRow drfail;
                drfail = null;
                drfail = dtfail.NewRow();
                drfail["UserCompanyDetails"] = "Failed";
                dtfail.Rows.Add(drfail);
                return Request.CreateResponse(HttpStatusCode.OK, dtfail);
            }
            // The lookup uses SessionManager.CompanyIndex, and the code below assumes at least one
            // table comes back.
            DataSet ds = objAdministration.GetClientUserDetails(PACT.COMMON.SessionManager.CompanyIndex, UserName, out ret);

            int i;
            DataTable newdt = new DataTable("UserCompanyDetails");
            // Columns are added by name only, so every copied column is a string column.
            for (i = 0; i < ds.Tables[0].Columns.Count; i++)
            {
                newdt.Columns.Add(ds.Tables[0].Columns[i].ColumnName.ToString());
            }
            newdt.Columns.Add("EmpSeqNos");
            DataRow dr;
            String EmpCode = "";

            // The first row's UserID is written to SessionManager before GetEmpWhere runs further
            // down.
            if (ds != null && ds.Tables[0].Rows.Count > 0 && !string.IsNullOrEmpty(ds.Tables[0].Rows[0]["UserID"].ToString()))
            {
                PACT.COMMON.SessionManager.UserID = Convert.ToInt32(ds.Tables[0].Rows[0]["UserID"].ToString());

                // The employee columns are added only when IndepDB exists and the first row's
                // EmpCode is not empty. That single EmpCode is then used for every row.
                if (ds.Tables[0].Columns.Contains("IndepDB"))
                {
                    EmpCode = ds.Tables[0].Rows[0]["EmpCode"].ToString();
                    if (!string.IsNullOrEmpty(EmpCode))
                    {
                        newdt.Columns.Add("EmpID");
                        newdt.Columns.Add("EmpCode");
                        newdt.Columns.Add("EmpName");
                        newdt.Columns.Add("Attachments");
                        newdt.Columns.Add("RptManager");
                    }
                }
            }

            for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
            {
                dr = newdt.NewRow();
                // Any column named empid, in any case, is skipped, so EmpID is filled only from
                // the employee lookup below.
                for (i = 0; i < ds.Tables[0].Columns.Count; i++)
                    if (ds.Tables[0].Columns[i].ColumnName.ToLower().ToString() != "empid")
                    {
                        // Values are converted with ToString, so DBNull arrives as "".
                        dr[ds.Tables[0].Columns[i].ColumnName] = ds.Tables[0].Rows[j][i].ToString();
                    }

                if (!string.IsNullOrEmpty(EmpCode))
                {
                    // The employee lookup runs once per source row even though EmpCode is the same
                    // for all of them. Any failure is swallowed and leaves the employee columns
                    // empty.
                    try
                    {
                        PACT.COMMON.SessionManager.UserID = Convert.ToInt32(ds.Tables[0].Rows[0]["UserID"].ToString());

                        // STUFF with FOR XML PATH joins the employee's files into a
                        // comma-separated list of FileID~GUID~Extension~IsDefaultImage entries and
                        // removes the leading comma; ISNULL turns "no files" into "". The code is
                        // embedded with quotes doubled.
                        DataSet dsEmp = new ReportLayout().GetDataSet("SELECT C51.NodeID NodeID, C51.Code Code, C51.Name Name,"
                            + "ISNULL((STUFF((SELECT  ',' + CONVERT(NVARCHAR(100),F.FileID)+'~'+ CONVERT(NVARCHAR(200),F.GUID)+'~'+ CONVERT(NVARCHAR(5),F.FileExtension)+'~'+ CONVERT(NVARCHAR(5),F.IsDefaultImage)"
                                                 + " FROM COM_FILES F WHERE F.FEATUREID=50051 AND F.FEATUREPK=C51.NodeID FOR XML PATH('')),1,1,'')),'') Attachments,"
                            + "ISNULL(C51.RPTMANAGER,0) RptManager"
                            + " FROM COM_CC50051 C51 where "
                            + "  C51.Code='" + EmpCode.Replace("'", "''") + "'");

                        if (dsEmp != null && dsEmp.Tables.Count > 0 && dsEmp.Tables[0].Rows.Count > 0)
                        {
                            dr["EmpID"] = Convert.ToInt32(dsEmp.Tables[0].Rows[0]["NodeID"].ToString());
                            dr["EmpCode"] = Convert.ToString(dsEmp.Tables[0].Rows[0]["Code"].ToString());
                            dr["EmpName"] = Convert.ToString(dsEmp.Tables[0].Rows[0]["Name"].ToString());
                            dr["Attachments"] = Convert.ToString(dsEmp.Tables[0].Rows[0]["Attachments"].ToString());
                            dr["RptManager"] = Convert.ToString(dsEmp.Tables[0].Rows[0]["RptManager"].ToString());
                        }
                    }
                    catch (Exception e)
                    {
                    }
                   
                }
                
                // EmpSeqNos comes from SessionManager after GetEmpWhere runs. An empty value or
                // any exception stores "".
                try
                {
                    PACT.COMMON.SessionManager.GetEmpWhere();
                    if (!string.IsNullOrEmpty(PACT.COMMON.SessionManager.sEmpFilteredEmpSeqNos))//Permissions
                    {
                        dr["EmpSeqNos"] = Convert.ToString(PACT.COMMON.SessionManager.sEmpFilteredEmpSeqNos);
                    }
                    else
                    {
                        dr["EmpSeqNos"] = "";
                    }
                }
                catch (Exception e)
                {
                    dr["EmpSeqNos"] = "";
                }
                newdt.Rows.Add(dr);
            }
            return Request.CreateResponse(HttpStatusCode.OK, newdt);

        }
        /// <summary>
        /// Returns the fourth table of the user lookup, which assumes at least four tables come
        /// back. This method uses its own Administration instance rather than the field.
        /// </summary>
        [System.Web.Http.HttpGet]
        //Method to get Dim Location gridview
        public HttpResponseMessage GetDimLocations(string UserName)
        {
            PACT.MODEL.Administration objAdministration = new Administration();
            DataSet ds = objAdministration.GetClientUserDetails(PACT.COMMON.SessionManager.CompanyIndex, UserName, out ret);

            // Tables[3] throws when the lookup returns fewer than four tables.
            return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[3]);
        }
        /// <summary>
        /// Stores LocationID, UserID, RoleID and LanguageID on SessionManager and then returns the
        /// first table from GetDivisions.
        /// </summary>
        [System.Web.Http.HttpGet]
        //Method to get Dimension gridview
        public HttpResponseMessage GetDimDivision(long LocationID, int UserID, int RoleID, int LanguageID)
        {
            PACT.COMMON.SessionManager.LocationID = LocationID;
            PACT.COMMON.SessionManager.UserID = UserID;
            PACT.COMMON.SessionManager.RoleID = RoleID;
            PACT.COMMON.SessionManager.LanguageID = LanguageID;
            // GetDivisions takes no arguments, so the four values are handed to it only through
            // SessionManager.
            DataSet ds = objAdministration.GetDivisions();

            return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
        }

        /// <summary>
        /// Uses the shared DBH field. The values go in this order: CostCenterID, GridCCID, UserID,
        /// LangID.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetDimensionTabGridData(long CostCenterID, long GridCCID, int UserID, int LangID)
        {
            ArrayList Params = new ArrayList();
            Params.Add(CostCenterID);
            Params.Add(GridCCID);
            Params.Add(UserID);
            Params.Add(LangID);
            DataSet dsm = DBH.GetDimensionTabGridData(PACT.COMMON.SessionManager.CompanyIndex, Params);
            return GetDataSetResponse(dsm);
        }
        /// <summary>
        /// Slot [3] is sent as null and slot [4] as IsName. Web API chooses between the two
        /// GetCodeData overloads by whether the query supplies IsName or dt.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetCodeData(long CostCenter, long ParentID, string DataXML,bool IsName,bool IsGroupCode)
        {
            ArrayList list = new ArrayList();
            list.Add(CostCenter);
            list.Add(ParentID);
            list.Add(DataXML == null ? "" : DataXML);
            list.Add(null);
            list.Add(IsName);
            // In this overload IsGroupCode is sent as 1 or 0, while the dated overload below sends
            // a bool in the same slot.
            list.Add(IsGroupCode ? 1 : 0);

            DBHandler dbHandler = new DBHandler();
            DataSet ds = dbHandler.GetCodeData(PACT.COMMON.SessionManager.CompanyIndex, list);
            return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
        }
        /// <summary>
        /// Same six-slot layout as the overload above, but slot [3] carries the date and slot [4]
        /// is always false. Only the first row of the first table is returned.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetCodeData(long CostCenter, long ParentID, string DataXML, DateTime dt, bool IsGroupCode)
        {
            ArrayList list = new ArrayList();
            list.Add(CostCenter);
            list.Add(ParentID);
            list.Add(DataXML == null ? "" : DataXML);
            // The time of day is dropped, and the date is written as a two-digit day, the month
            // name abbreviated in the current culture, and a four-digit year.
            list.Add(dt.Date.ToString("dd MMM yyyy"));
            list.Add(false);
            list.Add(IsGroupCode);

            DBHandler dbHandler = new DBHandler();
            DataSet ds = dbHandler.GetCodeData(PACT.COMMON.SessionManager.CompanyIndex, list);
            // Rows[0] throws when the first table is empty; GetCodeData_2 checks for that and this
            // overload does not.
            return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0].Rows[0]);
        }
        /// <summary>
        /// The JSON array is forwarded exactly as received.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetAndDeleteDistCosts(string param)
        {
            DBHandler dbhanlder = new DBHandler();
            ArrayList Params = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhanlder.GetAndDeleteDistCosts(PACT.COMMON.SessionManager.CompanyIndex, Params);
            return GetDataSetResponse(ds);
        }
        /// <summary>
        /// Any exception is logged and answered with 500 carrying the InnerException, which may be
        /// null.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetDashBoardRoles(string param)
        {
            DataSet ds = null;
            try
            {                
                DBHandler dbhanlder = new DBHandler();
                ArrayList Params = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhanlder.GetDashBoardRoles(PACT.COMMON.SessionManager.CompanyIndex, Params);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Admin:: GetDashBoardRoles" + ex.StackTrace.ToString());
                // The response carries the inner exception only, not the outer one's message.
                return this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            return GetDataSetResponse(ds);

        }

        /// <summary>
        /// Returns the database message together with the error code it set.
        /// </summary>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage SaveDistCosts([FromBody] RequestObj obj)
        {
            try
            {
                long ErrorMessage = 0;
                DBHandler dbhanlder = new DBHandler();
                string message = dbhanlder.SaveDistCosts(PACT.COMMON.SessionManager.CompanyIndex, obj.getObjArray(), ref ErrorMessage);
                return GetResponse(message, ErrorMessage);
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + e.Message);
            }
        }
        /// <summary>
        /// The values go in this order: UserID, LanguageID. On an exception the stack trace is
        /// logged and null is returned instead of a response object.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetPDCDocs(string UserID, int LanguageID)
        {
            PACT.COMMON.Logger.InfoLog("Administration:: Inside getRoles");
            try
            {
                DBHandler dbhanlder = new DBHandler();
                ArrayList list = new ArrayList();
                list.Add(UserID);
                list.Add(LanguageID);
                DataSet ds = dbhanlder.GetPDCDocs(PACT.COMMON.SessionManager.CompanyIndex, list);
                return GetDataSetResponse(ds);
            }
            catch (Exception e)
            {
                PACT.COMMON.Logger.ErrorLog("Administration:: getRoles" + e.StackTrace);
                // null is returned here instead of an error response.
                return null;
            }
        }

        /// <summary>
        /// The JSON array goes straight to SetDefaultPDC; malformed JSON is caught and returned as
        /// "ErrorMessage:" text with 200.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage SetDefaultPDC(string param)
        {
            try
            {
                long ErrorMessage = 0;
                DBHandler dbhanlder = new DBHandler();
                ArrayList Params = JsonConvert.DeserializeObject<ArrayList>(param);
                string Message = dbhanlder.SetDefaultPDC(PACT.COMMON.SessionManager.CompanyIndex, Params, ref ErrorMessage);
                return GetResponse(Message, ErrorMessage);
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + e.Message);
            }
        }

        /// <summary>
        /// Sends [DimID, LanguageID]; any exception is answered with status 200 and the text "Error
        /// Occured ".
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage getLocationRoles(string DimID, int LanguageID)
        {
            PACT.COMMON.Logger.InfoLog("Administration:: Inside getRoles");
            try
            {
                DBHandler dbhanlder = new DBHandler();

                ArrayList list = new ArrayList();
                list.Add(DimID);
                list.Add(LanguageID);
                DataSet ds = dbhanlder.GetLocationRoles(PACT.COMMON.SessionManager.CompanyIndex, list);
                return GetDataSetResponse(ds);
            }
            catch (Exception e)
            {
                PACT.COMMON.Logger.ErrorLog("Administration:: getRoles" + e.StackTrace);
                // The status stays 200, so callers must check the text to detect the failure.
                return Request.CreateResponse(HttpStatusCode.OK, "Error Occured ");
            }
        }

        /// <summary>
        /// The database call expects the values in this order: IsPDC, UserID, LanguageID.
        /// </summary>
        [System.Web.Http.HttpGet]
        //Get Default PDC Documents.
        public HttpResponseMessage GetDefaultPDC(string UserID, int LanguageID, int IsPDC)
        {
            PACT.COMMON.Logger.InfoLog("Administration:: Entering GetDefaultPDC");
            ArrayList list = new ArrayList();
            list.Add(IsPDC);
            list.Add(UserID);
            list.Add(LanguageID);
            DBHandler dbhanlder = new DBHandler();
            PACT.COMMON.Logger.InfoLog("Administration:: Exiting GetDefaultPDC");
            DataSet ds = null;
            ds = dbhanlder.GetDefaultPDC(PACT.COMMON.SessionManager.CompanyIndex, list);
            return GetDataSetResponse(ds);

        }

        /// <summary>
        /// The values go in this order: AccountID, XML, Mode, CompanyGUID, UserName, UserID,
        /// LanguageID. A null or empty XML is sent as "".
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage BankStmtBalance(string UserID, string UserName, string CompanyGUID, int LanguageID, long AccountID, string XML, int Mode)
        {
            PACT.COMMON.Logger.InfoLog("Administration:: Entering SetDefaultPDC");
            long ErrorMessage = 0;
            ArrayList list = new ArrayList();
            list.Add(AccountID);
            if (string.IsNullOrEmpty(XML))
                XML = "";
            list.Add(XML);
            list.Add(Mode);
            list.Add(CompanyGUID);
            list.Add(UserName);
            list.Add(UserID);
            list.Add(LanguageID);
            DBHandler dbhanlder = new DBHandler();
            DataSet ds = null;
            PACT.COMMON.Logger.InfoLog("Administration:: Exiting SetDefaultPDC");
            ds = dbhanlder.BankStmtBalance(PACT.COMMON.SessionManager.CompanyIndex, list, ref ErrorMessage);
            return GetDataSetResponse(ds);
        }

        /// <summary>
        /// The list has a fixed layout: ProfileId, three empty strings, 1, 0, IsGet, UserName,
        /// UserID, LanguageID. The filler values hold their positions so the later values land
        /// where the database call expects them.
        /// </summary>
        [System.Web.Http.HttpGet]
        //Get File Import Settings.
        public HttpResponseMessage GetImportDetails(string UserID, string UserName, int LanguageID, long ProfileId, bool IsGet)
        {
            PACT.COMMON.Logger.InfoLog("Administration:: Entering GetImportDetails");
            ArrayList list = new ArrayList();
            list.Add(ProfileId);
            list.Add(string.Empty);
            list.Add(string.Empty);
            list.Add(string.Empty);
            list.Add(1);
            list.Add(0);
            list.Add(IsGet);
            list.Add(UserName);
            list.Add(UserID);
            list.Add(LanguageID);
            DBHandler dbhanlder = new DBHandler();
            DataSet ds = dbhanlder.GetImportDetails(PACT.COMMON.SessionManager.CompanyIndex, list);
            return GetDataSetResponse(ds);

        }

        /// <summary>
        /// The values go in this order: Type, NoteID, Note (null becomes ""), UserName.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage StickNotes(string UserName, int Type, long NoteID, string Note)
        {
            long ErrorMessage = 0;
            ArrayList list = new ArrayList();
            list.Add(Type);
            list.Add(NoteID);
            if (string.IsNullOrEmpty(Note))
                Note = "";
            list.Add(Note);
            list.Add(UserName);

            DBHandler dbhanlder = new DBHandler();
            DataSet ds = dbhanlder.StickNotes(PACT.COMMON.SessionManager.CompanyIndex, list, ref ErrorMessage);
            return GetDataSetResponse(ds);

        }

        /// <summary>
        /// Builds the eleven-slot list for mode 1 of GetAssign from a JSON array: mode, RoleID,
        /// FeatureID, three empty strings, two variable slots, Remarks, MapGUID, LocationID.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetAssign(string param)
        {
            string MapGUID = "0";
            string Remarks = "";
            int LocationID = 0;
            bool IsAddMaster = false;
            bool IsEditMaster = false;
            int UserID = 0;
            string Buildings = "";
            string CloseWorkFlows = "";
            int RoleID = 0;
            long FeatureID = 0;

            ArrayList Params = JsonConvert.DeserializeObject<ArrayList>(param);
            // The array is read only when its first element is numerically above 0; otherwise
            // MapGUID stays "0" and every other value keeps its default. A non-numeric first
            // element throws before the try block.
            if (Params.Count > 0 && Convert.ToInt32(Params[0]) > 0)
            {
                MapGUID = Convert.ToString(Params[0]);
                Remarks = Convert.ToString(Params[1]);
                LocationID = Convert.ToInt32(Params[2]);
                IsAddMaster = Convert.ToBoolean(Params[3]);
                IsEditMaster = Convert.ToBoolean(Params[4]);
                UserID = Convert.ToInt32(Params[5]);
                Buildings = Convert.ToString(Params[6]);
                CloseWorkFlows = Convert.ToString(Params[7]);
                RoleID = Convert.ToInt32(Params[8]);
                FeatureID = Convert.ToInt32(Params[9]);
            }

            ArrayList list = new ArrayList();
            list.Add(1);
            list.Add(RoleID);
            list.Add(FeatureID);
            list.Add("");
            list.Add("");
            list.Add("");
            // When MapGUID is 1, both variable slots are null. Otherwise slot 6 holds
            // CloseWorkFlows when IsAddMaster is set, and null when it is not.
            if (Convert.ToInt32(MapGUID) != 1)
            {
                if (IsAddMaster)
                {
                    list.Add(CloseWorkFlows);
                }
                else
                {
                    list.Add(null);
                }
                // Slot 7 holds the UserID as text when IsEditMaster is set and UserID > 0,
                // Buildings when IsEditMaster is set with no user, and null otherwise. For
                // example, [3,"r",10,true,false,0,"b","c",2,5] gives slot 6 "c" and slot 7 null.
                if (IsEditMaster)
                {
                    if (UserID > 0)
                    {
                        list.Add(UserID.ToString());
                    }
                    else
                    {
                        list.Add(Buildings);
                    }
                }
                else
                {
                    list.Add(null);
                }
            }
            else
            {
                list.Add(null);
                list.Add(null);
            }

            list.Add(Remarks);
            list.Add(MapGUID);
            list.Add(LocationID);
            // Exceptions from the database call are logged and null is returned.
            try
            {
                DBHandler dbhanlder = new DBHandler();
                DataSet ds = dbhanlder.GetAssign(PACT.COMMON.SessionManager.CompanyIndex, list);
                return GetDataSetResponse(ds);
            }
            catch (Exception e)
            {
                PACT.COMMON.Logger.ErrorLog("Administration:: GetAssign" + e.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// Builds the same eleven-slot layout as GetAssign but with mode 2. Users, Buildings and
        /// CloseWorkFlows go in slots 3 to 5, and slots 6 and 7 are always null.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage SetAssign(string param)
        {
            string MapGUID = "";
            string Remarks = "";
            int LocationID = 0;
            int RoleID = 0;
            long FeatureID = 0;
            string Buildings = "";
            string CloseWorkFlows = "";
            string Users = "";
            ArrayList Params = JsonConvert.DeserializeObject<ArrayList>(param);
            // The array positions differ from GetAssign: [3] is RoleID, [4] FeatureID and [5]
            // Users. When the first element is not above 0, MapGUID stays "".
            if (Params.Count > 0 && Convert.ToInt32(Params[0]) > 0)
            {
                MapGUID = Convert.ToString(Params[0]);
                Remarks = Convert.ToString(Params[1]);
                LocationID = Convert.ToInt32(Params[2]);
                RoleID = Convert.ToInt32(Params[3]);
                FeatureID = Convert.ToInt32(Params[4]);
                Users = Convert.ToString(Params[5]);
                Buildings = Convert.ToString(Params[6]);
                CloseWorkFlows = Convert.ToString(Params[7]);
            }

            ArrayList list = new ArrayList();
            // Mode 2 in slot 0 is what separates a save from the mode-1 read in GetAssign.
            list.Add(2);
            list.Add(RoleID);
            list.Add(FeatureID);
            list.Add(Users);
            list.Add(Buildings);
            list.Add(CloseWorkFlows);
            list.Add(null);
            list.Add(null);
            list.Add(Remarks);
            list.Add(MapGUID);
            list.Add(LocationID);
            // Starts at -1, so an exception thrown before SetAssign assigns it is reported with
            // code -1.
            long ErrorMessage = -1;
            try
            {
                DBHandler dbhanlder = new DBHandler();
                string message = dbhanlder.SetAssign(PACT.COMMON.SessionManager.CompanyIndex, list, ref ErrorMessage);
                return GetResponse(message, ErrorMessage);
            }
            catch (Exception e)
            {
                PACT.COMMON.Logger.ErrorLog("Administration:: SetAssign" + e.StackTrace);
                return GetResponse("Error", ErrorMessage);
            }
        }
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetCCCCMap(string RoleID, int LanguageID, string param)
        {
            try
            {
                ArrayList objArr = JsonConvert.DeserializeObject<ArrayList>(param);
                ArrayList list = new ArrayList();
                list.AddRange(objArr);
                // RoleID and LanguageID are appended after every element of the incoming array, so
                // their positions depend on its length.
                list.Add(RoleID);
                list.Add(LanguageID);
                DBHandler dbhanlder = new DBHandler();
                DataSet ds = dbhanlder.GetCCCCMap(PACT.COMMON.SessionManager.CompanyIndex, list);
                return GetDataSetResponse(ds);
            }
            catch (Exception e)
            {
                PACT.COMMON.Logger.ErrorLog("Administration:: SetCCCCMap" + e.StackTrace);
                return null;
            }

        }
        /// <summary>
        /// Builds a query over enabled ADM_FEATURES rows with FeatureID above 50000 and sends
        /// [Query, UserID, LanguageID] to GetDataSet.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetTableData(int UserID, int LanguageID, long ParentID)
        {
            try
            {
                DBHandler DBHandler = new DBHandler();
                string Query = string.Empty;

                ArrayList Params = new ArrayList();

                // ParentID 7 is added to the above-50000 set instead of being excluded.
                if (ParentID == 7)
                {
                    Query = " SELECT FEATUREID,Name FROM ADM_FEATURES WHERE ((FeatureID > 50000) or   FeatureID   in (" + ParentID + ") ) AND IsEnabled=1  ";
                }
                else
                {
                    // Every other ParentID is excluded by "not in". ParentID is a long, so only
                    // digits are concatenated.
                    Query = "SELECT FEATUREID,Name FROM ADM_FEATURES WHERE ((FeatureID > 50000) AND IsEnabled=1 AND FeatureID not in(" + ParentID + ") ";
                    // FeatureID 7 is added only when ParentID is 2 and the "Dimension List"
                    // preference has "2" as an exact comma-separated item; " 2" with a space does
                    // not match. The appended "or" sits inside the outer parentheses, so feature 7
                    // is included whatever its IsEnabled value.
                    if (PACT.COMMON.SessionManager.Preferences.ContainsKey("Dimension List") && PACT.COMMON.SessionManager.Preferences["Dimension List"].Split(',').Contains(ParentID.ToString()) && ParentID == 2)
                    {
                        Query += "or FeatureID=7)";
                    }
                    else
                    {
                        Query += ")";
                    }
                }

                // GetDataSet expects the SQL text first, then UserID and LanguageID.
                Params.Add(Query);
                Params.Add(UserID);
                Params.Add(LanguageID);
                DataSet ds = DBHandler.GetDataSet(PACT.COMMON.SessionManager.CompanyIndex, Params);
                PACT.COMMON.Logger.InfoLog("Product:: Exiting GetProductData");
                return GetDataSetResponse(ds);
            }
            catch (Exception e)
            {
                PACT.COMMON.Logger.ErrorLog("Product:: GetProductData" + e.StackTrace);
                return null;
            }
        }



        /// <summary>
        /// Deserialization happens before the try block, so malformed JSON throws instead of
        /// returning null.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetCurrencies(string param)
        {
            PACT.COMMON.Logger.InfoLog("Administration:: Inside GetControls");
            ArrayList list = JsonConvert.DeserializeObject<ArrayList>(param);
            try
            {
                DBHandler dbhanlder = new DBHandler();
                DataSet ds = dbhanlder.GetCurrencies(PACT.COMMON.SessionManager.CompanyIndex, list);
                return GetDataSetResponse(ds);
            }
            catch (Exception e)
            {
                PACT.COMMON.Logger.ErrorLog("Administration:: GetControls" + e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Calls the stored procedure spCOM_GetDenominationDetails through GetData with
        /// [CurrencyID, UserID, LanguageID].
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetDenominations(int UserID, int LanguageID, string CurrencyID)
        {
            PACT.COMMON.Logger.InfoLog("ControlGenerator:: Inside GetScreenInfo");
            try
            {
                DBHandler dbhanlder = new DBHandler();
                ArrayList list = new ArrayList();
                list.Add(CurrencyID);
                list.Add(UserID);
                list.Add(LanguageID);
                // The procedure name is passed as text, so GetData runs whichever procedure is
                // named here with the list as its arguments.
                DataSet ds = dbhanlder.GetData(PACT.COMMON.SessionManager.CompanyIndex, list, "spCOM_GetDenominationDetails");
                return GetDataSetResponse(ds);
            }
            catch (Exception e)
            {
                PACT.COMMON.Logger.ErrorLog("ControlGenerator:: GetScreenInfo" + e.StackTrace);
                return null;
            }

        }

        /// <summary>
        /// Body field p1 must hold a JSON array as text. It is parsed outside the try block, so
        /// invalid JSON throws instead of returning "Error".
        /// </summary>
        [System.Web.Http.HttpPost]
        //Method to Save Currency Details
        public HttpResponseMessage SetCurrencies([FromBody] RequestObj obj)
        {
            string Message = string.Empty;

            PACT.COMMON.Logger.InfoLog("Administration:: Inside SetCurrencies");
            long ErrorMessage = -1;

            // ErrorMessage is still -1 if SetCurrencies throws, and that value is sent together
            // with "Error".
            ArrayList list = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            try
            {
                DBHandler dbhanlder = new DBHandler();
                Message = dbhanlder.SetCurrencies(PACT.COMMON.SessionManager.CompanyIndex, list, ref ErrorMessage);

                PACT.COMMON.Logger.InfoLog("Administration:: Success: DBH.SetCurrencies " + ErrorMessage);

                return GetResponse(Message, ErrorMessage);
            }
            catch (Exception e)
            {
                Message = "Error";

                PACT.COMMON.Logger.ErrorLog("Administration:: SetCurrencies" + e.StackTrace);

                return GetResponse(Message, ErrorMessage);
            }

        }

        /// <summary>
        /// The values go in this order: CurrencyID, xml, Attachmentxml, CompanyGUID, UserName,
        /// UserID, LanguageID. The result is saved through SetDenominations.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage SaveDenominations(int UserID, string UserName, string CompanyGUID, int LanguageID, string CurrencyID, string xml, string Attachmentxml)
        {
            PACT.COMMON.Logger.InfoLog("ControlGenerator:: Inside GetScreenInfo");
            try
            {
                DBHandler dbhanlder = new DBHandler();
                ArrayList list = new ArrayList();
                list.Add(CurrencyID);
                list.Add(xml);
                list.Add(Attachmentxml);
                list.Add(CompanyGUID);
                list.Add(UserName);
                list.Add(UserID);
                list.Add(LanguageID);
                long ErrorMessage;
                string msg = dbhanlder.SetDenominations(PACT.COMMON.SessionManager.CompanyIndex, list, out ErrorMessage);
                return GetResponse(msg, ErrorMessage);
            }
            catch (Exception e)
            {
                PACT.COMMON.Logger.ErrorLog("ControlGenerator:: GetScreenInfo" + e.StackTrace);
                return null;
            }

        }
        /// <summary>
        /// The JSON array goes straight to GetLookupDataByType; there is no exception handling
        /// here.
        /// </summary>
        [System.Web.Http.HttpGet]
        //Method to Get LookUp Data for Controls
        public HttpResponseMessage GetLookupDataByType(string param)
        {
            DBHandler dbhanlder = new DBHandler();
            ArrayList Params = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhanlder.GetLookupDataByType(PACT.COMMON.SessionManager.CompanyIndex, Params);
            return GetDataSetResponse(ds);
        }

        /// <summary>
        /// The JSON array goes straight to GetDimensionMappingByFilter; there is no exception
        /// handling here.
        /// </summary>
        [System.Web.Http.HttpGet]
        //Method to Get Dimension Mapping gridview
        public HttpResponseMessage GetDimensionMappingByFilter(string param)
        {
            DBHandler dbhanlder = new DBHandler();
            ArrayList Params = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhanlder.GetDimensionMappingByFilter(PACT.COMMON.SessionManager.CompanyIndex, Params);
            return GetDataSetResponse(ds);
        }

        /// <summary>
        /// The database call expects the values in this order: FileID, RoleID, LanguageID.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage DeleteAttachment(int RoleID, int LanguageID, long FileID)
        {
            ArrayList list = new ArrayList();
            list.Add(FileID);
            list.Add(RoleID);
            list.Add(LanguageID);

            DBHandler dbhanlder = new DBHandler();
            long ErrorMessage;
            string message = dbhanlder.DeleteAttachment(PACT.COMMON.SessionManager.CompanyIndex, list, out ErrorMessage);

            return GetResponse(message, ErrorMessage);
        }

        /// <summary>
        /// The JSON array goes straight to GetLookupTypes.
        /// </summary>
        [System.Web.Http.HttpGet]
        //Method to Get LookUpType GridView
        public HttpResponseMessage GetLookupTypes(string param)
        {

            DBHandler dbhanlder = new DBHandler();
            ArrayList Params = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = dbhanlder.GetLookupTypes(PACT.COMMON.SessionManager.CompanyIndex, Params);
            return GetDataSetResponse(ds);
        }


        /// <summary>
        /// Makes exactly the same SetLookup call with the same arguments as the SetLookup action
        /// below, so the two endpoints behave the same way.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage UpdateLookups(string param)
        {
            DBHandler dbhanlder = new DBHandler();
            ArrayList Params = JsonConvert.DeserializeObject<ArrayList>(param);
            long ErrorMessage;
            string message = dbhanlder.SetLookup(PACT.COMMON.SessionManager.CompanyIndex, Params, out ErrorMessage);

            return GetResponse(message, ErrorMessage);
        }

        /// <summary>
        /// The JSON array goes to DBHandler.SetLookup, and the message and code come back through
        /// GetResponse.
        /// </summary>
        [System.Web.Http.HttpGet]
        //Method to Save Lookup
        public HttpResponseMessage SetLookup(string param)
        {
            DBHandler dbhanlder = new DBHandler();
            ArrayList Params = JsonConvert.DeserializeObject<ArrayList>(param);
            long ErrorMessage;
            string message = dbhanlder.SetLookup(PACT.COMMON.SessionManager.CompanyIndex, Params, out ErrorMessage);

            return GetResponse(message, ErrorMessage);
        }
        /// <summary>
        /// The JSON array goes to DeleteLookup, and the message and code come back through
        /// GetResponse.
        /// </summary>
        [System.Web.Http.HttpGet]
        //Method to Delete Lookup
        public HttpResponseMessage DeleteLookup(string param)
        {
            DBHandler dbhanlder = new DBHandler();
            ArrayList Params = JsonConvert.DeserializeObject<ArrayList>(param);
            long ErrorMessage;
            string message = dbhanlder.DeleteLookup(PACT.COMMON.SessionManager.CompanyIndex, Params, out ErrorMessage);

            return GetResponse(message, ErrorMessage);
        }

        /// <summary>
        /// Forwards the body array to SetUserFromContact; an exception is returned as
        /// "ErrorMessage:" text with 200.
        /// </summary>
        [System.Web.Http.HttpPost]
        //Method to create user from Contact.
        public HttpResponseMessage CreateUserFromContact([FromBody] RequestObj obj)
        {
            DataSet ds = null;
            try
            {
                long ErrorMessage = 0;
                DBHandler dbhanlder = new DBHandler();
                ds = dbhanlder.SetUserFromContact(PACT.COMMON.SessionManager.CompanyIndex, obj.getObjArray(), ref ErrorMessage);
                return GetDataSetResponse(ds, ErrorMessage);
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + e.Message);
            }
        }

        /// <summary>
        /// Has no verb attribute; Web API maps it to GET because the method name starts with "Get".
        /// Failures are answered with 500 and the inner exception.
        /// </summary>
        public HttpResponseMessage GetRegisters(string param)
        {
            DataSet ds = null;
            try
            {               
                DBHandler dbhanlder = new DBHandler();
                ArrayList Params = JsonConvert.DeserializeObject<ArrayList>(param);
                ds = dbhanlder.GetRegisters(PACT.COMMON.SessionManager.CompanyIndex, Params);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Admin:: GetRegisters" + ex.StackTrace.ToString());
                return this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            return GetDataSetResponse(ds);

        }

        /// <summary>
        /// Forwards the body array to DBHandler.POSLogin and returns the DataSet with its error
        /// code.
        /// </summary>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage POSLogin([FromBody] RequestObj obj)
        {
            DataSet ds = null;
            try
            {
                long ErrorMessage = 0;
                DBHandler dbhanlder = new DBHandler();
                ds = dbhanlder.POSLogin(PACT.COMMON.SessionManager.CompanyIndex, obj.getObjArray(), ref ErrorMessage);
                return GetDataSetResponse(ds, ErrorMessage);
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + e.Message);
            }
        }

        /// <summary>
        /// Has no verb attribute; the "Get" prefix makes it a GET action. Unlike GetCodeData,
        /// DataXML is passed as given, which may be null.
        /// </summary>
        public HttpResponseMessage GetCodeData_2(long CostCenter, long ParentID, string DataXML, DateTime dt, bool IsGroupCode)
        {
            ArrayList list = new ArrayList();
            list.Add(CostCenter);
            list.Add(ParentID);
            list.Add(DataXML);
            list.Add(dt.Date.ToString("dd MMM yyyy"));
            list.Add(false);
            list.Add(IsGroupCode);

            DBHandler dbHandler = new DBHandler();
            DataSet ds = dbHandler.GetCodeData(PACT.COMMON.SessionManager.CompanyIndex, list);
            // An empty array is returned instead of throwing when there is no table or no row.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
            else
                return Request.CreateResponse(HttpStatusCode.OK, new string[] { });
        }

        /// <summary>
        /// Forwards the JSON array to GetConfigValues and returns the DataSet.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetConfig(string al)
        {
            ArrayList _al = JsonConvert.DeserializeObject<ArrayList>(al);
            DBHandler dbhanlder = new DBHandler();
            DataSet ds = dbhanlder.GetConfigValues(PACT.COMMON.SessionManager.CompanyIndex, _al);
            return GetDataSetResponse(ds);

        }
    }
}
