/*
 * Maps account and fixed-asset operations to spACC_ stored procedures. Each method forwards
 * CompanyIndex and the positional param list, unchanged and unchecked, to one of three shared
 * helpers together with a fixed procedure name. Get returns a DataSet only, Set returns a string
 * plus a long through ReturnValue, and SetWithDataSet returns a DataSet plus that long. Every
 * method here declares ReturnValue as out, so callers need not assign it first.
 */
using System.Collections;
using System.Data;

namespace PACT.DBHandler
{
    public partial class DBHandler
    {
        // Accounts and fixed assets (spACC_)
        public string ChangeAccount(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spACC_ChangeAccount", out ReturnValue);
        /// <summary>
        /// Despite its name this goes through Set, so the caller gets a string and a ReturnValue,
        /// not rows.
        /// </summary>
        public string CheckDuplicateName(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spACC_CheckDuplicateName", out ReturnValue);
        public string DeleteAsset(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spACC_DeleteAsset", out ReturnValue);
        public string DeleteAssetDeprSchedule(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spACC_DeleteAssetDeprSchedule", out ReturnValue);
        public string DeleteAssetRefDoc(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spACC_DeleteAssetRefDoc", out ReturnValue);
        /// <summary>
        /// One of three methods here that go through SetWithDataSet, so the caller gets rows and a
        /// ReturnValue together.
        /// </summary>
        public DataSet DisposeReverse(int CompanyIndex, ArrayList param, out long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spACC_DisposeReverse", out ReturnValue);
        /// <summary>
        /// The Get wrappers have no ReturnValue; the DataSet the helper produces is their whole
        /// result.
        /// </summary>
        public DataSet GetAccountDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spACC_GetAccountDetails");
        public DataSet GetAssetClassDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spACC_GetAssetClassDetails");
        public DataSet GetAssetDeprSchDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spACC_GetAssetDeprSchDetails");
        public DataSet GetAssetManagementDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spACC_GetAssetManagementDetails");
        public DataSet GetContactsByFeature(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spACC_GetContactsByFeature");
        public DataSet GetDeprBookDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spACC_GetDeprBookDetails");
        public DataSet GetDepreciationDocuments(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spACC_GetDepreciationDocuments");
        public DataSet GetPostingGroupDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spACC_GetPostingGroupDetails");
        /// <summary>
        /// Named like a read but sent through SetWithDataSet, so it also assigns ReturnValue.
        /// </summary>
        public DataSet GetPostJvVoucher(int CompanyIndex, ArrayList param, out long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spACC_GetPostJvVoucher", out ReturnValue);
        public string SetAssetChangeValue(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spACC_SetAssetChangeValue", out ReturnValue);
        public string SetAssetClass(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spACC_SetAssetClass", out ReturnValue);
        public DataSet SetAssetDispose(int CompanyIndex, ArrayList param, out long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spACC_SetAssetDispose", out ReturnValue);
        public string SetAssetManagementDetails(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spACC_SetAssetManagementDetails", out ReturnValue);
        public string SetDeprBook(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spACC_SetDeprBook", out ReturnValue);
        /// <summary>
        /// SetDeprPostingJV and SetDeprPostingJVSummary share the same shape but call two separate
        /// procedures; which one runs depends only on the method called.
        /// </summary>
        public string SetDeprPostingJV(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spACC_SetDeprPostingJV", out ReturnValue);
        public string SetDeprPostingJVSummary(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spACC_SetDeprPostingJVSummary", out ReturnValue);
        public string SetPostingGroup(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spACC_SetPostingGroup", out ReturnValue);
        /// <summary>
        /// The procedure string is spelled exactly like the method, spACC_SetsPostDeprReverseJV.
        /// </summary>
        public string SetsPostDeprReverseJV(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spACC_SetsPostDeprReverseJV", out ReturnValue);
        public string TransferAccount(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spACC_TransferAccount", out ReturnValue);
    }
}
