/*
 * Finds a process's parent by asking NtQueryInformationProcess for the basic information block,
 * then opening the process whose id that block names. Returns null when any step fails.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace WreckMPLauncher {
    internal partial class ProcessParent {
        public static Process? GetParentProcess(Process process) {
            PROCESS_BASIC_INFORMATION pbi = new PROCESS_BASIC_INFORMATION();
            int returnLength;
            int status;
            try {
                // Information class 0 asks for the basic information block.
                status = NtQueryInformationProcess(process.Handle, 0, ref pbi, Marshal.SizeOf(pbi), out returnLength);
                // A non-zero status becomes a Win32Exception, which the filter below catches.
                if (status != 0) throw new Win32Exception(status);
                // GetProcessById throws ArgumentException when no process has that id, for example
                // after the parent has exited; that case also yields null.
                return Process.GetProcessById((int)pbi.InheritedFromUniqueProcessId);
            }
            catch (Exception ex) when (ex is Win32Exception || ex is ArgumentException) {
            }
            return null;
        }

        /// <summary>
        /// Sequential, pointer-sized fields, so the size passed to the call follows the process's
        /// pointer width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_BASIC_INFORMATION {
            public IntPtr Reserved1;
            public IntPtr PebBaseAddress;
            public IntPtr Reserved2_0;
            public IntPtr Reserved2_1;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }
    }
}
