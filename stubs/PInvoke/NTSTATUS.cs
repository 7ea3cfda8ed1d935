// Stand-in for the NTSTATUS type of the PInvoke.NTStatus package (not served here): only the
// members the code calls. An NTSTATUS is the 32-bit status code the Windows kernel calls return.
using System;
using System.Runtime.InteropServices;

namespace PInvoke
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NTSTATUS : IEquatable<NTSTATUS>
    {
        public NTSTATUS(int value) => Value = value;

        public int Value;

        public enum Code : uint
        {
            STATUS_SUCCESS = 0x00000000,
        }

        public static implicit operator NTSTATUS(Code code) => new NTSTATUS(unchecked((int)code));

        public static implicit operator NTSTATUS(uint value) => new NTSTATUS(unchecked((int)value));

        public static explicit operator int(NTSTATUS status) => status.Value;

        public static explicit operator uint(NTSTATUS status) => unchecked((uint)status.Value);

        public static bool operator ==(NTSTATUS left, NTSTATUS right) => left.Value == right.Value;

        public static bool operator !=(NTSTATUS left, NTSTATUS right) => left.Value != right.Value;

        public bool Equals(NTSTATUS other) => Value == other.Value;

        public override bool Equals(object obj) => obj is NTSTATUS other && Equals(other);

        public override int GetHashCode() => Value;

        public override string ToString() => $"0x{Value:X8}";
    }
}
