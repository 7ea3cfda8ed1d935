using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace tbt_drivers_api
{
    // The byte layout of the driver API data, kept here and nowhere else:
    //   byte, bool          1 byte (bool: 0 or 1)
    //   ushort, uint, ulong 2, 4, 8 bytes, little-endian
    //   string              ulong count of UTF-16 code units, then the text in UTF-16LE (null is written as empty)
    //   byte[] / uint[]     ulong count of elements, then the elements
    //   IDriverApiData      uint data version, then its fields (see IDriverApiData)

    /// <summary>Reads driver API data; every read returns false when the data ends before the value.</summary>
    public class DriverApiInputStream
    {
        private readonly Stream m_stream;

        public DriverApiInputStream(Stream stream)
        {
            m_stream = stream;
        }

        public bool Read(ref byte value)
        {
            byte[] bytes = ReadBytes(1);
            if (bytes == null) return false;
            value = bytes[0];
            return true;
        }

        public bool Read(ref bool value)
        {
            byte[] bytes = ReadBytes(1);
            if (bytes == null) return false;
            value = bytes[0] != 0;
            return true;
        }

        public bool Read(ref ushort value)
        {
            byte[] bytes = ReadBytes(2);
            if (bytes == null) return false;
            value = BinaryPrimitives.ReadUInt16LittleEndian(bytes);
            return true;
        }

        public bool Read(ref uint value)
        {
            byte[] bytes = ReadBytes(4);
            if (bytes == null) return false;
            value = BinaryPrimitives.ReadUInt32LittleEndian(bytes);
            return true;
        }

        public bool Read(ref ulong value)
        {
            byte[] bytes = ReadBytes(8);
            if (bytes == null) return false;
            value = BinaryPrimitives.ReadUInt64LittleEndian(bytes);
            return true;
        }

        public bool Read(ref string value)
        {
            ulong count = 0;
            if (!Read(ref count) || count > (ulong)Remaining / 2) return false;
            value = Encoding.Unicode.GetString(ReadBytes(count * 2));
            return true;
        }

        public bool ReadByteVector(ref byte[] values)
        {
            ulong count = 0;
            if (!Read(ref count)) return false;
            byte[] bytes = ReadBytes(count);
            if (bytes == null) return false;
            values = bytes;
            return true;
        }

        public bool ReadUintVector(ref uint[] values)
        {
            ulong count = 0;
            if (!Read(ref count) || count > (ulong)Remaining / 4) return false;
            uint[] result = new uint[count];
            for (ulong i = 0; i < count; ++i)
            {
                Read(ref result[i]);
            }
            values = result;
            return true;
        }

        private long Remaining
        {
            get { return m_stream.Length - m_stream.Position; }
        }

        private byte[] ReadBytes(ulong count)
        {
            if (count > (ulong)Remaining) return null;
            byte[] bytes = new byte[count];
            m_stream.ReadExactly(bytes, 0, bytes.Length);
            return bytes;
        }
    }

    /// <summary>
    /// Writes driver API data; a write returns false when the stream's fixed buffer has no room for the value
    /// (the caller then retries with a bigger buffer).
    /// </summary>
    public class DriverApiOutputStream
    {
        private readonly Stream m_stream;

        public DriverApiOutputStream(Stream stream)
        {
            m_stream = stream;
        }

        /// <summary>The number of bytes written so far.</summary>
        public long GetLength()
        {
            return m_stream.Position;
        }

        public bool Write(byte value)
        {
            return WriteBytes(new[] { value });
        }

        public bool Write(bool value)
        {
            return Write((byte)(value ? 1 : 0));
        }

        public bool Write(ushort value)
        {
            byte[] bytes = new byte[2];
            BinaryPrimitives.WriteUInt16LittleEndian(bytes, value);
            return WriteBytes(bytes);
        }

        public bool Write(uint value)
        {
            byte[] bytes = new byte[4];
            BinaryPrimitives.WriteUInt32LittleEndian(bytes, value);
            return WriteBytes(bytes);
        }

        public bool Write(ulong value)
        {
            byte[] bytes = new byte[8];
            BinaryPrimitives.WriteUInt64LittleEndian(bytes, value);
            return WriteBytes(bytes);
        }

        public bool Write(string value)
        {
            string text = value ?? string.Empty;
            return Write((ulong)text.Length) && WriteBytes(Encoding.Unicode.GetBytes(text));
        }

        public bool WriteField(byte[] values)
        {
            byte[] bytes = values ?? Array.Empty<byte>();
            return Write((ulong)bytes.Length) && WriteBytes(bytes);
        }

        public bool WriteField(uint[] values)
        {
            uint[] items = values ?? Array.Empty<uint>();
            bool result = Write((ulong)items.Length);
            foreach (uint item in items)
            {
                result = result && Write(item);
            }
            return result;
        }

        private bool WriteBytes(byte[] bytes)
        {
            try
            {
                m_stream.Write(bytes, 0, bytes.Length);
                return true;
            }
            catch (NotSupportedException)
            {
                // A MemoryStream over a fixed array is full
                return false;
            }
        }
    }
}
