/*
 * Scans the outgoing folder for XML requests, backs each one up, and rewrites its header fields in
 * an XmlDocument. It then sends the request by one of four routes, chosen by the trimmed
 * Financiador code: the ValidacionPortClient SOAP client, the ClassConcentrador31PamiNroBenef
 * helper, the ValidarRecetaHandlerClient client, or a hand-built SOAP envelope posted to an
 * address read from app settings. Each reply is written under the input's file name into the
 * response folder, and any exception becomes an error reply from InformarError. DondeEstoy is
 * advanced as a step marker so that the error text shows how far a file got.
 * CProcessAuthenticationBehavior installs CProcessAuthenticationClientInspector, which copies each
 * raw reply into the behavior's Respuesta for the caller to slice.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Xml;

using ValidadorMIDERIO.WebServiceVALIDACOFA;

using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using ValidadorMIDERIO.WebServiceNORRELIA;

namespace ValidadorMIDERIO
{
    /// <summary>
    /// Keeps the folders of the current run in properties because InformarError writes into dirRta,
    /// so EnviarValidacion must have set them before any error is reported.
    /// </summary>
    public class Transaccion
    {

        public DirectoryInfo dirIda { get; set; }
        public DirectoryInfo dirRta { get; set; }

        /// <summary>
        /// Step marker put in front of every error description, e.g. "6|message" means the failure
        /// came after the address lookup and before the HTTP post returned.
        /// </summary>
        public string DondeEstoy { get; set; }

        /// <summary>
        /// Handles every *.xml in dirIda in listing order, each inside its own try, so a failing
        /// file gets an error reply and the loop moves on; only a failure of the listing itself
        /// reaches the outer catch.
        /// </summary>
        public void EnviarValidacion(DirectoryInfo dirIda, DirectoryInfo dirRta, DirectoryInfo dirBackup)
        {
            DondeEstoy = "1";
            this.dirIda = dirIda;
            this.dirRta = dirRta;
            try
            {
                foreach (FileInfo file in dirIda.GetFiles("*.xml"))
                {
                    // A listed file may be gone by the time it is reached; such files are skipped
                    // without a reply.
                    if (file.Exists)
                    {
                        string strRutaFull = file.FullName;
                        string strRutaName = file.Name;
                        // File.Copy here does not overwrite, so a same-named backup makes it throw
                        // and the exception is swallowed; the later backup writes replace that
                        // copy on the success paths.
                        try { File.Copy(strRutaFull, string.Format("{0}\\{1}", dirBackup.FullName, strRutaName)); } catch (Exception ex) { }
                        try
                        {
                            DondeEstoy = "2";
                            String archivo_xml;
                            StreamReader reader = new StreamReader(strRutaFull);
                            archivo_xml = reader.ReadToEnd();
                            reader.Close();

                            XmlDocument doc = new XmlDocument();
                            // With no resolver, external DTDs and entities are not fetched while
                            // the text is parsed.
                            doc.XmlResolver = null;
                            doc.LoadXml(archivo_xml);
                            // A missing EncabezadoMensaje or CodAccion throws
                            // NullReferenceException, which turns into an error reply; the flag is
                            // used only by the 119302 route to choose anularReceta.
                            bool EsAnulacion = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje")["CodAccion"].InnerText == "20010";

                            XmlNode nodotemporal = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/NroReferencia");
                            // NroReferencia is optional; when present, surrounding spaces are
                            // removed.
                            if (nodotemporal != null) nodotemporal.InnerText = nodotemporal.InnerText.Trim();

                            XmlNode nodo = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Prestador");
                            String Prestador = nodo["Codigo"].InnerText;
                            // Updates both the local copy and the document, e.g. "00012 " becomes
                            // "12 " after TrimStart and "12" after Trim; an all-zero code becomes
                            // empty, which the 500807/10445 route rejects further down.
                            Prestador = nodo["Codigo"].InnerText = Prestador.TrimStart('0').Trim();

                            nodo = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Financiador");
                            // The trimmed code chosen here decides every branch that follows.
                            String Financiador = nodo["Codigo"].InnerText = nodo["Codigo"].InnerText.Trim();

                            // For codes other than 500807 and 10445, each EncabezadoMensaje ends
                            // up with VersionMsj "3", appended at the end when absent; for those
                            // two codes it is removed. Only the first VersionMsj of each header is
                            // looked at.
                            XmlNodeList elemListEncabezado = doc.GetElementsByTagName("EncabezadoMensaje");
                            foreach (XmlElement encabezado in elemListEncabezado)
                            {
                                XmlNodeList elemList = encabezado.GetElementsByTagName("VersionMsj");
                                if (elemList[0] == null)
                                {
                                    if (Financiador != "500807" && Financiador != "10445")
                                    {
                                        XmlNode VersionMensaje = doc.CreateNode(XmlNodeType.Element, "VersionMsj", null);
                                        VersionMensaje.InnerText = "3";
                                        encabezado.AppendChild(VersionMensaje);
                                    }
                                }
                                else
                                {
                                    if (Financiador == "500807" || Financiador == "10445")
                                    {
                                        encabezado.RemoveChild(elemList[0]);
                                    }
                                    else
                                    {
                                        elemList[0].InnerText = "3";
                                    }
                                }
                            }

                            // When Beneficiario is present it must contain NroDoc, or the
                            // NullReferenceException becomes an error reply; POLICIA keeps its
                            // leading zeros.
                            if (Financiador != "POLICIA")
                            {
                                nodo = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Beneficiario");
                                if (nodo != null)
                                {
                                    string nroDoc = nodo["NroDoc"].InnerText;
                                    nodo["NroDoc"].InnerText = nroDoc.TrimStart('0');
                                }
                            }

                            // Only the exact value "01" is cleared; any other form number is sent
                            // unchanged.
                            if (Financiador == "OSPICAL" || Financiador == "POLICIA")
                            {
                                nodo = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Formulario");
                                if (nodo != null)
                                {
                                    string numeroFormulario = nodo["Numero"].InnerText;
                                    if (numeroFormulario == "01")
                                    {
                                        nodo["Numero"].InnerText = "";
                                    }
                                }
                            }

                            // Credencial and its Plan child are required for every route; leading
                            // zeros are stripped, e.g. "007" becomes "7".
                            nodo = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Credencial");
                            string plan = nodo["Plan"].InnerText;
                            nodo["Plan"].InnerText = plan.TrimStart('0');

                            // From here until the last route reassigns it, nodo points at
                            // EncabezadoMensaje/Validador, and that route writes Nombre and
                            // Version through it.
                            nodo = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Validador");
                            if (String.IsNullOrEmpty(nodo["Nombre"].InnerText))
                            {
                                nodo["Nombre"].InnerText = "PAMI";
                            }

                            // Stays empty when a route writes no reply of its own here; the
                            // 500807/10445 route leaves it empty because the concentrator writes
                            // the response file.
                            string result = "";
                            // The document is serialized into the input path, read back as a
                            // string, and the input is deleted before the call, so a failed call
                            // cannot resend the same file on the next scan.
                            if (Financiador == "IOSFA")
                            {
                                DondeEstoy = "3";
                                // Indented UTF-8 without a byte-order mark, so the string read
                                // back starts directly with the XML declaration.
                                XmlWriterSettings Settings = new XmlWriterSettings { Indent = true };
                                Settings.Encoding = new UTF8Encoding(false);
                                using (XmlWriter writer = XmlWriter.Create(strRutaFull, Settings))
                                {
                                    doc.Save(writer);
                                }
                                DondeEstoy = "4";
                                reader = new StreamReader(strRutaFull);
                                archivo_xml = reader.ReadToEnd();
                                reader.Close();
                                DondeEstoy = "5";
                                try { File.Delete(strRutaFull); }
                                catch (Exception ex) { }

                                ValidacionPortClient vals = new ValidacionPortClient();
                                result = vals.validarXML("1.0", "000001", "X", "0", archivo_xml);
                            }
                            else if (Financiador == "500807" || Financiador == "10445")
                            {
                                // The 500807/10445 route reshapes the message: Cuit zeroed,
                                // SetCaracteres and cvc2 removed when present, CodigoADESFA "0"
                                // added to several headers, and some detail fields stripped.
                                String CodAccion = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/CodAccion").InnerText;
                                nodo = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Prestador");
                                // Prestador must contain a Cuit element here or the
                                // NullReferenceException becomes an error reply.
                                nodo["Cuit"].InnerText = "0";

                                nodo = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje");
                                XmlNode n_SetCaracteres = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/SetCaracteres");
                                if (n_SetCaracteres != null) nodo.RemoveChild(n_SetCaracteres);

                                XmlNode n_Version_Credencial = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Credencial");
                                XmlNode n_cvc2 = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Credencial/cvc2");
                                if (n_cvc2 != null) n_Version_Credencial.RemoveChild(n_cvc2);


                                // Except for CodAccion 490220 and 490120, a Validador with
                                // CodigoADESFA "0" and Nombre "PAMI" becomes the first child of
                                // EncabezadoReceta.
                                if (CodAccion != "490220" && CodAccion != "490120")
                                {
                                    nodo = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta");
                                    XmlElement n_validador = doc.CreateElement("Validador");
                                    var n_CodADESFA = n_validador.AppendChild(doc.CreateElement("CodigoADESFA"));
                                    n_CodADESFA.InnerText = "0";
                                    var n_Nombre = n_validador.AppendChild(doc.CreateElement("Nombre"));
                                    n_Nombre.InnerText = "PAMI";
                                    nodo.PrependChild(n_validador);
                                }

                                nodo = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Prescriptor");
                                if (nodo != null)
                                {
                                    var n_TipoPrescriptor_Prescriptor = nodo["TipoPrescriptor"];
                                    if (n_TipoPrescriptor_Prescriptor != null) n_TipoPrescriptor_Prescriptor.InnerText = n_TipoPrescriptor_Prescriptor.InnerText.Trim();
                                }

                                DondeEstoy = "3";

                                // SetNamedItem replaces any existing version attribute on the root
                                // instead of adding a second one.
                                XmlAttribute xmlatt = doc.CreateAttribute("version");
                                xmlatt.Value = "3.1.0";
                                nodo = doc.SelectSingleNode("/MensajeADESFA");
                                nodo.Attributes.SetNamedItem(xmlatt);

                                // The input is deleted before throwing, so the error reply is the
                                // only trace and the file must be sent again by its producer.
                                if (string.IsNullOrWhiteSpace(Prestador))
                                {
                                    try { File.Delete(strRutaFull); }
                                    catch (Exception ex) { }
                                    throw new Exception("Numero de prestador en blanco, reintente de validar");
                                }

                                XmlNode aux_xml = null;
                                // Software and Validador must exist under EncabezadoMensaje; in
                                // each, Version is dropped when present and CodigoADESFA "0"
                                // becomes the first child, and Prestador gets the same leading
                                // CodigoADESFA.
                                XmlNode n_Software_Mensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Software");
                                XmlNode n_VersionSoftware_Mensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Software/Version");
                                if (n_VersionSoftware_Mensaje != null) n_Software_Mensaje.RemoveChild(n_VersionSoftware_Mensaje);
                                aux_xml = doc.CreateNode(XmlNodeType.Element, "CodigoADESFA", null);
                                aux_xml.InnerText = "0";
                                n_Software_Mensaje.PrependChild(aux_xml);

                                n_Software_Mensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Validador");
                                n_VersionSoftware_Mensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Validador/Version");
                                if (n_VersionSoftware_Mensaje != null) n_Software_Mensaje.RemoveChild(n_VersionSoftware_Mensaje);
                                aux_xml = doc.CreateNode(XmlNodeType.Element, "CodigoADESFA", null);
                                aux_xml.InnerText = "0";
                                n_Software_Mensaje.PrependChild(aux_xml);

                                n_Software_Mensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Prestador");
                                aux_xml = doc.CreateNode(XmlNodeType.Element, "CodigoADESFA", null);
                                aux_xml.InnerText = "0";
                                n_Software_Mensaje.PrependChild(aux_xml);

                                // Tipo and EsProvisorio are emptied rather than removed;
                                // Credencial must contain EsProvisorio or this throws.
                                n_Software_Mensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Formulario");
                                if (n_Software_Mensaje != null) n_Software_Mensaje["Tipo"].InnerText = "";

                                n_Software_Mensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Credencial");
                                n_Software_Mensaje["EsProvisorio"].InnerText = "";
                                n_VersionSoftware_Mensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Credencial/Version");
                                if (n_VersionSoftware_Mensaje != null) n_Software_Mensaje.RemoveChild(n_VersionSoftware_Mensaje);


                                XmlNode n_EncabezadoReceta = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta");
                                XmlNode n_Beneficiario_EncabezadoReceta = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Beneficiario");
                                XmlNode n_Financiador_EncabezadoReceta = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Financiador");

                                aux_xml = doc.CreateNode(XmlNodeType.Element, "CodigoADESFA", null);
                                aux_xml.InnerText = "0";
                                n_Financiador_EncabezadoReceta.PrependChild(aux_xml);

                                // For 490220, Financiador is detached and reinserted directly
                                // before Beneficiario; InsertBefore requires Beneficiario to be a
                                // child of EncabezadoReceta.
                                if (CodAccion == "490220" && n_Beneficiario_EncabezadoReceta != null && n_Financiador_EncabezadoReceta != null)
                                {
                                    n_EncabezadoReceta.RemoveChild(n_Financiador_EncabezadoReceta);
                                    n_EncabezadoReceta.InsertBefore(n_Financiador_EncabezadoReceta, n_Beneficiario_EncabezadoReceta);
                                }

                                var n_DetalleReceta = doc.SelectSingleNode("/MensajeADESFA/DetalleReceta");

                                if (n_DetalleReceta != null)
                                {
                                    // Every child of DetalleReceta is cast to XmlElement, so a
                                    // comment or text node there throws InvalidCastException and
                                    // ends in an error reply.
                                    foreach (XmlElement hijos in n_DetalleReceta.ChildNodes)
                                    {
                                        for (int i = 0; i < hijos.ChildNodes.Count; i++)
                                        {
                                            // After a removal i is decremented so the node that
                                            // slid into slot i is checked next; e.g. [A,
                                            // CodAccion, B] at i=1 becomes [A, B], i goes to 0 and
                                            // then 1, which checks B.
                                            var subhijo = hijos.ChildNodes[i];
                                            if (subhijo.Name == "ExcepcionPrescripcion")
                                            {
                                                hijos.RemoveChild(subhijo);
                                                i--;
                                            }
                                            if (subhijo.Name == "CodConflicto")
                                            {
                                                hijos.RemoveChild(subhijo);
                                                i--;
                                            }
                                            if (subhijo.Name == "CodIntervencion")
                                            {
                                                hijos.RemoveChild(subhijo);
                                                i--;
                                            }
                                            if (subhijo.Name == "CodAccion")
                                            {
                                                hijos.RemoveChild(subhijo);
                                                i--;
                                            }

                                        }
                                    }
                                }

                                // The edited document overwrites the input, and the backup is then
                                // replaced by it; Delete comes first because the Copy that follows
                                // does not overwrite.
                                doc.Save(strRutaFull);

                                File.Delete(string.Format("{0}\\{1}", dirBackup.FullName, strRutaName));
                                File.Copy(strRutaFull, string.Format("{0}\\{1}", dirBackup.FullName, strRutaName));

                                DondeEstoy = "4";
                                ClassConcentrador31PamiNroBenef concentrador = new ClassConcentrador31PamiNroBenef();
                                string sArchivoNameXML = Path.GetFileName(strRutaFull);
                                // Takes the file name, the edited input path and the target path
                                // in dirRta; the response file comes from the concentrator, which
                                // is why result stays empty on this route.
                                concentrador.primer_paso_XmlValida(sArchivoNameXML, strRutaFull, Path.Combine(dirRta.FullName, sArchivoNameXML));
                                DondeEstoy = "5";
                                try { File.Delete(strRutaFull); }
                                catch (Exception ex) { }
                            }
                            else if (Financiador == "119302")
                            {
                                // The 119302 route serializes, reads back and deletes the input
                                // like the IOSFA route, then calls ValidarRecetaHandlerClient.
                                DondeEstoy = "3";
                                doc.Save(strRutaFull);

                                DondeEstoy = "4";
                                reader = new StreamReader(strRutaFull);
                                archivo_xml = reader.ReadToEnd();
                                reader.Close();
                                DondeEstoy = "5";
                                try { File.Delete(strRutaFull); }
                                catch (Exception ex) { }

                                ValidarRecetaHandlerClient vals = new ValidarRecetaHandlerClient();

                                // A new behavior per file, added before the call, so Respuesta
                                // holds this call's raw reply and no earlier one.
                                CProcessAuthenticationBehavior acb = new CProcessAuthenticationBehavior();
                                vals.Endpoint.Behaviors.Add(acb);

                                if (EsAnulacion)//Si es Anulacion, usa otro servicio.
                                {
                                    result = vals.anularReceta(archivo_xml);
                                }
                                else
                                {
                                    result = vals.validarReceta(archivo_xml);
                                }

                                // The typed return value is replaced by text cut from the raw
                                // reply, from the first "&lt;" up to "</s-gensym3>" and then
                                // decoded, e.g. "&lt;Rta&gt;ok&lt;/Rta&gt;</s-gensym3>" gives
                                // "<Rta>ok</Rta>"; if either marker is missing, Substring throws
                                // and an error reply is written.
                                string tempString = acb.Respuesta.Substring(acb.Respuesta.IndexOf("&lt;"));
                                tempString = tempString.Substring(0, tempString.IndexOf("</s-gensym3>"));
                                tempString = tempString.Replace("&lt;", "<");
                                tempString = tempString.Replace("&gt;", ">");
                                result = tempString;
                            }
                            else
                            {
                                // A missing CODIGO setting gives null here, and the numeric parse
                                // below then throws, which ends in an error reply.
                                string CodigoFinanciador = ObtenerCodigoFinanciador(Financiador, strRutaName);

                                // nodo still refers to EncabezadoMensaje/Validador, which must
                                // contain Version for these two codes.
                                if (Financiador == "PROVINCIA" || Financiador == "PREVENCION")
                                {
                                    nodo["Nombre"].InnerText = "444";
                                    nodo["Version"].InnerText = CodigoFinanciador;
                                }
                                else if (CodigoFinanciador == "172" || CodigoFinanciador == "127" || CodigoFinanciador == "1614" || Int32.Parse(CodigoFinanciador) > 2000)
                                {
                                    // Codes 172, 127, 1614 or above 2000 replace the Financiador
                                    // Codigo, e.g. "2500" gives Codigo "2500"; a non-numeric code
                                    // other than the three listed throws FormatException.
                                    nodo = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Financiador");
                                    nodo["Codigo"].InnerText = CodigoFinanciador;
                                }
                                else
                                {
                                    // Other numeric codes go into the Validador Nombre instead,
                                    // e.g. "150" gives Nombre "150".
                                    nodo["Nombre"].InnerText = CodigoFinanciador;
                                }

                                DondeEstoy = "3";

                                // Appends a second Validador with Nombre "MIDERIO" after any
                                // existing one in EncabezadoMensaje.
                                if (Financiador == "GALENOART")
                                {
                                    var n_msg = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje");

                                    XmlElement n_validador = doc.CreateElement("Validador");

                                    XmlElement n_Nombre = doc.CreateElement("Nombre");
                                    n_Nombre.InnerText = "MIDERIO";

                                    n_validador.AppendChild(n_Nombre);
                                    n_msg.AppendChild(n_validador);
                                }

                                // Every Item must have a Diagnostico child, or the
                                // NullReferenceException ends in an error reply.
                                if (Financiador == "OSPBB")
                                {
                                    var n_msg = doc.SelectNodes("/MensajeADESFA/DetalleReceta/Item");
                                    foreach(XmlNode nn_msg in n_msg)
                                    {
                                        var n_diagnostico = nn_msg.SelectSingleNode("Diagnostico");
                                        n_diagnostico.InnerText = "Otro";
                                    }
                                }

                                // XmlWriter with this encoding writes the declaration as
                                // encoding="utf-8", exactly the text the Replace below removes
                                // before the document is put inside the envelope.
                                XmlWriterSettings Settings = new XmlWriterSettings { Indent = true };
                                Settings.Encoding = new UTF8Encoding(false);
                                using (XmlWriter writer = XmlWriter.Create(strRutaFull, Settings))
                                {
                                    doc.Save(writer);
                                }

                                DondeEstoy = "4";
                                reader = new StreamReader(strRutaFull);
                                archivo_xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n"
                                + "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"\r\n"
                                + "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"\r\n"
                                + "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\r\n"
                                + "<soapenv:Body>\r\n<validar>\r\n"
                                + reader.ReadToEnd().Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "")
                                + " </validar>\r\n"
                                + "</soapenv:Body></soapenv:Envelope>";
                                reader.Close();
                                DondeEstoy = "5";
                                try { File.Delete(strRutaFull); }
                                catch (Exception ex) { }

                                // PROVINCIA, GALENOART and PREVENCION share one address key; the
                                // input file has already been deleted at this point.
                                String strLocation = ObtenerValidador(Financiador, strRutaName);

                                // A missing or empty address has already been reported; the next file follows.
                                if (String.IsNullOrEmpty(strLocation))
                                {
                                    continue;
                                }

                                DondeEstoy = "6";
                                // These ServicePointManager settings are process-wide and apply to
                                // every later HTTP connection, not just this post; the callback
                                // accepts a certificate only when there are no SSL policy errors.
                                ServicePointManager.Expect100Continue = false;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;


                                // Plain string replacement only matches a root tag written exactly
                                // as "<MensajeADESFA>" with no attributes; OSPICAL and OSPBB get
                                // 3.1, all others 2.0.
                                if (Financiador == "OSPICAL" || Financiador == "OSPBB")
                                {
                                    archivo_xml = archivo_xml.Replace("<MensajeADESFA>", "<MensajeADESFA version=\"3.1\">");
                                }
                                else
                                {
                                    archivo_xml = archivo_xml.Replace("<MensajeADESFA>", "<MensajeADESFA version=\"2.0\">");
                                }

                                result = SetHTTPGet.HTTPpost.HttpPost(strLocation, archivo_xml);
                                DondeEstoy = "7";
                                // An empty or null reply body is reported as a server error
                                // through the catch below.
                                if (String.IsNullOrEmpty(result))
                                {
                                    throw new Exception("Error interno del servidor (500)");
                                }

                                // Moves the Rta block in front of the first TipoMsj: after
                                // decoding, it is cut from <Rta> through </NroReferencia> when
                                // that closes after <Rta>, otherwise through </Rta>; 16 and 6 are
                                // the lengths of those closing tags. E.g.
                                // "<TipoMsj>x</TipoMsj><Rta>ok</Rta>" becomes
                                // "<Rta>ok</Rta>\r\n<TipoMsj>x</TipoMsj>".
                                result = result.Replace("&lt;", "<");
                                result = result.Replace("&gt;", ">");
                                int n_rta = result.IndexOf("<Rta>");
                                int n_rta_fin = result.IndexOf("</NroReferencia>");
                                string t_rta = "";
                                if (n_rta_fin == -1 || n_rta_fin < n_rta)
                                {
                                    n_rta_fin = result.IndexOf("</Rta>");
                                    t_rta = result.Substring(n_rta, (n_rta_fin + 6 - n_rta));
                                }
                                else t_rta = result.Substring(n_rta, (n_rta_fin + 16 - n_rta));
                                // Replace removes every occurrence of the cut text; a reply
                                // without <Rta> or <TipoMsj> gives index -1 and Substring or
                                // Insert throws.
                                result = result.Replace(t_rta, "");
                                n_rta = result.IndexOf("<TipoMsj>");
                                result = result.Insert(n_rta, t_rta + "\r\n");
                            }
                            // The PAMI branch has already backed up the document it sends.
                            if (!String.IsNullOrWhiteSpace(archivo_xml) && Financiador != "500807" && Financiador != "10445")
                            {
                                // The backup is overwritten with the exact string sent: the
                                // serialized document on the IOSFA and 119302 routes, the full
                                // SOAP envelope on the posted route.
                                DondeEstoy = "8.1";
                                StreamWriter sw2 = new StreamWriter(string.Format("{0}\\{1}", dirBackup.FullName, strRutaName));
                                sw2.WriteLine(archivo_xml);
                                sw2.Close();
                                DondeEstoy = "9.1";
                            }
                            if (!String.IsNullOrWhiteSpace(result))
                            {
                                // The reply file takes the input's name and overwrites any earlier
                                // reply of that name.
                                DondeEstoy = "8";
                                StreamWriter sw = new StreamWriter(string.Format("{0}\\{1}", dirRta.FullName, strRutaName));
                                sw.WriteLine(result);
                                sw.Close();
                                DondeEstoy = "9";
                            }
                        }
                        catch (Exception Ex)
                        {
                            // The error reply goes out first and the input is then deleted, so a
                            // failed file is not retried on the next scan.
                            InformarError(strRutaName, Ex);
                            try { File.Delete(strRutaFull); }
                            catch (Exception ex) { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only a failure while listing dirIda reaches here, and no reply file is written
                // for it.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Returns the RUTA address for the Financiador; a missing or empty setting writes an error
        /// reply for the file and returns null or empty, which the caller treats as skip.
        /// </summary>
        private String ObtenerValidador(String Financiador, String ArchivoXML)
        {
            if (Financiador == "PROVINCIA" || Financiador == "GALENOART" || Financiador == "PREVENCION") Financiador = "ART";
            String result = "";
            try
            {
                result = ConfigurationManager.AppSettings["RUTA" + Financiador];
                if (String.IsNullOrEmpty(result)) throw new ConfigurationErrorsException("RUTA" + Financiador);
            }
            catch (Exception Ex)
            {
                InformarError(ArchivoXML, new Exception("El Financiador '" + Financiador + "' no es valido para la autorizacion actual."));
            }
            return result;
        }

        /// <summary>
        /// The AppSettings indexer returns null for a missing key rather than throwing, so in that
        /// case no error is reported here and the caller fails on the null instead.
        /// </summary>
        private String ObtenerCodigoFinanciador(String Financiador, String ArchivoXML)
        {
            String result = "";
            try
            {
                result = ConfigurationManager.AppSettings["CODIGO" + Financiador];
            }
            catch (Exception Ex)
            {
                InformarError(ArchivoXML, new Exception("El Financiador '" + Financiador + "' no es valido para la autorizacion actual."));
            }
            return result;
        }



        /// <summary>
        /// Builds a fixed reply with CodRtaGeneral 99 whose Descripcion is the step marker and
        /// message, escaped so that, e.g., "6|a&lt;b" becomes "6|a&amp;lt;b"; it is written
        /// ISO-8859-1 to match its declaration and overwrites any reply of that name.
        /// </summary>
        private void InformarError(String ArchivoXML, Exception Ex)
        {
            String fileBody =
           "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>\r\n"
         + "<MensajeADESFA>"
         + "<EncabezadoMensaje>"
         + "<Rta><CodRtaGeneral>99</CodRtaGeneral>\r\n"
         + "\t\t\t<Descripcion>{ERROR}</Descripcion>\r\n"
         + "\t\t\t<Mensaje></Mensaje>\r\n"
         + "\t\t</Rta>\r\n"
         + "\t</EncabezadoMensaje>\r\n"
         + "</MensajeADESFA>\r\n";
            fileBody = fileBody.Replace("{ERROR}", System.Security.SecurityElement.Escape(DondeEstoy + "|" + Ex.Message));
            StreamWriter sw = new StreamWriter(string.Format("{0}\\{1}", dirRta.FullName, ArchivoXML), false, Encoding.GetEncoding("iso-8859-1"));
            sw.WriteLine(fileBody);
            sw.Close();
        }
    }

    /// <summary>
    /// Copies the whole reply message text, envelope included, into the owning behavior after each
    /// call; that text is what the 119302 route slices.
    /// </summary>
    class CProcessAuthenticationClientInspector : IClientMessageInspector
    {
        public CProcessAuthenticationBehavior CProcessAuthenticationBehavior { get; set; }
        public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
        {
            string body = reply.ToString();
            this.CProcessAuthenticationBehavior.Respuesta = body;
        }

        /// <summary>
        /// Returns no correlation state, so AfterReceiveReply receives null for it.
        /// </summary>
        public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, IClientChannel channel)
        {
            // Not needed.
            return null;
        }
    }

    /// <summary>
    /// Only ApplyClientBehavior does work; the other interface members are left empty.
    /// </summary>
    public class CProcessAuthenticationBehavior : IEndpointBehavior
    {
        public string Respuesta { get; set; }
        internal static System.Guid _authToken = System.Guid.NewGuid();

        #region IEndpointBehavior Members

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Runs when the client channel is built and registers an inspector pointing back at this
        /// instance, so replies land in this Respuesta.
        /// </summary>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            CProcessAuthenticationClientInspector inspector = new CProcessAuthenticationClientInspector();
            inspector.CProcessAuthenticationBehavior = this;
            clientRuntime.MessageInspectors.Add(inspector);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint) { }

        #endregion
    }
}
