/*
 * Builds positional parameter lists for the administration stored procedures and hands them to
 * DBHandler or General, returning what those give back. Most lists start with the caller's values
 * and end with session values read from SessionManager, so the order of the Add calls is the order
 * the procedure receives. Reads go through General().Get or a DBHandler method. The bulk saves
 * share SetWithSession, which appends user, role and language before General().SetWithDataSet
 * runs. Methods with a CompanyIndex argument use it instead of SessionManager.CompanyIndex; the
 * string form goes through Convert.ToInt32, which throws on text that is not a number.
 */
using System;
using System.Collections;
using System.Data;
using PACT.COMMON;
using MelnoTor._0.Common;

namespace PACT.MODEL
{
    /// <summary>
    /// Users, codes, units of measure and bulk operations of the administration screens.
    /// </summary>
    public class Administration
    {
        /// <summary>
        /// The user's row (and with CompanyIndex 0 the companies the user may open), as the login
        /// actions read it; falls back to GetUserDetails like AdminController.GetClientUserDetails1.
        /// </summary>
        public DataSet GetClientUserDetails(int CompanyIndex, string UserName, out long ReturnValue)
        {
            // The same two-entry list (user name, then language) is reused for the fallback call,
            // so both procedures get identical input.
            ArrayList param = new ArrayList();
            param.Add(UserName);
            param.Add(SessionManager.LanguageID);

            // An out parameter is unassigned on entry, and C# requires it to be assigned before it
            // can be passed by ref to DBHandler.
            ReturnValue = 0;
            PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
            DataSet ds = DBH.GetClientUserDetails(CompanyIndex, param, ref ReturnValue);
            // The fallback runs only when the first call gives no DataSet or one with no tables; a
            // DataSet holding an empty table does not trigger it. ReturnValue then holds whatever
            // the second call set.
            if (ds == null || ds.Tables.Count == 0)
            {
                ds = DBH.GetUserDetails(CompanyIndex, param, ref ReturnValue);
            }
            // Still null when both calls return null.
            return ds;
        }

        public DataSet GetUsersDet(int CompanyIndex, string UserID)
        {
            ArrayList param = new ArrayList();
            param.Add(UserID);
            param.Add(SessionManager.LanguageID);

            long ReturnValue;
            // The procedure's ReturnValue is read into a local and dropped, so callers get only
            // the DataSet.
            return new General().Get(CompanyIndex, param, "spADM_GetUsersDet", out ReturnValue);
        }

        public DataSet GetDivisions()
        {
            ArrayList param = new ArrayList();
            // Location, user, role and language all come from the current session, so the result
            // depends on who is logged in.
            param.Add(SessionManager.LocationID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);
            return new PACT.DBHandler.DBHandler().GetDivisions(SessionManager.CompanyIndex, param);
        }

        public DataSet GetAllListViewsDef()
        {
            ArrayList param = new ArrayList();
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.LanguageID);
            return new PACT.DBHandler.DBHandler().GetAllListViewsDef(SessionManager.CompanyIndex, param);
        }

        /// <summary>
        /// The caller builds the whole parameter list. ReturnValue starts at 0 and afterwards holds
        /// what DBHandler set.
        /// </summary>
        public DataSet ResetPassword(int CompanyIndex, ArrayList param, out long ReturnValue)
        {
            ReturnValue = 0;
            return new PACT.DBHandler.DBHandler().ResetPassword(CompanyIndex, param, ref ReturnValue);
        }

        public DataSet getUserRoles(string ScreenID, string CompanyIndex, ArrayList param)
        {
            long ReturnValue;
            // The caller's list goes through unchanged. CompanyIndex arrives as text and is
            // converted here.
            return new General().Get(Convert.ToInt32(CompanyIndex), param, "spADM_GetUserRoles", out ReturnValue);
        }

