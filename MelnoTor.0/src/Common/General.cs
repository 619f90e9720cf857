/*
 * Runs named stored procedures against a per-company database through ConnectionLog and wraps each
 * call with logging. Get, Set and SetWithDataSet execute the procedure, read @RETURN_VALUE and
 * hand the result to LogException. LogException writes entries through PACT.COMMON.Logger and,
 * depending on LogDBError, also records the call in the database through DBLog. In those methods
 * failures are caught and turned into empty results. The two settings live in static fields shared
 * by all instances. Uploaded files are resolved under the configured uploads folder and returned
 * as Base64.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;

using System.IO;

namespace MelnoTor._0.Common
{
    public class General
    {
        public bool IsRemoteConnection = true;

        /// <summary>
        /// Fills the shared static settings only while they are null or empty, so the first
        /// instance reads the configuration and later instances reuse it. A missing DBTYPE leaves
        /// DataBase null, and the next constructor tries again.
        /// </summary>
        public General()
        {

            if (DataBase == null || DataBase.Equals(""))
            {
                DataBase = ConfigurationManager.AppSettings["DBTYPE"];
            }

            if (LogDBError == null || LogDBError.Equals(""))
            {
                LogDBError = ConfigurationManager.AppSettings["LogDBError"];
                // A missing LogDBError setting becomes NONE, which turns off every DBLog write.
                // The only other value checked is ALL, which also records calls that did not fail.
                if (LogDBError == null)
                {
                    LogDBError = "NONE";
                }
            }

        }

        #region Custom Methods

        // To get Output parameter
        public string Get(int CompanyIndex, ArrayList param, string SPName, out string OutputParameterName, int iFlg)
        {
            // Returns the @CodeGenerated output parameter. It returns an empty string when the
            // procedure has no such parameter, when DataBase is not SQL, or when anything in the
            // try block throws.
            OutputParameterName = "";
            long ReturnValue = 0;
            try
            {
                if (DataBase.Equals("SQL"))
                {
                    SQLDBResult result = ConnectionLog.Execute(SPName, param, ConnectionLog.GetConnection(CompanyIndex));
                    if (result.Parameters.ContainsKey("@CodeGenerated"))
                        OutputParameterName = result.Parameters["@CodeGenerated"].ToString();

                    ReturnValue = Convert.ToInt64(result.Parameters["@RETURN_VALUE"]);

                    // An exception from the logging itself also lands in the catch below. The call
                    // is then logged a second time as a failure and an empty string is returned,
                    // though the out value may already be set.
                    LogException(param, SPName, CompanyIndex, result, "", ReturnValue);

                    return OutputParameterName;
                }
            }
            catch (Exception ex)
            {
                LogException(param, SPName, CompanyIndex, null, ex.Message, ReturnValue);
            }

            return "";
        }

        // To get DataSet
        public DataSet Get(int CompanyIndex, ArrayList param, string SPName, out long ReturnValue)
        {
            // Starts as an empty DataSet, so callers get a non-null, empty set when DataBase is
            // not SQL or the call fails.
            DataSet dsData = new DataSet();
            ReturnValue = 0;

            try
            {
                if (DataBase.Equals("SQL"))
                {
                    SQLDBResult result = ConnectionLog.Execute(SPName, param, ConnectionLog.GetConnection(CompanyIndex));
                    ReturnValue = Convert.ToInt64(result.Parameters["@RETURN_VALUE"]);
                    dsData = result.Contents;
                    LogException(param, SPName, CompanyIndex, result, "", ReturnValue);
                }
            }
            catch (Exception ex)
            {
                LogException(param, SPName, CompanyIndex, null, ex.Message, ReturnValue);
            }
            return dsData;
        }

        /// <summary>
        /// Renders parameters as comma-prefixed log text. Strings and DateTime values are
        /// single-quoted with inner quotes doubled, null becomes NULL, and anything else uses
        /// ToString. For example {"a'b", 5, null} gives "\n ,'a''b'\n ,5\n ,NULL", and an empty
        /// list gives an empty string.
        /// </summary>
        private string GetParamString(ArrayList param)
        {
            string PString = "";

            for (int i = 0; i < param.Count; i++)
            {
                if (param[i] != null)
                {
                    if (param[i].GetType() == typeof(string) || param[i].GetType() == typeof(DateTime))
                    {
                        PString += "\n ,'" + param[i].ToString().Replace("'", "''") + "'";
                    }
                    else
                    {
                        PString += "\n ," + param[i].ToString();
                    }
                }
                else if (param[i] == null)
                {
                    PString += "\n ,NULL";
                }
            }
            return PString;
        }

        // To Set/Insert Data
        public string Set(int CompanyIndex, ArrayList param, string SPName, out long ReturnValue)
        {
            // Returns the ErrorMessage value from the first row of the last result table when that
            // table has rows and that column. Otherwise, and on any failure, it returns an empty
            // string.
            ReturnValue = 0;

            try
            {
                if (DataBase.Equals("SQL"))
                {
                    SQLDBResult result = ConnectionLog.Execute(SPName, param, ConnectionLog.GetConnection(CompanyIndex));
                    ReturnValue = Convert.ToInt64(result.Parameters["@RETURN_VALUE"]);

                    LogException(param, SPName, CompanyIndex, result, "", ReturnValue);

                    if (result.Contents != null && result.Contents.Tables.Count > 0)
                    {
                        if (result.Contents.Tables[result.Contents.Tables.Count - 1].Rows.Count > 0 && result.Contents.Tables[result.Contents.Tables.Count - 1].Columns.Contains("ErrorMessage"))
                            return result.Contents.Tables[result.Contents.Tables.Count - 1].Rows[0]["ErrorMessage"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(param, SPName, CompanyIndex, null, ex.Message, ReturnValue);
            }

            return string.Empty;
        }

        // To Set/Insert Data
        public DataSet SetWithDataSet(int CompanyIndex, ArrayList param, string SPName, out long ReturnValue)
        {
            // Follows the same flow as the DataSet overload of Get. It returns result.Contents on
            // success and a new empty DataSet when DataBase is not SQL or the call throws.
            ReturnValue = 0;
            try
            {
                if (DataBase.Equals("SQL"))
                {
                    SQLDBResult result = ConnectionLog.Execute(SPName, param, ConnectionLog.GetConnection(CompanyIndex));
                    ReturnValue = Convert.ToInt64(result.Parameters["@RETURN_VALUE"]);
                    LogException(param, SPName, CompanyIndex, result, "", ReturnValue);

                    return result.Contents;
                }
            }
            catch (Exception ex)
            {
                LogException(param, SPName, CompanyIndex, null, ex.Message, ReturnValue);
            }
            return new DataSet();
        }

        /// <summary>
        /// With a result, first writes debug entries from the last result table, then treats
        /// ReturnValue -999 with a non-empty last table as an error. A null result means the caller
        /// caught an exception, so Message is logged as the error. For DBLog, NONE writes nothing,
        /// ALL also records non-error calls, and any other value records errors only.
        /// </summary>
        private void LogException(ArrayList param, string SPName, int CompanyIndex, SQLDBResult dbResult, string Message, long ReturnValue)
        {
            if (dbResult != null)
            {

                if (dbResult.Contents.Tables.Count > 0 && dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Columns.Contains("ServerMessage") && dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows.Count > 0)
                {
                    PACT.COMMON.Logger.Instance();
                    PACT.COMMON.Logger.DebugLog("General Service", ":: Set CompanyIndex:" + CompanyIndex.ToString() + " SpName:" + SPName, "paramerters" + GetParamString(param) + " message=" + dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows[0]["ServerMessage"].ToString());
                }

                // This if/else is separate from the ServerMessage check above. A table with
                // ServerMessage but no ErrorMessage therefore yields both the ServerMessage debug
                // entry and the plain one.
                if (dbResult.Contents.Tables.Count > 0 && dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Columns.Contains("ErrorMessage") && dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows.Count > 0)
                {
                    PACT.COMMON.Logger.Instance();
                    PACT.COMMON.Logger.DebugLog("General Service", ":: Set CompanyIndex:" + CompanyIndex.ToString() + " SpName:" + SPName, "paramerters" + GetParamString(param) + " message=" + dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows[0]["ErrorMessage"].ToString());
                }
                else
                {
                    PACT.COMMON.Logger.Instance();
                    PACT.COMMON.Logger.DebugLog("General Service", ":: Set CompanyIndex:" + CompanyIndex.ToString() + " SpName:" + SPName, "paramerters" + GetParamString(param));
                }

                // Only an exact -999 with at least one row in the last table counts as an error.
                // The message comes from ServerMessage first, then ErrorMessage, and is otherwise
                // empty.
                if (ReturnValue == -999 && dbResult.Contents.Tables.Count > 0 && dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows.Count > 0)
                {
                    PACT.COMMON.Logger.Instance();
                    PACT.COMMON.Logger.InfoLog("OnStartup: Logger Instance Created Successfully");
                    PACT.COMMON.Logger.InfoLog("OnStartup: Application Starting...");
                    if (dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Columns.Contains("ServerMessage"))
                    {
                        if (LogDBError != "NONE")
                        {
                            DBLog("ERROR", param, SPName, CompanyIndex, dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows[0]["ServerMessage"].ToString());
                        }

                        PACT.COMMON.Logger.ErrorLog("General Service", ":: Set CompanyIndex:" + CompanyIndex.ToString() + " SpName:" + SPName + "Parameters :" + GetParamString(param), dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows[0]["ServerMessage"].ToString());
                    }
                    else if (dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Columns.Contains("ErrorMessage"))
                    {
                        if (LogDBError != "NONE")
                        {
                            DBLog("ERROR", param, SPName, CompanyIndex, dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows[0]["ErrorMessage"].ToString());
                        }

                        PACT.COMMON.Logger.ErrorLog("General Service", ":: Set CompanyIndex:" + CompanyIndex.ToString() + " SpName:" + SPName + "Parameters :" + GetParamString(param), dbResult.Contents.Tables[dbResult.Contents.Tables.Count - 1].Rows[0]["ErrorMessage"].ToString());
                    }
                    else
                    {
                        if (LogDBError != "NONE")
                        {
                            DBLog("ERROR", param, SPName, CompanyIndex, string.Empty);
                        }
                        PACT.COMMON.Logger.ErrorLog("General Service", ":: Set CompanyIndex:" + CompanyIndex.ToString() + " SpName:" + SPName + "Parameters :" + GetParamString(param), "");
                    }
                }
                else if (LogDBError == "ALL")
                {
                    // Reached for every call outside the error branch when LogDBError is ALL,
                    // including -999 results whose last table is empty.
                    DBLog("ALL", param, SPName, CompanyIndex, string.Empty);
                }
            }
            else
            {
                if (LogDBError != "NONE")
                {
                    DBLog("ERROR", param, SPName, CompanyIndex, Message);
                }
                PACT.COMMON.Logger.ErrorLog("General Service", ":: Set CompanyIndex:" + CompanyIndex.ToString() + " SpName:" + SPName + "Parameters :" + GetParamString(param), Message);
            }
        }

        /// <summary>
        /// Writes one row through spADM_SetLog with three values in order: the log type, the
        /// procedure name plus a newline and GetParamString output, and the message. It runs only
        /// when DataBase is SQL and CompanyIndex is above 0. Any exception is caught and discarded,
        /// so it does not reach the caller.
        /// </summary>
        private void DBLog(string logType, ArrayList param, string SPName, int CompanyIndex, string Message)
        {
            try
            {
                if (DataBase.Equals("SQL") && CompanyIndex > 0)
                {
                    ArrayList Opram = new ArrayList();

                    Opram.Add(logType);
                    Opram.Add(SPName + " \n" + GetParamString(param));
                    Opram.Add(Message);

                    ConnectionLog.Execute("spADM_SetLog", Opram, ConnectionLog.GetConnection(CompanyIndex));
                }
            }
            catch { }
        }

        // To Insert Table or drop Table
        public int ExecuteScript(string Query, int CompanyIndex)
        {
            // There is no try block here, so exceptions from ConnectionLog reach the caller.
            return ConnectionLog.Execute(Query, ConnectionLog.GetConnection(CompanyIndex));
        }

        public DataSet ReturnDataByQuery(string strQuery, int CompanyIndex)
        {
            try
            {
                // Any failure while opening, running or filling is caught, and an empty DataSet is
                // returned in its place.
                using (SqlConnection cn = new SqlConnection(ConnectionLog.GetConnection(CompanyIndex)))
                {
                    SqlCommand objCmd = new SqlCommand(strQuery, cn);
                    // A CommandTimeout of 0 lets the query run without a time limit.
                    objCmd.CommandTimeout = 0;
                    SqlDataAdapter da = new SqlDataAdapter();
                    da.SelectCommand = objCmd;
                    if (cn.State == ConnectionState.Closed)
                        cn.Open();
                    DataSet dtst = new DataSet();
                    da.Fill(dtst);
                    cn.Close();
                    da.Dispose();
                    return dtst;
                }
            }
            catch (Exception)
            {
            }


            return new DataSet();
        }

        public string ConvertImageToBase64(string GUID, string FileExtension)
        {
            string ImgString = string.Empty;
            // Returns an empty string when either argument is null or empty, when the resolved
            // path lies outside the uploads folder, or when the file does not exist. Otherwise the
            // whole file is read and encoded.
            if (!string.IsNullOrEmpty(GUID) && !string.IsNullOrEmpty(FileExtension))
            {
                string fileFullPath = ReturnPath(GUID, FileExtension);

                if (IsInUploadsFolder(fileFullPath) && System.IO.File.Exists(fileFullPath))
                {

                    byte[] arr = File.ReadAllBytes(fileFullPath);
                    ImgString = Convert.ToBase64String(arr);
                }
            }
            return ImgString.ToString();
        }

        public string ReturnPath(string GUID, string FileExtension)
        {
            // Joins FileUploadsPath, a backslash, the GUID, a dot and the extension. So C:\Files,
            // abc and png give C:\Files\abc.png.
            return ConfigurationManager.AppSettings["FileUploadsPath"].ToString() + @"\" + GUID + "." + FileExtension;
        }

        private bool IsInUploadsFolder(string fileFullPath)
        {
            try
            {
                // The trailing backslash keeps a sibling folder such as C:\Files2 from passing a
                // prefix test against C:\Files.
                string baseFolder = Path.GetFullPath(ConfigurationManager.AppSettings["FileUploadsPath"].ToString() + @"\");
                // GetFullPath collapses .. segments, so a GUID such as ..\x resolves to C:\x.png,
                // which sits above the folder and is rejected.
                string fullPath = Path.GetFullPath(fileFullPath);
                return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any exception during resolution counts as outside the folder. Examples are a
                // missing FileUploadsPath setting or invalid path characters.
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Static, so one value is shared by every instance in the process.
        /// </summary>
        private static string LogDBError = "";
        /// <summary>
        /// Each data method acts only when this equals SQL.
        /// </summary>
        private static string DataBase = "";
    }
}
