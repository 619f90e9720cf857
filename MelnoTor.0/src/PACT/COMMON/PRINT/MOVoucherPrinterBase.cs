using System.Drawing.Printing;

namespace PACT.COMMON.PRINT
{
    /// <summary>
    /// Base of the master (MO) voucher printers: the print document whose PrinterSettings.PrintFileName
    /// names the file an export print was written to.
    /// </summary>
    public class MOVoucherPrinterBase
    {
        private PrintDocument _Document;

        public PrintDocument Document
        {
            get
            {
                if (_Document == null)
                    _Document = new PrintDocument();
                return _Document;
            }
            set { _Document = value; }
        }
    }
}
