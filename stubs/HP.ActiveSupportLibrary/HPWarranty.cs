// Stand-in for HP.ActiveSupportLibrary.Warranty.HPWarranty of HP's Active Support Library, the
// service side that keeps the warranty start date files. Only the members the suite calls.
// A file in BRIVAZA's <label>_mountBRIVAZA folder lives on the volume without drive letter that has
// that label (WMI Win32_Volume, stubs/System.Management): the volume is mounted through kernel32
// (stubs/kernel32; HP.ActiveSupportLibrary.dll.config maps it) at a temporary folder while in use.
using System;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace HP.ActiveSupportLibrary.Warranty
{
    public class HPWarranty
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetVolumeMountPoint(string volumeMountPoint, string volumeName);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool DeleteVolumeMountPoint(string volumeMountPoint);

        public HPWarranty()
        {
        }

        /// <summary>
        /// Writes the date into each of the files, creating their folders (a mount folder's file: onto the volume).
        /// </summary>
        public void saveWarrantyDate(string date, string[] files)
        {
            foreach (string file in files)
            {
                int mount = file.IndexOf("_mountBRIVAZA\\");
                if (mount > 0)
                {
                    string label = file.Substring(0, mount);
                    onVolume(label.Substring(label.LastIndexOfAny(new char[] { '\\', '/' }) + 1), file.Substring(mount + 14), date);
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, date);
            }
        }

        /// <summary>
        /// Writes the value under HKLM Software\[Wow6432Node\]MellaDor\HPActiveSupport\GARRIRA\Warranty.
        /// </summary>
        public void saveWarrantyKey(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\" + (IntPtr.Size == 8 ? "Wow6432Node\\" : "") + "MellaDor\\HPActiveSupport\\GARRIRA\\Warranty"))
                key.SetValue(name, value);
        }

        /// <summary>
        /// The HP_WSD.dat text of the volume without drive letter that has the label, "" when none.
        /// </summary>
        public string readMount(string volumeLabel)
        {
            return onVolume(volumeLabel, "HP_WSD.dat", null);
        }

        /// <summary>
        /// Mounts the volume, reads the file (date null) or writes the date into it, and unmounts it.
        /// </summary>
        static string onVolume(string label, string file, string date)
        {
            string deviceID = null;
            foreach (ManagementObject volume in new ManagementObjectSearcher("Select * from Win32_Volume").Get())
                if (volume["DriveLetter"] == null && label.Equals(volume["Label"] as string, StringComparison.OrdinalIgnoreCase))
                    deviceID = volume["DeviceID"].ToString();
            string mountPoint = Path.Combine(Path.GetTempPath(), "mountASL" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(mountPoint);
            try
            {
                if (deviceID == null || !SetVolumeMountPoint(mountPoint + "\\", deviceID))
                    return "";
                try
                {
                    string path = Path.Combine(mountPoint, file);
                    if (date == null)
                        return File.Exists(path) ? File.ReadAllText(path) : "";
                    File.WriteAllText(path, date);
                    return date;
                }
                finally
                {
                    DeleteVolumeMountPoint(mountPoint + "\\");
                }
            }
            finally
            {
                Directory.Delete(mountPoint);
            }
        }
    }
}
