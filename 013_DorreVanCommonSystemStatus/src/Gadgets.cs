namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// The HP Assistant gadget the pillar's gadget factory offers; no page reads a member of it.
    /// </summary>
    public class HPAssistant
    {
    }

    /// <summary>
    /// The PC Help &amp; Learning gadget the pillar's gadget factory offers; no page reads a member of it.
    /// </summary>
    public class PCHelpLearning
    {
    }

    /// <summary>
    /// The PC Updates gadget the pillar's gadget factory offers; no page reads a member of it.
    /// </summary>
    public class PCUpdates
    {
    }

    /// <summary>
    /// The Backup gadget the pillar's gadget factory offers; no page reads a member of it.
    /// </summary>
    public class BackupManager
    {
    }
}
