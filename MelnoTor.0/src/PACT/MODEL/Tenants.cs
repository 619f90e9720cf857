using System;
using System.Collections;
using System.Data;
using PACT.COMMON;
using MelnoTor._0.Common;

namespace PACT.MODEL
{
    /// <summary>
    /// A tenant (cost center 94) as the tenant screen posts it.
    /// </summary>
    public class Tenants : MasterNode
    {
        public long TenantID { get; set; }

        public DataSet GetTenantDetails()
        {
            ArrayList param = new ArrayList();
            param.Add(TenantID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.LanguageID);
            param.Add(SessionManager.RoleID);

            long ReturnValue;
            return new General().Get(SessionManager.CompanyIndex, param, "spREN_GetTenantDetails", out ReturnValue);
        }

        /// <summary>
        /// Saves the tenant: the node values with @TenantID first, then the session values.
        /// </summary>
        public string SaveMethod(out long ReturnValue)
        {
            return SaveNode(NodeParameters(TenantID), "spREN_SaveTenant", out ReturnValue);
        }
    }
}
