using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using DorreVan.Common.ActionHandler;
using DorreVan.Common.Messaging.Messages;
using DorreVan.Common.Utility;
using DorreVan.Common.Utility.Logging;
using DorreVan.Common.Messaging;
using DorreVan.Common.Messaging.Interface;
using Microsoft.Win32;
using RulesEngineLib;


namespace DorreVan.Common.Messaging.Clients
{

	public class HPSUWrapper : ActionHandlerBase, IMessagingClient
	{
		public static readonly string AppID="HPSU";
		public static readonly string ACTION_TYPE = "HPSUCMD";
		IMessagingServer sender = null;
		string clientId = null;
        private string SHARED_LOCK = "DKDKD";
        private System.IO.FileSystemWatcher m_Watch = null;
        private MessageAlert m_CallBack = null;
		private string m_Path = null;
        private string m_ContentsFile = "Contents.dat";
		
        // Default Constructor
        public HPSUWrapper()
		{
		}

        private Microsoft.Win32.RegistryKey GetHpsuRegistryKey()
        {
            Microsoft.Win32.RegistryKey rKey = null;
            string HPSUKeyPath = @"SOFTWARE\MellaDor\IXVEVO Software Update";

            if (DorreVan.Common.Utility.EnhancedRegistry.Is64bitOS)
                rKey = EnhancedRegistry.Met_Wow64_GetRegKey(@"HKEY_LOCAL_MACHINE\" + HPSUKeyPath, true);

            if (rKey == null)
                rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(HPSUKeyPath, true);

            return rKey;
        }
        private bool EnableAdvisorHPSUPipe()
        {
            bool bRetVal = false;
            RegistryKey rKey = GetHpsuRegistryKey();
            if (rKey != null)
            {
                object versionKeyValue = rKey.GetValue("Version");
                string verionKeyStr = versionKeyValue as string;
                if (!string.IsNullOrEmpty(verionKeyStr))
                {
                    string[] verStrings = verionKeyStr.Split(new char[] { '.' });
                    int majorVerion = int.Parse(verStrings[0]);
                    if (majorVerion <= 4)
                        bRetVal = true;
                }
            }

            return bRetVal;
        }

		// Activate all Listners like, File Watcher, Read HPSU messages and Store them in File
		public void start(IMessagingServer sender)
		{
            if (!EnableAdvisorHPSUPipe())
            {
                Log.Info("Disabling IXVEVO advisor +  IXVEVO updates channel");
                Log.Error("HPU is not installed or 5.x verison of HPU is installed so disabling DorreVan + HPU channel");
                return;
            }

            // Register HPSU Command Action
			ActionManager.RegisterActionHandler(this.ActionType, this);  

			this.sender = sender;
			// Do The connection and get the Client ID
			clientId = sender.Connect();
			// Before we start, modify the registry
			try
			{
                RegistryKey rKey = GetHpsuRegistryKey();

				if (rKey != null)
				{
					m_Path = (string)rKey.GetValue("Run"); 
					if(string.IsNullOrEmpty(m_Path))
						m_Path = Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\IXVEVO\IXVEVO Software Update\");
					
					rKey.SetValue("SuppressNotify", (int) 1);
					rKey.SetValue("notify", (int)2);
				}
			}
			catch(Exception e) 
			{
				if(Log.HandleException(e,  MethodBase.GetCurrentMethod().DeclaringType) == true)
					throw;
			}

			// Do thing only if the path is valid.
			if(!string.IsNullOrEmpty(m_Path) && File.Exists(Path.Combine(m_Path, "Contents.dat")))
			{
				m_ContentsFile = "Contents.dat";
				m_CallBack = new MessageAlert(m_AlertService_MessageEvent);
				m_Watch =  new FileSystemWatcher();
				m_Watch.Path = m_Path;

				// Watch for changes in LastWrite times.
				m_Watch.NotifyFilter = NotifyFilters.LastWrite;
				
				// Only watch Contents.dat files.
				m_Watch.Filter = m_ContentsFile;

				// Add event handlers.
				m_Watch.Changed += new FileSystemEventHandler(OnFileChanged);
				m_Watch.Created += new FileSystemEventHandler(OnFileChanged);
				m_Watch.Deleted += new FileSystemEventHandler(OnFileChanged);

				// Begin watching.
				m_Watch.EnableRaisingEvents = true;

				OnFileChanged(null, new FileSystemEventArgs(WatcherChangeTypes.Changed, m_Path, "Contents.dat"));
			}
		}

		// This technically should not be here. But was done like this due to paucity of time and requirement of this specific channel shortly.
		public override string ActionType 
		{
			get { return ACTION_TYPE; }
		}

		public void CreateHpsuUpdateFile(object Param)
        {
		    #region Choose which Packages should be downloaded
            List<String> PackagesToBeSynched;
            if (Param.GetType().Equals(typeof (String)))
            {
                PackagesToBeSynched = new List<String>();
                PackagesToBeSynched.Add((String) Param);
            } 
            else
                PackagesToBeSynched = (List<string>)Param;
            #endregion

            // Get all Packages
            ContentCollection Collection = ReadHPSUMsg();
            if (Collection == null)
                return;
            String PackageIDsToBeRemoved = String.Empty;
            int NumBeingRemoved = 0;
            for (int Index = 1; Index <= Collection.Count;Index++)
            {
                Boolean bFoundIt = false;
                for (int QueueIndex = 0; QueueIndex < PackagesToBeSynched.Count;QueueIndex++)
                    if (Collection[Index].PackageID.Equals(PackagesToBeSynched[QueueIndex]))
                        bFoundIt = true;
                if (bFoundIt == false)
                {
                    PackageIDsToBeRemoved = PackageIDsToBeRemoved + Collection[Index].PackageID;
                    NumBeingRemoved++;
                }
            }
           if (!System.IO.File.Exists(System.IO.Path.Combine(m_Path, "Updates.dat")))
            UniversalLauncher.Instance.Launch(new String[] { System.IO.Path.Combine(m_Path, "HPWUCli.exe"), "/popup"}, true, -1);
                // First remove those packages that are no longer required
                int ReturnVal = 1;
            if (NumBeingRemoved != 0)
            {
                Process Proc = new Process();
                Proc.StartInfo.FileName = "hpsudelpacks.exe";
                Proc.StartInfo.Arguments = NumBeingRemoved + " " + PackageIDsToBeRemoved;
                Proc.StartInfo.CreateNoWindow = true;
                Proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Proc.Start();
                Proc.WaitForExit();
                try
                {
                    ReturnVal = Proc.ExitCode;
                }
                catch (Exception)
                {
                    ReturnVal = 1;  // Default we will simply go ahenad in thsi case
                }
            }

            // Only ifwe have succesfully removed packages is it eman that wo halso shoudl be updatign (dowloading)
            if (ReturnVal == 1)
            {
                // Download and Install updates
                UniversalLauncher.Instance.Launch(new String[] { System.IO.Path.Combine(m_Path, "HPWUCli.exe"), "/download" }, true, -1);
                // Synch message DB - So that any downloaded messages are availabel in the UI
                SynchMessages();
                // Going through this ugly code since HPU does not signal us and we wouldn't want the message to disappear from the UI after a download.
                OnFileChanged(null, new FileSystemEventArgs(WatcherChangeTypes.Changed, m_Path, "Contents.dat"));
            }
        }

        // This fucntion gets called from UI what time user requetss to Update (or remove) an item.
        public override void Execute(Object parameter)
        {
            Monitor.Enter(SHARED_LOCK);
            try
            {
                CreateHpsuUpdateFile(parameter);
            }
            finally
            {
                Monitor.Exit(SHARED_LOCK);
            }
        }

        void m_AlertService_MessageEvent(EventType Event, MessageList msg)
        {
            // Currently nothing is done with the MSG.
        }

        // Gets all packages from HPSU.
        private ContentCollection ReadHPSUMsg()
        {
            try
            {
                ContentCollection collection = new ContentCollectionClass();
                String fileName = System.IO.Path.Combine(m_Path, m_ContentsFile);

                // No use doing anything if the file is not there.
                if (!File.Exists(fileName))
                    return collection;

                Boolean bRunSucceeded = false;
                try
                {
                    while (!bRunSucceeded)
                    {
                        try
                        {
                            collection.LoadFromFile(fileName, 1);
                            bRunSucceeded = true;
                            break;
                        }

                        catch (FileLoadException E)
                        {
                            if (Log.HandleException(E, MethodBase.GetCurrentMethod().DeclaringType) == true)
                                throw;
                        }
                        Thread.Sleep(500);
                    }
                }
                catch (FileNotFoundException E)
                {
                    if (Log.HandleException(E, MethodBase.GetCurrentMethod().DeclaringType) == true)
                        throw;
                }
                return collection;
			}
            catch (COMException E)
			{
                if (Log.HandleException(E, MethodBase.GetCurrentMethod().DeclaringType) == true)
                    throw;
                return null;
			}
		}

        // THis the first synch that happens and has nothing to do with updating the DB by HPSU.
        private void SynchMessages()
        {
            MessageFilter filter = new MessageFilter("Test");
            filter.SetFilterMsgProperty(Message.APPID, "HPSU");
            filter.Store = Enum_Store.Global;

            MessageList CurrentHpsuMsgs = sender.GetMessages(clientId, filter);
            
            // We check for ContentCollection being valid. Sometimes hpsu's exe is on the network on is blocked due to antivirus,etc and we have no access to HPSU config file
            ContentCollection contents = ReadHPSUMsg();
            if (contents == null)
                return;

            // Get the valid UI message list from HPSU
            MessageList UI_HpsuMsgs = ConstructMessage(contents);
            if (UI_HpsuMsgs == null)
                return;

            // First get new messages from HPSU
            MessageList NewMsgs = new MessageList();
            for (int index = 0; index < UI_HpsuMsgs.Count; index++)
            {
                if (!CurrentHpsuMsgs.Contains(UI_HpsuMsgs[index]))
                {
                    CurrentHpsuMsgs.Add(UI_HpsuMsgs[index]);
                    NewMsgs.Add(UI_HpsuMsgs[index]);
                }
            }

            // Update the DB
            sender.StoreMessage(clientId, NewMsgs, Enum_Store.Global);
            NewMsgs.Clear();

            // Second, check for HPSU messages that are no longer valid and delete them
            NewMsgs = new MessageList();
            for (int index = 0; index < CurrentHpsuMsgs.Count; index++)
            {
                if (!UI_HpsuMsgs.Contains(CurrentHpsuMsgs[index]))
                {
                    NewMsgs.Add(CurrentHpsuMsgs[index]);
                }
            }

            // Update the DB
            sender.DeleteSelectedMessages(clientId, NewMsgs, Enum_Store.Global);
        }

        // Helper function to construct the message PCMessages.Message
        private MessageList ConstructMessage(IHPContentCollection Collection)
        {
            MessageList messages = new MessageList();

            for (int index = 1; index <= Collection.Count; index++)
            {
                Content HPSUMsg = (Content)Collection[index];
                Message message = new Message();
                message.ActionParameterList = HPSUMsg.PackageID;
                message.ActionType = ActionType;
                message.AppID = AppID;
                message.AppMsgID = HPSUMsg.PackageID;
                message.Id = AppID + ":" + HPSUMsg.ID;
                message.ReceivedOn = DateTime.Now;
                message.ExpiresOn = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.Calendar.MaxSupportedDateTime;
                message.ElevateSvrOn = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.Calendar.MinSupportedDateTime;
                message.BatchUpdateble = eBatchUpdateble.Allowed;
                message.State = eState.Unprocessed;
                message.Description = HPSUMsg.Description.Replace(@"<html>", "").Replace(@"</html>", "").Replace(@"<HTML>", "").Replace(@"</HTML>", "");
                message.DescriptionDisplayType = eDescriptionDisplayType.HTML;
                message.Title = HPSUMsg.Title.Replace(@"<html>", "").Replace(@"</html>", "").Replace(@"<HTML>", "").Replace(@"</HTML>", "");
                message.Severity = eSeverity.Low;
                message.Alert = true;
                messages.Add(message);
            }
            return messages;
        }

        private void OnFileChanged(Object source, FileSystemEventArgs e)
        {
            Monitor.Enter(SHARED_LOCK);
            try
            {
                SynchMessages();
            }
            finally
            {
                Monitor.Exit(SHARED_LOCK);
            }
        }

        public void stop()
        {
            // After we are done, restore regitry to its originanl settings
            try
            {
                RegistryKey rKey = GetHpsuRegistryKey();
                if (rKey != null && sender != null)
                {
                    rKey.SetValue("SuppressNotify", (int) 0);
                    rKey.SetValue("notify", (int)0);
                }
            }
            catch (Exception e)
            {
                if (Log.HandleException(e, MethodBase.GetCurrentMethod().DeclaringType) == true)
                    throw;
            }

            // Close all other things.
            if (m_Watch != null)
                m_Watch.Dispose();
            m_Watch = null;
        }
    }
}
