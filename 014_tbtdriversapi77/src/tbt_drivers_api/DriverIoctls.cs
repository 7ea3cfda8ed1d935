using System;
using System.Runtime.InteropServices;
using TbtDeviceAdapter;

namespace tbt_drivers_api
{
    // Driver calls whose input and output are fixed-size structures; each returns 0 (ERROR_SUCCESS) or the
    // Win32 error of the failed call.

    /// <summary>A call that only reads a fixed-size structure.</summary>
    public class ReadIoctl<T>
    {
        private readonly IDeviceAdapter m_adapter;
        private readonly IoctlCode m_ioctlCode;

        public ReadIoctl(IDeviceAdapter deviceAdapter, IoctlCode ioctlCode)
        {
            m_adapter = deviceAdapter;
            m_ioctlCode = ioctlCode;
        }

        public uint Read(ref T output)
        {
            int outSize = Marshal.SizeOf<T>();
            IntPtr outBuffer = Marshal.AllocHGlobal(outSize);
            try
            {
                if (!m_adapter.IoControl(m_ioctlCode, IntPtr.Zero, 0, outBuffer, (uint)outSize))
                {
                    return m_adapter.GetLastError();
                }
                output = Marshal.PtrToStructure<T>(outBuffer);
                return 0;
            }
            finally
            {
                Marshal.FreeHGlobal(outBuffer);
            }
        }
    }

    /// <summary>A call that only writes a fixed-size structure.</summary>
    public class WriteIoctl<T>
    {
        private readonly IDeviceAdapter m_adapter;
        private readonly IoctlCode m_ioctlCode;

        public WriteIoctl(IDeviceAdapter deviceAdapter, IoctlCode ioctlCode)
        {
            m_adapter = deviceAdapter;
            m_ioctlCode = ioctlCode;
        }

        public uint Write(T input)
        {
            int inSize = Marshal.SizeOf<T>();
            IntPtr inBuffer = Marshal.AllocHGlobal(inSize);
            try
            {
                Marshal.StructureToPtr(input, inBuffer, false);
                return m_adapter.IoControl(m_ioctlCode, inBuffer, (uint)inSize, IntPtr.Zero, 0) ? 0 : m_adapter.GetLastError();
            }
            finally
            {
                Marshal.FreeHGlobal(inBuffer);
            }
        }
    }

    /// <summary>A call that writes one fixed-size structure and reads another.</summary>
    public class WriteReadIoctl<TIn, TOut>
    {
        private readonly IDeviceAdapter m_adapter;
        private readonly IoctlCode m_ioctlCode;

        public WriteReadIoctl(IDeviceAdapter deviceAdapter, IoctlCode ioctlCode)
        {
            m_adapter = deviceAdapter;
            m_ioctlCode = ioctlCode;
        }

        public uint Run(TIn input, ref TOut output)
        {
            int inSize = Marshal.SizeOf<TIn>();
            int outSize = Marshal.SizeOf<TOut>();
            IntPtr inBuffer = Marshal.AllocHGlobal(inSize);
            IntPtr outBuffer = Marshal.AllocHGlobal(outSize);
            try
            {
                Marshal.StructureToPtr(input, inBuffer, false);
                if (!m_adapter.IoControl(m_ioctlCode, inBuffer, (uint)inSize, outBuffer, (uint)outSize))
                {
                    return m_adapter.GetLastError();
                }
                output = Marshal.PtrToStructure<TOut>(outBuffer);
                return 0;
            }
            finally
            {
                Marshal.FreeHGlobal(inBuffer);
                Marshal.FreeHGlobal(outBuffer);
            }
        }
    }

    /// <summary>A call that sends serialized IDriverApiData and reads nothing back.</summary>
    public class SerializableIoctl : DeserializableSerializableIoctl
    {
        private readonly IDeviceAdapter m_device;
        private readonly IoctlCode m_code;

        public SerializableIoctl(IDeviceAdapter deviceAdapter, IoctlCode ioctlCode, int initialInputBufferSize)
            : base(deviceAdapter, ioctlCode, 0, initialInputBufferSize)
        {
            m_device = deviceAdapter;
            m_code = ioctlCode;
        }

        /// <summary>Serializes the data (growing the input buffer as needed) and sends it.</summary>
        public bool Run(IDriverApiData inputData, int retries = 10)
        {
            if (m_device == null || !SerializeInput(inputData, retries))
            {
                return false;
            }

            bool sent = m_device.IoControl(m_code, m_rawInputBuffer, (uint)m_inputBufferSize, IntPtr.Zero, 0);
            // The finalizer frees the input buffer, so this object must live until the call returns.
            GC.KeepAlive(this);
            return sent;
        }
    }
}
