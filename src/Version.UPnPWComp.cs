/// <summary>
/// MainVersion and FullVersion repeat the four parts above, so change all six together.
/// </summary>
internal static class ToolVersion {
    public const string Major = "3";
    public const string Minor = "2";
    public const string Build = "1";
    public const string Revision = "1";
    public const string MainVersion = "3.2";
    public const string FullVersion = "3.2.1.1";
}
