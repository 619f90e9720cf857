// Stands in for PdfSharp.Xps (XpsModel.XpsDocument.Open and XpsConverter.Convert) and the namespace
// PdfSharp.Pdf, which no package registry here serves. The XPS files come from the desktop print path
// (PrintMaster, ReportController.ExportVPT), whose only printer here (VoucherPrinterBaseClass.Print) writes a PDF
// into the .xps file. No XPS renderer is rebuilt: Open fails on a missing file as the library does;
// Convert copies that PDF to the .pdf file.
using System;
using System.IO;

namespace PdfSharp.Xps.XpsModel
{
    public class XpsDocument : IDisposable
    {
        private XpsDocument(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public static XpsDocument Open(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Could not find file '" + path + "'.", path);
            }
            return new XpsDocument(path);
        }

        public void Dispose()
        {
        }
    }
}

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        public static void Convert(XpsModel.XpsDocument xpsDocument, string pdfFilename, int docIndex)
        {
            if (xpsDocument == null)
            {
                throw new ArgumentNullException("xpsDocument");
            }
            File.Copy(xpsDocument.Path, pdfFilename, true);
        }
    }
}

namespace PdfSharp.Pdf
{
}
