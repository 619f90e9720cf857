using System;
using System.Collections;
using System.Data;
using PACT.COMMON;
using MelnoTor._0.Common;

namespace PACT.MODEL
{
    /// <summary>
    /// Runs the SQL text of the screens and reports against the company database, and a few
    /// name and document look-ups.
    /// </summary>
    public class ReportLayout
    {
        /// <summary>
        /// The result sets of the query; an empty DataSet when the query fails (the error is logged),
        /// as the gateway's procedure calls do.
        /// </summary>
        public DataSet GetDataSet(string Query)
        {
            return ReportDataSet(Query, false);
        }

        /// <summary>
        /// The first result set of the query, or an empty table.
        /// </summary>
        public DataTable GetDataTable(string Query)
        {
            return FirstTable(GetDataSet(Query));
        }

        private static DataTable FirstTable(DataSet ds)
        {
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        /// <summary>
        /// Report queries; there is one company database, so IsReportDB reads the same one.
        /// </summary>
        public static DataSet ReportDataSet(string Query, bool IsReportDB)
        {
            try
            {
                return new MelnoTor._0.Models.General().ExecuteQuery(Query, SessionManager.CompanyIndex);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("ReportLayout", ":: GetDataSet CompanyIndex:" + SessionManager.CompanyIndex.ToString() + " Query:" + Query, ex.Message);
                return new DataSet();
            }
        }

        public DataSet GetDocumentDetailsByVoucherNo(string VoucherNo, out long ReturnValue)
        {
            ArrayList param = new ArrayList();
            param.Add(VoucherNo);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);
            return new General().Get(SessionManager.CompanyIndex, param, "spDOC_GetDocumentDetailsByVoucherNo", out ReturnValue);
        }

        /// <summary>
        /// PK, Code, Name of the nodes of cost center CCID named in DefaultValue.
        /// </summary>
        public DataTable GetNames(long CCID, string DefaultValue)
        {
            return NameTable("spCOM_GetNames", CCID, DefaultValue);
        }

        /// <summary>
        /// PK, Code, Name of the node of cost center CCID whose id is DefaultValue.
        /// </summary>
        public DataTable GetNodeNames(long CCID, string DefaultValue)
        {
            return NameTable("spCOM_GetNodeNames", CCID, DefaultValue);
        }

        private DataTable NameTable(string SPName, long CCID, string DefaultValue)
        {
            ArrayList param = new ArrayList();
            param.Add(CCID);
            param.Add(DefaultValue);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.LanguageID);

            long ReturnValue;
            return FirstTable(new General().Get(SessionManager.CompanyIndex, param, SPName, out ReturnValue));
        }

        public static void GetTableColumns(long CostCenterID, out string TableName, out string PrimaryKey, out string ColumnName)
        {
            MelnoTor._0.Controllers.BaseController.GetTableColumns(CostCenterID, out TableName, out PrimaryKey, out ColumnName);
        }
    }
}
