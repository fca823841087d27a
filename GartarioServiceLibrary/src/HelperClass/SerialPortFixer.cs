using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace GartarioServiceLibrary.HelperClass
{
    /// <summary>
    /// Clears fAbortOnError in the DCB of a COM port before SerialPort opens it, so a line error
    /// does not stop all further reads and writes on the port until ClearCommError is called.
    /// Windows only (kernel32).
    /// </summary>
    internal static class SerialPortFixer
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct Dcb
        {
            public uint DCBlength;
            public uint BaudRate;
            public uint Flags;
            public ushort wReserved;
            public ushort XonLim;
            public ushort XoffLim;
            public byte ByteSize;
            public byte Parity;
            public byte StopBits;
            public byte XonChar;
            public byte XoffChar;
            public byte ErrorChar;
            public byte EofChar;
            public byte EvtChar;
            public ushort wReserved1;
        }

        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        /// <summary>
        /// Bit of fAbortOnError in Dcb.Flags.
        /// </summary>
        private const uint DCB_ABORT_ON_ERROR = 1u << 14;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetCommState(SafeFileHandle hFile, ref Dcb lpDcb);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetCommState(SafeFileHandle hFile, ref Dcb lpDcb);

        /// <summary>
        /// Opens the port exclusively, clears fAbortOnError and closes it again. Throws
        /// Win32Exception if the port cannot be opened or its state cannot be read or written.
        /// </summary>
        public static void Execute(string portName)
        {
            using (SafeFileHandle oHandle = CreateFile(@"\\.\" + portName, GENERIC_READ | GENERIC_WRITE, 0,
                IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero))
            {
                if (oHandle.IsInvalid)
                    throw new Win32Exception();

                Dcb oDcb = new Dcb();
                oDcb.DCBlength = (uint)Marshal.SizeOf(typeof(Dcb));
                if (!GetCommState(oHandle, ref oDcb))
                    throw new Win32Exception();

                oDcb.Flags &= ~DCB_ABORT_ON_ERROR;
                if (!SetCommState(oHandle, ref oDcb))
                    throw new Win32Exception();
            }
        }
    }
}
