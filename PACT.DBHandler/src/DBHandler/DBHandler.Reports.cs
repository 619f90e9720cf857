/*
 * Report, dashboard, print layout and audit calls are forwarded to the class helpers with a fixed
 * spRPT_ name string, leaving the caller's CompanyIndex and param untouched. Most methods call Get
 * and return its DataSet. The write methods call Set for a string result plus ReturnValue, and
 * SetReportDefaultProperties and Widgets call SetWithDataSet to return a DataSet plus ReturnValue.
 * No method here transforms the result, so shaping the tables is left to callers.
 */
using System.Collections;
using System.Data;

namespace PACT.DBHandler
{
    public partial class DBHandler
    {
        // Reports, dashboards and print layouts (spRPT_)
        public DataSet GetAssignVPTInfo(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetAssignVPTInfo");
        public DataSet GetAuditData(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetAuditData");
        public DataSet GetBarcodeDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetBarcodeDetails");
        public DataSet GetBRSLayout(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetBRSLayout");
        /// <summary>
        /// GetBRSVouchers reads through Get, while SetBRSVouchers near the end writes through Set,
        /// so the pair share the BRSVouchers suffix but send separate name strings.
        /// </summary>
        public DataSet GetBRSVouchers(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetBRSVouchers");
        public DataSet GetBudgetUtilized(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetBudgetUtilized");
        public DataSet GetCashFlowRpt(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetCashFlowRpt");
        public DataSet GetComperativeStmt(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetComperativeStmt");
        public DataSet GetComperativeWorkflow(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetComperativeWorkflow");
        public DataSet GetDalranoUReport(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetDalranoUReport");
        /// <summary>
        /// param is passed on as given; the ArrayList is not copied, so the helper works on the
        /// caller's own list.
        /// </summary>
        public DataSet GetDashBoard(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetDashBoard");
        public DataSet GetDeleteNotifTemplete(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetDeleteNotifTemplete");
        public DataSet GetEmailSMS(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetEmailSMS");
        public DataSet GetExtWorkflowUsers(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetExtWorkflowUsers");
        public DataSet GetPrintLayout(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetPrintLayout");
        public DataSet GetPrintLayouts(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetPrintLayouts");
        public DataSet GetProductionReport(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetProductionReport");
        public DataSet GetQueryDefnScreenDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetQueryDefnScreenDetails");
        /// <summary>
        /// GetRentalReports and GetRentalReportsNew send two distinct name strings, so choosing one
        /// method over the other sends a different name with the same arguments.
        /// </summary>
        public DataSet GetRentalReports(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetRentalReports");
        public DataSet GetRentalReportsNew(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetRentalReportsNew");
        public DataSet GetRentUnitsRpt(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetRentUnitsRpt");
        public DataSet GetReport(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetReport");
        public DataSet GetReportData(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetReportData");
        public DataSet GetStatisticRpt(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetStatisticRpt");
        public DataSet GetStockOpeingClosing(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetStockOpeingClosing");
        public DataSet GetTigerReconRpt(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetTigerReconRpt");
        public DataSet GetTowerwiseRentRpt(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetTowerwiseRentRpt");
        public DataSet GetWidgetHRM(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_GetWidgetHRM");
        public DataSet ListOfQuotations(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_ListOfQuotations");
        /// <summary>
        /// Despite lacking a Set prefix, this goes through Set, so it returns a string and an out
        /// ReturnValue rather than a DataSet.
        /// </summary>
        public string PreProcessQuery(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spRPT_PreProcessQuery", out ReturnValue);
        /// <summary>
        /// The RPT_ methods drop the Get prefix, but each still calls Get and returns its DataSet
        /// with no ReturnValue.
        /// </summary>
        public DataSet RPT_BatchAgeing(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_BatchAgeing");
        public DataSet RPT_LOBFIFO(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_LOBFIFO");
        public DataSet RPT_PLTemplate(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spRPT_PLTemplate");
        public string SetBRSVouchers(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spRPT_SetBRSVouchers", out ReturnValue);
        /// <summary>
        /// This is the only ref ReturnValue in this file; it is handed to Set as out, so its
        /// incoming value is never read and is replaced when Set returns normally.
        /// </summary>
        public string SetMatrixReport(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spRPT_SetMatrixReport", out ReturnValue);
        /// <summary>
        /// Returns the DataSet from SetWithDataSet, so callers get rows as well as ReturnValue from
        /// a single call.
        /// </summary>
        public DataSet SetReportDefaultProperties(int CompanyIndex, ArrayList param, out long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spRPT_SetReportDefaultProperties", out ReturnValue);
        public string SetRptWorkflow(int CompanyIndex, ArrayList param, out long ReturnValue)
            => Set(CompanyIndex, param, "spRPT_SetRptWorkflow", out ReturnValue);
        /// <summary>
        /// Like SetReportDefaultProperties, this goes through SetWithDataSet, so the out
        /// ReturnValue is assigned on a normal return even though the name suggests a plain read.
        /// </summary>
        public DataSet Widgets(int CompanyIndex, ArrayList param, out long ReturnValue)
            => SetWithDataSet(CompanyIndex, param, "spRPT_Widgets", out ReturnValue);
    }
}
