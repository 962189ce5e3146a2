using System;
using System.Runtime.InteropServices;

namespace JALVIVIK.VPN.Client
{
    /// <summary>
    /// Kernel objects shared with openvpn.exe's certificate PIN prompt: an inheritable event the
    /// prompt signals when the user cancels, and an inheritable file mapping that holds the PIN so
    /// it is asked for once per session. Their handle values reach openvpn.exe through
    /// environment variables.
    /// </summary>
    public class CspPinHandling
    {
        private const uint PAGE_READWRITE = 0x04;
        private const uint PIN_MAPPING_SIZE = 256;
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        private IntPtr hCancelEvent = IntPtr.Zero;
        private static IntPtr hPinFileMapping = IntPtr.Zero;

        [StructLayout(LayoutKind.Sequential)]
        private struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateEventW(ref SECURITY_ATTRIBUTES lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFileMappingW(IntPtr hFile, ref SECURITY_ATTRIBUTES lpAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

        public IntPtr HCancelEvent => hCancelEvent;

        public static IntPtr HPinFileMapping => hPinFileMapping;

        /// <summary>
        /// Creates this connection's cancel event and, once per process, the PIN mapping. A failed
        /// call leaves the handle at zero, which the caller treats as "no PIN dialog".
        /// </summary>
        public void MapPin()
        {
            var sa = new SECURITY_ATTRIBUTES { nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES)), bInheritHandle = true };

            hCancelEvent = CreateEventW(ref sa, true, false, null);

            if (hPinFileMapping == IntPtr.Zero)
                hPinFileMapping = CreateFileMappingW(INVALID_HANDLE_VALUE, ref sa, PAGE_READWRITE, 0, PIN_MAPPING_SIZE, null);
        }
    }
}
