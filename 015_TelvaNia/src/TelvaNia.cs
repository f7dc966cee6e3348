/*
 * Gathers the login server name and port, decides whether to copy a fixed set of style files, and
 * records the settings during an installer custom action. Install reads the values in layers: a
 * two-line params file near the install source, then HKLM, then the install context parameters,
 * with each later source winning. It then checks the source and target style folders and may show
 * a dialog so the user can edit the values. Finally it copies the styles and writes the name and
 * port to HKLM, and optionally back to the params file. The parameters are CustomParameter objects
 * grouped in a CustomParameterSet, which is saved to the installer state; Uninstall only reloads
 * and displays them.
 */
using System;
using System.IO.IsolatedStorage;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Configuration.Install;

namespace TelvaNia
{
    [RunInstaller(true)]
    public class TelvaNia : Installer
    {
        /// <summary>
        /// Name of the two-line settings file, line one the server name and line two the port,
        /// looked for in and above SourceDir.
        /// </summary>
        private const string PARAM_FILE = "dbloginserver.params";
        /// <summary>
        /// HKLM key where ServerName and ServerPort are both read and written.
        /// </summary>
        private const string REG_BASE_LOGIN = @"Software\Version One\DbLogin";
        /// <summary>
        /// HKCU key whose StylePath and Style values together choose the target style folder.
        /// </summary>
        private const string REG_BASE_STYLE = @"Software\Version One\Style";

        /// <summary>
        /// NotPresent means the folder is missing, Damaged means at least one StyleFileList entry
        /// is missing, and Complete means every entry exists.
        /// </summary>
        private enum StyleState { NotPresent, Complete, Damaged } ;

        /// <summary>
        /// Static, so once Install or Uninstall finds the marker file, every later DebugDlg call in
        /// the process shows a message box.
        /// </summary>
        private static bool DebugShowDialogs = false;

        /// <summary>
        /// The completeness check and the copy both use exactly this list; other files in a style
        /// folder are neither checked nor copied.
        /// </summary>
        private static string[] StyleFileList
        = { "Controls.isl", "favicon.ico", "Forms.vssf", "masterlogo.jpg" };

        /// <summary>
        /// Each key is the name looked up in the install context parameters and used in the
        /// saved-state dictionary.
        /// </summary>
        private CustomParameter LoginServerName = new CustomParameter("LoginServerName");
        private CustomParameter LoginServerPort = new CustomParameter("LoginServerPort");
        private CustomParameter SourceDir       = new CustomParameter("SourceDir");
        private CustomParameter TargetDir       = new CustomParameter("TargetDir");
        private CustomParameter UILevel         = new CustomParameter("UILevel");
        private CustomParameter CopyStylesParam = new CustomParameter("CopyStyles");
        private CustomParameter SaveSettingsParam = new CustomParameter("SaveSettings");

        /// <summary>
        /// Path chosen by LoadSettingsFromInstallArea, which WriteSettingsTo uses when SaveSettings
        /// is true.
        /// </summary>
        private string SourceParamFile;

        private string SourceStyleDir;
        private StyleState SourceStyleState;
        private string TargetStyleDir;
        private StyleState TargetStyleState;
        private bool CopyStyles;

        private bool SaveSettings;

        // ==========
        //  Generic
        // ==========

        private static void DebugDlg(string debugMessage)
        {
            if (DebugShowDialogs)
                MessageBox.Show(debugMessage, "V1MergeModule");
        }

