/*
 * Keeps the update service's settings in an .ini file named after the executable and stored beside
 * it, as key=value lines in code page 437. The constructor loads that file, or writes defaults
 * when the file is missing or 100 bytes or smaller. Start and end times are held as "HH:mm" text
 * and as DateTimes anchored to the day they were read. The DateTime getters reload the file when
 * the day changes and push the window forward once its end has passed or when it lands on a
 * Sunday. Saving also copies the file to the VELRALIX update folder.
 */
using System;
using System.Linq;
using System.Text;

using System.IO;

using DHAGeneral.Archivos;

namespace PrireBex.Infrastructure
{
    public class Parametros
    {
        public enum TipoInterfase { Ninguna, Basica, Completa }

        #region - Variables Miembro (Privados)

        string rutaConf;
        string nombreConf;
        /// <summary>
        /// Moment of the last load or reset; the schedule getters compare only its Day with the
        /// current one to decide whether to reload.
        /// </summary>
        DateTime FechaParametros;

        DateTime _fechaUltimaActualizacion = DateTime.MinValue;
        DateTime _horaComienzaActualizacion = DateTime.MinValue;
        DateTime _horaFinalizaActualizacion = DateTime.MinValue;

        #endregion
        
        #region - Propiedades

        /// <summary>
        /// Kept as "HH:mm" text. Setting it leaves the DateTime window unchanged until the next
        /// load or reset parses it.
        /// </summary>
        public string ComienzaChequeo { get; set; }
        public string FinalizaChequeo { get; set; }

        /// <summary>
        /// Defaults to 5 * 60 * 1000 = 300,000 ms; ChequeadorTransferencia sleeps this long between
        /// rounds inside the window.
        /// </summary>
        public int MilisegundosEntreChequeos { get; set; }
        public bool RegistrarEjecucion { get; set; }

        private string _ultimaActualizacion { get; set; }
        /// <summary>
        /// The setter keeps only text that FormatoFechaCorrecto parses; anything else, null
        /// included, is ignored and the previous value stays.
        /// </summary>
        public string UltimaActualizacion {
            get {
                return this._ultimaActualizacion;
            }
            set {
                DateTime fecha;
                if (this.FormatoFechaCorrecto(value, out fecha))
                {
                    this._ultimaActualizacion = value;
                    this._fechaUltimaActualizacion = fecha;
                }
            }
        }
        public DateTime FechaUltimaActualizacion
        {
            get
            {
                return this._fechaUltimaActualizacion;
            }
        }

        /// <summary>
        /// Reading this has side effects. On a new day it reloads the file, which re-anchors both
        /// times to today. Otherwise, once the current time reaches the end, both times move a day
        /// ahead. For example, with 08:00–22:00 read this morning, a read at 22:30 returns tomorrow
        /// at 08:00, and the end becomes tomorrow at 22:00, so later reads on the same day do not
        /// move the window again.
        /// </summary>
        public DateTime HoraComienzaActualizacion
        {
            get 
            {
                DateTime Ahora = Ambiente.FechaActual;
                if (Ahora.Day != FechaParametros.Day)
                {
                    this.LeerParametrosArchivo();
                }
                else if (Ambiente.FechaActual.CompareTo(_horaFinalizaActualizacion) >= 0)
                {
                    //Esto es para cuando la hora de actualización es muy tarde 23:51 p.ej. que al día siguiente pasa a ser la que corresponde
                    _horaComienzaActualizacion = _horaComienzaActualizacion.AddDays(1);
                    _horaFinalizaActualizacion = _horaFinalizaActualizacion.AddDays(1);
                }

                // A start that falls on a Sunday moves once, together with the end, to Monday.
                if (_horaComienzaActualizacion.DayOfWeek == DayOfWeek.Sunday)
                {
                    //Domingo no se actualiza.
                    _horaComienzaActualizacion = _horaComienzaActualizacion.AddDays(1);
                    _horaFinalizaActualizacion = _horaFinalizaActualizacion.AddDays(1);
                }
                return _horaComienzaActualizacion;
            }   
        }
        /// <summary>
        /// Reloads on a new day like the start getter but never moves the window; only
        /// HoraComienzaActualizacion advances it.
        /// </summary>
        public DateTime HoraFinalizaActualizacion
        {
            get
            {
                if (Ambiente.FechaActual.Day != FechaParametros.Day)
                {
                    this.LeerParametrosArchivo();
                }
                return this._horaFinalizaActualizacion;
            }
        }

