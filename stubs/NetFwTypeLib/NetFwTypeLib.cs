// Stand-in for the Windows Firewall COM interop (NetFwTypeLib). Only the interfaces the suite
// calls; the COM object behind them (ProgID HNetCfg.FwMgr) does not exist here, so creating it
// fails as on a machine without the firewall service.
namespace NetFwTypeLib
{
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwProfile
    {
        bool FirewallEnabled { get; }
    }
}
