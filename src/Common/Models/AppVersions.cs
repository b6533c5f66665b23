namespace Common.Models
{
    /// <summary>
    /// The running app's own version, in four parts.
    /// </summary>
    public class AppVersions
    {
        public Version AppVersion { get; set; } = typeof(AppVersions).Assembly.GetName().Version;
    }
}
