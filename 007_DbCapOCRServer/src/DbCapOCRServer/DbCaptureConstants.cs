namespace DbCapOCRServer
{
  /// <summary>
  /// Queue values the OCR server reads and writes. DocType is the deposit type (formerly
  /// Globals.DepositTypes: DT_DL, DT_PDF, DT_TIF, DT_JPG), as DbCapUtil's DEPOSIT sends it.
  /// </summary>
  public static class DbCaptureConstants {
    /// <summary>capture_state; the OCR server itself writes 1 (no template found) or 2 (template found).</summary>
    public enum CaptureState { Capture_none = 0, Capture_failed = 3, Capture_force_ocr = 4 }

    public enum DocType { dType_DL = 1, dType_Abbyy = 2, dType_Tiff = 3, dType_Jpeg = 4 }

    /// <summary>ScanProfile.UnpackedFormat; 0 keeps black-and-white pages as G4 TIFF and colour pages as JPEG.</summary>
    public enum UnpackedImageFormat { eTIFFG4 = 1, eTIFFJPG = 2 }

    /// <summary>Engine text types; the default is normal print.</summary>
    public enum OCRMode { TextTypes_Default = 1 }

    /// <summary>Template types; forms (256) keep the raw identifier as their folder name.</summary>
    public enum AnalysisType { eDataCapture_Forms = 256 }
  }
}
