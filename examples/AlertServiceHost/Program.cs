// Example of 007/008, the alert service: gets the service, starts it, connects, stores a message,
// reads it back with a filter, subscribes to its deletion, deletes it and shuts down.
// The store is kept in %USERPROFILE%\AppData\Roaming\Velvito-Calmelix\DorreVan; on first start the
// empty ToDoMessages.xml, ArchiveMessages.xml and ToDoMessages.xsd are copied there from the working
// folder (here: the folder of this exe). Wrappers are loaded from App.config (WrappersConfigSection):
// HPSUWrapper and HPHCWrapper (011); HPHCWrapper's texts are the alerts pillar's content, which the
// example puts in the application's properties as the main application's alerts pillar does.
using System;
using System.Threading;
using System.Windows;
using DorreVan.Common.Messaging.Interface;
using DorreVan.Common.Messaging.Messages;
using DorreVan.Common.Messaging.Server;
using DorreVan.PCAlertsPillar;

namespace AlertServiceHost
{
    class Program
    {
        static void Main(string[] args)
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            new Application().Properties["DorreVan.PCAlertsPillar.Content"] = AlertsPillar.GetContent();
            IMessagingServer server = AlertServiceManager.GetAlertService();
            server.StartServices();
            Thread.Sleep(1000); // the scheduler, the event dispatcher and the wrappers start on a thread of their own
            string clientId = server.Connect();

            Message msg = new Message();
            msg.Id = "Example-1";
            msg.AppID = "Example";
            msg.Title = "Example alert";
            msg.Severity = eSeverity.Attention;
            MessageList msgList = new MessageList();
            msgList.Add(msg);
            server.StoreMessage(clientId, msgList, Enum_Store.ToDo);

            MessageFilter filter = new MessageFilter("ExampleMessages");
            filter.SetFilterMsgProperty(Message.APPID, "Example");
            filter.Store = Enum_Store.ToDo;
            foreach (Message stored in server.GetMessages(clientId, filter))
            {
                Console.WriteLine("Stored:  " + stored.Id + " \"" + stored.Title + "\" " + stored.Severity + ", received " + stored.ReceivedOn);
            }

            ManualResetEvent deleted = new ManualResetEvent(false);
            filter.SetFilterEvent(EventType.MessageDelete);
            server.SubscribeForEvents(clientId, filter, delegate(EventType evt, MessageList msgs)
            {
                Console.WriteLine("Deleted: " + msgs[0].Id + " (" + evt + ")");
                deleted.Set();
            });
            server.DeleteSelectedMessages(clientId, msgList, Enum_Store.ToDo);
            if (!deleted.WaitOne(5000))
            {
                Console.WriteLine("No deletion event");
            }
            Console.WriteLine("Left:    " + server.GetMessages(clientId, filter).Count);
            server.ShutDown();
        }
    }
}
