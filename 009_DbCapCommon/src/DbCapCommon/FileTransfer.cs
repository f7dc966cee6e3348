using System;
using System.IO;

namespace DbCapCommon
{
    /// <summary>
    /// Uploads a file into a document's queue folder on the server through the IWCFFileTransfer
    /// channel that wcfClientService opened. False, with the error text, when it fails.
    /// </summary>
    public static class FileTransfer
    {
        public static bool UploadFile(object filetransfer, int docid, string sourcepath, string destname, ref string strerrmsg)
        {
            try
            {
                using (FileStream stream = File.OpenRead(sourcepath))
                {
                    return UploadFile(filetransfer, docid, stream, destname, ref strerrmsg);
                }
            }
            catch (Exception ex)
            {
                strerrmsg = Globals.FormattedErrorMessage(ex);
                return false;
            }
        }

        public static bool UploadFile(object filetransfer, int docid, Stream source, string destname, ref string strerrmsg)
        {
            try
            {
                RemoteFileInfo info = new RemoteFileInfo();
                info.DocId = docid;
                info.FileName = destname;
                info.Length = source.Length;
                info.FileByteStream = source;
                ((IWCFFileTransfer)filetransfer).wcfPutFile(info);
                return true;
            }
            catch (Exception ex)
            {
                strerrmsg = Globals.FormattedErrorMessage(ex);
                return false;
            }
        }
    }
}
