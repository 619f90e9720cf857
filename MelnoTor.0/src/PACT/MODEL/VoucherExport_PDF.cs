using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using PACT.COMMON;

namespace PACT.MODEL
{
    /// <summary>
    /// Exports a voucher or master record (or several, comma separated ids) to PDF with a print layout.
    /// </summary>
    public class VoucherExport_PDF
    {
        private int CompanyIndex;
        private long CostCenterID;
        private bool IsInventoryVoucher;
        private string DocIDs;
        private DataRow PrintLayout;
        private Dictionary<string, object> Values;

        public string ErrorMessage { get; set; }
        public string ExportFileName { get; set; }

        public VoucherExport_PDF(int CompanyIndex, long CostCenterID, bool IsInventoryVoucher, string DocIDs, DataRow PrintLayout, Dictionary<string, object> Values)
        {
            this.CompanyIndex = CompanyIndex;
            this.CostCenterID = CostCenterID;
            this.IsInventoryVoucher = IsInventoryVoucher;
            this.DocIDs = DocIDs ?? string.Empty;
            this.PrintLayout = PrintLayout;
            this.Values = Values ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// Writes the PDF of the first id in DocIDs (the others go as OtherDocNos): a master record
        /// (account, product, dimension: CostCenterID below 40000) or a document voucher. Returns the
        /// file's path ("...\folder\file.pdf"); ErrorMessage holds the export's message ("" when written).
        /// </summary>
        public string Begin(bool IsPreview)
        {
            string[] ids = DocIDs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            long ID = 0;
            if (ids.Length == 0 || !long.TryParse(ids[0].Trim(), out ID))
            {
                ErrorMessage = "Invalid document";
                ExportFileName = string.Empty;
                return string.Empty;
            }

            string fileName = string.Empty;
            string otherIDs = ids.Length > 1 ? string.Join(",", ids, 1, ids.Length - 1) : string.Empty;
            if (CostCenterID < 40000)
            {
                string folderName = string.Empty;
                List<VoucherUtil.AttachmentClass> attachments = null;
                ErrorMessage = VoucherUtil.ExportPDF_Masters(CompanyIndex, CostCenterID, ID, PrintLayout, otherIDs, Values, null, false,
                    ref fileName, ref folderName, ref attachments);
            }
            else
            {
                string subject;
                List<VoucherUtil.AttachmentClass> attachments;
                ErrorMessage = VoucherUtil.ExportPDF(CompanyIndex, CostCenterID, IsInventoryVoucher, ID, otherIDs, false, PrintLayout, IsPreview, Values,
                    out fileName, out subject, out attachments);
            }
            fileName = fileName ?? string.Empty;
            ExportFileName = fileName.Length == 0 ? string.Empty : Path.GetFileName(fileName.Replace('\\', '/'));
            return fileName;
        }
    }
}
