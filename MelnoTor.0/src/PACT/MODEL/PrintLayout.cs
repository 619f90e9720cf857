using System;
using System.Collections;
using System.Data;
using PACT.COMMON;

namespace PACT.MODEL
{
    /// <summary>
    /// Print layouts of documents and reports.
    /// </summary>
    public class PrintLayout
    {
        /// <summary>
        /// The layout LayoutID of cost center (or report) CostCenterID; its row is the first of Tables[0].
        /// </summary>
        public static DataSet GetPrintLayout(long CostCenterID, long LayoutID)
        {
            ArrayList param = new ArrayList();
            param.Add(CostCenterID);
            param.Add(LayoutID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);
            return new PACT.DBHandler.DBHandler().GetPrintLayout(SessionManager.CompanyIndex, param);
        }
    }
}
