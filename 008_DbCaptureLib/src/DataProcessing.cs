using System.Collections.Generic;
using DbCapCommon;

namespace DbCaptureLib
{
    public static class DataProcessing
    {
        /// <summary>
        /// Packs line headers for a client: their count, then 10 strings a header in the order the
        /// engine hands them over (Document.RefreshLineHeaderDataFromCOM_DLLMethod): name, display
        /// name, data type, flags, validation level, hidden, read-only, pattern override, pattern,
        /// pattern mode.
        /// </summary>
        public static IEnumerable<string> GetLineHeaderData(List<LineHeader> lineheaders)
        {
            List<string> list = new List<string>();
            list.Add(lineheaders.Count.ToString());
            foreach (LineHeader lh in lineheaders)
            {
                list.Add(lh.Name);
                list.Add(lh.DisplayName);
                list.Add(lh.DataType.ToString());
                list.Add(lh.Flags.ToString());
                list.Add(lh.InternalValidationLevel.ToString());
                list.Add(lh.Hidden.ToString());
                list.Add(lh.ReadOnlyData.ToString());
                list.Add(lh.PatternAllowOverride.ToString());
                list.Add(lh.Pattern);
                list.Add(lh.PatternMode.ToString());
            }
            return list;
        }
    }
}
