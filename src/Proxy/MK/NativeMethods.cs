using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace WeldeRia.MK.Ocr.Proxy.MK
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Returns the enabled processor extended-state feature mask as a 64-bit value.
        /// </summary>
        [DllImport(
             "kernel32.dll",
             SetLastError = false,
             CallingConvention = CallingConvention.Winapi,
             EntryPoint = "GetEnabledXStateFeatures")]
        public static extern long GetEnabledXStateFeatures();
    }
}