        #endregion

        #region - Constructores

        /// <summary>
        /// The settings path follows the executable path, so ...\PrireBex.exe uses ...\PrireBex.ini
        /// in the same folder.
        /// </summary>
        public Parametros()
        {
            string RutaCompletaAplicacion = Ambiente.NombreCompletoServicio;
            string RutaAplicacion = Path.GetDirectoryName(RutaCompletaAplicacion);

            this.nombreConf = Path.GetFileNameWithoutExtension(RutaCompletaAplicacion) + ".ini";
            this.rutaConf = Path.Combine(RutaAplicacion, nombreConf);
            this.LeerArchivo();
        }

        #endregion

        #region - Métodos Miembro (Públicos)

        /// <summary>
        /// FileMode.Create truncates the file before the five keys are written in a fixed order;
        /// bools come out as True or False, which bool.Parse reads back. Any failure, including the
        /// backup copy, is logged through ServiceLocator.ServicioLoggeo, so that container must
        /// already be built.
        /// </summary>
        public void GrabarParametros()
        {
            FileStream POut = null;
            StreamWriter Writer = null;

            try
            {
                POut = new FileStream(this.rutaConf, FileMode.Create, FileAccess.Write);
                Writer = new StreamWriter(POut, System.Text.Encoding.GetEncoding(437));

                Writer.WriteLine("MilisegundosEntreChequeos=" + this.MilisegundosEntreChequeos);
                Writer.WriteLine("RegistrarEjecucion=" + this.RegistrarEjecucion);
                Writer.WriteLine("UltimaActualizacion=" + this.UltimaActualizacion.ToString());
                Writer.WriteLine("ComienzaChequeo=" + this.ComienzaChequeo);
                Writer.WriteLine("FinalizaChequeo=" + this.FinalizaChequeo);

                Writer.Close();

                //Hacemos una copia de seguridad en la unidad del master
                ManejoArchivos.CopiarArchivoACarpeta(this.rutaConf, Ambiente.RutaVELRALIXServicio);

            }
            catch (Exception ex)
            {
                ServiceLocator.ServicioLoggeo.LoggearError("No se pudieron grabar los parametros en " + this.rutaConf, ex);
            }
            finally
            {
                if (POut != null)
                    POut.Dispose();
            }
            
        }
        #endregion

        #region - Métodos Miembro (Privados / Protegidos)

