/*
 * Turns health check results read through ActiveSupportLibrary into aggregated alert messages on
 * the messaging server, and carries out or postpones those alerts when they are acted on. start
 * connects to the server and finds the install through CheckForHealthCheck. When it is installed,
 * ReadASLStatus maps the last scan status onto Status and passes the scan results to
 * SyncHCMessages, which updates, creates or deletes one message per severity bucket. The class
 * registers itself as the handler for its action type, so Execute receives those messages and
 * either launches their command line or runs a single-issue solution. Message deletions arrive at
 * PostPoneAlert, which marks the matching results as ignored through PostponeAlert. The ASL object
 * built in ReadASLStatus is shared with PostponeAlert through HealthCheckObj.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HP.ActiveSupportLibrary;
using DorreVan.Common.Messaging.Interface;
using DorreVan.Common.Messaging.Messages;
using Microsoft.Win32;
using System.Reflection;
using DorreVan.Common.Utility.Logging;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Collections;
using DorreVan.Common.ActionHandler;
using DorreVan.Common.Utility;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows.Data;
using System.Xml;

namespace DorreVan.Common.Messaging.Clients
{
    /// <summary>
    /// Is both a messaging client, driven by start and stop, and an action handler for ACTION_TYPE
    /// messages. The sender and clientId fields are set in start, so SyncHCMessages and the other
    /// server calls work only after start has run.
    /// </summary>
    public class HPHCWrapper:ActionHandlerBase, IMessagingClient
    {
        /// <summary>
        /// ID that specifies the source of the message.
        /// </summary> 
        public static readonly string AppID = "HPHC";

        /// <summary>
        ///  specifies the action type for the action handler.
        /// </summary>         
        public static readonly string ACTION_TYPE = "ASLCMD";

        /// <summary>
        /// Status values held in Status. NOT_INSTALLED makes start skip ReadASLStatus.
        /// ReadASLStatus maps the scan status strings onto OK, WARN and CRITICAL, and falls back to
        /// UNKNOWN for anything else.
        /// </summary>
        public enum HealthStatus { NOT_INSTALLED, UNKNOWN, OK, WARN, CRITICAL };

        /// <summary>
        /// Server and connection id from start; every GetMessages, StoreMessage, UpdateMessage and
        /// DeleteSelectedMessages call goes through this pair.
        /// </summary>
        IMessagingServer sender = null;
        String clientId = null;



        /// <summary>
        /// Command path read from the registry by CheckForHealthCheck. It is quoted into each
        /// message's ActionParameterList, and when it is null or empty ReadASLStatus skips
        /// SyncHCMessages altogether.
        /// </summary>
        string executable = null;

        /// <summary>
        /// Written directly by CheckForHealthCheck and through the Status setter elsewhere; starts
        /// as UNKNOWN until a check runs.
        /// </summary>
        private HealthStatus status = HealthStatus.UNKNOWN;

        /// <summary>
        /// Stores the instance of ASL object
        /// </summary>
        private object HealthCheckObj = null;

        /// <summary>
        /// stores whether it is first launch or not
        /// </summary>
        private bool firstLaunch = true;

        /// <summary>
        /// Does no setup of its own; the registry reads and the server connection happen in start.
        /// </summary>
        public HPHCWrapper()
            : base()
        {
        }

        #region IValueConverter Members
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Translate(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The result depends on the inputs: a null value gives an empty string, and a null
            // parameter gives value.ToString(). Otherwise parameter is a resource key handed to
            // the pillar content's StringFormatter, so Translate(3, null,
            // "Aggregated.Critical.Title", null) returns
            // StringFormatter("Aggregated.Critical.Title", 3).
            try
            {
                if (value != null)
                {
                    if (parameter != null)
                    {
                        // Without a running WPF Application there is no Properties bag to read the
                        // pillar content from, so an empty string is returned instead of a
                        // NullReferenceException.
                        if (null == Application.Current)
                        {
                            return string.Empty;
                        }

                        IPillarContent ct = Application.Current.Properties["DorreVan.PCAlertsPillar.Content"] as IPillarContent;

                        // When the property is missing or is not an IPillarContent, control falls
                        // out of the try and the method returns string.Empty.
                        if (ct != null)
                        {                            
                            return ct.StringFormatter(parameter.ToString(), value);
                        }
                    }
                    else
                    {
                        return value.ToString();
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown only when Log.HandleException asks for it; otherwise
                // it is swallowed and the caller gets string.Empty.
                if (Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType))
                {
                    throw;
                }
            }
            return string.Empty;
        }

        #endregion

        /// <summary>
        /// Events Handler for Message Actions
        /// </summary>
        /// <param name="Event">Event Type to be handled</param>
        /// <param name="msg">Message Recieved</param>
        private void PostPoneAlert(EventType Event, MessageList msg)
        {
            int i;

            // Only MessageDelete events do anything here, and those are the only events the filter
            // built in start asks for. Any other EventType is ignored.
            switch (Event)
            {
                case (EventType.MessageDelete):
                    {
                        for (i = 0; i < msg.Count; i++)
                        {
                            // Each message is postponed inside its own try, so one failing message
                            // is logged and the loop carries on, unless HandleException asks for a
                            // rethrow.
                            try
                            {
                                PostponeAlert(50, msg[i]);
                                Log.Debug("Alert:" + msg[i].Description + " Postponed for 50 Yrs");

                            }
                            catch (Exception ex)
                            {
                                if (Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType))
                                {
                                    throw;
                                }
                            }
                        }
                        break;
                    }
            }
        }

        #region IMessagingClient Members
        public void start(IMessagingServer sender)
        {
            Log.Debug("Inside Start()");

            // Registration comes before the server connection, so Execute can be dispatched for
            // ACTION_TYPE messages from this point on.
            ActionManager.RegisterActionHandler(ActionType, this);

            this.sender = sender;
            // The id returned by Connect identifies this client in every later server call,
            // including the subscription below and those made by SyncHCMessages.
            clientId = sender.Connect();

            Log.Debug("clientId=" + clientId);

            //read HC's status
            CheckForHealthCheck();

            // CheckForHealthCheck has just set status, so NOT_INSTALLED here skips all ASL work.
            // The delete subscription below is still made.
            if (status != HealthStatus.NOT_INSTALLED)
            {
                Log.Debug("calling ReadASLStatus();");
                ReadASLStatus();
            }

            //Create a filter that asks for Message Delete events
            Log.Debug("Subscribing for events");
            // The filter matches deleted messages whose ActionType is ASLCMD, the value
            // MakeGARRIRAMessage puts on every message it builds. Deleting one of these alerts
            // therefore reaches PostPoneAlert.
            MessageFilter msgFilter = new MessageFilter("AllASLCMD");
            msgFilter.SetFilterEvent(EventType.MessageDelete);
            msgFilter.SetFilterMsgProperty(Message.ACTIONTYPE, ACTION_TYPE);
            msgFilter.Store = Enum_Store.FALSE;
            sender.SubscribeForEvents(clientId, msgFilter, new MessageAlert(PostPoneAlert));
            
            Log.Debug("Subscribed for Delete Message Event for postponing alerts");
        }
        #endregion

        #region IActionHandler Implementation specific functions

        /// <summary>
        /// Gets the type of the action.
        /// </summary>
        /// <value>The type of the action it handles.</value>
        public override string ActionType
        {
            // Used both for registration in start and as msg.ActionType in MakeGARRIRAMessage;
            // Execute compares against it to pick the solution path.
            get { return ACTION_TYPE; }
        }
        #endregion


        /// <summary>
        /// Invokes Health Check functions
        /// </summary>
        /// <param name="objASL">  Instance of ASL object</param>
        /// <returns>true if Health Check is started.</returns>
        private bool spawnHPHC(ActiveSupportLibrary objASL)
        {
            Log.Debug("Inside spawnHPHC()");
            // Returns false when there is no library object or a scan is already running, so a
            // second scan is never started on top of one in progress. Otherwise it starts a scan
            // in the current UI culture name, for example "en-US", and returns true.
            if (objASL == null)
            {
                Log.Debug("In spawnHPHC- objASL is null, returning false");
                return false;
            }
            if (objASL.isHCRunning())
            {
                Log.Debug("In spawnHPHC- objASL.isHCRunning() is true, returning false");
                return false;
            }
            Log.Debug("In spawnHPHC- About to call  objASL.runHealthCheckScan() ");
            objASL.runHealthCheckScan(CultureInfo.CurrentUICulture.Name);
            return true;
        }

        /// <summary>
        /// Sample delegate for Health Check status updates
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void objASL_ASLChangeEvent(object sender, object e)
        {
        }

        /// <summary>
        /// Determine the status of the HealthCheck.
        /// We need to know if HCMS is installed and ASL is running.
        /// If so, we need to know the current state of the machine.
        /// </summary>
        private void ReadASLStatus()
        {
            // Install detection is repeated here even though start has already checked it, so this
            // method also works on its own.
            if(!IsHealthCheckInstalled())
            {
                Log.Debug("IsHealthCheckInstalled() is false, set status to NOT_INSTALLED, returning");
                Status = HealthStatus.NOT_INSTALLED;
                return ;
            }

            Log.Debug("Creating ActiveSupportLibrary object with Support for events True");

            // instantiate an instance of HP Active Support Library
            ActiveSupportLibrary hcASL = new ActiveSupportLibrary(true);
            // Keeping the instance lets PostponeAlert reuse the same library object and its event
            // subscription instead of creating a new one.
            HealthCheckObj = hcASL;

            // subscribe to HPASL change events
            hcASL.ASLChangeEvent += new ASLApplication_StatusChange(objASL_ASLChangeEvent);
            Log.Debug(" Subscribed for events from ASL");

            // With the service not running, Status becomes UNKNOWN and no scan results are read or
            // synced. HealthCheckObj still holds the new object.
            if(!hcASL.isASLServiceStarted())
            {
                Status = HealthStatus.UNKNOWN;
                Log.Debug(" objASL.isASLServiceStarted() is false-HealthStatus.UNKNOWN-returning");
                return;
            }

            // An empty scan date means no scan has been run. A scan is launched only when
            // firstLaunch is false.
            string lastScanDate = hcASL.getHCScanDate();
            if(string.IsNullOrEmpty(lastScanDate))
            {
                Log.Debug("Never scanned, calling spawnHPHC to launch a Scan");

                if (!firstLaunch)
                {
                    spawnHPHC(hcASL);
                }
            }


            // This status is read right after any scan was spawned, so it reflects the previous
            // scan, not the one just started.
            string lastScanStatus = hcASL.getHCStatus();

            // An empty or "Invalid" status also triggers a scan under the same firstLaunch guard.
            // spawnHPHC returns false without action if a scan from the check above is still
            // running.
            if (string.IsNullOrEmpty(lastScanStatus) || "Invalid" == lastScanStatus)
            {
                if (!firstLaunch)
                {
                    Log.Debug("lastScanStatus is null or Invalid, calling spawnHPHC");
                    spawnHPHC(hcASL);
                }
            }

            // The comparisons are exact and case-sensitive: "Good" gives OK, "Fair" gives WARN and
            // "Poor" gives CRITICAL. Any other value, including "Invalid" or an empty string,
            // gives UNKNOWN.
            if (string.Equals(lastScanStatus, "Good"))
            {
                Status = HealthStatus.OK;
            }
            else if (string.Equals(lastScanStatus, "Fair"))
            {
                Status = HealthStatus.WARN;
            }
            else if (string.Equals(lastScanStatus, "Poor"))
            {
                Status = HealthStatus.CRITICAL;
            }
            else
            {
                Status = HealthStatus.UNKNOWN;
            }

            HCResults[] results = hcASL.getHealthCheckResults();
            Log.Debug("results.Length=" + results.Length);

            // List down the alerts if any
            if (!string.IsNullOrEmpty(executable))
            {
               Log.Debug("Calling SyncHCMessages with results.Length-" + results.Length + ", this.executable=" + this.executable);
                // Alerts are synced only when an executable path was found, because every
                // message's action command is built from that path.
                SyncHCMessages(results, executable);

                Log.Debug("SyncHCMessages done without errors");
            }
        }

        /// <summary>
        /// Brings the server's messages with APPID "HPHC" into line with the current results, one
        /// aggregated message per bucket. The Critical bucket uses severity Critical, Recommended
        /// uses Attention, and Cool uses Minor. A bucket with a count above zero updates its
        /// existing message or stores a new one, and a bucket with zero deletes its existing
        /// message.
        /// </summary>
        public void SyncHCMessages(IEnumerable<HP.ActiveSupportLibrary.HCResults> results, string appPath)
        {
            Log.Debug("Inside SyncHCMessages, appPath=" + appPath);

            MessageFilter msgFilter = new MessageFilter("HPHCMessage");
            msgFilter.SetFilterMsgProperty(Message.APPID, AppID);

            msgFilter.Store = Enum_Store.FALSE;
            // The filter keeps only this client's messages by AppID, so alerts from other sources
            // are never updated or deleted here.
            MessageList activeMsgList = sender.GetMessages(clientId, msgFilter, true);

            if (activeMsgList != null)
            {
                Log.Debug("activeMsgList.Count=" + activeMsgList.Count);
            }

            
            Message criticalMsg = null;
            Message recMsg = null;
            Message coolMsg = null;
            // A null list is treated as empty. When several stored messages share a severity, the
            // last one in the list is the one kept, updated or deleted below.
            foreach (Message msg in activeMsgList ?? new MessageList())
            {
                if (eSeverity.Critical == msg.Severity)
                {
                    criticalMsg = msg;
                }
                else if(eSeverity.Attention == msg.Severity)
                {
                    recMsg = msg;
                }
                else if(eSeverity.Minor == msg.Severity)
                {
                    coolMsg = msg;
                }
            }


            int criticalCount = 0;
            int recCount = 0;
            int coolCount = 0;

            // Each result goes into exactly one bucket by substring, with Critical tested first.
            // For example, severities "Critical", "Critical-High", "Recommended" and "Info" give
            // critical 2, recommended 1 and cool 1; anything without either word counts as cool.
            foreach (HCResults issue in results)
            {
                Log.Debug("issue.Severity=" + issue.Severity);
                if (("Critical".Equals(issue.Severity)) || (issue.Severity.Contains("Critical")))
                {
                    criticalCount++;
                }
                else if (("Recommended".Equals(issue.Severity)) || (issue.Severity.Contains("Recommended")))
                {
                    recCount++;
                }
                else
                {
                    coolCount++;
                }
            }

            Log.Debug("There are Critical:" + criticalCount + " Recommended:" + recCount + " Cool:" + coolCount + " Messages");

            bool IsGARRIRAAppRunning = false;
            
            // Read once, so all three buckets use the same running state when setting Alert.
            IsGARRIRAAppRunning = Utilities.GARRIRAAppRunning;

            // Title and Description are both formatted from the count through Translate. The
            // existing message's fields are overwritten and it is sent back with UpdateMessage,
            // keeping the id that MakeGARRIRAMessage assigns.
            if (criticalCount > 0)
            {
                if (criticalMsg != null)
                {
                    criticalMsg.Title = Translate(criticalCount, null, "Aggregated.Critical.Title", null).ToString();
                    criticalMsg.Description = Translate(criticalCount, null, "Aggregated.Critical.Description", null).ToString();
                    criticalMsg.Severity = eSeverity.Critical;

                    // Polled when GARRIRA is not running-Set Alert property true
                    if (IsGARRIRAAppRunning == false)
                    {
                        criticalMsg.Alert = true;
                    }
                    else
                    {
                        // Push interface with GARRIRA running-Set Alert property false
                        criticalMsg.Alert = false;
                    }

                    MakeGARRIRAMessage(criticalMsg, "Critical");
                    criticalMsg.AggregatedCount = criticalCount;
                    sender.UpdateMessage(clientId, criticalMsg, Enum_Store.FALSE);
                }
                else
                {
                    // With no existing Critical message, a new one is built and stored as a
                    // one-item list. Its Alert flag ends up true whether the app is running or
                    // not.
                    Message msg = new Message();
                    msg.Title = Translate(criticalCount, null, "Aggregated.Critical.Title", null).ToString();
                    msg.Description = Translate(criticalCount, null, "Aggregated.Critical.Description", null).ToString();
                    msg.Severity = eSeverity.Critical;


                    // Polled when GARRIRA is not running-Set Alert property true
                    if (IsGARRIRAAppRunning == false)
                    {
                        msg.Alert = true;
                    }
                    else
                    {
                        // Push interface with GARRIRA running-Set Alert property true
                        msg.Alert = true;
                    }

                    MakeGARRIRAMessage(msg, "Critical");
                    MessageList ml = new MessageList();
                    msg.AggregatedCount = criticalCount;
                    ml.Add(msg);
                    sender.StoreMessage(clientId, ml, Enum_Store.FALSE);
                }
                Log.Debug("Created Single Critical message");
            }
            else
            {
                // No critical results remain, so a leftover Critical message is removed from the
                // server.
                if (criticalMsg != null)
                {
                    MessageList ml = new MessageList();
                    ml.Add(criticalMsg);
                    sender.DeleteSelectedMessages(clientId, ml, Enum_Store.FALSE);
                }
            }


            // Same pattern as the Critical bucket, using severity Attention and the Recommended
            // resource keys. Here Alert is false when the app is running, on both the update and
            // the create path.
            if (recCount > 0)
            {
                if (recMsg != null)
                {
                    recMsg.Title = Translate(recCount, null, "Aggregated.Recommended.Title", null).ToString();
                    recMsg.Description = Translate(recCount, null, "Aggregated.Recommended.Description", null).ToString();
                    recMsg.Severity = eSeverity.Attention;

                    // Polled when GARRIRA is not running-Set Alert property true
                     if (IsGARRIRAAppRunning == false)
                     {
                         recMsg.Alert = true;
                     }
                     else
                     {
                         // Push interface with GARRIRA running-Set Alert property false
                         recMsg.Alert = false;
                     }

                    MakeGARRIRAMessage(recMsg, "Recommended");
                    recMsg.AggregatedCount = recCount;
                    sender.UpdateMessage(clientId, recMsg, Enum_Store.FALSE);
                }
                else
                {
                    Message msg = new Message();
                    msg.Title = Translate(recCount, null, "Aggregated.Recommended.Title", null).ToString();
                    msg.Description = Translate(recCount, null, "Aggregated.Recommended.Description", null).ToString();
                    msg.Severity = eSeverity.Attention;
                    MakeGARRIRAMessage(msg, "Recommended");
                    // Polled when GARRIRA is not running-Set Alert property true
                    if (IsGARRIRAAppRunning == false)
                    {
                        msg.Alert = true;
                    }
                    else
                    {
                        // Push interface with GARRIRA running-Set Alert property false
                        msg.Alert = false;
                    }
                    MessageList ml = new MessageList();
                    msg.AggregatedCount = recCount;
                    ml.Add(msg);
                    sender.StoreMessage(clientId, ml, Enum_Store.FALSE);

                    Log.Debug("Created Single Recommended message");
                }
            }
            else
            {
                // No recommended results remain, so a leftover Attention message is removed.
                if (recMsg != null)
                {
                    MessageList ml = new MessageList();
                    ml.Add(recMsg);
                    sender.DeleteSelectedMessages(clientId, ml, Enum_Store.FALSE);
                }
            }

            // Same pattern again for the Cool bucket with severity Minor. PostponeAlert relies on
            // this same severity mapping when it ignores results.
            if (coolCount > 0)
            {
                if (coolMsg != null)
                {
                    coolMsg.Title = Translate(coolCount, null, "Aggregated.Cool.Title", null).ToString();
                    coolMsg.Description = Translate(coolCount, null, "Aggregated.Cool.Description", null).ToString();
                    coolMsg.Severity = eSeverity.Minor; //fix to bug 104937227

                    MakeGARRIRAMessage(coolMsg, "Cool");
                    Log.Debug("Created Single Cool message");
                                        coolMsg.AggregatedCount = coolCount;
                    // Polled when GARRIRA is not running-Set Alert property true
                    if (IsGARRIRAAppRunning == false)
                    {
                        coolMsg.Alert = true;
                    }
                    else
                    {
                        // Push interface with GARRIRA running-Set Alert property false
                        coolMsg.Alert = false;
                    }

                    sender.UpdateMessage(clientId, coolMsg, Enum_Store.FALSE);
                }
                else
                {
                    Message msg = new Message();
                    msg.Title = Translate(coolCount, null, "Aggregated.Cool.Title", null).ToString();
                    msg.Description = Translate(coolCount, null, "Aggregated.Cool.Description", null).ToString();
                    msg.Severity = eSeverity.Minor; //fix to bug 104937227
                    MakeGARRIRAMessage(msg, "Cool");
                    MessageList ml = new MessageList();
                    msg.AggregatedCount = coolCount;
                    // Polled when GARRIRA is not running-Set Alert property true
                    if (IsGARRIRAAppRunning == false)
                    {
                        msg.Alert = true;
                    }
                    else
                    {
                        // Push interface with GARRIRA running-Set Alert property false
                        msg.Alert = false;
                    }
                    ml.Add(msg);
                    sender.StoreMessage(clientId, ml, Enum_Store.FALSE);
                    
                    Log.Debug("Created Single Cool message");                    
                }
            }
            else
            {
                // No cool results remain, so a leftover Minor message is removed.
                if (coolMsg != null)
                {
                    MessageList ml = new MessageList();
                    ml.Add(coolMsg);
                    sender.DeleteSelectedMessages(clientId, ml, Enum_Store.FALSE);
                }
            }            
        }

        /// <summary>
        /// Gives a message the fixed fields that link it back to this client. The ids depend only
        /// on the bucket: "Critical" gives AppMsgID "CriticalID" and Id "HPHC-CriticalID". A
        /// rebuilt bucket message therefore always carries the same identity.
        /// </summary>
        private void MakeGARRIRAMessage(Message msg, string severity)
        {
            Log.Debug("Inside MakeGARRIRAMessage");

            msg.DescriptionDisplayType = eDescriptionDisplayType.Text;
            msg.AppID = "HPHC";
            // The executable path is wrapped in double quotes so a path with spaces stays one
            // argument. Execute launches this string for messages that are not batch updateable
            // False.
            msg.ActionParameterList = "\"" + executable + "\" /L Maintain";
            // NotRelevant sends these messages down the UniversalLauncher branch of Execute, not
            // the single-issue solution branch.
            msg.BatchUpdateble = eBatchUpdateble.NotRelevant;

            msg.AppMsgID = severity + "ID";     // it is used by GARRIRA for identifying the same kind of messages
            msg.Id = msg.AppID + "-" + msg.AppMsgID;           // it will be used by DorreVan

            msg.ReceivedOn = DateTime.Now;

            // The expiry is set to the latest date the current culture's calendar supports, so
            // these messages do not expire through date checks.
            msg.ExpiresOn = CultureInfo.CurrentCulture.DateTimeFormat.Calendar.MaxSupportedDateTime;

            // Matching ACTION_TYPE routes these messages back to this handler's Execute and into
            // the delete subscription made in start.
            msg.ActionType = ActionType;
            
            Log.Debug("MakeGARRIRAMessage Done, msg.AppMsgID=" + msg.AppMsgID);
        }

        /// <summary>
        /// Read by callers to get the mapped scan state. Only this class and its subclasses can set
        /// it, and assigning the current value leaves the field untouched.
        /// </summary>
        public HealthStatus Status
        {
            get
            {
                return this.status;
            }
            protected set
            {
                if (this.status != value)
                {
                    this.status = value;
                }
            }
        }

        /// <summary>
        /// Executes the actions of the given messages: runs the health check solution
        /// for non batch updateable messages, otherwise launches the message's command.
        /// </summary>
        /// <param name="parameter"></param>
        public override void Execute(object parameter)
        {
            Log.Debug("Inside Execute()");

            // Assumes parameter is a MessageList; any other type makes the cast below throw
            // InvalidCastException before any message is handled.
            ActiveSupportLibrary objASL = new ActiveSupportLibrary();
            MessageList actionMessageList = (MessageList)parameter;
            Log.Debug("There are :" + actionMessageList.Count + " Messages to be executed");


            foreach (Message msg in actionMessageList)
            {
                Log.Debug("msg.ActionType=" + msg.ActionType + " msg.BatchUpdateble=" + msg.BatchUpdateble.ToString());

                // Only messages of this handler's action type with BatchUpdateble False go through
                // the solution and rescan path. Messages built by MakeGARRIRAMessage are
                // NotRelevant, so they always take the launcher branch.
                if ((ActionType == msg.ActionType) && (msg.BatchUpdateble == eBatchUpdateble.False))
                {
                    Log.Debug("With Advisor 3.1|GARRIRA integration, this will never happen eBatchUpdateble should be always NotRelevant");

                    // Starts true so that a failed runHealthCheckSolution counts as a failure
                    // below without a rescan.
                    bool bExceptionCaught = true;

                    Log.Debug("Calling runHealthCheckSolution");
                    bool success = objASL.runHealthCheckSolution(msg.AppMsgID, "HP Advisor", false);
                    Log.Debug("success=" + success);
                    if (success)
                    {
                        Log.Debug("Calling runHealthCheckSingleScan");
                        objASL.runHealthCheckSingleScan(msg.AppMsgID);
                        // After the single-issue rescan, isIssueDetected checks whether the issue
                        // is still listed in the result XML; still listed counts as failed.
                        bExceptionCaught = isIssueDetected(msg.AppMsgID);

                        if (bExceptionCaught == false)
                        {
                            Log.Debug(" Health Check result with GUID:" + msg.AppMsgID +
                                      " is completed successfully");
                        }
                        else
                        {
                            Log.Error(" Health Check result with GUID:" + msg.AppMsgID + " failed.");
                        }
                    }
                    else
                    {
                        Log.Error(" Health Check result with GUID:" + msg.AppMsgID + " failed.");
                    }

                    // On failure the alert is postponed for 50 years and then an Exception
                    // carrying the AppMsgID is thrown. The throw stops the loop, so any later
                    // messages in the list are not executed.
                    if ((success == false) || (bExceptionCaught))
                    {
                        Log.Debug("Alert fails, postpone for 50 years as good as ignoring");
                        //Postpone this for 50 yrs if the action fails
                        PostponeAlert(50, msg);
                        Log.Error(" Alert with ID:" + msg.AppMsgID + "is failed and it is postponed for 50 years, as good as ignoring.");

                        Log.Debug("Throwing Exception:" + msg.AppMsgID + " to inform UI that alert failed");
                        // this is to inform UI that alert failed
                        throw new Exception(msg.AppMsgID);
                    }
                }
                else
                {
                    Log.Debug("Launching alert with Universal launcher.msg.ActionParameterList=" + msg.ActionParameterList);

                    //UL class is a static instance. So you can get the instance of
                    // UL and use it everywhere in your module
                    UniversalLauncher launcher = UniversalLauncher.Instance;

                    //Launch healthcheck
                    launcher.Launch(msg.ActionParameterList);

                    Log.Debug("Launched using UniversalLauncher");
                }

            }
        }

        /// <summary>
        /// Ignores the health check issues of the message's severity for the given number of years so that user will not see them again
        /// </summary>
        /// <param name="NumYears">Number of years to ignore the issues</param>
        /// <param name="msg">Message</param>
        public void PostponeAlert(int NumYears, Message msg)
        {
            Log.Debug("Inside PostponeAlert");

            // Reuses the object stored by ReadASLStatus when there is one. Otherwise a new library
            // object is created without the event support flag.
            ActiveSupportLibrary objASL = null;
            if (HealthCheckObj == null)
            {
                objASL = new ActiveSupportLibrary();
            }
            else
            {
                objASL = (HealthCheckObj as ActiveSupportLibrary);
            }
            // The change-event handler is removed while ignored issues are saved and added back
            // afterwards. Saving therefore happens with the handler detached.
            objASL.ASLChangeEvent -= new ASLApplication_StatusChange(objASL_ASLChangeEvent);

            HCResults[] results = objASL.getHealthCheckResults();
            
            // The expiry is today plus NumYears and is written as MM/dd/yyyy with the invariant
            // culture, so the stored text does not depend on the user's locale. A NumYears that
            // pushes the date past the largest DateTime makes AddYears throw.
            DateTime ExpirationDate = Convert.ToDateTime(DateTime.Today.AddYears(NumYears), new CultureInfo("en-US"));
            foreach (HCResults issue in results)
            {
                // Results are matched with the same substring rules SyncHCMessages uses for its
                // buckets. Critical results are never ignored; Recommended results are ignored
                // only for an Attention message, and all other results only for a Minor message.
                if (("Critical".Equals(issue.Severity)) || (issue.Severity.Contains("Critical")))
                {
                    // Critical issues are not ignored here
                }
                else
                {
                    if (("Recommended".Equals(issue.Severity)) || (issue.Severity.Contains("Recommended")))
                    {
                        if ((msg.Severity == eSeverity.Attention))
                        {
                            objASL.saveIgnoredIssue(issue.Guid, ExpirationDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                        }
                    }
                    else
                    {
                        if ((msg.Severity == eSeverity.Minor))
                        {
                            objASL.saveIgnoredIssue(issue.Guid, ExpirationDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                        }                        
                    }
                }
            }

            objASL.ASLChangeEvent += new ASLApplication_StatusChange(objASL_ASLChangeEvent);

            Log.Debug(" Health Check result with GUID:" + msg.AppMsgID + " is postponed for 50 years, as it failed");
        }

        /// <summary>
        /// Returns true when the GUID is still present as an ISSUE node under HC_ACheck in
        /// HealthCheckAC.xml, meaning the issue was not resolved.
        /// </summary>
        private bool isIssueDetected(string strGuid)
        {
            Log.Debug("Inside isIssueDetected");
            try
            {
                // Declarations
                XmlDocument XMLresult = new XmlDocument();
                // getLogPath's value is joined directly to the file name, so that registry value
                // has to end with a path separator for the file to be found.
                XMLresult.Load(@getLogPath() + @"HealthCheckAC.xml");


                XmlNode xmlData = 
                    XMLresult.SelectSingleNode("HC_ACheck/ISSUE[@GUID='" + strGuid + "']"); 
                if(null == xmlData)
                {
                    Log.Debug("Issue removed");
                    // Node not found. Issue resolved.
                    return false;
                }
                Log.Debug("Issue still there");
                return true;

            }
            catch(Exception ex)
            {   // Node not found. Issue resolved.
                Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
                return false;
            }
            
        }

        private string getLogPath()
        {
            // The key is "Software\" plus either nothing or "Wow6432Node\" from set64BitPath, then
            // the HPActiveSupport LOGS subkey, and the Path value is read from it. If the key is
            // missing, GetValue is called on null and throws; isIssueDetected catches that.
            RegistryKey HK_LOCAL_HPML = Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath() + @"MellaDor\HPActiveSupport\LOGS");
            Object str = HK_LOCAL_HPML.GetValue("Path");
            return (string)str;
        }

        /// <summary>
        /// Returns "Wow6432Node\" when the HPActiveSupport key exists under Wow6432Node, and an
        /// empty string otherwise or on any registry error. getLogPath uses this to build its key
        /// path.
        /// </summary>
        private string set64BitPath()
        {
            Log.Debug("Inside set64BitPath");

            try
            {
                string str64Path = "";
                if (Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\MellaDor\HPActiveSupport") != null)
                {
                    str64Path = @"Wow6432Node\";
                    Log.Debug("str64Path" + str64Path);
                }
                return str64Path;

            }
            catch(Exception ex)
            {
                Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
                return "";
            }
        }   

        /// <summary>
        /// This stops is overriden and future operation should be put here
        /// Empty for now, though it does not affect current functionality
        /// </summary>
        public void stop()
        {
            Log.Debug("Stop() called in HPHC wrapper");
        }

        #region HP Health Check in HealthStatus Top Pillar

        /// <summary>
        /// Tries the plain SOFTWARE key first and the WOW6432Node key second, and takes the
        /// executable path from whichever one is found. The boolean result is not used by start,
        /// which reads the status field instead.
        /// </summary>
        private bool CheckForHealthCheck()
        {
            Log.Debug("Inside CheckForHealthCheck");

            if (IsHealthCheck32Installed())
            {
                Log.Debug("IsHealthCheck32Installed() is true, its a 32 Bit system");
                executable = HealthCheck32Path();
                status = HealthStatus.UNKNOWN;
                return true;
            }
            else if (IsHealthCheck64Installed())
            {
                Log.Debug("IsHealthCheck64Installed( is true, its a 64 Bit system");
                executable = HealthCheck64Path();
                status = HealthStatus.UNKNOWN;
                return true;
            }

            // When neither key is found, executable still comes from the plain key path, which
            // gives an empty string when that key or value is absent. That empty path makes
            // ReadASLStatus skip syncing.
            executable = HealthCheck32Path();
            status = HealthStatus.NOT_INSTALLED;

            Log.Debug("Neither 32Bit nor 64 Bit check succeeded, set status to NOT_INSTALLED and returned false");
            return false;
        }

        /// <summary>
        /// Getting reg key to know whether it is 32 or 64 bit to check for health check and getting executable path
        ///  getting if HPHC installed  or not
        /// </summary>
        /// <returns>Boolean</returns>
        private bool IsHealthCheckInstalled()
        {
            // Uses the same two registry checks as CheckForHealthCheck but changes no fields;
            // ReadASLStatus calls it before creating the library object.
            Log.Debug("Inside IsHealthCheckInstalled");

            // see if Health Check files are installed
            if (IsHealthCheck32Installed())
            {
                return true;
            }
            else if (IsHealthCheck64Installed())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// To check for 32 bit registry sub key for checkin health checking
        /// </summary>
        /// <returns> Boolean</returns>
        private bool IsHealthCheck32Installed()
        {
            Log.Debug("Inside IsHealthCheck32Installed");

            bool bReturnValue = false;
            // The install counts only when the key exists and has a Version value; a key with no
            // Version value counts as not installed.
            RegistryKey HK_LOCAL_HPML = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\HPActiveSupport");
            bReturnValue = ((HK_LOCAL_HPML != null) && (null != HK_LOCAL_HPML.GetValue("Version")));

            return bReturnValue;
        }

        /// <summary>
        /// To check for 64 bit registry sub key for checking health checking
        /// </summary>
       /// <returns> Boolean</returns>
        private bool IsHealthCheck64Installed()
        {
            Log.Debug("Inside IsHealthCheck64Installed");

            bool bReturnValue = false;
            // Same test as IsHealthCheck32Installed, made against the WOW6432Node copy of the key.
            RegistryKey HK_LOCAL_HPML = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\MellaDor\HPActiveSupport");
            bReturnValue = ((HK_LOCAL_HPML != null) && (null != HK_LOCAL_HPML.GetValue("Version")));

            return bReturnValue;
        }

        /// <summary>
        /// Retrieves the value for HPTCA registry key
        /// </summary>
        /// <returns></returns>
        private string HealthCheck32Path()
        {
            Log.Debug("Inside HealthCheck32Path()");

            string strPath = string.Empty;

            // Returns the HPTCA value as text, or an empty string when the key or the value is
            // missing.
            RegistryKey HK_LOCAL_HPML = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\HPActiveSupport");
            if (HK_LOCAL_HPML != null)
            {
                object strValue = HK_LOCAL_HPML.GetValue("HPTCA");
                if (strValue != null)
                {
                    strPath = strValue.ToString();
                    Log.Debug("path=" + strPath);
                }
            }
            return strPath;
        }

        /// <summary>
        /// Getting Registry key Path
        /// </summary>
        /// <returns></returns>
        private string HealthCheck64Path()
        {
            Log.Debug("Inside HealthCheck64Path()");

            string strPath = string.Empty;

            // Same read as HealthCheck32Path, made against the WOW6432Node copy of the key.
            RegistryKey HK_LOCAL_HPML = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\MellaDor\HPActiveSupport");
            if (HK_LOCAL_HPML != null)
            {
                object strValue = HK_LOCAL_HPML.GetValue("HPTCA");
                if (strValue != null)
                {
                    strPath = strValue.ToString();

                    Log.Debug("path=" + strPath);
                }
            }
            return strPath;
        }

        #endregion
    }
}
