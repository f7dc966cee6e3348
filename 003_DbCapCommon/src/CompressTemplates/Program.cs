/*
 * Rebuilds the floating template area of each capture profile so that it holds only the templates
 * its list file names. Main reads the profile and template root folders from registry settings,
 * GetTemplateRefs turns each profile file into a TemplateRef, and ProcessTemplates handles each
 * distinct template folder once. ConvertFloatingTemplateArea renames the existing "100" folder to
 * a backup. For each listed id it then copies the template out of that backup into a flat
 * "100\<id>\" folder, trying the flat layout first and then a nested layout of two characters per
 * folder level, in hex or in decimal. Sub-templates named in a copied template's own list file are
 * copied with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using DbCapCommon;
using QuaneRo;

namespace CompressTemplates
{
    class Program
    {
        static void Main(string[] args)
        {
            // HelpNeeded blanks the matched help argument in args, so GetSwitch does not see it
            // later.
            if (CommandLine.HelpNeeded(args)) //should not appear in help...
            {
                Console.WriteLine("Removes unused floating text templates and generates flattened folder hierachy.");
                Console.WriteLine("-dbcp profilename");
            }
            else
            {
                Console.WriteLine("Updating templates");
                //load all profile references to templates
                List<TemplateRef> objtplrefs = new List<TemplateRef>();
                String strpath = RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\ElviRa\\DbCapture Server\\Default", "ProfileDir", "");
                String strtplpath = RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\ElviRa\\DbCapture Server\\Default", "TemplateDir", "");
                // Trailing separators are needed because the paths below are built by plain string
                // concatenation, such as the template root plus a profile name.
                Globals.AppendTrailingDirSeparators(ref strpath);
                Globals.AppendTrailingDirSeparators(ref strtplpath);
                GetTemplateRefs(strpath, strtplpath, objtplrefs);
                // Processing still goes on with the empty list, which does nothing; with -dbcp the
                // lookup then reports the profile as missing.
                if (objtplrefs.Count == 0)
                    Console.WriteLine("No profiles found");

                // GetSwitch matches without regard to case and accepts both "-dbcp Sales" and
                // "-dbcpSales", returning "Sales" in each case; it returns null when the switch is
                // absent or is the last argument.
                string strdbcp=CommandLine.GetSwitch(@"-dbcp",args,false);
                if (!string.IsNullOrEmpty(strdbcp))
                {
                    TemplateRef objtpl=FindTemplateRef(strdbcp,objtplrefs);
                    if (objtpl == null)
                        Console.WriteLine("Profile does not exist");
                    else
                    {
                        // The single match is wrapped in a list so the same ProcessTemplates path
                        // is used.
                        List<TemplateRef> objtplrefs2 = new List<TemplateRef>();
                        objtplrefs2.Add(objtpl);
                        ProcessTemplates(objtplrefs2);
                    }
                }
                else
                    ProcessTemplates(objtplrefs);
            }
        }

        /// <summary>
        /// find the template reference for the given profile.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="objtplrefs"></param>
        /// <returns></returns>
        private static TemplateRef FindTemplateRef(string name, List<TemplateRef> objtplrefs)
        {
            // Both sides are upper-cased, so "sales" matches a profile file named "Sales.dbcp";
            // the first match is returned, and null when nothing matches.
            foreach(TemplateRef objtpl in objtplrefs)
                if (name.ToUpper() == objtpl.ProfileName.ToUpper())
                {
                    
                    return objtpl;
                }
            return null;
        }

        /// <summary>
        /// Process all profiles given
        /// </summary>
        /// <param name="objtplrefs"></param>
        private static void ProcessTemplates(List<TemplateRef> objtplrefs)
        {
            // Holds only profiles whose folder was actually converted, so TemplatePathProcessed
            // skips a later profile that shares that folder instead of backing up and rebuilding
            // the already rebuilt area again.
            List<TemplateRef> objtplprfsdone=new List<TemplateRef>();
            // This id list is reused across profiles and cleared before each profile's ids are
            // read.
            List <string> strtplids=new List<string>();
            foreach(TemplateRef objtplref in objtplrefs)
            {
                if (!TemplatePathProcessed(objtplref.Path, objtplprfsdone))
                {
                    // A profile folder without TemplateIDS.lst is reported and not added to the
                    // done list.
                    string strfile=objtplref.Path +"TemplateIDS.lst";
                    if (File.Exists(strfile))
                    {
                        Console.WriteLine("Processing profile " + objtplref.ProfileName);
                        strtplids.Clear();
                        ReadTemplateIdentifiers(strfile, strtplids);
                        ConvertFloatingTemplateArea(strtplids, objtplref.Path);
                        objtplprfsdone.Add(objtplref);
                    }
                    else
                        Console.WriteLine("No type 256 templates for profile " + objtplref.ProfileName);

                }
            }
        }

        /// <summary>
        /// This will convert the floating templates, so that only the required templates
        /// are used, also put the templates in the correct folder hierachy, backup existing tree.
        /// </summary>
        /// <param name="strtplids"></param>
        /// <param name="path"></param>
        private static void ConvertFloatingTemplateArea(List<string> strtplids, string path)
        {
            string strfloatfolder = "";
            string strfloatbackup = "";
            // The live floating area is the "100" folder under the profile's template path; it is
            // moved to a backup and then rebuilt from that backup.
            strfloatfolder = path + "100";
            // NextFolder picks "_100", or the first free name from "_100(1)" to "_100(49)"; null
            // means all are taken, and nothing is changed.
            strfloatbackup = NextFolder(path,"_100");
            if (string.IsNullOrEmpty(strfloatbackup))
            {
                Console.WriteLine("Unable to create backup name");
                return;
            }
            Globals.AppendTrailingDirSeparators(ref strfloatfolder);
            Globals.AppendTrailingDirSeparators(ref strfloatbackup);
            // This check comes before the move, so a missing floating area leaves the folder tree
            // untouched.
            if (!Directory.Exists(strfloatfolder))
            {
                Console.WriteLine("Floating template folder does not exist");
                return;
            }
            try
            {
                // After this move the "100" folder no longer exists; the copy helpers recreate it
                // one template folder at a time.
                Directory.Move(strfloatfolder, strfloatbackup);
            }
            catch (Exception e)
            {
                Console.WriteLine("Unable to create backup folder "+e.ToString());
                return;
            }

            String strtplhex = "";
            String strfolder = "";
            String strfoldernonhex = "";
            String strfolderhex = "";
            int ntplid = 0;

            foreach (string strtplid in strtplids)
            {
                strtplhex = "";
                strfolder = "";
                strfolderhex = "";
                strfoldernonhex = "";
                ntplid=0;

                // Ids that are not decimal integers are skipped, so they are absent from the
                // rebuilt area.
                if (!int.TryParse(strtplid, out ntplid))
                    continue;

                try
                {
                    // {0:X} gives uppercase hex without padding, so 1000 becomes "3E8".
                    int ntplid2 = 0;
                    if (!int.TryParse(strtplid, out ntplid2))
                        continue;
                    //get the hex id
                    strtplhex = String.Format("{0:X}", ntplid2);
                }
                catch (Exception e)
                {
                    continue;
                }

                //gets the hex template id template folder
                strfolderhex = strfloatbackup + ConvertToFilePath(strtplhex);
                strfoldernonhex = strfloatbackup + ConvertToFilePath(strtplid);
                strfolder = strfloatbackup + strtplid;

                Globals.AppendTrailingDirSeparators(ref strfolderhex);
                Globals.AppendTrailingDirSeparators(ref strfoldernonhex);
                Globals.AppendTrailingDirSeparators(ref strfolder);

                // The flat layout wins when its template file exists and carries the same id; only
                // otherwise are the nested hex and decimal layouts tried.
                int nflattened=ConvertFloatingTemplateFlatten(strtplid,strfolder,strfloatfolder);
                if (nflattened < 1)
                    ConvertFloatingTemplateHex(strtplhex, strfolderhex, strtplid, strfoldernonhex, strfloatfolder);
                
            }
        }

        /// <summary>
        /// Flattens single template with no type 16 or 32 subtemplates
        /// </summary>
        /// <param name="tplid"></param>
        /// <param name="folderfrom"></param>
        /// <param name="targetroot"></param>
        private static int ConvertFloatingTemplateFlatten(string tplid,string folderfrom,string targetroot)
        {
            // Looks for the flat file, such as "_100\1000\1000.000".
            string strfilenonhex = folderfrom + tplid + ".000";

            float template_version = 0;
            string strid="";

            if (!File.Exists(strfilenonhex))
            {
                return 0;
            }

            if (!GetTemplateInfo(strfilenonhex, ref strid, ref template_version))
            {
                Console.WriteLine("Unable to get template information");
                return 0;
            }

            // The identifier on the template's second line must equal the listed id as a string.
            if (strid != tplid)
            {
                return 0;
            }

            string strtplfolder = targetroot +tplid;
            Globals.AppendTrailingDirSeparators(ref strtplfolder);
            // The file keeps its name under "100\<id>\"; returning 1 tells the caller not to try
            // the nested layouts.
            CopyTemplateContents(folderfrom,strtplfolder, tplid, tplid);
            Console.WriteLine("Copied from " + folderfrom + " " + strtplfolder);
            return 1;
        }
        /// <summary>
        /// Used by ConvertFloatingTemplateArea
        /// </summary>
        /// <param name="hexid"></param>
        /// <param name="hexfolder"></param>
        /// <param name="nonhexid"></param>
        /// <param name="nonhexfolder"></param>
        /// <param name="targetroot"></param>
        private static void ConvertFloatingTemplateHex(string hexid,string hexfolder, string nonhexid, string nonhexfolder, string targetroot)
        {
            // Both nested candidates are built, such as "_100\3E\8\3E8.000" and
            // "_100\10\00\1000.000"; if neither file exists, nothing is copied for this id.
            string strfilehex = hexfolder  + hexid + ".000";
            string strfilenonhex = nonhexfolder + nonhexid + ".000"; 
            string strid="";
            string strsrctpl=nonhexid;
            bool bnonhex=true;
            bool bhex=true;
            
            float template_version = 0;
            // The first flag records whether the hex-path file exists, and the second whether the
            // decimal-path file exists.
            bnonhex = File.Exists(strfilehex);
            bhex = File.Exists(strfilenonhex);
            if (!bnonhex && !bhex) return;

            if (bnonhex)
            {
                if (!GetTemplateInfo(strfilehex, ref strid, ref template_version))
                {
                    Console.WriteLine("Failed to retrieve non hex template information");
                    bhex = false;
                }
                // The hex-path copy is dropped when its stored identifier equals the hex id, so
                // the decimal-path copy is considered next.
                if (hexid == strid)
                    bnonhex = false;  //this shoudn't happen
            }
            // The decimal-path file is read only when the hex-path copy is not in use; if it
            // cannot be read, it is not copied.
            if (!bnonhex && bhex)
            {
                if (!GetTemplateInfo(strfilenonhex, ref strid, ref template_version))
                {
                    Console.WriteLine("Failed to retrieve non hex template information");
                    bhex = false;
                }
            }

            // Either way the result lands in "100\<decimal id>\", so the rebuilt area is keyed by
            // decimal id.
            string strtplfolder = targetroot + nonhexid;
            Globals.AppendTrailingDirSeparators(ref strtplfolder);
            if (bnonhex)
            {
                // The hex-path file is renamed on copy, so 3E8.000 becomes 1000.000.
                CopyTemplateContents(hexfolder,strtplfolder, hexid, nonhexid);
                Console.WriteLine("Copied from " + hexfolder + " " + strtplfolder);
                    
             }
            else
                if (bhex)
                {
                    CopyTemplateContents(nonhexfolder, strtplfolder,  nonhexid, nonhexid);
                    Console.WriteLine("Copied from " + nonhexfolder + " " + strtplfolder);
                }
        }

        /// <summary>
        /// Copies template from one folder to another, only the given templatedids
        /// and the files in the folders that match the tplids.
        /// </summary>
        /// <param name="folderfrom"></param>
        /// <param name="folderto"></param>
        /// <param name="stridfrom"></param>
        /// <param name="stridto"></param>
        private static void CopyTemplateContents(string folderfrom, string folderto, string stridfrom, string stridto)
        {

            string[] sourcefilenames = null, files = null;
            // Only two top-level files of folderfrom are copied: <stridfrom>.000, written as
            // <stridto>.000, and TemplateIDS.LST; all other files are left behind.
            string strfileto = folderfrom + stridfrom + ".000";
            string strfileid = folderto + stridto + ".000";

            string strfilelistto = folderfrom + "TemplateIDS.LST";
            string strfilelistfrom = folderto + "TemplateIDS.LST";

            // If the source folder cannot be listed, the method returns before any target folder
            // is created.
            try
            {
                sourcefilenames = Directory.GetFiles(folderfrom); //folder to copy
            }
            catch (Exception e)
            {
                return;
            }
            try
            {
                files = Directory.GetDirectories(folderfrom);  //get folders to copy
            }
            catch(Exception e)
            {
                return;
            }
            // CreateDirectory also creates missing parent folders, which is how the "100" folder
            // reappears with the first copied template.
            if(!Directory.Exists(folderto))
                try
                {
                    Directory.CreateDirectory(folderto);
                }
                catch(Exception e)
                {
                    Console.WriteLine("Failed to create template folder " + folderto);
                    return;
                }

            foreach (string sourcefilename in sourcefilenames)
            {
                try
                {
                    // Full paths are compared after upper-casing, so a list file named
                    // "TemplateIDS.lst" on disk still matches.
                    if ((folderfrom + Path.GetFileName(sourcefilename)).ToUpper() == strfileto.ToUpper())
                        File.Copy(sourcefilename, strfileid);
                    else
                        if ((folderfrom + Path.GetFileName(sourcefilename)).ToUpper() == strfilelistto.ToUpper())
                        {
                            //copy all subtemplates in TemplateIDS
                            CopyTemplateSubTemplates(folderfrom, folderto);
                            // Sub-templates are copied before the list file itself. File.Copy does
                            // not overwrite, and any failure here is ignored by the empty catch,
                            // so an existing destination file is kept.
                            File.Copy(sourcefilename, strfilelistfrom);
                        }

                }
                catch { }
            }
            
        }

        /// <summary>
        /// Grabs all templates in the templatedids that are valid, and copies them into the new folder
        /// </summary>
        /// <param name="folderfrom"></param>
        /// <param name="folderto"></param>
        private static void CopyTemplateSubTemplates(string folderfrom,string folderto)
        {
            // A missing list file leaves the id list empty, so nothing is copied.
            string strfilelistto = folderfrom + "TemplateIDS.LST";
            string strfilelistfrom = folderto + "TemplateIDS.LST";
            List<string> strids = new List<string>();
            if (File.Exists(strfilelistto))
            {
                ReadTemplateIdentifiers(strfilelistto, strids);
            }

            foreach (string stris2 in strids)
            {
                int nid = 0;
                if (!int.TryParse(stris2, out nid))
                    continue;
                // Sub-templates sit in a single-level hex folder, so id 32 gives "20\20.000",
                // which is copied to the same relative path under folderto.
                string strtplhex= String.Format("{0:X}", nid);
                string strtplfolder = folderfrom +strtplhex;
                string strtotpl = folderto + strtplhex;
                Globals.AppendTrailingDirSeparators(ref strtplfolder);
                Globals.AppendTrailingDirSeparators(ref strtotpl);
                string strfilenonhex = strtplfolder +strtplhex+".000";
                string strfilehex = strtotpl+strtplhex+".000";
                
                if (File.Exists(strfilenonhex))
                {
                    try
                    {
                        // If folder creation fails, the message is printed and the copy is still
                        // attempted, with its error ignored.
                        if (!Directory.Exists(strtotpl))
                            Directory.CreateDirectory(strtotpl);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Unable to create sub folder "+strtotpl);
                    }
                    try
                    {
                        File.Copy(strfilenonhex, strfilehex);
                    }
                    catch { }

                }
            }
        }
        /// <summary>
        /// Copies a folder and it's contents from one directory to another.
        /// </summary>
        /// <param name="sourceFolder"></param>
        /// <param name="destFolder"></param>
        private static void CopyFolder(string sourceFolder, string destFolder)
        {

             // Copies files first and then recurses into each subfolder under the same name;
             // nothing is caught here, so an existing destination file or an unreadable folder
             // ends the copy with an exception.
             if (!Directory.Exists(destFolder))
                Directory.CreateDirectory(destFolder);

            //Copy all of the files
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                File.Copy(file, dest);
            }

            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                CopyFolder(folder, dest);
            }

        }

        /// <summary>
        /// This is called by ConvertFloatingTemplateHex to simply get template identifier and version
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="strid"></param>
        /// <param name="version"></param>
        private static bool GetTemplateInfo(string filename, ref string strid, ref float version)
        {
            // Returns false when the file is empty, its first line is not a version stamp, it has
            // no second line, or reading throws; the second line is taken as the identifier
            // without trimming.
            try
            {
                using (StreamReader sr = File.OpenText(filename))
                {
                    //first line is version:
                    string s = sr.ReadLine();
                    if (s == null)
                        return false;
                    if (!GetVersionStamp(s, ref version))
                        return false;

                    strid = sr.ReadLine();    //second line is always identifier...
                    if (strid == null)
                        return false;
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }

        }

        /// <summary>
        /// Used by Get templateinfo to correlate version id
        /// </summary>
        /// <param name="value"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        private static bool GetVersionStamp(string value, ref float version)
        {
            // Turns a stamp such as "Ver=2.100" into a float: the part before the dot is the whole
            // number, and the fraction is cut or right-padded to three digits and read as
            // thousandths.
            int num = 0;
            string s1 = "";
            string s2 = "";
            string strval="";
            int n2=0;
            int n1=0;
            
            // Values of three characters or fewer are rejected, so "2.5" fails while "2.50" is
            // accepted.
            if (value.Length <= 3)
                return false;
                // After a "VER" prefix in any case, the fourth character is dropped without a
                // check, so both "Ver=2.100" and "Ver 2.100" leave "2.100".
                strval=value;
                if (value.Length > 3)
                    if (value.Substring(0, 3).ToUpper() == "VER")
                        strval = value.Substring(4);
                num = strval.IndexOf('.');

                if (num >= strval.Length)
                    return false;

                // No dot gives a zero fraction ("Ver=7" gives 7.0); a leading dot gives a whole
                // part of 0.
                if (num < 0)
                {
                    s1 = strval;
                    s2 = "0";
                }
                else
                    if (num == 0)
                    {
                        s1 = "0";
                        s2 = strval.Substring(1);
                    }
                    else
                    {
                        s1 = strval.Substring(0, num);
                        s2 = strval.Substring(num + 1);
                    }

                // "2.1" pads to "100" and gives 2.1, "2.05" pads to "050" and gives 2.05, and
                // "2.12345" cuts to "123" and gives 2.123; a trailing dot leaves an empty
                // fraction, which fails to parse.
                if (s2.Length > 3)
                    s2 = s2.Substring(0, 3);
                else
                    if (s2.Length == 2)
                        s2 = s2 + "0";
                    else
                        if (s2.Length == 1)
                            s2 = s2 + "00";

                if (!int.TryParse(s1, out n1))
                    return false;

                if (!int.TryParse(s2, out n2))
                    return false;

                // 100 / 1000.0f is 0.1, so "2.100" becomes 2.1.
                version = n1 + n2 / 1000.0f;
                return true;

        }

        /// <summary>
        /// Inserts a backslash before every even position after the first, grouping the string into
        /// two-character folder names: "3E8" gives "3E\8", "1000" gives "10\00" and "12345" gives
        /// "12\34\5".
        /// </summary>
        private static string ConvertToFilePath(string strvalue)
        {
            char c;
            int k = 0;
            StringBuilder objbdr = new StringBuilder();
            for (int nidx = 0; nidx < strvalue.Length; nidx++)
            {
                if (nidx > 0 && nidx % 2 == 0)
                    objbdr.Append('\\');

                c = strvalue[nidx];
                k = (int)c;
                objbdr.Append(c);
            }
            return objbdr.ToString();
        }

        /// <summary>
        /// Returns path+strid if it is free, else the first free "path+strid(n)" for n from 1 to
        /// 49, and null when all of these exist.
        /// </summary>
        private static string NextFolder(string path, string strid)
        {
            int nval = 1;
            const int STR_NTH = 50;
            string strfolder = path + strid;
            if (!Directory.Exists(strfolder))
                return strfolder;
            strfolder = path + strid + "(" + nval + ")";
            while (Directory.Exists(strfolder))
            {
                nval += 1;
                if (nval == STR_NTH)
                    break;
                strfolder = path + strid + "(" + nval + ")";
            }
            if (nval == STR_NTH)
                return null;
            return strfolder;
        }

        /// <summary>
        /// Uses whatever templates are defined in the template list info file
        /// </summary>
        /// <param name="tplfloatlist"></param>
        /// <param name="strtplids"></param>
        private static void ReadTemplateIdentifiers(string tplfloatlist, List<string> strtplids)
        {
            // Skips the first line, then keeps the text after each line's last comma with double
            // quotes trimmed from both ends, so a line ending in ,"1000" yields 1000.
            bool bfirst= false;
            try
            {
                using (StreamReader sr = File.OpenText(tplfloatlist))
                {
                    string s;
                    while ((s = sr.ReadLine()) != null)
                    {
                        //first line in file is file version Version=2.100
                        if (!bfirst)
                        {
                            bfirst = true;
                            continue; //skip first line
                        }

                        //parts are only comma seperated!
                        int nlstidx = s.LastIndexOf(',');
                        // Lines with no comma, or a comma only at the start, are skipped. A
                        // trailing comma adds an empty id, which the callers later skip when it
                        // fails to parse. A read error stops reading silently and keeps the ids
                        // gathered so far.
                        if (nlstidx <= 0 || nlstidx >= s.Length)
                            continue;

                        string strdbcid = s.Substring(nlstidx + 1, s.Length - nlstidx - 1);
                        strdbcid = strdbcid.Trim(new char[] { '"' });
                        strtplids.Add(strdbcid);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Both paths are upper-cased, so folders that differ only in letter case count as the
        /// same.
        /// </summary>
        private static bool TemplatePathProcessed(string path, List<TemplateRef> objtplrefs)
        {
            foreach (TemplateRef objtplref in objtplrefs)
                if (path.ToUpper() == objtplref.Path.ToUpper())
                    return true;

            return false;

        }
        /// <summary>
        /// Each *.dbcp file in the profile folder becomes one TemplateRef named after the file
        /// without its extension; any exception ends the scan and keeps the refs added so far.
        /// </summary>
        private static void GetTemplateRefs(string profiledir, string templaterootdir, List<TemplateRef> objtplrefs)
        {
            try
            {


                string[] prfs = Directory.GetFiles(profiledir, "*.dbcp");
                foreach (string strprf in prfs)
                {
                    TemplateRef objtplref = new TemplateRef();
                    string s = "";
                    string fword = "";
                    int n;
                    // "C:\Profiles\Sales.dbcp" gives "Sales".
                    n = strprf.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar });
                    if (n > 0 && n < strprf.Length)
                    {
                        s = strprf.Substring(n + 1, strprf.Length - n - 1);
                        n = s.LastIndexOf('.');
                        if (n > 0 && n < s.Length)
                        {
                            fword = s.Substring(0, n);

                        }
                    }

                    if (!(string.IsNullOrEmpty(fword)))
                    {
                        string strtplroot = "";
                        objtplref.ProfileName = fword;
                        // A TEMPLATEDIR line in the profile wins. Otherwise the profile named
                        // DBCAPTURE, in any case, uses the template root itself, and every other
                        // profile uses a subfolder named after it.
                        string strtplpath = GetTemplatePath(strprf);
                        if (!string.IsNullOrEmpty(strtplpath))
                            strtplroot = strtplpath;
                        else
                        {
                            if (fword.ToUpper() == "DBCAPTURE")
                                strtplroot = templaterootdir;
                            else
                                strtplroot = templaterootdir + fword;
                        }

                        Globals.AppendTrailingDirSeparators(ref strtplroot);
                        objtplref.Path = strtplroot;
                        objtplrefs.Add(objtplref);

                    }
                }

            }
            catch
            {
            }


        }

        /// <summary>
        /// Returns the untrimmed text after the first colon on the first line whose key is
        /// TEMPLATEDIR in any case. It returns null when no such line exists and an empty string
        /// when the file cannot be read; either one makes the caller fall back.
        /// </summary>
        private static string GetTemplatePath(string profilefilename)
        {
            int np = 0;
            string s = "";
            string strid = "";
            string strh = "";

            try
            {
                using (StreamReader sr = File.OpenText(profilefilename))
                {
                    while ((s = sr.ReadLine()) != null)
                    {
                        np = s.IndexOf(':');
                        if (np > 0)
                        {
                            strid = s.Substring(0, np);
                            if (strid.ToUpper() == "TEMPLATEDIR")
                            {
                                strh = s.Substring(np + 1);
                                return strh;
                            }
                        }
                    }
                    return null;
                }
            }
            catch { }

            return "";
        }
    }
}
