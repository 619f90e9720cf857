/*
 * Builds parameter lists for the rental contract and quotation procedures and sends each through
 * MasterNode.SaveNode, which returns a string result and passes the procedure's value through
 * ReturnValue. SaveContract and SaveQuotation share ContractParameters, which joins the contract's
 * own properties to the node values from MasterNode.NodeParameters. The other actions build short
 * lists from their arguments alone, so only the two saves and ApproveContractDocs depend on the
 * properties being set first.
 */
using System;
using System.Collections;
using PACT.COMMON;
using MelnoTor._0.Common;

namespace PACT.MODEL
{
    /// <summary>
    /// A rental contract (cost center 95) or quotation (129) as the contract screens post it, and
    /// the contract's actions (termination, vacancy, reservations, approval, un-posting).
    /// </summary>
    public class Contracts : MasterNode
    {
        public long ContractID { get; set; }
        public int CostCenterID { get; set; }
        public DateTime? ContractDate { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public long PropertyID { get; set; }
        public long UnitID { get; set; }
        public long TenantID { get; set; }
        public DateTime? ExtndTill { get; set; }

        /// <summary>
        /// @ContractID, @CostCenterID, the dates, @PropertyID, @UnitID, @TenantID, then the node
        /// values after @NodeID.
        /// </summary>
        private ArrayList ContractParameters()
        {
            ArrayList param = new ArrayList();
            param.Add(ContractID);
            param.Add(CostCenterID);
            // Boxing an empty DateTime? gives null, so ?? turns an unset date into DBNull.Value
            // and the procedure gets SQL NULL rather than a null list entry.
            param.Add((object)ContractDate ?? DBNull.Value);
            param.Add((object)StartDate ?? DBNull.Value);
            param.Add((object)EndDate ?? DBNull.Value);
            param.Add(PropertyID);
            param.Add(UnitID);
            param.Add(TenantID);
            ArrayList node = NodeParameters(ContractID);
            // The first node value is dropped because ContractID already heads this list. Keeping
            // it would put the id in twice and shift every later position by one.
            node.RemoveAt(0);
            param.AddRange(node);
            return param;
        }

        public string SaveContract(long RenewRefID, long LinkedQuotationID, out long ReturnValue)
        {
            ArrayList param = ContractParameters();
            // SaveContract and SaveQuotation differ only in the two trailing values and the
            // procedure name. RenewRefID and LinkedQuotationID follow the shared list in that
            // order.
            param.Add(RenewRefID);
            param.Add(LinkedQuotationID);
            return SaveNode(param, "spREN_SaveContract", out ReturnValue);
        }

        public string SaveQuotation(DateTime? ExtndTill, long LinkedQuotationID, out long ReturnValue)
        {
            ArrayList param = ContractParameters();
            // The ExtndTill argument is sent here, not the property of the same name. A null value
            // becomes DBNull.Value, as with the dates above.
            param.Add((object)ExtndTill ?? DBNull.Value);
            param.Add(LinkedQuotationID);
            return SaveNode(param, "spREN_SaveQuotation", out ReturnValue);
        }

        public string TerminateContract(long TerminationID, double DaysToConsume, double NonRecoveredDeduction, double BrokerageDeduction, double UtlDeduction, double InteriorDeduction, long ContractID, string ContractType, DateTime TerminationNoticeDate, string Remarks, ref long ReturnValue)
        {
            ArrayList param = new ArrayList();
            param.Add(TerminationID);
            param.Add(DaysToConsume);
            param.Add(NonRecoveredDeduction);
            param.Add(BrokerageDeduction);
            param.Add(UtlDeduction);
            param.Add(InteriorDeduction);
            // The ContractID argument hides the property, so the termination uses the id passed
            // in, not this object's ContractID.
            param.Add(ContractID);
            param.Add(ContractType);
            param.Add(TerminationNoticeDate);
            param.Add(Remarks);
            return SaveNode(param, "spREN_TerminateContract", out ReturnValue);
        }

        public string VacanctContract(int TerminationDays, double DaysToConsume, double NonRecoveredDeduction, double BrokerageDeduction, double UtlDeduction, double InteriorDeduction, long ContractID, string ContractType, DateTime TerminationNoticeDate, string Remarks, double CommonDedAmt, ref long ReturnValue)
        {
            ArrayList param = new ArrayList();
            param.Add(TerminationDays);
            param.Add(DaysToConsume);
            param.Add(NonRecoveredDeduction);
            param.Add(BrokerageDeduction);
            param.Add(UtlDeduction);
            param.Add(InteriorDeduction);
            param.Add(ContractID);
            param.Add(ContractType);
            param.Add(TerminationNoticeDate);
            param.Add(Remarks);
            // The order matches TerminateContract, except that TerminationDays replaces
            // TerminationID at the head and CommonDedAmt is appended last.
            param.Add(CommonDedAmt);
            return SaveNode(param, "spREN_VacanctContract", out ReturnValue);
        }

        public string CancelReservation(long ContractID, DateTime CancellationDate, string PaymentOption, out long ReturnValue)
        {
            ArrayList param = new ArrayList();
            // This uses the ContractID argument, not the property. These action lists carry no
            // session values of their own.
            param.Add(ContractID);
            param.Add(CancellationDate);
            param.Add(PaymentOption);
            return SaveNode(param, "spREN_CancelReservation", out ReturnValue);
        }

        public string CloseReservation(long ContractID, DateTime VacancyDate, out long ReturnValue)
        {
            ArrayList param = new ArrayList();
            param.Add(ContractID);
            param.Add(VacancyDate);
            return SaveNode(param, "spREN_CloseReservation", out ReturnValue);
        }

        public string ApproveContractDocs(int CostCenterID, bool IsApprove, string RejectRemarks, out long ReturnValue)
        {
            ArrayList param = new ArrayList();
            // Unlike the other actions, ApproveContractDocs reads the ContractID property, so it
            // must be set before the call. CostCenterID comes from the argument.
            param.Add(ContractID);
            param.Add(CostCenterID);
            param.Add(IsApprove);
            // A null reject remark is sent as an empty string, so an approval needs no remark.
            param.Add(RejectRemarks ?? "");
            return SaveNode(param, "spREN_ApproveContractDocs", out ReturnValue);
        }

        public string UnPostInvoice(int CostCenterID, long DocID, long ScheduleID, out long ReturnValue)
        {
            ArrayList param = new ArrayList();
            // Only the three arguments are sent; no contract property goes into this list.
            param.Add(CostCenterID);
            param.Add(DocID);
            param.Add(ScheduleID);
            return SaveNode(param, "spREN_UnPostInvoice", out ReturnValue);
        }
    }
}
