using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;

namespace DorreVan.Common.Messaging.Messages
{
    /// <summary>
    /// Events raised on messages. The server raises the ms_ names, clients wait for the others:
    /// the names of one event share its value.
    /// </summary>
    public enum EventType
    {
        Add = 0,
        ms_Modify = Add,
        Remove = 1,
        ms_Delete = Remove,
        MessageDelete = Remove,
        Update = 2,
        ms_Update = Update
    }

    /// <summary>
    /// Message stores. The stores of the wrappers live in the ToDo table.
    /// </summary>
    public enum Enum_Store
    {
        ToDo = 0,
        Archive = 1,
        Global = ToDo,
        FALSE = ToDo
    }

    public enum eBatchUpdateble { Checked, Unchecked, Allowed, NotRelevant, False }

    public enum eState { Unprocessed }

    public enum eDescriptionDisplayType { HTML, Text }

    public enum eSeverity { Low, Minor, Attention, Critical }

    /// <summary>
    /// Called for the messages of an event that match a subscribed filter
    /// </summary>
    public delegate void MessageAlert(EventType Event, MessageList msgList);

    /// <summary>
    /// List of messages
    /// </summary>
    public class MessageList : ArrayList
    {
        public new Message this[int index]
        {
            get { return (Message)base[index]; }
            set { base[index] = value; }
        }
    }

    public class MessageObservableCollection : ObservableCollection<Message>
    {
    }

    public class MessageUtil
    {
        /// <summary>
        /// Gets the name of the table (and file) that holds the store
        /// </summary>
        public static string GetMessageStoreTableName(Enum_Store Store)
        {
            return Store == Enum_Store.Archive ? "ArchiveMessages" : "ToDoMessages";
        }
    }

    /// <summary>
    /// View on the messages of a filter, kept up to date by the server
    /// </summary>
    public abstract class MessageCollectionView : CollectionView
    {
        protected MessageCollectionView(IList list)
            : base(list)
        {
        }

        public abstract event PropertyChangedEventHandler MsgPropertyChanged;

        public abstract event NotifyCollectionChangedEventHandler MsgCollectionChanged;

        /// <summary>
        /// true if a batch updateable message is checked
        /// </summary>
        public abstract bool HasCheckedBatchUpdatable { get; }
    }
}
