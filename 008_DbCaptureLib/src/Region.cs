namespace DbCaptureLib
{
    /// <summary>
    /// A zone on a page.
    /// </summary>
    public class Region
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
