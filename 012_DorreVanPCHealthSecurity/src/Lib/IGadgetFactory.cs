/*
 * Declares a contract that hands out gadget objects, one get-only property per gadget type; the
 * implementing class decides whether each read returns a shared or a new instance.
 */
namespace DorreVan.PCHealthSecurity.Lib {
    using DorreVan.Common.SystemStatus;

    /// <summary>
    /// Gadget Factory that provides the gadget instances
    /// </summary>
    public interface IGadgetFactory {
        /// <summary>
        /// No property has a setter, so consumers can read gadgets but cannot replace them through
        /// this interface.
        /// </summary>
        InternetMonitor InternetMonitor { get; }

        WarrantyInformation Warranty { get; }

        HPAssistant HPAssistantGadget { get; }

        HPPrinters Printers { get; }

        SecurityManager Security { get; }

        PCHelpLearning PCHelpLearningGadget { get; }

        PCUpdates PCUpdates { get; }

        BackupManager Backup { get; }

        BatteryMonitor Battery { get; }

        StorageMonitor SystemStorage { get; }

        GalroMex GalroMexGadget { get; }
    }
}
