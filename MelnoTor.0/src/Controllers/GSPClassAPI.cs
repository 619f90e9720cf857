/*
 * Sends return data to a remote tax service over HTTP and hands the raw response text back to the
 * caller. Each of PUTData, POSTData and GetData first calls POSTGSPAuthorization, which exchanges
 * the decrypted app id and secret for an access token. That token is then sent as a Bearer header,
 * so every data call makes two HTTP requests. The base URLs come from application settings, and
 * the state code header is always the first two characters of the gstin. Nothing is cached between
 * calls, and no state is shared apart from configuration.
 */
#region NameSpaces
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using PACT.COMMON;
using PACT.VIEWMODEL;
using System.Configuration;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Newtonsoft.Json;
using System.Web;
#endregion
namespace MelnoTor._0.Controllers
{
    internal class GSPClassAPI
    {
        
        #region Properties
        /// <summary>
        /// Reads and decrypts the setting on every access, so a changed config value is picked up
        /// without caching.
        /// </summary>
        public string gspappid { get { return Util.DecryptString(ConfigurationManager.AppSettings["gspappid"], ""); } }
        public string gspappsecret { get { return Util.DecryptString(ConfigurationManager.AppSettings["gspappsecret"], ""); } }
        #endregion

        #region Posting GSP Authorization 
        /// <summary>
        /// Returns the access_token from a JSON reply. If the call fails with a server response, it
        /// returns that response body instead. It returns null when the reply is not JSON-looking
        /// or the call fails without a response. Exceptions other than WebException propagate to
        /// the caller.
        /// </summary>
        public string POSTGSPAuthorization()
        {

            HttpWebRequest request;
            StreamReader sr;
            string url = "";
            try
            {
                url = ConfigurationManager.AppSettings["GSP_APIURLAUTH"];
                request = (HttpWebRequest)WebRequest.Create(url);
                // The POST carries no body; the credentials travel only as headers.
                request.Method = "POST";
                request.Headers.Add("gspappid", gspappid);
                request.Headers.Add("gspappsecret", gspappsecret);
                sr = new StreamReader(request.GetResponse().GetResponseStream());
                var objJson = sr.ReadToEnd();
                // Only text starting with "{" is deserialized, so a plain-text or empty reply
                // falls through to the null return.
                if (objJson != null && objJson.StartsWith("{"))
                {
                    GSPAuthorization objGSPAuthorization = JsonConvert.DeserializeObject<GSPAuthorization>(objJson);
                    if (objGSPAuthorization != null)
                    {
                        return objGSPAuthorization.access_token;
                    }
                }
            }
            catch (WebException webex)
            {
                if (webex.Response != null)
                {
                    HttpWebResponse myWebResponse = webex.Response as HttpWebResponse;
                    StreamReader objeb = new StreamReader(myWebResponse.GetResponseStream());
                    // The error body is returned in place of a token, so callers place it after
                    // "Bearer " unchanged.
                    return objeb.ReadToEnd();
                }
            }
            return null;

        }
        #endregion

        #region PUT GST Data

