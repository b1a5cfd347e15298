using System;
using System.Diagnostics;

namespace DHAGeneral.Archivos
{
    /// <summary>
    /// Unidades creadas con el comando SUBST de Windows.
    /// </summary>
    public static class UnidadesSUBST
    {
        /// <summary>
        /// Carpeta a la que apunta la unidad (según las líneas de "subst", p. ej. "H:\: => C:\VELRALIX"),
        /// o "" si la unidad no está asignada.
        /// </summary>
        public static string GetDriveMapping(char Unidad)
        {
            var info = new ProcessStartInfo("subst")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            string salida;
            using (Process proceso = Process.Start(info))
            {
                salida = proceso.StandardOutput.ReadToEnd();
                proceso.WaitForExit();
            }

            string prefijo = char.ToUpper(Unidad) + @":\: => ";
            foreach (string linea in salida.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (linea.StartsWith(prefijo, StringComparison.OrdinalIgnoreCase))
                    return linea.Substring(prefijo.Length).Trim();
            }
            return "";
        }
    }
}
