/*
 * Wraps a client session and passes the extract-type request straight through to it.
 */
namespace DbCapCommon {
    public class wcfTemplateProxy {

        private IWCFClient m_session;


        public wcfTemplateProxy(IWCFClient session) {
            m_session = session;
        }


        public int ExtractType() {
            return m_session.wcfGetTemplateExtractType();
        }

    }
}