        /// <summary>
        /// The first row of the code definition that GetCodeData gives for a new node, or null.
        /// </summary>
        public DataRow GetCodeData(long CostCenterID, long ParentID, string DataXML, bool IsName, bool IsGroupCode)
        {
            ArrayList param = new ArrayList();
            param.Add(CostCenterID);
            param.Add(ParentID);
            // A null DataXML is sent as an empty string.
            param.Add(DataXML == null ? "" : DataXML);
            // The fourth slot always goes as a null entry, which keeps the list at six positions.
            param.Add(null);
            param.Add(IsName);
            // IsGroupCode goes as the integer 1 or 0, while IsName above goes as a bool.
            param.Add(IsGroupCode ? 1 : 0);

            DataSet ds = new PACT.DBHandler.DBHandler().GetCodeData(SessionManager.CompanyIndex, param);
            // A null DataSet, no tables, or an empty first table all yield null, so callers must
            // check for null before reading the row.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0];
            }
            return null;
        }

        /// <summary>
        /// The next code of a cost center (the procedure's @CodeGenerated output).
        /// </summary>
        public static string GetAutoSequence(int CostCenterID, out string Sequence, string ScreenID, string CompanyIndex)
        {
            ArrayList param = new ArrayList();
            param.Add(CostCenterID);
            param.Add(ScreenID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.LanguageID);

            // The DataSet that Get returns is discarded. Sequence is filled through Get's out
            // argument, and the same string is also returned, so callers can use either one.
            new General().Get(Convert.ToInt32(CompanyIndex), param, "spCOM_GetAutoSequence", out Sequence, 0);
            return Sequence;
        }

        public static DataSet BulkEditDetals(int CallType, long ID, int CostCenterID, string ProfileName, string FieldXML, string FilterXML, string Options, out long ReturnValue)
        {
            ArrayList param = new ArrayList();
            param.Add(CallType);
            param.Add(ID);
            param.Add(CostCenterID);
            param.Add(ProfileName);
            param.Add(FieldXML);
            param.Add(FilterXML);
            param.Add(Options);
            // Seven caller values go in here, and SetWithSession then adds four session values,
            // giving an eleven-entry list.
            return SetWithSession(param, "spADM_BulkEditDetals", out ReturnValue);
        }

        public static DataSet BulkApprovals(int CostCenterID, bool IsInventory, string Remarks, string DocInfo, int Status, DateTime Date, ref long ReturnValue)
        {
            ArrayList param = new ArrayList();
            param.Add(CostCenterID);
            param.Add(IsInventory);
            param.Add(Remarks);
            param.Add(DocInfo);
            param.Add(Status);
            param.Add(Date);
            // BulkApprovals takes ReturnValue by ref but passes it on as out, so whatever value
            // the caller put in is ignored and overwritten.
            return SetWithSession(param, "spDOC_BulkApprovals", out ReturnValue);
        }

        public DataSet SetDimensionWiseLockData(int Mode, string XML, out long ReturnValue)
        {
            ArrayList param = new ArrayList();
            param.Add(Mode);
            param.Add(XML);
            return SetWithSession(param, "spADM_SetDimensionWiseLockData", out ReturnValue);
        }

        // Appends @UserName, @UserID, @RoleID, @LangID and calls the procedure.
        private static DataSet SetWithSession(ArrayList param, string SPName, out long ReturnValue)
        {
            // This appends to the caller's own ArrayList, so reusing one list for two calls would
            // carry the session values twice.
            param.Add(SessionManager.UserName);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);
            return new General().SetWithDataSet(SessionManager.CompanyIndex, param, SPName, out ReturnValue);
        }

        /// <summary>
        /// Units of measure: @ProductID and @ProductWise, then the screen's values.
        /// </summary>
        public DataSet getUOM(long ProductID, bool ProductWise, string ScreenID, string CompanyIndex, ArrayList param)
        {
            // Example: ProductID 7, ProductWise true and param {"A", 3} give {7, true, "A", 3};
            // with param null the list is just {7, true}.
            ArrayList values = new ArrayList();
            values.Add(ProductID);
            values.Add(ProductWise);
            if (param != null)
            {
                values.AddRange(param);
            }
            return getUOM(ScreenID, CompanyIndex, values);
        }

        public DataSet getUOM(string ScreenID, string CompanyIndex, ArrayList param)
        {
            long ReturnValue;
            // Both overloads end here, so spINV_GetUOM gets whatever list was built, with no
            // session values added.
            return new General().Get(Convert.ToInt32(CompanyIndex), param, "spINV_GetUOM", out ReturnValue);
        }

        public long AddUOM(ArrayList param, int CompanyIndex, out string Message)
        {
            long ReturnValue;
            // The procedure's message goes out through Message and its value becomes the result.
            // AddUOM and RemoveUOM differ only in the procedure name.
            Message = new General().Set(CompanyIndex, param, "spINV_AddUOM", out ReturnValue);
            return ReturnValue;
        }

        public long RemoveUOM(ArrayList param, int CompanyIndex, out string Message)
        {
            long ReturnValue;
            Message = new General().Set(CompanyIndex, param, "spINV_RemoveUOM", out ReturnValue);
            return ReturnValue;
        }
    }
}
