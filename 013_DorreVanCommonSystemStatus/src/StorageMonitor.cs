using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using DorreVan.Common.Utility.Logging;

namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// The gadget behind the System Storage page: the drives of the machine, kept current as drives come and go.
    /// </summary>
    public class StorageMonitor : INotifyPropertyChanged
    {
        /// <summary>
        /// the interval between two looks at the drives in milliseconds.
        /// </summary>
        private const int DRIVE_CHECK_INTERVAL = 2000;

        private ObservableCollection<DiskInformation> disks = null;

        /// <summary>
        /// the context of the first caller of MonitorStorage (the UI's), where the collection is changed.
        /// </summary>
        private SynchronizationContext context = null;

        private Timer driveTimer = null;

        private bool readyToBind = false;

        // INotifyPropertyChanged notification
        public event PropertyChangedEventHandler PropertyChanged;

        public StorageMonitor()
        {
            ReadyToBind = true;
        }

        public bool ReadyToBind
        {
            get { return readyToBind; }
            set
            {
                if (readyToBind != value)
                {
                    readyToBind = value;
                    NotifyPropertyChanged("ReadyToBind");
                }
            }
        }

        /// <summary>
        /// Gets the drives of the machine, a collection that follows the drives as they come and go.
        /// </summary>
        /// <returns>the drives.</returns>
        public ObservableCollection<DiskInformation> MonitorStorage()
        {
            if (disks == null)
            {
                disks = new ObservableCollection<DiskInformation>();
                context = SynchronizationContext.Current;
                UpdateDrives(null);
                driveTimer = new Timer(OnDriveTimer, null, DRIVE_CHECK_INTERVAL, DRIVE_CHECK_INTERVAL);
            }
            return disks;
        }

        private void OnDriveTimer(object state)
        {
            if (context != null)
                context.Post(UpdateDrives, null);
            else
                UpdateDrives(null);
        }

        /// <summary>
        /// Removes the drives that are gone from the collection and adds the new ones.
        /// </summary>
        private void UpdateDrives(object state)
        {
            try
            {
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DiskInformation disk in disks.ToList())
                {
                    if (!drives.Any(drive => drive.Name == disk.Name))
                        disks.Remove(disk);
                }
                foreach (DriveInfo drive in drives)
                {
                    if (!disks.Any(disk => disk.Name == drive.Name))
                        disks.Add(new DiskInformation(drive.Name, drive.DriveType));
                }
            }
            catch (Exception ex)
            {
                if (Log.HandleException(ex, GetType()))
                    throw;
            }
        }

        // handle notifying the bindings in the UI that we have changed.
        private void NotifyPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
