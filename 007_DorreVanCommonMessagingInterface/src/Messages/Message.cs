/*
 * Represents one alert as a Hashtable of values keyed by store column name, with typed properties
 * layered over it. Two parallel static arrays give each column's name and type in schema order,
 * and the constructor fills every column with a default from them. getPropertyNames and
 * getPropertyType expose the schema, while getProperty and setProperty read and write any column
 * by name. Each typed setter goes through setProperty, so it raises PropertyChanged with the
 * column name. Identity, for both Equals and hashing, is the Id column alone.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace DorreVan.Common.Messaging.Messages
{
    /// <summary>
    /// One alert message. Its properties are the columns of the message store (ToDoMessages.xsd).
    /// </summary>
    public class Message : INotifyPropertyChanged
    {
        /// <summary>
        /// These constants are keys of m_Properties; the typed properties use them, or literals
        /// that must spell the same names.
        /// </summary>
        private const string ID = "ID";
        public const string APPID = "AppID";
        public const string ACTIONTYPE = "ActionType";
        public const string RECEIVEDON = "ReceivedOn";
        public const string EXPIRESON = "ExpiresOn";
        public const string NEXTALERTTIME = "NextAlertTime";
        public const string REMAININGALERTS = "RemainingAlerts";

        /// <summary>
        /// The store's column names, in the schema's column order (rows are written by position)
        /// </summary>
        private static readonly string[] s_PropertyNames = { ID, APPID, "AppMsgID", ACTIONTYPE, "ActionParameterList", "Title", "Description",
            RECEIVEDON, EXPIRESON, "ElevateSvrOn", NEXTALERTTIME, "AlertFrequency", REMAININGALERTS, "AggregatedCount", "Alert",
            "BatchUpdateble", "State", "DescriptionDisplayType", "Severity" };
        /// <summary>
        /// Parallel to s_PropertyNames: index i gives the type of column i, so both arrays must
        /// keep the same length and order; for example, index 7 pairs ReceivedOn with DateTime.
        /// </summary>
        private static readonly Type[] s_PropertyTypes = { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
            typeof(DateTime), typeof(DateTime), typeof(DateTime), typeof(DateTime), typeof(int), typeof(int), typeof(int), typeof(bool),
            typeof(eBatchUpdateble), typeof(eState), typeof(eDescriptionDisplayType), typeof(eSeverity) };

        /// <summary>
        /// Holds every column by name; a name outside the schema reads as null, and setProperty
        /// with such a name adds a new entry without error.
        /// </summary>
        private Hashtable m_Properties = new Hashtable();

        public event PropertyChangedEventHandler PropertyChanged;

        public Message()
        {
            for (int i = 0; i < s_PropertyNames.Length; i++)
            {
                // Strings start empty, and value types get their default from
                // Activator.CreateInstance: DateTime.MinValue, 0, false and each enum's zero
                // value.
                m_Properties[s_PropertyNames[i]] = s_PropertyTypes[i] == typeof(string) ? String.Empty : Activator.CreateInstance(s_PropertyTypes[i]);
            }
            // no expiry, next alert or elevation until set
            ExpiresOn = NextAlertTime = ElevateSvrOn = CultureInfo.CurrentCulture.DateTimeFormat.Calendar.MaxSupportedDateTime;
            // ReceivedOn is the local time of construction; these setters raise PropertyChanged,
            // but no handler can be attached yet inside the constructor.
            ReceivedOn = DateTime.Now;
        }

        /// <summary>
        /// Gets the names of the message properties in the store's column order
        /// </summary>
        public static IEnumerator getPropertyNames()
        {
            // Enumerates the static array itself in column order, from ID first to Severity last.
            return s_PropertyNames.GetEnumerator();
        }

        /// <summary>
        /// Gets the type of a message property
        /// </summary>
        /// <param name="name">property (column) name</param>
        public static Type getPropertyType(string name)
        {
            // A name outside the schema makes IndexOf return -1 and so throws
            // IndexOutOfRangeException; the match is case-sensitive.
            return s_PropertyTypes[Array.IndexOf(s_PropertyNames, name)];
        }

        /// <summary>
        /// Gets a message property by its column name
        /// </summary>
        public object getProperty(string name)
        {
            return m_Properties[name];
        }

        /// <summary>
        /// Sets a message property by its column name
        /// </summary>
        /// <param name="name">property (column) name</param>
        /// <param name="value">new value</param>
        /// <param name="notify">raise PropertyChanged</param>
        public void setProperty(string name, object value, bool notify)
        {
            // Stores the value without checking it against the column's type, so a wrong type only
            // shows when a typed getter casts it.
            m_Properties[name] = value;
            // The event is raised even when the value is unchanged; passing notify as false lets
            // callers update silently.
            if (notify && PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Takes over all properties of the given message
        /// </summary>
        public void Update(Message msg)
        {
            // Copies every schema column, Id included, raising PropertyChanged once per column (19
            // events) whether or not a value differs; entries outside the schema are not copied.
            foreach (string name in s_PropertyNames)
            {
                setProperty(name, msg.getProperty(name), true);
            }
        }

        /// <summary>
        /// Two messages are equal when their Id strings are equal, whatever their other columns
        /// hold; an argument that is not a Message gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            Message msg = obj as Message;
            return msg != null && Id == msg.Id;
        }

        public override int GetHashCode()
        {
            // Hashes the same Id that Equals compares, so hashed collections agree with Equals.
            return Id.GetHashCode();
        }

        /// <summary>
        /// Each typed property unboxes its column with a cast, so a value stored under that name
        /// with another type throws InvalidCastException on read.
        /// </summary>
        public string Id
        {
            get { return (string)m_Properties[ID]; }
            set { setProperty(ID, value, true); }
        }

        public string AppID
        {
            get { return (string)m_Properties[APPID]; }
            set { setProperty(APPID, value, true); }
        }

        public string AppMsgID
        {
            get { return (string)m_Properties["AppMsgID"]; }
            set { setProperty("AppMsgID", value, true); }
        }

        public string ActionType
        {
            get { return (string)m_Properties[ACTIONTYPE]; }
            set { setProperty(ACTIONTYPE, value, true); }
        }

        public string ActionParameterList
        {
            get { return (string)m_Properties["ActionParameterList"]; }
            set { setProperty("ActionParameterList", value, true); }
        }

        public string Title
        {
            get { return (string)m_Properties["Title"]; }
            set { setProperty("Title", value, true); }
        }

        public string Description
        {
            get { return (string)m_Properties["Description"]; }
            set { setProperty("Description", value, true); }
        }

        public DateTime ReceivedOn
        {
            get { return (DateTime)m_Properties[RECEIVEDON]; }
            set { setProperty(RECEIVEDON, value, true); }
        }

        public DateTime ExpiresOn
        {
            get { return (DateTime)m_Properties[EXPIRESON]; }
            set { setProperty(EXPIRESON, value, true); }
        }

        public DateTime ElevateSvrOn
        {
            get { return (DateTime)m_Properties["ElevateSvrOn"]; }
            set { setProperty("ElevateSvrOn", value, true); }
        }

        public DateTime NextAlertTime
        {
            get { return (DateTime)m_Properties[NEXTALERTTIME]; }
            set { setProperty(NEXTALERTTIME, value, true); }
        }

        /// <summary>
        /// Minutes between two alerts
        /// </summary>
        public int AlertFrequency
        {
            get { return (int)m_Properties["AlertFrequency"]; }
            set { setProperty("AlertFrequency", value, true); }
        }

        /// <summary>
        /// Backed by the RemainingAlerts column through the REMAININGALERTS constant.
        /// </summary>
        public int RemaingAlerts
        {
            get { return (int)m_Properties[REMAININGALERTS]; }
            set { setProperty(REMAININGALERTS, value, true); }
        }

        public int AggregatedCount
        {
            get { return (int)m_Properties["AggregatedCount"]; }
            set { setProperty("AggregatedCount", value, true); }
        }

        public bool Alert
        {
            get { return (bool)m_Properties["Alert"]; }
            set { setProperty("Alert", value, true); }
        }

        public eBatchUpdateble BatchUpdateble
        {
            get { return (eBatchUpdateble)m_Properties["BatchUpdateble"]; }
            set { setProperty("BatchUpdateble", value, true); }
        }

        public eState State
        {
            get { return (eState)m_Properties["State"]; }
            set { setProperty("State", value, true); }
        }

        public eDescriptionDisplayType DescriptionDisplayType
        {
            get { return (eDescriptionDisplayType)m_Properties["DescriptionDisplayType"]; }
            set { setProperty("DescriptionDisplayType", value, true); }
        }

        public eSeverity Severity
        {
            get { return (eSeverity)m_Properties["Severity"]; }
            set { setProperty("Severity", value, true); }
        }
    }
}
