/*
 * Finds, stops and starts Windows services by name, matching ServiceName case-insensitively by
 * lowercasing both sides. Stop and start block the calling thread, polling status every 250 ms
 * until it settles, and log progress and errors through ServiceLocator.ServicioLoggeo instead of
 * throwing. Starting is skipped when a WMI query reports the start mode as Disabled; a failed
 * query counts as enabled.
 */
using System;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Threading;

namespace PrireBex.Services
{
    public static class ManejoServicios
    {
        /// <summary>
        /// Returns whether any installed service's name matches; a null name throws from ToLower,
        /// since this method has no try block.
        /// </summary>
        public static bool ExisteServicio(string Nombre)
        {
            Nombre = Nombre.ToLower();

            ServiceController Servicio = ServiceController.GetServices().FirstOrDefault(x => x.ServiceName.ToLower() == Nombre);

            return (Servicio != null);
        }

        public static void DetenerServicio(string Nombre)
        {
            try
            {
                Nombre = Nombre.ToLower();

                ServiceController Servicio = ServiceController.GetServices().FirstOrDefault(x => x.ServiceName.ToLower() == Nombre);

                if (Servicio != null && Servicio.Status != ServiceControllerStatus.Stopped)
                {
                    ServiceLocator.ServicioLoggeo.LoggearInformacion("Deteniendo Servicio: " + Nombre + "...");

                    // A stop already in progress is not requested again, only waited on.
                    if (Servicio.Status != ServiceControllerStatus.StopPending)
                        Servicio.Stop();

                    Servicio.Refresh();

                    // Has no time limit, so the caller stays blocked until the service reports
                    // Stopped.
                    while (Servicio.Status != ServiceControllerStatus.Stopped)
                    {
                        Servicio.Refresh();
                        Thread.Sleep(250);
                    }
                }
            }
            catch (Exception Ex)
            {
                // Failures are logged, not rethrown, so the caller gets no signal that the stop
                // did not happen.
                ServiceLocator.ServicioLoggeo.LoggearError("Error al detener el Servicio: " + Nombre, Ex);
            }
        }

        public static void IniciarServicio(string Nombre)
        {
            try
            {
                Nombre = Nombre.ToLower();

                ServiceController Servicio = ServiceController.GetServices().FirstOrDefault(x => x.ServiceName.ToLower() == Nombre);

                if (Servicio != null && Servicio.Status != ServiceControllerStatus.Running)
                {
                    // A Disabled service is skipped silently, without a log entry.
                    if (!EstaHabilitadoServicio(Nombre))
                        return;

                    ServiceLocator.ServicioLoggeo.LoggearInformacion("Iniciando Servicio: " + Nombre + "...");

                    if (Servicio.Status != ServiceControllerStatus.StartPending)
                        Servicio.Start();

                    Servicio.Refresh();

                    // Blocks with no time limit until the service reports Running, checking every
                    // 250 ms, or Stopped when its start failed.
                    while (Servicio.Status != ServiceControllerStatus.Running && Servicio.Status != ServiceControllerStatus.Stopped)
                    {
                        Servicio.Refresh();
                        Thread.Sleep(250);
                    }
                }
            }
            catch (Exception Ex)
            {
                ServiceLocator.ServicioLoggeo.LoggearError("Error al iniciar el Servicio: " + Nombre, Ex);
            }
        }

        /// <summary>
        /// Queries WMI Win32_Service for the name and returns false only when a matching row's
        /// StartMode is Disabled; no match or any exception leaves the default true.
        /// </summary>
        private static bool EstaHabilitadoServicio(string Nombre)
        {
            bool Estado = true;

            try
            {
                var Permisos = new System.Security.PermissionSet(System.Security.Permissions.PermissionState.Unrestricted);
                // Demand throws SecurityException unless the caller has full trust; the empty
                // catch below then turns that into true.
                Permisos.Demand();

                // Backslashes are escaped before quotes so the backslash added in front of a quote
                // is not doubled again; a'b becomes a\'b inside the WQL literal.
                string NombreEscapado = Nombre.Replace("\\", "\\\\").Replace("'", "\\'");
                string Consulta = "SELECT * FROM Win32_Service WHERE Name='" + NombreEscapado + "'";
                using (ManagementObjectSearcher ObjetoControlador = new ManagementObjectSearcher(Consulta))
                using (ManagementObjectCollection ObjetosServicios = ObjetoControlador.Get())
                {
                    foreach (ManagementObject ObjetoServicio in ObjetosServicios)
                    {
                        if (ObjetoServicio["StartMode"].ToString() == "Disabled")
                        {
                            Estado = false;
                        }
                    }
                }
            }
            catch (Exception)
            { }


            return Estado;
        }
    }
}
