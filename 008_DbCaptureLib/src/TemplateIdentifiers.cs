/*
 * Stores a list of TemplateIdentifier records and saves or loads it as a comma-separated text
 * file: a quoted version stamp line, then one line per record. Because lines are split on commas,
 * EncodeToFile escapes the detection string on write and DecodeFromFile restores it on read; the
 * reference is written as it is. Read checks each line strictly and stops at the first bad one,
 * putting a message in strerrmsg. The file also declares a static lock object and a named mutex
 * shared across the program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using DbCapCommon;

namespace DbCaptureLib
{

    public static class DbLIThreadLocking
    {
        public static object Lock = new object();
        /// <summary>
        /// The Global\ prefix makes this named mutex visible across all sessions on the machine,
        /// and false means the creating thread does not own it at the start.
        /// </summary>
        public static System.Threading.Mutex DbCapMutex = new System.Threading.Mutex(false, "Global\\DbCapCommsDbase");
    }


    public class TemplateIdentifiers
    {
        List<TemplateIdentifier> m_references = new List<TemplateIdentifier>();

        public List<TemplateIdentifier> References
        {
            get { return m_references; }
            set { m_references = value; }
        }

        public bool Write(string filename, ref string strerrmsg)
        {

            StreamWriter swr = null;
            try
            {
                // false overwrites any existing file. Encoding.Default is used on both write and
                // read, so text round-trips in the same encoding.
                swr = new StreamWriter(filename, false, Encoding.Default);

                swr.WriteLine(string.Format("\"{0}\"", "ver0.946"));

                for (int c = 0; c < m_references.Count; c++)
                {
                    // Line layout: quoted encoded detection string, left, top, width, height,
                    // quoted reference. The reference is not encoded, so it must contain no comma
                    // for Read to split the line into its six fields.
                    swr.WriteLine("\"" + EncodeToFile(m_references[c].DetectionString) + "\"" + "," + m_references[c].Left + "," + m_references[c].Top + "," + m_references[c].Width + "," + m_references[c].Height + "," + "\"" + m_references[c].Reference + "\"");

                }

                return true;
            }
            catch (Exception ex)
            {
                strerrmsg = ex.Message;
                return false;
            }
            finally
            {
                if (swr != null)
                {
                    swr.Close();
                }

            }
        }

        public bool Read(string filename, ref string strerrmsg)
        {
            int nval = 0;
            string line;
            double fileversion = 0;

            StreamReader sr = null;

            // The list is cleared before any check, so a failed read leaves it empty or holding
            // only the lines read before the bad one.
            m_references.Clear();
            if (!File.Exists(filename))
            {
                strerrmsg = "Template references file does not exist";
                return false;
            }

            try
            {
                sr = new StreamReader(filename, Encoding.Default);
                line = Common.ReadLine(sr);

                if (!Globals.TryGetFileStampVer(line, out fileversion))
                {
                    strerrmsg = "Illegal version stamp.";
                    return false;
                }

                // Every remaining line must be a record; a blank line splits into one token and
                // fails the count check.
                while ((line = sr.ReadLine()) != null)
                {

                    TemplateIdentifier templref = new TemplateIdentifier();

                    string[] tokens = line.Split(',');

                    if (tokens.Length != 6)
                    {
                        strerrmsg = "Illegal file format.";
                        return false;
                    }

                    // At least the two enclosing quotes must be present; an empty detection string
                    // is written as two quote characters and still passes.
                    if (tokens[0].Length < 2)
                    {
                        strerrmsg = "Illegal file format.";
                        return false;
                    }

                    string val = tokens[0];
                    if (val[0] != '"' || val[val.Length - 1] != '"')
                    {
                        strerrmsg = "Illegal file format.";
                        return false;
                    }
                    // Trim removes all leading and trailing quotes. Encoded text holds no raw
                    // quotes, because EncodeToFile writes them as \Q.
                    val = val.Trim(new char[] { '"' });
                    templref.DetectionString = DecodeFromFile(val);
                    // int.TryParse uses the current culture and rejects empty or non-numeric
                    // fields.
                    if (!int.TryParse(tokens[1], out nval))
                    {
                        strerrmsg = "Illegal file format.";
                        return false;
                    }
                    templref.Left = nval;
                    if (!int.TryParse(tokens[2], out nval))
                    {
                        strerrmsg = "Illegal file format.";
                        return false;
                    }
                    templref.Top = nval;
                    if (!int.TryParse(tokens[3], out nval))
                    {
                        strerrmsg = "Illegal file format.";
                        return false;
                    }
                    templref.Width = nval;
                    if (!int.TryParse(tokens[4], out nval))
                    {
                        strerrmsg = "Illegal file format.";
                        return false;
                    }
                    templref.Height = nval;

                    val = tokens[5];
                    // An empty sixth field makes val[0] throw; the catch below turns that into the
                    // exception message.
                    if (val[0] != '"' || val[val.Length - 1] != '"')
                    {
                        strerrmsg = "Illegal file format.";
                        return false;
                    }
                    val = val.Trim(new char[] { '"' });
                    templref.Reference = val;

                    m_references.Add(templref);



                }

                return true;

            }
            catch (Exception ex)
            {
                strerrmsg = ex.Message;
                return false;
            }
            finally
            {
                if (sr != null)
                {

                    sr.Close();
                }

            }
        }

        /// <summary>
        /// Escapes with a backslash: a quote becomes \Q, a comma becomes \C and a backslash is
        /// doubled. For example, a,"b\ becomes a\C\Qb\\.
        /// </summary>
        private string EncodeToFile(string strin)
        {
            string strout = "";
            int nlen = strin.Length;
            for (int n = 0; n < nlen; n++)
            {
                char c = strin[n];
                if (c == '\"')
                {
                    strout = strout + "\\Q";
                }
                else if (c == ',')
                {
                    strout = strout + "\\C";
                }
                else if (c == '\\')
                {
                    strout = strout + "\\\\";
                }
                else
                {
                    strout = strout + c;
                }
            }
            return strout;
        }
        /// <summary>
        /// Reverses EncodeToFile by scanning two-character pairs: \\, \Q and \C map back to
        /// backslash, quote and comma. Any other backslash pair is kept as both characters, and a
        /// lone backslash at the end is kept as it is.
        /// </summary>
        private string DecodeFromFile(string strin)
        {
            string strout = "";
            int nlen = strin.Length;
            int n = 0;
            while (n < nlen)
            {
                if (strin[n] == '\\')
                {
                    if (n < nlen - 1)
                    {
                        if (strin[n + 1] == '\\')
                        {
                            strout = strout + '\\';
                        }
                        else if (strin[n + 1] == 'Q')
                        {
                            strout = strout + '\"';
                        }
                        else if (strin[n + 1] == 'C')
                        {
                            strout = strout + ',';
                        }
                        else
                        {
                            strout = strout + strin[n] + strin[n + 1];
                        }
                        n += 2;
                    }
                    else
                    {
                        strout = strout + strin[n];
                        n += 1;
                    }
                }
                else
                {
                    strout = strout + strin[n];
                    n += 1;
                }

            }
            return strout;
        }

        public TemplateIdentifier FindByReference(string strref)
        {

            for (int n = 0; n < m_references.Count; n++)
            {
                // The comparison is case-insensitive through ToUpper, and the first match in list
                // order wins; null means no match.
                if (strref.ToUpper() == m_references[n].Reference.ToUpper())
                {
                    return m_references[n];
                }

            }


            return null;

        }
    }
}
