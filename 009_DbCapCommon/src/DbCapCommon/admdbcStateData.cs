/*
 * dbcState holds one state's number, its two display messages, two counts and a visibility flag.
 * SetData reads exactly three consecutive entries (state, then the two messages) and advances the
 * shared cursor past them. The counts and Visible are not touched by SetData.
 */
namespace DbCapCommon {
    public class dbcState {
        private int m_state;
		private string m_tbcdisplaymessage = "";
		private string m_onholddisplaymessage = "";
		private int tcbcount;
		private int onholdcount;
		private bool visible;

		public bool Visible {
			get { return visible; }
			set { visible = value; }
		}
		public int TcbCount {
			get { return tcbcount; }
			set { tcbcount = value; }
		}
		public int OnHoldCount {
			get { return onholdcount; }
			set { onholdcount = value; }
		}
		public int State {
            get { return m_state; }
            set { m_state = value; }
        }
        public string TbcDisplayMessage {
            get { return m_tbcdisplaymessage; }
            set { m_tbcdisplaymessage = value; }
        }
        public string OnHoldDisplayMessage {
            get { return m_onholddisplaymessage; }
            set { m_onholddisplaymessage = value; }
        }
        public void SetData(string[] strdata, ref int dataidx) {
			int tmpint = 0;
            // If the entry does not parse, the previous State value is kept, but the cursor still
            // moves on.
            if(int.TryParse(strdata[dataidx++], out tmpint)) {
                m_state = tmpint;
            }
            m_tbcdisplaymessage = strdata[dataidx++];
            m_onholddisplaymessage = strdata[dataidx++];
        }
    }
}
