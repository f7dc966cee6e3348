using System;
using System.Collections.Generic;
using System.IO;

namespace DbCapExport
{
    /// <summary>
    /// An object which holds the information contained in a set of document tags
    /// </summary>
    public class TagContainer
    {
        private List<Tag> m_tags;
        private string m_name;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public List<Tag> Tags 
        {
            get { return m_tags; }
            set { m_tags = value; }
        }

        /// <summary>
        /// Construct a tag container with no data
        /// </summary>
        public TagContainer()
        {
            m_name = null;
            m_tags = new List<Tag>();
        }

        /// <summary>
        /// Construct a tag container and initialize it with some tags
        /// </summary>
        /// <param name="name">The name of the tag container</param>
        /// <param name="objtags">The tags to copy into the container</param>
        public TagContainer(string name, List<Tag> objtags)
        {
            m_name = name;
            m_tags = new List<Tag>();

            foreach (Tag taginfo in objtags)
            {
                m_tags.Add(taginfo);
            }
        }

        /// <summary>
        /// Read a document tag file
        /// </summary>
        /// <param name="filename">The file to read</param>
        /// <param name="err">any errors are returned here</param>
        /// <returns>true if the read was successful</returns>
        public bool Read(string filename, ref string err)
        {
            // Existing tags are dropped before reading, so a failed read leaves the container
            // empty rather than holding the old tags.
            m_tags.Clear();

            try
            {
                // open the file
                using (StreamReader sr = File.OpenText(filename))
                {
                    // read the first line which holds the tag container name
                    m_name = sr.ReadLine();
                    // The first line is the container name and must not be empty; a missing name
                    // rejects the whole file.
                    if (m_name == null || m_name == "")
                    {
                        err = "Incorrect tag file format";
                        return false;
                    }

                    // read the tags
                    string tag = null;
                    while ((tag = sr.ReadLine()) != null)
                    {
                        // tag syntax should be
                        // tagname:tagvalue
                        int index = tag.IndexOf(":");
                        // Lines without a colon, or starting with one (no name), are skipped
                        // silently. Only the first colon splits, so "a:b:c" gives name "a" and
                        // value "b:c"; "a:" gives an empty value.
                        if (index > 0 && index < tag.Length)
                        {
                            Tag taginfo = new Tag();
                            taginfo.Name = tag.Substring(0, index);
                            taginfo.Value = tag.Substring(index + 1, tag.Length - (index + 1));

                            // add tag to the list
                            m_tags.Add(taginfo);
                        }
                    }
                    return true;
                }
            }
            catch (IOException e)
            {
                err = "tags read error. " + e.Message;
            }
            return false;
        }

        /// <summary>
        /// Write a tag container to a document
        /// </summary>
        public bool Write(string FileName, ref string err)
        {
            try
            {
                using (StreamWriter sw = File.CreateText(FileName))
                {
                    // write the container name to the file
                    sw.WriteLine(this.m_name);

                    // add each tag
                    foreach (Tag tag in this.m_tags)
                    {
                        // Tags with a null or empty value are not written, so a write then read
                        // drops them and "a:" lines never reappear.
                        if (tag.Value != null && tag.Value != "")
                        {
                            sw.WriteLine(tag.Name + ":" + tag.Value);
                        }
                    }
                }
                return true;
            }
            catch (System.Exception e)
            {
                err = "Document tags file create error\n" + e.Message;
                return false;
            }
        }
    }
}
