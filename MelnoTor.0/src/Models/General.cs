/*
 * Runs stored procedures and raw queries against a company database through the ConnectionLog
 * adapter, logging each call with its parameters. Get, Set and Set1 execute only when
 * DBAdapterAccess resolves to LOCAL. That value is forced by the static IsOffilne flag or
 * otherwise read from the DBAdapterAccess app setting. GetDetails and ExecuteQuery skip that check
 * and pass the instance IsOffline flag to GetConnection instead. Get, Set and GetDetails send each
 * result to LogException, and all four procedure methods send exception messages there.
 * LogException in turn uses GetParamString to render the arguments.
 */
using System;
using System.Linq;
using System.Runtime;
using System.Web;
using System.Collections;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Data;
using PACT.COMMON;
using PACT.DBHandler;
using Adapter = MelnoTor._0.Common.ConnectionLog;
using SQLDBResult = MelnoTor._0.Common.SQLDBResult;

namespace MelnoTor._0.Models
{
    public class General
    {
        /// <summary>
        /// Per-instance flag, read only by ExecuteQuery and GetDetails when choosing the
        /// connection. It is separate from the static IsOffilne below.
        /// </summary>
        public bool IsOffline = false;
        /// <summary>
        /// Static switch that makes DBAdapterAccess report LOCAL for every instance.
        /// </summary>
        public static bool IsOffilne = false;
        /// <summary>
        /// Cache for the app setting. It is re-read on every access while it is still null or
        /// empty.
        /// </summary>
        static string DBAAccess = string.Empty;
        /// <summary>
        /// While IsOffilne is true this returns LOCAL without touching the cache.
        /// </summary>
        static string DBAdapterAccess
        {
            get
            {
                if (IsOffilne)
                {
                    return "LOCAL";
                }
                if (DBAAccess == null || DBAAccess.Equals(""))
                {
                    DBAAccess = ConfigurationSettings.AppSettings["DBAdapterAccess"];         
                }
                return DBAAccess;
            }
        }

        public DataSet Get(int CompanyIndex, ArrayList param, string SPName)
        {
            DataSet CommonSet = new DataSet();
            long ReturnValue = 0;
            try
            {
                if (DBAdapterAccess == "LOCAL")
                {
                    SQLDBResult dbResult = Adapter.Execute(SPName, param, Adapter.GetConnection(CompanyIndex));
                    CommonSet = dbResult.Contents;
                    ReturnValue = Convert.ToInt64(dbResult.Parameters["@RETURN_VALUE"]);
                    LogException(param, SPName, CompanyIndex, dbResult, "", ReturnValue);
                }
            }
            catch (Exception Ex)
            {
                LogException(param, SPName, CompanyIndex, null, Ex.Message.ToString(), ReturnValue);
            }
            return CommonSet;
        }