        /// <summary>
        /// Every string gets a trailing CRLF, the last one included; an empty array gives an empty
        /// string.
        /// </summary>
        private static string Explode(string[] strings)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string s in strings)
                sb.Append(s + "\r\n");
            return sb.ToString();
        }

        private static bool IsEmpty(string str) { return String.IsNullOrEmpty(str); }

        #region Get*Value

        private static string GetRegistryValue(RegistryKey registrySection,
            string registryBase, string registryKey)
        {
            // A missing key or a missing value both give String.Empty, so callers treat empty as
            // absent; a non-string value such as a DWORD makes the cast throw.
            RegistryKey section = registrySection.OpenSubKey(registryBase);

            if (section == null)
                return String.Empty;

            string registryValue = (string)section.GetValue(registryKey);
            section.Close();

            if (registryValue == null)
                return String.Empty;

            return registryValue;
        }

        private static string GetHKLMValue(string registryBase, string registryKey)
        {
            return GetRegistryValue(Registry.LocalMachine, registryBase, registryKey);
        }

        private static string GetHKCUValue(string registryBase, string registryKey)
        {
            return GetRegistryValue(Registry.CurrentUser, registryBase, registryKey);
        }

        #endregion Get*Value

        // ==========
        //  Specific
        // ==========

        private CustomParameterSet CreateCustomParameterSet()
        {
            // The set holds references to these same field objects, so loading or saving through
            // it reads and changes the fields directly.
            CustomParameter[] cps =
               {LoginServerName,
                LoginServerPort,
                SourceDir,
                TargetDir,
                UILevel,
                CopyStylesParam,
                SaveSettingsParam
                };

            return new CustomParameterSet(cps);
        }

        private bool ReadSettingsFrom(string settingsFile)
        {
            DebugDlg(String.Format("Trying settings from >>{0}<<  Exists? {1}",
                settingsFile, File.Exists(settingsFile)));

            if (!File.Exists(settingsFile))
                return false;

            // ReadAllLines drops a final line break, so "host\r\nport\r\n" gives 2 lines, but a
            // trailing blank line gives 3 and the file is rejected.
            string[] lines = File.ReadAllLines(settingsFile);
            DebugDlg(String.Format("# Lines: {0}\r\n==========\r\n{1}==========",
                lines.Length, Explode(lines)));

            if (lines.Length != 2)
                return false;

            this.LoginServerName.Value = lines[0];
            this.LoginServerPort.Value = lines[1];
            return true;
        }

        private void WriteSettingsToRegistry()
        {
            // CreateSubKey opens the key or creates it, so the first install also works; this
            // needs write access to HKLM.
            RegistryKey sectionLogin = Registry.LocalMachine.CreateSubKey(REG_BASE_LOGIN);
            sectionLogin.SetValue("ServerName", this.LoginServerName.Value);
            sectionLogin.SetValue("ServerPort", this.LoginServerPort.Value);
            sectionLogin.Close();

            // Don't load- or save- style dir; not a setting in this context
        }

        private void WriteSettingsTo(string settingsFile)
        {
            DebugDlg(String.Format("Writing settings to >>{0}<<", settingsFile));
            // Writes the same two-line layout that ReadSettingsFrom accepts, so the file can be
            // read back on a later install.
            File.WriteAllText(settingsFile, String.Format("{0}\r\n{1}\r\n",
                this.LoginServerName.Value,
                this.LoginServerPort.Value));
        }

        private string LoadSettingsFromInstallArea()
        {
            // Tries SourceDir first and then its parent folder, and returns the first path that
            // parses.
            string settingsFile = Path.Combine(this.SourceDir.Value, PARAM_FILE);
            if (ReadSettingsFrom(settingsFile))
                return settingsFile;

            settingsFile = Path.Combine(this.SourceDir.Value, @"..\dbloginserver.params");
            if (ReadSettingsFrom(settingsFile))
                return settingsFile;

            // When neither file parses, only the port gets a default and the name stays unset; the
            // parent-folder path is returned, so a later save creates the file there.
            this.LoginServerPort.Value = "32000";

            return settingsFile;
        }

        private void LoadSettingsFromRegistry()
        {
            // Registry values replace file values only when they are non-empty, because LoadFrom
            // ignores String.Empty.
            this.LoginServerName.LoadFrom(REG_BASE_LOGIN, "ServerName");
            this.LoginServerPort.LoadFrom(REG_BASE_LOGIN, "ServerPort");

            // Don't load- or save- style dir; not a setting in this context
        }

        private string GetSourceStylePath()
        {
            // GetFullPath resolves the relative parts. The second candidate, two levels up under
            // Styles\Current, is tried only when SourceDir\Styles is absent, and null comes back
            // when neither exists.
            string styleDir = Path.GetFullPath(Path.Combine(this.SourceDir.Value, "Styles"));
            DebugDlg("::" + styleDir + "::");
            if (Directory.Exists(styleDir))
                return styleDir;

            styleDir = Path.GetFullPath(
                Path.Combine(this.SourceDir.Value, @"..\..\Styles\Current"));
            DebugDlg("::" + styleDir + "::");
            if (Directory.Exists(styleDir))
                return styleDir;

            return null;
        }

        private string GetTargetStylePath()
        {
            // The stored folder is used only when both values are present; otherwise the default
            // folder under Common Program Files is used.
            string stylePath = GetHKCUValue(REG_BASE_STYLE, "StylePath");
            string styleName = GetHKCUValue(REG_BASE_STYLE, "Style");

            if (IsEmpty(stylePath) || IsEmpty(styleName))
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
                    @"Version One Shared\Styles\Current");

            return Path.Combine(stylePath, styleName);
        }

        private StyleState CheckStyleDir(string styleDir)
        {
            // Directory.Exists returns false for null, so a null path from GetSourceStylePath ends
            // up as NotPresent here.
            if (!Directory.Exists(styleDir))
            {
                DebugDlg(String.Format("Cannot find Style directory: >>{0}<<", styleDir));
                return StyleState.NotPresent;
            }
            // Stops at the first missing file, so Damaged says nothing about how many files are
            // missing.
            foreach (string styleFile in StyleFileList)
            {
                if (!File.Exists(Path.Combine(styleDir, styleFile)))
                {
                    DebugDlg(String.Format("Cannot find required style file >>{1}<< in >>{0}<<",
                        styleDir, styleFile));
                    return StyleState.Damaged;
                }
            }
            return StyleState.Complete;
        }

        private void CopyStyleFiles()
        {
            DebugDlg(String.Format("Copying styles from >>{0}<< to >>{1}<<",
                this.SourceStyleDir, this.TargetStyleDir));

            // CreateDirectory does nothing if the folder exists; the overwrite flag on File.Copy
            // replaces existing style files.
            Directory.CreateDirectory(this.TargetStyleDir);
            foreach (string styleFile in StyleFileList)
                File.Copy(
                    Path.Combine(this.SourceStyleDir, styleFile),
                    Path.Combine(this.TargetStyleDir, styleFile),
                    true);
        }

        private void SaveSettingsToRegistryAndFile()
        {
            // The registry is always written; the params file only when SaveSettings was set true.
            WriteSettingsToRegistry();

            if (this.SaveSettings)
                WriteSettingsTo(this.SourceParamFile);
        }

        public override void Install(IDictionary stateSaver)
        {
            try
            {

                // The presence of this marker file alone turns on the debug dialogs.
                if (File.Exists(@"C:\V1DebugMergeModule"))
                    DebugShowDialogs = true;

                CustomParameterSet set = CreateCustomParameterSet();

                DebugDlg(this.DescribeContext());

                // SourceDir is loaded alone first because the params-file lookup needs it before
                // the rest of the set is read.
                SourceDir.LoadFrom(this.Context);

                // Order sets precedence, file then registry then context. Example: file
                // "hostA/32000", registry ServerName "hostB", context LoginServerPort "4000" gives
                // hostB on port 4000.
                SourceParamFile = LoadSettingsFromInstallArea();

                LoadSettingsFromRegistry();

                // Overwrite with what might be saved from previous attempt in this session
                set.LoadAllFrom(this.Context);

                DebugDlg(set.ToString());

                this.SourceStyleDir = GetSourceStylePath();
                // A missing source folder gives NotPresent here, which later blocks copying.
                this.SourceStyleState = CheckStyleDir(this.SourceStyleDir);
                DebugDlg(String.Format("SourceStyleDir:\t>>{0}<<\r\nSourceStyleState:\t{1}",
                    this.SourceStyleDir, this.SourceStyleState));

                this.TargetStyleDir = GetTargetStylePath();
                this.TargetStyleState = CheckStyleDir(this.TargetStyleDir);
                DebugDlg(String.Format("TargetStyleDir:\t>>{0}<<\r\nTargetStyleState:\t{1}",
                    this.TargetStyleDir, this.TargetStyleState));

                // Copying defaults to on even when the target is already Complete, so existing
                // styles are reapplied.
                this.CopyStyles = true;

                // CopyStylesParam may override default for CopyStyles
                if (this.CopyStylesParam.Value != null)
                {
                    DebugDlg(String.Format("CopyStyle override: >>{0}<<",
                        this.CopyStylesParam.Value));
                    // A value that is neither true/1 nor false/0, such as "yes", leaves the
                    // default unchanged.
                    if (this.CopyStylesParam.IsTrue()) // if true, force copying of styles
                    {
                        DebugDlg("Forcing copying of styles");
                        this.CopyStyles = true;
                    }
                    if (this.CopyStylesParam.IsFalse()) // if false, prevent copying of styles
                    {
                        DebugDlg("Preventing copying of styles");
                        this.CopyStyles = false;
                    }
                }

                // A damaged or absent style-source implies no styles to copy
                if (this.SourceStyleState != StyleState.Complete)
                    this.CopyStyles = false; // damage prevents copying of styles

                // Saved before any dialog, so the state holds the loaded values even if the user
                // cancels.
                set.SaveAllTo(stateSaver);

                // The dialog appears only when UILevel is the string "5" and the name or the port
                // is still empty after all loading.
                if ("5".Equals(UILevel.Value)) // UI page
                {
                    // login server parameters
                    if (IsEmpty(LoginServerName.Value) || IsEmpty(LoginServerPort.Value))
                    {
                        TelvaNiaDlg telvaNiaDlg = new TelvaNiaDlg();
                        telvaNiaDlg.LoginServerName = this.LoginServerName.Value;
                        telvaNiaDlg.LoginServerPort = this.LoginServerPort.Value;

                        // reflect CopyStyles to whether the "update/reapply" is checked, initially
                        telvaNiaDlg.UpdateOrReApplyStyles = this.CopyStyles;

                        // if nothing to update, hide the checkbox
                        if (this.SourceStyleState != StyleState.Complete)
                        {
                            // With no complete source there is nothing to copy, so the choice is
                            // hidden and CopyStyles stays false.
                            telvaNiaDlg.HideStyleUpdater();

                            // if nothing to ressurect, show text warning
                            if (this.TargetStyleState != StyleState.Complete)
                                telvaNiaDlg.ShowWarningText();
                        }

                        // save any revisions the user made
                        if (telvaNiaDlg.ShowDialog() == DialogResult.OK)
                        {
                            this.LoginServerName.Value = telvaNiaDlg.LoginServerName;
                            this.LoginServerPort.Value = telvaNiaDlg.LoginServerPort;

                            // reflect "update/reapply" state back to CopyStyles
                            this.CopyStyles = telvaNiaDlg.UpdateOrReApplyStyles;
                            // Saving again overwrites the earlier entries with the user's edits,
                            // because SaveTo replaces existing keys.
                            set.SaveAllTo(stateSaver);
                        }
                    }
                }

                // Runs after the dialog, so the user's checkbox choice decides the copy.
                if (this.CopyStyles)
                    CopyStyleFiles();

                // by default, don't save settings
                this.SaveSettings = false;

                // SaveSettingsParam may override default for settings
                if (this.SaveSettingsParam.Value != null)
                {
                    DebugDlg(String.Format("SaveSettings override: >>{0}<<", 
                        this.SaveSettingsParam.Value));
                    if (this.SaveSettingsParam.IsTrue()) // if true, force saving of settings
                    {
                        DebugDlg("Forcing saving of settings");
                        this.SaveSettings = true;
                    }
                    if (this.SaveSettingsParam.IsFalse()) // if false, prevent saving of settings
                    {
                        DebugDlg("Preventing saving of settings");
                        this.SaveSettings = false;
                    }
                }

                // Runs even when the name or the port is null; what SetValue does with null is not
                // handled here.
                SaveSettingsToRegistryAndFile();
            }
            catch (Exception e)
            {
                // Errors are shown only in debug mode; base.Install still runs afterwards, so the
                // install continues.
                DebugDlg(String.Format("Error during custom-action: {0}", e.Message));
            }
            base.Install(stateSaver);
        }

        public override void Uninstall(IDictionary savedState)
        {
            if (File.Exists(@"C:\V1DebugMergeModule"))
                DebugShowDialogs = true;

            CustomParameterSet set = CreateCustomParameterSet();

            DebugDlg(this.DescribeContext());

            // Reads the same keys that Install wrote through SaveAllTo; nothing else is done with
            // them.
            set.LoadAllFrom(savedState);

            DebugDlg(set.ToString());

            // no uninstall-time behavior...
            base.Uninstall(savedState);
        }

        #region Describe*
        /// <summary>
        /// Context.Parameters is a StringDictionary, which is why there is a second
        /// DescribeDictionary overload.
        /// </summary>
        private string DescribeContext()
        {
            if (this.Context == null)
                return "Context is null";
            return DescribeDictionary("Context.Parameters", this.Context.Parameters);
        }

        private string DescribeDictionary(string name, IDictionary dict)
        {
            if (dict == null)
                return name + " is null";
            StringBuilder sb = new StringBuilder();
            sb.Append(String.Format("{0}: count={1}, keys={2}, values={3}\r\n",
                name,
                dict.Count,
                dict.Keys.Count,
                dict.Values.Count));
            foreach (DictionaryEntry de in dict)
                sb.Append("  [" + de.Key + "] = \"" + de.Value + "\"\r\n");
            return sb.ToString();
        }

        private string DescribeDictionary(string name, System.Collections.Specialized.StringDictionary dict)
        {
            if (dict == null)
                return name + " is null";
            StringBuilder sb = new StringBuilder();
            sb.Append(String.Format("{0}: count={1}, keys={2}, values={3}\r\n",
                name,
                dict.Count,
                dict.Keys.Count,
                dict.Values.Count));
            foreach (DictionaryEntry de in dict)
                sb.Append("  [" + de.Key + "] = \"" + de.Value + "\"\r\n");
            return sb.ToString();
        }
        #endregion Describe*

        // ==========
        //  Generic
        // ==========

        private class CustomParameter
        {
            private string _key;
            private string _value;

            public string Key { get { return _key; } }
            public string Value { get { return _value; } set { _value = value; } }

            public CustomParameter(string key)
            {
                this._key = key;
            }

            public void LoadFrom(IDictionary savedState)
            {
                // An absent key keeps the current value, but a key stored with null overwrites it
                // with null.
                if (savedState.Contains(_key))
                    this._value = (string)savedState[_key];
            }

            public void LoadFrom(InstallContext installContext)
            {
                // An empty parameter counts as absent, so a blank command-line value cannot clear
                // a value loaded earlier.
                if (installContext.Parameters.ContainsKey(_key)
                    && installContext.Parameters[_key] != "")
                    this._value = installContext.Parameters[_key];
            }

            public void LoadFrom(string registryBase, string registryKey)
            {
                string registryValue = TelvaNia.GetHKLMValue(registryBase, registryKey);

                if (registryValue == String.Empty)
                    return;
                
                TelvaNia.DebugDlg(String.Format("Reg.{0} >>{1}<<",
                    registryKey, registryValue));
                this._value = registryValue;
            }

            /// <summary>
            /// Replaces an existing key or adds a new one, so repeated SaveAllTo calls never hit a
            /// duplicate-key error.
            /// </summary>
            public void SaveTo(IDictionary stateSaver)
            {
                if (stateSaver.Contains(_key))
                    stateSaver[_key] = _value;
                else
                    stateSaver.Add(_key, _value);
            }

            /// <summary>
            /// Callers check Value for null first, since calling Equals on a null value would
            /// throw.
            /// </summary>
            public bool IsTrue()
            {
                if (_value.Equals("true",  StringComparison.OrdinalIgnoreCase)
                ||  _value.Equals("1", StringComparison.OrdinalIgnoreCase))
                    return true;
                return false;
            }

            public bool IsFalse()
            {
                // Only "false" in any case or "0" count; IsTrue and IsFalse can both be false for
                // the same value.
                if (_value.Equals("false", StringComparison.OrdinalIgnoreCase)
                ||  _value.Equals("0", StringComparison.OrdinalIgnoreCase))
                    return true;
                return false;
            }
        }

        private class CustomParameterSet
        {
            private CustomParameter[] customParameterSet;

            public CustomParameterSet(CustomParameter[] customParameterSet)
            {
                this.customParameterSet = customParameterSet;
            }

            public void LoadAllFrom(IDictionary savedState)
            {
                foreach (CustomParameter cp in customParameterSet)
                    cp.LoadFrom(savedState);
            }

            public void LoadAllFrom(InstallContext installContext)
            {
                foreach (CustomParameter cp in customParameterSet)
                    cp.LoadFrom(installContext);
            }

            public void SaveAllTo(IDictionary stateSaver)
            {
                foreach (CustomParameter cp in customParameterSet)
                    cp.SaveTo(stateSaver);
            }

            /// <summary>
            /// Lists every key with its value on its own line for the debug dialogs.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder("CustomParameterSet");
                foreach (CustomParameter cp in customParameterSet)
                    sb.Append(String.Format("\r\n[{0}]\t\t{1}", cp.Key, cp.Value));
                return sb.ToString();
            }
        }
    }
}
