/*
 * Keeps one client's message filters and their callbacks in two hashtables keyed by filter name,
 * under a fresh GUID string as its client ID. A dispatcher asks it which filters match a message,
 * event type and store, then fetches each matching filter's callback.
 */
using System.Collections;
using System;

using DorreVan.Common.Messaging.Messages;

namespace DorreVan.Common.Messaging.Server
{
	/// <summary>
	/// Holds the message filters and callbacks of one client.
	/// </summary>
	public class ClientSession
	{
		string m_ClientID;
		Hashtable m_HashTable;
		Hashtable m_filterCallback;
			
			

		public ClientSession()
		{
			m_ClientID = Guid.NewGuid().ToString();	
			m_HashTable = new Hashtable();
			m_filterCallback = new Hashtable();
		}

		public string ClientID
		{
			get
			{
				return m_ClientID;
			}
		}

		public void AddFilter(MessageFilter MsgFilter, MessageAlert callBack)
		{
			// A filter whose name is already present replaces both the stored filter and its
			// callback, so names are unique within a session.
			m_HashTable[MsgFilter.FilterName] = MsgFilter;
			m_filterCallback[MsgFilter.FilterName] = callBack;
						
		}

		public void RemoveFilter(MessageFilter MsgFilter)
		{
			// Removal goes by name only, so any filter object with the same FilterName removes the
			// stored one.
			if(m_HashTable.Contains(MsgFilter.FilterName))
			{
				m_HashTable.Remove(MsgFilter.FilterName);
				m_filterCallback.Remove(MsgFilter.FilterName);
			}
		}

		public MessageAlert GetFilterCallBack(MessageFilter msgFilter)
		{
			return  (MessageAlert)m_filterCallback[msgFilter.FilterName];
		}





		public ArrayList GetMatchedFilters(Message Msg, EventType Evt, Enum_Store Store)
		{
           
			ArrayList myAL = new ArrayList();
			IDictionaryEnumerator myEnumerator = m_HashTable.GetEnumerator();

			while(myEnumerator.MoveNext())
			{
                MessageFilter filter = (MessageFilter)myEnumerator.Value;
				if(filter.DoesMessageMatchFilter(Msg,Evt,Store))
				{					
					myAL.Add(filter);
				}
			}	


			return myAL;
		}



	}
}
