/*
 * Holds issue records as DataContract types. An IssueRegistry carries project fields and a list of
 * Issue entries, and each Issue lists Drawing entries. RecordIssue builds an Issue from page
 * views, stamping the current time and reading an identifier, title and revision from each view,
 * then returns it without adding it to Issues. GetIssueTable reads Issues to build a DataTable
 * that has columns but no rows. StringWrapper wraps one string for serialization and flattens a
 * collection of wrappers back into an array.
 */
using Rhino.Display;
using System;
using System.Collections.Generic;
using System.Data;
using TELSAZO.Pack.Extensions;
using System.Runtime.Serialization;

namespace TELSAZO.Pack.Data
{

    [DataContract]
    public class StringWrapper
    {
        /// <summary>
        /// The attribute sits on the private field and Key has none, so the serializer writes and
        /// reads the field directly.
        /// </summary>
        [DataMember]
        private string key;

        public StringWrapper(string s)
        {
            key = s;
        }

        public string Key { get => key; set => key = value; }

        /// <summary>
        /// Keys are copied in enumeration order. A null collection, or a null element, throws
        /// NullReferenceException in the loop.
        /// </summary>
        public static string[] CollectionToStringArray(IEnumerable<StringWrapper> collection)
        {
            List<string> strings = new List<string>();
            foreach (StringWrapper c in collection)
            {
                strings.Add(c.key);
            }
            return strings.ToArray();
        }
    }

    [DataContract]
    class IssueRegistry
    {
        /// <summary>
        /// DataContractSerializer does not run property initializers when it deserializes, so after
        /// a load this list can be null if the data had no entry.
        /// </summary>
        [DataMember]
        public List<Issue> Issues { get; set; } = new List<Issue>();
        [DataMember]
        public string ProjectItentifier { get; set; }
        [DataMember]
        public string ProjectName { get; set; }
        [DataMember]
        public string ProjectAddress { get; set; }

        public Issue RecordIssue(string title, string issued_to, string comments, string signed, RhinoPageView[] rpvs)
        {
            // A null or empty view array returns null rather than an issue with no drawings, so
            // callers must test the result.
            if (rpvs == null)
            {
                return null;
            }
            else
            {
                if (rpvs.Length == 0)
                {
                    return null;
                }
            }

            // Date is local time from DateTime.Now, and GetIssueTable later groups issues by its
            // culture-dependent short date string.
            Issue i = new Issue()
            {
                Date = DateTime.Now,
                Title = title,
                IssuedTo = issued_to,
                Comments = comments,
                Signed = signed
            };

            // One Drawing is added per view, in array order, with the page name as its Identifier.
            foreach (RhinoPageView rpv in rpvs)
            {
                Drawing d = new Drawing()
                {
                    Identifier = rpv.PageName,
                    Title = rpv.GetDrawingTitle(),
                    Revision = rpv.GetInferredLayoutRevision()
                };

                i.Drawings.Add(d);
            }

            return i;
        }

        public DataTable GetIssueTable()
        {
            DataTable issueTable = new DataTable();


            issueTable.Columns.Add("Code", typeof(string));
            issueTable.Columns.Add("Name", typeof(string));

            // The SortedSet drops duplicate identifiers and orders them with the default string
            // comparer.
            SortedSet<string> drawingIdentifiers = new SortedSet<string>();

            foreach (Issue issue in Issues)
            {
                foreach (Drawing d in issue.Drawings)
                {
                    drawingIdentifiers.Add(d.Identifier);
                }
            }


            foreach (string drawingIdentifier in drawingIdentifiers)
            {
                foreach (Issue i in Issues)
                {
                    // DataTable throws DuplicateNameException on a repeated column name, so this
                    // check is required; two issues on the same day share one date column, added
                    // untyped and so stored as string.
                    if (!issueTable.Columns.Contains(i.Date.ToShortDateString()))
                        issueTable.Columns.Add(i.Date.ToShortDateString());
                }
            }

            // This loop also runs when no issue has drawings, so every distinct issue date gets a
            // column even when the identifier loop above never executes.
            foreach (Issue i in Issues)
            {
                if (!issueTable.Columns.Contains(i.Date.ToShortDateString()))
                    issueTable.Columns.Add(i.Date.ToShortDateString());
            }
            return issueTable;
        }


        [DataContract]
        public class Issue
        {
            [DataMember]
            public string Title { get; set; }

            [DataMember]
            public DateTime Date { get; set; }

            [DataMember]
            public string IssuedTo { get; set; }

            [DataMember]
            public string Comments { get; set; }

            [DataMember]
            public string Signed { get; set; }

            /// <summary>
            /// Starts as an empty list for new issues; RecordIssue appends to it directly.
            /// </summary>
            [DataMember]
            public List<Drawing> Drawings { get; set; } = new List<Drawing>();

        }

        [DataContract]
        public class Drawing
        {
            [DataMember]
            public string Identifier { get; set; }
            [DataMember]
            public string Title { get; set; }
            [DataMember]
            public string Revision { get; set; }

        }
    }
}
