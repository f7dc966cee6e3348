namespace DbCaptureLib
{
    /// <summary>
    /// A template's line data propagation rule, kept as the text the template file holds.
    /// </summary>
    public class LineDataRule
    {
        public string PropagateFrom { get; set; } = "";
        public string PropagateTo { get; set; } = "";
        public string PropagateRows { get; set; } = "";
    }
}
