/*
 * Checks that a ping run updates the connection's NetworkState and ModifierState from reply
 * quality. The run first uses a threshold every reply meets, then one no reply meets, and finally
 * uses no pings at all. The file also checks that a monitoring mode set before monitoring starts
 * is reported back.
 */
using DorreVan.Common.SystemStatus;
using Xunit;

namespace DorreVan.Tests.SystemStatus
{
    public class ConnectionInfoTests
    {
        [Fact]
        public void NetworkStateAndModifierFollowPingQuality()
        {
            ConnectionInfo conn = new ConnectionInfo(null);
            // The returned ConnectionPerformance holds conn, so each RunPings writes its result
            // into conn's two states.
            ConnectionPerformance perf = InternetMonitor.MonitorSpeed(conn);

            // every reply within the warning threshold
            perf.SetupPings(1000, 1000, "127.0.0.1", null);
            perf.RunPings();
            Assert.Equal(100.0f, perf.QualityIndex);
            Assert.Equal(NetworkState.BROAD_OK, conn.NetworkState);
            Assert.Equal(ModifierState.GOOD, conn.ModifierState);

            // every reply slower than the threshold
            perf.SetupPings(1000, -1, "127.0.0.1", null);
            perf.RunPings();
            Assert.Equal(NetworkState.BROAD_FAIR, conn.NetworkState);
            Assert.Equal(ModifierState.WARN, conn.ModifierState);

            // not connected: no pings, no quality
            InternetMonitor.MonitorSpeed(perf, conn);
            perf.RunPings();
            Assert.Equal(NetworkState.BROAD_BAD, conn.NetworkState);
            Assert.Equal(ModifierState.ALERT, conn.ModifierState);
        }

        [Fact]
        public void SetModeBeforeMonitoringStarts()
        {
            InternetMonitor monitor = new InternetMonitor();
            // No monitoring is running here, so GetCurrentMode can only echo what SetMode stored.
            monitor.SetMode(MonitoringMode.Interactive);
            Assert.Equal(MonitoringMode.Interactive, monitor.GetCurrentMode());
        }
    }
}
