/*
 * TagContainer holds a named list of name/value tags and moves it to and from a plain text file.
 * The first line of the file is the container name, and each later line is "name:value". Read
 * replaces the in-memory list with the file's contents, and Write produces that layout again.
 * TagsToString renders another container's tags as newline-joined text.
 */
namespace DbCapCommon {
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class TagContainer {
        private List<admTag> m_tags;
        private string m_name;
        public string Name {
            get { return m_name; }
            set { m_name = value; }
        }
        public List<admTag> Tags {
            get { return m_tags; }
            set { m_tags = value; }
        }


        public TagContainer() {
            m_name = null;
            m_tags = new List<admTag>();
        }
        /// <summary>
        /// Builds a new list holding the same elements, so later adds or removes on the caller's
        /// list do not reach this container. A null list throws.
        /// </summary>
        public TagContainer(string name, List<admTag> objtags) {
            m_name = name;
            m_tags = new List<admTag>();
            foreach(admTag objtag in objtags) {
                m_tags.Add(objtag);
            }
        }
        // Read off of disk by name
        public bool Read(string filename, ref string err) {
            // The list is cleared first, so a failed or rejected read leaves it empty or only
            // partly filled.
            m_tags.Clear();
            try {
                using(StreamReader objsr = File.OpenText(filename)) {
                    m_name = objsr.ReadLine();
                    if(m_name == null || m_name == "") {
                        err = "Incorrect tag file format";
                        return false;
                    }
                    string strline = null;
                    int pos = 0;
                    while((strline = objsr.ReadLine()) != null) {
                        // Splits at the first colon only: "Invoice:12:30" gives name "Invoice" and
                        // value "12:30". Lines with no colon, or with a colon in the first
                        // position, are skipped without error.
                        pos = strline.IndexOf(":");
                        if(pos > 0 && pos < strline.Length) {
                            admTag objtag = new admTag();
                            objtag.Name = strline.Substring(0, pos);
                            objtag.Value = strline.Substring(pos + 1, strline.Length - (pos + 1));
                            m_tags.Add(objtag);
                        }
                    }
                    return true;
                }
            }
            catch(IOException e) {
                err = "tags read error. " + e.Message;
            }
            return false;
        }
        /// <summary>
        /// Works on the argument, not on this instance. The result has no trailing newline, an
        /// empty list yields "", and a null argument yields null.
        /// </summary>
        public string TagsToString(TagContainer objtags) {
            if(objtags == null) {
                return null;
            }
            string tags = "";
            foreach(admTag objtag in objtags.Tags) {
                if(tags != "") {
                    tags += "\n";
                }
                tags = tags + objtag.Name + ":" + objtag.Value;
            }
            return tags;
        }

        public bool Write(string FileName, ref string err) {
            try {
                using(StreamWriter objsw = File.CreateText(FileName)) {

                    objsw.WriteLine(m_name);
                    foreach(admTag objTag in m_tags) {
                        // Tags with null or empty values are not written, so reading the file back
                        // drops them.
                        if(objTag.Value != null && objTag.Value != "") {
                            objsw.WriteLine(objTag.Name + ":" + objTag.Value);
                        }
                    }
                }
            }
            catch (Exception ex) {
                err = "Document tags file create error\n" + ex.Message;
                return false;
            }
            return true;
        }
    }
}
