using FREngine;

namespace ScanServiceLib
{
    /// <summary>
    /// OCR engine settings for one kind of print (laser or dot-matrix), read from "Name=Value" lines
    /// named as the fields. Switches are "1"/"TRUE" or "0"/"FALSE"; empty leaves the engine's default.
    /// </summary>
    public class ABFRProperties
    {
        public string Language = "", PredefinedLanguage = "", FastMode = "", BalancedMode = "";
        public string PAFlexiFormsDA = "", PADetectBarcodes = "", PARemoveTexture = "", PAFastObjectsExtraction = "";
        public string PAFullTextIndexDA = "", PARemoveGarbage = "", PAProhibitColorImage = "", PADetectPorousText = "";
        public string PADetectMatrixPrinter = "", PARemoveGeometricalDistortions = "", PADetectPictures = "", PADetectTables = "";
        public string PADetectVectorGraphics = "", PADetectSeparators = "", PAProhibitModelAnalyses = "", PAProhibitDoublePageMode = "";
        public string PANoShadowMode = "", PATableSplitOnlyBySeparators = "", PTtableSingleLinePerCell = "";
        public string UnpackOverwriteResolution = "", UnpackXResolutionToOverwrite = "", UnpackYResolutionToOverwrite = "";
        public string UnpackPIRotation = "", UnpackPICorrectSkewMode = "", UnpackPIDiscardColorImage = "";
        /// <summary>One engine text type (a power of two); DbCaptureConstants.OCRMode.TextTypes_Default is normal print.</summary>
        public int OCRType = (int)DbCapOCRServer.DbCaptureConstants.OCRMode.TextTypes_Default;
        /// <summary>Pixel sizes and resolution for rescaling pages; 0 leaves them as they are.</summary>
        public int RescaleImageDPI = 0, MaxDimension = 0, TargetShortDimension = 0, TargetLongDimension = 0;
        public SourceContentReuseModeEnum m_crm_mode = SourceContentReuseModeEnum.SCRM_Auto;

        public bool Read(string filename, ref string strerrmsg)
        {
            return PropertiesFile.Read(this, filename, ref strerrmsg);
        }
    }
}
