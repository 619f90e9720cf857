namespace MelnoTor._0.Common
{
    /// <summary>
    /// Application settings that SetAppSetting keeps in the session under "AppSetting".
    /// </summary>
    public class AppSetting
    {
        public string RecordCount { get; set; }
        public string SevenCompany { get; set; }
    }
}
