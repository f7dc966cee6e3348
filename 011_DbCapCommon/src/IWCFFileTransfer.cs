namespace DbCapCommon
{
    using System.ServiceModel;

    /// <summary>
    /// A service contract that has 2 methods, that is, methods to receive and to send a file between server and client.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IWCFFileTransfer
    {
        #region METHODS

        /// <summary>
        /// The method, available at the service side, to receive a file from the client.
        /// </summary>
        /// <param name="info">The runtime params passed from the client.</param>
        [FaultContract(typeof(DbCapWCFException))]
        [OperationContract(IsOneWay = false)]
        void wcfPutFile(RemoteFileInfo info);
        
        /// <summary>
        /// The method, available at the service side, to send a file to the client.
        /// </summary>
        /// <param name="pageidx">The runtime params passed from the client. In the use scenario, it is the index of the page to view or the code of a document.</param>
        [FaultContract(typeof(DbCapWCFException))]
        [OperationContract(IsOneWay = false)]
        RemoteFileInfo wcfGetFile(DocumentImageRequest pageidx);
        
        #endregion
    }
}
