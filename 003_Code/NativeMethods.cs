using System;
using System.Runtime.InteropServices;

namespace Landetor.SPF.LicenseManager
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Overwrites the memory with zeros (in managed code: kernel32's RtlZeroMemory is not there under Mono).
        /// </summary>
        internal static void ZeroMemory(IntPtr dest, int length)
        {
            // A new array of length zero bytes is copied over the block. length must not exceed
            // the memory at dest.
            Marshal.Copy(new byte[length], 0, dest, length);
        }
    }
}
