/*
 * Starts the desktop tool: Main turns on visual styles, applies an optional skin and then runs the
 * service management form. ApplyStyling builds a style folder from a default, lets machine-wide
 * and then per-user registry values override it, and loads the skin file if it is present. It also
 * writes logo and icon paths into the in-memory app settings.
 */
using System;
using System.Configuration;
using System.IO;
using System.Management;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Microsoft.Win32;
using SkinSoft.VisualStyler;
using SkinSoft.VisualStyler.Licensing;

namespace DbCapCommsConfig
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
            // Passing false means only the BranchLogo setting is written here, never
            // ApplicationIcon.
            ApplyStyling("DbCapCommsConfig.Properties.skin", false);
			Application.Run(new frmServicesManage());
		}

		//add skinning
		public static bool ApplyStyling(string resourceName, bool loadFavIcon)
		{
			RegistryKey userKey;
			userKey = Registry.CurrentUser.CreateSubKey("Styles");

			var styleRootPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
			var stylePath = Path.Combine(styleRootPath, @"Version One Shared\Styles");
			var styleName = "Current";

			RegistryKey macKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Version One\Style");
			if (macKey != null)
			{
				stylePath = (string) macKey.GetValue("StylePath", stylePath);
				styleName = (string) macKey.GetValue("Style", styleName);
				macKey.Close();
			}

			// The user key is read after the machine key, so its values win, and a value missing
			// from a key keeps the earlier result. For example, a machine Style of "Blue" and no
			// user key give ...\Version One Shared\Styles\Blue.
			RegistryKey currentUserKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Version One\Style");
			if (currentUserKey != null)
			{
				stylePath = (string) currentUserKey.GetValue("StylePath", stylePath);
				styleName = (string) currentUserKey.GetValue("Style", styleName);
				currentUserKey.Close();
			}

			if (!String.IsNullOrEmpty(stylePath) && !String.IsNullOrEmpty(styleName))
			{
				stylePath = Path.Combine(stylePath, styleName);
				var controlFile = Path.Combine(stylePath, "Controls.isl");
				var formsFile = Path.Combine(stylePath, "Forms.vssf");

				// Apply styling if the file exists.
				if (File.Exists(formsFile))
				{
					VisualStyler vs = new VisualStyler();
					ResourceManager resources = new ResourceManager(resourceName, Assembly.GetExecutingAssembly());
					if (vs != null && resources != null)
					{
						// The skin loads only if the embedded resource yields a license object;
						// otherwise default rendering stays.
						vs.License = (VisualStylerLicense) resources.GetObject("visualStyler1.License");
						if (vs.License != null)
						{
							vs.TargetControls = (TargetControls.Form | TargetControls.Dialogs);
							vs.LoadVisualStyle(formsFile);
						}
					}
				}

				// Mono's AppSettings is read-only and refuses these in-memory settings.
				try
				{
					if (loadFavIcon)
					{
						ConfigurationManager.AppSettings.Set("ApplicationIcon", Path.Combine(stylePath, "favicon.ico"));
					}
					ConfigurationManager.AppSettings.Set("BranchLogo", Path.Combine(stylePath, "masterlogo.jpg"));
				}
				catch (NotSupportedException)
				{
				}
			}

			return false;
		}
	}
}
