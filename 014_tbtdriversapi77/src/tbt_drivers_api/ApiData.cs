using System;
using System.IO;
using System.Runtime.InteropServices;
using TbtDeviceAdapter;

namespace tbt_drivers_api
{
    /// <summary>
    /// An Ioctl wrapper for driver api ioctl's; supports input of fixed length
    /// </summary>
    public class DeserializableFixedInputIoctl<T> : DeserializableIoctl
    {
        /// <summary>
        /// Creates a wrapper that performs an ioctl and deserializes the output to an object of the given type
        /// </summary>
        public DeserializableFixedInputIoctl(IDeviceAdapter deviceAdapter, IoctlCode ioctlCode, int initialOutputBufferSize)
            : base(deviceAdapter, ioctlCode, initialOutputBufferSize)
        {
            // Keep the size and pointer around in case the input is fixed size
            m_inputBufferSize = Marshal.SizeOf<T>();
            m_rawInputBuffer = Marshal.AllocHGlobal(m_inputBufferSize);
        }

        /// <summary>
        /// Sends a ioctl to the driver for the given data and returns the serialized data using outputData.
        /// </summary>
        public bool Retrieve(T inputData, ref IDriverApiData outputData, int retries = 10)
        {
            // Write the input data to the alocated unmanaged memory
            Marshal.StructureToPtr<T>(inputData, m_rawInputBuffer, false);
            DriverApiInputStream rawData = Get(retries);
            if (rawData == null)
            {
                return false;
            }

            return outputData.Deserialize(rawData);
        }
    }

    /// <summary>
    /// An Ioctl wrapper for driver api ioctl's
    /// </summary>
    public class DeserializableIoctl
    {
        private const uint ERROR_INSUFFICIENT_BUFFER = 122;

        private IDeviceAdapter m_adapter;
        private IoctlCode m_ioctlCode;
        protected int m_inputBufferSize;
        private int m_outputBufferSize;
        protected IntPtr m_rawInputBuffer = IntPtr.Zero;

        /// <summary>
        /// Creates a wrapper that performs an ioctl and deserializes the output to an object of the given type
        /// </summary>
        public DeserializableIoctl(IDeviceAdapter deviceAdapter, IoctlCode ioctlCode, int initialOutputBufferSize)
        {
            m_adapter = deviceAdapter;
            m_ioctlCode = ioctlCode;
            m_outputBufferSize = initialOutputBufferSize;
        }

        ~DeserializableIoctl()
        {
            if (m_rawInputBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_rawInputBuffer);
                m_rawInputBuffer = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Sends a ioctl to the driver and returns the serialized data using data.
        /// </summary>
        public bool Retrieve(ref IDriverApiData data, int retries = 10)
        {
            DriverApiInputStream rawData = Get(retries);
            if (rawData == null)
            {
                return false;
            }

            return data.Deserialize(rawData);
        }

        protected DriverApiInputStream Get(int retries)
        {
            if (m_adapter == null)
            {
                return null;
            }
            for (int i = 0; i < retries; ++i)
            {
                IntPtr buffer = Marshal.AllocHGlobal(m_outputBufferSize);
                if (m_adapter.IoControl(m_ioctlCode, m_rawInputBuffer, (uint)m_inputBufferSize, buffer, (uint)m_outputBufferSize))
                {
                    byte[] result = new byte[m_outputBufferSize];
                    Marshal.Copy(buffer, result, 0, m_outputBufferSize);
                    Marshal.FreeHGlobal(buffer);
                    return new DriverApiInputStream(new MemoryStream(result));
                }
                else if (m_adapter.GetLastError() != ERROR_INSUFFICIENT_BUFFER)
                {
                    Marshal.FreeHGlobal(buffer);
                    return null;
                }
                else
                {
                    Marshal.FreeHGlobal(buffer);
                    m_outputBufferSize *= 2;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// An Ioctl wrapper for driver api ioctl's; supports input of IDriverApiData
    /// </summary>
    public class DeserializableSerializableIoctl : DeserializableIoctl
    {
        private int m_initialInputBufferSize;

        /// <summary>
        /// Creates a wrapper that performs an ioctl and deserializes the output to an object of the given type
        /// </summary>
        public DeserializableSerializableIoctl(IDeviceAdapter deviceAdapter, IoctlCode ioctlCode, int initialOutputBufferSize, int initialInputBufferSize)
            : base(deviceAdapter, ioctlCode, initialOutputBufferSize)
        {
            if (initialInputBufferSize <= 0)
            {
                initialInputBufferSize = 1;
            }
            m_initialInputBufferSize = initialInputBufferSize;
        }

        /// <summary>
        /// Sends a ioctl to the driver for the given data and returns the serialized data using outputData.
        /// </summary>
        public bool Retrieve(IDriverApiData inputData, ref IDriverApiData outputData, int retries = 10)
        {
            if (!SerializeInput(inputData, 10))
            {
                return false;
            }
            DriverApiInputStream rawData = Get(retries);
            if (rawData == null)
            {
                return false;
            }

            return outputData.Deserialize(rawData);
        }

        protected bool SerializeInput(IDriverApiData inputData, int retries)
        {
            for (int i = 0; i < retries; ++i)
            {
                byte[] buffer = new byte[m_initialInputBufferSize];
                DriverApiOutputStream outputStream = new DriverApiOutputStream(new MemoryStream(buffer));

                if (inputData.Serialize(outputStream))
                {
                    m_inputBufferSize = (int)outputStream.GetLength();
                    if (m_rawInputBuffer != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(m_rawInputBuffer);
                        m_rawInputBuffer = IntPtr.Zero;
                    }
                    m_rawInputBuffer = Marshal.AllocHGlobal(m_inputBufferSize);
                    Marshal.Copy(buffer, 0, m_rawInputBuffer, (int)outputStream.GetLength());
                    return true;
                }
                m_initialInputBufferSize *= 2;
            }
            return false;
        }
    }

    public class TbtIoctlCode : IoctlCode
    {
        public static readonly uint TBT_FILE_DEVICE = 42;
        public static readonly uint TBT_IOCTL_BASE = 0x0816;

        public TbtIoctlCode(uint index, uint access) : base((ushort)TBT_FILE_DEVICE, (ushort)(TBT_IOCTL_BASE+index), IoctlMethod.METHOD_BUFFERED, (ushort)access)
        {
        }
    }

    public class TbtIoctlCodeAny : TbtIoctlCode
    {
        // Keep in sync with IoctlCode class
        private const ushort FILE_ANY_ACCESS = 0;

        public TbtIoctlCodeAny(uint index) : base(index, FILE_ANY_ACCESS)
        {
        }
    }

    public class TbtIoctlCodeWrite : TbtIoctlCode
    {
        // Keep in sync with IoctlCode class
        private const ushort FILE_WRITE_ACCESS = 2;

        public TbtIoctlCodeWrite(uint index) : base(index, FILE_WRITE_ACCESS)
        {
        }
    }

    public class TbtIoctlCodeRead : TbtIoctlCode
    {
        // Keep in sync with IoctlCode class
        private const ushort FILE_READ_ACCESS = 1;

        public TbtIoctlCodeRead(uint index) : base(index, FILE_READ_ACCESS)
        {
        }
    }
}
