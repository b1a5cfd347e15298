using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using PrireBex.Infrastructure;

namespace PrireBex
{
    /// <summary>
    /// Runs as a console process; exiting Main ends the service.
    /// </summary>
    static class Program
    {
        private static ActualizadorService SAct;

        /// <summary>
        /// Punto de entrada principal para la aplicación.
        /// </summary>
        static void Main()
        {
            try
            {
                // creación del origen de eventos para el registro de Logs
                Ambiente.InicializarEventLog();
                Ambiente.EscribirEnEventLog("Intento de Inicio del Servicio...");
                // Only the main computer runs the updater; workstations exit quietly.
                if (!Ambiente.EsServidor)
                {
                    Ambiente.EscribirEnEventLog("No es el Servidor, saliendo...");
                    return;
                }

                // si existe el centinela de no ejecución, sale
                if (File.Exists(Path.Combine(Ambiente.RutaServicio, "FSUPDATE.NO")))
                {
                    Ambiente.EscribirEnEventLog("Existe el centinela de NO ejecución: " + Path.Combine(Ambiente.RutaServicio, "FSUPDATE.NO") + ", saliendo... (eliminelo si quiere volver a ejecutar este servicio).");
                    // Exit code 1 so a sentinel stop can be told apart from a normal end.
                    Environment.Exit(1);
                }

                // verifica si ya existe un proceso iniciado, si es así sale
                String NombreExe = System.Reflection.Assembly.GetEntryAssembly().ManifestModule.Name;
                // Drops the extension because GetProcessesByName expects the name without ".exe".
                NombreExe = NombreExe.Substring(0, NombreExe.LastIndexOf('.'));
                Process[] ps = Process.GetProcessesByName(NombreExe);
                // The count includes this process, so more than one means another copy is running.
                if (ps.Length > 1)
                {
                    Ambiente.EscribirEnEventLog("Servicio ya activado, saliendo...");
                    Environment.Exit(1);
                }

                // si ocurre algún error no controlado, se registra
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                // cuando se sale del proceso se lanza el evento
                AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;

                // creación de la clase principal
                SAct = new ActualizadorService();
                Ambiente.EscribirEnEventLog("Servicio Inicializado...");
                // Blocks for the life of the service.
                SAct.Ejecutar();
            }
            catch (Exception ex)
            {
                Ambiente.EscribirEnEventLog("Error al iniciar el Servicio, " + ex.Message);
            }
        }

        /// <summary>
        /// Para el Servicio (proceso) cuando se cierra la aplicación (normalmente con el End Task).
        /// </summary>
        /// <param name="sender">Quien haya lanzado el evento</param>
        /// <param name="e">Parámetros del evento</param>
        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            Ambiente.EscribirEnEventLog("Servicio Finalizado.");
            // SAct can still be null if the process exits before construction finishes.
            if (SAct != null) SAct.Parar();
        }


        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception)
            {
                // Written to the Event Log first because the logging service may itself be what
                // failed.
                Ambiente.EscribirErrorEnEventLog("Servicio cancelado con error!\n" + ((Exception)e.ExceptionObject).Message);
                try
                {
                    ServiceLocator.ServicioLoggeo.LoggearError((Exception)e.ExceptionObject);
                }
                catch (Exception)
                {
                    //No se puede registrar el error
                }
            }
        }
    }
}
