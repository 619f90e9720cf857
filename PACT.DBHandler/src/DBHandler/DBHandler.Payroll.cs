/*
 * Payroll and leave lookups each delegate in one line: CompanyIndex and param go unchanged to Get
 * with a fixed spPAY_ name string, and the returned DataSet comes back as is. Only the two income
 * tax setters at the end call Set, returning its string and filling ReturnValue.
 */
using System.Collections;
using System.Data;

namespace PACT.DBHandler
{
    public partial class DBHandler
    {
        // Payroll and employee self service (spPAY_)
        public DataSet GetAdjustmentLeaves(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spPAY_GetAdjustmentLeaves");
        public DataSet GetAllEmployeesList(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spPAY_GetAllEmployeesList");
        public DataSet GetAssignLeaves(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spPAY_GetAssignLeaves");
        public DataSet GetEmpDimensionDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spPAY_GetEmpDimensionDetails");
        /// <summary>
        /// The method name and the name string differ (EmployeePayroll versus EmpPayroll), so
        /// search for the string, not the method, when tracing which name a call sends.
        /// </summary>
        public DataSet GetEmployeePayrollInfo(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spPAY_GetEmpPayrollInfo");
        public DataSet GetEmpMasterDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spPAY_GetEmpMasterDetails");
        public DataSet GetIncomeTaxCalcDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spPAY_GetIncomeTaxCalcDetails");
        public DataSet GetIncomeTaxComponents(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spPAY_GetIncomeTaxComponents");
        public DataSet GetLoanRepayAmountDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spPAY_GetLoanRepayAmountDetails");
        public DataSet GetPayrollComponents(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spPAY_GetPayrollComponents");
        public DataSet GetPayrollProcessedStatus(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spPAY_GetPayrollProcessedStatus");
        public DataSet GetTDSMonthlyandQuarterlyDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spPAY_GetTDSMonthlyandQuarterlyDetails");
        public DataSet GetVacationAmount(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spPAY_GetVacationAmount");
        public DataSet GetVacationDays(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spPAY_GetVacationDays");
        public DataSet GetVacationDetails(int CompanyIndex, ArrayList param)
            => Get(CompanyIndex, param, "spPAY_GetVacationDetails");
        /// <summary>
        /// ReturnValue is ref but passed on as out, so its incoming value is discarded, and Set
        /// must assign it before returning normally.
        /// </summary>
        public string SetEmpIncomeTaxComputation(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spPAY_SetEmpIncomeTaxComputation", out ReturnValue);
        /// <summary>
        /// This uses the same ref-to-out handoff as the computation setter above. If Set throws,
        /// the exception passes straight out, and the caller's variable may still hold its old
        /// value.
        /// </summary>
        public string SetEmpIncomeTaxDeclarations(int CompanyIndex, ArrayList param, ref long ReturnValue)
            => Set(CompanyIndex, param, "spPAY_SetEmpIncomeTaxDeclarations", out ReturnValue);
    }
}
