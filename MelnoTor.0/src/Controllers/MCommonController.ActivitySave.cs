/*
 * Saves a CRM activity sent as JSON in a GET query value. The method unescapes the string and
 * deserializes it, then reads only the first object in the array. It copies the caller's identity
 * into SessionManager and builds an ordered parameter list. It passes that list to
 * Models.General().Set with "spCRM_SetActivity". The error code that comes back picks the message,
 * which is returned inside a nested list of dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using PACT.COMMON;
using System.Collections;

using Newtonsoft.Json;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {

        [HttpGet]
        public HttpResponseMessage SaveActivity(string Activityarray)
        {
            // Turns escaped quotes into plain ones and trims every leading and trailing quote, so
            // a JSON array that was sent as a quoted string can parse. For example, "[{\"a\":1}]"
            // becomes [{"a":1}].
            Activityarray = Activityarray.Replace("\\\"", "\"");
            Activityarray = Activityarray.Trim('"');
            List<List<Dictionary<string, string>>> Hashes;

            // Values come back as objects and the Convert calls below coerce each one. An empty
            // array or a missing key throws here or at the first lookup, and nothing in this
            // method catches it.
            List<Dictionary<string, object>> myDeserializedObjList = (List<Dictionary<string, object>>)Newtonsoft.Json.JsonConvert.DeserializeObject(Activityarray, typeof(List<Dictionary<string, object>>));
            // Session fields are set before the save runs. CompanyIndex is also passed straight to
            // Set below.
            SessionManager.CompanyIndex = Convert.ToInt32(myDeserializedObjList[0]["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(myDeserializedObjList[0]["UserID"]);
            SessionManager.UserName = Convert.ToString(myDeserializedObjList[0]["UserName"]);
            SessionManager.LanguageID = Convert.ToInt32(myDeserializedObjList[0]["LangId"]);

            ArrayList activityParams = new ArrayList();

            // Set receives values only, with no names, so the order of these Add calls has to
            // match the stored procedure's parameter order. Inserting, removing or moving a line
            // shifts every parameter after it.
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["ActivityTypeID"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["ScheduleID"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["CCID"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["STATUS"]));
            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["SUBJECT"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["PRIORITY"]));
            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["LOCATION"]));
            activityParams.Add(Convert.ToBoolean(myDeserializedObjList[0]["IsAllDayActivity"]));
            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["CUSTOMERID"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["CUSTOMERSELECTED"]));
            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["CUSTOMERTYPE"]));

            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["REMARKS"]));
            // Dates are parsed and then rewritten as day, abbreviated month name and four-digit
            // year. Both the parsing and the month name follow the current culture.
            activityParams.Add(Convert.ToDateTime(myDeserializedObjList[0]["STARTDATE"]).ToString("dd/MMM/yyyy"));
            activityParams.Add(Convert.ToDateTime(myDeserializedObjList[0]["ENDDATE"]).ToString("dd/MMM/yyyy"));
            activityParams.Add(Convert.ToDateTime(myDeserializedObjList[0]["CLOSEDATE"]).ToString("dd/MMM/yyyy"));
            // Time values are passed through as raw strings with no parsing or checks.
            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["CLOSETIME"]));
            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["STARTTIME"]));


            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["ENDTIME"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["IsReschedule"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["AssignedUser"]));
            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["EXTRAFIELDSQUERY"]));
            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["AttachmentData"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["ACTIVIYID"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["SchID"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["FreqType"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["FreqInterval"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["FreqSubdayType"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["FreqSubdayInterval"]));

            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["FreqRelativeInterval"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["FreqRecurrenceFactor"]));
            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["FirstPostingDate"]));
            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["RStartingTime"]));
            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["REndDate"]));
            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["REndingTime"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["ContactID"]));
            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["CompanyGUID"]));
            // UserName, UserID and LangId go to the procedure as parameters as well, separate from
            // the session values set above.
            activityParams.Add(Convert.ToString(myDeserializedObjList[0]["UserName"]));
            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["UserID"]));

            activityParams.Add(Convert.ToInt32(myDeserializedObjList[0]["LangId"]));

            long lngErrCode;
            // Set returns a message string and also reports its outcome through lngErrCode.
            string Res = new Models.General().Set(SessionManager.CompanyIndex, activityParams, "spCRM_SetActivity", out lngErrCode);

            Hashes = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> Hash = new List<Dictionary<string, string>>();
            Dictionary<string, string> Hash1 = new Dictionary<string, string>();
            // A positive code counts as success and sends Res back. A code of zero or below
            // replaces the message with fixed text. The "type" entry carries the raw code so the
            // client can test it.
            Hash1.Add("msg", (lngErrCode > 0) ? Res : "Error on Save");
            Hash1.Add("type", lngErrCode.ToString());
            Hash.Add(Hash1);
            Hashes.Add(Hash);
            // The status is always 200, even when the save fails, so the outcome can only be read
            // from the body.
            return Request.CreateResponse(HttpStatusCode.OK, Hashes);
        }
    }
}
