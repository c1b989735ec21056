/*
 * Keeps two message stores, a to-do store and an archive store, as in-memory DataSets loaded from
 * XML files under the user's roaming profile. After each store, delete or update it rewrites the
 * whole XML file of the store it changed. Clients call Connect to get a session ID, subscribe
 * filters with callbacks, and then read, store, move, delete or update messages. Most changing
 * calls notify the scheduler when the to-do store is involved and the caller is not "internal",
 * and each one queues EventInfo records on the event dispatcher. The data operations serialize on
 * a Monitor held on the string constant SHARED_ACCESS, which is re-entrant, so private helpers can
 * lock again inside public callers. Services start on a background thread, and
 * GetMessageCollectionView waits until that start has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using DorreVan.Common.Messaging.Interface;
using DorreVan.Common.Messaging.Messages;
using System.Windows;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using DorreVan.Common.Utility.Logging;

namespace DorreVan.Common.Messaging.Server
{
    /// <summary>
    /// The public methods at the end of the class that are not overrides act with the caller ID
    /// "internal", so their changes never call the scheduler's Notify themselves; the scheduler is
    /// built with this instance.
    /// </summary>
    public class AlertSericeImpl : IMessagingServer, IScheduleingService
    {
        //// Member Variables
        private Hashtable m_ConnectedClients;
        /// <summary>
        /// The wrapper manager is started last in startHandlers and stopped first in ShutDown.
        /// </summary>
        private WrapperManager m_WrapperMgr;
        /// <summary>
        /// Built with this instance and ErrorHandler; Notify is called after to-do changes made by
        /// callers other than "internal".
        /// </summary>
        private AlertServiceScheduler m_scheduler;
        /// <summary>
        /// Receives EventInfo records for stored, moved, deleted and updated messages, and client
        /// sessions registered through SubscribeForEvents.
        /// </summary>
        private EventDispatcher m_eventDispatcher;

        /// <summary>
        /// Created on first use in WriteTrace rather than in the constructor.
        /// </summary>
        private TraceSwitch m_tSwitch;
        private const string SWITCH_NAME = "AdvisorTraceSwitch";

        //constants
        private const string SHARED_ACCESS = "MyLock";

        private static int STARTUP_POLL_HOUR = 0;
        private static int STARTUP_POLL_MIN = 0;
        private static int STARTUP_POLL_SEC = 40;

        private static TimerCallback timerDelegate;
        private static Timer stateTimer;
        private static int TODO_TABLE_NUMBER = 0;
        /// <summary>
        /// Set only in the innermost finally of startHandlers, after the start calls of all three
        /// handlers have returned or thrown.
        /// </summary>
        private bool started;
        /// <summary>
        /// Set under the lock by the first StartServices call, so later calls don't start a second
        /// startup thread.
        /// </summary>
        private bool starting;


        /****************************************************************/

        //CONSTANTS
        private static String TODO_XML_DB = "ToDoMessages.xml";
        private static String ARCHIVE_XML_DB = "ArchiveMessages.xml";
        /// <summary>
        /// Checked for existence with the two XML files, although InitializeDataSets names the
        /// schema file with its own literal for both data sets.
        /// </summary>
        private static String XML_DB_SCHEMA = "ToDoMessages.xsd";
        private System.Data.DataSet _dsTODO;
        private System.Data.DataSet _dsARCHIVE;
        /// <summary>
        /// Holds an environment variable that the constructor expands before any file access; every
        /// XML path is built as this folder plus a backslash plus a file name.
        /// </summary>
        String xmlDBRootPath = "%USERPROFILE%\\AppData\\Roaming\\Velvito-Calmelix\\DorreVan";

        /// <summary>
        /// Raised by ErrorHandler, which the scheduler and the event dispatcher receive as their
        /// error callback.
        /// </summary>
        public override event InternalErrorDelegateType InternalError;

        /// <summary>
        /// The order matters: the path must be expanded before the file check, the files must exist
        /// before InitializeDataSets opens them with FileMode.Open, and the handlers are created
        /// only after the data they read has been loaded.
        /// </summary>
        public AlertSericeImpl()
        {
            try
            {
                xmlDBRootPath = System.Environment.ExpandEnvironmentVariables(xmlDBRootPath);
                // checkXMLDBExistence returns true on every path that doesn't throw, so
                // construction goes on to load the data sets.
                if (!checkXMLDBExistence())
                {
                    return;
                }
                InitializeDataSets();
                m_ConnectedClients = new Hashtable();
                m_scheduler = new AlertServiceScheduler(this, ErrorHandler);
                m_eventDispatcher = new EventDispatcher(ErrorHandler);
                m_WrapperMgr = new WrapperManager(this);
                started = false;
            }
            catch (Exception ex)
            {
                /* AlertServices reference the shared library in 
                 * managed mode and as such are required to propagate
                 * exception to the remote call instead of handling 
                 * the exception 
                 */
                bool result = Log.HandleException(ex, "Propagate Policy");
                // Log.HandleException decides from the policy whether to propagate; when it
                // returns true the error is wrapped in ASConnectionException, and otherwise the
                // constructor finishes with only the fields set before the failure.
                if (result == true)
                {
                    throw new ASConnectionException(ex);
                }
            }
        }

        /// <summary>
        /// Each missing file is copied in on its own, so if only ArchiveMessages.xml is absent,
        /// only that one is copied and the other two stay as they are.
        /// </summary>
        private Boolean checkXMLDBExistence()
        {
            List<string> dbs = new List<string>();
            dbs.Add(TODO_XML_DB);
            dbs.Add(ARCHIVE_XML_DB);
            dbs.Add(XML_DB_SCHEMA);

            //check if todo message XML & archive message XML & schema present or not
            foreach (String FileName in dbs)
            {
                FileInfo fi = new FileInfo(xmlDBRootPath + "\\" + FileName);
                if (!fi.Exists)
                {
                    copyNewXMLDB(xmlDBRootPath + "\\" + FileName);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false only when an error occurred and the logging policy chose not to rethrow;
        /// checkXMLDBExistence ignores the result.
        /// </summary>
        private Boolean copyNewXMLDB(String dbPath)
        {
            FileInfo fileInfo = new FileInfo(System.Environment.ExpandEnvironmentVariables(dbPath));
            try
            {
                DirectoryInfo di = fileInfo.Directory;
                // The folder is created first because File.Copy does not create missing
                // directories.
                if (!di.Exists)
                {
                    di.Create();
                }
                File.Copy(fileInfo.Name, dbPath, true);
            }
            catch (Exception ex)
            {
                bool result = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
                if (result == true)
                {
                    throw;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads both stores at startup and throws if either XML file is missing, because
        /// FileMode.Open does not create files.
        /// </summary>
        private void InitializeDataSets()
        {
            using (FileStream fs = new FileStream(xmlDBRootPath + "\\" + TODO_XML_DB, FileMode.Open))
            {
                _dsTODO = new System.Data.DataSet();
                _dsTODO.ReadXmlSchema(xmlDBRootPath + "\\" + "ToDoMessages.xsd");
                // The whole file range stays locked while ReadXml runs, and the finally releases
                // the lock even if parsing fails.
                fs.Lock(0, fs.Length);
                try
                {
                    _dsTODO.ReadXml(fs);
                }
                finally
                {
                    fs.Unlock(0, fs.Length);
                }
            }

            using (FileStream fs = new FileStream(xmlDBRootPath + "\\" + ARCHIVE_XML_DB, FileMode.Open))
            {
                _dsARCHIVE = new System.Data.DataSet();
                _dsARCHIVE.ReadXmlSchema(xmlDBRootPath + "\\" + "ToDoMessages.xsd");
                fs.Lock(0, fs.Length);
                try
                {
                    _dsARCHIVE.ReadXml(fs);
                }
                finally
                {
                    fs.Unlock(0, fs.Length);
                }
            }
        }

        /// <summary>
        /// Returns at once; started turns true later on the new thread, which is why
        /// GetMessageCollectionView polls it.
        /// </summary>
        public override void StartServices()
        {
            try
            {
                Monitor.Enter(SHARED_ACCESS);
                if (!starting)
                {
                    Thread th = new Thread(new ThreadStart(startHandlers));
                    th.Start();
                    starting = true;
                }

            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
        }

        /// <summary>
        /// The nested finally blocks make each later start run even if an earlier one throws, and
        /// they set started in every case, so the wait loop in GetMessageCollectionView ends even
        /// after a failed start.
        /// </summary>
        private void startHandlers()
        {
            try
            {
                m_scheduler.Start();//@starting services cause of exception causes problem.

            }
            finally
            {
                try
                {
                    m_eventDispatcher.start();
                }
                finally
                {
                    try
                    {
                        m_WrapperMgr.start();
                    }
                    finally
                    {
                        started = true;
                    }

                }
            }
        }

        /// <summary>
        /// Has the signature of an application Exit event handler and shuts the handlers down from
        /// it.
        /// </summary>
        protected void ExitHandler(object src, ExitEventArgs e)
        {
            ShutDown();
        }

        public override void ShutDown()
        {
            try
            {
                Monitor.Enter(SHARED_ACCESS);
                // The handlers are stopped only after startHandlers has finished; they stop in the
                // order wrapper manager, scheduler, event dispatcher.
                if (started)
                {
                    m_WrapperMgr.stop();
                    m_scheduler.Stop();
                    m_eventDispatcher.stop();
                }
            }
            catch (Exception ex)
            {
                bool result = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
                if (result == true)
                {
                    throw;
                }
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }

        }

        /// <summary>
        /// Takes no lock; the new session supplies its own ID, which becomes the key in
        /// m_ConnectedClients.
        /// </summary>
        public override String Connect()
        {
            ClientSession clSession = new ClientSession();
            m_ConnectedClients[clSession.ClientID] = clSession;
            return clSession.ClientID;
        }

        //not to be used.
        public override void DisConnect(string CientID)
        {
            //Also take care of UnRegisterSession from the Event Queue Member
            m_eventDispatcher.unregisterClientSession(CientID);
            // The session is unregistered from the dispatcher before it leaves the table;
            // Hashtable.Remove does nothing for an unknown key.
            m_ConnectedClients.Remove(CientID);
        }

        //link the predicate with the handler
        public override void SubscribeForEvents(String ClientID,
            MessageFilter MsgFilter, MessageAlert CallBack)
        {
            // An unknown ClientID makes the Hashtable indexer return null, and AddFilter then
            // throws a NullReferenceException to the caller, because this method has no catch.
            ClientSession cl = (ClientSession)m_ConnectedClients[ClientID];
            cl.AddFilter(MsgFilter, CallBack);
            m_eventDispatcher.registerClientSession(cl);
        }

        /* Possible names are at the name attribute of the table tag for the database. 
            * Currently ToDoMessages and ArchiveMessages are the table names 
            * (configurable in MessageUtil.TODO_MESSAGE_STORE_TABLE_NAME and 
            * MessageUtil.ARCHIVE_MESSAGE_STORE_TABLE_NAME). 
            * Other places use getMessageStoreTableName(Store) to get the table name for the store 
            * and GetDataSetForStoreName(storeName) to get the underlying data set
            */
        public DataSet GetDataSetForStoreName(string storeName)
        {
            if (storeName.Equals("ToDoMessages"))
            {
                return _dsTODO;
            }

            return _dsARCHIVE;

        }

        //ObsoleteAPIs
        public override void GetMessages(string ClientID, MessageObservableCollection ObsCol, MessageFilter MsgFilter)
        {
            WriteTrace("GetMessages is called");
            try
            {
                Monitor.Enter(SHARED_ACCESS);
                MessageList ret;
                // This overload passes ReturnAll as true, so expired messages are included; if
                // GetMessagesPrivate returns null because no table is loaded, the foreach throws
                // and the catch routes that through the policy.
                ret = GetMessages(ClientID, MsgFilter);

                foreach (Message msg in ret)
                {
                    ObsCol.Add(msg);
                }

            }
            catch (Exception ex)
            {
                bool result = Log.HandleException(ex, "Propagate Policy");
                if (result == true)
                {
                    throw new ASReadException(ex);
                }
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
        }

        /// <summary>
        /// Callers may pass an empty or whitespace ClientID to get a new session; a null ClientID
        /// throws at Trim.
        /// </summary>
        public override MessageCollectionView GetMessageCollectionView(String ClientID, MessageFilter MsgFilter)
        {
            MessageCollectionView alertView = null;
            //@ while started, start the services
            //@ because of webservice being used, remote object is not happening
            //@ and hence start services is uselss or can be called only after the webservice

            while (!started)
            {
                try
                {
                    // Calling this every 20 ms is cheap after the first call, because the starting
                    // flag stops any further threads from being created; the loop ends when
                    // startHandlers sets started.
                    StartServices();
                    Thread.Sleep(20);
                }
                catch (Exception ex)
                {
                    bool result = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
                    if (result == true)
                    {
                        throw;
                    }
                }
            }

            try
            {
                Monitor.Enter(SHARED_ACCESS);
                // False adds the "ExpiresOn later than now" condition in GetMessagesPrivate, so
                // the view holds only messages that have not yet expired.
                bool ReturnAll = false;

                if (ClientID.Trim() == "")
                {
                    // The new session ID is passed to the view in place of the empty one.
                    ClientID = Connect();
                }
                MessageList msgMessageList = GetMessagesPrivate(ClientID, MsgFilter, ReturnAll);
                alertView = new MessageCollectionViewImpl(ClientID, this, msgMessageList, MsgFilter);

            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
            return alertView;
        }

        public override MessageList GetMessages(String ClientID, MessageFilter MsgFilter)
        {
            bool ReturnAll = true;
            return GetMessagesPrivate(ClientID, MsgFilter, ReturnAll);
        }

        public override MessageList GetMessages(String ClientID, MessageFilter MsgFilter, bool ReturnAll)
        {
            return GetMessagesPrivate(ClientID, MsgFilter, ReturnAll);
        }

        public override void DeleteMessageBasedOnFilter(String ClientID, MessageFilter MsgFilter)
        {
            // The store is taken from the filter before any change, so the event and the scheduler
            // decision use the store the rows were deleted from.
            Enum_Store FromStore = MsgFilter.Store;
            try
            {
                Monitor.Enter(SHARED_ACCESS);
                // Filter-building, deletion and the file rewrite all run inside this lock hold,
                // because the private helper's Monitor.Enter re-enters it.
                MessageList msgMessageList = DeleteMessageBasedOnFilterPrivate(ClientID, MsgFilter);
                //Scheduling nextalert and expiry day
                if (FromStore == Enum_Store.ToDo && String.Compare(ClientID, "internal", true) != 0)
                {
                    // Schduling nextalert and expirty day
                    m_scheduler.Notify();
                }
                // Queued even if the list is null, which happens when the store has no table.
                m_eventDispatcher.addEventInfo(new EventInfo(ClientID, msgMessageList, EventType.ms_Delete, FromStore));

            }
            catch (Exception ex)
            {
                bool result = Log.HandleException(ex, "Propagate Policy");
                if (result == true)
                {
                    throw new ASUpdateException("error deleting a message", ex);
                }
            }

            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
        }

        public override void DeleteSelectedMessages(String ClientID, MessageList MsgList, Enum_Store Store)
        {
            // An empty list returns before locking, so no event is queued and the scheduler is not
            // notified.
            if (MsgList.Count == 0)
            {
                return;
            }

            try
            {
                Monitor.Enter(SHARED_ACCESS);
                MessageList deletedMsgList = DeleteSelectedMessagesPrivate(ClientID, MsgList, Store);

                // String.Compare with ignoreCase true means "Internal" or "INTERNAL" also skip the
                // notification.
                if (Store == Enum_Store.ToDo && String.Compare(ClientID, "internal", true) != 0)
                {
                    // Schduling nextalert and expirty day
                    m_scheduler.Notify();
                }
                m_eventDispatcher.addEventInfo(new EventInfo(ClientID, deletedMsgList, EventType.ms_Delete, Store));

            }
            catch (Exception ex)
            {
                bool result = Log.HandleException(ex, "Propagate Policy");
                if (result == true)
                {
                    throw new ASUpdateException("error deleting a message", ex);
                }
            }

            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
        }

        public override void MoveMessageBasedOnFilter(String ClientID, Enum_Store ToStore, MessageFilter MsgFilter)
        {
            try
            {
                Monitor.Enter(SHARED_ACCESS);
                // A move into the same store does nothing: no change, no notification and no
                // event.
                if (ToStore != MsgFilter.Store)
                {
                    MessageList FilteredMsgList;
                    //Get all msgs for the given filter
                    FilteredMsgList = GetMessagesPrivate(ClientID, MsgFilter, true);
                    MessageList StoredMsgList;
                    StoredMsgList = StoreMessagePrivate(ClientID, FilteredMsgList, ToStore);
                    //Delete all filtered msgs from the sender. (responsibility of the client to call this function when deleting
                    //a message from archived inbox 
                    MessageList DeletedMsgList;
                    DeletedMsgList = DeleteMessageBasedOnFilterPrivate(ClientID, MsgFilter);

                    // The scheduler is notified if either side is the to-do store; for example,
                    // moving to-do messages into the archive notifies it because the source is the
                    // to-do store.
                    if (ToStore == Enum_Store.ToDo || MsgFilter.Store == Enum_Store.ToDo)
                    {
                        if (String.Compare(ClientID, "internal", true) != 0)
                        {
                            m_scheduler.Notify();
                        }
                    }
                    // Two events go out: a modify event for the copies written to the target
                    // store, and a delete event for the rows removed from the source store.
                    m_eventDispatcher.addEventInfo(new EventInfo(ClientID, StoredMsgList, EventType.ms_Modify, ToStore));
                    m_eventDispatcher.addEventInfo(new EventInfo(ClientID, DeletedMsgList, EventType.ms_Delete, MsgFilter.Store));

                }
            }
            catch (Exception ex)
            {
                bool result = Log.HandleException(ex, "Propagate Policy");
                if (result == true)
                {
                    throw new ASUpdateException("unable to move messages based on filter", ex);
                }
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
        }

        public override void MoveSelectedMessages(String ClientID, MessageList MsgList, Enum_Store FromStore, Enum_Store ToStore)
        {
            if (MsgList.Count == 0)
            {
                return;
            }

            try
            {
                Monitor.Enter(SHARED_ACCESS);

                if (FromStore != ToStore)
                {
                    MessageList StoredMsgList;
                    // The copies are written before the originals are deleted, so both files are
                    // rewritten inside one lock hold and other locking callers never see the
                    // messages missing from both stores.
                    StoredMsgList = StoreMessagePrivate(ClientID, MsgList, ToStore);

                    MessageList DeletedMsgList;
                    // Responsibility of client
                    DeletedMsgList = DeleteSelectedMessagesPrivate(ClientID, MsgList, FromStore);

                    if (FromStore == Enum_Store.ToDo || ToStore == Enum_Store.ToDo)
                    {
                        if (String.Compare(ClientID, "internal", true) != 0)
                        {
                            m_scheduler.Notify();
                        }
                    }
                    m_eventDispatcher.addEventInfo(new EventInfo(ClientID, StoredMsgList, EventType.ms_Modify, ToStore));
                    // The delete event lists only messages whose Id was found in the source store,
                    // while the modify event lists every copy stored.
                    m_eventDispatcher.addEventInfo(new EventInfo(ClientID, DeletedMsgList, EventType.ms_Delete, FromStore));

                }
            }
            catch (Exception ex)
            {
                bool result = Log.HandleException(ex, "Propagate Policy");
                if (result == true)
                {
                    throw new ASUpdateException("unable to move selected messages", ex);
                }
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
        }
        public override void StoreMessage(String ClientID, MessageList MsgList, Enum_Store Store)
        {
            if (MsgList.Count == 0)
            {
                return;
            }

            try
            {
                Monitor.Enter(SHARED_ACCESS);
                // Appends rows without looking for an existing row with the same Id.
                MessageList storedMessageList = StoreMessagePrivate(ClientID, MsgList, Store);

                if (Store == Enum_Store.ToDo && String.Compare(ClientID, "internal", true) != 0)
                {
                    // Schduling nextalert and expirty day
                    m_scheduler.Notify();
                }
                m_eventDispatcher.addEventInfo(new EventInfo(ClientID, storedMessageList, EventType.ms_Modify, Store));

            }
            catch (Exception ex)
            {
                bool result = Log.HandleException(ex, "Propagate Policy");
                if (result == true)
                {
                    throw new ASUpdateException("error storing messages", ex);
                }
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
        }

        /// <summary>
        /// The message is replaced rather than edited in place: its old row is removed and a new
        /// row is built from the message's current property values.
        /// </summary>
        public override void UpdateMessage(String ClientID, Message msg, Enum_Store Store)
        {
            try
            {
                Monitor.Enter(SHARED_ACCESS);

                String tName = MessageUtil.GetMessageStoreTableName(Store);

                DataSet ds = GetDataSetForStoreName(tName);

                if (ds.Tables.Count <= TODO_TABLE_NUMBER)
                {
                    return;
                }
                // Indexing [0] throws IndexOutOfRangeException when no row has this Id; the outer
                // catch turns that into ASUpdateException if the policy says to propagate.
                DataRow drToBeDeleted = ds.Tables[TODO_TABLE_NUMBER].Select(
                                        "ID='" + EscapeFilterValue(msg.Id) + "'")[0];
                drToBeDeleted.Delete();
                // Accepting here removes the deleted row at once, so the row added below is the
                // only one left with this Id.
                ds.Tables[TODO_TABLE_NUMBER].AcceptChanges();

                DataTable dt = ds.Tables[TODO_TABLE_NUMBER];

                DataRow dr = dt.NewRow();
                IEnumerator i = Message.getPropertyNames();
                int j = 0;
                // Values go into columns by position, so this relies on getPropertyNames giving
                // names in the same order as the table's columns.
                while (i.MoveNext())
                {
                    String strPropertyName = (String)i.Current;
                    Object propertyValue = msg.getProperty(strPropertyName);
                    // Each value read from the message is written back to the message itself with
                    // the flag false.
                    msg.setProperty(strPropertyName, propertyValue, false);

                    if (propertyValue is DateTime)
                    {
                        // DateTime values are stored as text from DateTime.ToString, which follows
                        // the current culture.
                        propertyValue = propertyValue.ToString();
                    }
                    dr[j++] = propertyValue;
                }

                dt.Rows.Add(dr);
                ds.AcceptChanges();

                try
                {
                    // FileMode.Create truncates the file, and WriteXml then writes the whole data
                    // set, so the file always matches memory after a successful write.
                    using (FileStream fs = new FileStream(xmlDBRootPath +
                                            "\\" + tName +
                                            ".xml", FileMode.Create))
                    {
                        fs.Lock(0, fs.Length);
                        XmlWriter w =
                        new XmlTextWriter(fs, System.Text.Encoding.Unicode);
                        w.WriteStartDocument(true);
                        ((XmlTextWriter)w).Formatting = Formatting.Indented;
                        ds.WriteXml(w);

                        // An IOException from Unlock is ignored; the using block still closes the
                        // stream, and the update event is still queued.
                        try
                        {
                            fs.Unlock(0, fs.Length);
                        }
                        catch (System.IO.IOException ex)
                        {
                            
                        }
                    }

                    MessageList updList = new MessageList();
                    updList.Add(msg);
                    // The event is queued only after the file write has succeeded or its failure
                    // has been handled without a rethrow.
                    m_eventDispatcher.addEventInfo(new EventInfo(ClientID, updList, EventType.ms_Update, Store));

                }
                catch (Exception ex)
                {
                    bool result = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
                    if (result == true)
                    {
                        throw;
                    }
                }

            }
            catch (Exception ex)
            {
                bool result = Log.HandleException(ex, "Propagate Policy");
                if (result == true)
                {
                    throw new ASUpdateException("error updating a message", ex);
                }
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
        }

        /// <summary>
        /// Delegates to the wrapper manager without taking the lock.
        /// </summary>
        public override object GetWrapperByFullName(string name)
        {
            return m_WrapperMgr.GetWrapperByFullName(name);
        }

        // ReturnAll flag is needed for NextAlertTime & Alert updation 
        // where messages with null next alert and not alerted need to be returned
        private MessageList GetMessagesPrivate(String ClientID,
            MessageFilter MsgFilter, bool ReturnAll)
        {
            /* What if user specifies the Message class reference of all Enum_StoreType an Message is read and is identified 
             * the appropriate Message Store by using the 
             * MessageFilter(Input) Messagefilter StoreType is set to Enum_StoreType.inBox  or
             * MessageFilter(Input)Messagefilter StoreType is set to Enum_StoreType.ToDo
            */
            String inTableName = MessageUtil.GetMessageStoreTableName(MsgFilter.Store);
            // Returns null, not an empty list, when the store has no table; the check runs before
            // the lock is taken.
            DataSet ds = GetDataSetForStoreName(inTableName);
            //Null set is returned before messages arrives.
            if (ds.Tables.Count <= TODO_TABLE_NUMBER)
            {
                return null;
            }

            String CondCluster = null;
            ArrayList AllFilterKeys = MsgFilter.GetAllKeyNames();
            MessageList msgList = new MessageList();
            try
            {
                Monitor.Enter(SHARED_ACCESS);
                if (AllFilterKeys.Count != 0)
                {
                    // Builds a DataTable filter from the filter's keys joined by AND; for example,
                    // keys Sender = "O'Neil" and an enum Priority whose value is 2 give
                    // "Sender='O''Neil' AND Priority='2'".
                    for (int i = 0; i < AllFilterKeys.Count; i++)
                    {
                        if (i != 0)
                        {
                            CondCluster += " AND ";
                        }

                        if (MsgFilter.GetFilterMsgProperty(AllFilterKeys[i].ToString()).GetType().BaseType.FullName.CompareTo("System.Enum") != 0)
                        {
                            CondCluster += AllFilterKeys[i] + "='" + EscapeFilterValue(MsgFilter.GetFilterMsgProperty(AllFilterKeys[i].ToString())) + "'";
                        }
                        else
                        {
                            // Enum values are compared by their number, which matches rows that
                            // store the number; Convert.ToByte throws OverflowException for a
                            // value above 255.
                            CondCluster += AllFilterKeys[i] + "='" + Convert.ToByte(Enum.Parse(MsgFilter.GetFilterMsgProperty(AllFilterKeys[i].ToString()).GetType(), MsgFilter.GetFilterMsgProperty(AllFilterKeys[i].ToString()).ToString())) + "'";
                        }

                    }

                }

                //if ReturnAll flag is true, all messages (including alerted == true)
                if (!ReturnAll && AllFilterKeys.Count == 0)
                {
                    // With no keys, CondCluster is still null here, and concatenating null gives
                    // just the ExpiresOn condition; the time is the current local time in
                    // yyyy-MM-ddTHH:mm:ss form.
                    CondCluster = CondCluster + " ExpiresOn > '" + XmlConvert.ToString(DateTime.Now, "yyyy-MM-dd'T'HH:mm:ss") + "'";
                }
                else if (!ReturnAll && AllFilterKeys.Count > 0)
                {
                    CondCluster = CondCluster + " AND ExpiresOn > '" + XmlConvert.ToString(DateTime.Now, "yyyy-MM-dd'T'HH:mm:ss") + "'";
                }
                // With ReturnAll true and no keys, the filter stays null and every row is
                // selected; results come newest first by the received-on column.
                DataRow[] drs = ds.Tables[TODO_TABLE_NUMBER].Select(CondCluster,
                    Message.RECEIVEDON + " DESC");

                foreach (DataRow dr in drs)
                {
                    Message msg = PopulateMessage(ClientID, dr);
                    msgList.Add(msg);
                }
            }
            catch (Exception ex)
            {
                // If the policy chooses not to propagate, the method returns whatever messages
                // were added before the failure.
                bool result = Log.HandleException(ex, "Propagate Policy");
                if (result == true)
                {
                    throw new ASReadException(ex);
                }
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
            return msgList;
        }

        private Message GetMessage(String ClientID, String MsgIdentifier, Enum_Store FromStore)
        {
            Message msg = null;

            /* What if user specifies the Message class reference of all Enum_StoreType an Message is read and is identified 
             * the appropriate Message Store by using the 
             * MessageFilter(Input) Messagefilter StoreType is set to Enum_StoreType.inBox  or
             * MessageFilter(Input)Messagefilter StoreType is set to Enum_StoreType.ToDo
            */

            String inTableName = MessageUtil.GetMessageStoreTableName(FromStore);
            DataSet ds = GetDataSetForStoreName(inTableName);
            //Null set is returned before messages arrives.
            if (ds.Tables.Count <= TODO_TABLE_NUMBER)
            {
                return null;
            }
            try
            {
                Monitor.Enter(SHARED_ACCESS);
                // drs[0] throws when no row matches; if the policy does not propagate, the method
                // returns null.
                DataRow[] drs = ds.Tables[TODO_TABLE_NUMBER].Select(
                    "ID='" + EscapeFilterValue(MsgIdentifier) + "'");
                msg = PopulateMessage(ClientID, drs[0]);

            }
            catch (Exception ex)
            {
                bool result = Log.HandleException(ex, "Propagate Policy");
                if (result == true)
                {
                    throw new ASReadException(ex);
                }
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
            return msg;
        }

        /// <summary>
        /// Each column value is read as a string and converted back to the property's type; a null
        /// column leaves that property as a new Message has it.
        /// </summary>
        private Message PopulateMessage(String ClientID, DataRow dr)
        {
            Message msg = new Message();
            try
            {
                Monitor.Enter(SHARED_ACCESS);
                String strPropName;
                Type PropRefType;
                bool ReturnAll = false;

                Object PropData;
                for (IEnumerator i = Message.getPropertyNames(); i.MoveNext(); )
                {
                    strPropName = (String)i.Current;

                    PropRefType = Message.getPropertyType(strPropName);
                    PropData = dr.IsNull(strPropName) ? null : dr[strPropName].ToString();

                    if (PropData != null)
                    {
                        // Non-enum values go through Convert.ChangeType, which uses the current
                        // culture, so a date written by DateTime.ToString under the same culture
                        // reads back.
                        if (PropRefType.BaseType.FullName.CompareTo("System.Enum") != 0)
                        {
                            msg.setProperty(strPropName,
                                 Convert.ChangeType(PropData, PropRefType), ReturnAll);
                        }
                        else
                        {
                            // Enum.Parse accepts either the member name or a numeric string such
                            // as "2", so rows holding the number written by the filter code also
                            // parse.
                            msg.setProperty(strPropName,
                                  Enum.Parse(PropRefType, PropData.ToString()), ReturnAll);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bool result = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
                if (result == true)
                {
                    throw;
                }
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
            return msg;

        }

        private MessageList DeleteMessageBasedOnFilterPrivate(String ClientID,
            MessageFilter MsgFilter)
        {
            // Has no catch, so errors reach the public caller's catch, where the policy decides
            // whether to wrap them.
            MessageList msgList = null;

            String inTableName = MessageUtil.GetMessageStoreTableName(MsgFilter.Store);
            DataSet ds = GetDataSetForStoreName(inTableName);
            //Null set is returned before messages arrives.
            if (ds.Tables.Count <= TODO_TABLE_NUMBER)
            {
                return null;
            }

            String CondCluster = null;
            ArrayList AllFilterKeys = MsgFilter.GetAllKeyNames();
            msgList = new MessageList();

            try
            {
                Monitor.Enter(SHARED_ACCESS);
                if (AllFilterKeys.Count != 0)
                {
                    for (int i = 0; i < AllFilterKeys.Count; i++)
                    {
                        if (i != 0)
                        {
                            CondCluster += " AND ";
                        }

                        if (MsgFilter.GetFilterMsgProperty(AllFilterKeys[i].ToString()).GetType().BaseType.FullName.CompareTo("System.Enum") != 0)
                        {
                            CondCluster += AllFilterKeys[i] + "='" + EscapeFilterValue(MsgFilter.GetFilterMsgProperty(AllFilterKeys[i].ToString())) + "'";
                        }
                        else
                        {
                            CondCluster += AllFilterKeys[i] + "='" + Convert.ToByte(Enum.Parse(MsgFilter.GetFilterMsgProperty(AllFilterKeys[i].ToString()).GetType(), MsgFilter.GetFilterMsgProperty(AllFilterKeys[i].ToString()).ToString())) + "'";
                        }


                    }

                }
                // With no filter keys the filter is null and every row matches, so an empty filter
                // deletes the whole store.
                DataRow[] drs = ds.Tables[TODO_TABLE_NUMBER].Select(CondCluster);
                foreach (DataRow dr in drs)
                {
                    Message msg = PopulateMessage(ClientID, dr);
                    msgList.Add(msg);
                }
                if (msgList.Count > 0)
                {
                    // Rows are selected first and deleted by Id afterwards, so each deleted row is
                    // converted to a Message before it is removed.
                    DeleteSelectedMessagesPrivate(ClientID, msgList, MsgFilter.Store);
                }

            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
            return msgList;
        }

        private MessageList DeleteSelectedMessagesPrivate(String ClientID,
            MessageList MsgList, Enum_Store Store)
        {
            // Returns only the messages that were found and deleted; messages with a null Id, or
            // with an Id not present, are skipped without error.
            String inTableName = MessageUtil.GetMessageStoreTableName(Store);
            DataSet ds = GetDataSetForStoreName(inTableName);
            //Null set is returned before messages arrives.
            if (ds.Tables.Count <= TODO_TABLE_NUMBER)
            {
                return null;
            }
            MessageList delMsgList = new MessageList();
            try
            {
                Monitor.Enter(SHARED_ACCESS);
                if (MsgList.Count != 0)
                {
                    for (int i = 0; i < MsgList.Count; i++)
                    {

                        Message msg = (Message)MsgList[i];

                        if (msg.Id != null)
                        {
                            DataRow[] dr = ds.Tables[TODO_TABLE_NUMBER].Select("ID ='" + EscapeFilterValue(msg.Id) + "'");

                            if (dr.Length > 0)
                            {
                                // Removes only the first row with this Id; the table is accepted
                                // at once so the change is in place before the file is written.
                                DataRow drToBeDeleted = ds.Tables[TODO_TABLE_NUMBER].Select("ID='" + EscapeFilterValue(msg.Id) + "'")[0];
                                drToBeDeleted.Delete();
                                ds.Tables[TODO_TABLE_NUMBER].AcceptChanges();

                                // The whole file is rewritten once for each deleted message, so
                                // deleting five messages writes the file five times.
                                using (FileStream fs = new FileStream(xmlDBRootPath +
                                                        "\\" + inTableName +
                                                        ".xml", FileMode.Create))
                                {
                                    fs.Lock(0, fs.Length);
                                    XmlWriter w =
                                    new XmlTextWriter(fs, System.Text.Encoding.Unicode);
                                    w.WriteStartDocument(true);
                                    ((XmlTextWriter)w).Formatting = Formatting.Indented;
                                    ds.WriteXml(w);

                                    try
                                    {
                                        fs.Unlock(0, fs.Length);
                                    }
                                    catch (System.IO.IOException ex)
                                    {
                                        
                                    }
                                }

                                // If Message is found!!!! only then add it to DeleteList!!!
                                delMsgList.Add(msg);

                            }

                        }
                    }

                }

            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
            return delMsgList;

        }

        /// <summary>
        /// Returns copies of the stored messages rather than the caller's objects, or null when the
        /// store has no table, in which case the caller's event carries null.
        /// </summary>
        private MessageList StoreMessagePrivate(String ClientID,
            MessageList MsgList, Enum_Store Store)
        {
            try
            {
                Monitor.Enter(SHARED_ACCESS);
                MessageList storedMsgList = new MessageList();
                String inTableName = MessageUtil.GetMessageStoreTableName(Store);
                DataSet ds = GetDataSetForStoreName(inTableName);

                if (ds.Tables.Count <= TODO_TABLE_NUMBER)
                {
                    return null;
                }
                DataTable dt = ds.Tables[TODO_TABLE_NUMBER];

                // An empty list returns an empty result without writing the file.
                if (MsgList.Count != 0)
                {
                    Message msgTemp = null;
                    foreach (Message msg in MsgList)
                    {
                        DataRow dr = dt.NewRow();
                        msgTemp = new Message();
                        IEnumerator i = Message.getPropertyNames();
                        int j = 0;
                        while (i.MoveNext())
                        {
                            String strPropertyName = (String)i.Current;
                            Object propertyValue = msg.getProperty(strPropertyName);
                            // The copy gets each value before any DateTime is turned into text, so
                            // the returned messages keep typed dates.
                            msgTemp.setProperty(strPropertyName, propertyValue, false);

                            if (propertyValue is DateTime)
                            {
                                propertyValue = propertyValue.ToString();
                            }
                            dr[j++] = propertyValue;
                        }

                        dt.Rows.Add(dr);
                        storedMsgList.Add(msgTemp);
                    }
                    // The file is written once, after all new rows have been added and accepted.
                    ds.AcceptChanges();

                    try
                    {
                        using (FileStream fs = new FileStream(xmlDBRootPath +
                                                "\\" + inTableName +
                                                ".xml", FileMode.Create))
                        {
                            fs.Lock(0, fs.Length);
                            XmlWriter w =
                            new XmlTextWriter(fs, System.Text.Encoding.Unicode);
                            w.WriteStartDocument(true);
                            ((XmlTextWriter)w).Formatting = Formatting.Indented;
                            ds.WriteXml(w);

                            try
                            {
                                fs.Unlock(0, fs.Length);
                            }
                            catch (System.IO.IOException ex)
                            {
                                
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        bool result = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
                        if (result == true)
                        {
                            throw;
                        }
                    }
                }

                return storedMsgList;
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
        }

        /// <summary>
        /// Works only on the to-do store; expired rows are those whose ExpiresOn is at or before
        /// the current local time, and no event or scheduler notification is produced here.
        /// </summary>
        private void DeleteExpiredMessages(String ClientId)
        {
            MessageList delMsgList = new MessageList();
            DataSet ds = GetDataSetForStoreName("ToDoMessages");
            try
            {
                Monitor.Enter(SHARED_ACCESS);
                if (ds.Tables.Count > TODO_TABLE_NUMBER)
                {
                    DataRow[] drs;
                    drs = ds.Tables[TODO_TABLE_NUMBER].Select("ExpiresOn<='" + XmlConvert.ToString(DateTime.Now, "yyyy-MM-dd'T'HH:mm:ss") + "'");
                    foreach (DataRow dr in drs)
                    {
                        Message delMsg = PopulateMessage(ClientId, dr);
                        delMsgList.Add(delMsg);
                    }
                    DeleteSelectedMessagesPrivate(ClientId, delMsgList, Enum_Store.ToDo);
                }
            }
            catch (Exception ex)
            {
                bool result = Log.HandleException(ex, "Propagate Policy");
                if (result == true)
                {
                    throw new ASUpdateException("error deleting expired messages", ex);
                }
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached to InternalError.
        /// </summary>
        private void ErrorHandler(Object sender, Exception e)
        {
            if (InternalError != null)
                InternalError(e);

        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted DataTable filter literal;
        /// "O'Neil" becomes "O''Neil".
        /// </summary>
        private static String EscapeFilterValue(Object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        private void WriteTrace(String msg)
        {
            // The switch is created on first use and reused afterwards.
            if (m_tSwitch == null)
            {
                m_tSwitch = new TraceSwitch(SWITCH_NAME, SWITCH_NAME);
            }

            // Messages are logged only when the trace switch is not Off, and Trace listeners are
            // flushed right after each one.
            if (m_tSwitch.Level != TraceLevel.Off)
            {
                Log.Info(msg);
                Trace.Flush();
            }
        }

        /// <summary>
        /// Lets another component hold the same monitor across several calls; Monitor is
        /// re-entrant, so this class's methods still run on the holding thread, and UnLock must run
        /// on that same thread or Monitor.Exit throws SynchronizationLockException.
        /// </summary>
        public void Lock()
        {
            Monitor.Enter(SHARED_ACCESS);
        }

        public void UnLock()
        {
            Monitor.Exit(SHARED_ACCESS);
        }

        /// <summary>
        /// Runs as the "internal" client, so no scheduler notification follows.
        /// </summary>
        public void DeleteExpiredMessages()
        {
            DeleteExpiredMessages("internal");
        }

        /// <summary>
        /// Has no table-count guard, so with no table loaded the indexer throws, and the catch
        /// handles it through the policy.
        /// </summary>
        public void UpdateAlertProperties()
        {
            String ClientId = "internal";
            String inTableName = MessageUtil.GetMessageStoreTableName(Enum_Store.ToDo);
            DataSet ds = GetDataSetForStoreName(inTableName);
            try
            {
                Monitor.Enter(SHARED_ACCESS);

                String CondCluster = Message.REMAININGALERTS + ">0 AND ";
                CondCluster = CondCluster + Message.NEXTALERTTIME
                    + "<='" + XmlConvert.ToString(DateTime.Now, "yyyy-MM-dd'T'HH:mm:ss") + "'";

                // Picks to-do rows that still have alerts left and whose next alert time has been
                // reached.
                DataRow[] drs = ds.Tables[TODO_TABLE_NUMBER].Select(CondCluster);

                foreach (DataRow dr in drs)
                {
                    Message msg = PopulateMessage(ClientId, dr);
                    msg.Alert = true;
                    // The next alert moves forward from its previous value, not from now; for
                    // example, with the next alert at 09:00, a frequency of 15 and the time now
                    // 09:40, it becomes 09:15, which is still due on the next call, and the
                    // remaining alerts drop from 3 to 2.
                    msg.NextAlertTime =
                        msg.NextAlertTime.AddMinutes(msg.AlertFrequency);
                    msg.RemaingAlerts = msg.RemaingAlerts - 1;
                    // Each due message is written back through UpdateMessage, which rewrites the
                    // file and queues an update event for every message.
                    UpdateMessage(ClientId, msg, Enum_Store.ToDo);
                }

            }
            catch (Exception ex)
            {
                bool result = Log.HandleException(ex, "Propagate Policy");
                if (result == true)
                {
                    throw new ASUpdateException("unable to update alert properties", ex);
                }
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
        }

        public DateTime GetMinExpireOnDate()
        {
            // The calendar's maximum date is returned when the to-do store has no rows, and
            // callers can treat it as meaning nothing is scheduled.
            DateTime minExpireOnDate = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.Calendar.MaxSupportedDateTime;
            String inTableName = MessageUtil.GetMessageStoreTableName(Enum_Store.ToDo);
            DataSet ds = GetDataSetForStoreName(inTableName);
            try
            {
                Monitor.Enter(SHARED_ACCESS);
                String CondCluster = "";

                // An empty filter selects all rows, including ones already expired, and the
                // ascending sort puts the earliest ExpiresOn first.
                DataRow[] drs = ds.Tables[TODO_TABLE_NUMBER].Select(CondCluster,
                    Message.EXPIRESON + " ASC");

                if (drs.Length > 0)
                {
                    Message msg = PopulateMessage("", drs[0]);
                    minExpireOnDate = msg.ExpiresOn;
                }
            }
            catch (Exception ex)
            {
                bool result = Log.HandleException(ex, "Propagate Policy");
                if (result == true)
                {
                    throw new ASReadException("unable to get min. expiry date", ex);
                }
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
            return minExpireOnDate;
        }

        public DateTime GetMinNextAlertDate()
        {
            DateTime minNextAlert = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.Calendar.MaxSupportedDateTime;

            String inTableName = MessageUtil.GetMessageStoreTableName(Enum_Store.ToDo);
            DataSet ds = GetDataSetForStoreName(inTableName);
            try
            {
                Monitor.Enter(SHARED_ACCESS);
                // Only messages with alerts left count; with none, the maximum supported date is
                // returned.
                String CondCluster = Message.REMAININGALERTS + ">0";

                DataRow[] drs = ds.Tables[TODO_TABLE_NUMBER].Select(CondCluster,
                    Message.NEXTALERTTIME + " ASC");

                if (drs.Length > 0)
                {
                    Message msg = PopulateMessage("", drs[0]);
                    minNextAlert = msg.NextAlertTime;
                }
            }
            catch (Exception ex)
            {
                bool result = Log.HandleException(ex, "Propagate Policy");
                if (result == true)
                {
                    throw new ASReadException("unable to get min. next alert date", ex);
                }
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
            return minNextAlert;
        }

    }
}
