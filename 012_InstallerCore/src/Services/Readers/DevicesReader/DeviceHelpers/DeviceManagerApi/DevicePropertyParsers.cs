/*
 * Static readers that turn a raw native property buffer into managed values: a GUID, a string, a
 * multi-string list, a boolean or an unsigned integer. Each one reads straight from the pointer,
 * so the caller owns the buffer and must keep it valid for the whole call. The GUID, string and
 * integer readers ignore the length argument and trust the buffer to be big enough.
 */
using PInvoke;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi
{
    /// <summary>
    /// This class provides methods to parse various node data from a Device.
    /// </summary>
    public class DevicePropertyParsers
    {
        /// <summary>
        /// Parses a Property Value as guid from node.
        /// </summary>
        /// <param name="pBuffer"></param>
        /// <param name="bufferLength"></param>
        /// <returns></returns>
        public static Guid ParseGuid(IntPtr pBuffer, uint bufferLength)
        {
            // Copies the first 16 bytes at pBuffer into a Guid; Guid.Empty is returned only if the
            // unmarshalled result is null.
            var guid = (Guid?)Marshal.PtrToStructure(pBuffer, typeof(Guid));
            return guid ?? Guid.Empty;
        }

        /// <summary>
        /// Parses a Property Value as a string from node.
        /// </summary>
        /// <param name="pBuffer"></param>
        /// <param name="bufferLength"></param>
        /// <returns></returns>
        public static string ParseString(IntPtr pBuffer, uint bufferLength)
        {
            // Reads UTF-16 characters up to the first null terminator, so bufferLength plays no
            // part; an IntPtr.Zero buffer gives null. (Device properties are UTF-16 on every
            // platform, where PtrToStringAuto would read UTF-8 off Windows.)
            string? propertyString = Marshal.PtrToStringUni(pBuffer);
            return propertyString;
        }

        /// <summary>
        /// Parses a Property Value a MultiSz as list of strings from node. 
        /// </summary>
        /// <param name="pBuffer"></param>
        /// <param name="propertyBufferSize"></param>
        /// <returns></returns>
        public static IEnumerable<string> ParseStringList(IntPtr pBuffer, uint propertyBufferSize)
        {
            // Turns the byte size into a character count by assuming two-byte characters, e.g. 20
            // bytes become 10 characters; the multi-string's embedded and trailing nulls are part
            // of that count.
            int stringsTotalLength = (Int32)propertyBufferSize / Marshal.SizeOf(typeof(short));
            string? s = Marshal.PtrToStringUni(pBuffer, stringsTotalLength);
            // Splitting on null and dropping empty entries removes the double terminator, so
            // a\0b\0\0 gives [a, b]; a null read gives an empty read-only list.
            return s?.Split('\0', StringSplitOptions.RemoveEmptyEntries).ToList().AsReadOnly() ?? new ReadOnlyCollection<string>(new List<string>());
        }

        /// <summary>
        /// Parses Property Value a Bool property from node. 
        /// </summary>
        /// <param name="p"></param>
        /// <param name="bufferLength"></param>
        /// <returns></returns>
        internal static bool ParseBoolean(IntPtr p, UInt32 bufferLength)
        {
            // Bool is not native data type so we need to define it extra:
            return bufferLength == 1 && Marshal.ReadByte(p) != 0;
        }

        /// <summary>
        /// Parses a Property value as an unsigned integer from node.
        /// </summary>
        /// <param name="pBuffer"></param>
        /// <param name="bufferLength"></param>
        /// <returns></returns>
        public static uint ParseUInt32(IntPtr pBuffer, uint bufferLength)
        {
            // Reads four bytes at the pointer whatever bufferLength says, and reinterprets the
            // signed value as unsigned.
            return (UInt32)Marshal.ReadInt32(pBuffer);
        }
    }
}
