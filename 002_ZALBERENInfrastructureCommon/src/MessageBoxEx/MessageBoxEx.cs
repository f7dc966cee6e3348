/*
 * Shows a message box with only an OK button and the error icon, and returns once the user closes
 * it.
 */
using System.Windows.Forms;

namespace ZALBEREN.Infrastructure.Common.MessageBoxEx
{
    public static class MessageBoxEx
    {
        public static void ShowErrorMessage(string message, string title)
        {
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
