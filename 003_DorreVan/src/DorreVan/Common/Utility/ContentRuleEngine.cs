/*
 * Evaluates a named content rule and reports whether it passes; the tag is trimmed and then
 * matched case-sensitively. A null, empty or unrecognised tag passes, so only "HPSUInstall" and
 * "HPSUNotInstalled" can yield false. Both of those depend on whether
 * Utilities.GetHpsuInstallStatus returns a non-null value.
 */
using System;
using System.Security.Principal;
using DorreVan.Common.Utility.Logging;

namespace DorreVan.Common.Utility
{
    public class ContentRuleEngine
    {
        public static bool ProcessRule(string ruleTag)
        {
            bool retVal = true;

            if (ruleTag == null)
            {
                return retVal;
            }

            switch (ruleTag.Trim())
            {
                case "":
                    {
                        retVal = true;
                        break;
                    }
                case "HPSUInstall":
                    {
                        retVal = HPSUInstallRule();
                        break;
                    }
                case "HPSUNotInstalled":
                    {
                        retVal = HPSUNotInstalledRule();
                        break;
                    }

                default:
                    {
                        retVal = true;
                        break;
                    }
            }

            return retVal;
        }

        /// <summary>
        /// Passes only when the lookup returns a non-null value.
        /// </summary>
        private static bool HPSUInstallRule()
        {
            string hpsuInstallPath = Utilities.GetHpsuInstallStatus();
            if (hpsuInstallPath != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The inverse of HPSUInstallRule: passes only when the lookup returns null.
        /// </summary>
        private static bool HPSUNotInstalledRule()
        {
            string hpsuInstallPath = Utilities.GetHpsuInstallStatus();
            if (hpsuInstallPath != null)
                return false;
            else
                return true;
        }
    }
}
