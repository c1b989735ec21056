/*
 * Looks up a key's value in an INI-style text file by scanning it line by line, first for a
 * [section] header and then for a key=value line. Section and key names are matched
 * case-insensitively and surrounding whitespace is trimmed. A missing or unreadable file is logged
 * and yields an empty string.
 */
using System;
using System.IO;

namespace AdvisorUpgrade
{
    class INIFileParser
    {
        private string iniFilePath;

        public INIFileParser(string path)
        {
            iniFilePath = path;
        }

        /// <summary>
        /// Reads the value of a key in a section of the INI file; empty when there is none.
        /// </summary>
        public string GetSetting(string section, string key)
        {
            string currentSection = null;

            try
            {
                foreach (string line in File.ReadAllLines(iniFilePath))
                {
                    string text = line.Trim();
                    if (text.StartsWith("[") && text.EndsWith("]"))
                    {
                        // A header switches the current section, so lines before the first header
                        // belong to no section and are never matched.
                        currentSection = text.Substring(1, text.Length - 2).Trim();
                    }
                    else if (currentSection != null && currentSection.Equals(section, StringComparison.OrdinalIgnoreCase) && text.IndexOf('=') > 0)
                    {
                        if (text.Substring(0, text.IndexOf('=')).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            // The value is everything after the first '=', trimmed, so " Path =
                            // C:\a=b " gives "C:\a=b"; the first matching line in the section
                            // wins.
                            return text.Substring(text.IndexOf('=') + 1).Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "GetSetting");
            }

            return string.Empty;
        }
    }
}
