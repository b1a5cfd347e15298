using System;

namespace DHAGeneral.PaginaWeb
{
    /// <summary>
    /// Un archivo a descargar de una página: su dirección y, en Contenido,
    /// la ruta local donde se guarda. Cada cambio de Estado se avisa a la página.
    /// </summary>
    public class ItemActualizacion
    {
        public enum E_TipoEstado { Pendiente, Descargando, Descargado, Error }

        private readonly ManejoPagina pagina;
        private E_TipoEstado estado = E_TipoEstado.Pendiente;

        public string Ruta { get; private set; }
        public string Contenido { get; set; }

        public ItemActualizacion(ManejoPagina Pagina, string Ruta, string Nombre, DateTime Fecha, string Contenido)
        {
            this.pagina = Pagina;
            this.Ruta = Ruta;
            this.Contenido = Contenido;
        }

        public E_TipoEstado Estado
        {
            get { return estado; }
            set
            {
                E_TipoEstado anterior = estado;
                estado = value;
                if (anterior != value) pagina.AvisarCambioEstado(this, anterior);
            }
        }
    }
}
