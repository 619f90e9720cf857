using System;
using System.Collections;
using System.Data;
using PACT.COMMON;
using MelnoTor._0.Common;

namespace PACT.MODEL
{
    /// <summary>
    /// Notification settings of one company database.
    /// </summary>
    public class NotificationHandler
    {
        private int CompanyIndex;

        public NotificationHandler(int CompanyIndex)
        {
            this.CompanyIndex = CompanyIndex;
        }

        /// <summary>
        /// The global preferences, one row per preference with columns DBText and Value.
        /// </summary>
        public DataSet GetGlobalPreferences()
        {
            ArrayList param = new ArrayList();
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.LanguageID);

            long ReturnValue;
            return new General().Get(CompanyIndex, param, "spADM_GetGlobalPreferences", out ReturnValue);
        }
    }
}
