/*
 * Finds a volume that has no drive letter and whose label matches a given folder name, and reads,
 * writes or deletes one data file on it by mounting the volume into a folder on the system drive
 * for the length of a call. The constructor picks the volume once through WMI and keeps it in
 * RecVol. WriteFile, ReadFile and DeleteFile each mount it, touch the file, and unmount it in a
 * finally block, so the mount point does not outlive the call. The mount folder path comes from
 * the same folder name as the label, so the three methods share one folder.
 */
using System;
using System.Linq;
using System.Text;
using System.Management;
using System.Runtime.InteropServices;
using System.IO;

namespace BRIVAZA
{
        class MountDrives
    {
        /// <summary>
        /// Win32_Volume object picked by the constructor. When no volume matches it stays null,
        /// MountRecoveryVolume then returns false, and the public methods do nothing beyond
        /// returning an empty string where they return one.
        /// </summary>
        private ManagementObject RecVol;
        /// <summary>
        /// Path below the system drive root, with leading and trailing backslashes. For example,
        /// mountFolder RECOVERY gives \RECOVERY_mountBRIVAZA\, and callers prefix %SystemDrive% to
        /// get C:\RECOVERY_mountBRIVAZA\.
        /// </summary>
        private String RECVOLPATH = "";

       
        /// <summary>
        /// SetVolumeMountPoint needs an existing empty directory whose path ends in a backslash,
        /// and a volume name in the \\?\Volume{GUID}\ form that Win32_Volume.DeviceID holds.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetVolumeMountPoint(
                                string lpszVolumeMountPoint,
                                string lpszVolumeName);
        /// <summary>
        /// Removes only the mount link; UnmountRecoveryVolume deletes the folder itself afterwards.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool DeleteVolumeMountPoint(
                                string lpszVolumeMountPoint);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern string GetLastError();

        /// <summary>
        /// Scans every volume and keeps the last one in enumeration order that has no drive letter
        /// and whose label equals mountFolder, so a later match overwrites an earlier one.
        /// </summary>
        public MountDrives(string mountFolder)
        {
            this.RECVOLPATH = @"\" + mountFolder + @"_mountBRIVAZA\";
            ManagementObjectSearcher search = new ManagementObjectSearcher("Select * from Win32_Volume");
            ManagementObjectCollection mosVolumes = search.Get();

            PropertyDataCollection pdc;

            string label = null;
            string driveLetter = null;

            foreach (ManagementObject moVolume in mosVolumes)
            {
                pdc = moVolume.Properties;

                label = (pdc["Label"].Value == null) ? null : pdc["Label"].Value.ToString();
                driveLetter = (pdc["DriveLetter"].Value == null) ? null : pdc["DriveLetter"].Value.ToString();

                // Volumes with a drive letter are never candidates. Labels are compared ignoring
                // case under the current culture, so recovery matches RECOVERY.
                if ((driveLetter == null) && (label != null) && (label.Equals(mountFolder, StringComparison.CurrentCultureIgnoreCase)))
                {
                    RecVol = moVolume;
                }
            }
        }

        /// <summary>
        /// Overwrites the data file with the given text. When the volume cannot be mounted, nothing
        /// is written and no error is raised. The finally block unmounts only after a successful
        /// mount, so the mount point is still removed when the writer throws.
        /// </summary>
        public void WriteFile(string date)
        {
            string mountpoint = String.Format("{0}{1}", System.Environment.GetEnvironmentVariable("SystemDrive"), RECVOLPATH);
            StreamWriter file = null;
            bool mounted = false;
            try {
                mounted = this.MountRecoveryVolume(mountpoint);
                if (mounted) {
                    using (file = new StreamWriter(mountpoint + @"HP_WSD.dat"))
                    {
                        file.Write(date);
                        file.Close();
                    }
                }
            }
            finally {
                if (mounted)
                {
                    this.UnmountRecoveryVolume(mountpoint);
                }
            }
            
        }

        /// <summary>
        /// Returns the whole file decoded with the system default code page. It returns an empty
        /// string when no volume was found, the mount fails or the file is absent. The return
        /// inside using still runs the finally unmount before the value leaves the method.
        /// </summary>
        public string ReadFile()
        {
            StreamReader file = null;
            string mountpoint = String.Format("{0}{1}", System.Environment.GetEnvironmentVariable("SystemDrive"), RECVOLPATH);
            bool mounted = false;
            try
            {
                mounted = this.MountRecoveryVolume(mountpoint);
                if (mounted && File.Exists(mountpoint + @"HP_WSD.dat"))
                {
                    using (file = new StreamReader(mountpoint + @"HP_WSD.dat",System.Text.Encoding.Default))
                    {
                        string date = file.ReadToEnd();
                        file.Close();
                        return date;
                    }
                }
            }
            finally
            {
                if (mounted)
                {
                    this.UnmountRecoveryVolume(mountpoint);
                }
            }
            return "";
        }

        /// <summary>
        /// Deletes the data file from the mounted volume; File.Delete does not throw when the file
        /// is absent. The method returns an empty string when it completes.
        /// </summary>
        public string DeleteFile()
        {
            string mountpoint = String.Format("{0}{1}", System.Environment.GetEnvironmentVariable("SystemDrive"), RECVOLPATH);
            bool mounted = false;
            try
            {
                mounted = this.MountRecoveryVolume(mountpoint);
                if (mounted)
                {
                    File.Delete(mountpoint + @"HP_WSD.dat");
                }
            }
            finally
            {
                if (mounted)
                {
                    this.UnmountRecoveryVolume(mountpoint);
                }
            }
            return "";
        }

        /// <summary>
        /// Returns false without touching the disk when no volume was found. Otherwise it creates
        /// the mount folder, which is not an error if the folder already exists, and links the
        /// volume into it. The trailing backslash is added because SetVolumeMountPoint expects one.
        /// </summary>
        private bool MountRecoveryVolume (string mountPoint)
        {
            if (RecVol == null)
            {
                return false;
            }

            Directory.CreateDirectory(mountPoint);

            bool success;

            string mp = (mountPoint.EndsWith(@"\")) ? mountPoint : mountPoint + @"\";
            string deviceID = RecVol.Properties["DeviceID"].Value.ToString();

            success = MountDrives.SetVolumeMountPoint(mp, deviceID);

            return success;
        }

        /// <summary>
        /// Removes the mount link first and only then deletes the folder, so the folder is an
        /// ordinary empty directory by the time Directory.Delete runs. The result reports only the
        /// unlink.
        /// </summary>
        private bool UnmountRecoveryVolume (string mountPoint)
        {
            string mp = (mountPoint.EndsWith(@"\")) ? mountPoint : mountPoint + @"\";
            bool success = MountDrives.DeleteVolumeMountPoint(mp);
            Directory.Delete(mountPoint);
            return success;
        }
    }
}