        /// <summary>
        /// Example: urlPrifix "GSTR1" and action "RETSAVE" build
        /// "&lt;GSP_APIURL&gt;/gstr1?action=RETSAVE". A gstin shorter than two characters makes
        /// Substring throw ArgumentOutOfRangeException, which is not caught here.
        /// </summary>
        public string PUTData(string urlPrifix, string username, string action, string gstin, string ret_period, string otp, string requestid, string data)
        {

            HttpWebRequest request;
            StreamReader sr;
            string url = "";
            string Token = "";
            try
            {
                url = ConfigurationManager.AppSettings["GSP_APIURL"] + "/" + urlPrifix.ToLower() + "?action=" + action;
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "PUT";
                request.Headers.Add("username", username);
                // The state-cd header is the two-character prefix of the gstin, e.g. "27" from a
                // gstin beginning "27".
                request.Headers.Add("state-cd", gstin.Substring(0, 2));
                request.Headers.Add("gstin", gstin);
                request.Headers.Add("ret_period", ret_period);
                request.Headers.Add("requestid", requestid);

                // The otp header is added only when otp is not the empty string, so calls without
                // an OTP send no otp header at all.
                if (otp != "")
                {
                    request.Headers.Add("otp", otp);
                }
                // A fresh token is requested on every call. If authorization failed, the error
                // text or an empty value ends up in the header.
                Token = POSTGSPAuthorization();
                request.Headers.Add("Authorization", "Bearer " + Token);
                Logger.DebugLog("PUTData : url: " + url);
                Logger.DebugLog("PUTData : username: " + username);
                Logger.DebugLog("PUTData : state-cd: " + gstin.Substring(0, 2));
                Logger.DebugLog("PUTData : gstin: " + gstin);
                Logger.DebugLog("PUTData : ret_period: " + ret_period);
                Logger.DebugLog("PUTData : requestid: " + requestid);
                // The OTP value is masked in the log, and only its presence is recorded.
                Logger.DebugLog("PUTData : otp: " + (string.IsNullOrEmpty(otp) ? "" : "***"));

                // Unlike POSTData, the body is always written here, so data must not be null for
                // Encoding.GetBytes to succeed.
                byte[] byteArray = Encoding.UTF8.GetBytes(data);

                // ContentLength has to be set before GetRequestStream is opened, and all headers
                // must already be in place, because they cannot change once the body stream is
                // open.
                request.ContentLength = byteArray.Length;
                request.GetRequestStream().Write(byteArray, 0, byteArray.Length);

                sr = new StreamReader(request.GetResponse().GetResponseStream());

                return sr.ReadToEnd();
            }
            catch (WebException webex)
            {
                // The token is masked, but the full request body is written to the error log.
                Logger.ErrorLog("GSP PutData : URL: " + url + Environment.NewLine + "TOKEN: " + (string.IsNullOrEmpty(Token) ? "" : "***") + Environment.NewLine + data, webex);
                if (webex.Response != null)
                {
                    HttpWebResponse myWebResponse = webex.Response as HttpWebResponse;
                    StreamReader objeb = new StreamReader(myWebResponse.GetResponseStream());
                    return objeb.ReadToEnd();
                }
                // Without a server response, the exception message is returned. Callers receive a
                // string in every case and must inspect its content to tell success from failure.
                return webex.Message;
            }
        }

        #endregion
        #region POST GST Data
        /// <summary>
        /// Same contract as PUTData but uses POST. The body is optional here.
        /// </summary>
        public string POSTData(string urlPrifix, string username, string action, string gstin, string ret_period, string otp, string requestid, string data)
        {

            HttpWebRequest request;
            StreamReader sr;
            string url = "";
            string Token = "";
            try
            {
                url = ConfigurationManager.AppSettings["GSP_APIURL"] + "/" + urlPrifix.ToLower() + "?action=" + action;
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.Headers.Add("username", username);
                request.Headers.Add("gstin", gstin);
                request.Headers.Add("requestid", requestid);
                request.Headers.Add("state-cd", gstin.Substring(0, 2));
                request.Headers.Add("ret_period", ret_period);
                if (otp != "")
                {
                    request.Headers.Add("otp", otp);
                }

                Token = POSTGSPAuthorization();
                request.Headers.Add("Authorization", "Bearer " + Token);

                Logger.DebugLog("POSTData : url: " + url);
                Logger.DebugLog("POSTData : username: " + username);
                Logger.DebugLog("POSTData : gstin: " + gstin);
                Logger.DebugLog("POSTData : requestid: " + requestid);
                Logger.DebugLog("POSTData : state-cd: " + gstin.Substring(0, 2));
                Logger.DebugLog("POSTData : ret_period: " + ret_period);
                Logger.DebugLog("POSTData : otp: " + (string.IsNullOrEmpty(otp) ? "" : "***"));
                // Null or empty data sends the POST with no body and no ContentLength.
                if (data != null && data != "")
                {
                    byte[] byteArray = Encoding.UTF8.GetBytes(data);

                    request.ContentLength = byteArray.Length;
                    request.GetRequestStream().Write(byteArray, 0, byteArray.Length);
                }

                sr = new StreamReader(request.GetResponse().GetResponseStream());

                return sr.ReadToEnd();

            }
            catch (WebException webex)
            {
                // The log label differs from PUTData's, which helps separate the two in logs.
                Logger.ErrorLog("POSTData : URL: " + url + Environment.NewLine + "TOKEN: " + (string.IsNullOrEmpty(Token) ? "" : "***") + Environment.NewLine + data, webex);
                if (webex.Response != null)
                {
                    HttpWebResponse myWebResponse = webex.Response as HttpWebResponse;
                    StreamReader objeb = new StreamReader(myWebResponse.GetResponseStream());
                    return objeb.ReadToEnd();
                }
                return webex.Message;
            }

        }
        #endregion
        #region Get GST Data

