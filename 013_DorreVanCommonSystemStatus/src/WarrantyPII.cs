namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// Where the user's answer to the warranty PII request (may the product and serial number be sent) is kept:
    /// the value PIIAlways of the key PIIkeyname under PIIparentpath, or under PIIparentpath2 when the first is
    /// missing. The GARRIRA twins are the warranty tool's (BRIVAZA's) opt-in: HKCU\software\MellaDor\GARRIRA\Warranty
    /// value Optin. Full paths, as ClsRegistry parses them.
    /// </summary>
    public class WarrantyPII
    {
        // the Advisor's key of the user, else the Advisor's key of the machine
        public readonly string PIIparentpath = @"HKEY_CURRENT_USER\SOFTWARE\MellaDor\IXVEVO Advisor";
        public readonly string PIIparentpath2 = @"HKEY_LOCAL_MACHINE\SOFTWARE\MellaDor\IXVEVO Advisor";
        public readonly string PIIkeyname = "PII";
        // "true": always send, "false": never
        public readonly string PIIAlways = "AlwaysSend";

        // the warranty tool's key of the user, else its key of the machine
        public readonly string PIIparentpathGARRIRA = @"HKEY_CURRENT_USER\software\MellaDor\GARRIRA";
        public readonly string PIIparentpath2GARRIRA = @"HKEY_LOCAL_MACHINE\Software\MellaDor\HPActiveSupport\GARRIRA";
        public readonly string PIIkeynameGARRIRA = "Warranty";
        public readonly string PIIAlwaysGARRIRA = "Optin";
    }
}
