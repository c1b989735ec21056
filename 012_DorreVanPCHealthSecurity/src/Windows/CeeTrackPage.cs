using System.Windows.Controls;

namespace DorreVan.PCHealthSecurity.Windows
{
    /// <summary>
    /// <b>The Page base of the pillar's pages</b>
    /// </summary>
    public class CeeTrackPage : Page
    {
    }
}
