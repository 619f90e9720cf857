/*
 * Holds one account and turns it into positional lists for the account procedures. The reads
 * (details, copy, type) send an account id with the session user, role and language through
 * DBHandler or General().Get. SaveAccount sends a long fixed-order list to spACC_SetAccount via
 * General().Set, and SaveAccountQuick sends a short one through MasterNode.SaveNode. Each save
 * returns the procedure's string result and passes its value through ReturnValue. Several methods
 * take an AccountID argument that hides the property, so only GetAccountDetails and the two saves
 * read this object's AccountID.
 */
using System;
using System.Collections;
using System.Data;
using PACT.COMMON;
using MelnoTor._0.Common;

namespace PACT.MODEL.Data
{
    /// <summary>
    /// An account (cost center 2) as the account screens post it; the field names are the
    /// account columns that the mobile import (MCommonController.SetCostCenterData) sends to spACC_SetAccount.
    /// </summary>
    public class Accounts
    {
        public long AccountID { get; set; }
        public string AccountCode { get; set; }
        public string AccountName { get; set; }
        public string AliasName { get; set; }
        public int AccountTypeID { get; set; }
        public int StatusID { get; set; }
        public long AccountGroup { get; set; }
        public bool IsGroup { get; set; }
        public int CreditDays { get; set; }
        public double CreditLimit { get; set; }
        public int DebitDays { get; set; }
        public double DebitLimit { get; set; }
        public int Currency { get; set; }
        public long PurchaseAccount { get; set; }
        public long SalesAccount { get; set; }
        public long COGSAccountID { get; set; }
        public long ClosingStockAccountID { get; set; }
        public long PDCReceivableAccount { get; set; }
        public long PDCPayableAccount { get; set; }
        public bool IsBillwise { get; set; }
        public int PaymentTerms { get; set; }
        public long LetterofCredit { get; set; }
        public long TrustReceipt { get; set; }
        public long TrustReceiptAccount { get; set; }
        public long MarginAccount { get; set; }
        public string GUID { get; set; }
        public string CustomFieldsQuery { get; set; }
        public string NumericFieldsQuery { get; set; }
        public string Options { get; set; }
        public string ContactsXML { get; set; }
        public string ContactCode { get; set; }
        public string NotesXML { get; set; }
        public string AddressXML { get; set; }
        public string AssignmentXML { get; set; }
        public string Description { get; set; }
        public long GroupSeqNoLength { get; set; }
        public string StaticFieldsQuery { get; set; }
        public long WID { get; set; }
        public string CCMapXML { get; set; }

        public DataSet GetAccountDetails()
        {
            ArrayList param = new ArrayList();
            // This reads the AccountID property, so it must be set before the call.
            param.Add(AccountID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);
            return new PACT.DBHandler.DBHandler().GetAccountDetails(SessionManager.CompanyIndex, param);
        }

        /// <summary>
        /// The AccountID argument hides the property, so the id passed in is sent, not this
        /// object's.
        /// </summary>
        public DataSet GetCopyAccountDetails(long AccountID)
        {
            ArrayList param = new ArrayList();
            param.Add(AccountID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);

            long ReturnValue;
            return new General().Get(SessionManager.CompanyIndex, param, "spACC_GetCopyAccountDetails", out ReturnValue);
        }

        /// <summary>
        /// The account's AccountTypeID (first column of the first row), 0 when there is none.
        /// </summary>
        public int GetAccountType(long AccountID)
        {
            ArrayList param = new ArrayList();
            param.Add(AccountID);
            param.Add(SessionManager.LanguageID);

            long ReturnValue;
            DataSet ds = new General().Get(SessionManager.CompanyIndex, param, "spACC_GetAccountType", out ReturnValue);
            // Returns 0 when there are no tables, no rows, or the first cell is DBNull.
            // Convert.ToInt32 accepts any numeric column type; for example, a long 5 gives 5.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows[0][0] != DBNull.Value)
            {
                return Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            }
            return 0;
        }

