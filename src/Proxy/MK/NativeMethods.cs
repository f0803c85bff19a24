/*
 * Windows interop helpers: one queries processor state features from the kernel, and one asks a
 * window to close by posting a message to it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace WeldeRia.MK.Ocr.Proxy.MK
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Returns a bitmask of the processor extended-state features that the operating system has
        /// enabled.
        /// </summary>
        [DllImport(
             "kernel32.dll",
             SetLastError = false,
             CallingConvention = CallingConvention.Winapi,
             EntryPoint = "GetEnabledXStateFeatures")]
        public static extern long GetEnabledXStateFeatures();

        /// <summary>
        /// Standard Windows message asking a window to close.
        /// </summary>
        private const uint WM_CLOSE = 0x0010;

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Asks the window to close, as its close button would.
        /// </summary>
        public static void CloseWindow(IntPtr hWnd)
        {
            // PostMessage queues the message and returns without waiting, so the window may still
            // be open when this method returns.
            PostMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
