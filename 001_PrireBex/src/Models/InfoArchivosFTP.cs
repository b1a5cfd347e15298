using DHAGeneral.Archivos;
using System;
using System.Collections.Generic;
using System.IO;
using PrireBex.Infrastructure;

namespace PrireBex.Models
{
    /// <summary>
    /// Saved whole by Serializador; every property becomes part of the persisted file format.
    /// </summary>
    [Serializable]
    public class InfoArchivosFTP : IDisposable
    {
        public String RutaArchivoSerializable { get; set; }


        /// <summary>
        /// Fecha de Actualización del ListadoArchivos.dat
        /// </summary>
        public String UltimaActualizacion { get; set; }


        /// <summary>
        /// Guarda la fecha del último  archivo de información de archivos del FTP revisado.
        /// </summary>
        public ArchivoInfo UltimoArchivoTXT { get; set; }

        /// <summary>
        /// Lista ordenada de las rutas de los archivos en el FTP.
        /// </summary>
        public SortedList<String, ArchivoInfo> ListaArchivosFTP { get; set; }


        public InfoArchivosFTP()
        {

        }

        /// <summary>
        /// Carga los datos del archivo de configuración.
        /// Sino lo encuentra, inicializa los datos.
        /// </summary>
        public void CargarInfo()
        {
            // The path is always rebuilt from Ambiente.RutaServicio and never taken from the saved
            // file, so moving the service folder still works.
            RutaArchivoSerializable = Path.Combine(Ambiente.RutaServicio, "ListaArchivosFTP.cfg");
            if (File.Exists(RutaArchivoSerializable))
            {
                //Obtiene los datos de la Ruta Indicada y los asigna según los nombres de las propiedades:
                InfoArchivosFTP Temp = null;
                try
                {
                    Temp = (InfoArchivosFTP)Serializador.LeerObjeto(RutaArchivoSerializable);
                }
                catch (Exception)
                {
                    // An unreadable or incompatible file resets everything, which will mark every
                    // listed file for download again.
                    GenerarDatosIniciales();
                    return;
                }

                Type t = this.GetType();
                // Copies by property name so that properties added later keep the values set in
                // this instance when an older saved file lacks them.
                foreach (System.Reflection.PropertyInfo p in Temp.GetType().GetProperties())
                {
                    System.Reflection.PropertyInfo q = t.GetProperty(p.Name);
                    // Skipped so the freshly computed path is not overwritten by the saved one.
                    if (q != null && q.Name != "RutaArchivoSerializable")
                        q.SetValue(this, p.GetValue(Temp, null), null);
                }
            }
            else
            {
                GenerarDatosIniciales();
            }
        }

        private void GenerarDatosIniciales()
        {
            //inicializa las variables a partir del archivo de configuración
            UltimaActualizacion = "";
            // Start value with Fecha equal to DateTime.MinValue, so any real archivos.txt counts
            // as newer.
            UltimoArchivoTXT = new ArchivoInfo("archivos.txt");
            ListaArchivosFTP = new SortedList<String, ArchivoInfo>();
        }

        public void GuardarInfo()
        {
            try
            {
                // Errors are swallowed; a failed save only means the next load uses older data or
                // starts empty.
                Serializador.GuardarObjeto(this, RutaArchivoSerializable);
                ManejoArchivos.CopiarArchivoACarpeta(RutaArchivoSerializable, Ambiente.RutaVELRALIXServicio);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Dispose only persists the data; it frees nothing.
        /// </summary>
        public void Dispose()
        {
            GuardarInfo();
        }


        public void ActualizacionListaArchivos(ArchivosTXT Archivo, Boolean MuestraEnPantalla)
        {
            try
            {
                if (MuestraEnPantalla)
                    ServiceLocator.ServicioLoggeo.LoggearInformacion("Tabla Contenido de archivos.txt");

                Archivo.AbrirArchivo();

                while (Archivo.LeerRegistro())
                {
                    String R = Archivo.Ruta.ToLower();
                    // Hidden entries, scripts and a few fixed executables are never tracked.
                    if (!R.Contains("/.") && !R.Contains(".php") && !R.Contains("/otros.rar") &&
                        !R.Contains("/nuevo-fr.exe") && !R.Contains("/mut-amp.exe"))
                        ActualizarRegistroTabla(Archivo.Ruta, Archivo.Tamano, Archivo.Fecha, MuestraEnPantalla);
                }

                // Set only after the whole listing is read; an exception skips this, so the same
                // listing is processed again next time.
                UltimoArchivoTXT = new ArchivoInfo(Archivo.getNombreArchivo(), 0, Archivo.getFechaArchivo());
            }
            catch (Exception ex)
            {
                ServiceLocator.ServicioLoggeo.LoggearError("Error al Actualizar la lista de Archivos.", ex);
            }
        }

        

        private void ActualizarRegistroTabla(String Ruta, int Tamano, DateTime Fecha, Boolean MuestraEnPantalla)
        {
            String L = Ruta.ToLower();
            ArchivoInfo Arch = null;

            // Substring(9, 2) takes the two characters after "transfer/" or "padrones/", for
            // example "transfer/DI0104.rar" gives key "~di". All daily and urgent files share one
            // key, so only the newest is kept. The tilde prefixes sort these keys after ordinary
            // paths.
            if (L.StartsWith("transfer/di") || L.StartsWith("transfer/du"))
                L = "~" + L.Substring(9, 2);
            else if (L.StartsWith("transfer/se"))
                L = "~~" + L.Substring(9, 2);
            else if (L.StartsWith("padrones/manual") || L.StartsWith("padrones/medicos"))
                L = "~~~" + L.Substring(9, 2);

            // Usa la Ruta de los archivos en minúsculas, para evitar los problemas de nombres con mayúsculas y minúsculas.
            // Sólo existe un archivo para una ruta dada, que además para ver si hay que actualizar o no, se compara las fechas de modificación de los archivos.

            if (ListaArchivosFTP.TryGetValue(L, out Arch))
            {
                // setRutaCompleta runs first and may change the name even if the date then
                // decides; an older date with a later name still triggers download.
                if (Arch.setRutaCompleta(Ruta) || Fecha.CompareTo(Arch.Fecha) > 0)
                {
                    Arch.Fecha = Fecha;
                    Arch.Tamano = Tamano;
                    Arch.Descargar = true;
                    Arch.Actualizar = true;
                }
            }
            else // Añade la Ruta leída
            {
                Arch = new ArchivoInfo(Ruta, Tamano, Fecha);
                Arch.Descargar = true;
                Arch.Actualizar = true;
                // Keys are lower-case, so paths that differ only in case share one entry.
                ListaArchivosFTP.Add(L, Arch);
            }
            if (MuestraEnPantalla)
                ServiceLocator.ServicioLoggeo.LoggearInformacion("(" + L + ")" + Arch.ToString());
        }
    }
}
