/*
 * Empties a VBA collection by removing its items one position at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VBA;
using System.ServiceModel;
using System.Windows.Forms;

namespace DbCaptureLib {
    public class VBCOMSupport {
        public static void PurgeCollection(VBA.Collection col) {
            int collectionCount = col.Count();
            // Counting down from Count to 1 keeps every remaining 1-based position valid as items
            // are removed.
            for (int i = collectionCount;i >= 1;i--) {
                object pos = i;
                col.Remove(ref pos);
            }

        }


    }
}
