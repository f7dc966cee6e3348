// Stand-in for Windows Notepad (notepad.exe), which DbCapExport (006) starts on a failed document's
// log; notepad.sh, built as notepad.exe, runs this window. It only shows the file named on its
// command line: a window titled with the file's name and a multiline, scrolling text box holding its
// text. No editing menus, no saving.
using System;
using System.IO;
using System.Windows.Forms;

static class Notepad
{
    [STAThread]
    static void Main(string[] args)
    {
        string file = string.Join(" ", args); // the whole command line names the file, as Notepad reads it
        Form form = new Form { Text = Path.GetFileName(file) + " - Notepad", Width = 640, Height = 480 };
        form.Controls.Add(new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Text = File.ReadAllText(file) });
        Application.Run(form);
    }
}
