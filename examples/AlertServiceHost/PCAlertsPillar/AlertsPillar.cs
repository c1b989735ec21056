// Plays, for the AlertServiceHost example, the part of the main application's alerts pillar
// (PCAlertsPillar.dll, not in this source): PillarContent loads the content named after the assembly
// that asks for it, so DorreVan.PCAlertsPillar.Content.xml (shipped with 011, copied beside the
// example) is found only when asked from an assembly named PCAlertsPillar.
using System.Runtime.CompilerServices;
using DorreVan.Common.Utility;

namespace DorreVan.PCAlertsPillar
{
    public static class AlertsPillar
    {
        /// <summary>
        /// The pillar's content, DorreVan.PCAlertsPillar.Content.xml.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IPillarContent GetContent()
        {
            return PillarContent.Current;
        }
    }
}
