/*
 * Checks user credentials and issues login responses for a Web API controller built on
 * BaseController. The user-details and getToken actions load user rows through the PACT data
 * layer, compare the stored password from Decrypt with the one supplied, and build a
 * LoginResponse. The user-details action also puts a JWT from JwtAuthManager into that response.
 * checkCredentials compares a password carried in a Base64 JSON "credentials" header with the one
 * in the "psw" header. DecryptStringAES is a separate AES-CBC helper; none of the actions here
 * call it.
 */
using Newtonsoft.Json;
using MelnoTor._0.Auth;
using MelnoTor._0.Models.Login;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Web.Http;
using cmm = PACT.COMMON;

namespace MelnoTor._0.Controllers
{
    public class PactRequestTokenController : BaseController
    {
        #region diff
        /// <summary>
        /// Turns Base64 text into bytes and decrypts them with a fixed key and IV, both taken as
        /// UTF-8 bytes of constant strings. Input that is not valid Base64 throws FormatException
        /// here, before any decryption. An empty string decodes to zero bytes and is rejected by
        /// the length check in DecryptStringFromBytes.
        /// </summary>
        public static string DecryptStringAES(string cipherText)
        {
            var keybytes = System.Text.Encoding.UTF8.GetBytes("YOUR_AES_KEY_16B");
            var iv = System.Text.Encoding.UTF8.GetBytes("YOUR_AES_IV_16B!");

            var encrypted = Convert.FromBase64String(cipherText);
            var decriptedFromJavascript = DecryptStringFromBytes(encrypted, keybytes, iv);
            return decriptedFromJavascript;
        }

