using DbAuditDLL;
using DbAuditServer;
using System;
using System.IO;

namespace DbCapOCRServer {
  // The Globals class holds global variables used by the threads, the
  // initialisation code and general utility functions.
  public class Globals {
    // the lock object protects concurrent access by threads to shared resources
    public static object gblogmessagelock = new object();
    /// <summary>
    /// Guards database updates shared between threads.
    /// </summary>
    public static object dbaseupdatelock = new object();

    // the terminating flag is set to indicate to background threads that they should close down
    public static bool gbterminateapp = false;

    // the path to the server
    public static string gbappdirectory = "";

    public static string gbloglevel;

    // the document processor threads
    public static DocProcessor[] gbprocessors;

    #region PageRangeConst

    public enum PageRangeConst { CONST_FRONT_PAGE = 0x0001, CONST_BACK_PAGE = 0x0002, CONST_MID_PAGE = 0x0004, CONST_REVERSE_SIDE = 0x0008 }

    #endregion

    // The logMessage member writes a message to the standard output
    // prepended by the current system time

    public static void LogMessage(string message) {
      string timeStr = "";
      DateTime thisTime = System.DateTime.Now;
      System.Globalization.CultureInfo ClsCultureinfo = null; 
      try {
        // Falls back to the invariant culture if en-GB cannot be created; hh is a 12-hour clock
        // with no AM/PM.
        ClsCultureinfo = System.Globalization.CultureInfo.CreateSpecificCulture("en-GB");
      } catch { ClsCultureinfo = System.Globalization.CultureInfo.CreateSpecificCulture(""); }
      timeStr = thisTime.ToString("dd/MM/yyyy hh:mm:ss", ClsCultureinfo);
      System.Console.WriteLine(timeStr + " " + message);

      // also written to the log file when the log level is 1
      if (!string.IsNullOrEmpty(gbloglevel) && gbloglevel == "1") {
        lock (Globals.gblogmessagelock) {
          AppendTextToFile(gbappdirectory + V1ServiceMgr.ServiceGlobals.ServiceName + ".log", timeStr + " " + message);
        }
      }
    }

    /// <summary>
    /// Failures are swallowed and reported only as false, so a logging error never stops the
    /// caller.
    /// </summary>
    public static bool AppendTextToFile(string filename, string message) {
      try {
        System.IO.File.AppendAllText(filename, message + "\r\n");
        return true;
      } catch (Exception) {
        return false;
      }
    }
  }
}
