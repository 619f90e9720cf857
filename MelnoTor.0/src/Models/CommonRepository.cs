/*
 * Fetches document, screen-definition and posting-check data sets by filling a positional
 * ArrayList with call arguments and session values, then passing it with
 * SessionManager.CompanyIndex to a new DBHandler. The list carries no parameter names, so only the
 * order of the Add calls tells the handler which value is which. Each method creates its own
 * DBHandler. Only GetScreenInfo catches exceptions.
 */
using PACT.COMMON;
using PACT.DBHandler;
using System;
using System.Collections;
using System.Data;

namespace MelnoTor._0.Models
{
    public class CommonRepository
    {
        /// <summary>
        /// Loads a document for copying, reading the same ten-slot list that dsGetEditData builds.
        /// </summary>
        public DataSet dsGetEditDataCopy(string DocPrefix, string DocNumber, string ccid, bool IsInventory)
        {
            ArrayList param = new ArrayList();
            param.Add(ccid);
            param.Add(DocPrefix);
            param.Add(DocNumber);
            // This and the next slot are fixed at 0 where dsGetEditData passes IsPrevNext and 0.
            // With the empty string below in the LockWhere slot, the copy "DOC", "15", "3" sends
            // 3, "DOC", "15", 0, 0, "", then the session values.
            param.Add(0);
            param.Add(0);

            param.Add(string.Empty);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.UserName);
            param.Add(SessionManager.LanguageID);
            PACT.DBHandler.DBHandler dbHandler = new PACT.DBHandler.DBHandler();




            // IsInventory only chooses the handler call: false reads an accounts document, true an
            // inventory document. The parameter list is the same either way.
            if (!IsInventory)
            {
                return dbHandler.GetAccDocument(SessionManager.CompanyIndex, param);

            }
            else
            {
                return dbHandler.GetInvDocument(SessionManager.CompanyIndex, param);
            }
        }

        /// <summary>
        /// IsPrevNext goes into the fourth slot and LockWhere into the sixth, both passed through
        /// unchanged.
        /// </summary>
        public DataSet dsGetEditData(string docprefix, string docnumber, int IsPrevNext, int CostCenterID, string LockWhere, bool IsInventory)
        {
            ArrayList param = new ArrayList();
            param.Add(CostCenterID);
            param.Add(docprefix);
            param.Add(docnumber);
            param.Add(IsPrevNext);
            param.Add(0);
            param.Add(LockWhere);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.UserName);
            param.Add(SessionManager.LanguageID);
            PACT.DBHandler.DBHandler dbHandler = new PACT.DBHandler.DBHandler();

            if (!IsInventory)
            {
                return dbHandler.GetAccDocument(SessionManager.CompanyIndex, param);

            }
            else
            {
                return dbHandler.GetInvDocument(SessionManager.CompanyIndex, param);
            }
        }


        public DataSet GetScreenInfo(int _ScreenID)
        {
            Logger.InfoLog("VoucherGenerator:: Inside GetScreenInfo");
            try
            {
                PACT.DBHandler.DBHandler dbHandler = new PACT.DBHandler.DBHandler();
                ArrayList _Param = new ArrayList();
                _Param.Add(_ScreenID);
                // The preference must exist and its text must equal "True" exactly, so "true" or a
                // missing key both send an empty string.
                if (SessionManager.Preferences.ContainsKey("EnableLocationWise") && SessionManager.Preferences["EnableLocationWise"].ToString() == "True")
                {
                    // A LocationID of 0 or less also sends an empty string, so the slot is always
                    // filled and later slots keep their positions.
                    if (SessionManager.LocationID > 0)
                        _Param.Add(SessionManager.LocationID);
                    else
                        _Param.Add("");
                }
                else
                    _Param.Add("");

                // Follows the same rules as the location slot, using the EnableDivisionWise
                // preference and SessionManager.DivisionID.
                if (SessionManager.Preferences.ContainsKey("EnableDivisionWise") && SessionManager.Preferences["EnableDivisionWise"].ToString() == "True")
                {
                    if (SessionManager.DivisionID > 0)
                        _Param.Add(SessionManager.DivisionID);
                    else
                        _Param.Add("");
                }
                else
                    _Param.Add("");

                ForwardProgress forward = new ForwardProgress();
                // Adds the value returned by ForwardProgress.GetFormattedCode() as the fourth
                // slot, after screen, location and division.
                _Param.Add(forward.GetFormattedCode());
                _Param.Add(SessionManager.UserName);
                _Param.Add(SessionManager.UserID);
                _Param.Add(SessionManager.RoleID);
                _Param.Add(SessionManager.LanguageID);
                DataSet Ds = null;
                Ds = dbHandler.GetDocumentDefinition(SessionManager.CompanyIndex, _Param);
                return Ds;
            }
            catch (Exception ex)
            {
                // Any failure is only logged with its stack trace and turned into a null return,
                // so callers must check for null.
                Logger.ErrorLog("VoucherGenerator:: GetScreenInfo" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Sends the document XML for a posting check. Unlike the other methods, this list puts
        /// RoleID before UserID.
        /// </summary>
        public DataSet CheckInvPosting(string DocumentXML)
        {
            Logger.InfoLog("VoucherGenerator:: Inside CheckInvPosting");
            PACT.DBHandler.DBHandler dbHandler = new PACT.DBHandler.DBHandler();
            ArrayList _Param = new ArrayList();
            _Param.Add(DocumentXML);
            _Param.Add(SessionManager.RoleID);
            _Param.Add(SessionManager.UserID);
            _Param.Add(SessionManager.LanguageID);
            // There is no try/catch here, so handler exceptions reach the caller.
            DataSet CheckPosting = dbHandler.CheckInvPosting(SessionManager.CompanyIndex, _Param);

            Logger.InfoLog("VoucherGenerator:: Exiting CheckInvPosting");
            return CheckPosting;
        }


    }
}
