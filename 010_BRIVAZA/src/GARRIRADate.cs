/*
 * Holds one stored warranty start date read from a file, kept as a date with no time part and
 * built with the en-US calendar, and checks, compares and formats it as yyyyMMdd. A file location
 * begins either with a drive such as "C:" or with a volume label. isWritable and GetDriveLetter
 * resolve a label through WMI and rewrite fileLocation, either to the volume's drive letter or to
 * a system-drive path carrying the "_mountBRIVAZA" marker. readDate then reads marked paths
 * through the warranty library or MountDrives and plain paths straight from disk, and setDate
 * parses the text. Text that is unreadable or invalid leaves the default DateTime, which isValid
 * reports as unset.
 */
using System;
using System.IO;
using System.Globalization;
using System.Management;
using HP.ActiveSupportLibrary.Warranty;

namespace BRIVAZA
{
    class GARRIRADate
    {
        /// <summary>
        /// Path of the file the date is read from; GetDriveLetter rewrites it when the first path
        /// segment is a volume label.
        /// </summary>
        private string fileLocation;
        /// <summary>
        /// Date only, with a zero time part; the default DateTime (year 1, month 1, day 1) means no
        /// valid date.
        /// </summary>
        private DateTime dateValue;
        /// <summary>
        /// Shared en-US format info, so every instance builds its dates with the same calendar
        /// whatever the machine's culture.
        /// </summary>
        private static DateTimeFormatInfo normDate = new CultureInfo("en-US").DateTimeFormat;
        /// <summary>
        /// Set only by the bool constructor and returned by isRegistryEntry.
        /// </summary>
        private bool isReg;
        /// <summary>
        /// Starts true; readDate overwrites it before reading it.
        /// </summary>
        private bool ASLInstalled = true;

        public GARRIRADate()
        {
        }

        public GARRIRADate(DateTime date)
        {
            // Rebuilds the value from year, month and day only, so any time of day is dropped and
            // compare matches on the day alone.
            this.dateValue = new DateTime(date.Year, date.Month, date.Day, normDate.Calendar);
        }

        public GARRIRADate(String path)
        {
            this.fileLocation = path;
        }

        public GARRIRADate(bool isRegEntry)
        {
            this.isReg = isRegEntry;
        }

        public String FileLocation
        {
            get { return this.fileLocation; }
            set { this.fileLocation = value; }
        }

        public bool isRegistryEntry()
        {
            return this.isReg;
        }

        public void readDate()
        {
            // GetDriveLetter produces paths with this marker for a volume that has no drive
            // letter, so they are not opened as plain files.
            if (this.fileLocation.Contains("_mountBRIVAZA\\"))
            {
                try
                {
                    // isASLInstalled returns true unless constructing the library object throws,
                    // and the catch turns that into false.
                    ASLInstalled = isASLInstalled();
                }
                catch
                {
                    ASLInstalled = false;
                }
                
                // When the library loads, its readMount reads the file; otherwise MountDrives
                // reads it from the same mount folder name.
                if (ASLInstalled)
                {
                    this.writeDateASLNotInstalled();
                }
                else
                {
                    MountDrives md = new MountDrives(this.extractMountFolder(this.fileLocation));
                    String text = md.ReadFile();
                    this.setDate(text);
                }
            }
            else if (File.Exists(this.fileLocation))
            {
                StreamReader sr = null;
                try
                {
                    // Read with the system default encoding; the whole content, with no trailing
                    // newline, must be exactly eight characters for setDate to accept it.
                    sr = new StreamReader(this.fileLocation, System.Text.Encoding.Default);
                    String text = sr.ReadToEnd();
                    this.setDate(text);
                }
                finally
                {
                    // Closes the reader even when reading throws; the exception still reaches the
                    // caller.
                    if (sr != null) sr.Close();
                }
            }

        }

        private void writeDateASLNotInstalled()
        {
            HPWarranty hps = new HPWarranty();
            String text = hps.readMount(this.extractMountFolder(fileLocation));
            this.setDate(text);
        }

