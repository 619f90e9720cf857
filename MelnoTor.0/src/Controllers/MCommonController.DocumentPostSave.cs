/*
 * Saves a document posted over HTTP and returns the outcome. The escaped JSON and XML strings in
 * the body are unwrapped, and the user fields are parsed into a dictionary and copied into shared
 * SessionManager state. An ordered parameter list is then built from the request and that state
 * and passed to General.Set with the stored procedure name, which returns a message string and a
 * document node id. The session fields must be set before the list is built, because several
 * entries read them back.
 */
namespace MelnoTor._0.Controllers
{
    using PACT.COMMON;
    using PACT.MODEL;
    using MelnoTor._0.Models;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Net;
    using System.Net.Http;
    using System.Web;
    using Newtonsoft.Json;
    using System.Web.Http;

    public partial class MCommonController : ApiController
    {
        [HttpPost]
        public HttpResponseMessage PostSaveDocument([FromBody] SaveObject so)
        {
            PACT.COMMON.Logger.DebugLog("PostSaveDocument", "Start", "");
            string userArray;
            string DocumentXml = "";
            string ActivityJson = "";
            Int32 IsOfflineDoc = 0;
            userArray = so.Userarray;
            IsOfflineDoc = so.IsOfflineDoc;
            DocumentXml = so.DocumentXml;
            ActivityJson = so.ActivityJson;
            List<List<Dictionary<string, string>>> ret = null;
            List<Dictionary<string, string>> dict_obj = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> message = new List<Dictionary<string, string>>();


            // Each payload arrives as quoted, escaped text, so \" becomes " and the outer quotes
            // are removed: "{\"UserID\":\"5\"}" becomes {"UserID":"5"}. Trim strips every leading
            // and trailing quote, not just one pair, and a null Userarray throws here.
            userArray = userArray.Replace("\\\"", "\"");
            userArray = userArray.Trim(new char[] { '"' });
            ActivityJson = ActivityJson.Replace("\\\"", "\"");
            ActivityJson = ActivityJson.Trim(new char[] { '"' });
            DocumentXml = DocumentXml.Replace("\\\"", "\"");
            DocumentXml = DocumentXml.Trim(new char[] { '"' });

            // The regex keeps the "Password": prefix as group $1 and replaces only the value with
            // ***, so the logged user fields never show the password text.
            Logger.DebugLog("PostSaveDocument", "Userarray", System.Text.RegularExpressions.Regex.Replace(userArray, "(\"Password\"\\s*:\\s*\")[^\"]*\"", "$1***\""));
            Logger.DebugLog("PostSaveDocument", "IsOfflineDoc", IsOfflineDoc.ToString());
            Logger.DebugLog("PostSaveDocument", "Userarray", "Start");
            Dictionary<string, string> _params = JsonConvert.DeserializeObject<Dictionary<string, string>>(userArray);
            Logger.DebugLog("PostSaveDocument", "Userarray", "End");

            SessionManager.IsWebApplication = true;
            // Each key is read with the indexer, so a missing key throws KeyNotFoundException.
            // Non-numeric text makes the Convert calls throw FormatException, so the stored
            // procedure is not called.
            SessionManager.CompanyIndex = Convert.ToInt32(_params["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(_params["UserID"]);
            SessionManager.UserName = _params["UserName"];
            SessionManager.RoleID = Convert.ToInt32(_params["RoleID"]);
            SessionManager.LocationID = Convert.ToInt32(_params["LocatiomID"]);
            SessionManager.DivisionID = Convert.ToInt32(_params["DivisionID"]);
            SessionManager.LanguageID = Convert.ToInt32(_params["LangID"]);
            SessionManager.Password = _params["Password"];
            SessionManager.LanguageCode = "en-US";
            SessionManager.AccountingDate = Convert.ToDateTime(_params["AccountingDate"]);
            SessionManager.AccountingFromMonth = Convert.ToInt32(_params["AccountingFromMonth"]);
            SessionManager.AccountingToMonth = Convert.ToInt32(_params["AccountingToMonth"]);
            SessionManager.CompanyName = Convert.ToString(_params["CompanyName"]);

            Int32 CCID = Convert.ToInt32(_params["CCID"]);

                // The procedure takes these values by position, so adding, removing or reordering
                // an entry shifts every value after it. DocDate is written with the dd/MMM/yyyy
                // pattern, where MMM is the month abbreviation of the current culture.
                ArrayList arrPara = new ArrayList();
                arrPara.Add(CCID);
                arrPara.Add(0);
                arrPara.Add("");
                arrPara.Add("");
                arrPara.Add(Convert.ToDateTime(_params["DocDate"]).ToString("dd/MMM/yyyy"));
                arrPara.Add(DocumentXml);
                arrPara.Add(ActivityJson);
                arrPara.Add("");
                arrPara.Add(SessionManager.LocationID);
                arrPara.Add(SessionManager.DivisionID);
                arrPara.Add(SessionManager.RoleID);
                arrPara.Add(300);
                arrPara.Add(Convert.ToInt32(_params["RefNodeID"]));
                arrPara.Add(SessionManager.CompanyGUID);
                arrPara.Add(SessionManager.UserName);
                arrPara.Add(SessionManager.UserID);
                arrPara.Add(SessionManager.LanguageID);
                arrPara.Add(IsOfflineDoc);
                
                Models.General general = new MelnoTor._0.Models.General();
                Int64 DocNodeID = 0;
                // DocNodeID is only filled through the out parameter, and data holds the string
                // that Set returns.
                string data = general.Set(SessionManager.CompanyIndex, arrPara, "spDOC_PostVoucherSave", out DocNodeID);

            Logger.DebugLog("PostSaveDocument", "End", "");



            // The response has the shape [[{"msg": data, "type": DocNodeID}]], so callers read the
            // node id from "type". The status is 201 whatever text data holds.
            ret = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> d = new List<Dictionary<string, string>>();
            Dictionary<string, string> dd = new Dictionary<string, string>();
            dd.Add("msg", data);
            dd.Add("type", DocNodeID.ToString());
            d.Add(dd);
            ret.Add(d);
            return Request.CreateResponse(HttpStatusCode.Created, ret);


        }
    }
}
