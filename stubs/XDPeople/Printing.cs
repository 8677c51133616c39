// Stands in for the XD ERP's SDK: layouts and the print engine. Printing renders the document as a
// small PDF: Export writes it to the path given in PrintingSetting.LayoutName, Print writes it to
// the printer's spool folder (%TEMP%/ErpPrinters/<printer>).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using XDPeople.Entities;
using XDPeople.Utils.Printing;

namespace XDPeople.Utils.Printing
{
    public enum LayoutTypes { Invoice = 1 }

    public enum LayoutProjectType { HtmlPdf = 2 }

    public class Layout
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public LayoutTypes LayoutType { get; set; }
        public LayoutProjectType ContentType { get; set; }
        public bool IsDefault { get; set; }
    }

    /// <summary>A terminal's print setting for one document type.</summary>
    public class DocPrintConfig
    {
        public int DocId { get; set; }
        public Guid LayoutId { get; set; }
        public string LayoutName { get; set; }
        public int NumCopies { get; set; } = 1;
        public string Printer { get; set; }
    }
}

namespace XDPeople.GC.Core.Utils
{
    public static class LayoutExtensions
    {
        /// <summary>Where the layouts of a document class live.</summary>
        public static string GetLayoutPath(this Type documentType) => @"Layouts\" + documentType.Name;
    }
}

namespace XDPeople.GC.Printing
{
    public enum PrintingMode { Printer, Export }

    public enum PrintingType { Project, Html }

    public enum ExportFormats { Pdf }

    public class PrintingSetting
    {
        public PrintingMode PrintMode { get; set; }
        public PrintingType PrinterType { get; set; }
        public string PrinterName { get; set; }
        public int CopyNumber { get; set; } = 1;
        public bool ShowPrintDialog { get; set; }
        public ExportFormats ExportFormat { get; set; }
        /// <summary>For an export, the file to write.</summary>
        public string LayoutName { get; set; }
    }

    public static class PrintEngine
    {
        public static bool Print(ItemTransactionDocument document, Layout layout, PrintingSetting setting)
        {
            if (document == null || layout == null || setting == null) return false;
            string printer = string.IsNullOrWhiteSpace(setting.PrinterName) ? "Default" : string.Join("_", setting.PrinterName.Split(Path.GetInvalidFileNameChars()));
            string folder = Path.Combine(Path.GetTempPath(), "ErpPrinters", printer);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, $"{document.Guid:N}-{DateTime.Now:yyyyMMddHHmmssfff}.pdf"), Render(document, Math.Max(1, setting.CopyNumber)));
            return true;
        }

        public static bool Export(ItemTransactionDocument document, Layout layout, PrintingSetting setting)
        {
            if (document == null || layout == null || string.IsNullOrWhiteSpace(setting?.LayoutName) || setting.ExportFormat != ExportFormats.Pdf) return false;
            File.WriteAllBytes(setting.LayoutName, Render(document, Math.Max(1, setting.CopyNumber)));
            return true;
        }

        private static IEnumerable<string> Lines(ItemTransactionDocument d)
        {
            var c = CultureInfo.InvariantCulture;
            yield return $"{d.TypeEntity?.Description ?? d.GetType().Name} {d.TypeEntity?.KeyId} {d.Series}/{d.Number}{(d.IsVoid ? " (ANULADO)" : "")}";
            yield return $"Data: {d.CreateDate:yyyy-MM-dd}  Vencimento: {d.DueDate:yyyy-MM-dd}";
            yield return $"Entidade: {d.EntityId} {d.Entity?.Name ?? d.EntityName}";
            if (!string.IsNullOrEmpty(d.ATDocCodeId)) yield return $"Codigo AT: {d.ATDocCodeId}";
            yield return "";
            foreach (var l in d.Details ?? new List<SalesDocumentDetail>())
                yield return string.Format(c, "{0,-15} {1,-30} {2,10:0.###} x {3,10:0.00} = {4,12:0.00}", l.ItemKeyId, l.Description ?? l.Item?.Description, l.Quantity, l.UnitPrice, l.TotalAmount);
            yield return "";
            yield return string.Format(c, "Total s/ imposto: {0:0.00}  Imposto: {1:0.00}  Total: {2:0.00} {3}", d.TotalNetAmount, d.TotalTaxAmount, d.TotalAmount, d.Currency?.KeyId);
        }

        /// <summary>A plain PDF: one page per copy (more when the lines do not fit), Courier text.</summary>
        private static byte[] Render(ItemTransactionDocument document, int copies)
        {
            var lines = Lines(document).ToList();
            var pages = Enumerable.Range(0, copies).SelectMany(_ => Enumerable.Range(0, (lines.Count + 59) / 60).Select(p => lines.Skip(p * 60).Take(60).ToList())).ToList();
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>" };
            var kids = new List<string>();
            foreach (var page in pages)
            {
                var text = new StringBuilder("BT /F1 9 Tf 40 800 Td 12 TL\n");
                foreach (var line in page)
                    text.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
                text.Append("ET");
                objects.Add($"<< /Length {text.Length} >>\nstream\n{text}\nendstream");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count} 0 R >>");
                kids.Add($"{objects.Count} 0 R");
            }
            objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            // One byte per character (Latin-1; anything else prints as '?').
            return pdf.ToString().Select(ch => ch < 256 ? (byte)ch : (byte)'?').ToArray();
        }
    }
}
