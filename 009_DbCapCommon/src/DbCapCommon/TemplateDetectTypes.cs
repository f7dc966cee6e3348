/*
 * Keeps a list of template detection types and a Validate flag, and loads and saves them as an
 * INI-style text file. Read clears the list, then parses the file line by line: each type header
 * starts a new type, and the key=value lines after it fill that type. Write emits the same section
 * and key layout that Read parses. Copy builds a separate list, giving each type its own
 * search-string list. FindDetectType looks a type up by name.
 */
namespace DbCapCommon {
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// A profile's template detection configuration (template.ini): a [TemplateDetection]
    /// section with the Validate flag, then one [TemplateDetectType] section per detection type
    /// with its settings as key=value lines (values untrimmed), SearchString once per search
    /// string.
    /// </summary>
    public class TemplateDetectTypes {
        private List<TemplateDetectType> m_templatedetecttypes = new List<TemplateDetectType>();
        private int m_validate;

        public List<TemplateDetectType> TemplateDetecTypes {
            get { return m_templatedetecttypes; }
            set { m_templatedetecttypes = value; }
        }
        public int Validate {
            get { return m_validate; }
            set { m_validate = value; }
        }

        /// <summary>
        /// The type whose TemplateType matches (any case), or null.
        /// </summary>
        public TemplateDetectType FindDetectType(string templatetype) {
            // Both sides are upper-cased with the current culture before comparing; with duplicate
            // names, Find returns the first in list order.
            return m_templatedetecttypes.Find(t => t.TemplateType.ToUpper() == templatetype.ToUpper());
        }

        public TemplateDetectTypes Copy() {
            TemplateDetectTypes objcopy = new TemplateDetectTypes();
            objcopy.Validate = m_validate;
            foreach(TemplateDetectType t in m_templatedetecttypes) {
                TemplateDetectType c = new TemplateDetectType();
                c.TemplateType = t.TemplateType;
                c.DisplayName = t.DisplayName;
                c.Format = t.Format;
                c.Country = t.Country;
                c.CountryFormat = t.CountryFormat;
                c.Locate = t.Locate;
                c.FloatingDistanceConst = t.FloatingDistanceConst;
                c.MinDigits = t.MinDigits;
                c.MaxDigits = t.MaxDigits;
                c.DelimsAllowed = t.DelimsAllowed;
                c.SpacesAllowed = t.SpacesAllowed;
                // A new list, so adding or removing search strings on the copy leaves the
                // original's list unchanged.
                c.SearchStrings = new List<string>(t.SearchStrings);
                objcopy.TemplateDetecTypes.Add(c);
            }
            return objcopy;
        }

        /// <summary>
        /// Replaces the types with those in the file. Lines outside a type section other than
        /// Validate, and unknown keys, are ignored; a number that does not parse is an error.
        /// </summary>
        public bool Read(string filename, ref string strerrmsg) {
            // The list is emptied up front, so a failed read leaves only the types parsed before
            // the error. m_validate is not reset, so a file without a Validate line keeps the
            // previous value.
            m_templatedetecttypes.Clear();
            TemplateDetectType t = null;
            try {
                foreach(string strline in File.ReadAllLines(filename)) {
                    // The header is matched after trimming and ignoring case.
                    // "[TemplateDetection]" is not matched here; it has no '=', so the next check
                    // skips it.
                    if(strline.Trim().ToUpper() == "[TEMPLATEDETECTTYPE]") {
                        t = new TemplateDetectType();
                        m_templatedetecttypes.Add(t);
                        continue;
                    }
                    int pos = strline.IndexOf('=');
                    // Skips lines with no '=' (pos -1) and lines starting with '=' (empty key).
                    if(pos <= 0) {
                        continue;
                    }
                    // The value is not trimmed: "MinDigits = 5" yields " 5", which int.Parse still
                    // accepts, but "SpacesAllowed = 1" yields " 1", which reads as false.
                    string value = strline.Substring(pos + 1);
                    string key = strline.Substring(0, pos).Trim().ToUpper();
                    // Validate is taken wherever it appears, even inside a type section, where it
                    // then matches no case below.
                    if(key == "VALIDATE") {
                        m_validate = int.Parse(value);
                    }
                    // Apart from Validate, key=value lines before the first type header have no
                    // type to go to and are dropped.
                    if(t == null) {
                        continue;
                    }
                    switch(key) {
                        case "TEMPLATETYPE": t.TemplateType = value; break;
                        case "DISPLAYNAME": t.DisplayName = value; break;
                        case "FORMAT": t.Format = value; break;
                        case "COUNTRY": t.Country = value; break;
                        case "COUNTRYFORMAT": t.CountryFormat = value; break;
                        case "LOCATE": t.Locate = int.Parse(value); break;
                        case "FLOATINGDISTANCECONST": t.FloatingDistanceConst = int.Parse(value); break;
                        case "MINDIGITS": t.MinDigits = int.Parse(value); break;
                        case "MAXDIGITS": t.MaxDigits = int.Parse(value); break;
                        case "DELIMSALLOWED": t.DelimsAllowed = value; break;
                        // Only exactly "1" means true; "true" or " 1" give false.
                        case "SPACESALLOWED": t.SpacesAllowed = value == "1"; break;
                        // Each SearchString line appends, so repeated lines accumulate in file
                        // order, duplicates included.
                        case "SEARCHSTRING": t.SearchStrings.Add(value); break;
                    }
                }
            }
            catch(Exception ex) {
                // Covers file errors and numbers that int.Parse rejects or that overflow an int.
                strerrmsg = "Template detection read error in " + filename + ". " + ex.Message;
                return false;
            }
            return true;
        }

        public bool Write(string filename, ref string strerrmsg) {
            try {
                // CreateText truncates or creates the file, so a failure partway through leaves a
                // partial file; the using block closes it either way.
                using(StreamWriter sw = File.CreateText(filename)) {
                    sw.WriteLine("[TemplateDetection]");
                    sw.WriteLine("Validate=" + m_validate);
                    foreach(TemplateDetectType t in m_templatedetecttypes) {
                        sw.WriteLine("[TemplateDetectType]");
                        sw.WriteLine("TemplateType=" + t.TemplateType);
                        sw.WriteLine("DisplayName=" + t.DisplayName);
                        sw.WriteLine("Format=" + t.Format);
                        sw.WriteLine("Country=" + t.Country);
                        sw.WriteLine("CountryFormat=" + t.CountryFormat);
                        sw.WriteLine("Locate=" + t.Locate);
                        sw.WriteLine("FloatingDistanceConst=" + t.FloatingDistanceConst);
                        sw.WriteLine("MinDigits=" + t.MinDigits);
                        sw.WriteLine("MaxDigits=" + t.MaxDigits);
                        sw.WriteLine("DelimsAllowed=" + t.DelimsAllowed);
                        // Written as 1 or 0 to match Read's test for exactly "1".
                        sw.WriteLine("SpacesAllowed=" + (t.SpacesAllowed ? "1" : "0"));
                        foreach(string strsearch in t.SearchStrings) {
                            sw.WriteLine("SearchString=" + strsearch);
                        }
                    }
                }
            }
            catch(Exception ex) {
                strerrmsg = "Template detection write error in " + filename + ". " + ex.Message;
                return false;
            }
            return true;
        }
    }
}
