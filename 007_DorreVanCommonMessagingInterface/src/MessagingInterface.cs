using System;
using DorreVan.Common.Messaging.Messages;

namespace DorreVan.Common.Messaging.Interface
{
    /// <summary>
    /// This delegate is called by the MessagingServer in case of internal exceptions.
    /// This is typically for fatal problems in which the server cannot recover from.
    /// Use the InternalError event for underlying logging subsytem errors this this section does not include regular transient messages sent by the server to the analyzer.
    /// </summary>
    /// <param name="cause">The underlying exception that cuased the corruption.</param>
    public delegate void InternalErrorDelegateType(System.Exception cause);

    /// <summary>
    /// The Server interface to be used by the analyzre
    /// </summary>
    public abstract class IMessagingServer
    {
        /// <summary>
        /// Server consumers should listen to this event to be aware of internal corruptions.
        /// They should note the issue and restart the server.
        /// </summary>
        public abstract event InternalErrorDelegateType InternalError;

        /// <summary>
        /// This function is used to get alerts
        /// </summary>
        /// <param name="ClientID">Encrypted form of the Client ID</param>
        /// <param name="MsgFilter">Message Filter</param>
        /// <param name="FilterCallBack">Callback invoked for alerts</param>
        public abstract void SubscribeForEvents(string ClientID, MessageFilter MsgFilter, MessageAlert FilterCallBack);

        /// <summary>
        /// This function connects to the mesaging messages
        /// </summary>
        /// <returns>string</returns>
        public abstract string Connect();

        /// <summary>
        /// This function is used to disconnenct the client from the Messaging server
        /// </summary>
        /// <param name="CientID">Client identification number</param>
        public abstract void DisConnect( string CientID);

        public abstract void StartServices();

        /// <summary>
        /// Shuts down the messages
        /// </summary>
        public abstract void ShutDown();

        /// <summary>
        /// This function returns the messages from the messaging server
        /// </summary>
        /// <param name="ClientID">Client identification number</param>
        /// <param name="MsgFilter">Message Filter from the Messaging depending on tthe level Filter</param>
        public abstract MessageList GetMessages(string ClientID, MessageFilter MsgFilter);

        /// <summary>
        /// This function returns the messages from the messaging server
        /// </summary>
        /// <param name="ClientID">Client identification number</param>
        /// <param name="MsgFilter">Message Filter from the Messaging depending on tthe level Filter</param>
        /// <param name="ReturnAll">Bool value to indicate that return all trees irrespository of the filter</param>
        public abstract MessageList GetMessages(string ClientID, MessageFilter MsgFilter, bool ReturnAll);

        /// <summary>
        /// This function gets the Messages from the mesaging layer
        /// </summary>
        /// <param name="ClientID">Client identification number</param>
        /// <param name="MsgFilter">Message Filter</param>
        /// <returns>MessageCollectionView</returns>
        public abstract MessageCollectionView GetMessageCollectionView(string ClientID, MessageFilter MsgFilter);

        /// <summary>
        /// This function provides Initialized observable collection
        /// </summary>
        /// <param name="ClientID">Client identification number</param>
        /// <param name="MsgFilter">Message filter</param>
        /// <param name="ObsCol">MessageObservableCollection</param>
        public abstract void GetMessages(string ClientID, MessageObservableCollection ObsCol, MessageFilter MsgFilter);

        /// <summary>
        /// This function is used to store the message
        /// </summary>
        /// <param name="ClientID">Client Identification Number</param>
        /// <param name="MsgList">Messages that need to be stored</param>
        /// <param name="Store">the store needs to be specified in the Enum</param>
        public abstract void StoreMessage(string ClientID, MessageList MsgList, Enum_Store Store);

        /// <summary>
        /// This function needs to be used to update the messages
        /// </summary>
        /// <param name="ClientID">Client identification number</param>
        /// <param name="msg">Message that needs to be updated</param>
        /// <param name="Store">Store in which it is currently located</param>
        public abstract void UpdateMessage(string ClientID, Message msg, Enum_Store Store);

        /// <summary>
        /// This function deletes the messages that meet the filter criteria
        /// </summary>
        /// <param name="ClientID">Client identification number</param>
        /// <param name="MsgFilter">Message Filter from the Messaging depending on tthe level Filter</param>
        public abstract void DeleteMessageBasedOnFilter(string ClientID, MessageFilter MsgFilter);

        /// <summary>
        /// Deletes the selected messages from the messaging store
        /// </summary>
        /// <param name="ClientID">Client identification number</param>
        /// <param name="MsgList">Messages that needs to be deleted</param>
        /// <param name="Store">Store from which the messages needs to be removed needs to be specified</param>
        public abstract void DeleteSelectedMessages(string ClientID, MessageList MsgList, Enum_Store Store);

        /// <summary>
        /// This function is used to move the selected sets of messages
        /// </summary>
        /// <param name="ClientID">Client Identification Number</param>
        /// <param name="MsgList">Messages that needs to be moved</param>
        /// <param name="FromStore">Move From which store</param>
        /// <param name="ToStore">Move To which store</param>
        public abstract void MoveSelectedMessages(string ClientID, MessageList MsgList, Enum_Store FromStore, Enum_Store ToStore);

        /// <summary>
        /// This function is used to move messages basedon the filter
        /// </summary>
        /// <param name="ClientID">Client Identification Number</param>
        /// <param name="ToStore">Move messages that meet the filter criteria to which store</param>
        /// <param name="MsgFilter">Filter Condition</param>
        public abstract void MoveMessageBasedOnFilter(string ClientID, Enum_Store ToStore, MessageFilter MsgFilter);

        public abstract Object GetWrapperByFullName(string name);


    }

    /// <summary>
    /// ALL messaging client must implement the following interface.
    /// </summary>
    public interface IMessagingClient
    {
        /// <summary>
        /// The start function is used by the server to conect and initialize itself with the messaging client.
        /// </summary>
        /// <param name="sender">Messenger</param>
        void start(IMessagingServer sender);

        /// <summary>
        /// The top level analyzer application calls this function to notify the client that it is sutting down and the client should unplug from the server service.
        /// </summary>
        void stop();
    }

    public interface IHPSUService
    {
        bool OptIn { get; set; }
    }
}
