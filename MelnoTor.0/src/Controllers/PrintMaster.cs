/*
 * Turns a master record, identified by cost center and node, into printed output, a preview setup,
 * or a PDF or Excel export. PrintVoucher and PrintVoucher1 pick a print layout and add any linked
 * follow-on layouts. The layout comes from the caller in export mode; otherwise it is looked up,
 * and the user is asked when several match. They then build either a single-layout
 * MOVoucherPrinter or a MultiMOVoucherPrinter, and for a real print hand over to tsBtnPrint_Click,
 * which calls SetupThePrinting before sending each copy. Export lets the user choose a layout and
 * format, and for PDF may run a nested export-mode PrintMaster whose XPS output is converted. The
 * two printer fields and isMultiPrint carry results from one step to the next.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PACT.COMMON;
using PACT.COMMON.PRINT;
using PACT.VIEWMODEL;
using System.Drawing.Printing;


namespace MelnoTor._0.Controllers
{
    public class PrintMaster
    {
        /// <summary>
        /// Set when the template list has exactly one entry. tsBtnPrint_Click and SetupThePrinting
        /// use this printer whenever it is non-null and fall back to oMultiPrint otherwise.
        /// </summary>
        public MOVoucherPrinter oPrint = null;
        /// <summary>
        /// Set when the template list has any other count, together with the per-layout continue
        /// flags.
        /// </summary>
        public MultiMOVoucherPrinter oMultiPrint = null;
        private object oPrintPagesDialog = null;
        private object oPrintPreviewDialog = null;
        /// <summary>
        /// Accessed through dynamic, so its member names are resolved at run time; only the
        /// follow-up branch of the print methods reads it.
        /// </summary>
        public object ParentViewModel;
        /// <summary>
        /// Set to true before each print run; outside export mode SetupThePrinting recalculates
        /// pages only while it is true.
        /// </summary>
        private bool ShowPrintDialog = true;
		/// <summary>
		/// Passed unchanged to whichever printer is constructed.
		/// </summary>
		public DataSet dsData 	= null;
		/// <summary>
		/// When non-empty in export mode, copied onto the printer before it prints.
		/// </summary>
		private String sXpsFileName = "";
		private System.Int64 CostCenterID;
		private System.Int64 NodeID;
		private Int32 DocType;
		/// <summary>
		/// In export mode the layout comes from drSelectedLayout instead of from the lookup or the
		/// selection dialog, and the printers get their export flag set.
		/// </summary>
		private Boolean IsExportPrint =false;
		DataRow drSelectedLayout;
        /// <summary>
        /// Tells Export which printer owns the document whose PrintFileName holds the XPS output.
        /// </summary>
        public Boolean isMultiPrint = false;

        /// <summary>
        /// Builds a print-only instance with DocType 0, export mode off and no preselected layout.
        /// </summary>
        public PrintMaster(System.Int64 CostCenterID, System.Int64 NodeID)
        {
            this.CostCenterID = CostCenterID;
            this.NodeID = NodeID;
            this.DocType = 0;
        }
        /// <summary>
        /// Export calls this with IsExport true and a preselected layout, so the nested print run
        /// never shows the layout dialog.
        /// </summary>
        public PrintMaster(System.Int64 CostCenterID, System.Int64 NodeID, Int32 DocType, DataRow drSelectedLayout = null, Boolean IsExport = false,string sXpsFileName="")
        {
            IsExportPrint = IsExport;
            this.sXpsFileName = sXpsFileName;
            this.drSelectedLayout = drSelectedLayout;
            this.CostCenterID = CostCenterID;
            this.NodeID = NodeID;
            this.DocType = DocType;
        }

        /// <summary>
        /// Returns an empty string when NodeID is not positive, when the user cancels the layout
        /// dialog, or when printing succeeds. Otherwise it returns a resource message when no
        /// layout exists, or the printer's ErrorMessage.
        /// </summary>
        public string PrintVoucher(Boolean IsPreview)
        {
            if (NodeID > 0)
            {
                DataRow drSelected = null;
                // For a preview the node argument is 0, so layouts are looked up for the cost
                // center and document type alone. The set is read even in export mode because its
                // second table supplies the linked layouts used further down.
                DataSet dsTemp = VoucherPrinterBaseClass.GetLocationPrintLayouts(CostCenterID, DocType, IsPreview ? 0 : NodeID, 1);
                if (IsExportPrint)
                {
                    drSelected = drSelectedLayout;
                }
                else
                {
                    if (dsTemp == null || dsTemp.Tables[0].Rows.Count == 0)
                    {
                        return ViewResourceManager.GetResource("Err_PrintLayoutNotDefined");
                    }
                    else if (dsTemp.Tables[0].Rows.Count > 1)
                    {
                        // With more than one candidate the user picks a layout. IsOkClicked is
                        // read straight after the view model is assigned to PopViewModel, so the
                        // choice must be settled by the time that assignment returns. A cancel
                        // ends the method with an empty string.
                        VPTDialogViewModel oV = new VPTDialogViewModel(dsTemp.Tables[0]);
                        ShellWindowViewModel.Instance().PopViewModel = oV;
                        if (oV.IsOkClicked)
                        {
                            drSelected = oV.SelectedRow;
                        }
                        else
                        {
                            return "";
                        }
                    }
                    else
                    {
                        drSelected = dsTemp.Tables[0].Rows[0];
                    }
                }

                if (drSelected != null)
                {
                    ShowPrintDialog = true;

                    string[] sFilterViewModel = null;
                    Dictionary<string, string> dCaseCondition = new Dictionary<string, string>();

                    // These cost centers get a follow-up filter built from the chosen layout's
                    // DocPrintLayoutID, which is handed to the printer as sFilterViewModel.
                    if (CostCenterID == 73 || CostCenterID == 86 || CostCenterID == 89)
                    {
                        sFilterViewModel = RibbonExtCrm.ShowFollowUpFilterViewModel(Convert.ToInt64(drSelected["DocPrintLayoutID"]));
                        if (ParentViewModel != null && (CostCenterID == 86))      //Only For Followup Register
                        {
                            // Collects, joined by commas, the NodeID of each grid row that is not
                            // deleted, has Print equal to true (compared as upper-cased text) and
                            // holds a positive NodeID. For checked rows with NodeID 5 and 9 the
                            // condition becomes " NodeID NOT IN (5,9)" under the key LeadFollowUp;
                            // with none checked no condition is added.
                            string dorpIds = string.Empty;
                            foreach (DataRow dr in ((dynamic)ParentViewModel).ViewFeedback.FeedBackGrid.Table.Rows)
                            {
                                // The Columns.Contains test comes before dr["Print"] in the
                                // short-circuit chain, so a grid without a Print column
                                // contributes no IDs instead of failing on the lookup.
                                if (dr.RowState != DataRowState.Deleted && ((dynamic)ParentViewModel).ViewFeedback.FeedBackGrid.Table.Columns.Contains("Print") && dr["Print"].ToString().ToUpper() == "TRUE" && dr["NodeID"].ToString().Length > 0 && Convert.ToInt64(dr["NodeID"]) > 0)
                                {
                                    if (dorpIds.Length > 0)
                                    {
                                        dorpIds += ",";
                                    }
                                    dorpIds += dr["NodeID"].ToString();
                                }
                            }
                            if (dorpIds.Length > 0)
                            {
                                dCaseCondition.Add("LeadFollowUp", " NodeID NOT IN (" + dorpIds + ")");
                            }
                        }
                    }

                    // sPrintLayouts and lstPrintContinue are built in step: first the chosen
                    // layout with continue flag 0, then each linked PrintOtherVPT row with its
                    // PrintContinue value. Layout 12 with linked rows 15 (PrintContinue 1) and 18
                    // (PrintContinue 0) gives "12,15,18" and [0,1,0].
                    string sPrintLayouts = "";
                    List<DataRow> lstDrSelected = new List<DataRow>();
                    List<int> lstPrintContinue = new List<int>();
                    lstPrintContinue.Add(0);
                    sPrintLayouts = drSelected["DocPrintLayoutID"].ToString();
                    if (dsTemp.Tables[1].Rows.Count > 0)
                    {
                        // The row filter limits the linked rows to those belonging to the chosen
                        // layout; it remains set on the table's DefaultView after the loop.
                        dsTemp.Tables[1].DefaultView.RowFilter = "DocPrintLayoutID=" + drSelected["DocPrintLayoutID"].ToString();

                        foreach (DataRowView drv in dsTemp.Tables[1].DefaultView)
                        {
                            sPrintLayouts += "," + drv["PrintOtherVPT"].ToString();
                            lstPrintContinue.Add(Convert.ToInt32(drv["PrintContinue"]));
                        }
                    }

                    // Fetches the template rows for the IDs in the comma list; each returned row
                    // becomes one entry in lstDrSelected.
                    DataSet dsLocationLayouts = VoucherPrinterBaseClass.GetLayoutTemplates(sPrintLayouts, CostCenterID, 0);

                    for (int iTempCnt = 0; iTempCnt < dsLocationLayouts.Tables[0].Rows.Count; iTempCnt++)
                    {
                        lstDrSelected.Add(dsLocationLayouts.Tables[0].Rows[iTempCnt]);
                    }

                    // Exactly one template uses the single printer; any other count goes to the
                    // multi-layout printer along with the continue flags.
                    if (lstDrSelected.Count == 1)
                    {
                        oPrint = new MOVoucherPrinter(CostCenterID, NodeID, lstDrSelected[0], sFilterViewModel, dCaseCondition, this.dsData);
                        // Nothing further runs when construction reported an error, and that
                        // message is returned below. For a real print the page count is calculated
                        // before tsBtnPrint_Click takes over.
                        if (oPrint.ErrorMessage.Length == 0)
                        {
                            if (IsPreview)
                            {
                                SetPrintPreviewDilaog();
                            }
                            else
                            {
                                oPrint.CalculatePages();
                                tsBtnPrint_Click(null, null);
                            }
                        }
                    }
                    else
                    {
                        oMultiPrint = new MultiMOVoucherPrinter(CostCenterID, NodeID, lstDrSelected, lstPrintContinue, sFilterViewModel, dCaseCondition, this.dsData);
                        if (oMultiPrint != null && oMultiPrint.ErrorMessage.Length == 0)
                        {
                            if (IsPreview)
                            {
                                SetPrintPreviewDilaog();
                            }
                            else
                            {
                                oMultiPrint.CalculatePages();
                                tsBtnPrint_Click(null, null);
                            }
                        }

                        // The multi-layout branch always returns here with its own ErrorMessage,
                        // so the return below is reached only from the single-layout branch.
                        if (oMultiPrint != null)
                        {
                            return oMultiPrint.ErrorMessage;
                        }
                    }

                    return (oPrint.ErrorMessage);
                }
                else
                {
                    return ViewResourceManager.GetResource("Err_PrintLayoutNotDefined");
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Follows the same steps as PrintVoucher except in the follow-up branch, where rows come
        /// from ViewFeedback.FeedBackData and the Print column is read without first checking that
        /// it exists.
        /// </summary>
        public string PrintVoucher1(Boolean IsPreview)
        {
            if (NodeID > 0)
            {
                DataRow drSelected = null;
                DataSet dsTemp = VoucherPrinterBaseClass.GetLocationPrintLayouts(CostCenterID, DocType, IsPreview ? 0 : NodeID, 1);
                if (IsExportPrint)
                {
                    drSelected = drSelectedLayout;
                }
                else
                {
                    if (dsTemp == null || dsTemp.Tables[0].Rows.Count == 0)
                    {
                        return ViewResourceManager.GetResource("Err_PrintLayoutNotDefined");
                    }
                    else if (dsTemp.Tables[0].Rows.Count > 1)
                    {
                        VPTDialogViewModel oV = new VPTDialogViewModel(dsTemp.Tables[0]);
                        ShellWindowViewModel.Instance().PopViewModel = oV;
                        if (oV.IsOkClicked)
                        {
                            drSelected = oV.SelectedRow;
                        }
                        else
                        {
                            return "";
                        }
                    }
                    else
                    {
                        drSelected = dsTemp.Tables[0].Rows[0];
                    }
                }

                if (drSelected != null)
                {
                    ShowPrintDialog = true;

                    string[] sFilterViewModel = null;
                    Dictionary<string, string> dCaseCondition = new Dictionary<string, string>();

                    if (CostCenterID == 73 || CostCenterID == 86 || CostCenterID == 89)
                    {
                        sFilterViewModel = RibbonExtCrm.ShowFollowUpFilterViewModel(Convert.ToInt64(drSelected["DocPrintLayoutID"]));
                        if (ParentViewModel != null && (CostCenterID == 86))      //Only For Followup Register
                        {
                            string dorpIds = string.Empty;
                            // Same NodeID collection as in PrintVoucher, read from FeedBackData
                            // instead of the grid's table.
                            foreach (DataRow dr in ((dynamic)ParentViewModel).ViewFeedback.FeedBackData.Rows)
                            {
                                if (dr.RowState != DataRowState.Deleted && dr["Print"].ToString().ToUpper() == "TRUE" && dr["NodeID"].ToString().Length > 0 && Convert.ToInt64(dr["NodeID"]) > 0)
                                {
                                    if (dorpIds.Length > 0)
                                    {
                                        dorpIds += ",";
                                    }
                                    dorpIds += dr["NodeID"].ToString();
                                }
                            }
                            if (dorpIds.Length > 0)
                            {
                                dCaseCondition.Add("LeadFollowUp", " NodeID NOT IN (" + dorpIds + ")");
                            }
                        }
                    }

                    string sPrintLayouts = "";
                    List<DataRow> lstDrSelected = new List<DataRow>();
                    List<int> lstPrintContinue = new List<int>();
                    lstPrintContinue.Add(0);
                    sPrintLayouts = drSelected["DocPrintLayoutID"].ToString();
                    if (dsTemp.Tables[1].Rows.Count > 0)
                    {
                        dsTemp.Tables[1].DefaultView.RowFilter = "DocPrintLayoutID=" + drSelected["DocPrintLayoutID"].ToString();

                        foreach (DataRowView drv in dsTemp.Tables[1].DefaultView)
                        {
                            sPrintLayouts += "," + drv["PrintOtherVPT"].ToString();
                            lstPrintContinue.Add(Convert.ToInt32(drv["PrintContinue"]));
                        }
                    }

                    DataSet dsLocationLayouts = VoucherPrinterBaseClass.GetLayoutTemplates(sPrintLayouts, CostCenterID, 0);

                    for (int iTempCnt = 0; iTempCnt < dsLocationLayouts.Tables[0].Rows.Count; iTempCnt++)
                    {
                        lstDrSelected.Add(dsLocationLayouts.Tables[0].Rows[iTempCnt]);
                    }

                    if (lstDrSelected.Count == 1)
                    {
                        oPrint = new MOVoucherPrinter(CostCenterID, NodeID, lstDrSelected[0], sFilterViewModel, dCaseCondition, this.dsData);
                        if (oPrint.ErrorMessage.Length == 0)
                        {
                            if (IsPreview)
                            {
                                SetPrintPreviewDilaog();
                            }
                            else
                            {
                                oPrint.CalculatePages();
                                tsBtnPrint_Click(null, null);
                            }
                        }
                    }
                    else
                    {
                        oMultiPrint = new MultiMOVoucherPrinter(CostCenterID, NodeID, lstDrSelected, lstPrintContinue, sFilterViewModel, dCaseCondition, this.dsData);
                        if (oMultiPrint != null && oMultiPrint.ErrorMessage.Length == 0)
                        {
                            if (IsPreview)
                            {
                                SetPrintPreviewDilaog();
                            }
                            else
                            {
                                oMultiPrint.CalculatePages();
                                tsBtnPrint_Click(null, null);
                            }
                        }

                        if (oMultiPrint != null)
                        {
                            return oMultiPrint.ErrorMessage;
                        }
                    }

                    return (oPrint.ErrorMessage);
                }
                else
                {
                    return ViewResourceManager.GetResource("Err_PrintLayoutNotDefined");
                }
            }
            else
            {
                return string.Empty;
            }
        }

        private void SetPrintPreviewDilaog()
        { 
        }

        /// <summary>
        /// Prints through whichever printer was built once SetupThePrinting returns true; the
        /// sender and event arguments are not read.
        /// </summary>
        private void tsBtnPrint_Click(object sender, EventArgs e)
        {
            if (SetupThePrinting())
            {
                System.Int16 iCopyCount = 1;
                if (oPrint != null)
                {
                    isMultiPrint = false;
                    if (IsExportPrint)
                    {
                        if (sXpsFileName != "")
                            oPrint.sXpsFileName = sXpsFileName;
                        oPrint.IsExportPrint = true;
                    }
                    // Reads the requested copy count, then sets the document to a single copy and
                    // prints that many times. Copies of 3 yields three PrintDocument calls of one
                    // copy each, and Copies stays 1 on the document afterwards.
                    iCopyCount = oPrint.Document.PrinterSettings.Copies;
                    oPrint.Document.PrinterSettings.Copies = 1;
                    for (int i = 1; i <= iCopyCount; i++)
                    {
                        oPrint.PrintDocument();
                    }
                }
                else
                {
                    // With oPrint null, oMultiPrint is the printer in use; isMultiPrint records
                    // that so Export knows where to read the output file name.
                    isMultiPrint = true;
                    if (IsExportPrint)
                    {
                        if (sXpsFileName != "")
                            oMultiPrint.sXpsFileName = sXpsFileName;
                        oMultiPrint.IsExportPrint = true;
                    }
                    iCopyCount = oMultiPrint.Document.PrinterSettings.Copies;
                    oMultiPrint.Document.PrinterSettings.Copies = 1;
                    for (int i = 1; i <= iCopyCount; i++)
                    {
                        oMultiPrint.PrintDocument();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true on every path. In export mode it applies the XPS file name and export flag
        /// to the single printer, or calls the multi printer's CalculatePages with true, and pages
        /// are recalculated in both cases.
        /// </summary>
        private Boolean SetupThePrinting()
        {
            if (IsExportPrint)
            {
                if (oPrint != null)
                {
                    if (sXpsFileName != "")
                        oPrint.sXpsFileName = sXpsFileName;
                    oPrint.IsExportPrint = true;
                    oPrint.CalculatePages();
                }
                else
                {
                    oMultiPrint.CalculatePages(true);
                }
                return true;
            }
            else 
            {
                // Outside export mode pages are recalculated only when ShowPrintDialog is set,
                // which both print methods do before building a printer.
                if (ShowPrintDialog)
                {
                    if (oPrint != null)
                    {
                        oPrint.CalculatePages();
                    }
                    else
                    {
                        oMultiPrint.CalculatePages();
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Exporting PDF And Excel
        /// </summary>
        /// <returns></returns>
        public String Export()
        {

            // A non-positive NodeID, or a cancelled dialog, leads to the empty string at the end.
            if (NodeID > 0)
            {
                DataRow drSelected = null;
                // Unlike the print methods, this lookup passes only the cost center, with no
                // document type or node.
                DataSet dsTemp = VoucherPrinterBaseClass.GetPrintLayouts(CostCenterID, 0);
                if (dsTemp == null || dsTemp.Tables[0].Rows.Count == 0)
                {
                    return ViewResourceManager.GetResource("Err_PrintLayoutNotDefined");
                }

                VPTDialogViewModel oV = new VPTDialogViewModel(dsTemp.Tables[0], true, false);
                // For these cost centers the dialog hides the Excel choice and preselects PDF.
                if (CostCenterID == 95 || CostCenterID == 103 || CostCenterID == 104 || CostCenterID == 129 || CostCenterID == 50051)
                {
                    oV.IsExcelVisible = false;
                    oV.IsPDFChecked = true;
                }
                ShellWindowViewModel.Instance().PopViewModel = oV;
                if (oV.IsOkClicked)
                {
                    drSelected = oV.SelectedRow;
                    if (drSelected != null)
                    {
                        List<VoucherUtil.AttachmentClass> oAttachements =null;
                        String sExportFileName = null, sExportSchemaName = null;
                        // Excel is tested first, so it wins if both flags are set. Both the Excel
                        // route and the PDF route without the print option call
                        // VoucherUtil.ExportPDF_Masters with the same arguments and return its
                        // result.
                        if (oV.IsExcelChecked)
                        {
                            return VoucherUtil.ExportPDF_Masters(SessionManager.CompanyIndex, CostCenterID, NodeID, drSelected, null, null, null, true, ref sExportFileName, ref sExportSchemaName, ref oAttachements);
                        }
                        else if (oV.IsPDFChecked)
                        {
                            if (SessionManager.IsExportPDFWithPrintOption)
                            {
                                // With the print option on, a second PrintMaster runs a
                                // non-preview print in export mode with the chosen layout, and the
                                // file named by its document's PrintFileName is then converted.
                                // Any error text from that run is returned as is.
                                PrintMaster oPrintMaster = new PrintMaster(CostCenterID, NodeID, DocType, drSelected, true);
                                String sPrnResult = oPrintMaster.PrintVoucher(false);

                                if (sPrnResult.Length == 0)
                                {
                                    if (oPrintMaster != null)
                                    {
                                        String sPrintXpsFile = "";
                                        // isMultiPrint, set during the nested run's
                                        // tsBtnPrint_Click, selects which printer's settings hold
                                        // the output file name.
                                        if (!oPrintMaster.isMultiPrint)
                                        {
                                            sPrintXpsFile = oPrintMaster.oPrint.Document.PrinterSettings.PrintFileName;
                                        }
                                        else
                                        {
                                            sPrintXpsFile = oPrintMaster.oMultiPrint.Document.PrinterSettings.PrintFileName;
                                        }

                                        // An empty file name skips conversion, and the method
                                        // still returns an empty string.
                                        if (sPrintXpsFile != "")
                                        {
                                            // The PDF is written beside the XPS file. Replace
                                            // changes every ".xps" in the path, so "report.xps"
                                            // becomes "report.pdf". The XPS file is deleted only
                                            // after the using block has closed it.
                                            String sPrintPdfFile = sPrintXpsFile.Replace(".xps", ".pdf");
                                            using (PdfSharp.Xps.XpsModel.XpsDocument doc = PdfSharp.Xps.XpsModel.XpsDocument.Open(sPrintXpsFile))
                                            {
                                                PdfSharp.Xps.XpsConverter.Convert(doc, sPrintPdfFile, 0);
                                            }
                                            sExportFileName = sPrintPdfFile;

                                            System.IO.File.Delete(sPrintXpsFile);
                                        }
                                    }

                                }
                                else
                                {
                                    return sPrnResult;
                                }

                            }
                            else
                                return VoucherUtil.ExportPDF_Masters(SessionManager.CompanyIndex, CostCenterID, NodeID, drSelected, null, null, null, true, ref sExportFileName, ref sExportSchemaName, ref oAttachements);
                        }

                        // An empty string here means the export ran or the file name was empty;
                        // errors from the nested print have already been returned.
                        return "";
                    }
                    else
                    {
                        return ViewResourceManager.GetResource("Err_PrintLayoutNotDefined");
                    }
                }

            }
            return string.Empty;
        }
    }
}
