using System;
using System.Collections;
using System.Data;
using PACT.COMMON;
using MelnoTor._0.Common;

namespace PACT.MODEL
{
    /// <summary>
    /// Calls a stored procedure by name with the caller's parameter list.
    /// </summary>
    public class DBCall
    {
        public DataSet GetDataSet(ArrayList param, string SPName)
        {
            long ReturnValue;
            return new General().Get(SessionManager.CompanyIndex, param, SPName, out ReturnValue);
        }
    }
}
