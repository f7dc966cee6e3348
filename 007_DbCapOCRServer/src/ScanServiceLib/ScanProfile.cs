namespace ScanServiceLib
{
    /// <summary>
    /// A scanner profile (&lt;name&gt;.dbcs in the profile folder): which OCR properties files go with
    /// it and how a deposited file is unpacked. Read takes "Name=Value" lines named as the fields.
    /// </summary>
    public class ScanProfile
    {
        /// <summary>OCR properties file (ABFRProperties) for laser-printed pages, in the profile folder.</summary>
        public string LaserPropertiesName = "";
        /// <summary>OCR properties file for the dot-matrix pass of a template's extraction.</summary>
        public string DotMatrixPropertiesName = "";
        /// <summary>A DbCaptureConstants.UnpackedImageFormat value; any other keeps each page's own kind.</summary>
        public int UnpackedFormat = 0;
        /// <summary>1: OCR each page from the deposited master file rather than from its unpacked image.</summary>
        public int OCRFromMaster = 0;

        public bool Read(string filename, ref string strerrmsg)
        {
            return PropertiesFile.Read(this, filename, ref strerrmsg);
        }
    }
}
