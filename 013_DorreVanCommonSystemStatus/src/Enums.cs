using System;

namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// status of a security application.
    /// </summary>
    public enum AppStatus
    {
        UN_KNOWN,
        NOT_INSTALLED,
        NOT_CONFIGURED,
        DISABLED,
        ATTENTION,
        ENABLED
    }

    /// <summary>
    /// who reports the status of a security application.
    /// </summary>
    public enum SecurityProviderEnum
    {
        WMI,
        NIS,
        N360,
        DEFENDER,
        WINDOWSFIREWALL
    }

    /// <summary>
    /// the state of the network, by connection type and quality.
    /// </summary>
    public enum NetworkState
    {
        NO_CONFIG,
        NOT_CONNECTED,
        NARROW_OK,
        NARROW_FAIR,
        NARROW_BAD,
        BROAD_OK,
        BROAD_FAIR,
        BROAD_BAD,
        WIRELESS_OK,
        WIRELESS_FAIR,
        WIRELESS_BAD
    }

    /// <summary>
    /// whether or not we need to notify the user.
    /// </summary>
    public enum ModifierState
    {
        NEUTRAL,
        GOOD,
        WARN,
        ALERT
    }

    /// <summary>
    /// how a monitor is running.
    /// </summary>
    public enum MonitoringMode
    {
        Off,
        Interactive,
        Background
    }

    /// <summary>
    /// used to notify that the network has changed.
    /// </summary>
    public delegate void ConnectionChangedEventHandler(object sender, EventArgs e);
}
