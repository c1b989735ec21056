namespace AdvisorUpgrade
{
    class Constants
    {
        /// <summary>Program shortcut of the IXVEVO Advisor.</summary>
        public const string advisorShortcutNew = @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\MellaDor\IXVEVO Advisor.lnk";

        /// <summary>Program shortcut of the earlier MellaDor Advisor.</summary>
        public const string advisorShortcutOld = @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\MellaDor\Advisor.lnk";
    }
}
