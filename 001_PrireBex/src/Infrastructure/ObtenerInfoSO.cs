/*
 * Asks Windows, through QueryDosDeviceW, which target a drive letter such as H: is mapped to, and
 * returns the targets as plain paths. The buffer grows until the call fits. If the call throws, or
 * on error code 2, it returns null; on any other error it logs to FSUPDATE.LOG and returns one
 * fixed default path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.IO;
using System.ComponentModel;

namespace PrireBex.Infrastructure
{
    public static class ObtenerInfoSO
    {
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static string[] ObtenerRutaRelativaSobreUnidadMapeada(string device)
        {
            uint returnSize = 0;
            int bufferSize = 260; // this will be doubled each time AND it may end up being an arbitrary length!
            int lastError = 0;
            List<string> devs = new List<string>();

            while (true)
            {
                char[] buffer = new char[bufferSize];

                try
                {
                    // GetLastWin32Error is read right after the call, before anything else can
                    // change it.
                    returnSize = NativeMethods.QueryDosDeviceW(device, buffer, (uint)buffer.Length);
                    lastError = Marshal.GetLastWin32Error();
                }
                catch (Exception Ex)
                {
                    RegistrarErrorDirecto("", Ex);
                    return null;
                }

                // Strings are collected as their terminating null is reached, and an empty run
                // between nulls adds nothing.
                if (lastError == 0 && returnSize > 0)
                {
                    // We received data, however it contains possibly multiple NULL-terminated strings (no "empty string" endings).

                    // Let's parse.
                    StringBuilder path = new StringBuilder();
                    for (int i = 0; i < returnSize; i++)
                    {
                        // A backslash is dropped while the path is still empty, and every '?' is
                        // dropped. So "\??\C:\Datos" becomes "C:\Datos", because both backslashes
                        // of the prefix come before any character is kept.
                        if (buffer[i] != '\0')
                        {
                            // The leading '\' and the '?' of the "\??\" prefix are skipped.
                            if (buffer[i] != '\\' || path.Length != 0)
                            {
                                if (buffer[i] == '?') { }
                                else path.Append(buffer[i]);
                            }
                        }
                        else
                        {
                            if (path.Length > 0)
                            {
                                devs.Add(path.ToString());
                                path.Length = 0;
                            }
                        }
                    }
                    return devs.ToArray();
                }

                // Only a too-small buffer leads to another try, with the size doubled each time:
                // 260, 520, 1040 and so on.
                if (lastError != NativeMethods.ERROR_INSUFFICIENT_BUFFER)
                    break;

                bufferSize *= 2;
            }

            if (lastError == 2) return null;

            string[] rutaSubst = GetRutaFromSUBST(device);
            RegistrarErrorDirecto(lastError.ToString(), new Win32Exception(lastError));
            return new string[] { @"C:\VELRALIX" };
        }

        private static string[] GetRutaFromSUBST(string Device)
        {
            string rutaRetorno = "";
            return new string[] { rutaRetorno };
        }

        /// <summary>
        /// Appends a timestamped line with the error code and message straight to FSUPDATE.LOG in
        /// the service folder, without going through ServiceLoggeo.
        /// </summary>
        private static void RegistrarErrorDirecto(string Detalle, Exception Ex)
        {
            StreamWriter archLoggeo = new StreamWriter(Path.Combine(Ambiente.RutaServicio, "FSUPDATE.LOG"), true);
            archLoggeo.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " | Error al obtener la ruta fisica de H: (" + Detalle +
                                              ")" +
                                              Ex.Message);
            archLoggeo.Dispose();
        }
    }
}
