// Stands in for PdfSharp.Xps (XpsModel.XpsDocument.Open and XpsConverter.Convert) and the namespace
// PdfSharp.Pdf, which no package registry here serves. The XPS files come from the desktop print path
// (PrintMaster, ReportController.3), whose printers here write a PDF into the .xps file. No XPS renderer
// is rebuilt: Open fails on a missing file as the library does; Convert copies a file that already is a
// PDF (starts with %PDF) and otherwise writes a valid PDF with one blank page per fixed page of the XPS
// package (Letter size, at least one page).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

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

        /// <summary>
        /// The number of fixed pages (parts named *.fpage) in the package's zip directory; at least 1.
        /// </summary>
        internal int PageCount()
        {
            // Zip entry names are stored uncompressed, so the page parts can be counted without unzipping.
            string raw = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(Path));
            HashSet<string> pages = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in Regex.Matches(raw, @"[A-Za-z0-9_/\-.]+\.fpage(?![A-Za-z0-9.])"))
            {
                pages.Add(m.Value);
            }
            return Math.Max(1, pages.Count);
        }

        internal bool IsPdf()
        {
            byte[] head = new byte[4];
            using (FileStream stream = File.OpenRead(Path))
            {
                return stream.Read(head, 0, 4) == 4 && Encoding.ASCII.GetString(head) == "%PDF";
            }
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
            if (xpsDocument.IsPdf())
            {
                File.Copy(xpsDocument.Path, pdfFilename, true);
                return;
            }
            PdfSharp.Pdf.PdfFileWriter.WriteBlankPages(pdfFilename, xpsDocument.PageCount());
        }
    }
}

namespace PdfSharp.Pdf
{
    internal static class PdfFileWriter
    {
        /// <summary>
        /// Writes a PDF 1.4 file of pageCount empty Letter pages (612 x 792 points).
        /// </summary>
        internal static void WriteBlankPages(string path, int pageCount)
        {
            List<string> objects = new List<string>();
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            StringBuilder kids = new StringBuilder();
            for (int i = 0; i < pageCount; i++)
            {
                kids.Append(3 + i * 2).Append(" 0 R ");
            }
            objects.Add("<< /Type /Pages /Kids [" + kids.ToString().TrimEnd() + "] /Count " + pageCount + " >>");
            for (int i = 0; i < pageCount; i++)
            {
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << >> /Contents " + (4 + i * 2) + " 0 R >>");
                objects.Add("<< /Length 0 >>\nstream\n\nendstream");
            }

            Encoding ascii = Encoding.ASCII;
            using (MemoryStream pdf = new MemoryStream())
            {
                List<long> offsets = new List<long>();
                Write(pdf, ascii, "%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(pdf.Position);
                    Write(pdf, ascii, (i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
                }
                long xref = pdf.Position;
                StringBuilder table = new StringBuilder();
                table.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
                foreach (long offset in offsets)
                {
                    table.Append(offset.ToString("D10")).Append(" 00000 n \n");
                }
                table.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
                Write(pdf, ascii, table.ToString());
                File.WriteAllBytes(path, pdf.ToArray());
            }
        }

        private static void Write(Stream stream, Encoding encoding, string text)
        {
            byte[] bytes = encoding.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
