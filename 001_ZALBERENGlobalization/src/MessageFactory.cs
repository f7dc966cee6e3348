/*
 * Loads localized message strings from a satellite assembly stored under the application's startup
 * folder, in a subfolder named after the UI culture, with the assembly file name and resource base
 * name read from app settings. The static resourceManager and cultureInfo fields are shared by
 * every caller: InitializeResource or ApplyCulture fills them, and the GetString overloads read
 * from them. ApplyCulture settles the thread's UI culture (falling back to en-GB), reloads
 * resources through LoadResource, then pushes translated texts into the Infragistics grid and
 * toolbar customizers. GetString(key) initializes on demand when nothing is loaded, whereas
 * GetString(key, default) never loads and answers with the default instead.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Configuration;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace ZALBEREN.Globalization
{
    /// <summary>
    ///  This class is a Singleton
    ///  It handle the culture switching
    ///  It read the Language resource file from the resource dll
    /// </summary>
    public class MessageFactory
    {
        /// <summary>
        /// Created on first access; every later read returns that same object, which carries the
        /// instance methods InitializeResource and ApplyCulture.
        /// </summary>
        public static MessageFactory Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MessageFactory();
                }

                return instance;
            }
        }

        public bool EnableUIMessage { get; set; }
        #region Resource file loading

        /// <summary>
        /// Null means nothing is loaded yet, which GetString(key, default) answers with its default
        /// and GetString(key) answers by initializing first.
        /// </summary>
        private static ResourceManager resourceManager = null;
        /// <summary>
        /// Culture the current resourceManager was built for; InitializeResource compares it with
        /// the thread's UI culture to decide whether to rebuild.
        /// </summary>
        private static CultureInfo cultureInfo = null;

        private static MessageFactory instance = null;
        /// <summary>
        /// This method check the presence of a resource assemble based on a culture name
        /// </summary>
        /// <param name="cultureName">Culture name</param>
        /// <returns>True if the resource assemble exist</returns>
        public static bool IsLanguageExisted(string cultureName)
        {
            // Success means the file StartupPath\<culture name>\<LanguageAssemblyName> loaded,
            // e.g. for "de-DE" the file under StartupPath\de-DE; any exception, including an
            // unknown culture name rejected by the CultureInfo constructor, yields false. The
            // check loads the assembly as a side effect.
            try
            {
                CultureInfo ci = new CultureInfo(cultureName);
                string langDll = Path.Combine(ci.Name, ConfigurationManager.AppSettings["LanguageAssemblyName"]);
                langDll = Path.Combine(Application.StartupPath, langDll);
                Assembly.LoadFile(langDll);
            }
            catch
            {
                return false;
            }

            return true;
        }

        #region Initialize Resource File when the Application starts
        private static object syncRoot = new Object();

        public void InitializeResource()
        {
            lock (syncRoot)
            {
                // On the first call the current thread UI culture is recorded and resources are
                // loaded below.
                if (cultureInfo == null)
                {
                    cultureInfo = Thread.CurrentThread.CurrentUICulture;
                }
                else if (cultureInfo != Thread.CurrentThread.CurrentUICulture)
                {
                    // Dropping the manager forces the block below to rebuild it for the thread's
                    // current UI culture.
                    resourceManager = null;
                }

                if (resourceManager == null)
                {
                    try
                    {
                        string langDll = Path.Combine(Thread.CurrentThread.CurrentUICulture.Name, ConfigurationManager.AppSettings["LanguageAssemblyName"]);
                        langDll = Path.Combine(Application.StartupPath, langDll);

                        Assembly langAssembly = Assembly.LoadFile(langDll);

                        // The resource base name comes from the app setting keyed by culture, e.g.
                        // "Message.fr-FR"; any failure in this block is rethrown wrapped with the
                        // original as inner exception.
                        resourceManager = new ResourceManager(ConfigurationManager.AppSettings["Message." + Thread.CurrentThread.CurrentUICulture.Name], langAssembly);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Fail when initialize resource file", ex);
                    }
                }
            }
        }
        #endregion

        public static ResourceManager Resources
        {
            get { return resourceManager; }
        }

        /// <summary>
        /// Never triggers loading; strdefault is returned when nothing is loaded, the key is
        /// missing, its value is empty, or the lookup throws.
        /// </summary>
        public static string GetString(string key, string strdefault)
        {
            string ret = String.Empty;

            if (resourceManager == null)
            {
                return strdefault;
            }

            try
            {
                ret = resourceManager.GetString(key);

                if (String.IsNullOrEmpty(ret))
                {
                    ret = strdefault;
                }
            }
            catch
            {
                ret = strdefault;
            }

            return ret;
        }
        /// <summary>
        /// Gets the localized message.
        /// </summary>
        /// <param name="key"> The key to map to the value in the .NET Language file</param>
        /// <returns>The localized text value</returns>
        public static string GetString(string key)
        {
            string ret = String.Empty;

            try
            {
                if (resourceManager == null)
                {
                    // Lazy initialization through the singleton; if it fails, the error surfaces
                    // as the ApplicationException below, naming the key.
                    Instance.InitializeResource();
                }
                // A missing key yields an empty string rather than null, which
                // ApplyInfragisticsString relies on.
                ret = resourceManager.GetString(key) != null ? resourceManager.GetString(key) : String.Empty;
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Error when reading from resource file with key " + key, ex);
            }

            return ret;
        }

        private void LoadResource(CultureInfo ci)
        {
            // A null culture falls back to the thread's UI culture.
            if (ci == null)
            {
                ci = Thread.CurrentThread.CurrentUICulture;
            }
            try
            {
                string langDll = Path.Combine(ci.Name, ConfigurationManager.AppSettings["LanguageAssemblyName"]);
                langDll = Path.Combine(Application.StartupPath, langDll);

                Assembly langAssembly = Assembly.LoadFile(langDll);

                // Set only after the assembly has loaded, so a missing assembly leaves both fields
                // as they were; every exception in this block is discarded.
                cultureInfo = ci;
                string resource_file = ConfigurationManager.AppSettings["Message." + ci.Name];
                resourceManager = new ResourceManager(resource_file, langAssembly);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Change Language API

        public void ApplyCulture(CultureInfo ci)
        {
            // An empty name (the invariant culture) means the culture is chosen automatically
            // below.
            if (ci.Name == "")
            {
                if (System.Environment.OSVersion.Version.Major <= 5) //Win2k3, XP
                {
                    if (!IsLanguageExisted(System.Windows.Forms.InputLanguage.CurrentInputLanguage.Culture.Name))
                    {
                        // No satellite assembly exists for the keyboard input language's culture,
                        // so en-GB is used.
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-GB");
                    }
                    else
                    {
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(System.Windows.Forms.InputLanguage.CurrentInputLanguage.Culture.Name);
                    }
                }
                else
                {
                    //Win Vista, Win2k8 (6.0), Win7 (6.1) -> this OS has a FIX for Change Language
                    if (!IsLanguageExisted(Thread.CurrentThread.CurrentUICulture.Name))
                    {
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-GB");
                    }
                }
            }
            else
            {
                // A named culture is applied as given, without checking that its assembly exists.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(ci.Name);
            }

            // From here on ci is the culture actually in effect on this thread.
            ci = Thread.CurrentThread.CurrentUICulture;

            try
            {
                LoadResource(ci);

                // LoadResource reports nothing itself, so a null manager is the only failure
                // signal; this exception and any from the Infragistics step are caught below and
                // discarded, so callers see no error.
                if (resourceManager == null)
                {
                    throw new Exception("Can not load resource file");
                }

                ApplyInfragisticsCulture();
            }
            catch (Exception)
            {
            }
        }

        public static void ApplyInfragisticsCulture()
        {
            // Each Infragistics key K is looked up in the message resources as "IFG_Grid_K" for
            // the grid or "IFG_TBar_K" for toolbars, e.g. "LockToolbars" becomes
            // "IFG_TBar_LockToolbars".
            Infragistics.Shared.ResourceCustomizer rc = Infragistics.Win.UltraWinGrid.Resources.Customizer;
            foreach(string k in Infragistic_UltraWinGrid_Keys)
            {
                ApplyInfragisticsString(rc, k, "IFG_Grid_" + k);
            }

            rc = Infragistics.Win.UltraWinToolbars.Resources.Customizer;
            foreach (string k in Infragistic_UltraToolBars_Keys)
            {
                ApplyInfragisticsString(rc, k, "IFG_TBar_" + k);
            }
        }

        /// <summary>
        /// Grid filter, group-by and column chooser texts that are overridden when a matching
        /// IFG_Grid_ resource exists.
        /// </summary>
        static private string[] Infragistic_UltraWinGrid_Keys = new string[] {
            "RowFilterDropDown_Operator_StartsWith",
            "RowFilterDropDown_Operator_Contains",
            "RowFilterDropDown_Operator_EndsWith",
            "RowFilterDropDown_Operator_DoesNotStartWith",
            "RowFilterDropDown_Operator_DoesNotContain",
            "RowFilterDropDown_Operator_DoesNotEndWith",
            "RowFilterDropDown_Operator_DoesNotMatch",
            "RowFilterDropDown_Operator_NotLike",
            "RowFilterDropDown_Operator_Like",
            "RowFilterDropDown_Operator_Match",
            "FilterClearButtonToolTip_FilterCell",
            "FilterClearButtonToolTip_RowSelector",
            "RowFilterDialogBlanksItem",
            "RowFilterDialogDBNullItem",
            "RowFilterDialogEmptyTextItem",
            "RowFilterDropDownAllItem",
            "RowFilterDropDownBlanksItem",
            "RowFilterDropDownCustomItem",
            "RowFilterDropDownEquals",
            "RowFilterDropDownErrorsItem",
            "RowFilterDropDownGreaterThan",
            "RowFilterDropDownGreaterThanOrEqualTo",
            "RowFilterDropDownLessThan",
            "RowFilterDropDownLessThanOrEqualTo",
            "RowFilterDropDownLike",
            "RowFilterDropDownMatch",
            "RowFilterDropDownNonBlanksItem",
            "RowFilterDropDownNonErrorsItem",
            "RowFilterDropDownNotEquals",
            "RowFilterLogicalOperator_And",
            "RowFilterLogicalOperator_Or",
            "RowFilterPatternCaption",
            "RowFilterPatternError",
            "RowFilterPatternException",
            "RowFilterRegexError",
            "RowFilterRegexErrorCaption",
            "RowFilterRegexException",
            "GroupByBoxDefaultPrompt",
            "ColumnChooserDialogCaption",
            "ColumnChooserButtonToolTip"
        };

        static private string[] Infragistic_UltraToolBars_Keys = new string[] {
            "LockToolbars"
         };
        static private void ApplyInfragisticsString(Infragistics.Shared.ResourceCustomizer rc, string ifg_name, string resource_name)
        {
            // Uses GetString(key), which may initialize resources and throws if that fails; an
            // empty result (key absent) leaves the Infragistics default text untouched.
            string ret = GetString(resource_name);
            if (ret != "")
            {
                rc.SetCustomizedString(ifg_name, ret);
            }
        }
        #endregion
    }
}
