/*
 * Starts wrapper objects named in the application's configuration and hands each the messaging
 * server. start reads every section in the "WrappersConfigSection" group. For each, it loads the
 * assembly from its Assembly value and resolves ClassName. If that type implements
 * IMessagingClient, it creates an instance, calls start with the server, and stores it by class
 * name. stop calls stop on each stored wrapper, and GetWrapperByFullName returns one by that name.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using System.Configuration; //has reference to system.Configuration.dll

using DorreVan.Common.Messaging.Interface;
using DorreVan.Common.Messaging.Messages;
using DorreVan.Common.Utility.Logging;
using System.Reflection;



namespace DorreVan.Common.Messaging.Server
{

    /// <summary>
    /// This class is responsible for loading wrappers and bootstarping them. 
    /// </summary>
    public class WrapperManager
    {
        Hashtable m_WrapperList;
        IMessagingServer m_MsgReceiver;

        public WrapperManager(IMessagingServer Receiver)
        {
            m_WrapperList = new Hashtable();
            m_MsgReceiver = Receiver;

        }

        /// <summary>
        /// Starts all available wrappers. 
        /// </summary>
        public void start()
        {
            
            
            Configuration cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConfigurationSectionGroup mySectionGroup = cfg.GetSectionGroup("WrappersConfigSection");
            // When the section group is absent, no wrappers are started and no error is raised.
            if (mySectionGroup != null)
            {
                for(int i=0; i<mySectionGroup.Sections.Count; i++){
                    NameValueCollection config = (NameValueCollection)ConfigurationManager.GetSection(mySectionGroup.Sections[i].SectionInformation.SectionName);
                    string myAssembly = config["Assembly"];
                    Assembly assembly = Assembly.LoadFrom(myAssembly);
                    string myClassName = config["ClassName"];
                    Type classToLoad = assembly.GetType(myClassName);
                    if (classToLoad.GetInterface("DorreVan.Common.Messaging.Interface.IMessagingClient") != null)
                    {
                        // The try covers only creation, start and storing. Errors from loading the
                        // assembly or resolving the type leave start directly.
                        try
                        {
                            object instance = Activator.CreateInstance(classToLoad);
                            IMessagingClient client = (IMessagingClient)instance;
                            client.start(m_MsgReceiver);
                            // A wrapper is stored only after its start call returns. A second
                            // section with the same ClassName makes Add throw after that instance
                            // has already started, and the catch then defers to
                            // Log.HandleException.
                            m_WrapperList.Add(myClassName, instance);
                        }
                        catch (Exception e)
                        {
                            bool bRethrow = Log.HandleException(e, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
                            if (bRethrow)
                            {
                                throw;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops all instanciated wrappers
        /// </summary>
        public void stop()
        {
			IMessagingClient client;
			foreach(string myKey in m_WrapperList.Keys)
			{
				client = (IMessagingClient)m_WrapperList[myKey];
				if (client!=null)
					client.stop();
			}
        }

        /// <summary>
        /// gets the wrapper instance based on the wrapper's name
        /// </summary>
        /// <param name="name"></param>
        /// <returns>An object representing the running Wrapper</returns>
        public object GetWrapperByFullName(string name)
        {
            // The Hashtable indexer returns null for a name that was never stored.
            return m_WrapperList[name];
        }
    
    }
}
