using System;
using System.IO;

namespace DbCapCommon
{
    public class FileHandler
    {
        /// <summary>
        /// The file &lt;temp&gt;\&lt;foldertitle&gt;\&lt;prefix&gt;&lt;extension&gt;, so repeated
        /// calls name the same file and callers append to it. The folder is created when missing;
        /// null when it cannot be.
        /// </summary>
        public static string GetTempFileName(string prefix, string extension, string foldertitle)
        {
            try
            {
                string folder = Path.Combine(Path.GetTempPath(), foldertitle);
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, prefix + extension);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes the file if it is there; false when it could not be deleted.
        /// </summary>
        public static bool DeleteFile(string filename)
        {
            try
            {
                if (File.Exists(filename))
                    File.Delete(filename);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
