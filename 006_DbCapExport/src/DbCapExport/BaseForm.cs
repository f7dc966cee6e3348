using System;
using System.Drawing;
using System.Windows.Forms;
using V1DocumentList;

namespace DbCapExport
{
	public class BaseForm : System.Windows.Forms.Form
	{
		public BaseForm()
		{		
			try
			{
				// Reads the icon from the running executable, so every derived window shows the
				// application's icon.
				this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
			}
			catch {
				// this is a little risky. Will probably mask errors but at least app will come up without icon.
			}
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// BaseForm
			// 
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Name = "BaseForm";
			this.Load += new System.EventHandler(this.BaseForm_Load);
			this.ResumeLayout(false);
		}

		private void BaseForm_Load(object sender, System.EventArgs e)
		{
		
		}
	}
}
