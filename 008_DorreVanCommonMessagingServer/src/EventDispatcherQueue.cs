/*
 * Delivers message events to client sessions on a dedicated worker thread. addEventInfo copies the
 * ids of the sessions registered at that moment into a WorkItem, queues it and pulses the worker.
 * process takes items in arrival order, looks each session up again, groups the event's messages
 * by matching filter and calls each filter's callback once with its group. Session registration,
 * the queue and the stop flag share the monitor on m_EventDispatcherLock, which is held only
 * briefly. start must run before events are accepted, because addEventInfo drops events while no
 * thread exists.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using DorreVan.Common.Utility.Logging;
using DorreVan.Common.Messaging.Messages;

namespace DorreVan.Common.Messaging.Server
{
	/// <summary>
	/// Class that represents event information. 
	/// </summary>
	public class EventInfo
	{
		string m_clientId;
		MessageList m_msgList;
		EventType m_eType;
		Enum_Store m_store;

		public EventInfo(string clientId,MessageList msgList,EventType eType,Enum_Store store)
		{
			m_clientId = clientId;
			m_msgList = msgList;
			m_eType = eType;
			m_store = store;
		}

		
		
		public string ClientId
		{
			get
			{
				return m_clientId;
			}
		}

		public MessageList MessageList
		{
			get
			{
				return m_msgList;
			}
		}

		public EventType EventType
		{
			get
			{
				return m_eType;
			}
		}

		public Enum_Store Store
		{
			get
			{
				return m_store;
			}
		}

	} //end EventInfo






	/// <summary>
	/// Responsible for running an event
	/// </summary>
	internal class EventDispatcher
	{
		object m_clientSessionLock = new object();
        object m_EventDispatcherLock = new object();

		Thread m_thread;
		bool m_done;
		List<EventInfo> m_fifoEventQueue;
        List<WorkItem> m_fifoWorkItemQueue;
		Hashtable m_clientSession;
        NotifyWarningDelegate m_warningCallback;


        /// <summary>
        /// Pairs an event with the session ids present when it was queued, so sessions registered
        /// later never receive it.
        /// </summary>
        private class WorkItem
        {
            private List<string> m_clientIdList;
            private EventInfo m_eventInfo;

            public WorkItem(EventInfo eInfo, List<string> clientIdList)
            {
                m_eventInfo = eInfo;
                m_clientIdList = clientIdList;
            }

            public List<string> ClientIdList
            {
                get { return m_clientIdList; }
            }

            public EventInfo EventInfo
            {
                get { return m_eventInfo; }
            }
        }

		public EventDispatcher(NotifyWarningDelegate warningCallback)
		{
            m_warningCallback = warningCallback;
			m_done = false;
            m_fifoWorkItemQueue = new List<WorkItem>();
			m_clientSession = new Hashtable();
		}

		public void registerClientSession(ClientSession clientSession)
		{
			try
			{
				Monitor.Enter(m_EventDispatcherLock);
				// Registering a ClientID that is already present is ignored, and the first session
				// object stays.
				if(!m_clientSession.ContainsKey(clientSession.ClientID))
				{
					m_clientSession.Add(clientSession.ClientID,clientSession);
				}
			}
			finally
			{
				Monitor.Exit(m_EventDispatcherLock);
			}
		}

		public void unregisterClientSession(string clientId)
		{
			try
			{
				Monitor.Enter(m_EventDispatcherLock);
				// Removing an unknown id does nothing. Queued items still list a removed id, but
				// process skips it because the lookup then returns null.
				m_clientSession.Remove(clientId);
			}
			finally
			{
				Monitor.Exit(m_EventDispatcherLock);
			}
		}



		public void start()
		{
			try
			{
				Monitor.Enter(m_EventDispatcherLock);
				// A non-null m_thread is what makes addEventInfo start accepting events.
				m_thread = new Thread(new ThreadStart(this.process));
				m_thread.Start();
			}
			finally
			{
				Monitor.Exit(m_EventDispatcherLock);
			}
		}


		public void stop()
		{
			try
			{
				Monitor.Enter(m_EventDispatcherLock);
				// Setting m_done under the lock and pulsing wakes a worker that is waiting on an
				// empty queue. The worker then sees m_done and leaves its loop, and any items
				// still queued are not delivered.
				m_done = true;
				Monitor.Pulse(m_EventDispatcherLock);
			}
			finally
			{
				Monitor.Exit(m_EventDispatcherLock);
			}
		}

		
        /// <summary>
        /// interesting trick here - when we add an event, we copy the session ids into the workitem queue.
        /// This is an atomic task, which cannot be compromised by sessions added/removed afterwards
        /// </summary>
		public void addEventInfo(EventInfo eInfo)
		{
			try
			{
				Monitor.Enter(m_EventDispatcherLock);
                if (m_thread != null)
                {
                    List<string> sessionIds = new List<string>();
                    IEnumerator myEnumerator = m_clientSession.Keys.GetEnumerator();
                    while (myEnumerator.MoveNext())
                    {
                        sessionIds.Add((string)myEnumerator.Current);
                    }
                    // With no registered sessions, the event is discarded rather than kept for
                    // sessions that register later. For example, with zero sessions nothing is
                    // queued and there is no pulse.
                    if (sessionIds.Count > 0)
                    {
                        //so we have a valid event and some sessions - put it together
                        m_fifoWorkItemQueue.Add(new WorkItem(eInfo, sessionIds));
                        Monitor.Pulse(m_EventDispatcherLock);
                    }
                }
			}
			finally
			{
				Monitor.Exit(m_EventDispatcherLock);
			}
		}

        /// <summary>
        /// The logic here makes sure we do NOT lock when the event is processed or when the session is found / is dispatched to
        /// 
        /// only when the queue is checked for a new event to process is the lock acquired and then immediately released
        /// </summary>
		protected void process()
		{
            WorkItem workItem = null;
			while (!m_done)
			{
				workItem = null;
				try
				{
					// The lock is held only to check and dequeue. Wait releases it while idle and
					// reacquires it when pulsed.
					Monitor.Enter(m_EventDispatcherLock);
                        if (m_fifoWorkItemQueue.Count == 0)
						{
							// This is a single Wait rather than a loop. A wake with the queue
							// still empty leaves workItem null, and the outer loop checks m_done
							// again.
							Monitor.Wait(m_EventDispatcherLock);
						}

                        if (!m_done)
						{
                            workItem = null;
                            if (m_fifoWorkItemQueue.Count > 0)
							{
                                workItem = m_fifoWorkItemQueue[0];
                                // Taking from index 0 while addEventInfo appends at the end keeps
                                // events first in, first out.
                                m_fifoWorkItemQueue.RemoveAt(0);
							}
						}
					
				}
				catch (Exception ex)
				{
					// If Log.HandleException asks for a rethrow, the exception leaves the thread
					// and ends dispatching. Otherwise listeners get an ASEventDispatcherException
					// through the warning callback and the loop continues.
					Log.Error("error getting WorkItem from queue" +  ex);
					bool bRethrow = Log.HandleException(ex, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
					if (bRethrow)
					{
						throw;
					}
					else
					{
						m_warningCallback(this, new ASEventDispatcherException("error getting WorkItem from queue",ex));										 
					}
				}
				finally
				{
					Monitor.Exit(m_EventDispatcherLock);
				}

                if (workItem != null)
                {
                    //here's one we prepared earlier!
                    ClientSession clientSession;
                    foreach (string sessionId in workItem.ClientIdList)
                    {
                        try
                        {
                            try
                            {
                                Monitor.Enter(m_EventDispatcherLock);
                                // Each session is looked up under the lock, which is released
                                // before any filtering or callbacks run. Client code therefore
                                // never executes while the dispatcher lock is held.
                                clientSession = (ClientSession)m_clientSession[sessionId];
                            }
                            finally
                            {
                                Monitor.Exit(m_EventDispatcherLock);
                            }
                            if (clientSession != null)
                            {
                                //so there is a valid session (client geneartes one, and allocated one from manager)
                                //formulate a hash of matches - filter and messages that match
                                Hashtable filterToMsgs = new Hashtable();
                                foreach (Message message in (ArrayList)workItem.EventInfo.MessageList)
                                {
                                    ArrayList filters = clientSession.GetMatchedFilters(message, workItem.EventInfo.EventType, workItem.EventInfo.Store);
                                    foreach (MessageFilter filter in filters)
                                    {
                                        MessageList msgsForFilter = (MessageList)filterToMsgs[filter];
                                        if (msgsForFilter == null)
                                        {
                                            msgsForFilter = new MessageList();
                                            filterToMsgs[filter] = msgsForFilter;
                                        }
                                        msgsForFilter.Add(message);
                                    }
                                }
                                //we are done prefiltering, lets dispatch all messages for their respective filters
                                foreach (MessageFilter filter in filterToMsgs.Keys)
                                {
                                    MessageAlert msgCallBack = clientSession.GetFilterCallBack(filter);
                                    // Callbacks run on this worker thread. If one throws, the rest
                                    // of that session's filters are skipped, but the catch below
                                    // lets the remaining sessions still be served.
                                    msgCallBack(workItem.EventInfo.EventType, (MessageList)filterToMsgs[filter]);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The same rethrow-or-warn rule as above applies here, but per
                            // session, so one failing client does not stop delivery to the others.
                            Log.Error("error raising event" + ex);
                            bool bRethrow = Log.HandleException(ex, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
                            if (bRethrow)
                            {
                                throw;
                            }
                            else
                            {
                                m_warningCallback(this, new ASEventDispatcherException("error raising event", ex));
                            }
                        }
                    }//end for
				}
			}			
		}
	}
}
