using System;
using System.Windows.Forms;
using System.IO;

namespace SyriRia
{
    /// <summary>
    /// This helper class is for managing a elvira common help file
    /// </summary>
    public class HelpFile
    {
        /// <summary>
        /// Use this if you are using the common help file from the ElviRa Shared Components, then have the ability to 
        /// generate your own workspace specific help system.  This call will overload the ShowHelp from CTL control which
        /// basically uses key ALT-H or F1 to show a help topic using the ElviRa help system.
        /// </summary>
        /// <param name="ctlparent">control this help request is originating from</param>
        /// <param name="topic">help topic</param>
        /// <param name="helpname">helpname</param>
        /// <param name="key">key F1, F2, or mnuHelp to help pop the help up</param>
        /// <returns>true for success</returns>
        public static bool GetHelp(Control ctlparent, string topic, string helpname, string key)
        {
            string progFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            string helppath = System.IO.Path.Combine(progFilesPath, "ElviRa Shared\\Help\\");
            string helpfile = string.Empty;

            // F1 and the help menu always open the central help file, overriding helpname; F2 and
            // any other key use the name passed in.
            switch (key)
            {
                case "F1":
                case "mniHelp":
                    helpname = "elvira";  // the central help file
                    break;

                case "F2":
                    // product specific help file given by the caller
                    break;
            }

            // With F2 the file is the caller's name under the shared help folder, for example
            // "myapp" gives "...\\ElviRa Shared\\Help\\myapp.chm".
            helpfile = helppath + helpname + ".chm";

            // The topic is passed as a topic id, and true is returned whether or not the file
            // exists.
            Help.ShowHelp(ctlparent, helpfile, HelpNavigator.TopicId, topic);
            return true;
        }
    }
}
