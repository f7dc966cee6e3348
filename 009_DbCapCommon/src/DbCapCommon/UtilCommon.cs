/*
 * Models a document as a list of named string tags, with an integer status and message on both the
 * document and each tag. FindTag searches the Tags list by name, ignoring case, and returns the
 * first match or null.
 */
using System;

namespace DbCapCommon
{
    public class admDocument {

        public System.Collections.Generic.List<admTag> Tags
        {
            get { return m_tags; }
            set { m_tags = value; }
        }

        private int m_status;

        public int Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        public string StatusMessage
        {
            get { return m_statusmessage; }
            set { m_statusmessage = value; }
        }

        private string m_statusmessage = "";

        private System.Collections.Generic.List<admTag> m_tags = new System.Collections.Generic.List<admTag>();

        public admTag FindTag(string name)
        {
            // Both sides are upper-cased before comparing. FindAll checks every tag, so a tag
            // whose Name is null throws, and so does a null name once the list is non-empty.
            System.Collections.Generic.List<admTag> finds = this.m_tags.FindAll(tagtest => tagtest.Name.ToUpper() == name.ToUpper());
            if (finds.Count == 0)
            { return null; }

            // When names differ only by case, such as "Id" and "ID", the earliest tag in the list
            // wins.
            return finds[0];
        }

    }

    public class admTag
    {

        private int m_status;
        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        public string StatusMessage
        {
            get { return m_statusmessage; }
            set { m_statusmessage = value; }
        }

        private string m_statusmessage = "";

        /// <summary>
        /// Name starts as an empty string rather than null, so FindTag can upper-case it safely on
        /// a default tag.
        /// </summary>
        public admTag()
        {
            m_status = 0;
            m_value = "";
            m_name = "";
        }

        private string m_value;
        private string m_name;
    }
}
