/*
 * admProfile holds a profile's name, display name, fields, states, and the lists of on-hold and
 * delete reasons. SetData fills it from a flat string array, reading entries in a fixed order. A
 * single cursor is passed by ref to admField.SetData and dbcState.SetData so each nested reader
 * consumes its own entries and leaves the cursor on the next item. The server version decides
 * whether the reason lists are present.
 */
namespace DbCapCommon {
    using System.Collections.Generic;

    public class admProfile {
        private List<admField> m_fields = new List<admField>();
        private List<dbcState> m_dbcstates = new List<dbcState>();
        private string m_name = "";
        private string m_displayname = "";
        private List<string> m_onholdreasons = new List<string>();
        private List<string> m_deletereasons = new List<string>();

        public List<string> OnHoldReasons {
            get { return m_onholdreasons; }
            set { m_onholdreasons = value; }
        }

        public List<string> DeleteReasons {
            get { return m_deletereasons; }
            set { m_deletereasons = value; } 
        }

        public List<dbcState> DbcStates {
            get { return m_dbcstates; }
            set { m_dbcstates = value; }
        }

        public string Name {
            get { return m_name; }
            set { m_name = value; }
        }

        public string DisplayName {
            get { return m_displayname; }
            set { m_displayname = value; }
        }

        public List<admField > Fields {
            get { return m_fields; }
            set { m_fields = value; }
        }

        /// <summary>
        /// The array order is: name, display name, field count, fields, state count, states, and
        /// from version 109 on, an on-hold count with its reasons followed by a delete count with
        /// its reasons. With version 108 and {"P","Profile","0","1","2","a","b"}, the result is no
        /// fields and one state with State 2. A count that does not parse becomes 0, but its entry
        /// is still consumed. Running past the end of the array throws IndexOutOfRangeException.
        /// </summary>
        public void SetData(int serverversion, string[] strdata) {
            int dataidx = 0;
            int tmpint = 0;
            int numdbcstates=0;
            int numfields = 0;
            int numonholdreasons = 0;

            m_name = strdata[dataidx++];
            m_displayname = strdata[dataidx++];
            m_fields.Clear();

            if(int.TryParse(strdata[dataidx++],out tmpint)) {
                numfields = tmpint;
            }
            for(int i = 0; i < numfields; i++) {
                admField objField = new admField();
                objField.SetData(serverversion,strdata, ref dataidx);
                m_fields.Add(objField);
            }

            m_dbcstates.Clear();
            if(int.TryParse(strdata[dataidx++], out tmpint)) {
                numdbcstates = tmpint;
            }
            for(int i = 0; i < numdbcstates; i++) {
                dbcState objState = new dbcState();
                objState.SetData(strdata, ref dataidx);
                m_dbcstates.Add(objState);
            }
            // Below version 109 the reason lists are not cleared, so they keep whatever they held
            // before.
            if(serverversion >= 109) {
                m_onholdreasons.Clear();
                if(int.TryParse(strdata[dataidx++], out tmpint)) {
                    numonholdreasons = tmpint;
                }

                for(int i = 0; i < numonholdreasons; i++) {
                    m_onholdreasons.Add(strdata[dataidx++]);
                }

                int numdeletereasons = 0;
                m_deletereasons.Clear();
                if(int.TryParse(strdata[dataidx++], out tmpint)) {
                    numdeletereasons = tmpint;
                }

                for(int i = 0; i < numdeletereasons; i++) {
                    m_deletereasons.Add(strdata[dataidx++]);
                }
            }
        }
    }
}
