/*
 * Three open modes, covering read, write, and combined read-write access.
 */
namespace PrireBex.Services
{
    public enum E_TipoApertura
    {
        Lectura,
        Escritura,
        LecturaEscritura
    }
}
