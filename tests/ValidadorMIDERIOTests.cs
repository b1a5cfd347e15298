/*
 * Tests the MIDERIO transaction, which routes each request by its financiador to a different
 * destination and message format. A request goes into ida, and one Transaccion pass sends it,
 * writes the reply into rta under the same name and keeps a copy in bkp. Replies may carry text
 * around the ADESFA envelope, so Leer cuts out the MensajeADESFA element before parsing. Routing
 * and the rewriting for each financiador are checked through the backups. Errors must yield a 99
 * reply without stopping the other files of the same pass.
 */
using System.IO;
using System.Xml;
using ValidadorMIDERIO;
using Xunit;

namespace Tests
{
    [Collection("Servidores")]
    public class ValidadorMIDERIOTests
    {
        private readonly DirectoryInfo ida, rta, bkp;

        public ValidadorMIDERIOTests()
        {
            (ida, rta, bkp) = Servidores.Carpetas();
        }

        /// <summary>
        /// Returns the raw reply, so that tests can compare text positions; Leer extracts the
        /// envelope when a test needs XPath.
        /// </summary>
        private string Enviar(string nombre, string xml)
        {
            File.WriteAllText(Path.Combine(ida.FullName, nombre), xml);
            new Transaccion().EnviarValidacion(ida, rta, bkp);
            return File.ReadAllText(Path.Combine(rta.FullName, nombre));
        }

        private static XmlDocument Leer(string texto)
        {
            var doc = new XmlDocument();
            // Keeps the text from the first <MensajeADESFA through its closing tag, whose length
            // is 16 characters, so the tag stays in. If either tag is missing, Substring or
            // LoadXml throws instead of returning a document.
            string desde = texto.Substring(texto.IndexOf("<MensajeADESFA"));
            doc.LoadXml(desde.Substring(0, desde.IndexOf("</MensajeADESFA>") + 16));
            return doc;
        }

        [Fact]
        public void IOSFA_PorElCicloDeCarpetas()
        {
            // Each Validador run gets a fresh temporary folder for its ida, rta and backup
            // folders.
            Servidores.Configurar("rutas", Servidores.Temporal() + "/");
            using (var validador = new Validador())
            {
                validador.IniciarValidacion();
                // Financiador IOSFA with a fourth argument of 2; the reply must be approved and
                // name IOSFA, and the backup must show VersionMsj 3.
                File.WriteAllText(Path.Combine(validador.dirIda.FullName, "i.xml"), Servidores.Adesfa("290020", "IOSFA", "", "2"));
                XmlDocument respuesta = Leer(Servidores.Esperar(Path.Combine(validador.dirRta.FullName, "i.xml")));
                Assert.Equal("0", respuesta.SelectSingleNode("//Rta/CodRtaGeneral").InnerText);
                Assert.Equal("IOSFA", respuesta.SelectSingleNode("//Financiador/Codigo").InnerText);
                Assert.Contains("<VersionMsj>3</VersionMsj>", File.ReadAllText(Path.Combine(validador.dirBackup.FullName, "i.xml")));
            }
        }

        [Fact]
        public void PAMI_DevuelveElCodigoDelPrestadorYQuitaLaTerminal()
        {
            // The Terminal line is matched together with its indentation and CRLF and removed, so
            // the request has none; the reply must still carry Prestador Codigo 123 and no
            // Terminal.
            string pedido = Servidores.Adesfa("290020", "500807").Replace("    <Terminal><Tipo>PC</Tipo><Numero>1</Numero></Terminal>\r\n", "");

            XmlDocument respuesta = Leer(Enviar("p.xml", pedido));

            Assert.Equal("123", respuesta.SelectSingleNode("//Prestador/Codigo").InnerText);
            Assert.Null(respuesta.SelectSingleNode("//Terminal"));
            Assert.Equal("0", respuesta.SelectSingleNode("//Rta/CodRtaGeneral").InnerText);

            // The message goes out in UTF-8, as its envelope declares: accented text comes back whole.
            XmlDocument conTerminal = Leer(Enviar("t.xml", Servidores.Adesfa("290020", "500807").Replace("<Numero>1</Numero></Terminal>", "<Numero>Caja Peña</Numero></Terminal>")));
            Assert.Equal("Caja Peña", conTerminal.SelectSingleNode("//Terminal/Numero").InnerText);
        }

