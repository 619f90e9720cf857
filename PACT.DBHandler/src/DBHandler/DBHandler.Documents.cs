/*
 * Maps accounting and inventory document work to spDOC_ procedures. This covers reading documents,
 * links, bills, products, stock and prices, and saving, posting, suspending, deleting and
 * drafting. Each method passes CompanyIndex and the positional param list on unchanged, with a
 * fixed procedure name, to Get (a DataSet), Set (a string and a long) or SetWithDataSet (a DataSet
 * and a long). ReturnValue is out on some writers and ref on others. The ref ones still hand it on
 * as out, so callers must assign it first, but its value is replaced, never read. The wrappers
 * check nothing, so a wrong count or order in param reaches the helper as it is.
 */
using System.Collections;
using System.Data;

namespace PACT.DBHandler
{
    public partial class DBHandler
    {
        // Accounting and inventory documents (spDOC_)
        public string BulkUpdateInvDocument(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spDOC_BulkUpdateInvDocument", out ReturnValue);
        /// <summary>
        /// CheckCreditLimit, CheckInvPosting, CheckNegativeStock and CheckReorderLevel all go
        /// through Get. Their only result is the DataSet; there is no ReturnValue and no bool.
        /// </summary>
        public DataSet CheckCreditLimit(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_CheckCreditLimit");
        public DataSet CheckInvPosting(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_CheckInvPosting");
        public DataSet CheckNegativeStock(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_CheckNegativeStock");
        public DataSet CheckReorderLevel(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_CheckReorderLevel");
        /// <summary>
        /// DeleteAccDocument takes ReturnValue as out, while DeleteSelectedRows takes it as ref.
        /// Both pass it to Set as out, so the only difference is whether the caller must assign the
        /// variable first.
        /// </summary>
        public string DeleteAccDocument(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spDOC_DeleteAccDocument", out ReturnValue);
        /// <summary>
        /// Deleting a draft goes through SetWithDataSet and returns rows as well as ReturnValue.
        /// The other deletes here return a string from Set.
        /// </summary>
        public DataSet DeleteDocumentDraft(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spDOC_DeleteDocumentDraft", out ReturnValue);
        public string DeleteDocumentRecurrence(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spDOC_DeleteDocumentRecurrence", out ReturnValue);
        public string DeleteInvDocument(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spDOC_DeleteInvDocument", out ReturnValue);
        public string DeleteSelectedRows(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spDOC_DeleteSelectedRows", out ReturnValue);
        public DataSet GetAccBalance(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetAccBalance");
        /// <summary>
        /// GetAccDocument and GetAccDocumentByVersion differ only in the procedure they name. Since
        /// the signatures add nothing, any version value has to travel inside param.
        /// </summary>
        public DataSet GetAccDocument(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetAccDocument");
        public DataSet GetAccDocumentByVersion(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetAccDocumentByVersion");
        public DataSet GetAccountByRef(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetAccountByRef");
        public DataSet GetAddressData(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetAddressData");
        public DataSet GetAllDocuments(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetAllDocuments");
        public DataSet GetArApDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetArApDetails");
        public DataSet GetAssetDetByProduct(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetAssetDetByProduct");
        public DataSet GetAssignedUsers(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetAssignedUsers");
        public DataSet GetBatchDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetBatchDetails");
        /// <summary>
        /// GetBills, GetLCBills and GetBOEs each name their own procedure, and none of them takes a
        /// ReturnValue.
        /// </summary>
        public DataSet GetBills(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetBills");
        public DataSet GetBillwiseCCDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetBillwiseCCDetails");
        /// <summary>
        /// GetBillwiseCCDetails, GetBillWiseData and GetBillWiseDetails call three separate
        /// procedures; the method names must be matched exactly to reach the intended one.
        /// </summary>
        public DataSet GetBillWiseData(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetBillWiseData");
        public DataSet GetBillWiseDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetBillWiseDetails");
        public DataSet GetBOEs(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetBOEs");
        public DataSet GetBomDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetBomDetails");
        public DataSet GetBulkDocumentInfo(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetBulkDocumentInfo");
        public DataSet GetCaseLinkDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetCaseLinkDetails");
        public DataSet GetCCListViewDataID(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetCCListViewDataID");
        public DataSet GetCCValues(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetCCValues");
        public DataSet GetChequeReturnCCDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetChequeReturnCCDetails");
        /// <summary>
        /// GetChequeReturnCCDetails and GetChequeReturnHistory are two separate reads of cheque
        /// returns.
        /// </summary>
        public DataSet GetChequeReturnHistory(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetChequeReturnHistory");
        public DataSet GetCopyLinkDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetCopyLinkDetails");
        public DataSet GetCostCenterNodeFiles(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetCostCenterNodeFiles");
        public DataSet GetCrossDimLinkDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetCrossDimLinkDetails");
        public DataSet GetCurrencyExchange(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetCurrencyExchange");
        public DataSet GetCurrentCodeNumber(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetCurrentCodeNumber");
        /// <summary>
        /// GetDashPDCDocuments and GetPDCDocuments read from two separate procedures with the same
        /// shape.
        /// </summary>
        public DataSet GetDashPDCDocuments(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDashPDCDocuments");
        public DataSet GetDetailsByDocno(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDetailsByDocno");
        public DataSet GetDiscountfields(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDiscountfields");
        public DataSet GetDocDetailsByAccID(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocDetailsByAccID");
        public DataSet GetDocDetailsByDocID(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocDetailsByDocID");
        /// <summary>
        /// GetDocDetailsBYInvDetID and GetDocDetailsByInvID are different procedures: the names
        /// differ by InvDetID against InvID, not only by letter case.
        /// </summary>
        public DataSet GetDocDetailsBYInvDetID(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocDetailsBYInvDetID");
        public DataSet GetDocDetailsByInvID(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocDetailsByInvID");
        public DataSet GetDocDetailsByVoucherNO(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocDetailsByVoucherNO");
        public DataSet GetDocDueDate(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocDueDate");
        public DataSet GetDocStatusHistory(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocStatusHistory");
        public DataSet GetDocsUsedBudget(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocsUsedBudget");
        public DataSet GetDocumentBudgetDefn(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocumentBudgetDefn");
        /// <summary>
        /// GetDocumentDef and GetDocumentDefinition name two different procedures, although both
        /// are plain reads.
        /// </summary>
        public DataSet GetDocumentDef(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocumentDef");
        public DataSet GetDocumentDefinition(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocumentDefinition");
        public DataSet GetDocumentDetailsByID(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocumentDetailsByID");
        public DataSet GetDocumentDrafts(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocumentDrafts");
        public DataSet GetDocumentHistory(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocumentHistory");
        public DataSet GetDocumentPrefix(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocumentPrefix");
        public DataSet GetDocumentRecurrence(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocumentRecurrence");
        public DataSet GetDocVouchersList(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetDocVouchersList");
        public DataSet GetGSTPostingDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetGSTPostingDetails");
        /// <summary>
        /// GetInvDocument and GetInvDocumentByVersion follow the same pattern as the accounting
        /// pair: only the procedure name differs.
        /// </summary>
        public DataSet GetInvDocument(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetInvDocument");
        public DataSet GetInvDocumentByVersion(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetInvDocumentByVersion");
        public DataSet GetjobDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetjobDetails");
        public DataSet GetKitProductDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetKitProductDetails");
        public DataSet GetLCBills(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetLCBills");
        public DataSet GetLCTRAnalysis(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetLCTRAnalysis");
        public DataSet GetLinkDefDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetLinkDefDetails");
        public DataSet GetLinkDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetLinkDetails");
        public DataSet GetLinkDocDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetLinkDocDetails");
        public DataSet GetListViewDataByIDs(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetListViewDataByIDs");
        public DataSet GetPaymentTermDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetPaymentTermDetails");
        public DataSet GetPDCDocuments(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetPDCDocuments");
        public DataSet GetpDOCProductDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetpDOCProductDetails");
        public DataSet GetPDRChequeDiscount(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetPDRChequeDiscount");
        /// <summary>
        /// GetPOSCash and GetPOSDetails are plain reads. GetPosVoucherDetails below differs from
        /// them.
        /// </summary>
        public DataSet GetPOSCash(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetPOSCash");
        public DataSet GetPOSDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetPOSDetails");
        /// <summary>
        /// Named like a read but sent through SetWithDataSet with a ref ReturnValue, so the caller
        /// gets rows and an overwritten long.
        /// </summary>
        public DataSet GetPosVoucherDetails(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spDOC_GetPosVoucherDetails", out ReturnValue);
        public DataSet GetPriceofUnit(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetPriceofUnit");
        public DataSet GetPriceTax(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetPriceTax");
        public DataSet GetProductBundle(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetProductBundle");
        public DataSet GetProductByStockCode(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetProductByStockCode");
        public DataSet GetProductLinkDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetProductLinkDetails");
        public DataSet GetProductQtyOnHand(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetProductQtyOnHand");
        public DataSet GetProductTypeDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetProductTypeDetails");
        public DataSet GetProductwiseBins(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetProductwiseBins");
        /// <summary>
        /// The method name starts with a lower-case g, and so does its procedure string,
        /// spDOC_getProfileBasedon.
        /// </summary>
        public DataSet getProfileBasedon(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_getProfileBasedon");
        public DataSet GetPSPProducts(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetPSPProducts");
        public DataSet GetQtyAdjustmentDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetQtyAdjustmentDetails");
        public DataSet GetReconcileAvgRate(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetReconcileAvgRate");
        public DataSet GetReviseHistory(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetReviseHistory");
        public DataSet GetSchemes(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetSchemes");
        public DataSet GetSerialNumberScreenDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetSerialNumberScreenDetails");
        public DataSet GetSubtituteProducts(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetSubtituteProducts");
        public DataSet GetTempBatches(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetTempBatches");
        public DataSet GetTestCases(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetTestCases");
        public DataSet GetUnApprovedDocuments(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_GetUnApprovedDocuments");
        /// <summary>
        /// IsAccountBillWise and IsBatchExists answer through a DataSet, not a bool, and the
        /// wrapper does not look at the rows.
        /// </summary>
        public DataSet IsAccountBillWise(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_IsAccountBillWise");
        public DataSet IsBatchExists(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spDOC_IsBatchExists");
        /// <summary>
        /// PostBillWiseDetails takes out, while PostInventoryDocument and PostVoucherSave below
        /// take ref. All three return a string from Set.
        /// </summary>
        public string PostBillWiseDetails(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spDOC_PostBillWiseDetails", out ReturnValue);
        public string PostInventoryDocument(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spDOC_PostInventoryDocument", out ReturnValue);
        public string PostVoucherSave(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spDOC_PostVoucherSave", out ReturnValue);
        /// <summary>
        /// SetBouncePosting and SetChequeDiscDocuments take ref, so callers assign ReturnValue
        /// first even though Set replaces it.
        /// </summary>
        public string SetBouncePosting(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spDOC_SetBouncePosting", out ReturnValue);
        public string SetChequeDiscDocuments(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spDOC_SetChequeDiscDocuments", out ReturnValue);
        /// <summary>
        /// SetDocLinkStatus, SetDocStatus and SetPostedDocuments return rows through
        /// SetWithDataSet, each with an out ReturnValue.
        /// </summary>
        public DataSet SetDocLinkStatus(int CompanyIndex, ArrayList param, out long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spDOC_SetDocLinkStatus", out ReturnValue);
        public DataSet SetDocStatus(int CompanyIndex, ArrayList param, out long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spDOC_SetDocStatus", out ReturnValue);
        /// <summary>
        /// SetDocumentDraft uses out and SetDocumentRecurrence uses ref. A caller moving from the
        /// first to the second must assign the variable before the call.
        /// </summary>
        public string SetDocumentDraft(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spDOC_SetDocumentDraft", out ReturnValue);
        public string SetDocumentRecurrence(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spDOC_SetDocumentRecurrence", out ReturnValue);
        public DataSet SetPostedDocuments(int CompanyIndex, ArrayList param, out long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spDOC_SetPostedDocuments", out ReturnValue);
        /// <summary>
        /// SetTempAccDocument returns a string through Set. The two inventory temp saves below
        /// return rows through SetWithDataSet.
        /// </summary>
        public string SetTempAccDocument(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spDOC_SetTempAccDocument", out ReturnValue);
        public DataSet SetTempBulkInvDoc(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spDOC_SetTempBulkInvDoc", out ReturnValue);
        /// <summary>
        /// The procedure name here is shorter than the method name: SetTempInvDocument runs
        /// spDOC_SetTempInvDoc.
        /// </summary>
        public DataSet SetTempInvDocument(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spDOC_SetTempInvDoc", out ReturnValue);
        /// <summary>
        /// The suspend methods for accounting and inventory documents call separate procedures, and
        /// both take an out ReturnValue.
        /// </summary>
        public string SuspendAccDocument(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spDOC_SuspendAccDocument", out ReturnValue);
        public string SuspendInvDocument(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spDOC_SuspendInvDocument", out ReturnValue);
    }
}
