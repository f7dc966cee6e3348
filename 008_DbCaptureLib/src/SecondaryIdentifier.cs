namespace DbCaptureLib
{
    /// <summary>
    /// The document's secondary identifier: a PrimaryIdentifier that can be switched off.
    /// </summary>
    public class SecondaryIdentifier : PrimaryIdentifier
    {
        public bool Enabled { get; set; }
    }
}
