using System;
using System.Runtime.InteropServices;
using Autorun.Tool.Logging;

namespace Autorun.Tool
{
    /// <summary>
    /// Works out the operating system bitness for the current process; the process handle is taken
    /// once, when the object is created.
    /// </summary>
    class SystemEx
    {
        /// <summary>
        /// Machine type codes as returned by IsWow64Process2; values are compared as ushort after
        /// the native call.
        /// </summary>
        public enum IMAGE_FILE_MACHINE : int
        {
            I386 = 0x014c,  // Intel 386.
            IA64 = 0x0200,  // Intel 64
            AMD64 = 0x8664,  // AMD64 (K8)
            ARM = 0x01c0,  // ARM Little-Endian
            ARM64 = 0xAA64   // ARM64 Little-Endian
        }

        [DllImport("kernel32.dll")]
        static extern bool IsWow64Process([In] IntPtr hProcess, [Out] out bool wow64Process);

        [DllImport("kernel32.dll")]
        static extern bool IsWow64Process2(
            [In] IntPtr process, // SafeHandle
            [Out] out ushort processMachine,
            [Out] out ushort nativeMachine);

        /// <summary>
        /// Pseudo-handle of the current process, shared by both WOW64 queries.
        /// </summary>
        private IntPtr handle = System.Diagnostics.Process.GetCurrentProcess().Handle;

        private bool Is64bitProcess()
        {
            // A pointer is 8 bytes only in a 64-bit process.
            return IntPtr.Size == 8;
        }
        //      Is64BitOperatingSystem()
        // determine whether the OS is 32-bit or 64-bit
        // Source: https://www.codeproject.com/Articles/600/Using-WOW64-Functionality
        // for .Net 4.0
        public bool Is64BitOperatingSystem()
        {
            // A missing IsWow64Process2 entry point throws, which sends control to the catch block
            // and the older IsWow64Process path.
            try
            {
                // 1. if the process is 64-bit, the OS must be 64-bit, or IsWow64Process would throw a PlatformNotSupportedException on 32-bit OS
                if (Is64bitProcess())
                {
                    Log.WriteInfo("It is a 64bit process, so the OS is 64 bit too.");
                    return true;
                }

                // 2. if 32-bit application, it could run either on 32-bit or 64-bit OS
                //    use the function IsWow64Process2 introduce in Win10 or WinServer2016+, so it throws for older version OS
                if (IsWow64Process2(handle, out ushort processMachine, out ushort nativeMachine))
                {
                    Log.WriteInfo($"IsWow64Process2.processMachine: {processMachine:X4} ({PrintInfo(processMachine)})");
                    Log.WriteInfo($"IsWow64Process2.nativeMachine: {nativeMachine:X4}  ({PrintInfo(nativeMachine)})");

                    // Only 64-bit native machines count; I386, ARM and unknown codes fall through
                    // to return false.
                    switch ((IMAGE_FILE_MACHINE) nativeMachine)
                    {
                        case IMAGE_FILE_MACHINE.IA64:
                        case IMAGE_FILE_MACHINE.AMD64:
                        case IMAGE_FILE_MACHINE.ARM64:
                            {
                                return true;
                            }
                    }
                }
            }
            catch
            {
                // Any exception in the try block lands here, not only a missing entry point.
                Log.WriteInfo("OS is older then Win10 or WinServer2016");
                // 3. use IsWow64Process to determine whether the 32-bit app is running on 64-bit, or 32-bit OS
                // will use IsWow64Process only for older OSs, since it deprecated since Win11
                if (IsWow64Process(handle, out bool retVal) && retVal)
                {
                    Log.WriteInfo("IsWow64Process says 32bit process is running on 64bit OS.");
                    return true;
                }
            }
            // Reached when the native machine is 32-bit or when IsWow64Process reports no
            // emulation.
            return false;
        }

        /// <summary>
        /// Turns a machine code into its name for the log; codes not listed give "UNKNOWN".
        /// </summary>
        private static string PrintInfo(ushort value)
        {
            switch ((IMAGE_FILE_MACHINE)value)
            {
                case IMAGE_FILE_MACHINE.I386: return "I386";
                case IMAGE_FILE_MACHINE.IA64: return "IA64";
                case IMAGE_FILE_MACHINE.AMD64: return "AMD64";
                case IMAGE_FILE_MACHINE.ARM: return "ARM";
                case IMAGE_FILE_MACHINE.ARM64: return "ARM64";
                default: return "UNKNOWN";
            }
        }
    }
}
