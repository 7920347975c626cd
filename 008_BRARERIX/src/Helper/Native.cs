/*
 * Copies a given number of bytes between two unmanaged pointers by calling the C runtime memcpy in
 * msvcrt.dll through P/Invoke, widening the int count to the native long parameter.
 */
using System.Runtime.InteropServices;

namespace BRARERIX.Helper
{
    public static class Native
    {
        public static unsafe void Copy(void* dest, void*src, int bytes)
        {
            NativeMethods.CopyMemory(dest, src, bytes);
        }

        private static class NativeMethods
        {
            [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
            internal static unsafe extern void* CopyMemory(void* dest, void* src, long count);
        }
    }
}