        /// <summary>
        /// Returns the ErrorMessage from the first row of the last result table when the procedure
        /// supplies one. Every other outcome, including a normal run, returns the fixed problem
        /// text, so success can only be told apart through ReturnValue. ReturnValue stays 0 when
        /// access is not LOCAL.
        /// </summary>
        public string Set(int CompanyIndex, ArrayList param, string SPName, out long ReturnValue)
        {
            ReturnValue = 0;
            try
            {
                if (DBAdapterAccess == "LOCAL")
                {
                    SQLDBResult dbResult = Adapter.Execute(SPName, param, Adapter.GetConnection(CompanyIndex));

                    ReturnValue = Convert.ToInt64(dbResult.Parameters["@RETURN_VALUE"]);
                    LogException(param, SPName, CompanyIndex, dbResult, "", ReturnValue);
                    if (dbResult.Contents != null && dbResult.Contents.Tables.Count > 0 && dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows.Count > 0 &&
                        dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Columns.Contains("ErrorMessage"))
                    {
                        return dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows[0]["ErrorMessage"].ToString();
                    }
                }
            }
            catch (Exception Ex)
            {
                LogException(param, SPName, CompanyIndex, null, Ex.Message.ToString(), ReturnValue);
            }
            return "Problem in processing your request,Please contact administrator.";
        }
        public string Set1(int CompanyIndex, ArrayList param, string SPName, out string ReturnValue)
        {
            ReturnValue = "";
            try
            {
                if (DBAdapterAccess == "LOCAL")
                {
                    SQLDBResult dbResult = Adapter.Execute(SPName, param, Adapter.GetConnection(CompanyIndex));
                    ReturnValue = Convert.ToString(dbResult.Parameters["@CodeGenerated"]);
                    if (dbResult.Contents != null && dbResult.Contents.Tables.Count > 0 && dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows.Count > 0 &&
                        dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Columns.Contains("ErrorMessage"))
                    {
                        return dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows[0]["ErrorMessage"].ToString();
                    }
                }
            }
            catch (Exception Ex)
            {
                LogException(param, SPName, CompanyIndex, null, Ex.Message.ToString(), 0);
                return "Problem in processing your request,Please contact administrator.";
            }
            return ReturnValue;
        }
        /// <summary>
        /// Renders arguments as a SQL-style list for logs. Each argument goes on its own line,
        /// comma-prefixed after the first; strings and DateTimes are single-quoted with embedded
        /// quotes doubled, null becomes NULL, and anything else uses ToString. For example, [5,
        /// "a'b", null] gives "\n 5\n ,'a''b'\n ,NULL".
        /// </summary>
        private string GetParamString(ArrayList param)
        {
            string ParamList = "";

            for (int i = 0; i < param.Count; i++)
            {
                if (i > 0)
                {
                    ParamList += "\n ,";
                }
                else
                {
                    ParamList += "\n ";
                }

                if (param[i] != null)
                {
                    if (param[i].GetType() == typeof(string) || param[i].GetType() == typeof(DateTime))
                    {
                        ParamList += "'" + param[i].ToString().Replace("'", "''") + "'";
                    }
                    else
                    {
                        ParamList += param[i].ToString();
                    }
                }
                else
                    if (param[i] == null)
                    {
                        ParamList += "NULL";
                    }
            }
            return ParamList;
        }
        /// <summary>
        /// With a result, it reads the first row of the last result table. A ServerMessage column
        /// adds one debug entry; then an ErrorMessage column adds another, otherwise a plain entry
        /// with just the parameters is written. A table with ServerMessage but no ErrorMessage
        /// therefore logs twice. Without a result, it writes one error entry carrying Message.
        /// </summary>
        private void LogException(ArrayList param, string SPName, int CompanyIndex, SQLDBResult dbResult, string Message, long ReturnValue)
        {
            if (dbResult != null)
            {
                if (dbResult.Contents.Tables.Count > 0 && dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Columns.Contains("ServerMessage") && dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows.Count > 0)
                {
                    PACT.COMMON.Logger.Instance();
                    PACT.COMMON.Logger.DebugLog("General Service", ":: Set CompanyIndex:" + CompanyIndex.ToString() + " SpName:" + SPName, GetParamString(param) + Environment.NewLine + " message=" + dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows[0]["ServerMessage"].ToString());
                }
                if (dbResult.Contents.Tables.Count > 0 && dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Columns.Contains("ErrorMessage") && dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows.Count > 0)
                {
                    PACT.COMMON.Logger.Instance();
                    PACT.COMMON.Logger.DebugLog("General Service", ":: Set CompanyIndex:" + CompanyIndex.ToString() + " SpName:" + SPName, GetParamString(param) + Environment.NewLine + " message=" + dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows[0]["ErrorMessage"].ToString());
                }
                else
                {
                    PACT.COMMON.Logger.Instance();
                    PACT.COMMON.Logger.DebugLog("General Service", ":: Set CompanyIndex:" + CompanyIndex.ToString() + " SpName:" + SPName, GetParamString(param));
                }
                // A return code of -999 with rows in the last table also writes an error entry,
                // preferring ServerMessage over ErrorMessage.
                if (ReturnValue == -999 && dbResult.Contents.Tables.Count > 0 && dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows.Count > 0)
                {
                    PACT.COMMON.Logger.Instance();
                    PACT.COMMON.Logger.InfoLog("OnStartup: Logger Instance Created Successfully");
                    PACT.COMMON.Logger.InfoLog("OnStartup: Application Starting...");
                    if (dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Columns.Contains("ServerMessage"))
                    {
                        PACT.COMMON.Logger.ErrorLog("General Service", ":: Set CompanyIndex:" + CompanyIndex.ToString() + " SpName:" + SPName + "Parameters :" + GetParamString(param), dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows[0]["ServerMessage"].ToString());
                    }
                    else if (dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Columns.Contains("ErrorMessage"))
                    {
                        PACT.COMMON.Logger.ErrorLog("General Service", ":: Set CompanyIndex:" + CompanyIndex.ToString() + " SpName:" + SPName + "Parameters :" + GetParamString(param), dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows[0]["ErrorMessage"].ToString());
                    }
                    else
                    {
                        PACT.COMMON.Logger.ErrorLog("General Service", ":: Set CompanyIndex:" + CompanyIndex.ToString() + " SpName:" + SPName + "Parameters :" + GetParamString(param), "");
                    }
                }
            }
            else
            {
                PACT.COMMON.Logger.ErrorLog("General Service", ":: Set CompanyIndex:" + CompanyIndex.ToString() + " SpName:" + SPName + "Parameters :" + GetParamString(param), Message);
            }
        }

        /// <summary>
        /// Logs the query text at debug level and runs it without a catch, so failures propagate.
        /// The connection follows the instance IsOffline flag.
        /// </summary>
        public DataSet ExecuteQuery(string Query, int CompanyIndex)
        {
            PACT.COMMON.Logger.Instance();
            PACT.COMMON.Logger.DebugLog("General Service", ":: Set CompanyIndex:" + CompanyIndex.ToString() + " SpName:" + Query, "");
            return Adapter.ExecuteQuery(Query, Adapter.GetConnection(CompanyIndex, IsOffline));

        }

        /// <summary>
        /// Works like Get but executes whatever DBAdapterAccess holds, using the instance IsOffline
        /// connection.
        /// </summary>
        public DataSet GetDetails(int CompanyIndex, ArrayList param, string SPName)
        {
            DataSet CommonSet = new DataSet();
            long ReturnValue = 0;
            try
            {
                SQLDBResult dbResult = Adapter.Execute(SPName, param, Adapter.GetConnection(CompanyIndex, IsOffline));
                CommonSet = dbResult.Contents;
                ReturnValue = Convert.ToInt64(dbResult.Parameters["@RETURN_VALUE"]);
                LogException(param, SPName, CompanyIndex, dbResult, "", ReturnValue);
            }
            catch (Exception Ex)
            {
                LogException(param, SPName, CompanyIndex, null, Ex.Message.ToString(), ReturnValue);
            }
            return CommonSet;
        }

    }
}
