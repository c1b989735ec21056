using System;
using System.Collections;

namespace DorreVan.Common.Messaging.Messages
{
    /// <summary>
    /// Selects messages by their properties, the events raised on them and their store.
    /// </summary>
    public class MessageFilter
    {
        string m_FilterName;
        Hashtable m_MsgProperties;
        ArrayList m_Events;
        Enum_Store m_Store;

        public MessageFilter(string name)
        {
            m_FilterName = name;
            m_MsgProperties = new Hashtable();
            m_Events = new ArrayList();
        }

        public string FilterName
        {
            get { return m_FilterName; }
        }

        /// <summary>
        /// The store the filtered messages are in
        /// </summary>
        public Enum_Store Store
        {
            get { return m_Store; }
            set { m_Store = value; }
        }

        /// <summary>
        /// Asks for messages whose property (column name of Message) equals the value
        /// </summary>
        public void SetFilterMsgProperty(string name, object value)
        {
            m_MsgProperties[name] = value;
        }

        public object GetFilterMsgProperty(string name)
        {
            return m_MsgProperties[name];
        }

        /// <summary>
        /// Gets the names of the properties the filter asks for
        /// </summary>
        public ArrayList GetAllKeyNames()
        {
            return new ArrayList(m_MsgProperties.Keys);
        }

        /// <summary>
        /// Asks for the given event; without any, the filter takes all events
        /// </summary>
        public void SetFilterEvent(EventType evt)
        {
            m_Events.Add(evt);
        }

        /// <summary>
        /// Checks a message on which an event was raised in a store against the filter
        /// </summary>
        /// <returns>true if all filter properties are equal, the event is asked for and the store is the filter's</returns>
        public bool DoesMessageMatchFilter(Message msg, EventType evt, Enum_Store store)
        {
            if (store != m_Store || (m_Events.Count != 0 && !m_Events.Contains(evt)))
            {
                return false;
            }
            foreach (DictionaryEntry entry in m_MsgProperties)
            {
                if (!Object.Equals(msg.getProperty((string)entry.Key), entry.Value))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
