/*
 * Queues one notification from a template row and a report. InitData_Report chooses the recipient
 * and fills the #Column# place holders in subject and body. It appends the report as an HTML table
 * for e-mail or as comma-joined lines for SMS, and for e-mail exports the report to PDF as the
 * attachment. It then hands 17 parameters to SetNotifEventTemp and keeps the returned id. oReport
 * and TemplateType must be set before the call.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Security;
using System.Text;
using PACT.COMMON;

namespace PACT.VIEWMODEL
{
    /// <summary>
    /// Queues a report as e-mail (TemplateType 1, with the report as PDF attachment) or SMS (TemplateType 2) through
    /// PACT.MODEL.Notifications.SetNotifEventTemp, in the same shape as MCommonController.SendMail. The template row
    /// (To, CC, Subject, Body) may hold #Column# place holders of its own columns; the report's rows follow the body.
    /// </summary>
    public class NotificationUtil
    {
        /// <summary>
        /// Passed into the queue request; CompanyIndex also selects the database for the sender
        /// lookup.
        /// </summary>
        private int CompanyIndex;
        private int CostCenterID;
        private long NodeID;
        private int LocationID;

        public NotificationUtil(int CompanyIndex, int CostCenterID, long NodeID, int LocationID)
        {
            this.CompanyIndex = CompanyIndex;
            this.CostCenterID = CostCenterID;
            this.NodeID = NodeID;
            this.LocationID = LocationID;
        }

        public ReportViewModel oReport { get; set; }
        // 1 e-mail, 2 SMS
        public int TemplateType { get; set; }
        // the return value of the queueing procedure; above 0 when the request was placed
        public long returnForSendSMS { get; set; }

        public void InitData_Report(DataRow drTemplate)
        {
            // Reset first, so an early return for a missing recipient leaves 0.
            returnForSendSMS = 0;
            bool isEmail = TemplateType == 1;
            string to = Field(drTemplate, "To");
            // Only e-mail falls back to the Login_Email1 column; SMS has no fallback and is
            // dropped when To is empty.
            if (to == "" && isEmail)
            {
                to = Field(drTemplate, "Login_Email1");
            }
            if (to == "")
            {
                Logger.ErrorLog("NotificationUtil:: InitData_Report no recipient");
                return;
            }
            string subject = Replace(Field(drTemplate, "Subject"), drTemplate);
            string body = Replace(Field(drTemplate, "Body"), drTemplate) + (isEmail ? ReportHtml() : ReportText());

            // Stays 0 unless the PDF export returns a non-empty path, which replaces it.
            object attachment = 0;
            if (isEmail && oReport != null && oReport.ReportColumns.Count > 0)
            {
                ReportExport_PDF pdf = new ReportExport_PDF(null, oReport.ReportColumns, oReport.Data.ToArray(), oReport.lstGroupIndex);
                // The export is initialised from the report before Begin writes the file.
                oReport.InitPrintOrExport(pdf);
                string path = pdf.Begin();
                if (path != "")
                {
                    attachment = path;
                }
            }

            ArrayList param = new ArrayList();
            param.Add(TemplateType);
            param.Add(CostCenterID);
            param.Add(NodeID);
            param.Add(LocationID);
            param.Add(0);
            param.Add(1);
            // The sender is looked up only for e-mail; SMS sends "".
            param.Add(isEmail ? FromAddress() : "");
            param.Add(string.Empty);
            param.Add(to);
            param.Add(Field(drTemplate, "CC"));
            param.Add(string.Empty);
            param.Add(isEmail ? "PDF" : "");
            param.Add(attachment);
            param.Add(subject);
            param.Add(body);
            param.Add("");
            param.Add(null);
            long ret;
            string msg = PACT.MODEL.Notifications.SetNotifEventTemp(param, out ret);
            returnForSendSMS = ret;
            // A return of 0 or below logs the procedure's message; nothing is thrown.
            if (ret <= 0)
            {
                Logger.ErrorLog("NotificationUtil:: InitData_Report " + msg);
            }
        }

        private static string Field(DataRow dr, string column)
        {
            // A null row, a missing column or DBNull all give "", so callers never see null.
            return dr != null && dr.Table.Columns.Contains(column) && dr[column] != DBNull.Value ? dr[column].ToString() : "";
        }

        /// <summary>
        /// Every column of the row is tried as a place holder, e.g. "Dear #Name#" with Name
        /// "Customer" gives "Dear Customer"; a #Word# with no such column stays unchanged.
        /// </summary>
        private static string Replace(string text, DataRow dr)
        {
            if (dr == null)
                return text;
            foreach (DataColumn dc in dr.Table.Columns)
            {
                text = text.Replace("#" + dc.ColumnName + "#", Field(dr, dc.ColumnName));
            }
            return text;
        }

        private string FromAddress()
        {
            // Reads the SmtpAuthenticateUser preference as the sender; with no row it returns "".
            DataSet ds = new MelnoTor._0.Common.General().ReturnDataByQuery("select Value from ADM_GlobalPreferences with(nolock) where Name='SmtpAuthenticateUser'", CompanyIndex);
            return ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0][0].ToString() : "";
        }

        private string ReportHtml()
        {
            if (oReport == null || oReport.ReportColumns.Count == 0)
                return "";
            // Headers and cells pass through SecurityElement.Escape, so characters such as < and &
            // in report text don't break the table markup.
            StringBuilder sb = new StringBuilder("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\"><tr>");
            foreach (ReportCOl col in oReport.ReportColumns)
            {
                sb.Append("<th>").Append(SecurityElement.Escape(col.HeaderText ?? "")).Append("</th>");
            }
            sb.Append("</tr>");
            foreach (ReportRow row in oReport.Data)
            {
                sb.Append("<tr>");
                for (int i = 0; i < oReport.ReportColumns.Count; i++)
                {
                    // A row shorter than the column list is padded with empty cells, and cells
                    // beyond the column count are dropped.
                    sb.Append("<td>").Append(SecurityElement.Escape(i < row.Cells.Count ? row.Cells[i].Text ?? "" : "")).Append("</td>");
                }
                sb.Append("</tr>");
            }
            return sb.Append("</table>").ToString();
        }

        private string ReportText()
        {
            if (oReport == null || oReport.ReportColumns.Count == 0)
                return "";
            StringBuilder sb = new StringBuilder();
            foreach (ReportRow row in oReport.Data)
            {
                // Each row starts on a new line with its cells joined by ", ", e.g. cells "A" and
                // "10" give "\nA, 10"; no header line is written.
                sb.Append("\n").Append(string.Join(", ", row.Cells.Select(c => c.Text)));
            }
            return sb.ToString();
        }
    }
}
