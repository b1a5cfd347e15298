/*
 * Drives the IMED transaction through its folders. A request written to ida is handed, with a
 * credential table keyed by prestador code, to one Transaccion pass; the reply is read from rta
 * and the copy that was sent from bkp. Each action code must reach its own operation, which the
 * reply reports in Rta/Mensaje. Missing or refused credentials and a non-numeric financiador must
 * each produce an error reply. The collection fixture supplies a data folder, where the
 * constructor writes an accounts file holding the one account the tests expect to be accepted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ValidadorIMED;
using ValidadorWSFARMALINK;
using Xunit;

namespace Tests
{
    [Collection("Servidores")]
    public class ValidadorIMEDTests
    {
        private readonly DirectoryInfo ida, rta, bkp;
        /// <summary>
        /// Keys keep the trailing space that the prestador Codigo has in the request; 00777's
        /// password is absent from cuentas.txt, which makes it the refused case.
        /// </summary>
        private readonly Dictionary<string, CredencialFarmalink> credenciales = new Dictionary<string, CredencialFarmalink>
        {
            { "00123 ", new CredencialFarmalink("00123 ", "farmacia123", "clave123", "0123", "VELRALIX") },
            { "00777 ", new CredencialFarmalink("00777 ", "farmacia777", "vencida", "0777", "VELRALIX") },
        };

        /// <summary>
        /// xUnit injects the collection fixture here; its Datos folder is where the accounts file
        /// is written, before every test.
        /// </summary>
        public ValidadorIMEDTests(Servidores servidores)
        {
            (ida, rta, bkp) = Servidores.Carpetas();
            Directory.CreateDirectory(Path.Combine(servidores.Datos, "farmalink"));
            File.WriteAllText(Path.Combine(servidores.Datos, "farmalink", "cuentas.txt"), "farmacia123;clave123\n");
        }

        /// <summary>
        /// Returns raw text rather than XML because some error replies are not well-formed XML.
        /// </summary>
        private string Enviar(string nombre, string xml)
        {
            File.WriteAllText(Path.Combine(ida.FullName, nombre), xml);
            new Transaccion().EnviarValidacion(ida, rta, bkp, credenciales);
            return File.ReadAllText(Path.Combine(rta.FullName, nombre));
        }

        /// <summary>
        /// Returns the Rta element under the envelope header, or null if the reply lacks one, in
        /// which case the indexer calls in the tests throw.
        /// </summary>
        private static XmlNode Rta(string texto)
        {
            var doc = new XmlDocument();
            doc.LoadXml(texto);
            return doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Rta");
        }

        [Fact]
        public void IMED_PorElCicloDeCarpetasConLasCredencialesDelArchivo()
        {
            // The current directory is saved and restored in finally, since this run may change it
            // and other tests in the collection resolve relative paths from it.
            string directorio = Environment.CurrentDirectory;
            Servidores.Configurar("rutas", Servidores.Temporal() + "/");
            try
            {
                using (var validador = new Validador())
                {
                    validador.IniciarValidacion();
                    // No credential table is passed on this path, yet the reply must still be
                    // approved and report ValidarReceta.
                    File.WriteAllText(Path.Combine(validador.dirIda.FullName, "r.xml"), Servidores.Adesfa("290020", "4301"));
                    XmlNode respuesta = Rta(Servidores.Esperar(Path.Combine(validador.dirRta.FullName, "r.xml")));
                    Assert.Equal("0", respuesta["CodRtaGeneral"].InnerText);
                    Assert.Equal("ValidarReceta", respuesta["Mensaje"].InnerText);
                }
            }
            finally
            {
                Environment.CurrentDirectory = directorio;
            }
        }

        [Theory]
        [InlineData("390020", "ConsultarRecetaVenta")]
        [InlineData("020010", "AnulacionRecetaVenta")]
        [InlineData("490120", "ConsultarRecetaElectronica")]
        [InlineData("290020", "AutorizarRecetaVenta")]
        public void FARMALINK_CadaAccionVaASuOperacion(string accion, string operacion)
        {
            // Financiador 2500 with reference 700321. The backup then shows the message format for
            // each action: only 490120 puts version 3.1.0 on the envelope, and only 020010 sends
            // VersionMsj 2.0.
            XmlNode respuesta = Rta(Enviar("f.xml", Servidores.Adesfa(accion, "2500", "700321")));

            Assert.Equal(operacion, respuesta["Mensaje"].InnerText);
            Assert.Equal("0", respuesta["CodRtaGeneral"].InnerText);
            string enviado = File.ReadAllText(Path.Combine(bkp.FullName, "f.xml"));
            Assert.Equal(accion == "490120", enviado.Contains("version=\"3.1.0\""));
            Assert.Equal(accion == "020010", enviado.Contains("<VersionMsj>2.0</VersionMsj>"));
        }

        [Fact]
        public void Errores_PrestadorSinCredencialCredencialRechazadaYFinanciadorNoNumerico()
        {
            // Three failures: Codigo 00999 has no entry in the table, 00777 has one but is
            // refused, and OSDE is a financiador that is not numeric.
            string sinCredencial = Enviar("s.xml", Servidores.Adesfa("290020", "2500").Replace("<Codigo>00123 </Codigo>", "<Codigo>00999</Codigo>"));
            string rechazada = Enviar("r.xml", Servidores.Adesfa("290020", "2500").Replace("<Codigo>00123 </Codigo>", "<Codigo>00777 </Codigo>"));
            string noNumerico = Enviar("n.xml", Servidores.Adesfa("290020", "OSDE"));

            // Descripcion ends with the stack trace, which Mono writes with <...> markers: read as text.
            Assert.Contains("<CodRtaGeneral>99</CodRtaGeneral>", sinCredencial);
            Assert.Contains("<Descripcion>5|El prestador: 00999 no esta en el archivo: CredencialesFarmalink.txt", sinCredencial);
            Assert.Contains("<CodRtaGeneral>99</CodRtaGeneral>", rechazada);
            Assert.Contains("<Descripcion>5|Credencial invalida para farmacia777", rechazada);
            // For the non-numeric financiador the reply has no markup at all, but it must not be
            // empty.
            Assert.DoesNotContain("<", noNumerico);
            Assert.NotEmpty(noNumerico.Trim());
        }
    }
}
