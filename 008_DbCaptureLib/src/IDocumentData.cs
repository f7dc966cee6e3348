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

namespace DbCaptureLib
{
    /// <summary>
    /// A document's pseudo field, line pseudo or doc end mark: a named value at a place on a page.
    /// </summary>
    public class DocumentPseudo : IDocumentData
    {
        public string Name { get; set; } = "";
        public string Value { get; set; } = "";
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int DataLocation { get; set; }
    }
}