        /// <summary>
        /// Saves the account through spACC_SetAccount in the parameter order of MCommonController.SetCostCenterData;
        /// the positions that only the offline import fills go as its defaults.
        /// </summary>
        public string SaveAccount(out long ReturnValue)
        {
            // The GUID is fixed once here, so one value is used for the whole list. A missing one
            // gets a fresh Guid.NewGuid() on each call, and the GUID property is not updated.
            string NodeGUID = string.IsNullOrEmpty(GUID) ? Guid.NewGuid().ToString() : GUID;
            ArrayList param = new ArrayList();
            param.Add(AccountID);
            // AccountCode and AccountName pass as they are, including null, while the optional
            // texts below turn null into "".
            param.Add(AccountCode);
            param.Add(AccountName);
            param.Add(AliasName ?? "");
            param.Add(AccountTypeID);
            param.Add(StatusID);
            param.Add(AccountGroup);
            param.Add(IsGroup);
            param.Add(CreditDays);
            param.Add(CreditLimit);
            param.Add(DebitDays);
            param.Add(DebitLimit);
            param.Add(Currency);
            param.Add(PurchaseAccount);
            param.Add(SalesAccount);
            param.Add(COGSAccountID);
            param.Add(ClosingStockAccountID);
            param.Add(PDCReceivableAccount);
            param.Add(PDCPayableAccount);
            param.Add(IsBillwise);
            param.Add(PaymentTerms);
            param.Add(LetterofCredit);
            param.Add(TrustReceipt);
            param.Add(TrustReceiptAccount);
            param.Add(MarginAccount);
            // The company GUID, the node GUID and the empty string after them keep fixed
            // positions, so inserting a value anywhere shifts every later slot.
            param.Add(SessionManager.CompanyGUID);
            param.Add(NodeGUID);
            param.Add("");
            param.Add(SessionManager.UserName);
            param.Add(CustomFieldsQuery ?? "");
            param.Add(NumericFieldsQuery ?? "");
            param.Add(Options ?? "");
            param.Add(ContactsXML ?? "");
            param.Add(ContactCode ?? "");
            param.Add(NotesXML ?? "");
            param.Add(AddressXML ?? "");
            param.Add(AssignmentXML ?? "");
            // From here on, session values alternate with fixed literals that stand in the
            // positions only the offline import fills.
            param.Add(0);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.UserID);
            param.Add(1);
            // AccountTypeID and AccountGroup are sent a second time at these positions. A change
            // to how one is filled must be made in both places, or the procedure receives two
            // different values.
            param.Add(AccountTypeID);
            param.Add(AccountGroup);
            param.Add(0);
            param.Add(0);
            param.Add(0);
            param.Add(0);
            param.Add(false);
            param.Add(0);
            // CreditLimit and DebitLimit likewise appear twice in the list.
            param.Add(CreditLimit);
            param.Add(DebitLimit);
            param.Add(0);
            param.Add("");
            param.Add(0);
            param.Add("");
            param.Add("");
            param.Add("");
            param.Add(false);
            // GroupSeqNoLength and Description close the list, with a null Description sent as "".
            param.Add(GroupSeqNoLength);
            param.Add(Description ?? "");
            param.Add(false);
            return new General().Set(SessionManager.CompanyIndex, param, "spACC_SetAccount", out ReturnValue);
        }

        public string SaveAccountQuick(out long ReturnValue)
        {
            // The quick list carries only these nine values, in an order different from
            // SaveAccount's.
            ArrayList param = new ArrayList();
            param.Add(AccountID);
            param.Add(AccountCode);
            param.Add(AccountName);
            param.Add(AccountTypeID);
            param.Add(AccountGroup);
            param.Add(IsGroup);
            param.Add(StaticFieldsQuery ?? "");
            param.Add(CustomFieldsQuery ?? "");
            // The same GUID rule applies as in SaveAccount: a fresh value on each call when none
            // is set.
            param.Add(string.IsNullOrEmpty(GUID) ? Guid.NewGuid().ToString() : GUID);
            return MasterNode.SaveNode(param, "spACC_SaveAccountQuick", out ReturnValue);
        }

        /// <summary>
        /// This uses the AccountID argument, not the property.
        /// </summary>
        public string DeleteAccount(long AccountID, out long ReturnValue)
        {
            ArrayList param = new ArrayList();
            param.Add(AccountID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);
            return new General().Set(SessionManager.CompanyIndex, param, "spACC_DeleteAccount", out ReturnValue);
        }

        /// <summary>
        /// The caller's list (@NodeID, @WID, @CCMapXML, @UserName, @UserID, @LangID), saved as
        /// CommonController.SetAddressQuick saves it.
        /// </summary>
        public static string SaveAddressQuick(ArrayList param, out long ReturnValue)
        {
            // An out parameter must be assigned before C# lets it go by ref to DBHandler. After
            // the call it holds what DBHandler set.
            ReturnValue = 0;
            // The caller's list goes through unchanged, so its order must match the entries named
            // in the summary.
            return new PACT.DBHandler.DBHandler().SetAddressQuick(SessionManager.CompanyIndex, param, ref ReturnValue);
        }
    }
}
