/*
 * Holds one row of a revision register, serialised to JSON, plus per-field flags for when several
 * layouts' registers are shown as one. CalculateEqualitySet builds merged rows from those
 * registers. Their Inferred properties read VARIES, or a null date, for any field that differs.
 * Setting an Inferred property stores the value and marks that field equal again. Equals and
 * GetHashCode use only the six stored fields and ignore every flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace TELSAZO.Pack.Data
{
    /// <summary>
    /// One row of a layout's drawing revision register (stored as JSON). The members marked
    /// JsonIgnore serve the register grid when several layouts are edited at once.
    /// </summary>
    public class DrawingRevisionRow
    {
        public string Revision { get; set; }
        public DateTime Date { get; set; }
        public string Drawn { get; set; }
        public string Checked { get; set; }
        public string Approved { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// RowsAreEqual is recomputed only in CalculateEqualitySet. The Inferred setters leave it
        /// as it was.
        /// </summary>
        [JsonIgnore] public bool RowsAreEqual { get; set; } = true;
        [JsonIgnore] public bool RevisionAreEqual { get; set; } = true;
        [JsonIgnore] public bool DateAreEqual { get; set; } = true;
        [JsonIgnore] public bool DrawnAreEqual { get; set; } = true;
        [JsonIgnore] public bool CheckedAreEqual { get; set; } = true;
        [JsonIgnore] public bool ApprovedAreEqual { get; set; } = true;
        [JsonIgnore] public bool CommentAreEqual { get; set; } = true;

        [JsonIgnore]
        public string InferredRevision
        {
            get => RevisionAreEqual ? Revision : SettingDefaults.VARIES;
            set { Revision = value; RevisionAreEqual = true; }
        }

        [JsonIgnore]
        public DateTime? InferredDate
        {
            // Date is not nullable, so a differing date reads as null instead of the VARIES text.
            get => DateAreEqual ? Date : null;
            // Assigning null keeps the current Date but still marks the field as equal.
            set { Date = value ?? Date; DateAreEqual = true; }
        }

        [JsonIgnore]
        public string InferredDrawn
        {
            get => DrawnAreEqual ? Drawn : SettingDefaults.VARIES;
            set { Drawn = value; DrawnAreEqual = true; }
        }

        [JsonIgnore]
        public string InferredChecked
        {
            get => CheckedAreEqual ? Checked : SettingDefaults.VARIES;
            set { Checked = value; CheckedAreEqual = true; }
        }

        [JsonIgnore]
        public string InferredApproved
        {
            get => ApprovedAreEqual ? Approved : SettingDefaults.VARIES;
            set { Approved = value; ApprovedAreEqual = true; }
        }

        [JsonIgnore]
        public string InferredComment
        {
            get => CommentAreEqual ? Comment : SettingDefaults.VARIES;
            set { Comment = value; CommentAreEqual = true; }
        }

        public void ResetPropertyEquality()
        {
            // The chained assignment sets all seven flags back to true.
            RowsAreEqual = RevisionAreEqual = DateAreEqual = DrawnAreEqual = CheckedAreEqual = ApprovedAreEqual = CommentAreEqual = true;
        }

        /// <summary>
        /// Merges the registers of several layouts row by row: row i of the result holds the values
        /// all layouts share at row i and flags each field that differs (or is missing somewhere).
        /// </summary>
        public static IEnumerable<DrawingRevisionRow> CalculateEqualitySet(DrawingRevisionRow[][] registries)
        {
            // The result has as many rows as the longest register, and an empty array gives no
            // rows. Each register must be non-null.
            int count = registries.Length == 0 ? 0 : registries.Max(r => r.Length);

            for (int i = 0; i < count; i++)
            {
                // A shorter register gives null at every index past its end.
                DrawingRevisionRow[] rows = registries.Select(r => i < r.Length ? r[i] : null).ToArray();
                // The first non-null row supplies the shown values. One always exists, because i
                // stays below the longest register's length.
                DrawingRevisionRow first = rows.First(r => r != null);
                // If any layout lacks row i, every field is flagged as differing. For example,
                // registers of 2 and 3 rows give a third merged row with all flags false.
                bool all = rows.All(r => r != null);

                var row = new DrawingRevisionRow
                {
                    Revision = first.Revision,
                    Date = first.Date,
                    Drawn = first.Drawn,
                    Checked = first.Checked,
                    Approved = first.Approved,
                    Comment = first.Comment,
                    RevisionAreEqual = all && rows.All(r => r.Revision == first.Revision),
                    DateAreEqual = all && rows.All(r => r.Date == first.Date),
                    DrawnAreEqual = all && rows.All(r => r.Drawn == first.Drawn),
                    CheckedAreEqual = all && rows.All(r => r.Checked == first.Checked),
                    ApprovedAreEqual = all && rows.All(r => r.Approved == first.Approved),
                    CommentAreEqual = all && rows.All(r => r.Comment == first.Comment)
                };
                // The row counts as equal only when all six field flags are true.
                row.RowsAreEqual = row.RevisionAreEqual && row.DateAreEqual && row.DrawnAreEqual
                    && row.CheckedAreEqual && row.ApprovedAreEqual && row.CommentAreEqual;

                yield return row;
            }
        }

        public override bool Equals(object obj)
        {
            // Rows whose flags differ can still be equal. GetHashCode combines the same six
            // fields, so equal rows hash alike.
            return obj is DrawingRevisionRow other && Revision == other.Revision && Date == other.Date && Drawn == other.Drawn
                && Checked == other.Checked && Approved == other.Approved && Comment == other.Comment;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Revision, Date, Drawn, Checked, Approved, Comment);
        }
    }
}
