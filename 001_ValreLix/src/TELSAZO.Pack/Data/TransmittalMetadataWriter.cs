/*
 * Turns page views into transmittal rows and writes them to a CSV file. BuildRow reads values from
 * one layout into an ExportedRow and replaces each null with an empty string. Write emits the
 * header line, then one line per row; most columns are left empty, and the phase code and revision
 * date come from the arguments, so every row gets the same values. Every line goes through
 * ToCsvLine for quoting, and the whole file is written in one call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TELSAZO.Pack.Extensions;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;

namespace TELSAZO.Pack.Data
{
    /// <summary>
    /// Writes the transmittal CSV into a Pack export folder. The CSV is UTF-8
    /// with a Byte Order Mark so Excel opens it without encoding prompts.
    /// </summary>
    internal static class TransmittalMetadataWriter
    {
        // Column order of the written CSV.
        private static readonly string[] Headers = new[]
        {
            "Document No",
            "Revision",
            "Title",
            "Type",
            "Status",
            "Discipline",
            "Phase",
            "For Handover",
            "Project Area",
            "File",
            "Print Size",
            "Revision Date",
            "Milestone Date",
            "Planned Submission Date",
            "Created By",
            "Additional Notes"
        };

        internal static void Write(
            string outputPath,
            IEnumerable<ExportedRow> rows,
            DateTime issueDate,
            ArchivableDictionary documentSettings)
        {
            // A null or empty path makes the call return without writing a file or raising an
            // error.
            if (string.IsNullOrEmpty(outputPath)) return;

            // Null settings, or a null phase code, both give an empty Phase column, and that one
            // value is used in every row.
            string projectPhaseCode = documentSettings?.GetProjectPhaseCode() ?? string.Empty;
            // Only the date part of issueDate is written, as a four-digit year, two-digit month
            // and two-digit day joined by hyphens; the time of day is dropped.
            string revisionDate = issueDate.ToString("yyyy-MM-dd");

            var sb = new StringBuilder();
            // AppendLine ends each line with Environment.NewLine. A null rows argument throws in
            // the loop below, after the header has been built but before anything is written.
            sb.AppendLine(ToCsvLine(Headers));

            foreach (ExportedRow r in rows)
            {
                // This array has sixteen entries in the same order as Headers; adding, removing or
                // moving a column means changing both, or the data will sit under the wrong
                // headings.
                sb.AppendLine(ToCsvLine(new[]
                {
                    r.DocumentNumber,
                    r.Revision,
                    r.Title,
                    string.Empty,           // Type
                    string.Empty,           // Status
                    r.Discipline,           // Layout category
                    projectPhaseCode,       // Project-wide
                    string.Empty,           // For Handover
                    string.Empty,           // Project Area
                    r.FileName,
                    r.PrintSize,
                    revisionDate,
                    string.Empty,           // Milestone Date
                    string.Empty,           // Planned Submission Date
                    string.Empty,           // Created By
                    string.Empty            // Additional Notes
                }));
            }

            // WriteAllText creates the file or replaces an existing one in a single call, so a
            // failure earlier in this method leaves any previous file untouched.
            File.WriteAllText(outputPath, sb.ToString(), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
        }

        internal static ExportedRow BuildRow(RhinoPageView layout, string uniqueFileNameWithExtension)
        {
            // Each null returned by the layout readers becomes an empty string, so the row never
            // holds null unless its properties are set directly.
            return new ExportedRow()
            {
                DocumentNumber = layout.GetDrawingIdentifier() ?? string.Empty,
                Revision = layout.GetInferredLayoutRevision() ?? string.Empty,
                Title = layout.GetDrawingTitle() ?? string.Empty,
                Discipline = layout.GetLayoutCategory() ?? string.Empty,
                PrintSize = layout.GetPaperNameSimple() ?? string.Empty,
                FileName = uniqueFileNameWithExtension ?? string.Empty
            };
        }

        // RFC 4180: quote a field whenever it contains a comma, double-quote,
        // CR, or LF; double-up any embedded double-quotes inside the quoted form.
        private static string ToCsvLine(string[] fields)
        {
            // For example, the field He said "hi", ok becomes "He said ""hi"", ok" with its outer
            // quotes, while A1 is written unchanged. A null field is written as an empty field.
            var escaped = new string[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                string f = fields[i] ?? string.Empty;
                bool needsQuoting = f.Contains(",") || f.Contains("\"") || f.Contains("\n") || f.Contains("\r");
                escaped[i] = needsQuoting ? "\"" + f.Replace("\"", "\"\"") + "\"" : f;
            }
            // Fields are joined with bare commas and no trailing separator, so an array of n
            // fields yields n minus one commas.
            return string.Join(",", escaped);
        }
    }

    /// <summary>
    /// A plain carrier for the values of one CSV row. Its properties can be null when it is built
    /// by hand, and ToCsvLine writes a null as an empty field.
    /// </summary>
    internal class ExportedRow
    {
        internal string DocumentNumber { get; set; }
        internal string Revision { get; set; }
        internal string Title { get; set; }
        internal string Discipline { get; set; }
        internal string PrintSize { get; set; }
        internal string FileName { get; set; }
    }
}
