/*
 * Declares the Win32 QueryDosDeviceW import, which maps an MS-DOS device name to its target path,
 * with buffer constants.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace PrireBex.Infrastructure
{
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public static class NativeMethods
    {
        public const int MAX_PATH = 261;
        public const uint ERROR_INSUFFICIENT_BUFFER = 122u;
#pragma warning disable 0618
        /// <summary>
        /// Returns the characters written into lpTargetPath, at most ucchMax; zero signals failure,
        /// readable through Marshal.GetLastWin32Error because SetLastError is set.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "QueryDosDeviceW", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern uint QueryDosDeviceW(string lpDeviceName, 
			[OutAttribute()] char[] lpTargetPath, uint ucchMax);
#pragma warning restore 0618
    }
}
