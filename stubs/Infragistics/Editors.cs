// Stands in for the Infragistics Win controls: the plain editors, labels, buttons, status bar and
// progress bar, as the WinForms controls they extend.
using System.ComponentModel;
using System.Windows.Forms;

namespace Infragistics.Win.Misc
{
    public class UltraLabel : Label
    {
        public Appearance Appearance { get; set; }
    }

    public class UltraButton : Button
    {
    }
}

namespace Infragistics.Win.UltraWinEditors
{
    public class UltraTextEditor : TextBox, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class UltraCheckEditor : CheckBox
    {
    }
}

namespace Infragistics.Win.UltraWinStatusBar
{
    public class UltraStatusBar : StatusBar
    {
    }
}

namespace Infragistics.Win.UltraWinProgressBar
{
    public class UltraProgressBar : ProgressBar
    {
    }
}
