/*
 * Creates each gadget of the pillar the first time its property is read and returns that same
 * instance afterwards, so every page and control sharing this factory shares one object and its
 * state. A null field means the gadget is not built yet, and each getter fills it with the
 * null-coalescing assignment. PCHSFactory keeps a single GadgetFactory, so gadgets live as long as
 * that static.
 */
namespace DorreVan.PCHealthSecurity.Lib {
    using DorreVan.Common.SystemStatus;

    /// <summary>
    /// Gadget Factory that creates each gadget once, the first time it is asked for
    /// </summary>
    public class GadgetFactory : IGadgetFactory {
        /// <summary>
        /// These fields stay null until their getter first runs and nothing clears them, so a
        /// gadget is built at most once per factory.
        /// </summary>
        private InternetMonitor internetMonitor;
        private WarrantyInformation warranty;
        private HPAssistant hpAssistant;
        private HPPrinters printers;
        private SecurityManager security;
        private PCHelpLearning pcHelpLearning;
        private PCUpdates pcUpdates;
        private BackupManager backup;
        private BatteryMonitor battery;
        private StorageMonitor systemStorage;
        private GalroMex galroMex;

        public InternetMonitor InternetMonitor {
            get { return internetMonitor ?? (internetMonitor = new InternetMonitor()); }
        }

        public WarrantyInformation Warranty {
            get { return warranty ?? (warranty = new WarrantyInformation()); }
        }

        public HPAssistant HPAssistantGadget {
            get { return hpAssistant ?? (hpAssistant = new HPAssistant()); }
        }

        /// <summary>
        /// HPPrinters queries WMI only in its constructor, so the printer list reflects the moment
        /// of first access.
        /// </summary>
        public HPPrinters Printers {
            get { return printers ?? (printers = new HPPrinters()); }
        }

        public SecurityManager Security {
            get { return security ?? (security = new SecurityManager()); }
        }

        public PCHelpLearning PCHelpLearningGadget {
            get { return pcHelpLearning ?? (pcHelpLearning = new PCHelpLearning()); }
        }

        public PCUpdates PCUpdates {
            get { return pcUpdates ?? (pcUpdates = new PCUpdates()); }
        }

        public BackupManager Backup {
            get { return backup ?? (backup = new BackupManager()); }
        }

        /// <summary>
        /// BatteryMonitor reads WMI only in its constructor, so Charge and Status are those of the
        /// first access; a control rebinding after hibernation gets this same instance and no fresh
        /// reading.
        /// </summary>
        public BatteryMonitor Battery {
            get { return battery ?? (battery = new BatteryMonitor()); }
        }

        public StorageMonitor SystemStorage {
            get { return systemStorage ?? (systemStorage = new StorageMonitor()); }
        }

        public GalroMex GalroMexGadget {
            get { return galroMex ?? (galroMex = new GalroMex()); }
        }
    }
}