        /// <summary>
        /// Decrypts with RijndaelManaged in CBC mode with PKCS7 padding and returns the text read
        /// back as UTF-8. A null or zero-length argument throws ArgumentNullException. Any failure
        /// while reading, such as a wrong key or bad padding, returns the sentinel "keyError"
        /// instead of throwing, so callers must test for that string.
        /// </summary>
        private static string DecryptStringFromBytes(byte[] cipherText, byte[] key, byte[] iv)
        {
            if (cipherText == null || cipherText.Length <= 0)
            {
                throw new ArgumentNullException("cipherText");
            }

            if (key == null || key.Length <= 0)
            {
                throw new ArgumentNullException("key");
            }

            if (iv == null || iv.Length <= 0)
            {
                throw new ArgumentNullException("iv");
            }

            string plaintext = null;

            using (RijndaelManaged aesAlg = new RijndaelManaged())
            {
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;
                aesAlg.FeedbackSize = 128;

                aesAlg.Key = key;
                aesAlg.IV = iv;

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                try
                {
                    using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {
                                plaintext = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
                catch
                {
                    plaintext = "keyError";
                }
            }

            return plaintext;
        }
        /// <summary>
        /// Loads the client user rows and, for a real company, returns a signed token in the
        /// response.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetClientUserDetails(int CompanyIndex, string UserName, int LanguageID, string VersionNo,string RoleID)
        {
            DataSet dsUser = null;
            LoginResponse objResponse = null;
            try
            {
                PACT.COMMON.Logger.InfoLog("Administration:: Entering GetClientUserDetails");
                long lngRes = 0;
                string strErrorString = string.Empty;
                string strPactToken = string.Empty;

                PACT.DBHandler.DBHandler dbHandler = new PACT.DBHandler.DBHandler();

                ArrayList objArrayList = new ArrayList();

                // The stored-procedure arguments depend on the company. CompanyIndex 0 sends
                // [UserName, LanguageID], and any other value also appends VersionNo as the third
                // item.
                if(CompanyIndex == 0)
                {
                    objArrayList.Add(UserName);
                    objArrayList.Add(LanguageID);


                }
				else
                {
                    objArrayList.Add(UserName);
                    objArrayList.Add(LanguageID);
                    objArrayList.Add(VersionNo);

                }
                dsUser = dbHandler.GetClientUserDetails(CompanyIndex, objArrayList, ref lngRes);
                // If the client lookup returns no tables, the code falls back to GetUserDetails.
                // It first drops the VersionNo argument, so the fallback always receives just
                // [UserName, LanguageID].
                if (dsUser.Tables.Count == 0)
					{
                    if (objArrayList.Count > 2)
                    {
                        objArrayList.RemoveAt(2);
                    }
                    dsUser = dbHandler.GetUserDetails(CompanyIndex, objArrayList, ref lngRes);
                }
                // A token is issued only when CompanyIndex is positive and the first table has
                // rows but no ErrorMessage column. Otherwise objResponse stays null.
                if (CompanyIndex > 0 && dsUser.Tables.Count > 0 && dsUser.Tables[0].Rows.Count > 0 && !dsUser.Tables[0].Columns.Contains("ErrorMessage"))
                {
                    // The JWT value joins the three fields with commas. For example, UserName
                    // "u1", CompanyIndex 3 and RoleID "R5" give "u1,3,R5".
                    var val = UserName + "," + CompanyIndex + "," + RoleID;
                    // TokenExpiration must exist in AppSettings and parse as an integer. A missing
                    // key or a non-numeric value throws, and the catch turns that into a 500
                    // response.
                    string jwtexpiration = ConfigurationManager.AppSettings["TokenExpiration"].ToString();
                    strPactToken = JwtAuthManager.GenerateJWTToken(val, Convert.ToInt32(jwtexpiration));
                    objResponse = new LoginResponse()
                    {
                        PactToken = strPactToken,
                        IsStattus = 200
                    };
                }
                PACT.COMMON.Logger.InfoLog("AdminController:: Exiting GetUserDetails");
            }
            catch (Exception exGetUserDetails)
            {
                PACT.COMMON.Logger.ErrorLog("AdminController:: GetUserDetails Error" + exGetUserDetails.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, exGetUserDetails);
            }
            return GetDataSetResponse(dsUser, objResponse);
        }
        #endregion diff
        #region diff
        /// <summary>
        /// Validates a username and password against the stored user row. Every outcome comes back
        /// as HTTP 200, and success or failure is carried in the body's IsStattus (200 or 400) and
        /// PactToken message.
        /// </summary>
        public HttpResponseMessage getToken(string uname, string Password, int Flag)
        {
            DataSet ds = null;
            string jwtexpiration = ConfigurationManager.AppSettings["TokenExpiration"].ToString();

            PACT.MODEL.Administration objPactvalidation = new PACT.MODEL.Administration();

            long lngRes = 0;
            LoginModel objLogin = new LoginModel();

            // Clients may send the values JSON-quoted. Escaped quotes are unescaped and then the
            // outer quotes are trimmed, so "\"abc\"" becomes abc.
            uname = uname.Replace(@"\""", "\"");
            uname = uname.Trim('"');

            Password = Password.Replace(@"\""", "\"");
            Password = Password.Trim('"');

            objLogin.UserName = uname.ToString();

            // The password is Base64-decoded only when CommonController.IsBase64 accepts it.
            // Otherwise it is compared as sent.
            if (CommonController.IsBase64(Password))
            {
                Password = CommonController.DecodeBase64(Password);
            }
            objLogin.PassWord = Password.ToString();

            string strPactToken = string.Empty;
            string strErrorString = string.Empty;
            LoginResponse objResponse = null;
            PACT.COMMON.Logger.DebugLog("getToken", "getToken", "getToken");
            // Flag 0 is a plain login check. Flag 1 also requires company details in a second
            // result table. Any other Flag is rejected as invalid credentials.
            if (Flag == 0)
            {
                if (objLogin.CompanyIndex < 1)
                {
                    ds = objPactvalidation.GetClientUserDetails(0, uname, out lngRes);
                }


                // For an active user this prepares the success response. It is returned only if
                // the password check below also passes.
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && !ds.Tables[0].Columns.Contains("ErrorMessage") && ds.Tables[0].Rows[0]["Status"].ToString() == "Active")
                {
                    objResponse = new LoginResponse()
                    {
                        PactToken = "test",
                        IsStattus = 200
                    };
                }
                PACT.COMMON.Logger.DebugLog("getToken", "getToken", strErrorString);


                // The password is checked before the status. A wrong password on an inactive
                // account therefore reports "Password is Incorrect", not the inactive message.
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && !ds.Tables[0].Columns.Contains("ErrorMessage"))
                {
                    if (Decrypt(ds.Tables[0].Rows[0]) != Password)
                    {
                        objResponse = new LoginResponse()
                        {
                            PactToken = "ErrorMessage:Password is Incorrect",
                            IsStattus = 400
                        };
                        return Request.CreateResponse(HttpStatusCode.OK, objResponse);
                    }
                    else if (ds.Tables[0].Rows[0]["Status"].ToString() != "Active")
                    {
                        objResponse = new LoginResponse()
                        {
                            PactToken = "ErrorMessage:Username is inactive. Please contact your administrator",
                            IsStattus = 400
                        };
                        return Request.CreateResponse(HttpStatusCode.OK, objResponse);
                    }
                    else
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, objResponse);
                    }
                }
                else
                {
                    objResponse = new LoginResponse()
                    {
                        PactToken = "ErrorMessage:Invalid Credentials",
                        IsStattus = 400
                    };
                    return Request.CreateResponse(HttpStatusCode.OK, objResponse);

                }
            }
            else if (Flag == 1)
            {
                ds = objPactvalidation.GetClientUserDetails(0, uname, out lngRes);
                // The password mismatch is checked first and returns 400 at once.
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && !ds.Tables[0].Columns.Contains("ErrorMessage") && Decrypt(ds.Tables[0].Rows[0]) != Password)
                {
                    objResponse = new LoginResponse()
                    {
                        PactToken = "ErrorMessage:Password is Incorrect",
                        IsStattus = 400
                    };
                    return Request.CreateResponse(HttpStatusCode.OK, objResponse);
                }
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && !ds.Tables[0].Columns.Contains("ErrorMessage") && ds.Tables[0].Rows[0]["Status"].ToString() == "Active")
                {

                    objResponse = new LoginResponse()
                    {
                        PactToken = "test",
                        IsStattus = 200
                    };
                    PACT.COMMON.Logger.DebugLog("getToken", "getToken", strErrorString);
                }
                // A second table with at least one row counts as company details and lets the
                // prepared response through. Without it the result is 400 "No Company Details.",
                // even when the password and status were fine.
                if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, objResponse);
                }
                else
                {
                    objResponse = new LoginResponse()
                    {
                        PactToken = "ErrorMessage:No Company Details.",
                        IsStattus = 400
                    };
                    return Request.CreateResponse(HttpStatusCode.OK, objResponse);


                }
            }
            else
            {
                objResponse = new LoginResponse()
                {
                    PactToken = "ErrorMessage:Invalid Credentials.",
                    IsStattus = 400
                };
                return Request.CreateResponse(HttpStatusCode.OK, objResponse);

            }

             
        }
        #endregion diff
        #region diff
        /// <summary>
        /// Reports in IsAuthenticated whether the password in the "credentials" header matches the
        /// one in the "psw" header. msg is always empty.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage checkCredentials()
        {
            Dictionary<string, object> response = null;
            try
            {
                PACT.COMMON.Logger.ErrorLog("PactRequestTokenController:: checkCredentials Begin ");
                var request = Request;
                string psw = "";
                string password = "";
                var headers = request.Headers;


                if (headers.Contains("credentials"))
                {
                    // The header value is Base64-encoded JSON that must contain a "Password" key.
                    // "IsPassEncr" and "UserName" are read only when "IsPassEncr" is present. A
                    // missing key or bad JSON throws and leads to a 500 response.
                    var header = headers.GetValues("credentials").First();
                    header = CommonController.DecodeBase64(header);
                    Dictionary<string, string> results = JsonConvert.DeserializeObject<Dictionary<string, string>>(header);
                    psw = results["Password"].ToString();
                    if (CommonController.IsBase64(psw))
                    {
                        psw = CommonController.DecodeBase64(psw);
                    }
                    // When IsPassEncr is true, psw is replaced by the Password value decrypted
                    // with UserName as the second argument. That replaces any Base64 decoding done
                    // above.
                    if (results.ContainsKey("IsPassEncr"))
                    {
                        if (Convert.ToBoolean(results["IsPassEncr"]))
                        {
                            psw = PACT.COMMON.Util.DecryptString(results["Password"].ToString(), results["UserName"].ToString());
                        }
                        // If psw still equals the raw Password, it is decrypted again with an
                        // empty second argument. That happens when neither Base64 decoding nor the
                        // UserName decryption changed it, and IsPassEncr is present.
                        if (psw == results["Password"].ToString())
                        {
                            psw = PACT.COMMON.Util.DecryptString(results["Password"].ToString(), "");
                        }
                    }

                }
              
                    // The "psw" header is read even when "credentials" is absent. In that case psw
                    // stays empty and only an empty "psw" value can match. If "psw" is missing,
                    // GetValues throws and the catch returns 500.
                    password = headers.GetValues("psw").First().ToString();
                

                if (CommonController.IsBase64(password))
                {
                    password = CommonController.DecodeBase64(password);
                }
                response = new Dictionary<string, object>();
                bool isAuth = false;
                // The comparison is exact and case-sensitive, made after both sides have been
                // Base64-decoded where that applies.
                if (psw == password)
                {
                    isAuth = true;
                }
                response.Add("IsAuthenticated", isAuth);
                response.Add("msg", "");
            }
            catch (Exception excheckCredentials)
            {
                cmm.Logger.ErrorLog("PactRequestTokenController:: checkCredentials Error" + excheckCredentials.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, excheckCredentials);
            }
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }


        #endregion diff
    }
}