        /// <summary>
        /// True when the location starts with a drive such as "C:", or when its first segment is a
        /// volume label that GetDriveLetter finds; in that second case fileLocation is rewritten as
        /// a side effect.
        /// </summary>
        public bool isWritable()
        {
            String text = this.stripLabel();

            if (text.Contains(":"))
            {
                return true;
            }

            // Becomes a drive root such as "E:\" or a mount path, or "" when no volume has that
            // label.
            text = this.GetDriveLetter(text);

            if (text.Equals(""))
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Text that isValidDate rejects, or any exception, resets the value to the default date,
        /// so isValid then returns false.
        /// </summary>
        internal void setDate(String text)
        {
            try
            {
                if (this.isValidDate(text))
                {
                    int year = Convert.ToInt32(text.Substring(0, 4));
                    int month = Convert.ToInt32(text.Substring(4, 2));
                    int day = Convert.ToInt32(text.Substring(6, 2));
                    this.dateValue = new DateTime(year, month, day, normDate.Calendar);
                }
                else
                {
                    dateValue = new DateTime();
                }
            }
            catch
            {
                dateValue = new DateTime();
            }
        }

        /// <summary>
        /// Accepts exactly eight characters in yyyyMMdd form that name a real day no later than now
        /// and no earlier than the year 2000. For example, a month part of "13" makes the DateTime
        /// constructor throw, and a non-digit makes Convert.ToInt32 throw; in both cases the catch
        /// returns false.
        /// </summary>
        public bool isValidDate(String text)
        {
            try
            {
                if (text.Length != 8)
                {
                    return false;
                }
                else
                {
                    int year = Convert.ToInt32(text.Substring(0, 4));
                    int month = Convert.ToInt32(text.Substring(4, 2));
                    int day = Convert.ToInt32(text.Substring(6, 2));
                    DateTime temp = new DateTime(year, month, day, normDate.Calendar);

                    // CompareTo returns 1 only when temp is later than now; temp has no time part,
                    // so today itself passes.
                    if (temp.CompareTo(Convert.ToDateTime(DateTime.Now, new CultureInfo("en-US"))) == 1)
                    {
                        return false;
                    }
                    else if (temp.Year < 2000)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public DateTime getDate()
        {
            return this.dateValue;
        }

        public override String ToString()
        {
            // Always eight digits; the default date prints as 00010101.
            return dateValue.ToString("yyyyMMdd", new CultureInfo("en-US"));
        }

        public bool isValid()
        {
            // setDate stores the default DateTime for rejected text, and that value equals year 1,
            // month 1, day 1.
            if (this.dateValue.CompareTo(new DateTime(1, 1, 1, GARRIRADate.normDate.Calendar)) == 0)
            {
                return false;
            }
            return true;
        }

        public bool compare(GARRIRADate compare)
        {
            // Both dates carry no time part, so they are equal only when they fall on the same
            // day.
            if (compare.getDate().Equals(this.dateValue))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scans WMI Win32_Volume entries for a Label that equals volLabel, ignoring case. On the
        /// first match it replaces the label segment of fileLocation. A volume with a drive letter
        /// gets that letter, so label "DATA" on "E:" turns "DATA\x\f.dat" into "E:\x\f.dat". A
        /// volume without one gets the system drive plus "DATA_mountBRIVAZA\". Returns the new
        /// prefix, or "" when no volume matches.
        /// </summary>
        public String GetDriveLetter(String volLabel)
        {
            String sd = Environment.GetEnvironmentVariable("SystemDrive");
            ManagementObjectSearcher query = new ManagementObjectSearcher("Select * from Win32_Volume");
            ManagementObjectCollection queryCollection = query.Get();
            String label = null;
            String driveLetter = null;
            foreach (ManagementObject mo in queryCollection)
            {
                PropertyDataCollection props = mo.Properties;
                label = props["Label"].Value == null ? null : props["Label"].Value.ToString();
                driveLetter = props["DriveLetter"].Value == null ? null : props["DriveLetter"].Value.ToString() + "\\";
                if (label != null && label.Equals(volLabel, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (driveLetter != null)
                    {
                        // The Substring keeps everything after the first backslash; the right side
                        // is evaluated first, so stripLabel still sees the old location.
                        this.fileLocation = driveLetter + this.fileLocation.Substring(this.stripLabel().Length + 1, this.fileLocation.Length - this.stripLabel().Length - 1);
                    }
                    else
                    {
                        // readDate and extractMountFolder later recognise this marker form.
                        driveLetter = sd + "\\" + volLabel + "_mountBRIVAZA\\";
                        this.fileLocation = sd + "\\" + volLabel + "_mountBRIVAZA\\" + this.fileLocation.Substring(this.stripLabel().Length + 1, this.fileLocation.Length - this.stripLabel().Length - 1);
                    }
                    return driveLetter;
                }
            }
            return "";
        }

        public String stripLabel()
        {
            // Needs a backslash in fileLocation; without one IndexOf gives -1 and Substring
            // throws.
            return this.fileLocation.Substring(0, this.fileLocation.IndexOf("\\"));
        }

        /// <summary>
        /// Counts weeks*7 days from January 1 of year, then shifts to a Friday. Monday to Thursday
        /// move forward to that week's Friday, and Saturday and Sunday move back to the previous
        /// one. For weeks = 2, a day 14 days after January 1 that falls on a Tuesday gains 3 days.
        /// Returns the result as yyyyMMdd.
        /// </summary>
        public static String weeksToDate(int year, int weeks)
        {
            int days = weeks * 7;

            DateTime temp = new DateTime(year, 1, 1, GARRIRADate.normDate.Calendar);

            temp = temp.AddDays(Convert.ToDouble(days));
            DayOfWeek dow = temp.DayOfWeek;

            // DayOfWeek.ToString gives the English enum names whatever the culture, and those are
            // the names convertDay matches.
            temp = temp.AddDays(convertDay(dow.ToString()));


            return new GARRIRADate(temp).ToString();
        }

        public void addDays(int days)
        {
            this.dateValue = this.dateValue.AddDays((double)days);
        }

        private static double convertDay(String dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case "Sunday":
                    return -2.0;
                case "Saturday":
                    return -1.0;
                case "Monday":
                    return 4.0;
                case "Tuesday":
                    return 3.0;
                case "Wednesday":
                    return 2.0;
                case "Thursday":
                    return 1.0;
                case "Friday":
                    return 0.0;
                default:
                    return 0.0;
            }
        }

        public bool isASLInstalled()
        {
            HPWarranty hps = new HPWarranty();            
            return true;
        }
        private String extractMountFolder(String folderName)
        {
            int start = 3;
            // Expects a path like "C:\LABEL_mountBRIVAZA\..."; skipping three characters drops
            // "C:\" and leaves "LABEL". Throws when the marker is absent, because IndexOf then
            // gives -1.
            return folderName.Substring(start, folderName.IndexOf("_mountBRIVAZA") - start);
        }

    }
}
