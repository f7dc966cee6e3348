/*
 * Builds a document page list from page data read out of the capture engine held by a
 * ClientInteractive object, reusing the DListBase page model. The constructor stores the engine
 * owner only when COM is available and then fills Pages once; otherwise the list stays empty.
 */
namespace DbCaptureLib
{
    public class DocumentPageList : V1DocumentList.DListBase
    {
        private ClientInteractive m_dbcapture = null;

        public DocumentPageList(ClientInteractive dbcapture)
        {
            string strerrmsg = "";

            if (!dbcapture.COMAvailable(ref strerrmsg))
            {
                return;
            }

            m_dbcapture = dbcapture;

            RefreshPagesFromCOM_DLLMethod(ref strerrmsg);

        }

        void RefreshPagesFromCOM_DLLMethod(ref string strerrmsg)
        {
            if (!m_dbcapture.COMAvailable(ref strerrmsg))
            {
                return;
            }

            // Pages is cleared and refilled from engine pages numbered from 1. A page whose data
            // call returns false is skipped, so Pages can hold fewer entries than the engine's
            // page count.
            Pages.Clear();
            int npagecnt = EngineIf.COMGetNumPages(m_dbcapture.COMEngine);
            int page = 0;
            for (page = 1; page <= npagecnt; page++)
            {
                string frontname = "";
                int frontpos = 0;
                int frontrotation = 0;
                string backname = "";
                int backpos = 0;
                int backrotation = 0;

                bool bretval = EngineIf.COMGetPageData(m_dbcapture.COMEngine, page, ref frontname, ref frontpos, ref frontrotation, ref backname, ref backpos, ref backrotation);


                if (bretval == true)
                {
                    V1DocumentList.Page pageobj = new V1DocumentList.Page();
                    pageobj.FrontName = frontname;
                    pageobj.FrontPosition = frontpos;
                    pageobj.FrontRotation = frontrotation;
                    if (backname == "")
                    {
                        // An empty back name becomes null because DListBase counts, finds and
                        // writes a back side only when BackName is non-null.
                        backname = null;
                    }
                    pageobj.BackName = backname;
                    pageobj.BackPosition = backpos;
                    pageobj.BackRotation = backrotation;

                    Pages.Add(pageobj);
                }
            }

        }




    }
}
