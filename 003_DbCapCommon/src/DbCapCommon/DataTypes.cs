namespace DbCapCommon
{
    /// <summary>
    /// Data locations of a field or tag: a page number (0 and up) or one of these markers. The
    /// numbers are the ones the engine and the template files use (0 front, -1 last page, -3 and
    /// -4 the knowledge base, -10 and -11 the second side of the first and last sheets); -100
    /// means the profile's setting applies.
    /// </summary>
    public enum eDocumentDataLocation
    {
        dlFirstPage = 0,
        dlLastPage = -1,
        dlEntry = -2,
        dlExpertAll = -3,
        dlExpertPage = -4,
        dlExpertSingle = -5,
        dlFirstPageArchive = -10,
        dlLastPageArchive = -11,
        dlUseDefaultProperty = -100,
    }

    /// <summary>
    /// A tag data type of -100 means the field's own type applies.
    /// </summary>
    public enum eDocumentDataType
    {
        dtUseDefault = -100,
    }

    /// <summary>
    /// The data entry types of a field or tag, in the order the tag describes them; -100 means
    /// the profile's setting applies.
    /// </summary>
    public enum DataEntryTypes
    {
        edtString = 0,
        edtNumeric,
        edtDefaultDate,
        edtDefaultAmount,
        edtPostcode,
        edtUSADate1,
        edtUSADate2,
        edtUSADate3,
        edtUSADate4,
        edtUSADate5,
        edtUSADate6,
        edtUSADate7,
        edtUSADate8,
        edtUSAAmount,
        edtAlphaNumeric,
        edtUseDefault = -100,
    }

    /// <summary>
    /// Tag data types compared with a tag's int DataType, so they are int constants.
    /// </summary>
    public static class DataTypes
    {
        public const int Table = 100;
    }
}
