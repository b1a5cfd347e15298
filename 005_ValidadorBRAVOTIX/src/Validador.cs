/*
 * Polls the IDA folder on a one-shot timer. IniciarValidacion resolves and creates the IDA, RTA
 * and BKP folders under the configured root, then starts the timer. Each elapse runs one
 * Transaccion pass and restarts the timer only while running, so passes never overlap. Dispose
 * stops polling and releases the timer.
 */
using System;
using System.IO;
using System.Timers;
using System.Configuration;

namespace ValidadorBRAVOTIX
{
    public class Validador : IDisposable
    {
        private Timer Tiempo;
        private object LockObjeto = new object();

        public int SegundosDeBusqueda { get; set; }
        public Boolean EnEjecucion { get; private set; }
        public DirectoryInfo dirIda { get; set; }
        public DirectoryInfo dirRta { get; set; }
        public DirectoryInfo dirBackup { get; set; }

        public Validador()
        {
            SegundosDeBusqueda = 2;
            // IniciarValidacion sets the interval again, so a SegundosDeBusqueda set before
            // starting takes effect.
            Tiempo = new Timer(SegundosDeBusqueda * 1000);
            // The timer elapses once per start; the handler restarts it after the pass, so a slow
            // pass cannot overlap the next one.
            Tiempo.AutoReset = false;
            Tiempo.Elapsed += Tiempo_Elapsed;
        }

        public void IniciarValidacion()
        {
            verificarDirectorios();
            EnEjecucion = true;
            Tiempo.Interval = (SegundosDeBusqueda * 1000);
            Tiempo.Start();
        }

        public void PararValidacion()
        {
            lock (LockObjeto)
            {
                EnEjecucion = false;
            }
            if (Tiempo != null)
            {
                Tiempo.Stop();
            }
        }

        private void Tiempo_Elapsed(object sender, ElapsedEventArgs e)
        {
            Tiempo.Stop();
            Transaccion transaccion = new Transaccion();
            transaccion.EnviarValidacion(dirIda, dirRta, dirBackup);
            // After PararValidacion the current pass finishes, but no new one starts; the check
            // and the start share PararValidacion's lock, so a stop cannot fall between them.
            lock (LockObjeto)
            {
                if (EnEjecucion) { Tiempo.Start(); }
            }
        }

        private void verificarDirectorios()
        {
            // The setting is concatenated as is, so it must end in a backslash; a missing setting
            // gives null plus "IDA\\", a folder relative to the working directory.
            dirIda = new DirectoryInfo(obtenerPath() + "IDA\\");
            dirRta = new DirectoryInfo(obtenerPath() + "RTA\\");
            dirBackup = new DirectoryInfo(obtenerPath() + "BKP\\");
            crearDirectorios();
            // Throws before EnEjecucion is set, so a failed setup never starts the timer.
            if (null == dirIda || null == dirRta || null == dirBackup || !dirIda.Exists || !dirRta.Exists || !dirBackup.Exists)
            {
                throw new IOException("Directorios \\VALIDA\\BRAVOTIX\\IDA y \\VALIDA\\BRAVOTIX\\RTA no creados!");
            }
        }

        private void crearDirectorios()
        {
            if (!dirIda.Exists)
            {
                dirIda.Create();
                // A fresh instance makes the Exists check in verificarDirectorios see the folder
                // as it is now, not as it was before Create.
                dirIda = new DirectoryInfo(obtenerPath() + "IDA\\");
            }
            if (!dirRta.Exists)
            {
                dirRta.Create();
                dirRta = new DirectoryInfo(obtenerPath() + "RTA\\");
            }
            if (!dirBackup.Exists)
            {
                dirBackup.Create();
                dirBackup = new DirectoryInfo(obtenerPath() + "BKP\\");
            }
        }

        public  string obtenerPath()
        {
            return ConfigurationManager.AppSettings["rutas"];
        }
        /// <summary>
        /// IDisposable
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
