/*
 * Keeps a message view in step with server events for one filter. The constructor hooks each
 * message's PropertyChanged, counts messages whose BatchUpdateble is Checked, and subscribes
 * OnServerEvent with the server. Events are marshalled through Dispatcher.Invoke to UpdateView,
 * which inserts, removes or updates messages, raises collection notifications, and forwards the
 * event through MsgCollectionChanged. m_checkedBatchCount backs HasCheckedBatchUpdatable, whose
 * change notice is raised only when the count moves to or from zero.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Reflection;

using DorreVan.Common.Utility.Logging;
using DorreVan.Common.Messaging.Interface;
using DorreVan.Common.Messaging.Messages;


namespace DorreVan.Common.Messaging.Server
{

	public class MessageCollectionViewImpl : MessageCollectionView
	{

		public delegate void OnCollectionChangeDelegate(NotifyCollectionChangedEventArgs newArgs);

		
		
		/// <summary>
		/// Holds the underline messages
		/// </summary>		
		IList m_msgList;
		/// <summary>
		/// Internally save a count of checked batch updateable messages
		/// </summary>
		int m_checkedBatchCount;
        public override event PropertyChangedEventHandler MsgPropertyChanged;
        public override event NotifyCollectionChangedEventHandler MsgCollectionChanged;



		/// <summary>
		/// Handles server event upon any message changes
		/// </summary>
		/// <param name="msgEvent"></param>
		/// <param name="msgList"></param>
		private void OnServerEvent(EventType msgEvent, MessageList msgList)
		{
			// Dispatcher.Invoke runs UpdateView on the view's dispatcher thread and blocks the
			// caller until it finishes, so the list and counter change only on that thread.
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, 
				                    new UpdateViewDelegate(this.UpdateView), 
									new UpdateViewArg(msgEvent,msgList));
		}


		private void UpdateView(object arg)
		{
            UpdateViewArg uval = (UpdateViewArg)arg;
            EventType msgEvent = uval.EventType;
            MessageList msgList = uval.MsgList;
			NotifyCollectionChangedEventArgs newArgs = null;
			// The count before the change is kept so the HasCheckedBatchUpdatable notice at the
			// end fires only when the count crosses zero.
			int batchCount = m_checkedBatchCount;
			

		
			switch(msgEvent)
			{
				case EventType.Add:					
					foreach(Message msg in msgList)
                    {
						// Only unexpired messages are added. Each is inserted at index 0, so the
						// last message in msgList ends up first, with one Add notice per message
						// at index 0.
						if(DateTime.Now < msg.ExpiresOn)
						{
                            m_msgList.Insert(0,msg);
                            msg.PropertyChanged += new PropertyChangedEventHandler(OnMsgPropertyChanged);
                            newArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, msg, 0);
		
                            OnCollectionChanged(newArgs);
                            if(msg.BatchUpdateble==eBatchUpdateble.Checked)
                            {
                                m_checkedBatchCount++;
                            }

						}
					}

                    // External listeners get one Add carrying the whole incoming list, including
                    // expired messages that were not inserted.
                    if (MsgCollectionChanged != null)
                        MsgCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, msgList));
					break;

				case EventType.Remove:
                    foreach (Message msg in msgList)
					{
						// Contains uses the list's equality, so a message to remove must compare
						// equal to the stored instance.
						if(m_msgList.Contains(msg))
						{
							if(msg.BatchUpdateble==eBatchUpdateble.Checked)
							{
								m_checkedBatchCount--;
							}
							m_msgList.Remove(msg);
						}
					}
					// One Reset is raised instead of per-item removals, even when nothing was
					// removed.
					newArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
					OnCollectionChanged(newArgs);

                    if (MsgCollectionChanged != null)
                        MsgCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, msgList));
					break;

				
                
				case EventType.Update:
					bool bFlag = false;

					
					foreach(Message msg in msgList)
					{
						// Unexpired messages update an existing entry matched by Id. Expired ones
						// are removed if present, and any such removal triggers a single Reset.
						if(DateTime.Now < msg.ExpiresOn)
						{
							ModifyMessage(msg);							
						}
						else
						{
							if(m_msgList.Contains(msg))
							{
								if(msg.BatchUpdateble==eBatchUpdateble.Checked)
								{
									m_checkedBatchCount--;
								}
								m_msgList.Remove(msg);
								if(!bFlag)
								{
									bFlag = true;
								}
							}
						}
					}
					
					
					if(bFlag)
					{
						newArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
						OnCollectionChanged(newArgs);						
					}

                    // Updates are also forwarded to external listeners as an Add carrying the
                    // whole list.
                    if (MsgCollectionChanged != null)
                        MsgCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, msgList));

					break;
				
			}
			
			if(batchCount!=m_checkedBatchCount)
			{
				// Example: the count going 0 to 2 raises the notice, 2 to 1 does not, and 1 to 0
				// does.
				if(batchCount==0 || m_checkedBatchCount==0)
				{
					OnPropertyChanged(new PropertyChangedEventArgs("HasCheckedBatchUpdatable"));
				}
			}			

		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
		{             
			try
			{								
				// Exceptions from the base notification are passed to Log.HandleException and
				// rethrown only if it asks for that.
				base.OnCollectionChanged(args);
			}
			catch (Exception ex)
			{
                //We are swallowing this exception
                bool bRethrow = Log.HandleException(ex, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);               
				if (bRethrow)
				{
					throw;
				}
			}
		}


        private void OnMsgPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            Message msg = sender as Message;
            // Only BatchUpdateble changes adjust the count. All other property changes simply pass
            // through to MsgPropertyChanged.
            if ((msg != null) && args.PropertyName == "BatchUpdateble")
            {
                int count = m_checkedBatchCount;
                // Each event moves the count by at most one. A value that is neither Checked nor
                // Unchecked leaves it unchanged.
                if (msg.BatchUpdateble == eBatchUpdateble.Checked)
                {
                    m_checkedBatchCount++;
                }
                if (msg.BatchUpdateble == eBatchUpdateble.Unchecked)
                {
                    m_checkedBatchCount--;
                }

                if (count != m_checkedBatchCount)
                {
                    if (count == 0 || m_checkedBatchCount == 0)
                    {
                        OnPropertyChanged(new PropertyChangedEventArgs("HasCheckedBatchUpdatable"));
                    }
                }
            }

            //still notify our listeners
            if (MsgPropertyChanged != null)
            {
                MsgPropertyChanged(sender, args);
            }
        }


		private void ModifyMessage(Message msg)
		{
			bool bFound = false;			
			Message foundMsg = null;

			// Linear search of the view by Id that stops at the first match. If nothing matches,
			// the update is ignored.
			for(int i=0; i<Count && !bFound; i++)
			{
				foundMsg = (Message)GetItemAt(i);				
				if(msg.Id.Equals(foundMsg.Id))
				{					
					bFound = true;
				}
			}

			if(bFound)
			{               
				// The count is adjusted from the stored state to the incoming state before Update
				// copies the new values, for example stored Unchecked and incoming Checked adds
				// one.
				if(msg.BatchUpdateble==eBatchUpdateble.Checked)
				{
					if(foundMsg.BatchUpdateble!=eBatchUpdateble.Checked)
					{
						m_checkedBatchCount++;
					}	
				}
				else if(msg.BatchUpdateble==eBatchUpdateble.Unchecked)
				{
					if(foundMsg.BatchUpdateble==eBatchUpdateble.Checked)
					{
						m_checkedBatchCount--;
					}
				}
				// The stored instance is updated in place, so it keeps its position and its
				// PropertyChanged hook.
				foundMsg.Update(msg);
			}
		}

		public MessageCollectionViewImpl(string clientId,IMessagingServer msgServer,IList msgList,MessageFilter filter) :
			base(msgList)
		{
			m_msgList = msgList;
			foreach(Message msg in m_msgList)
			{
				msg.PropertyChanged += new PropertyChangedEventHandler(OnMsgPropertyChanged);
				if(msg.BatchUpdateble==eBatchUpdateble.Checked)
				{
					m_checkedBatchCount++;
				}
			}
			// Subscribing last means the first server event sees a count already built from the
			// initial list.
			msgServer.SubscribeForEvents(clientId,filter,new MessageAlert(OnServerEvent));
		}

		public override bool HasCheckedBatchUpdatable
		{
			get
			{
				return m_checkedBatchCount>0;
			}
		}


        /// <summary>
        /// Wraps the event type and list in one object so UpdateView can take the single argument
        /// that UpdateViewDelegate passes.
        /// </summary>
        private class UpdateViewArg
        {
            private EventType m_eType;
            private MessageList m_msgList;

            public UpdateViewArg(EventType eType, MessageList msgList)
            {
                m_eType = eType;
                m_msgList = msgList;
            }
            public EventType EventType
            {
                get { return m_eType; }
            }

            public MessageList MsgList
            {
                get { return m_msgList; }
            }
        }
        /// <summary>
        /// Method rename or type change will require
        /// change here too
        /// </summary>
        private delegate void UpdateViewDelegate(object args);
	}
}
