// Part of the DbLogin client library stand-in: the plain dialog its forms are laid out on, labelled
// rows above OK (and Cancel) buttons.
using System.Drawing;
using System.Windows.Forms;

namespace DbLoginLib
{
    public class DialogForm : Form
    {
        private int top = 12;

        public DialogForm(string title)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 0);
        }

        internal void AddRow(string label, Control control)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, top + 3), Size = new Size(120, 20) });
            control.Location = new Point(140, control is Label ? top + 3 : top);
            control.Width = 208;
            Controls.Add(control);
            top += 28;
        }

        /// <summary>Adds OK, and Cancel when asked; OK closes with DialogResult.OK unless its Click handlers set another.</summary>
        internal Button AddButtons(bool cancel)
        {
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(cancel ? 192 : 273, top + 8) };
            Controls.Add(ok);
            AcceptButton = ok;
            if (cancel)
            {
                Button no = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, top + 8) };
                Controls.Add(no);
                CancelButton = no;
            }
            ClientSize = new Size(360, top + 44);
            return ok;
        }
    }
}
