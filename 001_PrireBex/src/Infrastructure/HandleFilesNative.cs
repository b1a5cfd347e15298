using System;
using System.Runtime.InteropServices;

namespace PrireBex.Infrastructure
{
    /// <summary>
    /// Declaración de la DLL nativa que enumera los archivos abiertos por los procesos del equipo
    /// (Windows). Llama a CallBackProc una vez por cada archivo abierto bajo lpPath.
    /// </summary>
    public static class HandleFilesNative
    {
        public enum OF_TYPE : int
        {
            FILES_ONLY = 1
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OF_INFO_t
        {
            public int dwPID;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpFile;
            public IntPtr hFile;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void OF_CALLBACK(OF_INFO_t OpenedFileInfo, IntPtr UserContext);

        [DllImport("HandleFiles.dll", EntryPoint = "GetOpenedFiles", CharSet = CharSet.Unicode)]
        public static extern void GetOpenedFiles(string lpPath, OF_TYPE Filter, OF_CALLBACK CallBackProc, UIntPtr pUserContext);
    }
}
