using System.Runtime.InteropServices;

namespace tbt_drivers_api_7_2
{
    // ReleaseEventsQueue
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReleaseEventsQueueInputData
    {
        public uint queueType;
        public uint uniqueId;
    }

    // RTD3 power resource control: take the resource (the driver gives its unique ID) or return it
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Rtd3CtontrolInputData
    {
        public enum Rtd3ControlType
        {
            GetPowerResource = 0,
            ReturnPowerResource = 1,
        }

        public uint type;
        public ulong takePowerUniqueId;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Rtd3CtontrolOutputData
    {
        public ulong uniqueId;
    }
}
