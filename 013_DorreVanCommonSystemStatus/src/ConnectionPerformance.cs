using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using DorreVan.Common.Utility.Logging;

namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// ConnectionPerformance measures the quality of a connection by pinging a reference host.
    /// A frame of pings gives the quality index: each reply within the warning threshold counts fully,
    /// a slower reply half, a lost ping nothing.
    /// </summary>
    public class ConnectionPerformance : INotifyPropertyChanged
    {
        /// <summary>
        /// the number of pings in one frame.
        /// </summary>
        private const int PINGS_PER_FRAME = 4;

        /// <summary>
        /// the quality index at or below which the connection is degraded.
        /// </summary>
        private const float WARN_AT_QUALITY = 75.0f;

        // INotifyPropertyChanged notification
        public event PropertyChangedEventHandler PropertyChanged;

        private int m_interval = 0;
        private long m_warnAtMs = 0;
        private string m_host = null;
        private NetworkInterface m_net = null;

        private long m_lastBytes = -1;
        private DateTime m_lastFrame;

        /// <summary>
        /// the quality of the connection, from 0 (no replies) to 100 (every reply in time).
        /// Each frame notifies its quality, even when unchanged.
        /// </summary>
        private float qualityIndex = 0.0f;
        public float QualityIndex
        {
            get { return qualityIndex; }
            set
            {
                qualityIndex = value;
                NotifyPropertyChanged("QualityIndex");
            }
        }

        /// <summary>
        /// the quality index at or below which the connection is degraded.
        /// </summary>
        public float WarnAtQuality
        {
            get { return WARN_AT_QUALITY; }
        }

        /// <summary>
        /// sets up the pings of the frames.
        /// </summary>
        /// <param name="intervalMs">the interval between ping frames in milliseconds; a frame's pings wait no longer.  0 for no pings.</param>
        /// <param name="warnAtMs">the ping time in milliseconds above which the connection quality is degraded.</param>
        /// <param name="host">the reference host.</param>
        /// <param name="net">the network interface of the connection.</param>
        public void SetupPings(int intervalMs, long warnAtMs, string host, NetworkInterface net)
        {
            m_interval = intervalMs;
            m_warnAtMs = warnAtMs;
            m_host = host;
            m_net = net;
        }

        /// <summary>
        /// pings the reference host for one frame and sets the quality index from the round-trip times.
        /// </summary>
        public void RunPings()
        {
            if (m_interval <= 0 || String.IsNullOrEmpty(m_host) || (m_net != null && m_net.OperationalStatus != OperationalStatus.Up))
            {
                QualityIndex = 0.0f;
                return;
            }

            float score = 0.0f;
            using (Ping ping = new Ping())
            {
                for (int i = 0; i < PINGS_PER_FRAME; i++)
                {
                    try
                    {
                        PingReply reply = ping.Send(m_host, m_interval / PINGS_PER_FRAME);
                        if (reply.Status == IPStatus.Success)
                            score += reply.RoundtripTime <= m_warnAtMs ? 1.0f : 0.5f;
                    }
                    catch (PingException ex)
                    {
                        Log.Debug("Ping to " + m_host + " failed: " + ex.Message);
                    }
                }
            }

            QualityIndex = 100.0f * score / PINGS_PER_FRAME;
        }

        /// <summary>
        /// records the bytes the interface moved since the last frame.
        /// </summary>
        /// <param name="stats">the statistics of the interface.</param>
        /// <param name="type">the type of the connection.</param>
        public void RecordNewStatsFrame(IPv4InterfaceStatistics stats, ConnectionInfo.ConnectionType type)
        {
            long bytes = stats.BytesReceived + stats.BytesSent;
            DateTime now = DateTime.Now;
            if (m_lastBytes >= 0 && now > m_lastFrame)
            {
                Log.Debug(type.ToString() + " connection throughput: " + (long)((bytes - m_lastBytes) * 8 / (now - m_lastFrame).TotalSeconds) + " bits/s");
            }

            m_lastBytes = bytes;
            m_lastFrame = now;
        }

        // handle notifying the bindings in the UI that we have changed.
        private void NotifyPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
