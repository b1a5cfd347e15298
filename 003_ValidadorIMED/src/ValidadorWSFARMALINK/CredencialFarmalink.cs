/*
 * Holds the login data one prestador uses with FARMALINK: user, key, pharmacy code and software
 * key. The constructor sets every value once, and the private setters leave them read-only to
 * other classes afterwards.
 */
namespace ValidadorWSFARMALINK
{
    /// <summary>
    /// Credencial de un prestador ante FARMALINK: una línea de CredencialesFarmalink.txt
    /// (CodigoPrestador;Usuario;Clave;CodigoFarmacia;ClaveSoftware).
    /// </summary>
    public class CredencialFarmalink
    {
        public string Usuario { get; private set; }
        public string Clave { get; private set; }
        public string CodigoFarmacia { get; private set; }
        public string ClaveSoftware { get; private set; }

        public CredencialFarmalink(string CodigoPrestador, string Usuario, string Clave, string CodigoFarmacia, string ClaveSoftware)
        {
            this.Usuario = Usuario;
            this.Clave = Clave;
            this.CodigoFarmacia = CodigoFarmacia;
            this.ClaveSoftware = ClaveSoftware;
        }
    }
}
