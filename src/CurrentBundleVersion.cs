using System.IO;

/// <summary>
/// The version shown in the menu, and when this build was made.
/// </summary>
public static class CurrentBundleVersion
{
    public const string version = "1.0";

    public static readonly string compileTime = File.GetLastWriteTime(typeof(CurrentBundleVersion).Assembly.Location).ToString("yyyy-MM-dd HH:mm");
}
