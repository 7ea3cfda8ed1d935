namespace Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi
{
    /// <summary>
    /// Win32 error codes the SetupDi device and driver calls end with.
    /// </summary>
    public static class DevicePropertyNameKeys
    {
        public const int ERROR_INSUFFICIENT_BUFFER = 122;
        public const int ERROR_NOT_FOUND = 1168;
        public const int ERROR_NO_MORE_ITEMS = 259;
    }
}
