namespace PACT.MODEL
{
    /// <summary>
    /// The desktop voucher printer; the web code only declares a variable of this type
    /// (ReportController.VoucherExport_PDF) and exports through VoucherExport_PDF.
    /// </summary>
    public class VoucherPrinter
    {
    }
}
