namespace Installer.Core
{
    /// <summary>
    /// Short texts the code joins, splits and logs with.
    /// </summary>
    public static class ConstNames
    {
        public const string NULL = "NULL";
        public const string Dot = ".";
        public const char BackSlash = '\\';
    }
}
