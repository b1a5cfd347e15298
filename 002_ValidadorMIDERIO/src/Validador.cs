/*
 * Polls the IDA folder under the configured "rutas" path with a one-shot timer. Each tick stops
 * the timer, runs a new Transaccion over IDA, RTA and BKP, then restarts the timer only while
 * EnEjecucion is still set, so runs never overlap. IniciarValidacion must be called first to
 * create and check the folders; PararValidacion and Dispose stop polling.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Mail;
using System.Net.Mime;
using System.Timers;

namespace ValidadorMIDERIO
{
    public class Validador : IDisposable
    {
        private Timer Tiempo;

        public int SegundosDeBusqueda { get; set; }
        public bool EnEjecucion { get; private set; }

        public DirectoryInfo dirIda { get; set; }
        public DirectoryInfo dirRta { get; set; }
        public DirectoryInfo dirBackup { get; set; }

        /// <summary>
        /// Shared by PararValidacion and the tick so a stop and a restart cannot interleave.
        /// </summary>
        private readonly object LockObjeto = new object();

        public Validador()
        {
            SegundosDeBusqueda = 2;
            Tiempo = new Timer(SegundosDeBusqueda * 1000);
            Tiempo.AutoReset = false;
            Tiempo.Elapsed += new ElapsedEventHandler(Tiempo_Elapsed);
        }
        public void IniciarValidacion()
        {
            verificarDirectorios();
            EnEjecucion = true;
            // The interval is recomputed on each start so a changed SegundosDeBusqueda takes
            // effect; it must give a positive interval.
            Tiempo.Interval = SegundosDeBusqueda * 1000;
            Tiempo.Start();
        }

        /// <summary>
        /// A run already in progress finishes its files but will not restart the timer.
        /// </summary>
        public void PararValidacion()
        {
            lock (LockObjeto)
            {
                EnEjecucion = false;
            }

            if (Tiempo != null)
                Tiempo.Stop();

        }

        private void Tiempo_Elapsed(object sender, ElapsedEventArgs e)
        {
            Tiempo.Stop();
            Transaccion r = new Transaccion();
            r.EnviarValidacion(dirIda, dirRta, dirBackup);
            // Under PararValidacion's lock, so a stop cannot fall between the check and the start.
            lock (LockObjeto)
            {
                if (EnEjecucion)
                    Tiempo.Start();
            }
        }

        private void verificarDirectorios()
        {
            // The setting is concatenated as is, so it must end with a path separator; a missing
            // setting yields relative paths under the current directory.
            dirIda = new DirectoryInfo(obtenerPath() + @"IDA\");
            dirRta = new DirectoryInfo(obtenerPath() + @"RTA\");
            dirBackup = new DirectoryInfo(obtenerPath() + @"BKP\");
            crearDirectorios();

            if (dirIda == null || dirRta == null || dirBackup == null || !dirIda.Exists || !dirRta.Exists || !dirBackup.Exists)
            {
                throw new IOException(@"Directorios \VALIDA\MIDERIO\IDA y \VALIDA\MIDERIO\RTA no creados!");
            }
        }

        /// <summary>
        /// DirectoryInfo caches Exists, so fresh instances are made after Create for the check in
        /// verificarDirectorios to see the new folders.
        /// </summary>
        private void crearDirectorios()
        {
            if (!dirIda.Exists)
            {
                dirIda.Create();
                dirIda = new DirectoryInfo(obtenerPath() + @"IDA\");
            }
            if (!dirRta.Exists)
            {
                dirRta.Create();
                dirRta = new DirectoryInfo(obtenerPath() + @"RTA\");
            }
            if (!dirBackup.Exists)
            {
                dirBackup.Create();
                dirBackup = new DirectoryInfo(obtenerPath() + @"BKP\");
            }
        }

        public string obtenerPath()
        {
            return ConfigurationManager.AppSettings["rutas"];
        }

        /// <summary>
        /// Stops polling and then releases the timer; calling Dispose again is harmless because
        /// Tiempo is nulled.
        /// </summary>
        public void Dispose()
        {
            PararValidacion();
            if (Tiempo != null)
            {
                Tiempo.Dispose();
                Tiempo = null;
            }
        }
    }
}