        /// <summary>
        /// Sends no body. The gstin and ret_period go both in the query string and as headers.
        /// </summary>
        public string GetData(string urlPrifix, string username, string action, string gstin, string ret_period, string otp, string requestid)
        {

            HttpWebRequest request;
            StreamReader sr;
            string url = "";
            try
            {
                // The slash is omitted when urlPrifix is empty, so the query attaches directly to
                // GSP_APIURL. For example, urlPrifix "" and action "X" build
                // "<GSP_APIURL>?action=X&gstin=...&ret_period=...". The values are concatenated
                // without URL encoding.
                url = ConfigurationManager.AppSettings["GSP_APIURL"] + (urlPrifix != "" ? "/" : "") + urlPrifix.ToLower() + "?action=" + action + "&gstin=" + gstin + "&ret_period=" + ret_period;
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Headers.Add("username", username);
                request.Headers.Add("gstin", gstin);
                request.Headers.Add("requestid", requestid);
                request.Headers.Add("ret_period", ret_period);
                request.Headers.Add("state-cd", gstin.Substring(0, 2));

                if (otp != "")
                {
                    request.Headers.Add("otp", otp);
                }

                // The token is fetched inline and is not kept in a local variable, so it is not
                // available to the error log below.
                request.Headers.Add("Authorization", "Bearer " + POSTGSPAuthorization());
                Logger.DebugLog("GetData : url: " + url);
                Logger.DebugLog("GetData : username: " + username);
                Logger.DebugLog("GetData : gstin: " + gstin);
                Logger.DebugLog("GetData : requestid: " + requestid);
                Logger.DebugLog("GetData : state-cd: " + gstin.Substring(0, 2));
                Logger.DebugLog("GetData : ret_period: " + ret_period);
                Logger.DebugLog("GetData : otp: " + (string.IsNullOrEmpty(otp) ? "" : "***"));
                sr = new StreamReader(request.GetResponse().GetResponseStream());

                return sr.ReadToEnd();
            }
            catch (WebException webex)
            {
                // Unlike PUTData and POSTData, the server's error body is logged rather than
                // returned. Every WebException therefore ends in a null result.
                Logger.ErrorLog("GET ERROR : URL: " + url + Environment.NewLine, webex);
                if (webex.Response != null)
                {
                    HttpWebResponse myWebResponse = webex.Response as HttpWebResponse;
                    StreamReader objeb = new StreamReader(myWebResponse.GetResponseStream());
                    Logger.ErrorLog("ERROR OUTPUT: " + objeb.ReadToEnd());
                }

            }
            return null;
        }
        #endregion

        private string DisplayMessage = "";
        private string Success = "";
    }
}
