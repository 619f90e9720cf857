using System;
using System.Collections;
using System.Data;
using PACT.COMMON;
using MelnoTor._0.Common;

namespace PACT.MODEL
{
    /// <summary>
    /// E-mail and SMS templates and the notification queue.
    /// </summary>
    public class Notifications
    {
        /// <summary>
        /// Templates: @CallType (2 one template, 6 the templates of a document type), @TemplateID,
        /// @Param (for CallType 2: "1" e-mail, "2" SMS), @UserID, @LangID.
        /// </summary>
        public static DataSet GetEmailSMS(int CallType, long TemplateID, string Param)
        {
            ArrayList param = new ArrayList();
            param.Add(CallType);
            param.Add(TemplateID);
            param.Add(Param);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.LanguageID);
            return new PACT.DBHandler.DBHandler().GetEmailSMS(SessionManager.CompanyIndex, param);
        }

        /// <summary>
        /// Queues a notification with the caller's values (MCommonController.SendMail).
        /// </summary>
        public static string SetNotifEventTemp(ArrayList param, out long ReturnValue)
        {
            return new General().Set(SessionManager.CompanyIndex, param, "spCOM_SetNotifEventTemp", out ReturnValue);
        }
    }
}
