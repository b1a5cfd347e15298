using System;

namespace PrireBex.Models
{
    /// <summary>
    /// Binary-serialized as part of InfoArchivosFTP, so renaming or retyping properties breaks
    /// reading the saved ListaArchivosFTP.cfg.
    /// </summary>
    [Serializable]
    public class ArchivoInfo
    {
        /// <summary>
        /// En esta propiedad se guarda el valor de la ruta completa del archivo hasta el momento.
        /// Este valor se podrá actualizar por el método setRutaCompleta.
        /// Cuando el archivo sea de la Transferencia, el valor será el de la última ruta encontrada, nunca el de la primera.
        /// </summary>
        public string RutaCompleta { get; private set; }
        
        public string Nombre { get; private set; }
        public string Ruta { get; private set; }
        
        /// <summary>
        /// Tamano and Fecha are replaced together whenever a newer or differently named entry is
        /// accepted for this key.
        /// </summary>
        public int Tamano { get; set; }
        public DateTime Fecha { get; set; }

        public Boolean Descargar { get; set; }
        public Boolean Actualizar { get; set; }

        /// <summary>
        /// Devuelve si el archivo es de complementos (Manuales o Médicos), false en otro caso.
        /// </summary>
        public Boolean EsComplemento
        {
            get
            {
                // All the Es* checks throw if RutaCompleta is null, so every constructor must set
                // it before these are read.
                String F = RutaCompleta.ToLower();
                return F.Contains("manual") || F.Contains("medicos");
            }
        }

        /// <summary>
        /// Devuelve si el archivo es de transferencia, false en otro caso.
        /// </summary>
        public Boolean EsTransferencia
        {
            get
            {
                String F = RutaCompleta.ToLower();
                // Matches the lower-cased "transfer/se", "transfer/di" and "transfer/du" prefixes,
                // because "transfer" ends in "r".
                return F.Contains("r/se")|| F.Contains("r/di")|| F.Contains("r/du");
            }
        }

        public Boolean EsTransferenciaSemanal
        {
            get
            {
                String F = RutaCompleta.ToLower();
                return F.Contains("r/se");
            }
        }


        public Boolean EsTransferenciaDiaria
        {
            get
            {
                String F = RutaCompleta.ToLower();
                return F.Contains("r/di");
            }
        }


        public Boolean EsTransferenciaUrgencia
        {
            get
            {
                String F = RutaCompleta.ToLower();
                return F.Contains("r/du");
            }
        }

        public Boolean EsPadron
        {
            get
            {
                String F = RutaCompleta.ToLower();
                // Only "padrones/p-" counts; "padrones/manual" and "padrones/medicos" are
                // complements instead.
                return F.Contains("padrones/p-");
            }
        }

        /// <summary>
        /// Constructor a partir de la Ruta
        /// </summary>
        /// <param name="RutaCompleta"></param>
        public ArchivoInfo(String RutaCompleta)
        {
            // This constructor sets no Ruta split, so Nombre keeps the full string, for example
            // "archivos.txt".
            this.RutaCompleta = RutaCompleta;
            this.Ruta = ""; this.Nombre = RutaCompleta;
            this.Tamano = 0;
            this.Fecha = DateTime.MinValue;
        }

        public ArchivoInfo(String RutaCompleta, int Tamano, DateTime Fecha)
        {
            // setRutaCompleta is called while RutaCompleta and Nombre are still null, which is why
            // it initialises both first.
            setRutaCompleta(RutaCompleta);
            this.Tamano = Tamano;
            this.Fecha = Fecha;
            this.Descargar = false;
            this.Actualizar = false;
        }

        /// <summary>
        /// Actualiza los valores de la Ruta indicada en los campos Nombre y Ruta. 
        /// En el caso de transferencia, por si acaso actualiza los valores de la última Ruta encontrada.
        /// </summary>
        /// <param name="Ruta">Ruta a actualizar</param>
        /// <returns>true si hay que actualizar el Nombre, false en otro caso</returns>
        public Boolean setRutaCompleta(String Ruta)
        {
            if (Nombre == null) Nombre = "";
            // On the first call this sets RutaCompleta to the incoming path, so
            // GetFileName(RutaCompleta) below equals NuevoNombre and the first branch is skipped.
            if (RutaCompleta == null) RutaCompleta = Ruta;

            int p = -1;

            // normalmente la forma es ESQUEMA/NOMBRE.OBJ
            p = Ruta.IndexOf('/');
            // p > 0 requires a non-empty folder; a leading "/" (p == 0) falls into the no-folder
            // branch.
            if (p > 0)
            {
                this.Ruta = Ruta.Substring(0, p);
                String NuevoNombre = Ruta.Substring(p + 1);

                // si es de transferencia, devuelve el nombre del archivo más antiguo
                // cuando el nombre del archivo NO sea de transferencia (sino hay problemas)
                if (System.IO.Path.GetFileName(RutaCompleta).ToUpper().CompareTo(NuevoNombre.ToUpper()) < 0)
                {
                    Nombre = Ruta.Substring(p + 1);
                    RutaCompleta = Ruta;
                    return true;
                }
                else if (!EsTransferencia)
                {
                    Nombre = Ruta.Substring(p + 1);
                    RutaCompleta = Ruta;
                }
                else //es transferencia
                {
                    // Reached only for transfer entries whose stored name sorts equal or higher;
                    // it just fills in values that are still empty.
                    if (RutaCompleta == null || RutaCompleta.Length == 0)
                    {
                        RutaCompleta = Ruta;
                        if (Nombre.Length == 0) Nombre = NuevoNombre;
                    }
                    else if (Nombre == null || Nombre.Length == 0)
                        Nombre = NuevoNombre;
                }
            }
            else
            {
                this.Ruta = "";
                String NuevoNombre = Ruta;

                // si es de transferencia, devuelve el nombre del archivo más antiguo cuando el nombre del archivo siguiere sea de transferencia (sino hay problemas)
                if (Nombre.ToUpper().CompareTo(NuevoNombre.ToUpper()) < 0)
                {
                    Nombre = Ruta;
                    RutaCompleta = Ruta;
                    return true;
                }
                else if (!EsTransferencia)
                {
                    // p is -1 here, so Substring(0) keeps the whole path.
                    Nombre = Ruta.Substring(p + 1);
                    RutaCompleta = Ruta;
                }
                else if (RutaCompleta == null || RutaCompleta.Length > 0)
                    RutaCompleta = Ruta;
            }
            // false means the name did not move forward; the caller then relies on the date
            // comparison.
            return false;
        }
        public override String ToString()
        {
            return RutaCompleta + " - (" + Fecha.ToString("dd/MM/yyyy HH:mm:ss") + "), Descargar: " + Descargar + ", Actualizar: " + Actualizar;
        }
    }

}
