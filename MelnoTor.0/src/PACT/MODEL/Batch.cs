using System;
using System.Collections;
using System.Data;
using PACT.COMMON;
using MelnoTor._0.Common;

namespace PACT.MODEL
{
    /// <summary>
    /// A product batch (cost center 16) as the batch screens post it.
    /// </summary>
    public class Batch
    {
        // Fields, not properties: QuickAddBatch hands them by ref to ControlGen.SetAutoCodeParams.
        public string BatchCode;
        public string CodePrefix;
        public string CodeNumber;

        public long BatchID { get; set; }
        public string BatchNumber { get; set; }
        public string MfgDateFormat { get; set; }
        public DateTime? MfgDate { get; set; }
        public string ExpiryDateFormat { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public int BatchStatus { get; set; }
        public double MRPRate { get; set; }
        public int MRPCurrID { get; set; }
        public double MRPExchRT { get; set; }
        public double RetailRate { get; set; }
        public int RRCurrID { get; set; }
        public double RRExchRT { get; set; }
        public double StockistRate { get; set; }
        public int SRCurrID { get; set; }
        public double SRExchRT { get; set; }
        public long ProductID { get; set; }
        public long VendorAccountID { get; set; }
        public int AlertDays { get; set; }
        public int PreExpiryDays { get; set; }
        public long BatchGroup { get; set; }

        /// <summary>
        /// Saves the batch: @BatchID, the caller's batch values, @IsEdit, then the session values.
        /// Returns the new BatchID; ResultCode is the procedure's message.
        /// </summary>
        public long AddBatch(out string ResultCode, ArrayList BatchParameters, bool IsEdit)
        {
            ArrayList param = new ArrayList();
            param.Add(BatchID);
            if (BatchParameters != null)
            {
                param.AddRange(BatchParameters);
            }
            param.Add(IsEdit);

            long ReturnValue;
            ResultCode = MasterNode.SaveNode(param, "spINV_AddBatch", out ReturnValue);
            return ReturnValue;
        }

        public DataSet GetBatchDetails()
        {
            ArrayList param = new ArrayList();
            param.Add(BatchID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.LanguageID);
            param.Add(SessionManager.RoleID);
            return new PACT.DBHandler.DBHandler().GetBatchDetails(SessionManager.CompanyIndex, param);
        }
    }
}
