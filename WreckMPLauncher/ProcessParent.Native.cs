/*
 * Declares the ntdll call that fills a PROCESS_BASIC_INFORMATION for a process handle.
 */
using System;
using System.Runtime.InteropServices;

namespace WreckMPLauncher {
    internal partial class ProcessParent {
        /// <summary>
        /// Returns an NTSTATUS, where zero means success.
        /// </summary>
        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength);
    }
}
