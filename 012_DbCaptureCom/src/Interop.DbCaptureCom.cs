/*
 * Defines a GUID-tagged enum that selects one of two recognition engines.
 */
namespace DbCaptureCom {
    
    
    [System.Runtime.InteropServices.GuidAttribute("753B2500-2D1C-4848-A237-C454EBEA1C28")]
    public enum ReconitionEngineEnum {
        
        /// <summary>
        /// Numbering starts at 1, so the default 0 names no engine.
        /// </summary>
        DB_Scansoft = 1,
        
        DB_ABBYY = 2,
    }
}
