using System;
using System.Collections.Generic;

namespace TbtDeviceAdapter
{
    /// <summary>
    /// An opened driver device on which control codes are sent (DeviceIoControl on Windows).
    /// </summary>
    public interface IDeviceAdapter
    {
        /// <summary>Sends a control code with an input and an output buffer; false on failure (see GetLastError).</summary>
        bool IoControl(IoctlCode ioctlCode, IntPtr inBuffer, uint inBufferLength, IntPtr outBuffer, uint outBufferLength);

        /// <summary>The Win32 error code of the last failed IoControl.</summary>
        uint GetLastError();
    }

    /// <summary>
    /// Gives one adapter per driver device (host controller) found.
    /// </summary>
    public interface IDeviceAdaptersFactory
    {
        List<IDeviceAdapter> GetDeviceAdapters();
    }
}
