using System;
using System.IO;
using System.Reflection;

namespace ScanServiceLib
{
    /// <summary>
    /// Reads the "Name=Value" lines of a scan profile or OCR properties file into the public fields
    /// of the same name (any case). Blank lines, [section] lines and lines starting with ';' are
    /// skipped, as are names the class does not hold; a number or enum value that does not parse
    /// fails the read.
    /// </summary>
    internal static class PropertiesFile
    {
        public static bool Read(object target, string filename, ref string strerrmsg)
        {
            try
            {
                foreach (string rawline in File.ReadAllLines(filename))
                {
                    string line = rawline.Trim();
                    int eq = line.IndexOf('=');
                    if (eq <= 0 || line.StartsWith(";") || line.StartsWith("["))
                    {
                        continue;
                    }
                    FieldInfo field = target.GetType().GetField(line.Substring(0, eq).Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (field == null)
                    {
                        continue;
                    }
                    string value = line.Substring(eq + 1).Trim();
                    if (field.FieldType == typeof(string))
                        field.SetValue(target, value);
                    else if (field.FieldType.IsEnum)
                        field.SetValue(target, Enum.Parse(field.FieldType, value, true));
                    else
                        field.SetValue(target, Int32.Parse(value));
                }
                return true;
            }
            catch (Exception ex)
            {
                strerrmsg = ex.Message;
                return false;
            }
        }
    }
}
