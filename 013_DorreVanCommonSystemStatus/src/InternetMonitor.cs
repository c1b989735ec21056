using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using DorreVan.Common.Content;
using System.Timers;
using DorreVan.Common.SystemStatus.Properties;
using System.ComponentModel;
using DorreVan.Common.Utility.Logging;
using System.Reflection;
using System.IO;

namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// InternetMonitor maintains a static snapshot in m_conn, which is the ConnectionInfo,
    /// that monitors the current network.  Getting the connection from
    /// Inet Monitor will give the caller the best available information known 
    /// at the time the call was made.
    /// </summary>
    public class InternetMonitor : IPerfMonitor
    {
        /// <summary>
        /// the interval between ping frames in milliseconds.
        /// </summary>
        private const int PERF_MONITOR_UPDATE_INTERVAL = 10000;

        /// <summary>
        /// the ping time in milliseconds above which the connection quality is degraded.
        /// </summary>
        private const int WARN_AT_MS = 16;

        /// <summary>
        /// used to notify the UI that the network has changed.
        /// </summary>
        public event ConnectionChangedEventHandler ConnectionChanged;

        /// <summary>
        /// reference to the last known network connection.  This gets created on-demand at 
        /// the instantiation of the class, and thereafter maintained and repoulated internally.
        /// </summary>
        private ConnectionInfo m_conn = null;

        /// <summary>
        /// The ping timer manages the lifecycle of when we reperform the ping to the reference host to keep the
        /// connection status up to date.
        /// </summary>
        private System.Timers.Timer m_pingTimer = null;

        /// <summary>
        /// The bandwidth timer manages the lifecycle of when we re-evaluate the rated speed of
        /// the network.
        /// </summary>
        private System.Timers.Timer m_bandTimer = null;

        /// <summary>
        /// The internet monitor config manages the lifecycle of the persistence of the network.
        /// </summary>
        private InternetMonitorConfig m_cfg = null;

        /// <summary>
        /// the internet states content, loaded on demand.
        /// </summary>
        private CategoryCollection m_col = null;

        /// <summary>
        /// Standard constructor
        /// </summary>
        public InternetMonitor()
        {
            // support loading and storing settings.
            m_cfg = InternetMonitorConfig.Default;
        }

        /// <summary>
        /// This handler is invoked whenever the network changes between connected and disconnected.
        /// It handles re-gathering the primary network interface, performing the connection
        /// quality ping check immediately and resuming it if necessary, and restarting the link speed
        /// monitor.
        /// </summary>
        /// <param name="o">the change listener.</param>
        /// <param name="e">the change the listener is reporting.</param>
        private void NotifyConnectionChanged(object o, EventArgs e)
        {
            if (m_conn != null)
            {
                m_conn.NetworkInterface = GetPrimaryInterface();

                if (!m_conn.Connected)
                {
                    // we have no connection to the network
                    m_pingTimer.Enabled = false;
                    m_bandTimer.Enabled = false;
                    m_conn.PerformanceMetrics.QualityIndex = 0.0f;

                    // only set it if we have NEVER been connected.
                    if(!m_cfg.WasConnected)
                        m_conn.NetworkState = NetworkState.NO_CONFIG;
                }
                else
                {
                    m_conn.PerformanceMetrics.QualityIndex = 100.0f;
                    m_pingTimer.Enabled = true;
                    m_bandTimer.Enabled = true;
                    if (!m_cfg.WasConnected)
                    {
                        m_cfg.WasConnected = true;
                        m_cfg.Save();
                    }
                }

                m_conn.ReadyToBind = true;
            }

            // call the consumers listening for the new connection.
            if (ConnectionChanged != null)
                ConnectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// This call is the primary mechanism for getting an up to date copy of the network.
        /// </summary>
        /// <returns>the network.  will be null if there is not one.</returns>
        public ConnectionInfo GetMonitoredPrimaryConnection()
        {
            if (m_conn == null)
            {
                // when we get a new connection, we should start monitoring it for the changes 
                // and requeries so the state of the tray in real time matches the network.
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NotifyConnectionChanged);
                NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NotifyConnectionChanged);

                // request the connection.
                m_conn = new ConnectionInfo(GetPrimaryInterface());
                m_conn.ReadyToBind = false;

                // delay the connection discovery events by a half second
                System.Timers.Timer t = new System.Timers.Timer();
                t.Elapsed += new ElapsedEventHandler(NotifyConnectionChanged);
                t.AutoReset = false;
                t.Interval = 500;

                // set up the ping frame rate and start the interval
                m_pingTimer = new System.Timers.Timer();
                m_pingTimer.Elapsed += new ElapsedEventHandler(PingDueHandler);
                m_pingTimer.Interval = m_cfg.PingInterval;
                m_pingTimer.AutoReset = false;
                // we use a start/stop approach to track when the timer is due and to load that information.
                // using a repeating timer does not give us good metrics about total time elapsed.
                // so, we manually set it to false initially and then let the handlers maintain it after we have
                // finished loading up the frame.
                m_bandTimer = new System.Timers.Timer();
                m_bandTimer.Elapsed += new ElapsedEventHandler(CaptureBandwidthHandler);
                m_bandTimer.Interval = m_cfg.BandwidthRefreshInterval;
                m_bandTimer.AutoReset = true;  // using the autoreset timer.

                t.Enabled = true;

                m_conn.PropertyChanged += new PropertyChangedEventHandler(OnConnPropertyChanged);

                // enable the timers and gather the information.
                m_pingTimer.Enabled = true;
                m_bandTimer.Enabled = true;
            }

            return m_conn;
        }

        private void OnConnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("NetworkState"))
                GetAssociatedContent();
        }

        /// <summary>
        /// This is a timer that is called when the inet monitor needs to test the connection quality.
        /// </summary>
        /// <param name="src">the timer that was invoked.</param>
        /// <param name="e">the event that happened.  unused.</param>
        protected void PingDueHandler(Object src, System.Timers.ElapsedEventArgs e)
        {
            if (mode == MonitoringMode.Off) return;

            if (m_conn == null || m_conn.PerformanceMetrics == null)
                return;

            m_conn.PerformanceMetrics.RunPings();

            // reschedule the timer.
            if (src != null)
                ((System.Timers.Timer)src).Start();
        }

        /// <summary>
        /// This is a timer that is called when the inet monitor needs to record the bandwidth statistics.
        /// </summary>
        /// <param name="src">the timer that was invoked.</param>
        /// <param name="e">the event that happened.  unused.</param>
        protected void CaptureBandwidthHandler(Object src, System.Timers.ElapsedEventArgs e)
        {
            if (mode == MonitoringMode.Off) return;

            if (m_conn == null || m_conn.PerformanceMetrics == null && m_conn.Connected)
                return;

            if (m_conn.NetworkInterface == null || m_conn.PerformanceMetrics == null)
                return;

            try {
                if (m_conn != null)
                    m_conn.PerformanceMetrics.RecordNewStatsFrame(m_conn.NetworkInterface.GetIPv4Statistics(), m_conn.Type);
            }
            catch (Exception ex)
            {
                if (Log.HandleException(ex, MethodInfo.GetCurrentMethod().DeclaringType))
                    throw;
            }
        }

        /// <summary>
        /// This method gets the best-known ping time of the current connection
        /// using the currently-set interval and ticks.
        /// </summary>
        /// <param name="conn">the connection to populate.</param>
        /// <returns>the speed in milliseconds.  0 indicates that we are not connected.</returns>
        public static ConnectionPerformance MonitorSpeed(ConnectionInfo conn)
        {
            // do the refresh bandwidth test.
            ConnectionPerformance sin = new ConnectionPerformance();
            return MonitorSpeed(sin, conn);
        }

        /// <summary>
        /// This method gets the best-known ping time of the current connection
        /// using the default interval and warning threshold.
        /// </summary>
        /// <param name="sin">the performance metrics to set up.</param>
        /// <param name="conn">the connection to populate.</param>
        /// <returns>the speed in milliseconds.  0 indicates that we are not connected.</returns>
        public static ConnectionPerformance MonitorSpeed(ConnectionPerformance sin, ConnectionInfo conn)
        {
            // do the refresh bandwidth test.
            conn.PerformanceMetrics = sin;

            if (conn.Connected)
            {
                sin.SetupPings(PERF_MONITOR_UPDATE_INTERVAL, (long)WARN_AT_MS, System.Configuration.ConfigurationManager.AppSettings["PingHost"] ?? "status-host.example", conn.NetworkInterface);
            }
            else
            {
                sin.SetupPings(0, 0, "xx.xx", null);
            }
            
            return sin;
        }

        /// <summary>
        /// This method determines the "primary" network interface and returns it.
        /// The primary network interface is the one with an "up" connection and a gateway address.
        /// </summary>
        /// <returns>the primary connection, or null on error.</returns>
        public static NetworkInterface GetPrimaryInterface()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                return null;

            NetworkInterface[] nets = NetworkInterface.GetAllNetworkInterfaces();
            LinkedList<NetworkInterface> list = new LinkedList<NetworkInterface>(nets);
            pruneDummyInterface(list);

            if (list.Count == 0) return null;

            return list.First.Value;
        }

        /// <summary>
        /// This method gets a reference to the category associated with the current network state.
        /// </summary>
        /// <returns>returns the internet states content for the current network conditions, if any.</returns>
        public ContentCategory GetAssociatedContent()
        {
            // load the content file.
            if (m_col == null)
            {
                try
                {
                    m_col = CategoryCollection.Load("InternetStates.xml");
                }
                catch (IOException e)
                {
                    // if there is no content file, create one with a message about it and the proper category name.
                    m_col = new CategoryCollection();
                    m_col.Categories.Add(new ContentCategory("critical", "missing internet states def",
                        new List<Content.Content>(1)));

                    if (Log.HandleException(e, MethodInfo.GetCurrentMethod().DeclaringType))
                        throw;
                }
            }

            ContentCategory cat = CategoryCollection.GetCategoryFromColl(m_col,
                getCatForState(GetMonitoredPrimaryConnection()));
            // this happens when we do not have loaded categories for the current state.
            if (cat == null)
                cat = CategoryCollection.GetCategoryFromColl(m_col, 0);

            // promote the first item in each category to become the default action.
            if (cat != null && cat.Items.Count > 0 && cat.Items[0].Actions.Count > 0)
                m_conn.DefaultAction = cat.Items[0].Actions[0];

            return cat;
        }

        /// <summary>
        /// the internet states file (the one this class loads) maintains a list of states
        /// that map directly to the networkstate selectors.
        /// </summary>
        /// <param name="conn">the current state.  No state change calls are made back to the conn
        /// because this method only query the current (and unchanged) state</param>
        /// <returns></returns>
        private string getCatForState(ConnectionInfo conn)
        {
            return conn.NetworkState.ToString();
        }

        /// <summary>
        /// This method removes all network interfaces from the incoming collection
        /// that are invalid.  A network interface is invalid when it has not gateway
        /// or if it is not currently up.
        /// </summary>
        /// <param name="nets">the collection to cleanse</param>
        private static void pruneDummyInterface(LinkedList<NetworkInterface> nets)
        {
            if (nets.Count == 0) return;

            LinkedListNode<NetworkInterface> node = nets.First, next = nets.First.Next;
            while (node != null)
            {
                NetworkInterface ni = node.Value;

                if (ni.OperationalStatus != OperationalStatus.Up)
                {
                    nets.Remove(node);
                }
                else
                {
                    IPInterfaceProperties props = ni.GetIPProperties();

                    if (props == null)
                    {
                        nets.Remove(node);
                    }
                    else if (props.GatewayAddresses == null || props.GatewayAddresses.Count == 0)
                    {
                        nets.Remove(node);
                    }
                }

                node = next;
                if (next != null)
                    next = next.Next;
            }
        }

        private MonitoringMode mode;
        public void SetMode(MonitoringMode _mode)
        {
            mode = _mode;
            // the timers start with the monitoring (GetMonitoredPrimaryConnection)
            if (m_pingTimer == null)
                return;
            switch (mode)
            {
                case MonitoringMode.Off:
                    // cancel any threads for performing monitoring
                    m_bandTimer.Enabled = false;
                    m_pingTimer.Enabled = false;
                    break;
                case MonitoringMode.Interactive:
                    // enable a runtime for performing monitoring
                    m_bandTimer.Enabled = true;
                    m_pingTimer.Enabled = true;
                    break;
                case MonitoringMode.Background:
                    // enable a runtime for performing monitoring
                    m_bandTimer.Enabled = true;
                    m_pingTimer.Enabled = true;
                    break;
                default:
                    break;
            }
        }

        public MonitoringMode GetCurrentMode()
        {
            return mode;
        }
    }
}
