using System;
using System.Collections.Generic;
using System.IO;

namespace DbCaptureLib
{
    /// <summary>
    /// One piece of recognised text and its place on the page.
    /// </summary>
    public class OCRText
    {
        public string Value { get; set; } = "";
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// The candidate texts found for one candidate reference, best first.
    /// </summary>
    public class CandidatesGroup : List<OCRText>
    {
        public string Reference { get; set; } = "";
        public int DataLocation { get; set; }
    }

    /// <summary>
    /// A document's candidate groups, one per candidate reference.
    /// </summary>
    public class CandidateGroups : List<CandidatesGroup>
    {
        /// <summary>
        /// The group for a reference name, compared case-insensitively; null when there is none.
        /// </summary>
        public CandidatesGroup FindByRef(string reference)
        {
            return Find(g => string.Equals(g.Reference, reference, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The candidate references a profile's fields may name (their Candidate), read from the
    /// profile folder's candidates.ini: one reference a line; blank lines, ';' comments and
    /// [section] lines are passed over.
    /// </summary>
    public class Candidates : List<string>
    {
        public bool Read(string filename, ref string strerrmsg)
        {
            try
            {
                Clear();
                foreach (string line in File.ReadAllLines(filename, System.Text.Encoding.Default))
                {
                    string reference = line.Trim();
                    if (reference.Length > 0 && !reference.StartsWith(";") && !reference.StartsWith("["))
                    {
                        Add(reference);
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                strerrmsg = exc.Message;
                return false;
            }
        }
    }
}
