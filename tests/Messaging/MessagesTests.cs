using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using DorreVan.Common.Messaging.Messages;
using DorreVan.Common.Messaging.Server;
using Xunit;

namespace DorreVan.Tests.Messaging
{
    public class MessagesTests
    {
        [Fact]
        public void PropertyNamesFollowTheColumnsOfTheShippedSchema()
        {
            DataSet ds = new DataSet();
            ds.ReadXmlSchema(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ToDoMessages.xsd"));
            DataColumnCollection columns = ds.Tables[0].Columns;
            // The enumerator is walked in step with the columns. The final MoveNext check after
            // the loop ensures that Message has no names beyond the schema's columns.
            IEnumerator names = Message.getPropertyNames();
            for (int i = 0; i < columns.Count; i++)
            {
                Assert.True(names.MoveNext());
                string name = (string)names.Current;
                Assert.Equal(columns[i].ColumnName, name);
                Type type = Message.getPropertyType(name);
                // The schema holds enum properties as byte columns, so an enum type is mapped to
                // byte before the comparison.
                Assert.Equal(type.IsEnum ? typeof(byte) : type, columns[i].DataType);
            }
            Assert.False(names.MoveNext());
        }

        [Fact]
        public void ShippedSchemaKeepsDatesTheServerWritesInTheUsersCulture()
        {
            // the server stores each DateTime as ToString() and reads it back with Convert.ChangeType, both in the current culture
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE gives DateTime.ToString a culture-specific form. The finally block restores
            // the thread's culture, so other tests on this thread keep their culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string schema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ToDoMessages.xsd");
            try
            {
                DataSet ds = new DataSet();
                ds.ReadXmlSchema(schema);
                DataRow dr = ds.Tables[0].NewRow();
                // No fractional seconds, so the ToString form, which drops milliseconds, converts
                // back to exactly this value.
                DateTime received = new DateTime(2026, 3, 4, 5, 6, 7);
                foreach (DataColumn column in ds.Tables[0].Columns)
                    dr[column] = column.DataType == typeof(DateTime) ? received.ToString() : column.DataType == typeof(string) ? "x" : (object)0;
                dr[Message.EXPIRESON] = DateTime.MaxValue.ToString();
                ds.Tables[0].Rows.Add(dr);
                StringWriter xml = new StringWriter();
                ds.WriteXml(xml);

                // A second DataSet built from the same schema reads the XML back, as the store
                // would.
                DataSet store = new DataSet();
                store.ReadXmlSchema(schema);
                store.ReadXml(new StringReader(xml.ToString()));
                // Convert.ChangeType without a provider parses in the current culture (de-DE
                // here), matching how the string was produced.
                Assert.Equal(received, Convert.ChangeType(store.Tables[0].Rows[0][Message.RECEIVEDON].ToString(), typeof(DateTime)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PropertiesAreReadAndWrittenByColumnNameAndMessagesAreEqualById()
        {
            Message msg = new Message();
            // The RemaingAlerts property is stored under the REMAININGALERTS column name.
            msg.RemaingAlerts = 3;
            Assert.Equal(3, msg.getProperty(Message.REMAININGALERTS));
            string changed = null;
            // The handler records the last property name raised, so the test can tell whether
            // setProperty fired PropertyChanged. The Severity set with false leaves it null, and
            // the ID set with true records "ID".
            msg.PropertyChanged += (s, e) => changed = e.PropertyName;
            msg.setProperty("Severity", eSeverity.Critical, false);
            Assert.Equal(eSeverity.Critical, msg.Severity);
            Assert.Null(changed);
            msg.setProperty("ID", "HPHC-CriticalID", true);
            Assert.Equal("HPHC-CriticalID", msg.Id);
            Assert.Equal("ID", changed);

            Message copy = new Message();
            copy.Id = msg.Id;
            // copy has only Id set yet equals msg, so equality goes by Id. Update then copies
            // Severity across, and a fresh Message without an Id is unequal.
            Assert.Equal(msg, copy);
            copy.Update(msg);
            Assert.Equal(eSeverity.Critical, copy.Severity);
            Assert.NotEqual(msg, new Message());
        }

        [Fact]
        public void FilterMatchesItsPropertiesEventsAndStore()
        {
            Message msg = new Message();
            msg.ActionType = "ASLCMD";
            MessageFilter filter = new MessageFilter("AllASLCMD");
            filter.SetFilterMsgProperty(Message.ACTIONTYPE, "ASLCMD");
            filter.Store = Enum_Store.FALSE;
            Assert.True(filter.DoesMessageMatchFilter(msg, EventType.ms_Modify, Enum_Store.ToDo));

            // After the MessageDelete event is set, ms_Delete matches and ms_Update does not. The
            // Archive store fails even though Store is FALSE, and a different ActionType fails the
            // property match.
            filter.SetFilterEvent(EventType.MessageDelete);
            Assert.True(filter.DoesMessageMatchFilter(msg, EventType.ms_Delete, Enum_Store.ToDo));
            Assert.False(filter.DoesMessageMatchFilter(msg, EventType.ms_Update, Enum_Store.ToDo));
            Assert.False(filter.DoesMessageMatchFilter(msg, EventType.ms_Delete, Enum_Store.Archive));
            msg.ActionType = "HPSUCMD";
            Assert.False(filter.DoesMessageMatchFilter(msg, EventType.ms_Delete, Enum_Store.ToDo));
        }

        [Fact]
        public void AlertServiceShutsDownBeforeItWasCreated()
        {
            // the shutdown id of AlertServiceManager, given before any GetAlertService
            AlertServiceManager.ShutDown("0C1D28D1-BB8C-46e9-BC0E-BA17C284E399");
        }

        [Fact]
        public void WrapperStoresLiveInTheToDoTable()
        {
            Assert.Equal("ToDoMessages", MessageUtil.GetMessageStoreTableName(Enum_Store.Global));
            Assert.Equal("ToDoMessages", MessageUtil.GetMessageStoreTableName(Enum_Store.ToDo));
            Assert.Equal("ArchiveMessages", MessageUtil.GetMessageStoreTableName(Enum_Store.Archive));
        }
    }
}
