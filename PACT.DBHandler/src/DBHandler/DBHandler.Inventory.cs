/*
 * Inventory operations are thin wrappers: each method passes CompanyIndex and param unchanged to
 * one of the class helpers Get, Set or SetWithDataSet, along with a fixed spINV_ name string. Read
 * methods call Get and return its DataSet. Write methods call Set and return its string, and three
 * methods call SetWithDataSet, which yields a DataSet and also fills ReturnValue. Nothing here
 * checks its arguments, and any exception from a helper goes straight to the caller.
 */
using System.Collections;
using System.Data;

namespace PACT.DBHandler
{
    public partial class DBHandler
    {
        // Products, batches, matrix and substitutes (spINV_)
        public string DeleteProduct(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spINV_DeleteProduct", out ReturnValue);
        /// <summary>
        /// ReturnValue is declared ref but handed on as out, so any value the caller stores in it
        /// beforehand is ignored and replaced by the value Set assigns.
        /// </summary>
        public string DeleteSubstituteGroup(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spINV_DeleteSubstituteGroup", out ReturnValue);
        /// <summary>
        /// Despite the Get prefix, this goes through SetWithDataSet, so callers receive both a
        /// DataSet and a filled ReturnValue.
        /// </summary>
        public DataSet GetBinsDimension(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spINV_GetBinsDimension", out ReturnValue);
        public DataSet GetLinkedProducts(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spINV_GetLinkedProducts");
        public DataSet GetMatrixData(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spINV_GetMatrixData");
        public DataSet GetPosPoints(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spINV_GetPosPoints");
        public DataSet GetPriceChart(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spINV_GetPriceChart");
        public DataSet GetProductDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spINV_GetProductDetails");
        public DataSet GetProductQOH(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spINV_GetProductQOH");
        public DataSet GetProductSearchFields(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spINV_GetProductSearchFields");
        public DataSet GetReOrderABC(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spINV_GetReOrderABC");
        public DataSet GetReOrderLevelData(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spINV_GetReOrderLevelData");
        public DataSet GetReorderPCProfile(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spINV_GetReorderPCProfile");
        /// <summary>
        /// Like GetBinsDimension, this uses SetWithDataSet; the name string is passed exactly as
        /// written here, and renaming the method would not change it.
        /// </summary>
        public DataSet GetSubstitueGroups(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spINV_GetSubstitueGroups", out ReturnValue);
        public DataSet GetSubstituteTypeData(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spINV_GetSubstituteTypeData");
        public DataSet GetTaxChart(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spINV_GetTaxChart");
        public string RemoveMatrixLayout(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spINV_RemoveMatrixLayout", out ReturnValue);
        public DataSet SearchPOSProduct(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spINV_SearchPOSProduct");
        public DataSet SearchProductCatalog(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spINV_SearchProductCatalog");
        public string SetMatrix(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spINV_SetMatrix", out ReturnValue);
        public string SetProductSubstitutes(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spINV_SetProductSubstitutes", out ReturnValue);
        /// <summary>
        /// Unlike the ref-based methods above, ReturnValue is out here, so callers need not
        /// initialise it before the call.
        /// </summary>
        public string SetQuickBatch(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spINV_SetQuickBatch", out ReturnValue);
        /// <summary>
        /// Returns the DataSet from SetWithDataSet rather than the string Set returns, so callers
        /// of the multiple form read their results from tables.
        /// </summary>
        public DataSet SetQuickBatchMumtiple(int CompanyIndex, ArrayList param, out long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spINV_SetQuickBatchMumtiple", out ReturnValue);
    }
}
