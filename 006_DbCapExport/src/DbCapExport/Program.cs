/*
 * Starts the export application. It loads localized UI and message resources, enables visual
 * styles, applies the skin and widens the allowed TLS protocols. It then runs frmDocumentList with
 * the command-line arguments until that form closes. Any exception that reaches the outer handler
 * is shown in a warning box, after which Main returns.
 */
using System;
using System.Windows.Forms;

using ZALBEREN.Globalization;

using Microsoft.Win32;

using SyriRia;
using System.Configuration;
using System.Net;
using System.Security.Authentication;

namespace DbCapExport
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            try
            {
                // Localization is set before the UI and message resources are loaded, and all of
                // it runs before the form is constructed.
                UIFactory.SetLocalization();
                UIFactory.Instance.InitializeResource();
                MessageFactory.Instance.InitializeResource();

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);


                // apply styles

                // Check for a skinning directory
                RegistryKey regkey = Registry.CurrentUser.CreateSubKey(ConfigurationManager.AppSettings["StyleRegistryPath"]);

                string stylename = (string)regkey.GetValue("Style");
                string stylepath = (string)regkey.GetValue("StylePath");

                // apply styling
                V1Styling.ApplyStyling("DbCapExport.Properties.skin", false);

                //Add TLS 1.2 support
                try
                {
                    // The |= adds TLS 1.1 and 1.2 to the protocols already enabled rather than
                    // replacing them. A failure is only written to the console, so startup
                    // continues.
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11;
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed to add TLS 1.2 as security protocol: " + ex.Message);
                }

                Application.Run(new frmDocumentList(args));

            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString(),
                    "DbCapture Export",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning );
            }
        }
    }
}
