/*
 * Web API actions on the report controller that print barcodes, export vouchers, masters and
 * reports to PDF or Excel, send reports by email or SMS, and pass list and lookup requests to the
 * database handler. Most POST actions follow the same path. They read positional arguments from
 * the request's object array and copy the decimal and date-format preferences and the caller's
 * identity into the shared SessionManager. Then they load a layout, produce a file, and return 200
 * OK with a tuple of message and file name. When the configured print option is on, PDF export
 * prints to an XPS file, waits a configured delay, and converts that file to PDF. InitReportObject
 * builds the report view model that both ExportReport and EmailSMSReport rely on. Each GET action
 * deserializes a JSON array and returns the handler's DataSet through GetDataSetResponse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;
using PACT.COMMON;
using PACT.COMMON.PRINT;
using PACT.DBHandler;
using PACT.VIEWMODEL;
using PdfSharp.Xps;
using PdfSharp.Xps.XpsModel;
using System.Threading;
using System.Data;
using PACT.MODEL;

namespace MelnoTor._0.Controllers
{
    public partial class ReportController : BaseController
    {

        // POST api/<controller>
        [HttpPost]
        public HttpResponseMessage BarCodePrint([FromBody] RequestObj req)
        {
            // Stays empty unless Print records an error, so an empty first tuple item tells the
            // client the print went through.
            string msg = "";
            // Arguments are positional: 0 form, 1 quantity, 2 layout ID, 3 print data, 4 to 7 the
            // amount, rate and quantity decimals and the date format, 8 inventory-voucher flag, 9
            // product-code flag, 10 replacement code. The client must send them in exactly this
            // order.
            System.Collections.ArrayList ob = req.getObjArray();

             
            int FormID = Convert.ToInt32(ob[0]);
            int Qty = Convert.ToInt32(ob[1].ToString());
            long BarCodeLayoutiQ = Convert.ToInt64(ob[2]);
            string sPrintData = ob[3].ToString();
            System.Boolean IsInventoryVoucher = false;

            // Each preference is added when absent and overwritten when present, so this request's
            // value always replaces what an earlier request left in the shared session dictionary.
            // Calling Add alone would throw on the second request.
            if (!SessionManager.Preferences.ContainsKey("DecimalsinAmount"))
            {
                SessionManager.Preferences.Add("DecimalsinAmount", ob[4].ToString());
            }
            else
            {
                SessionManager.Preferences["DecimalsinAmount"] = ob[4].ToString();
            }
            if (!SessionManager.Preferences.ContainsKey("DecimalsinRate"))
            {
                SessionManager.Preferences.Add("DecimalsinRate", ob[5].ToString());
            }
            else
            {
                SessionManager.Preferences["DecimalsinRate"] = ob[5].ToString();
            }
            if (!SessionManager.Preferences.ContainsKey("DecimalsinQty"))
            {
                SessionManager.Preferences.Add("DecimalsinQty", ob[6].ToString());
            }
            else
            {
                SessionManager.Preferences["DecimalsinQty"] = ob[6].ToString();
            }
            // The key contains a space and must match exactly what the printing code looks up.
            if (!SessionManager.Preferences.ContainsKey("Date Format"))
            {
                SessionManager.Preferences.Add("Date Format", ob[7].ToString());
            }
            else
            {
                SessionManager.Preferences["Date Format"] = ob[7].ToString();
            }
           
            // Convert.ToBoolean on a string accepts only "True" or "False", in any letter case.
            // Other text, such as "1", throws FormatException.
            IsInventoryVoucher = Convert.ToBoolean(ob[8].ToString());
            System.Boolean ProductCodeinBarCode = false;
            string otherprntdoc = "";
            ProductCodeinBarCode = Convert.ToBoolean(ob[9].ToString());
            otherprntdoc = ob[10].ToString();


            System.Data.DataRow drselectLayout = null;
            // Identity is written to the session before any layout or data lookup, because the
            // database calls below read the company and user from SessionManager.
            SessionManager.RoleID = req.RoleID;
            SessionManager.UserID = req.UserID;
            SessionManager.LanguageID = req.LangID;
            SessionManager.UserName = req.UserName;
            // The company index passed in is the one already held in the session, together with an
            // empty second argument and the request's user name.
            SetSessionManager(SessionManager.CompanyIndex, "", req.UserName);
            SessionManager.IsWebApplication = true;
            SessionManager.IsWeb = true;

            // Loads the barcode layouts defined for the form. The matching layout row is picked
            // out below.
            System.Data.DataSet dsTemp = BarCodePrinter.GetBarcodeLayouts(FormID, false);
            if (dsTemp == null || dsTemp.Tables[0].Rows.Count > 0)
            {
                // DataTable.Select with a filter such as "BarcodeLayoutID = 42" returns the
                // matching rows, and the first one becomes the layout for printing.
                drselectLayout = dsTemp.Tables[0].Select("BarcodeLayoutID = " + BarCodeLayoutiQ)[0];
            }

            BarCodePrinter oprint = new BarCodePrinter(drselectLayout, sPrintData.ToString(), null, IsInventoryVoucher);


            // The override applies only when the flag is set, a replacement value was sent, and
            // the printer loaded at least one data row.
            if (ProductCodeinBarCode && !String.IsNullOrEmpty(otherprntdoc) && oprint.ds != null && oprint.ds.Tables.Count > 0
                && oprint.ds.Tables[0].Rows.Count > 0)
            {
                // A chained assignment gives the first row's ProductCode and BarcodeID the same
                // replacement value. For example, sending "P-100" prints "P-100" for both fields.
                oprint.ds.Tables[0].Rows[0]["ProductCode"] = oprint.ds.Tables[0].Rows[0]["BarcodeID"] = otherprntdoc;
            }



            // The quantity is set after construction and before Print, so Print uses it for the
            // number of labels.
            oprint.iQty = Qty;

            // Print runs only when construction left ErrorMessage empty. Any message Print itself
            // sets afterwards is returned to the client.
            if (oprint.ErrorMessage.Length == 0)
            {
                oprint.Print();
                if (oprint.ErrorMessage.Length > 0)
                {
                    msg = oprint.ErrorMessage;

                }
            }

            // The status is always 200. Failure is signalled only by the text in the first tuple
            // item, and the second item is always empty here.
            return Request.CreateResponse(System.Net.HttpStatusCode.OK, new Tuple<String, string>(msg, ""));
        }

        // POST api/<controller>
        [HttpPost]
        public HttpResponseMessage ExportVPT([FromBody] RequestObj req)
        {
            string msg = "";
            // The export routines fill this with a full path. It is cut down to the last two
            // segments before the response is built.
            string sFileName = "";
            // Arguments: 0 cost center, 1 document ID, 2 layout ID, 3 "EXCEL" or "PDF", 4 to 7
            // preferences, 8 inventory flag, 9 and 10 JSON arrays of attachment keys and their
            // values.
            System.Collections.ArrayList ob = req.getObjArray();

            long CostCenterID = Convert.ToInt64(ob[0]);
            string DocID = ob[1].ToString();
            long drLayoutID = Convert.ToInt64(ob[2]);
            string sType = ob[3].ToString();

            if (!SessionManager.Preferences.ContainsKey("DecimalsinAmount"))
            {
                SessionManager.Preferences.Add("DecimalsinAmount", ob[4].ToString());
            }
            else
            {
                SessionManager.Preferences["DecimalsinAmount"] = ob[4].ToString();
            }
            if (!SessionManager.Preferences.ContainsKey("DecimalsinRate"))
            {
                SessionManager.Preferences.Add("DecimalsinRate", ob[5].ToString());
            }
            else
            {
                SessionManager.Preferences["DecimalsinRate"] = ob[5].ToString();
            }
            if (!SessionManager.Preferences.ContainsKey("DecimalsinQty"))
            {
                SessionManager.Preferences.Add("DecimalsinQty", ob[6].ToString());
            }
            else
            {
                SessionManager.Preferences["DecimalsinQty"] = ob[6].ToString();
            }
            if (!SessionManager.Preferences.ContainsKey("Date Format"))
            {
                SessionManager.Preferences.Add("Date Format", ob[7].ToString());
            }
            else
            {
                SessionManager.Preferences["Date Format"] = ob[7].ToString();
            }
            System.Boolean isInventoryVoucher = false;
            isInventoryVoucher = Convert.ToBoolean(ob[8].ToString());
            Dictionary<string, object> dicAttachments = new Dictionary<string, object>();
            // The two JSON arrays are paired by index. For example, keys
            // ["OtherDocNos","ContinuousExportClubOtherDocs"] and values ["12,13","1"] give two
            // dictionary entries. The values array must be at least as long as the keys array, and
            // a repeated key makes Dictionary.Add throw.
            if (ob[9] != null)
            {
                ArrayList obCol = JsonConvert.DeserializeObject<ArrayList>(ob[9].ToString());
                ArrayList obVal = JsonConvert.DeserializeObject<ArrayList>(ob[10].ToString());

                for (int i = 0; i < obCol.Count; i++)
                {
                    dicAttachments.Add(obCol[i].ToString(), obVal[i]);
                }
            }

            SessionManager.RoleID = req.RoleID;
            SessionManager.UserID = req.UserID;
            SessionManager.LanguageID = req.LangID;
            SessionManager.UserName = req.UserName;
            SetSessionManager(SessionManager.CompanyIndex, "", req.UserName);
            SessionManager.IsWebApplication = true;
            SessionManager.IsWeb = true;

            // Loads the print layout for the cost center and layout ID. Only the first returned
            // row is used.
            System.Data.DataSet ds = PACT.MODEL.PrintLayout.GetPrintLayout(CostCenterID, drLayoutID);
            System.Data.DataRow dr_select = ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : null;

            if (dr_select != null)
            {
                // Spaces are stripped from the layout name, so "Sales Invoice" reaches the export
                // routines as "SalesInvoice". AcceptChanges then commits the edit so the row is
                // not left marked as modified.
                string sName = dr_select["Name"].ToString();
                sName = sName.Replace(" ", "");
                dr_select["Name"] = sName;
                dr_select.AcceptChanges();

                string sFolderName = "";
                List<VoucherUtil.AttachmentClass> attachments = null;

                // Stays null when the key is missing or its value is null, and is passed on as the
                // list of other document numbers.
                string otherdocnos = dicAttachments.ContainsKey("OtherDocNos") && dicAttachments["OtherDocNos"] != null ?
                   dicAttachments["OtherDocNos"].ToString() : null;

                // True only when the value's text is exactly "1". A value of "true" gives false.
                bool isExportClubOtherDocs = dicAttachments.ContainsKey("ContinuousExportClubOtherDocs")
                    && dicAttachments["ContinuousExportClubOtherDocs"].ToString() == "1" ? true : false;

                if (sType == "EXCEL")
                {
                    // The Excel export returns its message and fills the file name, folder name
                    // and attachment list through out parameters.
                    msg = VoucherUtil.ExportExcel(SessionManager.CompanyIndex, CostCenterID, isInventoryVoucher,
                            Convert.ToInt64(DocID), otherdocnos, isExportClubOtherDocs, dr_select, false,
                            dicAttachments, out sFileName, out sFolderName, out attachments);
                }
                else if (sType == "PDF")
                {
                    // Convert.ToBoolean on a missing (null) setting returns false, so without the
                    // key the else branch runs. Both values are stored on the session for the
                    // printing code to read.
                    bool isexportPDFWithPrintOption = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["IsExportPDFWithPrintOption"]);
                    string sXpsPrinterName = System.Configuration.ConfigurationManager.AppSettings["XPSPrinterName"];
                    SessionManager.sXpsPrinterName = sXpsPrinterName;
                    SessionManager.IsExportPDFWithPrintOption = isexportPDFWithPrintOption;
                    if (isexportPDFWithPrintOption)
                    {
                        // The delay in milliseconds that is later passed to Thread.Sleep. A
                        // missing setting converts to 0, which means no wait.
                        int iClearTemp = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["ReportSetTimeOut"]);
                        // Combining with an empty string returns the mapped Attachments folder
                        // path unchanged.
                        string sPath = System.IO.Path.Combine((HttpContext.Current).Server.MapPath("~/Attachments/"), "");
                        // sFolderName is still empty at this point because nothing in this branch
                        // has set it, so the XPS file is always named under "DocExportPDF".
                        if (string.IsNullOrWhiteSpace(sFolderName))
                            sFolderName = "DocExportPDF";

                        string sXpsFileName = VoucherUtil.GetFileNameWithTime(sFolderName, ".xps", sPath);


                        AddEditDocumentViewModel VM = new AddEditDocumentViewModel();
                        VM.CostCenterID = Convert.ToInt32(CostCenterID);
                        VM.IsInventoryVoucher = isInventoryVoucher;
                        // Prints the voucher to the XPS file path instead of a physical printer
                        // and returns any message text.
                        msg = VM.PrintVoucher(false, DocID, true, null, -1, dr_select, true, sXpsFileName);

                        // If no printer object was created, nothing is converted and sFileName
                        // stays empty, so the client gets no file name.
                        if (VM.oPrint != null)
                        {
                            // The path is read back from the printer settings, so the conversion
                            // uses the file that was actually written.
                            string xpsfilename = VM.oPrint.Document.PrinterSettings.PrintFileName;
                            // Every ".xps" in the path is replaced, so
                            // "...\Attachments\DocExportPDF\doc1.xps" becomes "...\doc1.pdf" in
                            // the same folder.
                            string pdffilename = xpsfilename.Replace(".xps", ".pdf");

                            // Waiting the configured time gives the print output time to be fully
                            // written before the file is opened.
                            Thread.Sleep(iClearTemp);

                            // PdfSharp.Xps reads the XPS document and writes the PDF. The using
                            // block closes the XPS file before it is deleted below.
                            using (XpsDocument xpsDoc = XpsDocument.Open(xpsfilename))
                            {
                                XpsConverter.Convert(xpsDoc, pdffilename, 0);
                            }
                            sFileName = pdffilename;
                            // Only the PDF remains on disk after this step.
                            System.IO.File.Delete(xpsfilename);

                        }
                    }
                    else
                        msg = VoucherUtil.ExportPDF(SessionManager.CompanyIndex, CostCenterID, isInventoryVoucher,
                            Convert.ToInt64(DocID), otherdocnos, isExportClubOtherDocs,
                            dr_select, false, dicAttachments, out sFileName, out sFolderName, out attachments);
                }
            }
            else { msg = "Layout Not Found"; }

            // Splitting on both slash kinds handles either separator. For
            // "C:\site\Attachments\DocExportPDF\doc1.pdf", sFileName becomes
            // "DocExportPDF/doc1.pdf" and file becomes "doc1.pdf". An empty sFileName splits into
            // a single element, so file stays empty.
            string[] a = sFileName.Split('\\', '/');
            string file = "";
            if (a.Length > 1)
            {
                sFileName = a[a.Length - 2].ToString() + "/" + a[a.Length - 1].ToString();
                file = String.Format(a[a.Length - 1].ToString());
            }

            // Only the bare file name goes back to the client, alongside the message.
            return Request.CreateResponse(System.Net.HttpStatusCode.OK, new Tuple<String, string>(msg,file));
        }

        // POST api/<controller>
        [HttpPost]
        public HttpResponseMessage ExportPDF_Masters([FromBody] RequestObj req)
        {
            string msg = "";
            string sFileName = "";
            string sFolderName = "";
            System.Collections.ArrayList ob = req.getObjArray();

            // The layout is the same as in ExportVPT except that index 1 is a master node ID.
            // There is no inventory flag and there are no attachment arrays.
            long CostCenterID = Convert.ToInt64(ob[0]);
            long NodeID = Convert.ToInt64(ob[1]);
            long drLayoutID = Convert.ToInt64(ob[2]);
            string sType = ob[3].ToString();
            if (!SessionManager.Preferences.ContainsKey("DecimalsinAmount"))
            {
                SessionManager.Preferences.Add("DecimalsinAmount", ob[4].ToString());
            }
            else
            {
                SessionManager.Preferences["DecimalsinAmount"] = ob[4].ToString();
            }
            if (!SessionManager.Preferences.ContainsKey("DecimalsinRate"))
            {
                SessionManager.Preferences.Add("DecimalsinRate", ob[5].ToString());
            }
            else
            {
                SessionManager.Preferences["DecimalsinRate"] = ob[5].ToString();
            }
            if (!SessionManager.Preferences.ContainsKey("DecimalsinQty"))
            {
                SessionManager.Preferences.Add("DecimalsinQty", ob[6].ToString());
            }
            else
            {
                SessionManager.Preferences["DecimalsinQty"] = ob[6].ToString();
            }
            if (!SessionManager.Preferences.ContainsKey("Date Format"))
            {
                SessionManager.Preferences.Add("Date Format", ob[7].ToString());
            }
            else
            {
                SessionManager.Preferences["Date Format"] = ob[7].ToString();
            }

            // Here RoleID is set last, but all identity fields are in place before the layout
            // lookup.
            SessionManager.UserID = req.UserID;
            SessionManager.LanguageID = req.LangID;
            SessionManager.UserName = req.UserName;
            SetSessionManager(SessionManager.CompanyIndex, "", req.UserName);
            SessionManager.IsWebApplication = true;
            SessionManager.IsWeb = true;
            SessionManager.RoleID = req.RoleID;

            System.Data.DataSet ds = PACT.MODEL.PrintLayout.GetPrintLayout(CostCenterID, drLayoutID);
            System.Data.DataRow dr_select = ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : null;

            if (dr_select != null)
            {
                List<VoucherUtil.AttachmentClass> attachments = null;

                if (sType == "EXCEL")
                {
                    // The EXCEL branch calls VoucherUtil.ExportPDF_Masters with the same arguments
                    // as the PDF branch without the print option. The file name, folder and
                    // attachments come back through ref parameters.
                    msg = VoucherUtil.ExportPDF_Masters(SessionManager.CompanyIndex, CostCenterID, NodeID, dr_select, null, null, null, false, ref sFileName, ref sFolderName, ref attachments);
                }
                else if (sType == "PDF")
                {
                    bool isexportPDFWithPrintOption = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["IsExportPDFWithPrintOption"]);
                    int iClearTemp = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["ReportSetTimeOut"]);
                    string sXpsPrinterName = System.Configuration.ConfigurationManager.AppSettings["XPSPrinterName"];
                    SessionManager.sXpsPrinterName = sXpsPrinterName;
                    SessionManager.IsExportPDFWithPrintOption = isexportPDFWithPrintOption;

                    if (isexportPDFWithPrintOption)
                    {
                        string sPath = System.IO.Path.Combine((HttpContext.Current).Server.MapPath("~/Attachments/"), "");
                        // sFolderName is still empty here, so the XPS file is always named under
                        // "ExportPDF".
                        if (string.IsNullOrWhiteSpace(sFolderName))
                            sFolderName = "ExportPDF";

                        string sXpsFileName = VoucherUtil.GetFileNameWithTime(sFolderName, ".xps", sPath);

                        // Builds the master printer for the node, with the layout row and the XPS
                        // target path, and prints it to that file.
                        PrintMaster print = new PrintMaster(CostCenterID, NodeID, 0, dr_select, true, sXpsFileName);
                        msg = print.PrintVoucher(false);


                        if (print != null)
                        {
                            string xpsfilename = "";
                            // A multi-print keeps its document on oMultiPrint. Otherwise oPrint is
                            // cast to MOVoucherPrinterBase to reach the document's printer
                            // settings, and an object of another type makes this cast throw
                            // InvalidCastException.
                            if (!print.isMultiPrint)
                                xpsfilename = ((PACT.COMMON.PRINT.MOVoucherPrinterBase)(print.oPrint)).Document.PrinterSettings.PrintFileName;
                            else
                                xpsfilename = print.oMultiPrint.Document.PrinterSettings.PrintFileName;

                            // When no print file name was set, conversion is skipped and no file
                            // name is returned.
                            if (xpsfilename != "")
                            {
                                string pdffilename = xpsfilename.Replace(".xps", ".pdf");

                                // Same wait-then-convert sequence as the voucher export: the delay
                                // comes before the XPS file is opened.
                                Thread.Sleep(iClearTemp);

                                using (XpsDocument xpsDoc = XpsDocument.Open(xpsfilename))
                                {
                                    XpsConverter.Convert(xpsDoc, pdffilename, 0);
                                }
                                sFileName = pdffilename;
                            }

                        }

                    }
                    else
                        msg = VoucherUtil.ExportPDF_Masters(SessionManager.CompanyIndex, CostCenterID, NodeID, dr_select, null, null, null, false, ref sFileName, ref sFolderName, ref attachments);
                }
            }
            else { msg = "Layout Not Found"; }

            // Same trimming as in ExportVPT: the path becomes "folder/name", and only the name is
            // returned.
            string[] a = sFileName.Split('\\', '/');
            string file = "";
            if (a.Length > 1)
            {
                sFileName = a[a.Length - 2].ToString() + "/" + a[a.Length - 1].ToString();
                file = String.Format(a[a.Length - 1].ToString());
            }

            return Request.CreateResponse(System.Net.HttpStatusCode.OK, new Tuple<String, string>(msg, file));
        }

        // POST api/<controller>
        [HttpPost]
        public HttpResponseMessage ExportReport([FromBody] RequestObj req)
        {
            string msg = "";
            string sFileName = "";
            string sFolderName = "";
            // Set before anything else, so every step below already runs in web mode.
            PACT.COMMON.SessionManager.IsWebApplication = true;
            // Here the preferences are at indexes 0 to 3, and index 4 carries the report name
            // marker that InitReportObject reads.
            System.Collections.ArrayList ob = req.getObjArray();
            if (!SessionManager.Preferences.ContainsKey("DecimalsinAmount"))
            {
                SessionManager.Preferences.Add("DecimalsinAmount", ob[0].ToString());
            }
            else
            {
                SessionManager.Preferences["DecimalsinAmount"] = ob[0].ToString();
            }
            if (!SessionManager.Preferences.ContainsKey("DecimalsinRate"))
            {
                SessionManager.Preferences.Add("DecimalsinRate", ob[1].ToString());
            }
            else
            {
                SessionManager.Preferences["DecimalsinRate"] = ob[1].ToString();
            }
            if (!SessionManager.Preferences.ContainsKey("DecimalsinQty"))
            {
                SessionManager.Preferences.Add("DecimalsinQty", ob[2].ToString());
            }
            else
            {
                SessionManager.Preferences["DecimalsinQty"] = ob[2].ToString();
            }
            if (!SessionManager.Preferences.ContainsKey("Date Format"))
            {
                SessionManager.Preferences.Add("Date Format", ob[3].ToString());
            }
            else
            {
                SessionManager.Preferences["Date Format"] = ob[3].ToString();
            }

            // The value stored in req.al decides whether InitReportObject loads the stored report
            // definition or builds a one-row placeholder.
            req.al = ob[4].ToString();
            WebReportOptions expObj;
            // Returns the view model with its columns and definition dataset. The parsed export
            // options, including the rows to print, come back through expObj.
            ReportViewModel r = InitReportObject(req, out expObj);
            r.DisplayMessage = string.Empty;

            // Type is compared case-sensitively against "PDF", "Excel" and "OpenXML". Any other
            // value leaves sFileName empty.
            if (expObj.Type == "PDF")
            {
                string PrintDataOnSeperatePageBy = expObj.PrintDataOnSeperatePageBy;
                // The first row of Reportds serves as the report definition for the exporter,
                // together with the column list, the data rows and the group indexes.
                ReportExport_PDF pdf = new ReportExport_PDF(r.Reportds.Tables[0].Rows[0], r.ReportColumns, expObj.Rows, expObj.lst);
                r.InitPrintOrExport(pdf);
                // Set after InitPrintOrExport and before Begin, so the page-break choice is in
                // place when the export runs.
                if (PrintDataOnSeperatePageBy == "ROW" || PrintDataOnSeperatePageBy == "GROUP" || PrintDataOnSeperatePageBy == "GROUP2")
                    pdf.PrintAccountOnSeperatePage = true;

                // Read before Begin, so it holds only messages recorded while constructing and
                // initialising the exporter.
                msg = pdf.ErrorMessage;
                sFileName = pdf.Begin();
                sFolderName = pdf.ExportFileName;
            }
            else if (expObj.Type == "Excel")
            {
                // Both Excel paths set the group indexes before InitPrintOrExport and take the
                // output path from Export.
                ReportExportToExcel xls = new ReportExportToExcel(r.Reportds.Tables[0].Rows[0], r.ReportColumns, expObj.Rows);
                xls.lstGroupIndex = expObj.lst;
                r.InitPrintOrExport(xls);

                sFileName = xls.Export();
                sFolderName = xls.ExportFileName;
            }
            else if (expObj.Type == "OpenXML")
            {
                ReportExport_Excel2 xls = new ReportExport_Excel2(r.Reportds.Tables[0].Rows[0], r.ReportColumns, expObj.Rows);
                xls.lstGroupIndex = expObj.lst;
                r.InitPrintOrExport(xls);

                sFileName = xls.Export();
                sFolderName = xls.ExportFileName;
            }

            // The file path must have at least two segments. For "C:\site\Exports\r.xlsx",
            // sFileName becomes "Exports/r.xlsx" and file becomes "r.xlsx".
            string[] a = sFileName.Split('\\', '/');
            sFileName = a[a.Length - 2].ToString() + "/" + a[a.Length - 1].ToString();
            string file = String.Format(a[a.Length - 1].ToString());


            return Request.CreateResponse(System.Net.HttpStatusCode.OK, new Tuple<String, string>(msg, file));
        }

        /// <summary>
        /// Copies the caller's identity into the session and builds a ReportViewModel from the
        /// request's JSON fields: p3 holds the options, p1 the data rows and p2 the columns. The
        /// options object is returned through expObj and also attached to the model, and the
        /// model's group indexes are taken from it. Reportds always ends up holding one table whose
        /// first row the exporters read as the report definition.
        /// </summary>
        private PACT.VIEWMODEL.ReportViewModel InitReportObject(RequestObj req, out WebReportOptions expObj)
        {
            SessionManager.RoleID = req.RoleID;
            SessionManager.UserID = req.UserID;
            SessionManager.LanguageID = req.LangID;
            SessionManager.UserName = req.UserName;
            // CompanyName is set from the request only on this path, not in the other export
            // actions.
            SessionManager.CompanyName = req.CompanyName;
            SessionManager.IsWebApplication = true;
            SessionManager.IsWeb = true;

            PACT.VIEWMODEL.ReportViewModel r = new PACT.VIEWMODEL.ReportViewModel();
            expObj = JsonConvert.DeserializeObject<WebReportOptions>(req.p3);
            // The rows are attached to the options object, and the exporters receive them from
            // there through expObj.Rows.
            expObj.Rows = JsonConvert.DeserializeObject<ReportRow[]>(req.p1);
            r.ReportColumns = JsonConvert.DeserializeObject<ObservableCollection<ReportCOl>>(req.p2);
            r.lstGroupIndex = expObj.lst;
            r.WebReportOptionsObj = expObj;
            // A non-blank al loads the stored report row for expObj.ReportID from the database. A
            // blank or null al builds a placeholder table instead.
            if (!string.IsNullOrWhiteSpace(req.al) || req.al == "POSEXIT")
            {
                ArrayList cmdparams_computer_getinfo = new ArrayList();

                // The command list holds the query text followed by UserID and LanguageID, in the
                // order DBHandler.GetDataSet receives them.
                cmdparams_computer_getinfo.Add("select * from adm_revenureports with(nolock) where ReportID=" + expObj.ReportID);
                cmdparams_computer_getinfo.Add(PACT.COMMON.SessionManager.UserID);
                cmdparams_computer_getinfo.Add(PACT.COMMON.SessionManager.LanguageID);

                DBHandler dbcomputer_getinfo = new DBHandler();
                r.Reportds = dbcomputer_getinfo.GetDataSet(PACT.COMMON.SessionManager.CompanyIndex, cmdparams_computer_getinfo);
            }
            else
            {
                // The placeholder has the same definition columns but only one row. That row has
                // ReportID 1 and ReportName set to al, and every other field is DBNull, so callers
                // can still read Tables[0].Rows[0].
                System.Data.DataTable dt = new System.Data.DataTable();
                dt.Columns.Add("ReportID", typeof(System.Int64));
                dt.Columns.Add("ReportName");
                dt.Columns.Add("ReportBody");
                dt.Columns.Add("ReportHeader");
                dt.Columns.Add("PageHeader");
                dt.Columns.Add("PageFooter");
                dt.Columns.Add("ReportFooter");
                dt.Columns.Add("FormulaFields");
                dt.Rows.Add();
                dt.Rows[0]["ReportName"] = req.al;
                dt.Rows[0]["ReportID"] = 1;
                r.Reportds = new System.Data.DataSet();
                r.Reportds.Tables.Add(dt);
            }

            return r;
        }

        // POST /api/Report/EmailSMSReport
        [HttpPost]
        public HttpResponseMessage EmailSMSReport([FromBody] RequestObj req)
        {
            string msg;

            WebReportOptions expObj;
            // This action does not set req.al itself, so whether the stored definition is loaded
            // depends on the al value the client sent.
            ReportViewModel r = InitReportObject(req, out expObj);
            // The data rows are copied into r.Data so the notification code can read them from the
            // report object.
            r.Data.AddRange(expObj.Rows);
            r.WebReportOptionsObj = expObj;
            r.DisplayMessage = string.Empty;
            // Only the exact value "Email" selects email. Every other type is handled as SMS.
            bool isEmail = expObj.Type == "Email";

            // The third argument is "1" for an email template and "2" for an SMS template.
            System.Data.DataSet ds = PACT.MODEL.Notifications.GetEmailSMS(2, expObj.TemplateID, isEmail ? "1" : "2");
            // When no template exists, a new row is created from the same table but never added to
            // it, and its TemplateID is set to 0 below.
            System.Data.DataRow drTemplate = ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : ds.Tables[0].NewRow();

            if (ds.Tables[0].Rows.Count == 0)
            {
                drTemplate["TemplateID"] = 0;
            }

            int locationID = expObj.LocationID;
            NotificationUtil util = new NotificationUtil(SessionManager.CompanyIndex, 50, expObj.ReportID, locationID);

            // The presence of FilterXML is taken as a sign that all six extra columns exist. If
            // FilterXML is missing, it is added together with the five login columns.
            if (!drTemplate.Table.Columns.Contains("FilterXML"))
            {
                drTemplate.Table.Columns.Add("FilterXML");
                drTemplate.Table.Columns.Add("Login_Email1");//Login_UserName, Login_FirstName, Login_MiddleName, Login_LastName;
                drTemplate.Table.Columns.Add("Login_UserName");
                drTemplate.Table.Columns.Add("Login_FirstName");
                drTemplate.Table.Columns.Add("Login_MiddleName");
                drTemplate.Table.Columns.Add("Login_LastName");
            }

            // These two login fields are copied explicitly, and the loop below copies them again
            // along with every other matching key.
            if (expObj.drTemplate.ContainsKey("Login_Email1"))
                drTemplate["Login_Email1"] = expObj.drTemplate["Login_Email1"].ToString();

            if (expObj.drTemplate.ContainsKey("Login_UserName"))
                drTemplate["Login_UserName"] = expObj.drTemplate["Login_UserName"].ToString();

            // Client values overwrite template columns of the same name. Keys that match no column
            // are ignored.
            foreach (KeyValuePair<string, string> tt in expObj.drTemplate)
            {
                if (drTemplate.Table.Columns.Contains(tt.Key))
                    drTemplate[tt.Key] = tt.Value;
            }
            // The user's names are read for SessionManager.UserID and replace any name values the
            // client sent. If the user is not found, those fields keep their earlier values.
            DataTable dt = new ReportLayout().GetDataTable("select FirstName,MiddleName,LastName from ADM_Users with(nolock) where UserID=" + SessionManager.UserID);
            if (dt.Rows.Count > 0)
            {
                drTemplate["Login_FirstName"] = dt.Rows[0]["FirstName"].ToString();
                drTemplate["Login_MiddleName"] = dt.Rows[0]["MiddleName"].ToString();
                drTemplate["Login_LastName"] = dt.Rows[0]["LastName"].ToString();
            }

            // The report must be attached before InitData_Report, which builds the message from
            // it.
            util.oReport = r;

            bool bSSucess = false;
            if (isEmail)
            {
                util.TemplateType = 1;
                util.InitData_Report(drTemplate);

                // Success is judged only by returnForSendSMS being greater than zero, and this
                // check is used for both email and SMS.
                if (util.returnForSendSMS > 0)
                {
                    bSSucess = true;
                    msg = "Email Request Successfully Placed.";
                }
                else
                {
                    msg = "Error In Email Request.";
                }
            }
            else
            {
                util.TemplateType = 2;// sms                    
                util.InitData_Report(drTemplate);
                if (util.returnForSendSMS > 0)
                {
                    bSSucess = true;
                    msg = "SMS Request Successfully Placed.";
                }
                else
                {
                    msg = "Error In SMS Request.";
                }
            }
            // Reset after sending so the report object does not keep the per-account notification
            // setting.
            util.oReport.PrintEachAccountIDForNotif = 0;
            // Always 200. The Boolean in the tuple carries the actual outcome.
            return Request.CreateResponse(System.Net.HttpStatusCode.OK, new Tuple<String, Boolean>(msg, bSSucess));
        }

        //GET api/<controller>/5
        [HttpGet]
        public HttpResponseMessage GetEmailSMS(string param)
        {
            // The JSON array from the query string is passed unchanged to the handler, which takes
            // it together with the session's company index.
            DBHandler dbhnandler = new DBHandler();
            System.Collections.ArrayList ob = JsonConvert.DeserializeObject<System.Collections.ArrayList>(param);
            System.Data.DataSet ds = dbhnandler.GetEmailSMS(SessionManager.CompanyIndex, ob);
            return GetDataSetResponse(ds);
        }

        //GET api/<controller>/5
        [HttpGet]
        public HttpResponseMessage GetDeleteNotifTemplete(string param)
        {
            DBHandler dbhnandler = new DBHandler();
            System.Collections.ArrayList ob = JsonConvert.DeserializeObject<System.Collections.ArrayList>(param);
            System.Data.DataSet ds = dbhnandler.GetDeleteNotifTemplete(SessionManager.CompanyIndex, ob);
            return GetDataSetResponse(ds);
        }


        [HttpPost]
        public HttpResponseMessage SetMatrixReport([FromBody] RequestObj obj)
        {
            try
            {
                long ReportID = 0;
                DBHandler dbhnandler = new DBHandler();
                // ReportID is passed by ref, and the handler sets it. It goes back together with
                // the error text.
                string ErrMsg = dbhnandler.SetMatrixReport(SessionManager.CompanyIndex, obj.getObjArray(), ref ReportID);
                return GetResponse(ErrMsg, ReportID);
            }
            catch (Exception ex)
            {
                // Exceptions are also returned with status 200, as text prefixed "ErrorMessage:",
                // so the client must inspect the body to detect failure.
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        [HttpGet]
        public HttpResponseMessage GetQueryDefnScreenDetails(string param)
        {
            DBHandler dbhnandler = new DBHandler();
            // The same JSON-array-to-DataSet pattern is used by this action and by each report
            // lookup below.
            System.Collections.ArrayList ob = JsonConvert.DeserializeObject<System.Collections.ArrayList>(param);
            System.Data.DataSet ds = dbhnandler.GetQueryDefnScreenDetails(SessionManager.CompanyIndex, ob);
            return GetDataSetResponse(ds);
        }

        //GET api/<controller>/5
        [HttpGet]
        public HttpResponseMessage GetStatisticRpt(string param)
        {
            DBHandler dbhnandler = new DBHandler();
            System.Collections.ArrayList ob = JsonConvert.DeserializeObject<System.Collections.ArrayList>(param);
            System.Data.DataSet ds = dbhnandler.GetStatisticRpt(SessionManager.CompanyIndex, ob);
            return GetDataSetResponse(ds);
        }

        //GET api/<controller>/5
        [HttpGet]
        public HttpResponseMessage GetTowerwiseRentRpt(string param)
        {
            DBHandler dbhnandler = new DBHandler();
            System.Collections.ArrayList ob = JsonConvert.DeserializeObject<System.Collections.ArrayList>(param);
            System.Data.DataSet ds = dbhnandler.GetTowerwiseRentRpt(SessionManager.CompanyIndex, ob);
            return GetDataSetResponse(ds);
        }

        //GET api/<controller>/5
        [HttpGet]
        public HttpResponseMessage GetRentUnitsRpt(string param)
        {
            DBHandler dbhnandler = new DBHandler();
            System.Collections.ArrayList ob = JsonConvert.DeserializeObject<System.Collections.ArrayList>(param);
            System.Data.DataSet ds = dbhnandler.GetRentUnitsRpt(SessionManager.CompanyIndex, ob);
            return GetDataSetResponse(ds);
        }

        //GET api/<controller>/5
        [HttpGet]
        public HttpResponseMessage GetCashFlowRpt(string param)
        {
            DBHandler dbhnandler = new DBHandler();
            System.Collections.ArrayList ob = JsonConvert.DeserializeObject<System.Collections.ArrayList>(param);
            System.Data.DataSet ds = dbhnandler.GetCashFlowRpt(SessionManager.CompanyIndex, ob);
            return GetDataSetResponse(ds);
        }

        //GET api/<controller>/5
        [HttpGet]
        public HttpResponseMessage GetTigerReconRpt(string param)
        {
            DBHandler dbhnandler = new DBHandler();
            System.Collections.ArrayList ob = JsonConvert.DeserializeObject<System.Collections.ArrayList>(param);
            System.Data.DataSet ds = dbhnandler.GetTigerReconRpt(SessionManager.CompanyIndex, ob);
            return GetDataSetResponse(ds);
        }
    }
}
