namespace DbCaptureLib
{
    /// <summary>
    /// These are the positional members that PrimaryIdentifier also exposes.
    /// </summary>
    public interface IDocumentData
    {
        string Name { get; set; }
        string Value { get; set; }
        int Left {get;set;}
        int Top { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        int DataLocation { get; set; }
    }

}
