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
            Activityarray = Activityarray.Replace("\\\"", "\"");
            Activityarray = Activityarray.Trim('"');
            List<List<Dictionary<string, string>>> Hashes;

            List<Dictionary<string, object>> myDeserializedObjList = (List<Dictionary<string, object>>)Newtonsoft.Json.JsonConvert.DeserializeObject(Activityarray, typeof(List<Dictionary<string, object>>));
            SessionManager.CompanyIndex = Convert.ToInt32(myDeserializedObjList[0]["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(myDeserializedObjList[0]["UserID"]);
            SessionManager.UserName = Convert.ToString(myDeserializedObjList[0]["UserName"]);
            SessionManager.LanguageID = Convert.ToInt32(myDeserializedObjList[0]["LangId"]);

            ArrayList objThree = new ArrayList();

            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["ActivityTypeID"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["ScheduleID"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["CCID"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["STATUS"]));
            objThree.Add(Convert.ToString(myDeserializedObjList[0]["SUBJECT"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["PRIORITY"]));
            objThree.Add(Convert.ToString(myDeserializedObjList[0]["LOCATION"]));
            objThree.Add(Convert.ToBoolean(myDeserializedObjList[0]["IsAllDayActivity"]));
            objThree.Add(Convert.ToString(myDeserializedObjList[0]["CUSTOMERID"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["CUSTOMERSELECTED"]));
            objThree.Add(Convert.ToString(myDeserializedObjList[0]["CUSTOMERTYPE"]));

            objThree.Add(Convert.ToString(myDeserializedObjList[0]["REMARKS"]));
            objThree.Add(Convert.ToDateTime(myDeserializedObjList[0]["STARTDATE"]).ToString("dd/MMM/yyyy"));
            objThree.Add(Convert.ToDateTime(myDeserializedObjList[0]["ENDDATE"]).ToString("dd/MMM/yyyy"));
            objThree.Add(Convert.ToDateTime(myDeserializedObjList[0]["CLOSEDATE"]).ToString("dd/MMM/yyyy"));
            objThree.Add(Convert.ToString(myDeserializedObjList[0]["CLOSETIME"]));
            objThree.Add(Convert.ToString(myDeserializedObjList[0]["STARTTIME"]));


            objThree.Add(Convert.ToString(myDeserializedObjList[0]["ENDTIME"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["IsReschedule"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["AssignedUser"]));
            objThree.Add(Convert.ToString(myDeserializedObjList[0]["EXTRAFIELDSQUERY"]));
            objThree.Add(Convert.ToString(myDeserializedObjList[0]["AttachmentData"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["ACTIVIYID"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["SchID"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["FreqType"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["FreqInterval"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["FreqSubdayType"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["FreqSubdayInterval"]));

            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["FreqRelativeInterval"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["FreqRecurrenceFactor"]));
            objThree.Add(Convert.ToString(myDeserializedObjList[0]["FirstPostingDate"]));
            objThree.Add(Convert.ToString(myDeserializedObjList[0]["RStartingTime"]));
            objThree.Add(Convert.ToString(myDeserializedObjList[0]["REndDate"]));
            objThree.Add(Convert.ToString(myDeserializedObjList[0]["REndingTime"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["ContactID"]));
            objThree.Add(Convert.ToString(myDeserializedObjList[0]["CompanyGUID"]));
            objThree.Add(Convert.ToString(myDeserializedObjList[0]["UserName"]));
            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["UserID"]));

            objThree.Add(Convert.ToInt32(myDeserializedObjList[0]["LangId"]));

            long lngErrCode;
            string Res = new Models.General().Set(SessionManager.CompanyIndex, objThree, "spCRM_SetActivity", out lngErrCode);

            Hashes = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> Hash = new List<Dictionary<string, string>>();
            Dictionary<string, string> Hash1 = new Dictionary<string, string>();
            Hash1.Add("msg", (lngErrCode > 0) ? Res : "Error on Save");
            Hash1.Add("type", lngErrCode.ToString());
            Hash.Add(Hash1);
            Hashes.Add(Hash);
            return Request.CreateResponse(HttpStatusCode.OK, Hashes);
        }
    }
}
