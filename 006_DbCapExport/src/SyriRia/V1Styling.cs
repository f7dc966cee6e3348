using System;
using System.Windows.Forms;

using Microsoft.Win32;

using System.Resources;
using System.Reflection;
using Infragistics.Win.AppStyling;
using System.Configuration;
using SkinSoft.VisualStyler;
using System.IO;

namespace SyriRia
{
    public class V1Styling
    {

        /// <summary>
        /// Apply the current skin to the caller running this method
        /// </summary>
        public static bool ApplyStyling(string resourceName, bool loadFavIcon )
        {
            // default paths
            //
            RegistryKey regkey = Registry.CurrentUser.CreateSubKey("Styles");

            // 
            // search path - should work under windows XP+
            //
            string progFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            string stylepath = System.IO.Path.Combine(progFilesPath, "ElviRa Shared\\Styles");
            string stylename = "Current";

            // default skins directory is in the OS. It wont exist on old win31/32 stations, but
            // its the prefered cross platform directory now.
            //
            regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Version One\\Style");
            // Machine-wide settings are read first and per-user settings after, so a user value
            // overrides the machine value, which overrides the built-in default.
            if (regkey != null)
            {
                stylepath = (string)regkey.GetValue("StylePath", stylepath);
                stylename = (string)regkey.GetValue("Style", stylename);

                regkey.Close();
            }

            // per-user directory overrides public one
            //
            regkey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Version One\\Style");

            if (regkey != null)
            {
                stylepath = (string)regkey.GetValue("StylePath", stylepath);
                stylename = (string)regkey.GetValue("Style", stylename);

                regkey.Close();
            }
            
            // 
            // one found, apply the forms styling
            //
            if (!string.IsNullOrEmpty(stylepath) && !string.IsNullOrEmpty(stylename))
            {
                // initial path
                //
                stylepath = System.IO.Path.Combine(stylepath, stylename);

                // do we have a forms styling file?
                //
                string islname = System.IO.Path.Combine(stylepath, "Controls.isl");
                string formsname = System.IO.Path.Combine(stylepath, "Forms.vssf");

                // Each style file is optional; a missing Controls.isl or Forms.vssf just skips
                // that part of the styling.
                if (File.Exists(islname))
                {
                    StyleManager.Load(islname);
                }

                if (File.Exists(formsname))
                {
                    VisualStyler visualStyler = new VisualStyler();

                    ResourceManager resmann = new ResourceManager(resourceName, Assembly.GetExecutingAssembly());

                    if (visualStyler != null && resmann != null)
                    {
                        // The form styler is only applied when a license object is found in the
                        // named resource; without it the forms keep their default look.
                        visualStyler.License = (SkinSoft.VisualStyler.Licensing.VisualStylerLicense)resmann.GetObject("visualStyler1.License");

                        if (visualStyler.License != null)
                        {
                            visualStyler.TargetControls = TargetControls.AllForms;
                            visualStyler.LoadVisualStyle(formsname);
                        }
                    }
                }

                // apply favicon
                //
                // Mono's AppSettings is read-only and refuses these in-memory settings.
                try
                {
                    if (loadFavIcon)
                    {
                        // These settings are only changed in memory for this run, and the file paths
                        // are set whether or not the icon or logo exists.
                        ConfigurationManager.AppSettings.Set("ApplicationIcon", System.IO.Path.Combine(stylepath, "favicon.ico"));
                    }
                    ConfigurationManager.AppSettings.Set("BranchLogo", System.IO.Path.Combine(stylepath, "masterlogo.jpg"));
                }
                catch (NotSupportedException)
                {
                }
            }
            // Always returns false, even when styling was applied.
            return false;
        }
    }
}
