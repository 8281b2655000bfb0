// Stand-in for DevExpress XtraReports and printing (DevExpress.XtraReports.UI, DevExpress.XtraPrinting): a plain
// report object that holds its bands, data source and options. CreateDocument lists the rows of the data source
// (one line per row, "Field: value" pairs); ExportToPdf/ExportToHtml write those lines as a simple PDF or HTML table.
// Print and ShowPreviewDialog build the document and show nothing: there is no report renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraPrinting
{
    public enum PrintingSystemCommand
    {
        Copy, DocumentMap, EditPageHF, ExportCsv, ExportDocx, ExportFile, ExportGraphic, ExportHtm, ExportMht, ExportPdf,
        ExportRtf, ExportTxt, ExportXls, ExportXlsx, ExportXps, Find, HighlightEditingFields, PageLayoutContinuous,
        PageLayoutFacing, PageMargins, PageOrientation, PageSetup, PaperSize, Parameters, Pointer, Print, PrintDirect,
        PrintSelection, Save, SendCsv, SendDocx, SendFile, SendGraphic, SendMht, SendPdf, SendTxt, SendXls, SendXlsx,
        SendXps, StopPageBuilding, SubmitParameters, Thumbnails, ZoomToEightPages, ZoomToFourPages
    }

    public enum CommandVisibility { None }

    /// <summary>The document side of a report: which preview commands are offered.</summary>
    public class PrintingSystem
    {
        private readonly Dictionary<PrintingSystemCommand, CommandVisibility> visibility = new Dictionary<PrintingSystemCommand, CommandVisibility>();

        public void SetCommandVisibility(PrintingSystemCommand command, CommandVisibility value) => visibility[command] = value;
    }
}

namespace DevExpress.XtraReports.UI
{
    /// <summary>Base of the report controls.</summary>
    public abstract class XRControl
    {
    }

    public class XRLabel : XRControl { }
    public class XRChart : XRControl { }
    public class XRPivotGrid : XRControl { }
    public class XRPictureBox : XRControl { }
    public class XRGauge : XRControl { }
    public class XRSparkline : XRControl { }

    /// <summary>Base of the report bands: holds report controls.</summary>
    public abstract class Band
    {
        public Collection<XRControl> Controls { get; } = new Collection<XRControl>();
    }

    public class DetailBand : Band
    {
    }

    /// <summary>A report: bands, data source and options; its document is the list of the data source's rows.</summary>
    public class XtraReport
    {
        private List<string> lines;

        public Collection<Band> Bands { get; } = new Collection<Band>();
        /// <summary>The rows (a list, or a single object).</summary>
        public object DataSource { get; set; }
        public object DataAdapter { get; set; }
        /// <summary>Whether the preview asks for parameter values (kept).</summary>
        public bool RequestParameters { get; set; } = true;
        public PrintingSystem PrintingSystem { get; } = new PrintingSystem();

        /// <summary>Builds the document from the data source.</summary>
        public void CreateDocument()
        {
            lines = new List<string>();
            IEnumerable rows = DataSource is IEnumerable e && !(DataSource is string) ? e : DataSource != null ? new[] { DataSource } : new object[0];
            foreach (object row in rows)
                lines.Add(row == null ? string.Empty : string.Join("   ", Fields(row).Select(f => f.Key + ": " + f.Value)));
        }

        public void ExportToPdf(string path)
        {
            using (var stream = File.Create(path)) ExportToPdf(stream);
        }

        /// <summary>Writes the document as a PDF (Helvetica text, 60 lines a page).</summary>
        public void ExportToPdf(Stream stream)
        {
            if (lines == null) CreateDocument();
            var encoding = Encoding.GetEncoding(1252);
            var pages = new List<List<string>>();
            for (int i = 0; i < Math.Max(1, lines.Count); i += 60) pages.Add(lines.Skip(i).Take(60).ToList());
            var objects = new List<byte[]>();
            int fontId = 3, firstPageId = 4;
            objects.Add(encoding.GetBytes("<< /Type /Catalog /Pages 2 0 R >>"));
            objects.Add(encoding.GetBytes("<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (firstPageId + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>"));
            objects.Add(encoding.GetBytes("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"));
            for (int i = 0; i < pages.Count; i++)
            {
                int contentId = firstPageId + 2 * i + 1;
                objects.Add(encoding.GetBytes("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 " + fontId + " 0 R >> >> /Contents " + contentId + " 0 R >>"));
                var text = new StringBuilder("BT /F1 9 Tf 12 TL 36 806 Td\n");
                foreach (string line in pages[i])
                    text.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
                text.Append("ET");
                byte[] content = encoding.GetBytes(text.ToString());
                objects.Add(encoding.GetBytes("<< /Length " + content.Length + " >>\nstream\n").Concat(content).Concat(encoding.GetBytes("\nendstream")).ToArray());
            }
            var offsets = new List<long>();
            long position = 0;
            void Write(byte[] bytes) { stream.Write(bytes, 0, bytes.Length); position += bytes.Length; }
            Write(encoding.GetBytes("%PDF-1.4\n"));
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(position);
                Write(encoding.GetBytes((i + 1) + " 0 obj\n"));
                Write(objects[i]);
                Write(encoding.GetBytes("\nendobj\n"));
            }
            long xref = position;
            var tail = new StringBuilder("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long offset in offsets) tail.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            tail.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            Write(encoding.GetBytes(tail.ToString()));
            stream.Flush();
        }

        /// <summary>Writes the document as an HTML table (one row per data row).</summary>
        public void ExportToHtml(string path)
        {
            IEnumerable rows = DataSource is IEnumerable e && !(DataSource is string) ? e : DataSource != null ? new[] { DataSource } : new object[0];
            var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"></head><body><table border=\"1\">");
            bool header = false;
            foreach (object row in rows)
            {
                if (row == null) continue;
                var fields = Fields(row).ToList();
                if (!header)
                {
                    html.Append("<tr>").Append(string.Concat(fields.Select(f => "<th>" + WebUtility.HtmlEncode(f.Key) + "</th>"))).Append("</tr>");
                    header = true;
                }
                html.Append("<tr>").Append(string.Concat(fields.Select(f => "<td>" + WebUtility.HtmlEncode(f.Value) + "</td>"))).Append("</tr>");
            }
            html.Append("</table></body></html>");
            File.WriteAllText(path, html.ToString(), Encoding.UTF8);
        }

        /// <summary>Builds the document; the stand-in has no printer output.</summary>
        public void Print(string printerName)
        {
            if (lines == null) CreateDocument();
        }

        private static IEnumerable<KeyValuePair<string, string>> Fields(object row)
        {
            if (row is string || row.GetType().IsPrimitive || row is decimal || row is DateTime)
            {
                yield return new KeyValuePair<string, string>("Valor", Convert.ToString(row, CultureInfo.CurrentCulture));
                yield break;
            }
            foreach (var p in row.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
            {
                object value;
                try { value = p.GetValue(row); }
                catch (TargetInvocationException) { continue; }
                if (value is IEnumerable && !(value is string)) continue;
                yield return new KeyValuePair<string, string>(p.Name, Convert.ToString(value, CultureInfo.CurrentCulture));
            }
        }
    }

    public static class XtraReportPreviewExtensions
    {
        /// <summary>Builds the report's document; the stand-in shows no preview window.</summary>
        public static void ShowPreviewDialog(this XtraReport report)
        {
            report?.CreateDocument();
        }
    }
}
