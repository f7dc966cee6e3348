namespace DbCaptureLib
{
    /// <summary>
    /// The items of the engine's open queue entry (COMGet/SetQueueEntryData*), numbered in the
    /// order QueueEntry.RefreshFromCOM_DLLMethod reads them.
    /// </summary>
    public enum QeDataIndex
    {
        Version = 1, Docid, ScannerProfile, DbCaptureProfile, OcrPerformed, OcrConfidence,
        OcrMinConfidence, DateScanned, DateModified, TemplateIdentified, PageCount, ValidationScript,
        ExportScript, Template_DisplayName, TemplateIdFormat, TemplateCountry, TemplateType,
        TemplateSubType, TemplateIdentifier, PrimaryLeft, PrimaryTop, PrimaryWidth, PrimaryHeight,
        PrimaryPage, PrimaryText, SecondaryLeft, SecondaryTop, SecondaryWidth, SecondaryHeight,
        SecondaryPage, SecondaryText, SecondaryIdentifier, DataExtracted, DataValid,
        ManualCheckNeeded, ManuallyAccepted, RejectExtract, Status, Slot, OcrRequest, CaptureState
    }

    /// <summary>
    /// The items of one engine tag (COMGet/SetTagData*).
    /// </summary>
    public enum eDbEngineTagDataParam
    {
        dbepName = 1, dbepValue, dbepStatus, dbepStatusMessage, dbepLeft, dbepTop, dbepWidth,
        dbepHeight, dbepDataType, dbepDataLocation, dbepDataEntryType
    }

    /// <summary>
    /// The engine's data location sentinel: -100, the "use the field's own location" value that
    /// Extraction starts with.
    /// </summary>
    public enum eDbEngineDataLocation
    {
        dbdlUseDefaultProperty = -100
    }
}
