/*
 * Exercises the BRAVOTIX transaction end to end through folders. Each test writes an ADESFA
 * request into ida and runs one Transaccion pass over the ida, rta and bkp folders. It then reads
 * the reply from rta and the copy that was sent from bkp, both under the same file name. Backups
 * show how the request was rewritten before sending. The Validador test drives the same cycle
 * through the validador's own folders, where the test starts processing with IniciarValidacion and
 * then waits for the reply file. Settings changed through Servidores.Configurar are shared by the
 * collection, so a test that alters one restores it in finally.
 */
using System.IO;
using System.Text;
using System.Xml;
using ValidadorBRAVOTIX;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit never runs two tests of one collection in parallel, so the configuration changes these
    /// tests make cannot overlap.
    /// </summary>
    [Collection("Servidores")]
    public class ValidadorBRAVOTIXTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test takes its request, reply and
        /// backup folders afresh from Servidores.Carpetas.
        /// </summary>
        private readonly DirectoryInfo ida, rta, bkp;

        public ValidadorBRAVOTIXTests()
        {
            (ida, rta, bkp) = Servidores.Carpetas();
        }

        /// <summary>
        /// Writes the request, runs a single pass synchronously and parses the reply of the same
        /// name; it throws if no reply was written or if the reply is not well-formed XML.
        /// </summary>
        private XmlDocument Enviar(string nombre, string xml)
        {
            File.WriteAllText(Path.Combine(ida.FullName, nombre), xml);
            new Transaccion().EnviarValidacion(ida, rta, bkp);
            var doc = new XmlDocument();
            doc.LoadXml(File.ReadAllText(Path.Combine(rta.FullName, nombre)));
            return doc;
        }

        [Fact]
        public void Autorizar_EscribeLaRespuestaAprobadaEnRTA()
        {
            // Action 290020 for financiador 4301 with a blank reference must come back approved,
            // with CodRtaGeneral 0 and the item's barcode, and the pass must consume the request
            // so ida ends empty.
            XmlDocument rtaDoc = Enviar("a.xml", Servidores.Adesfa("290020", "4301", "  "));

            Assert.Equal("0", rtaDoc.SelectSingleNode("//Rta/CodRtaGeneral").InnerText);
            Assert.Equal("7790001000015", rtaDoc.SelectSingleNode("//DetalleReceta/Item/CodBarras").InnerText);
            Assert.Empty(ida.GetFiles());

            // A request in the encoding it declares, Latin-1, is sent and backed up with its accents.
            Encoding latin1 = Encoding.GetEncoding("iso-8859-1");
            // The declaration is switched to iso-8859-1 and a Nombre holding ñ is inserted before
            // NroDoc, so the bytes on disk are single-byte Latin-1 and would not read back as that
            // name if decoded as UTF-8.
            File.WriteAllBytes(Path.Combine(ida.FullName, "l.xml"), latin1.GetBytes(Servidores.Adesfa("290020", "4301")
                .Replace("utf-8", "iso-8859-1").Replace("<NroDoc>", "<Nombre>Peña</Nombre><NroDoc>")));
            new Transaccion().EnviarValidacion(ida, rta, bkp);
            var respaldo = new XmlDocument();
            // XmlDocument.Load follows the declared encoding, so reading Peña back shows that the
            // backup's bytes still agree with its declaration.
            respaldo.Load(Path.Combine(bkp.FullName, "l.xml"));
            Assert.Equal("Peña", respaldo.SelectSingleNode("//Beneficiario/Nombre").InnerText);
            Assert.True(File.Exists(Path.Combine(rta.FullName, "l.xml")));
        }

        [Fact]
        public void Anular_MandaLaReferenciaYConfirma()
        {
            // An annulment, action 020010, carries reference 700123 with a trailing space; the
            // reply must confirm it and echo the reference trimmed in the message header.
            XmlDocument rtaDoc = Enviar("n.xml", Servidores.Adesfa("020010", "4301", "700123 "));

            Assert.Equal("ANULACION CONFIRMADA", rtaDoc.SelectSingleNode("//Rta/Descripcion").InnerText);
            Assert.Equal("700123", rtaDoc.SelectSingleNode("//EncabezadoMensaje/NroReferencia").InnerText);
            var enviado = new XmlDocument();
            enviado.Load(Path.Combine(bkp.FullName, "n.xml"));
            // For an annulment the reference must travel in the envelope's header, which is the
            // opposite of the normalized authorization below.
            Assert.NotNull(enviado.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/NroReferencia"));
        }

        [Fact]
        public void Validador_NormalizaRespaldaYResponde()
        {
            // Points the rutas setting at a new temporary folder, given with a trailing slash,
            // before the Validador is built.
            Servidores.Configurar("rutas", Servidores.Temporal() + "/");
            using (var validador = new Validador())
            {
                validador.IniciarValidacion();
                // The seven-digit action 0290020 with reference 700200 exercises normalization:
                // the backup shows the action cut to 290020, the reference moved from
                // EncabezadoMensaje to EncabezadoReceta, and the version, prestador, plan,
                // validator name and additional coverage filled in.
                File.WriteAllText(Path.Combine(validador.dirIda.FullName, "c.xml"), Servidores.Adesfa("0290020", "4301", "700200"));
                // The test waits for the reply by its path, because here the test does not run the
                // pass itself.
                string respuesta = Servidores.Esperar(Path.Combine(validador.dirRta.FullName, "c.xml"));
                Assert.Contains("<NroReferencia>700200</NroReferencia>", respuesta);

                var enviado = new XmlDocument();
                enviado.Load(Path.Combine(validador.dirBackup.FullName, "c.xml"));
                Assert.Equal("3.1.0", enviado.DocumentElement.GetAttribute("version"));
                Assert.Equal("290020", enviado.SelectSingleNode("//EncabezadoMensaje/CodAccion").InnerText);
                Assert.Equal("3", enviado.SelectSingleNode("//EncabezadoMensaje/VersionMsj").InnerText);
                Assert.Equal("123", enviado.SelectSingleNode("//Prestador/Codigo").InnerText);
                Assert.Equal("7", enviado.SelectSingleNode("//Credencial/Plan").InnerText);
                Assert.Equal("Observer", enviado.SelectSingleNode("//EncabezadoMensaje/Validador/Nombre").InnerText);
                Assert.Null(enviado.SelectSingleNode("//EncabezadoMensaje/NroReferencia"));
                Assert.Equal("700200", enviado.SelectSingleNode("//EncabezadoReceta/NroReferencia").InnerText);
                Assert.Equal("1", enviado.SelectSingleNode("//CoberturaAdicional/Orden").InnerText);
            }
        }

        [Fact]
        public void Errores_DanRespuesta99ConLaEtapa()
        {
            // Truncated XML must fail at stage 2, reported as 99 with a Descripcion beginning with
            // 2|.
            XmlDocument ilegible = Enviar("roto.xml", "<MensajeADESFA><EncabezadoMensaje>");
            Assert.Equal("99", ilegible.SelectSingleNode("//CodRtaGeneral").InnerText);
            Assert.StartsWith("2|", ilegible.SelectSingleNode("//Descripcion").InnerText);
            // The reply is written in the encoding it declares, with the message's markup escaped.
            File.WriteAllText(Path.Combine(ida.FullName, "tilde.xml"), "<MensajeADESFA><Año>1</Mes></MensajeADESFA>");
            // The mismatched tags make the parser's error name the element Año, so the reply must
            // carry the ñ and still parse under its own declaration.
            new Transaccion().EnviarValidacion(ida, rta, bkp);
            var tilde = new XmlDocument();
            tilde.Load(Path.Combine(rta.FullName, "tilde.xml"));
            Assert.Contains("'Año'", tilde.SelectSingleNode("//Descripcion").InnerText);

            // Clearing clavePrestador must produce a 99 at stage 5 with an invalid-credentials
            // message.
            Servidores.Configurar("clavePrestador", "");
            try
            {
                XmlDocument rechazada = Enviar("clave.xml", Servidores.Adesfa("290020", "4301"));
                Assert.Equal("99", rechazada.SelectSingleNode("//CodRtaGeneral").InnerText);
                Assert.StartsWith("5|Credenciales invalidas", rechazada.SelectSingleNode("//Descripcion").InnerText);
            }
            finally
            {
                // The setting is restored in finally because every test in the collection reads
                // it.
                Servidores.Configurar("clavePrestador", "CLAVE-PRUEBA");
            }
        }
    }
}
