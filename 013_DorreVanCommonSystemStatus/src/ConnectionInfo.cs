using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.ComponentModel;

using DorreVan.Common.Content;

namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// ConnectionInfo contains data about the primary network connection at the time its metrics were last measured.
    /// This is a static object and reflects the network's condition captured at a point in time.
    /// </summary>
    public class ConnectionInfo : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler propertyChangedHandler;

        // INotifyPropertyChanged notification
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                propertyChangedHandler += value;
            }
            remove
            {
                propertyChangedHandler -= value;
            }
        }

        /// <summary>
        /// types of the network
        /// </summary>
        public enum ConnectionType
        {
            UNKNOWN = 0,
            NARROWBAND = 1,
            BROADBAND = 2,
            WIRELESS = 3
        }

        /// <summary>
        /// quality states of the network
        /// </summary>
        private enum QualityType
        {
            NOT_SET = 0,
            OK = 1,
            YELLOW = 2,
            RED = 3
        }

        /// <summary>
        /// the last quality level derived from the performance metrics.
        /// </summary>
        private QualityType qualityType;

        /// <summary>
        /// basic type info about this connection.
        /// NetworkInterface maintains the network type, speed and identity of this network.
        /// </summary>
        private System.Net.NetworkInformation.NetworkInterface m_net;
        public System.Net.NetworkInformation.NetworkInterface NetworkInterface
        {
            get { 
                return m_net;
            }
            internal set
            {
                if (value == null) NetworkState = NetworkState.NOT_CONNECTED;  // this is unknown
                if (m_net == value) return;
                m_net = value;
                NotifyPropertyChanged("NetworkInterface");
                NotifyPropertyChanged("Type");
                NotifyPropertyChanged("Speed");
                NotifyPropertyChanged("PerformanceMetrics");
                NotifyPropertyChanged("Connected");
                NotifyPropertyChanged("NetworkState");
            }
        }

        /// <summary>
        /// Type is used to distinguish between wireless, WAN DSL,Cable, ISDN, Dialup and Other.
        /// </summary>
        public ConnectionType Type
        {
            get {
                if (m_net == null) return ConnectionType.UNKNOWN;
                NetworkInterfaceType type = m_net.NetworkInterfaceType;

                switch (type)
                {
                    case NetworkInterfaceType.FastEthernetFx:
                    case NetworkInterfaceType.FastEthernetT:
                    case NetworkInterfaceType.AsymmetricDsl:
                    case NetworkInterfaceType.RateAdaptDsl:
                    case NetworkInterfaceType.SymmetricDsl:
                    case NetworkInterfaceType.VeryHighSpeedDsl:
                    case NetworkInterfaceType.GigabitEthernet:
                    case NetworkInterfaceType.MultiRateSymmetricDsl:
                    case NetworkInterfaceType.Fddi:
                    case NetworkInterfaceType.Ethernet:
                    case NetworkInterfaceType.TokenRing:
                    case NetworkInterfaceType.Ethernet3Megabit:
                        return ConnectionType.BROADBAND;

                    case NetworkInterfaceType.GenericModem:
                    case NetworkInterfaceType.Isdn:             //	63 ISDN and X.25 
                    case NetworkInterfaceType.BasicIsdn:	    //  20 ISDN
                    case NetworkInterfaceType.Slip:             //	28 Serial Line IP (SLIP).
                    case NetworkInterfaceType.Ppp:		        //  23 Point-to-Point Protocol (PPP) 
                    case NetworkInterfaceType.PrimaryIsdn:	    //	21 ISDN
                        return ConnectionType.NARROWBAND;

                    case NetworkInterfaceType.Wireless80211:    //	71 Wireless LAN
                        return ConnectionType.WIRELESS;

                    default:
                        if (m_net != null)
                        {
                            if (m_net.Speed > 1900000 &&
                                m_net.Description != null &&
                                m_net.Description.ToLowerInvariant().IndexOf("wireless") != -1)
                                return ConnectionType.WIRELESS;
                            if (m_net.Speed > 1900000)
                                return ConnectionType.BROADBAND;
                            if (m_net.Speed <= 1900000) 
                                return ConnectionType.NARROWBAND;
                        }
                        return ConnectionType.UNKNOWN;
                }
            }
        }


        /// <summary>
        /// The Speed property returns the numerical value of the current network interface's speed.
        /// If there is no interface, the value is 0 bits per second.
        /// </summary>
        public long Speed
        {
            get { return m_net == null ? 0 : m_net.Speed; }
        }

       
        /// <summary>
        /// Currently, we only measure ping times to a single reference host.
        /// </summary>
        private ConnectionPerformance m_metrics;
        public ConnectionPerformance PerformanceMetrics
        {
            get { return m_metrics; }
            set {
                if (m_metrics == value) return;
                if (m_metrics != null) m_metrics.PropertyChanged -= new PropertyChangedEventHandler(MetricsPropChanged);
                m_metrics = value;
                m_metrics.PropertyChanged += new PropertyChangedEventHandler(MetricsPropChanged);
            }
        }

        private void MetricsPropChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("QualityIndex" == e.PropertyName)
            {
                ConnectionPerformance perf = (ConnectionPerformance)sender;
                QualityType newType = QualityType.NOT_SET;
                if (perf.QualityIndex > perf.WarnAtQuality)
                    newType = QualityType.OK;
                else if (perf.QualityIndex > 0.0f)
                    newType = QualityType.YELLOW;
                else
                    newType = QualityType.RED;

                if (qualityType != newType)
                {
                    qualityType = newType;
                    switch (Type)
                    {
                        case ConnectionType.NARROWBAND:
                            if(qualityType == QualityType.OK)
                                NetworkState = NetworkState.NARROW_OK;
                            else if(qualityType == QualityType.YELLOW)
                                NetworkState = NetworkState.NARROW_FAIR;
                            else
                                NetworkState = NetworkState.NARROW_BAD;
                            break;
                        case ConnectionType.WIRELESS:
                            if(qualityType == QualityType.OK)
                                NetworkState = NetworkState.WIRELESS_OK;
                            else if(qualityType == QualityType.YELLOW)
                                NetworkState = NetworkState.WIRELESS_FAIR;
                            else
                                NetworkState = NetworkState.WIRELESS_BAD;
                            break;
                        default:
                            if(qualityType == QualityType.OK)
                                NetworkState = NetworkState.BROAD_OK;
                            else if(qualityType == QualityType.YELLOW)
                                NetworkState = NetworkState.BROAD_FAIR;
                            else
                                NetworkState = NetworkState.BROAD_BAD;
                            break;
                    }
                }
            }
        }

        
        /// <summary>
        /// indicates whether or not we are connected to a valid network connection.
        /// </summary>
        public bool Connected
        {
            get { return m_net != null; }
        }

        /// <summary>
        /// The modifier state is used to indicate whether or not we need to notify the user.
        /// </summary>
        private ModifierState modifierState = ModifierState.NEUTRAL;
        public ModifierState ModifierState
        {
            get { return modifierState; }
            set
            {
                if (modifierState != value)
                {
                    modifierState = value;
                    NotifyPropertyChanged("ModifierState");
                }
            }
        }

        /// <summary>
        /// The default action is the first action associated with the internet states XML file,
        /// used for the first tip that LaunchBar shows the user, encouraging them to run a pipeline.
        /// </summary>
        private ActionBundle defaultAction = null;
        public ActionBundle DefaultAction
        {
            get { return defaultAction; }
            set
            {
                if (defaultAction != value)
                {
                    defaultAction = value;
                    NotifyPropertyChanged("DefaultAction");
                }
            }
        }

        /// <summary>
        /// indicates we are done querying for the status of our interface.
        /// Without this, we will have no information about the network to configure 
        /// the UI and actions properly.
        /// </summary>
        private bool readyToBind = false;
        public bool ReadyToBind
        {
            get { return readyToBind; }
            set {
                if (readyToBind != value)
                {
                    readyToBind = value;
                    NotifyPropertyChanged("ReadyToBind");
                }
            }
        }

        /// <summary>
        /// simple private constructor for internal use.
        /// </summary>
        private ConnectionInfo()
        {
            readyToBind = false;
            networkState = NetworkState.NO_CONFIG;

            defaultAction = null;
        }

        /// <summary>
        /// The network state is where we log the last notifiction we sent to the UI.
        /// we use this to manage the tips database.
        /// </summary>
        private NetworkState networkState = NetworkState.NO_CONFIG;
        public NetworkState NetworkState
        {
            get { return networkState; }
            set {
                if (networkState != value)
                {
                    networkState = value;
                    NotifyPropertyChanged("NetworkState");
                    NotifyPropertyChanged("Type");
                    switch (networkState)
                    {
                        case NetworkState.NO_CONFIG:
                        case NetworkState.NOT_CONNECTED:
                        case NetworkState.NARROW_BAD:
                        case NetworkState.BROAD_BAD:
                        case NetworkState.WIRELESS_BAD:
                            ModifierState = ModifierState.ALERT;
                            break;
                        case NetworkState.NARROW_OK:
                        case NetworkState.BROAD_OK:
                        case NetworkState.WIRELESS_OK:
                            ModifierState = ModifierState.GOOD;
                            break;
                        case NetworkState.NARROW_FAIR:
                        case NetworkState.BROAD_FAIR:
                        case NetworkState.WIRELESS_FAIR:
                            ModifierState = ModifierState.WARN;
                            break;
                        default:
                            ModifierState = ModifierState.NEUTRAL;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// standard constructor.
        /// </summary>
        /// <param name="net">the connection.</param>
        public ConnectionInfo(NetworkInterface net) : this()
        {
            m_net = net;
        }

        // handle notifying the bindings in the UI that we have changed.
        private void NotifyPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = this.propertyChangedHandler;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
