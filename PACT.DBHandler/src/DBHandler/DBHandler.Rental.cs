/*
 * Rental operations on properties, units, tenants, contracts and quotations are forwarded without
 * change: each method passes CompanyIndex and param to one class helper together with a fixed
 * spREN_ name string. Cancellations, deletions and SaveCompletionDate go to Set, which returns a
 * string and fills ReturnValue, while lookups go to Get and return its DataSet.
 * GetCostCenterNodeID alone uses SetWithDataSet, returning a DataSet and a ReturnValue. Every
 * ReturnValue here is an out parameter, so callers need not initialise it.
 */
using System.Collections;
using System.Data;

namespace PACT.DBHandler
{
    public partial class DBHandler
    {
        // Rental: properties, units, tenants, contracts, quotations (spREN_)
        public string CancelClosedReservation(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spREN_CancelClosedReservation", out ReturnValue);
        public string CancelContract(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spREN_CancelContract", out ReturnValue);
        public string CancelTermination(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spREN_CancelTermination", out ReturnValue);
        /// <summary>
        /// ArrayList is a reference type, so the helper sees the list the caller built rather than
        /// a copy, and this holds for every delete call here.
        /// </summary>
        public string DeleteContract(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spREN_DeleteContract", out ReturnValue);
        public string DeleteProperty(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spREN_DeleteProperty", out ReturnValue);
        public string DeleteQuotation(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spREN_DeleteQuotation", out ReturnValue);
        public string DeleteTenant(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spREN_DeleteTenant", out ReturnValue);
        public string DeleteUnit(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spREN_DeleteUnit", out ReturnValue);
        /// <summary>
        /// Get's DataSet is returned directly; with no try block or null check here, a null from
        /// Get reaches the caller as null.
        /// </summary>
        public DataSet GetContractBalance(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetContractBalance");
        public DataSet GetContractDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetContractDetails");
        public DataSet GetContractsSchedules(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetContractsSchedules");
        public DataSet GetContractsUnitsinCase(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetContractsUnitsinCase");
        /// <summary>
        /// Named as a lookup but routed through SetWithDataSet, so it returns rows and also sets
        /// ReturnValue, unlike the Get-based reads around it.
        /// </summary>
        public DataSet GetCostCenterNodeID(int CompanyIndex, ArrayList param, out long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spREN_GetCostCenterNodeID", out ReturnValue);
        public DataSet GetEditProperty(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetEditProperty");
        public DataSet GetLandLordLocation(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetLandLordLocation");
        /// <summary>
        /// This reads through Get with no ReturnValue, so any number it yields arrives inside the
        /// returned DataSet rather than as an out value.
        /// </summary>
        public DataSet GetNextContractNo(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetNextContractNo");
        public DataSet GetParticularsDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetParticularsDetails");
        public DataSet GetParticularsScreenDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetParticularsScreenDetails");
        public DataSet GetPaymentScreenDef(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetPaymentScreenDef");
        public DataSet GetPayTermsofProperty(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetPayTermsofProperty");
        public DataSet GetPostingDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetPostingDetails");
        public DataSet GetProperty(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetProperty");
        public DataSet GetQuotationDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetQuotationDetails");
        public DataSet GetRenewDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetRenewDetails");
        public DataSet GetSubContracts(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetSubContracts");
        public DataSet GetUnitDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spREN_GetUnitDetails");
        /// <summary>
        /// The only Save-prefixed method here still follows the Set pattern of a string result plus
        /// an out ReturnValue.
        /// </summary>
        public string SaveCompletionDate(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spREN_SaveCompletionDate", out ReturnValue);
    }
}
