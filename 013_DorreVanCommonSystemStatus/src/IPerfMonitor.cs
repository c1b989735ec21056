namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// A monitor that can be switched off, or run for the user or in the background.
    /// </summary>
    public interface IPerfMonitor
    {
        void SetMode(MonitoringMode _mode);

        MonitoringMode GetCurrentMode();
    }
}
