/*
 * Converts between byte arrays and marshaled structures of type T by copying through a temporary
 * unmanaged buffer sized by Marshal.SizeOf.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using System.Runtime.InteropServices;

    public static class Convert
    {
        public static T ByteArrayToStructure<T>(byte[] arr)
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(size);

            try
            {
                // Copies exactly size bytes from the start of arr; Marshal.Copy throws if arr is
                // shorter, and the finally block still frees the buffer.
                Marshal.Copy(arr, 0, ptr, size);

                return (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static byte[] StructureToByteArray<T>(T obj)
        {
            int size = Marshal.SizeOf(typeof(T));

            byte[] arr = new byte[size];

            IntPtr ptr = Marshal.AllocHGlobal(size);

            // Passing false means the buffer's previous contents are not freed before the
            // structure is written into it.
            Marshal.StructureToPtr(obj, ptr, false);

            Marshal.Copy(ptr, arr, 0, size);

            Marshal.FreeHGlobal(ptr);

            return arr;
        }
    }
}
