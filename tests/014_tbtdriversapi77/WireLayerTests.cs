/*
 * Checks the binary layout that driver API data objects write and read, and checks the Windows
 * control codes used for driver calls. The nested Part and Whole types give their version to the
 * base constructor. The base writes that version as four little-endian bytes and then calls
 * _Serialize. _Deserialize must read the fields back in the same order. The first test builds one
 * object of each kind, compares the bytes byte by byte and reads them back. It then checks that
 * truncated input, a wrong version and a full fixed-size buffer each give false.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using tbt_drivers_api;
using TbtDeviceAdapter;
using Xunit;

namespace ThunderboltUwdProxy.Tests
{
    public class WireLayerTests
    {
        /// <summary>
        /// Nested object with version 2. On the wire it is a four-byte version, then the string
        /// (count and UTF-16 text), then a four-byte uint.
        /// </summary>
        private class Part : IDriverApiData
        {
            public string m_name;
            public uint m_value;

            public Part() : base(2) { }

            /// <summary>
            /// The non-short-circuit &amp; runs every write even after one fails, and the result is
            /// false if any of them failed.
            /// </summary>
            public override bool _Serialize(DriverApiOutputStream s) => s.Write(m_name) & s.Write(m_value);
            public override bool _Deserialize(DriverApiInputStream s) => s.Read(ref m_name) & s.Read(ref m_value);
        }

        private class Whole : IDriverApiData
        {
            public byte[] m_route;
            public uint[] m_registers;
            public string m_label;
            public bool m_flag;
            public ushort m_id;
            public Part m_part = new Part();

            public Whole() : base(7) { }

            /// <summary>
            /// The order of these calls is the byte order on the wire. _Deserialize must keep
            /// exactly the same order or every later field is read from the wrong offset.
            /// </summary>
            public override bool _Serialize(DriverApiOutputStream s) =>
                s.WriteField(m_route) & s.WriteField(m_registers) & s.Write(m_label) & s.Write(m_flag) & s.Write(m_id) & m_part.Serialize(s);

            public override bool _Deserialize(DriverApiInputStream s) =>
                s.ReadByteVector(ref m_route) & s.ReadUintVector(ref m_registers) & s.Read(ref m_label) & s.Read(ref m_flag) & s.Read(ref m_id) & m_part.Deserialize(s);
        }

        [Fact]
        public void DataWithStringsVectorsAndNestedObject_SerializesToTheLayoutAndReadsBack()
        {
            Whole data = new Whole
            {
                m_route = new byte[] { 0, 1 },
                m_registers = new uint[] { 0x11223344 },
                m_label = "Ab",
                m_flag = true,
                m_id = 0x1234,
                m_part = new Part { m_name = "x", m_value = 5 },
            };
            MemoryStream stream = new MemoryStream();
            Assert.True(data.Serialize(new DriverApiOutputStream(stream)));

            // Counts are eight-byte little-endian values. The string count is in UTF-16 units, so
            // "Ab" gives 2 followed by four text bytes. The whole layout is 4+10+12+12+1+2+4+10+4
            // = 59 bytes.
            byte[] expected =
            {
                7, 0, 0, 0,                                       // data version
                2, 0, 0, 0, 0, 0, 0, 0, 0, 1,                     // byte vector: count, elements
                1, 0, 0, 0, 0, 0, 0, 0, 0x44, 0x33, 0x22, 0x11,   // uint vector
                2, 0, 0, 0, 0, 0, 0, 0, (byte)'A', 0, (byte)'b', 0, // string: UTF-16 units, text
                1,                                                // bool
                0x34, 0x12,                                       // ushort
                2, 0, 0, 0,                                       // nested object: its version
                1, 0, 0, 0, 0, 0, 0, 0, (byte)'x', 0,
                5, 0, 0, 0,
            };
            Assert.Equal(expected, stream.ToArray());

            Whole read = new Whole();
            Assert.True(read.Deserialize(new DriverApiInputStream(new MemoryStream(expected))));
            Assert.Equal(data.m_route, read.m_route);
            Assert.Equal(data.m_registers, read.m_registers);
            Assert.Equal("Ab", read.m_label);
            Assert.True(read.m_flag);
            Assert.Equal(0x1234, read.m_id);
            Assert.Equal("x", read.m_part.m_name);
            Assert.Equal(5u, read.m_part.m_value);

            // the data ends early, or is of another version
            Assert.False(new Whole().Deserialize(new DriverApiInputStream(new MemoryStream(expected, 0, expected.Length - 1))));
            // A copy keeps the original array intact for the reads above; only the first version
            // byte changes, from 7 to 6.
            byte[] otherVersion = (byte[])expected.Clone();
            otherVersion[0] = 6;
            Assert.False(new Whole().Deserialize(new DriverApiInputStream(new MemoryStream(otherVersion))));

            // a fixed buffer too small: false, no exception
            Assert.False(data.Serialize(new DriverApiOutputStream(new MemoryStream(new byte[20]))));
        }

        [Fact]
        public void ControlCodes_FollowTheWindowsLayout_AndAllDriverCallsDiffer()
        {
            // CTL_CODE(0x2D, 0x500, METHOD_BUFFERED, FILE_ANY_ACCESS): IOCTL_STORAGE_QUERY_PROPERTY
            Assert.Equal(0x002D1400u, new IoctlCode(0x2D, 0x500, IoctlMethod.METHOD_BUFFERED, 0).Value);
            // CTL_CODE(7, 0x15, METHOD_BUFFERED, FILE_READ_ACCESS | FILE_WRITE_ACCESS): IOCTL_DISK_SET_DRIVE_LAYOUT_EX
            Assert.Equal(0x0007C054u, new IoctlCode(7, 0x15, IoctlMethod.METHOD_BUFFERED, 3).Value);

            // Reflection collects every public static field of ApplicationIoctlDefs. The cast
            // expects each one to be an IoctlCode.
            uint[] codes = typeof(ApplicationIoctlDefs).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(field => ((IoctlCode)field.GetValue(null)).Value).ToArray();
            Assert.True(codes.Length >= 30);
            // Two driver calls sharing a code would collapse in Distinct and make the counts
            // differ.
            Assert.Equal(codes.Length, codes.Distinct().Count());
        }
    }
}
