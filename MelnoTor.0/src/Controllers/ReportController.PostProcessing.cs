/*
 * Reshapes report result DataSets in place and serves a set of HTTP GET report endpoints. The
 * RPTST methods each take the rows a report query returned and merge, allocate or net them in
 * memory: table 0 usually holds the rows the report shows, and tables 1 and 2 hold the amounts or
 * quantities that are matched against them. They depend on the row order the query delivers,
 * because most of them compare each row only with its neighbour or with the first row of the
 * current group. GetVacationsDetailed builds a new month-by-month vacation accrual table instead
 * of editing its input. Each endpoint deserializes a JSON array parameter, passes it to a
 * DBHandler query for the session's company, and returns the resulting DataSet through
 * GetDataSetResponse.
 */
using PACT.COMMON;
using PACT.DBHandler;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using MelnoTor._0.Auth;
using PACT.MODEL;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;

namespace MelnoTor._0.Controllers
{
    public partial class ReportController : BaseController
    {
        /// <summary>
        /// Collapses rows in table 0 that share both SchEventID and DocNo into the first row of
        /// each run. That row gets the summed Amount and comma-joined lists of the distinct
        /// non-empty debit and credit accounts. Example: three rows with amounts 100, 50 and 25 and
        /// debit accounts X, Y and X become one row with Amount 175 and DebitAccount "X,Y".
        /// </summary>
        void RPTST_95(DataSet ds) {
            DataView dv = ds.Tables[0].AsDataView();
            string s;
            List<string> lstDebitEntity = new List<string>();
            List<string> lstCreditEntity = new List<string>();
            // Sorting makes rows with the same key adjacent, because each row is compared only
            // with the last kept row. Without the sort, duplicates that are not adjacent would
            // stay as separate rows.
            dv.Sort = "SchEventID,DocNo";
            string prevDocNo = null, prevSchEventID = null;
            for (int i = 0; i < dv.Count;) {
                // dv[i - 1] is always the group's first row here, because every later duplicate is
                // removed from the table as soon as it is merged.
                if (prevDocNo == dv[i]["DocNo"].ToString() && prevSchEventID == dv[i]["SchEventID"].ToString()) {
                    dv[i - 1]["Amount"] = Convert.ToDouble(dv[i - 1]["Amount"]) + Convert.ToDouble(dv[i]["Amount"]);
                    s = dv[i]["DebitAccount"].ToString();
                    if (s.Length > 0 && !lstDebitEntity.Contains(s)) {
                        // An empty list means the kept row had no debit account, so the first
                        // non-empty value replaces the cell rather than being appended after a
                        // leading comma.
                        if (lstDebitEntity.Count == 0) {
                            dv[i - 1]["DebitAccount"] = dv[i]["DebitAccount"].ToString();
                        } else {
                            dv[i - 1]["DebitAccount"] = dv[i - 1]["DebitAccount"].ToString() + "," + dv[i]["DebitAccount"].ToString();
                        }
                        lstDebitEntity.Add(s);
                    }
                    s = dv[i]["CreditAccount"].ToString();
                    if (s.Length > 0 && !lstCreditEntity.Contains(s)) {
                        if (lstCreditEntity.Count == 0) {
                            dv[i - 1]["CreditAccount"] = dv[i]["CreditAccount"].ToString();
                        } else {
                            dv[i - 1]["CreditAccount"] = dv[i - 1]["CreditAccount"].ToString() + "," + dv[i]["CreditAccount"].ToString();
                        }
                        lstCreditEntity.Add(s);
                    }
                    // Removing the row also drops it from the view, so the next row slides into
                    // position i and the index is not advanced on this path.
                    ds.Tables[0].Rows.Remove(dv[i].Row);
                } else {
                    // A new group resets the distinct-account lists and seeds them with this row's
                    // own accounts, so a duplicate row carrying the same account is not appended
                    // again.
                    lstDebitEntity.Clear();
                    lstCreditEntity.Clear();
                    prevDocNo = dv[i]["DocNo"].ToString();
                    prevSchEventID = dv[i]["SchEventID"].ToString();
                    s = dv[i]["DebitAccount"].ToString();
                    if (s.Length > 0) {
                        lstDebitEntity.Add(s);
                    }
                    s = dv[i]["CreditAccount"].ToString();
                    if (s.Length > 0) {
                        lstCreditEntity.Add(s);
                    }
                    i++;
                }
            }
        }
        /// <summary>
        /// Nets purchase quantities in table 0 against consumed quantities in table 1 and adds a
        /// Value column equal to Quantity times Rate. The first comma-separated part of p2 chooses
        /// batch-wise matching on BatchID or line-wise matching on InvDocDetailsID. The part after
        /// '~' turns on a per-batch summary, so p2 must contain a '~'.
        /// </summary>
        void RPTST_81(DataSet ds, string p2, string strNegQuery, bool IsReportDB) {
            double dcPQty, dc, dcQtyConsumed;
            DataRow dr;
            DataRow[] drs3, drs;
            DataView dv = ds.Tables[1].AsDataView();
            bool blnBatchWise = p2.Split(',')[0] == "1";

            // Value is filled for every row in both branches, because the summary step sums it.
            ds.Tables[0].Columns.Add("Value", typeof(double));
            if (blnBatchWise)
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    dcPQty = Convert.ToDouble(dr["Quantity"]);
                    dr["Value"] = dcPQty * Convert.ToDouble(dr["Rate"]);
                    // Only the first table 1 row for a batch is used, and its Qty is carried
                    // across all table 0 rows of that batch as it is used up.
                    drs = ds.Tables[1].Select("BatchID=" + dr["BatchID"].ToString());
                    if (drs.Length > 0)
                    {
                        dcQtyConsumed = Convert.ToDouble(drs[0]["Qty"]);
                        // Example: a batch with purchase rows of 10 and 20 and 15 consumed. The
                        // first row is fully used up, leaving 5, and is removed. The second row
                        // drops to 15, and the consumed row reaches 0 and is removed.
                        if (dcPQty > dcQtyConsumed)
                        {
                            dcPQty -= dcQtyConsumed;
                            dr["Quantity"] = dcPQty;
                            dr["Value"] = dcPQty * Convert.ToDouble(dr["Rate"]);

                            dcQtyConsumed = 0;
                        }
                        else
                        {
                            dcQtyConsumed -= dcPQty;
                            drs[0]["Qty"] = dcQtyConsumed;
                            // Only the last row of a batch (the next row has another BatchID, or
                            // there is none) may absorb leftover consumption. It turns into a
                            // negative row for the over-consumed quantity, and the consumed row is
                            // dropped. Earlier rows are removed and the remainder waits for the
                            // next row of the batch.
                            if (dcQtyConsumed > 0 && (i >= ds.Tables[0].Rows.Count - 1 || (ds.Tables[0].Rows[i+1]["BatchID"].ToString() != dr["BatchID"].ToString())))
                            {                                
                                ds.Tables[1].Rows.Remove(drs[0]);
                                dr["Quantity"] = - 1 * dcQtyConsumed;
                                dr["Value"] = -1 * dcQtyConsumed * Convert.ToDouble(dr["Rate"]);
                            }
                            else
                            {
                                // Stepping i back keeps the loop on the row that slides into this
                                // position after the removal.
                                ds.Tables[0].Rows.RemoveAt(i);
                                i--;
                            }
                        }
                        // On the over-consumption path dcQtyConsumed is still positive, so this
                        // removal does not run a second time for a row that was already removed.
                        if (dcQtyConsumed == 0)
                        {
                            ds.Tables[1].Rows.Remove(drs[0]);
                        }
                    }
                }
                // Every table 1 row that matched a table 0 row has been removed by now, as long as
                // rows of a batch are adjacent. The rows left are batches consumed with no
                // remaining purchase row, and they are fetched again so they can be shown as
                // negative stock.
                if (ds.Tables[1].Rows.Count > 0 && ds.Tables[0].Columns.Contains("BatchNumber"))
                {
                    try
                    {
                        string batchIds = "";
                        foreach (DataRow drPositiveBatch in ds.Tables[1].Rows)
                        {
                            if (batchIds.Length > 0)
                            {
                                batchIds += ",";
                            }
                            batchIds += drPositiveBatch["BatchID"].ToString();
                        }
                        // The negatives query is the purchase query with its voucher-type filter
                        // flipped to -1 and limited to the leftover batch IDs. If the exact
                        // substring is absent, the Replace has no effect.
                        strNegQuery = strNegQuery.Replace(" and D.VoucherType=1", " and D.VoucherType=-1 and B.BatchID IN (" + batchIds + ")");
                        DataSet dsNegatives = ReportLayout.ReportDataSet(strNegQuery, IsReportDB);
                        foreach (DataRow drNegativeBatch in dsNegatives.Tables[0].Rows)
                        {
                            dr = ds.Tables[0].NewRow();
                            foreach (DataColumn dc2 in drNegativeBatch.Table.Columns)
                            {
                                dr[dc2.ColumnName] = drNegativeBatch[dc2.ColumnName];
                            }
                            dcPQty = -1 * Convert.ToDouble(dr["Quantity"]);
                            dr["Quantity"] = dcPQty;
                            dr["Value"] = dcPQty * Convert.ToDouble(dr["Rate"]);
                            // Each negative row is placed just after the product's row that sorts
                            // last by BatchNumber, so it lands among that product's batches. A
                            // product with no rows gets it appended at the end.
                            drs3 = ds.Tables[0].Select("ProductID=" + drNegativeBatch["ProductID"].ToString(), "BatchNumber");
                            if (drs3.Length > 0)
                            {
                                ds.Tables[0].Rows.InsertAt(dr, ds.Tables[0].Rows.IndexOf(drs3[drs3.Length - 1]) + 1);
                            }
                            else
                            {
                                ds.Tables[0].Rows.Add(dr);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while adding negative batches is logged and not rethrown, so
                        // the report still returns the netted positive rows.
                        Logger.ErrorLog("Negative Batch: ", ex);
                    }
                }
            }
            else
            {
                // Line-wise mode subtracts the first table 1 quantity referencing this detail
                // line. A line whose quantity falls to zero or below is removed rather than shown
                // as negative.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    dcPQty = Convert.ToDouble(dr["Quantity"]);
                    dr["Value"] = dcPQty * Convert.ToDouble(dr["Rate"]);
                    drs = ds.Tables[1].Select("RefInvDocDetailsID=" + dr["InvDocDetailsID"].ToString());
                    if (drs.Length > 0)
                    {
                        dcPQty -= Convert.ToDouble(drs[0]["Qty"]);
                        if (dcPQty <= 0)
                        {
                            ds.Tables[0].Rows.RemoveAt(i);
                            i--;
                        }
                        else
                        {
                            dr["Quantity"] = dcPQty;
                            dr["Value"] = dcPQty * Convert.ToDouble(dr["Rate"]);
                        }
                    }
                }
            }
            // Summary mode clears document number and date on every row and folds consecutive rows
            // of the same batch into the first one. For example, quantities 5 and -2 with values
            // 50 and -20 become quantity 3, value 30 and rate 10.
            if (p2.Split('~')[1] == "1")
            {
                dc = 0;
                dcPQty = 0;
                string prevBatch = null;
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string currBatch = ds.Tables[0].Rows[i]["BatchID"].ToString();
                    ds.Tables[0].Rows[i]["DocNo"] = DBNull.Value;
                    ds.Tables[0].Rows[i]["DocDate"] = DBNull.Value;
                    if (prevBatch != currBatch)
                    {
                        dc = Convert.ToDouble(ds.Tables[0].Rows[i]["Quantity"]);
                        dcPQty = Convert.ToDouble(ds.Tables[0].Rows[i]["Value"]);
                        prevBatch = currBatch;
                    }
                    else
                    {
                        dc += Convert.ToDouble(ds.Tables[0].Rows[i]["Quantity"]);
                        dcPQty += Convert.ToDouble(ds.Tables[0].Rows[i]["Value"]);
                        ds.Tables[0].Rows[i - 1]["Quantity"] = dc;
                        ds.Tables[0].Rows[i - 1]["Value"] = dcPQty;

                        // Rate is recomputed only for a positive total quantity, which avoids
                        // dividing by zero. Otherwise the first row's rate is kept.
                        if (dc > 0)
                        {
                            ds.Tables[0].Rows[i - 1]["Rate"] = dcPQty / dc;
                        }
                        ds.Tables[0].Rows.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
        /// <summary>
        /// Settles each account's documents in table 0 against its payments in table 1 in first-in,
        /// first-out order. It fills the added Paid, DocNo, cheque and date columns. When an
        /// account has payments and an opening balance row in table 2, an "Opening Balance" row is
        /// inserted ahead of its documents so that balance is settled first.
        /// </summary>
        void RPTST_171(DataSet ds) {
            DataTable dt = ds.Tables[0];
            dt.Columns.Add("Particulars");
            dt.Columns.Add("PaidDate", typeof(DateTime));
            dt.Columns.Add("DocNo");
            dt.Columns.Add("ChequeNumber");
            dt.Columns.Add("ChequeDate", typeof(DateTime));
            dt.Columns.Add("ChequeMaturityDate", typeof(DateTime));
            dt.Columns.Add("Paid", typeof(double));
            dt.Columns.Add("Balance", typeof(double));

            DataRow[] drs = null;
            string prevAccountID = null;
            int paymentIndex = 0;
            double docAmount = 0;

            for (int i2 = 0; i2 < ds.Tables[0].Rows.Count; i2++)
            {
                DataRow dr2 = ds.Tables[0].Rows[i2];
                // The payment list and its position reset only when AccountID changes, so each
                // account's documents must be contiguous in table 0. The first row always triggers
                // this, because prevAccountID starts as null.
                if (prevAccountID != dr2["AccountID"].ToString())
                {
                    prevAccountID = dr2["AccountID"].ToString();
                    drs = ds.Tables[1].Select("AccountID=" + prevAccountID);
                    paymentIndex = 0;
                    if (drs.Length != 0)
                    {
                        DataRow[] drs3 = ds.Tables[2].Select("AccountID=" + prevAccountID);
                        if (drs3.Length != 0)
                        {
                            DataRow dr4 = ds.Tables[0].NewRow();
                            dr4["Amount"] = drs3[0]["Amount"];
                            dr4["AccountID"] = drs3[0]["AccountID"];
                            dr4["AccountName"] = dr2["AccountName"];
                            dr4["Description"] = "Opening Balance";
                            // The inserted row takes index i2 and the original document moves to
                            // i2 + 1. The current row is re-read so the opening balance is
                            // processed now and the document on the next pass, with drs kept
                            // because the account is unchanged.
                            ds.Tables[0].Rows.InsertAt(dr4, i2);
                            dr2 = ds.Tables[0].Rows[i2];
                        }
                    }
                }
                docAmount = Convert.ToDouble(dr2["Amount"]);
                // Payments are consumed across documents. A partly used payment keeps its reduced
                // Amount in the table 1 row, so the next document starts from what is left.
                while (paymentIndex < drs.Length)
                {
                    double payAmount = Convert.ToDouble(drs[paymentIndex]["Amount"]);
                    // A payment within 0.09 of the document amount, or larger than it, settles the
                    // whole document. Example: a document of 100 with payments 60 then 50 takes 60
                    // on the first pass with 40 still due. The 50 then settles it, and 10 is
                    // written back for the next document.
                    if (Math.Abs(payAmount - docAmount) < 0.09 || docAmount < payAmount)
                    {
                        payAmount -= docAmount;
                        dr2["Paid"] = dr2["Amount"];
                        // Voucher numbers of every payment touching the document are joined with
                        // ", ", in the order the payments are applied.
                        if (dr2["DocNo"] != DBNull.Value)
                        {
                            dr2["DocNo"] = dr2["DocNo"].ToString() + ", " + drs[paymentIndex]["VoucherNo"].ToString();
                        }
                        else
                        {
                            dr2["DocNo"] = drs[paymentIndex]["VoucherNo"].ToString();
                        }
                        dr2["PaidDate"] = drs[paymentIndex]["DocDate"];
                        dr2["Particulars"] = drs[paymentIndex]["Particulars"];

                        // Cheque numbers are appended only when the payment has one. A document
                        // with no cheque yet takes the payment's value as it is, even if empty.
                        if (dr2["ChequeNumber"].ToString().Length > 0)
                        {
                            if (drs[paymentIndex]["ChequeNumber"].ToString().Length > 0)
                            {
                                dr2["ChequeNumber"] = dr2["ChequeNumber"].ToString() + ", " + drs[paymentIndex]["ChequeNumber"].ToString();
                            }
                        }
                        else
                        {
                            dr2["ChequeNumber"] = drs[paymentIndex]["ChequeNumber"].ToString();
                        }
                        if (drs[paymentIndex]["ChequeDate"] != DBNull.Value)
                        {
                            dr2["ChequeDate"] = drs[paymentIndex]["ChequeDate"].ToString();
                        }
                        if (drs[paymentIndex]["ChequeMaturityDate"] != DBNull.Value)
                        {
                            dr2["ChequeMaturityDate"] = drs[paymentIndex]["ChequeMaturityDate"].ToString();
                        }

                        // A leftover under 0.09 counts as fully used, so the next document moves
                        // to the next payment. Otherwise the remainder is stored and the loop
                        // stops for this document.
                        if (Math.Abs(payAmount) < 0.09)
                        {
                            paymentIndex++;
                            break;
                        }
                        else
                        {
                            drs[paymentIndex]["Amount"] = payAmount;
                            break;
                        }
                    }
                    else if (docAmount > payAmount)
                    {
                        docAmount -= payAmount;
                        if (dr2["DocNo"] != DBNull.Value)
                        {
                            dr2["DocNo"] = dr2["DocNo"].ToString() + ", " + drs[paymentIndex]["VoucherNo"].ToString();
                            dr2["Paid"] = Convert.ToDouble(dr2["Paid"]) + payAmount;
                        }
                        else
                        {
                            dr2["DocNo"] = drs[paymentIndex]["VoucherNo"].ToString();
                            dr2["Paid"] = payAmount;
                        }
                        dr2["PaidDate"] = drs[paymentIndex]["DocDate"];
                        dr2["Particulars"] = drs[paymentIndex]["Particulars"];
                        if (dr2["ChequeNumber"].ToString().Length > 0)
                        {
                            if (drs[paymentIndex]["ChequeNumber"].ToString().Length > 0)
                            {
                                dr2["ChequeNumber"] = dr2["ChequeNumber"].ToString() + ", " + drs[paymentIndex]["ChequeNumber"].ToString();
                            }
                        }
                        else
                        {
                            dr2["ChequeNumber"] = drs[paymentIndex]["ChequeNumber"].ToString();
                        }
                        if (drs[paymentIndex]["ChequeDate"] != DBNull.Value)
                        {
                            dr2["ChequeDate"] = drs[paymentIndex]["ChequeDate"].ToString();
                        }
                        if (drs[paymentIndex]["ChequeMaturityDate"] != DBNull.Value)
                        {
                            dr2["ChequeMaturityDate"] = drs[paymentIndex]["ChequeMaturityDate"].ToString();
                        }
                        paymentIndex++;
                    }
                }
            }
        }
        /// <summary>
        /// Allocates each row's PendingQty from a product's available stock into two added columns,
        /// FIFO and PRIORITY. Both start from QOH, plus POQty when POConsiderInQOH is "1". Rows are
        /// consumed in table order, so earlier rows are served first.
        /// </summary>
        void RPTST_195(DataSet ds, string POConsiderInQOH) {
            long prodId;
            double pendingQty = 0;
            ds.Tables[0].Columns.Add("FIFO", typeof(double));
            ds.Tables[0].Columns.Add("PRIORITY", typeof(double));
            int availableQtyCol;
            // Each product keeps two independent pools, both set to the same starting quantity.
            // Index 0 feeds FIFO and index 1 feeds PRIORITY. Allocations from one pool do not
            // reduce the other.
            Dictionary<long, double[]> qohArray = new Dictionary<long, double[]>();
            foreach (DataRow drow in ds.Tables[0].Rows)
            {
                prodId = Convert.ToInt64(drow["ProductID"]);
                if (!qohArray.ContainsKey(prodId))
                {
                    if (drow["QOH"] != DBNull.Value)
                    {
                        pendingQty = Convert.ToDouble(drow["QOH"]);
                    }
                    else
                    {
                        pendingQty = 0;
                    }
                    if (POConsiderInQOH == "1" && drow["POQty"] != DBNull.Value)
                    {
                        pendingQty += Convert.ToDouble(drow["POQty"]);
                    }
                    qohArray.Add(prodId, new double[] { pendingQty, pendingQty });
                }
                pendingQty = Convert.ToDouble(drow["PendingQty"]);
                // While pool 0 still has stock the row is served from it first. Once it is empty
                // or negative, the row is served from pool 1 only.
                availableQtyCol = qohArray[prodId][0] > 0 ? 0 : 1;
                if (availableQtyCol == 0)
                {
                    if (pendingQty <= qohArray[prodId][0])
                    {
                        drow["FIFO"] = pendingQty;
                        qohArray[prodId][0] -= pendingQty;
                    }
                    else
                    {
                        // Example: with stock 10, rows needing 6 and 7 give FIFO 6, then FIFO 4
                        // and PRIORITY 3, leaving pool 1 at 7. A third row needing 5 then gets
                        // PRIORITY 5.
                        drow["FIFO"] = qohArray[prodId][0];
                        pendingQty -= qohArray[prodId][0];
                        // availableQtyCol is 0 on this path, so this empties pool 0 before the
                        // shortfall is taken from pool 1.
                        qohArray[prodId][availableQtyCol] = 0;
                        if (pendingQty <= qohArray[prodId][1])
                        {
                            drow["PRIORITY"] = pendingQty;
                            qohArray[prodId][1] -= pendingQty;
                        }
                        else
                        {
                            drow["PRIORITY"] = qohArray[prodId][1];
                            qohArray[prodId][1] = 0;
                        }
                    }
                }
                else
                {
                    if (pendingQty <= qohArray[prodId][1])
                    {
                        drow["PRIORITY"] = pendingQty;
                        qohArray[prodId][1] -= pendingQty;
                    }
                    else if (qohArray[prodId][1] > 0)
                    {
                        drow["PRIORITY"] = qohArray[prodId][1];
                        qohArray[prodId][1] = 0;
                    }
                }
            }

        }
        /// <summary>
        /// Rebuilds table 0 as a bill-wise adjustment listing. Consecutive rows sharing MainDocNo,
        /// MainDocSeqNo and AccountID form one group headed by its first row. Adjustment rows from
        /// table 1 are inserted beneath the head, and the head's Balance is its Amount minus all
        /// adjustments. grps names comma-separated columns copied from the head onto inserted rows.
        /// </summary>
        void RPTST_198(DataSet ds, string grps) {
            ds.Tables[0].Columns.Add("Balance", typeof(double));
            ds.Tables[0].Columns.Add("PayByDays", typeof(double));

            // Rows are inserted into a copy while its index is walked. The finished rows are
            // imported back into ds.Tables[0] at the end, so the caller keeps the same table
            // object.
            DataTable dtSorted = ds.Tables[0].Copy();
            string s, prevRefDocNo = null, prevRefDocSeqNo = null, prevAccountID = null;
            DataRow drPrev = null;
            double dAdj = 0;
            List<string> lstBillNos = new List<string>();
            string[] argrps = grps.Split(',');
            for (int i = 0; i < dtSorted.Rows.Count; i++)
            {
                DataRow drCurr = dtSorted.Rows[i];
                if (prevRefDocNo != drCurr["MainDocNo"].ToString() || prevRefDocSeqNo != drCurr["MainDocSeqNo"].ToString() || prevAccountID != drCurr["AccountID"].ToString())
                {
                    // A group is closed when the next one starts: its head gets Balance = Amount -
                    // dAdj, and AgainstAccount is cleared when that column exists.
                    if (drPrev != null)
                    {
                        drPrev["Balance"] = Convert.ToDouble(drPrev["Amount"]) - dAdj;
                        if (drPrev.Table.Columns.Contains("AgainstAccount"))
                        {
                            drPrev["AgainstAccount"] = DBNull.Value;
                        }
                    }
                    dAdj = 0;
                    drPrev = drCurr;
                    prevRefDocNo = drCurr["MainDocNo"].ToString();
                    prevRefDocSeqNo = drCurr["MainDocSeqNo"].ToString();
                    prevAccountID = drCurr["AccountID"].ToString();
                    lstBillNos.Clear();

                    if (drPrev["BillNo"] != DBNull.Value && drPrev["BillNo"].ToString().Length > 0)
                    {
                        lstBillNos.Add(drPrev["BillNo"].ToString());
                    }
                    // A head that already refers to another document is treated as settled by
                    // itself. A copy holding its Amount as AdjAmount goes underneath it, and the
                    // head's reference is cleared. The head's own amount counts toward dAdj, so
                    // with no other adjustments its Balance is 0.
                    if (drCurr["RefDocNo"].ToString().Length > 0)
                    {
                        DataRow drAdjusting = dtSorted.NewRow();
                        // Columns from index 6 up to, but not including, the last one (PayByDays)
                        // are copied. The earlier columns stay empty on the adjusting row.
                        for (int k = 6; k < drAdjusting.ItemArray.Length - 1; k++)
                        {
                            drAdjusting[k] = drPrev[k];
                        }
                        drAdjusting["AdjAmount"] = drPrev["Amount"];
                        drAdjusting["PayByDays"] = Convert.ToDateTime(drPrev["RefDocDate"]).Subtract(Convert.ToDateTime(drPrev["DocDate"])).TotalDays;

                        //Once adjusted, this doc should be considered as advance. Hence blanking out the RefDocNo and RefDocDate.
                        drPrev["RefDocNo"] = DBNull.Value;
                        drPrev["RefDocDate"] = DBNull.Value;
                        dtSorted.Rows.InsertAt(drAdjusting, i + 1);
                        dAdj += Convert.ToDouble(drAdjusting["AdjAmount"]);
                        // Skipping the inserted row stops it from being read as the next group
                        // row.
                        i++;
                    }

                    // Apostrophes in the document number are doubled so the value stays inside the
                    // quoted filter literal.
                    DataRow[] drs = ds.Tables[1].Select("MainDocNo='" + prevRefDocNo.Replace("'", "''") + "' and MainDocSeqNo=" + prevRefDocSeqNo + " and AccountID=" + prevAccountID);
                    foreach (DataRow dr in drs)
                    {
                        DataRow drDoc = dtSorted.NewRow();
                        // Columns from index 6 up to, but not including, Balance and PayByDays are
                        // copied by position from the table 1 row, so both tables must share that
                        // column order. Group columns come from the head instead.
                        for (int k = 6; k < drDoc.ItemArray.Length - 2; k++)
                        {
                            drDoc[k] = dr[k];
                        }
                        foreach (string grp in argrps)
                        {
                            drDoc[grp] = drPrev[grp];
                        }
                        dAdj += Convert.ToDouble(drDoc["AdjAmount"]);
                        // The head's PayByDays ends up as the gap from its DocDate to the last
                        // adjustment's RefDocDate. Example: adjustments of 300 and 200 against a
                        // head of 1000 leave Balance 500.
                        drPrev["PayByDays"] = Convert.ToDateTime(drDoc["RefDocDate"]).Subtract(Convert.ToDateTime(drPrev["DocDate"])).TotalDays;
                        drDoc["PayByDays"] = Convert.ToDateTime(drDoc["RefDocDate"]).Subtract(Convert.ToDateTime(drPrev["DocDate"])).TotalDays;
                        // Inserting at i + 1 and then advancing i keeps the fetched adjustments in
                        // their fetched order, directly under the head and ahead of any later
                        // table 0 rows of the group.
                        dtSorted.Rows.InsertAt(drDoc, i + 1);
                        // BillNo values are merged onto the head only once each, tracked in
                        // lstBillNos for the current group.
                        if (drDoc["BillNo"] != DBNull.Value && drDoc["BillNo"].ToString().Length > 0 && !lstBillNos.Contains(drDoc["BillNo"].ToString()))
                        {
                            s = drPrev["BillNo"].ToString();
                            if (s.Length > 0)
                            {
                                s += ", " + drDoc["BillNo"].ToString();
                            }
                            else
                            {
                                s = drDoc["BillNo"].ToString();
                            }
                            drPrev["BillNo"] = s;
                            lstBillNos.Add(drDoc["BillNo"].ToString());
                        }
                        i++;
                    }
                }
                else
                {
                    // A continuing row of the same group becomes a detail line. Its amount is
                    // added to the head's Amount and also counted as an adjustment, so it does not
                    // change the group's Balance.
                    if (drCurr["RefDocDate"] != DBNull.Value)
                    {
                        drPrev["PayByDays"] = Convert.ToDateTime(drCurr["RefDocDate"]).Subtract(Convert.ToDateTime(drCurr["DocDate"])).TotalDays;
                        drCurr["PayByDays"] = Convert.ToDateTime(drCurr["RefDocDate"]).Subtract(Convert.ToDateTime(drCurr["DocDate"])).TotalDays;
                    }
                    // The group key was already saved in the prev variables, so clearing these
                    // fields does not affect how the next row is grouped.
                    drCurr["MainDocNo"] = DBNull.Value;
                    drCurr["DocDate"] = DBNull.Value;
                    drPrev["Amount"] = Convert.ToDouble(drPrev["Amount"]) + Convert.ToDouble(drCurr["Amount"]);
                    drCurr["AdjAmount"] = drCurr["Amount"];
                    drCurr["Amount"] = DBNull.Value;
                    dAdj += Convert.ToDouble(drCurr["AdjAmount"]);
                    if (drCurr["BillNo"] != DBNull.Value && drCurr["BillNo"].ToString().Length > 0 && !lstBillNos.Contains(drCurr["BillNo"].ToString()))
                    {
                        s = drPrev["BillNo"].ToString();
                        if (s.Length > 0)
                        {
                            s += ", " + drCurr["BillNo"].ToString();
                        }
                        else
                        {
                            s = drCurr["BillNo"].ToString();
                        }
                        drPrev["BillNo"] = s;
                        lstBillNos.Add(drCurr["BillNo"].ToString());
                    }
                }
            }
            // The last group has no following row to close it, so its Balance is set here.
            if (drPrev != null)
            {
                drPrev["Balance"] = Convert.ToDouble(drPrev["Amount"]) - dAdj;
                if (drPrev.Table.Columns.Contains("AgainstAccount"))
                {
                    drPrev["AgainstAccount"] = DBNull.Value;
                }
            }
            // ImportRow copies each rebuilt row, including the added Balance and PayByDays values,
            // back into the now-empty original table.
            ds.Tables[0].Clear();
            foreach (DataRow drSorted in dtSorted.Rows)
            {
                ds.Tables[0].ImportRow(drSorted);
            }
        }

        /// <summary>
        /// Builds one row per employee per calendar month with the vacation days credited and a
        /// running balance. Employees come from dsD table 0, grade assignments from table 1 and
        /// per-grade accrual rates from table 2. A null or empty input returns the empty table with
        /// its columns.
        /// </summary>
        DataTable GetVacationsDetailed(DataSet dsD, string FromDate, string ToDate)
        {
            DataTable ldtTemp = new DataTable();

            ldtTemp.Columns.Add("EmpSeqNo");
            ldtTemp.Columns.Add("EmpCode");
            ldtTemp.Columns.Add("EmpName");

            ldtTemp.Columns.Add("Month");
            ldtTemp.Columns.Add("FromDate");
            ldtTemp.Columns.Add("ToDate");
            ldtTemp.Columns.Add("ActMonDays");
            ldtTemp.Columns.Add("MonDays");
            ldtTemp.Columns.Add("WorkDays");
            ldtTemp.Columns.Add("Opening");
            ldtTemp.Columns.Add("Credited");
            ldtTemp.Columns.Add("Taken");
            ldtTemp.Columns.Add("Balance");

            DataTable ldtFinal = ldtTemp.Clone();
            if (dsD != null && dsD.Tables.Count > 0 && dsD.Tables[0].Rows.Count > 0)
            {
                long lint1, lint2;
                DateTime ldtFrmDt = Convert.ToDateTime(FromDate);
                DateTime ldtToDt = Convert.ToDateTime(ToDate);

                DateTime ldtDoj, ldtDoj6, ldtDoj12, ldtVac3Month = new DateTime(), ldtRelieveDate = new DateTime();

                DateTime ldtTo, ldtTemp2, ldtFrom, ldtMonLastDate, ldtTo2;
                bool blnOpening;
                int lint3, lint4;
                string lStr1, lStr2, lStr3;
                double ldb1, ldb2;
                double ldbAlphaDec3 = 0, ldbAlphaDec4 = 0, ldbVacDays = 0, ldbVacDays2 = 0, ldbVacDaysMonth, ldbOpening;



                // When this preference is false every employee uses grade 1's rates.
                blnOpening = Convert.ToBoolean(SessionManager.Preferences["GradeWiseVacation"]);

                DataRow[] ldrs;
                DataRow ldr2;
                DataView ldv;
                int leaveCompareIndex = 0;
                for (int lint = 0; lint < dsD.Tables[0].Rows.Count; lint++)
                {
                    // Remembers where this employee's month rows begin, so the balance pass below
                    // covers only them.
                    leaveCompareIndex = ldtTemp.Rows.Count;
                    lint1 = Convert.ToInt64(dsD.Tables[0].Rows[lint]["NodeID"]);
                    lStr1 = dsD.Tables[0].Rows[lint]["Code"].ToString();
                    lStr2 = dsD.Tables[0].Rows[lint]["Name"].ToString();
                    ldtDoj = Convert.ToDateTime(dsD.Tables[0].Rows[lint]["DOJ"]);
                    // These mark the last day of the first six and the first twelve months of
                    // service, and are used to pick the accrual rate.
                    ldtDoj6 = ldtDoj.AddMonths(6).AddDays(-1);
                    ldtDoj12 = ldtDoj.AddMonths(12).AddDays(-1);
                    if (dsD.Tables[0].Rows[lint]["OpLeavesAsOn"] != null && dsD.Tables[0].Rows[lint]["OpLeavesAsOn"] != DBNull.Value && dsD.Tables[0].Rows[lint]["OpLeavesAsOn"].ToString() != "")
                    {
                        ldtVac3Month = Convert.ToDateTime(dsD.Tables[0].Rows[lint]["OpLeavesAsOn"]);
                    }
                    else
                    {
                        ldtVac3Month = new DateTime();
                    }
                    if (dsD.Tables[0].Rows[lint]["DORelieve"] != null && dsD.Tables[0].Rows[lint]["DORelieve"] != DBNull.Value && dsD.Tables[0].Rows[lint]["DORelieve"].ToString() != "")
                    {
                        ldtRelieveDate = Convert.ToDateTime(dsD.Tables[0].Rows[lint]["DORelieve"]);
                    }
                    else
                    {
                        ldtRelieveDate = new DateTime();
                    }
                    ldbOpening = Convert.ToDouble(dsD.Tables[0].Rows[lint]["OpVacationDays"]);
                    ldbVacDaysMonth = Convert.ToDouble(dsD.Tables[0].Rows[lint]["VacDaysPerMonth"]);
                    lStr3 = dsD.Tables[0].Rows[lint]["VacDaysPeriod"].ToString();

                    // A DateTime whose Year is 1 is the unset default. Accrual starts at the
                    // opening-leave date when one is given, otherwise at joining.
                    if (ldtVac3Month.Year != 1)
                        ldtFrom = ldtVac3Month;
                    else
                        ldtFrom = ldtDoj;

                    // A relieving date replaces the requested end date for this employee. The next
                    // employee resets it from ToDate.
                    if (ldtRelieveDate.Year != 1)
                    {
                        ldtToDt = ldtRelieveDate;
                    }
                    else
                    {
                        ldtToDt = Convert.ToDateTime(ToDate);
                    }

                    lint2 = 1;
                    if (blnOpening)
                    {
                        ldrs = dsD.Tables[1].Select("EmpSeqNo=" + lint1);
                        if (ldrs != null && ldrs.Length > 0)
                        {
                            lint2 = Convert.ToInt64(ldrs[0]["GradeID"]);
                        }
                    }

                    ldv = dsD.Tables[2].AsDataView();
                    // A grade with no rate row falls back to grade 1. If neither exists, the alpha
                    // rates keep the values from the previous employee, or 0 for the first.
                    ldv.RowFilter = "GradeID=" + lint2;
                    if (ldv.Count == 0)
                    {
                        ldv.RowFilter = "GradeID=1";
                    }
                    if (ldv.Count > 0)
                    {
                        ldbAlphaDec3 = Convert.ToDouble(ldv[0]["dcAlpha3"]);
                        ldbAlphaDec4 = Convert.ToDouble(ldv[0]["dcAlpha4"]);
                    }
                    // One rate is chosen from where the end date falls and then used for every
                    // month. Within six months of joining alpha3 applies, within twelve months
                    // alpha4, and after that the monthly figure.
                    if (ldtToDt >= ldtDoj && ldtToDt <= ldtDoj6)
                    {
                        ldbVacDays = ldbAlphaDec3;
                    }
                    else if (ldtToDt > ldtDoj6 && ldtToDt <= ldtDoj12)
                    {
                        ldbVacDays = ldbAlphaDec4;
                    }
                    else
                    {
                        if (lStr3 == "Yearly")
                        {
                            // A yearly figure is spread over twelve months. Formatting with "N2"
                            // and parsing back rounds the rate to two decimals.
                            ldbVacDays = Convert.ToDouble((ldbVacDaysMonth / 12).ToString("N2"));
                        }
                        else
                        {
                            ldbVacDays = Convert.ToDouble(ldbVacDaysMonth.ToString("N2"));
                        }
                    }

                    // The step resets to the 1st of the current month and then adds a month, so
                    // only the first period can start mid-month.
                    for (ldtTemp2 = ldtFrom; ldtTemp2 <= ldtToDt; ldtTemp2 = ldtTemp2.AddDays(1 - ldtTemp2.Day).AddMonths(1))
                    {
                        // Each period ends at the month's last day or at the end date, whichever
                        // is earlier.
                        ldtTo2 = new DateTime(ldtTemp2.Year, ldtTemp2.Month, System.DateTime.DaysInMonth(ldtTemp2.Year, ldtTemp2.Month));
                        if (ldtTo2 > ldtToDt)
                        {
                            ldtTo2 = ldtToDt;
                        }
                        else
                        {
                            ldtTo2 = new DateTime(ldtTemp2.Year, ldtTemp2.Month, System.DateTime.DaysInMonth(ldtTemp2.Year, ldtTemp2.Month));
                        }
                        lint3 = DateTime.DaysInMonth(ldtTemp2.Year, ldtTemp2.Month);
                        lint4 = ldtTo2.Subtract(ldtTemp2).Days + 1;
                        ldb2 = lint4;

                        // Credit is pro-rated by the share of the month covered. Example: starting
                        // on the 15th of a 31-day month at 2.5 days per month gives 17/31 × 2.5 =
                        // 1.37.
                        ldb1 = Convert.ToDouble((ldb2 / lint3 * ldbVacDays).ToString("N2"));
                        ldr2 = ldtTemp.NewRow();

                        ldr2["EmpSeqNo"] = lint1;
                        ldr2["EmpCode"] = lStr1;
                        ldr2["EmpName"] = lStr2;
                        // '0' and '1' are not date format specifiers, so they are output literally
                        // and Month always shows the first of the month.
                        ldr2["Month"] = ldtTemp2.ToString("01'-'MMM'-'yyyy");
                        ldr2["FromDate"] = ldtTemp2.ToString("dd'-'MMM'-'yyyy");
                        ldr2["ToDate"] = ldtTo2.ToString("dd'-'MMM'-'yyyy");
                        ldr2["ActMonDays"] = lint3;
                        ldr2["MonDays"] = lint4;
                        ldr2["WorkDays"] = ldb2;
                        ldr2["Opening"] = 0;
                        ldr2["Credited"] = ldb1;
                        ldr2["Taken"] = 0;
                        ldr2["Balance"] = 0;

                        ldtTemp.Rows.Add(ldr2);
                    }

                    ldbVacDays2 = 0;
                    for (; leaveCompareIndex < ldtTemp.Rows.Count; leaveCompareIndex++)
                    {
                        ldtMonLastDate = Convert.ToDateTime(ldtTemp.Rows[leaveCompareIndex]["FromDate"]);
                        // The configured opening days are placed on the period whose start equals
                        // the opening-leave date, which is this employee's first row. Every other
                        // row opens with the previous row's balance.
                        if (ldtVac3Month.Year != 1 && ldtVac3Month == ldtMonLastDate)
                        {
                            ldtTemp.Rows[leaveCompareIndex]["Opening"] = ldbOpening;
                        }
                        else
                        {
                            ldtTemp.Rows[leaveCompareIndex]["Opening"] = ldbVacDays2;
                        }
                        // Taken is always 0 here, so Balance is a running total of the opening
                        // plus the credits.
                        ldtTemp.Rows[leaveCompareIndex]["Balance"] = Convert.ToDouble(ldtTemp.Rows[leaveCompareIndex]["Opening"]) + Convert.ToDouble(ldtTemp.Rows[leaveCompareIndex]["Credited"]) - Convert.ToDouble(ldtTemp.Rows[leaveCompareIndex]["Taken"]);
                        ldbVacDays2 = Convert.ToDouble(ldtTemp.Rows[leaveCompareIndex]["Balance"]);
                    }
                }
            }
            // All employees' rows are returned in one table, in employee order and then month
            // order.
            return ldtTemp;
        }
        /// <summary>
        /// Deserializes param as a JSON array of query arguments, runs the workflow-user query for
        /// the session's company, and returns the DataSet with no extra payload.
        /// </summary>
        [HttpGet]

        public HttpResponseMessage GetExtWorkflowUsers(string param)
        {
            DBHandler objDBHandler = new DBHandler();
            ArrayList arrParam = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = objDBHandler.GetExtWorkflowUsers(SessionManager.CompanyIndex, arrParam);
            return GetDataSetResponse(ds, null);

        }
        /// <summary>
        /// Same pattern as above. The arguments in the array are passed to DBHandler.GetReportData
        /// unchanged.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetReportData(string param)
        {
            DBHandler objDBHandler = new DBHandler();
            ArrayList arrParam = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = objDBHandler.GetReportData(SessionManager.CompanyIndex, arrParam);
            return GetDataSetResponse(ds, null);

        }


        /// <summary>
        /// Returns the rental report DataSet for the given arguments, following the same
        /// deserialize-query-respond steps.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetRentalReports(string param)
        {
            DBHandler objDBHandler = new DBHandler();
            ArrayList arrParam = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = objDBHandler.GetRentalReports(SessionManager.CompanyIndex, arrParam);
            return GetDataSetResponse(ds, null);

        }

        /// <summary>
        /// Same shape as GetRentalReports but routed to DBHandler.GetRentalReportsNew.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetRentalReportsNew(string param)
        {
            DBHandler objDBHandler = new DBHandler();
            ArrayList arrParam = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = objDBHandler.GetRentalReportsNew(SessionManager.CompanyIndex, arrParam);
            return GetDataSetResponse(ds, null);

        }

        /// <summary>
        /// Returns the list of print layouts for the session's company using the caller's argument
        /// array.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPrintLayouts(string param)
        {
            DBHandler objDBHandler = new DBHandler();
            ArrayList arrParam = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = objDBHandler.GetPrintLayouts(SessionManager.CompanyIndex, arrParam);
            return GetDataSetResponse(ds, null);

        }
        /// <summary>
        /// Passes the argument array to DBHandler.GetAssignVPTInfo and returns its DataSet.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAssignVPTInfo(string param)
        {
            DBHandler objDBHandler = new DBHandler();
            ArrayList arrParam = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = objDBHandler.GetAssignVPTInfo(SessionManager.CompanyIndex, arrParam);
            return GetDataSetResponse(ds, null);

        }
        /// <summary>
        /// Returns a single print layout's data. The arguments inside the array decide which
        /// layout.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPrintLayout(string param)
        {
            DBHandler objDBHandler = new DBHandler();
            ArrayList arrParam = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = objDBHandler.GetPrintLayout(SessionManager.CompanyIndex, arrParam);
            return GetDataSetResponse(ds, null);

        }

        /// <summary>
        /// The endpoint name differs from the query it runs: it calls DBHandler.GetBarcodeDetails.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBarcodeLayouts(string param)
        {
            DBHandler objDBHandler = new DBHandler();
            ArrayList arrParam = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = objDBHandler.GetBarcodeDetails(SessionManager.CompanyIndex, arrParam);
            return GetDataSetResponse(ds, null);

        }
    }
}
