/*
 * Models a document as an ordered list of pages, each with a front side and an optional back side,
 * stored as text: a header line, then one "front",rotation,"back",rotation line per page. Pages
 * come from a file, from string arrays or from BuildDefaultDocumentList. Loaders number sides in
 * one running sequence, front before back, and the lookups rely on that numbering and on a null
 * BackName meaning no back side. Write saves the header and pages without positions, which the
 * next load recomputes. Copy and EqualPages duplicate and compare page lists field by field.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace V1DocumentList
{
    public class DListBase
    {

        #region Private Fields
        /// <summary>
        /// Folder is derived from the file name by the file loader, or given directly to the array
        /// loaders.
        /// </summary>
        private string m_folder = "";
        private string m_header = "";
        /// <summary>
        /// Created empty by the constructor; the List&lt;string[]&gt; loader replaces it with a new
        /// list instead of clearing it.
        /// </summary>
        private List<Page> m_pages = null;
        private string m_filename = null;
        #endregion Private Fields

        #region Constructors
        public DListBase()
        {
            m_pages = new List<Page>();
        }
        #endregion

        #region Public Properties

        public string Header
        {
            get { return m_header; }
            set { m_header = value; }
        }

        public string Folder
        {
            get { return m_folder; }
            set { m_folder = value; }
        }

        public List<Page> Pages
        {
            get { return m_pages; }
            set { m_pages = value; }
        }

        public string Filename
        {
            get { return m_filename; }
            set { m_filename = value; }
        }
        #endregion

        /// <summary>
        /// Splits on every comma with no quote handling, so a name containing a comma yields more
        /// than four fields and is rejected.
        /// </summary>
        public static bool ParseDLPageData(string strin, out string frontname, out int frontrotation, out string backname, out int backrotation)
        {

            string[] arrpage = strin.Split(',');
            frontname = "";
            frontrotation = 0;
            backname = "";
            backrotation = 0;

            return ParseDLPageData(arrpage, out frontname, out frontrotation, out backname, out backrotation);

        }

        public static bool ParseDLPageData(string[] arrpage, out string frontname, out int frontrotation, out string backname, out int backrotation)
        {
            char ch1 = '"';
            string strfront = "";
            string strback = "";
            frontname = "";
            frontrotation = 0;
            backname = "";
            backrotation = 0;

            if (arrpage == null)
            {
                return false;
            }

            // Exactly four fields are required: front name, front rotation, back name, back
            // rotation.
            if (arrpage.Length != 4)
            {
                return false;
            }

            if (string.IsNullOrEmpty(arrpage[0]) || string.IsNullOrEmpty(arrpage[1]))
            {
                return false;
            }

            // Trimming happens before quotes are removed, and Replace drops quotes anywhere in the
            // name, so "a b" with spaces around it becomes a b.
            frontname = arrpage[0].Trim();
            frontname = frontname.Replace(ch1.ToString(), "");

            strfront = arrpage[1].Trim();
            if (!int.TryParse(strfront, out frontrotation))
            {
                return false;
            }

            // Only rotations 0 to 3 are accepted, for both sides.
            if (frontrotation < 0 || frontrotation > 3)
            {
                return false;
            }

            // The back is parsed only when its name field is non-empty. The "",0 that Write emits
            // for a missing back counts as non-empty, so it parses to an empty back name with
            // rotation 0, which callers treat as no back side.
            if (!string.IsNullOrEmpty(arrpage[2]))
            {
                if (string.IsNullOrEmpty(arrpage[3]))
                {
                    return false;
                }

                backname = arrpage[2].Trim();
                backname = backname.Replace(ch1.ToString(), "");

                strback = arrpage[3].Trim();
                if (!int.TryParse(strback, out backrotation))
                {
                    return false;
                }

                if (backrotation < 0 || backrotation > 3)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// arrpages[0] is the header and must be non-empty; each later element is one page line.
        /// The first empty element ends loading with success and ignores anything after it. On
        /// failure, Pages keeps the pages added before the bad line.
        /// </summary>
        public bool LoadPages(string folder, string[] arrpages, ref string strerrmsg)
        {
            int rowidx = 0;
            char ch1 = '"';
            int nposition = 0;
            string frontname;
            string backname;
            int frontrotation = 0;
            int backrotation;
            m_folder = folder;

            m_pages.Clear();

            foreach (string str in arrpages)
            {
                if (rowidx == 0)
                {
                    if (string.IsNullOrEmpty(str))
                    {
                        strerrmsg = "Illegal data input to document list generator";
                        return false;
                    }
                    m_header = str.Replace(ch1.ToString(), "");

                }

                if (rowidx > 0)
                {
                    if (string.IsNullOrEmpty(str))
                    {
                        return true;
                    }

                    if (!ParseDLPageData(str, out frontname, out frontrotation, out backname, out backrotation))
                    {
                        strerrmsg = "Illegal data input to document list generator";
                        return false;
                    }

                    Page page = new Page();
                    page.FrontName = frontname;
                    page.FrontRotation = frontrotation;
                    // Positions run across all sides. Page A with a back and page B without one
                    // get A front 1, A back 2 and B front 3.
                    nposition++;
                    page.FrontPosition = nposition;



                    if (!string.IsNullOrEmpty(backname))
                    {
                        page.BackName = backname;
                        page.BackRotation = backrotation;
                        nposition++;
                        page.BackPosition = nposition;
                    }
                    m_pages.Add(page);
                }
                rowidx++;
            }

            return true;

        }
        /// <summary>
        /// Works like the string[] loader but takes pre-split fields and no header line, so Header
        /// is left unchanged. A bad row clears Pages, so a failure never leaves a partial list.
        /// Empty input returns true with no pages.
        /// </summary>
        public bool LoadPages(string folder, List <String[]> arrpages, ref string strerrmsg)
        {
            
            m_pages = new List<Page>();
            Folder = folder;
            int nposition = 0;
            string frontname;
            string backname;
            int frontrotation = 0;
            int backrotation;

            foreach (string[] ss in arrpages)
            {
                if (!ParseDLPageData(ss, out frontname, out frontrotation, out backname, out backrotation))
                {
                    strerrmsg = "Illegal data input to document list generator";
                    m_pages.Clear();
                    return false;
                }
                Page page = new Page();
                page.FrontName = frontname;
                page.FrontRotation = frontrotation;
                nposition++;
                page.FrontPosition = nposition;

                if (!string.IsNullOrEmpty(backname))
                {
                    page.BackName = backname;
                    page.BackRotation = backrotation;
                    nposition++;
                    page.BackPosition = nposition;
                }
                m_pages.Add(page);

            }
            return true;           
        }
        /// <summary>
        /// Returns the part of the file name before the last backslash (or the platform's separator).
        /// No separator, or one at position 0, gives an empty string.
        /// </summary>
        private string GetFolder()
        {
            string folder = "";

            if (m_filename == null)
            {
                return "";
            }

            int lastbackslashpos = m_filename.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar });

            if (lastbackslashpos <= 0)
            {
                folder = "";
            }
            else
            {
                folder = m_filename.Substring(0, lastbackslashpos);
            }
            return folder;

        }
        /// <summary>
        /// Each page counts one side, plus one more when BackName is non-null; the A/B example
        /// above gives 3.
        /// </summary>
        public int GetSidesCount()
        {
            int numsides = 0;
            foreach (Page pageitem in m_pages)
            {
                numsides++;
                if (pageitem.BackName != null)
                {
                    numsides++;
                }
            }

            return numsides;
        }

        /// <summary>
        /// Searches the pages in order for the side numbered npos, and back reports which side
        /// matched. When nothing matches, null is returned and back is left unchanged.
        /// </summary>
        public Page GetPageBySidePosition(int npos, ref bool back)
        {

            foreach (Page page in m_pages)
            {
                if (page.FrontPosition == npos)
                {
                    back = false;
                    return page;
                }
                if (page.BackName != null && page.BackPosition == npos)
                {
                    back = true;
                    return page;
                }
            }


            return null;

        }

        /// <summary>
        /// pageidx is the zero-based index of the returned page; when no page matches, it ends
        /// equal to the page count.
        /// </summary>
        public Page GetPageBySidePosition(int npos, ref bool back, ref int pageidx)
        {
            pageidx = 0;
            foreach (Page page in m_pages)
            {
                if (page.FrontPosition == npos)
                {
                    back = false;
                    return page;
                }
                if (page.BackName != null && page.BackPosition == npos)
                {
                    back = true;
                    return page;
                }
                pageidx++;
            }

            return null;

        }


        /// <summary>
        /// Reloads from the stored file name, so Filename must already be set.
        /// </summary>
        public virtual bool LoadPages(ref string err)
        {
            return LoadPages(m_filename, ref err);
        }

        public virtual bool LoadPages(string filename, ref string err)
        {
            Page page;
            string frontname = null;
            string backname = null;
            int nposition = 0;
            char ch1 = '"';

            int frfrontrotation = 0;
            int frbackrotation;

            // Filename and Folder are updated and Pages is cleared before the file opens, so they
            // change even if the read fails.
            m_filename = filename;

            m_folder = GetFolder();

            m_pages.Clear();

            try
            {
                using (StreamReader sr = File.OpenText(filename))
                {

                    m_header = sr.ReadLine();
                    // A missing or empty first line rejects the file; quotes in the header are
                    // stripped.
                    if (m_header == null || m_header == "")
                    {
                        err = "Incorrect dl format";
                        return false;
                    }

                    m_header = m_header.Replace(ch1.ToString(), "");

                    string line;

                    // Unlike the array loader, every line after the header must parse. A blank
                    // line splits into one field, so it fails the load and leaves the pages read
                    // so far.
                    while ((line = sr.ReadLine()) != null)
                    {

                        if (!ParseDLPageData(line, out frontname, out frfrontrotation, out backname, out frbackrotation))
                        {
                            err = "Illegal data input to document list generator";
                            return false;
                        }

                        page = new Page();
                        page.FrontName = frontname;
                        page.FrontRotation = frfrontrotation;
                        nposition++;
                        page.FrontPosition = nposition;


                        if (!string.IsNullOrEmpty(backname))
                        {
                            page.BackName = backname;
                            page.BackRotation = frbackrotation;
                            nposition++;
                            page.BackPosition = nposition;
                        }
                        m_pages.Add(page);


                    }
                }


                return true;
            }
            catch (IOException ex)
            {
                // Only IOException is caught, which covers a missing file or folder; other
                // exceptions, such as UnauthorizedAccessException, reach the caller.
                err = "dl read. " + ex.Message;

            }
            return false;
        }


        /// <summary>
        /// Appends front-only pages named pg1 plus extn, pg2 plus extn and so on, without clearing
        /// Pages; positions start at 1 on each call. With numpages 2 and extn ".tif", this adds
        /// pg1.tif and pg2.tif at positions 1 and 2. extn is appended as given, so it needs its own
        /// dot.
        /// </summary>
        public void BuildDefaultDocumentList(int blob, int numpages, string extn)
        {

            for (int n = 0; n < numpages; n++)
            {

                Page page = new Page();

                page.FrontName = "pg" + (n + 1) + extn;
                page.FrontRotation = 0;
                page.FrontPosition = n + 1;
                m_pages.Add(page);

            }

        }

        /// <summary>
        /// Fills outpages with a new list and returns that same object. Filename, Folder and every
        /// page field are copied into new Page objects, while Header keeps its default empty
        /// string.
        /// </summary>
        public DListBase Copy(ref DListBase outpages)
        {
            outpages = new DListBase();

            outpages.Filename = m_filename;
            outpages.Folder = m_folder;

            foreach (Page page in m_pages)
            {

                Page page2 = new Page();

                page2.FrontName = page.FrontName;
                page2.FrontFileName = page.FrontFileName;
                page2.FrontRotation = page.FrontRotation;
                page2.FrontPosition = page.FrontPosition;
                page2.BackName = page.BackName;
                page2.BackFileName = page.BackFileName;
                page2.BackRotation = page.BackRotation;
                page2.BackPosition = page.BackPosition;


                outpages.Pages.Add(page2);
            }



            return outpages;

        }

        /// <summary>
        /// Pages are compared in order by index, including positions and file names. The lists'
        /// header, folder and file name are not compared.
        /// </summary>
        public bool EqualPages(DListBase pages)
        {
            int n = 0;

            if (m_pages.Count != pages.Pages.Count)
            {
                return false;
            }

            foreach (Page pg in m_pages)
            {

                if (pg.FrontName != pages.Pages[n].FrontName ||
                    pg.FrontFileName != pages.Pages[n].FrontFileName ||
                    pg.FrontRotation != pages.Pages[n].FrontRotation ||
                    pg.FrontPosition != pages.Pages[n].FrontPosition ||
                    pg.BackName != pages.Pages[n].BackName ||
                    pg.BackFileName != pages.Pages[n].BackFileName ||
                    pg.BackRotation != pages.Pages[n].BackRotation ||
                    pg.BackPosition != pages.Pages[n].BackPosition)
                {
                    return false;
                }
                n++;
            }
            return true;

        }

        public bool Write(string FileName, ref string err)
        {
            return Write(FileName, m_header, ref err);
        }

        /// <summary>
        /// File.CreateText replaces any existing file. The header is written as given, without
        /// quotes, and positions are not written.
        /// </summary>
        public bool Write(string FileName, string header, ref string err)
        {
            try
            {
                using (StreamWriter sw = File.CreateText(FileName))
                {
                    // first write header then write pages
                    sw.WriteLine(header);



                    foreach (Page page in m_pages)
                    {
                        string tmp = "";
                        // Names are written raw, so a comma in a name makes the line fail
                        // ParseDLPageData on reload.
                        tmp = "\"" + page.FrontName + "\"" + "," + page.FrontRotation + ",";

                        if (page.BackName == null)
                        {
                            // A missing back is written as "",0, which ParseDLPageData reads back
                            // as an empty back name.
                            tmp = tmp + "\"\"" + "," + "0";
                        }
                        else
                        {
                            tmp = tmp + "\"" + page.BackName + "\"" + "," + page.BackRotation;
                        }

                        sw.WriteLine(tmp);



                    }
                    return true;



                }
            }
            catch (Exception ex)
            {
                err = "Write dl file error\n" + ex.Message;
                return false;
            }

        }


    }
}
