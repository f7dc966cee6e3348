// Stand-in for DbMailSend.exe, started by LicenseAlerter (007) as
//   DbMailSend.exe -O <DbMail.ini> -T <distribution list> -b <address> -s <subject> -H <html file> <text file>
// It sends nothing: the mail (To from the list, one address a line; Bcc; Subject; the text and HTML
// bodies) is written as a .eml file to the Outbox folder that DbMail.ini names ("Outbox=<folder>",
// relative to the ini), else to Outbox beside this exe.
using System;
using System.IO;
using System.Linq;

class DbMailSend
{
    static int Main(string[] args)
    {
        string ini = null, distrib = null, bcc = "", subject = "", html = null, text = null;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "-O": ini = args[++i]; break;
                case "-T": distrib = args[++i]; break;
                case "-b": bcc = args[++i]; break;
                case "-s": subject = args[++i]; break;
                case "-H": html = args[++i]; break;
                default: text = args[i]; break;
            }
        }
        string outbox = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Outbox");
        if (ini != null && File.Exists(ini))
        {
            foreach (string line in File.ReadAllLines(ini).Where(l => l.Trim().StartsWith("Outbox=", StringComparison.OrdinalIgnoreCase)))
                outbox = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(ini)), line.Trim().Substring(7).Trim());
        }
        string to = distrib != null && File.Exists(distrib)
            ? string.Join(", ", File.ReadAllLines(distrib).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith(";")))
            : "";
        Directory.CreateDirectory(outbox);
        string file = Path.Combine(outbox, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".eml");
        File.WriteAllText(file,
            "To: " + to + "\r\nBcc: " + bcc + "\r\nSubject: " + subject + "\r\nMIME-Version: 1.0\r\n" +
            "Content-Type: multipart/alternative; boundary=\"DbMailSend\"\r\n\r\n" +
            "--DbMailSend\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" + (text != null ? File.ReadAllText(text) : "") + "\r\n" +
            "--DbMailSend\r\nContent-Type: text/html; charset=utf-8\r\n\r\n" + (html != null ? File.ReadAllText(html) : "") + "\r\n" +
            "--DbMailSend--\r\n");
        Console.WriteLine("Mail written to " + file);
        return 0;
    }
}
