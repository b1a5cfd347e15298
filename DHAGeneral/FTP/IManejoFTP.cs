/*
 * Contract for an FTP client: set the server and credentials, then the working directory, before
 * listing, downloading or uploading, and follow transfers through the progress and completion
 * events.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DHAGeneral.FTP
{
    public interface IManejoFTP
    {
        string NombreHost { get; }

        event ProgresoFTPEventHandler ProgresoMovimientoFTP;
        event ProgresoFTPEventHandler FinalizoSubidaFTP;

        void setParametrosServidorFTP(string Servidor, string Usuario, string Clave);
        void setDirectorio(string Directorio);
        List<ArchivoFTP> getContenidoDirectorio(string Filtro, ManejoFTP.E_CampoOrdenamiento Orden);
        void DescargarArchivo(ArchivoFTP Archivo);
        void DescargarArchivoHTTP(ArchivoFTP Archivo);
        Task SubirArchivo(string ArchivoLocal, string NombreDestino);
    }
}