        [Fact]
        public void NORRELIA_ValidaYAnula()
        {
            // Financiador 119302 is validated with a fourth argument of 0, then annulled with the
            // five-digit action 20010 and reference 700555.
            XmlDocument validada = Leer(Enviar("v.xml", Servidores.Adesfa("290020", "119302", "", "0")));
            XmlDocument anulada = Leer(Enviar("a.xml", Servidores.Adesfa("20010", "119302", "700555")));

            // This validation is expected to be refused: both the general CodRta and the item's
            // CodRta are 1.
            Assert.Equal("1", validada.SelectSingleNode("//Rta/CodRtaGeneral").InnerText);
            Assert.Equal("1", validada.SelectSingleNode("//Item/CodRta").InnerText);
            Assert.Equal("ANULACION CONFIRMADA", anulada.SelectSingleNode("//Rta/Descripcion").InnerText);
            Assert.Equal("700555", anulada.SelectSingleNode("//NroReferencia").InnerText);
        }

        [Fact]
        public void OtrosFinanciadores_PorSuRutaYConElRtaAntesDelTipoMsj()
        {
            // OSPICAL's backup must declare version 3.1, and its reply must carry financiador code
            // 172 with Rta ahead of TipoMsj. PROVINCIA's backup must declare 2.0, with Nombre 444
            // and Version 100.
            string ospical = Enviar("o.xml", Servidores.Adesfa("290020", "OSPICAL"));
            string provincia = Enviar("p.xml", Servidores.Adesfa("290020", "PROVINCIA"));

            // Compares offsets in the raw text, because element order is what is being checked and
            // parsing would not show it.
            Assert.True(ospical.IndexOf("<Rta>") < ospical.IndexOf("<TipoMsj>"));
            Assert.Equal("172", Leer(ospical).SelectSingleNode("//Financiador/Codigo").InnerText);
            Assert.Contains("<MensajeADESFA version=\"3.1\">", File.ReadAllText(Path.Combine(bkp.FullName, "o.xml")));
            string enviado = File.ReadAllText(Path.Combine(bkp.FullName, "p.xml"));
            Assert.Contains("<MensajeADESFA version=\"2.0\">", enviado);
            Assert.Contains("<Nombre>444</Nombre>", enviado);
            Assert.Contains("<Version>100</Version>", enviado);
            Assert.Equal("0", Leer(provincia).SelectSingleNode("//Rta/CodRtaGeneral").InnerText);
        }

        [Fact]
        public void Errores_DanRespuesta99()
        {
            // Removing the Financiador line outright must fail at stage 2, while OSDE must also
            // yield 99.
            string sinFinanciador = Enviar("f.xml", Servidores.Adesfa("290020", "X").Replace("    <Financiador><Codigo>X </Codigo></Financiador>\r\n", ""));
            string sinCodigo = Enviar("c.xml", Servidores.Adesfa("290020", "OSDE"));

            Assert.Contains("<CodRtaGeneral>99</CodRtaGeneral>", sinFinanciador);
            Assert.Contains("<Descripcion>2|", sinFinanciador);
            Assert.Contains("<CodRtaGeneral>99</CodRtaGeneral>", sinCodigo);

            // An insurer whose address is empty gets the error reply, and the other files are still sent.
            Servidores.Configurar("CODIGOOSPE", "3000");
            // OSPE gets code 3000 and an empty address; e.xml is left in ida so that the next
            // Enviar pass processes it together with o.xml.
            Servidores.Configurar("RUTAOSPE", "");
            File.WriteAllText(Path.Combine(ida.FullName, "e.xml"), Servidores.Adesfa("290020", "OSPE"));
            // o.xml must still get a normal reply even though e.xml fails in the same pass, and
            // afterwards both files must be gone from ida.
            Assert.Contains("<Rta>", Enviar("o.xml", Servidores.Adesfa("290020", "OSPICAL")));
            Assert.Equal("5|El Financiador 'OSPE' no es valido para la autorizacion actual.",
                Leer(File.ReadAllText(Path.Combine(rta.FullName, "e.xml"))).SelectSingleNode("//Descripcion").InnerText);
            Assert.Empty(ida.GetFiles());
        }
    }
}