        /// <summary>
        /// A file of 100 bytes or less, such as an empty or cut-off one, is treated as missing and
        /// replaced with defaults.
        /// </summary>
        private void LeerArchivo()
        {
            FileInfo Info = new FileInfo(this.rutaConf);
            if (Info.Exists && Info.Length > 100)
            {
                this.LeerParametrosArchivo();
            }
            else
            {
                this.InicializarParametros();
                this.GrabarParametros();
            }
        }
        /// <summary>
        /// Each line is matched with Contains, and its value is the line with the key text removed,
        /// so "MilisegundosEntreChequeos=300000" gives 300000. Unknown lines are skipped and absent
        /// keys keep their current values. A value that Int32.Parse or bool.Parse rejects throws
        /// into the catch, which resets the settings and rewrites the file.
        /// </summary>
        private void LeerParametrosArchivo()
        {
            FileStream POut = null;
            StreamReader Reader = null;
            try
            {
                POut = new FileStream(this.rutaConf, FileMode.Open, FileAccess.Read);
                Reader = new StreamReader(POut, System.Text.Encoding.GetEncoding(437));

                string Linea = null;

                while ((Linea = Reader.ReadLine()) != null)
                {
                    if (Linea.Contains("MilisegundosEntreChequeos="))
                        this.MilisegundosEntreChequeos = Int32.Parse(Linea.Replace("MilisegundosEntreChequeos=", ""));
                    else if (Linea.Contains("RegistrarEjecucion="))
                        this.RegistrarEjecucion = bool.Parse(Linea.Replace("RegistrarEjecucion=", ""));
                    else if (Linea.Contains("UltimaActualizacion="))
                        this.UltimaActualizacion = Linea.Replace("UltimaActualizacion=", "");
                    else if (Linea.Contains("ComienzaChequeo="))
                        this.ComienzaChequeo = Linea.Replace("ComienzaChequeo=", "");
                    else if (Linea.Contains("FinalizaChequeo="))
                        this.FinalizaChequeo = Linea.Replace("FinalizaChequeo=", "");

                }

                // When this validation fails, the defaults are set in memory only; unlike the
                // catch path, this path does not rewrite the file.
                if (!this.FormatoHoraCorrecto(this.ComienzaChequeo, out this._horaComienzaActualizacion) ||
                   !this.FormatoHoraCorrecto(this.FinalizaChequeo, out this._horaFinalizaActualizacion) ||
                   !this.FormatoFechaCorrecto(this.UltimaActualizacion, out this._fechaUltimaActualizacion))
                {
                    //Si al menos uno no es correcto, entonces hay que poner todos ok !!!
                    this.InicializarParametros();
                }

                // Records the load time so the schedule getters do not reload again until the day
                // changes.
                FechaParametros = Ambiente.FechaActual;
            }
            catch (Exception)
            {
                // The file is closed first, so that the defaults can be written over it.
                if (POut != null)
                    POut.Dispose();
                this.InicializarParametros();
                this.GrabarParametros();
            }
            finally
            {
                if (POut != null)
                    POut.Dispose();
            }
        }

        /// <summary>
        /// Reads the fixed positions dd?MM?yyyy and does not check the separators. A one-digit day
        /// or month shifts the fields and fails, and a day that is impossible for its month makes
        /// the DateTime constructor throw; both cases return false.
        /// </summary>
        private bool FormatoFechaCorrecto(string sFecha, out DateTime Fecha)
        {
            Fecha = DateTime.MinValue;
            try
            {
                int Dia = Int32.Parse(sFecha.Substring(0, 2));
                int Mes = Int32.Parse(sFecha.Substring(3, 2));
                int Anio = Int32.Parse(sFecha.Substring(6, 4));

                Fecha = new DateTime(Anio, Mes, Dia);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Formato de la hora: 22:03
        /// </summary>
        private bool FormatoHoraCorrecto(string sHora, out DateTime Fecha)
        {
            Fecha = DateTime.MinValue;

            if (sHora.Length != 5)
                return false;

            string Hora = sHora.Substring(0, 2);
            string Minutos = sHora.Substring(3, 2);

            int HoraF;
            int Min;

            if (!Int32.TryParse(Hora, out HoraF))
                return false;
            if (!Int32.TryParse(Minutos, out Min))
                return false;

            // The time is placed on the current day of Ambiente.FechaActual, so "22:03" becomes
            // today at 22:03:00.
            DateTime Ahora = Ambiente.FechaActual;

            Fecha = new DateTime(Ahora.Year, Ahora.Month, Ahora.Day, HoraF, Min, 0);
            return true;
            
        }

        /// <summary>
        /// Resets the settings to 300,000 ms, today's date, no execution logging and an 08:00–22:00
        /// window, then parses them into the DateTime fields. It does not save, so callers that
        /// want the file updated call GrabarParametros afterward.
        /// </summary>
        private void InicializarParametros()
        {
            this.MilisegundosEntreChequeos = 5 * 60 * 1000;
            this.UltimaActualizacion = DateTime.Now.ToString("dd/MM/yyyy");
            this.RegistrarEjecucion = false;
            this.ComienzaChequeo = "08:00";
            this.FinalizaChequeo = "22:00";
            this.FormatoHoraCorrecto(this.ComienzaChequeo, out this._horaComienzaActualizacion);
            this.FormatoHoraCorrecto(this.FinalizaChequeo, out this._horaFinalizaActualizacion);
            this.FormatoFechaCorrecto(this.UltimaActualizacion, out this._fechaUltimaActualizacion);

            FechaParametros = Ambiente.FechaActual;
        }
        #endregion
    }
}
