using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace DbCapCommon
{
    /// <summary>
    /// A file sent through IWCFFileTransfer: the document id and file name travel as headers, the
    /// content as the body stream (the server puts it in the queue folder of the document).
    /// </summary>
    [MessageContract]
    public class RemoteFileInfo : IDisposable
    {
        [MessageHeader(MustUnderstand = true)]
        public int DocId;

        [MessageHeader(MustUnderstand = true)]
        public string FileName;

        [MessageHeader(MustUnderstand = true)]
        public long Length;

        [MessageBodyMember(Order = 1)]
        public Stream FileByteStream;

        public void Dispose()
        {
            if (FileByteStream != null)
            {
                FileByteStream.Close();
                FileByteStream = null;
            }
        }
    }

    /// <summary>
    /// Asks IWCFFileTransfer.wcfGetFile for a page image of a document.
    /// </summary>
    [MessageContract]
    public class DocumentImageRequest
    {
        [MessageBodyMember]
        public int DocId;

        [MessageBodyMember]
        public int PageIndex;
    }

    /// <summary>
    /// The fault detail IWCFFileTransfer sends when a file cannot be stored or read.
    /// </summary>
    [DataContract]
    public class DbCapWCFException
    {
        [DataMember]
        public string Message;
    }
}
