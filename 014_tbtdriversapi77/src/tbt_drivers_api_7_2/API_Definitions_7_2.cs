/*
 * Interop structures and enums for exchanging buffers with the driver. Every struct uses
 * sequential layout with Pack = 1, so fields sit back to back with no padding, and their order and
 * sizes fix the byte layout. For example, ConnectDriverToApplicationEventOutput is 8 + 4 = 12
 * bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace tbt_drivers_api_7_2
{
    public enum NodeType
    {
        Unknown = 0,
        HostRouter = 1,
        EndPoint = 2,
        InterDomainConnection = 3, 
    };

    public enum EventQueueType
    {
        DriverEvents = 0,
    }

    public enum DriverToApplicationEventId
    {
        /// <summary>
        /// DriverAboutToRemove is 0 here but 1 in DriverMultiApplicationEventId, where 0 is
        /// InvalidEvent.
        /// </summary>
        DriverAboutToRemove = 0,
    }

    // AcquireEventsQueue
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AcquireEventsQueueInputData
    {
        public uint queueType;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AcquireEventsQueueOutputData
    {
        public uint uniqueId;
    }

    // DriverEvent
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DriverEventInputData
    {
        public uint uniqueId;
    }

    // DriverToApplicationEvent
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ConnectDriverToApplicationEventOutput
    {
        public ulong uniqueId;
        public uint status;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DisconnectDriverToApplicationEventInput
    {
        public ulong uniqueId;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DriverToApplicationEventOutput
    {
        public uint eventId;
        public ulong dataLength;
        /// <summary>
        /// ByValArray embeds exactly 1024 bytes inline, so the struct is 4 + 8 + 1024 = 1036 bytes
        /// whatever dataLength says.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] data;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DriverToApplicationEventInput
    {
        public ulong uniqueId;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GetControDevicelSymbolicLinkOutput
    {
        public ulong length;
        /// <summary>
        /// A fixed 512-byte inline buffer after the 8-byte length, 520 bytes in all.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] name;
    }

    /*
    Inverted call to retrieve events from the driver.
    */
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct InvertedCommunicationEventInputData
    {
        public uint queueType;
        public uint uniqueId;
    };


    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct InvertedCommunicationEventData
    {
        /// <summary>
        /// Two 64-bit fields, 16 bytes in all, in the same order as DriverEventInfo's eventLength
        /// and sequenceNumber.
        /// </summary>
        public UInt64 m_eventLength;
        public UInt64 m_sequenceNumber;
    };
}
