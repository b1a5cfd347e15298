/*
 * Rewrites each XML message in the IDA folder, backs it up, sends it to an external validator and
 * writes the reply under the same file name in the RTA folder. EnviarValidacion handles each file
 * in turn: it normalises header fields in place, saves the file, reads it back, stores that text
 * in the backup folder, deletes the input, and then calls Anular or Autorizar. Any failure in
 * those steps is passed to InformarError, which writes an XML error reply naming the last reached
 * stage. Codificacion supplies the encoding used for every read and for the backup write.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Configuration;

namespace ValidadorBRAVOTIX
{
    public class Transaccion
    {
        /// <summary>
        /// Stage label set before each step; InformarError puts it in front of the exception
        /// message, so an error reply shows how far the file got.
        /// </summary>
        public string DondeEstoy { get; set; }
        public DirectoryInfo dirIda { get; set; }
        /// <summary>
        /// Kept on the instance because InformarError writes its reply into this folder.
        /// </summary>
        public DirectoryInfo dirRta { get; set; }

        public void EnviarValidacion(DirectoryInfo dirIda, DirectoryInfo dirRta, DirectoryInfo dirBackup)
        {
            DondeEstoy = "1";
            this.dirIda = dirIda;
            this.dirRta = dirRta;
            try
            {
                // Each file has its own try block, so one bad message does not stop the rest; a
                // failure to list the folder falls to the outer catch and is only printed to the
                // console.
                foreach (FileInfo archivo in dirIda.GetFiles("*.xml"))
                {
                    if (archivo.Exists)
                    {
                        string ruta = archivo.FullName;
                        string nombre = archivo.Name;
                        try
                        {
                            // File.Copy without overwrite throws when a backup of that name
                            // already exists; the empty catch ignores it, and the backup is
                            // replaced with the rewritten text further down.
                            File.Copy(ruta, string.Format("{0}\\{1}", dirBackup.FullName, nombre));
                        }
                        catch (Exception) { }
                        try
                        {
                            DondeEstoy = "2"; // leo el XML
                            StreamReader sr = new StreamReader(ruta, Codificacion(ruta));
                            string mensajeOriginal = sr.ReadToEnd(); sr.Close();
                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.LoadXml(mensajeOriginal);
                            XmlNode nodoEncabezadoMensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje");
                            XmlElement CodAccion = nodoEncabezadoMensaje["CodAccion"];
                            // A missing EncabezadoMensaje or CodAccion makes this dereference
                            // throw, which produces an error reply for the file; an all-zero value
                            // such as "000" becomes empty.
                            CodAccion.InnerText = nodoEncabezadoMensaje["CodAccion"].InnerText.TrimStart('0'); //Si tenia "020" lo pasa a "20"

                            // Compared after the zeros are trimmed, so "020010" also selects
                            // Anular.
                            bool esAnulacion = nodoEncabezadoMensaje["CodAccion"].InnerText == "20010";
                            XmlNodeList elemList = doc.GetElementsByTagName("EncabezadoMensaje"); //FIJA LA VERSION EN 3
                            foreach (XmlElement elem in elemList)
                            {
                                XmlNodeList VerMensajeLista = elem.GetElementsByTagName("VersionMsj");
                                // The indexer returns null on an empty list, so a missing
                                // VersionMsj is appended as the last child of the header.
                                if (VerMensajeLista[0] == null)
                                {
                                    XmlNode nodoAEditar = doc.CreateNode(XmlNodeType.Element, "VersionMsj", null);
                                    nodoAEditar.InnerText = "3";
                                    elem.AppendChild(nodoAEditar);
                                }
                                else
                                {
                                    VerMensajeLista[0].InnerText = "3";
                                }
                            }
                            // CodigoPrestador puede venir con ceros adelante!!
                            nodoEncabezadoMensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Prestador");
                            string CodigoPrestador = nodoEncabezadoMensaje["Codigo"].InnerText;
                            XmlElement CodigoP = nodoEncabezadoMensaje["Codigo"];
                            // The chained assignment updates both the local and the element;
                            // trimming zeros before spaces matters, e.g. "00123 " gives "123 " and
                            // then "123", while " 00123" would keep its zeros.
                            CodigoPrestador = CodigoP.InnerText = CodigoPrestador.TrimStart('0').Trim();

                            // Le quitan los espacios del final al código del financiador, lo que causa errores en la validación
                            nodoEncabezadoMensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Financiador");
                            nodoEncabezadoMensaje["Codigo"].InnerText = nodoEncabezadoMensaje["Codigo"].InnerText.Trim();

                            nodoEncabezadoMensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Credencial");
                            string Plan = nodoEncabezadoMensaje["Plan"].InnerText;
                            XmlElement CPlan = nodoEncabezadoMensaje["Plan"];
                            // Only leading zeros go, e.g. "007" becomes "7" and "000" becomes
                            // empty.
                            CPlan.InnerText = Plan.TrimStart('0');

                            DondeEstoy = "3"; // creo el atributo VERSION
                            XmlAttribute atributoVer = doc.CreateAttribute("version");
                            atributoVer.Value = "3.1.0";
                            nodoEncabezadoMensaje = doc.SelectSingleNode("/MensajeADESFA");
                            // SetNamedItem replaces any version attribute already on the root.
                            nodoEncabezadoMensaje.Attributes.SetNamedItem(atributoVer);

                            //Setea el validador
                            nodoEncabezadoMensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Validador");
                            // Throws if the Validador element or its Nombre child is missing.
                            nodoEncabezadoMensaje["Nombre"].InnerText = "Observer";

                            //Sólo para confirmación, pone el número de referencia del reclamado en el encabezado de la receta
                            nodoEncabezadoMensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje");
                            if (!esAnulacion && nodoEncabezadoMensaje["NroReferencia"] != null)
                            {
                                // The trimmed value is written back, so the header keeps the
                                // trimmed text even when it is not moved.
                                string nroReferencia = nodoEncabezadoMensaje["NroReferencia"].InnerText = nodoEncabezadoMensaje["NroReferencia"].InnerText.TrimEnd();
                                if (!String.IsNullOrWhiteSpace(nroReferencia))
                                {
                                    //mueve el nro de referencia del reclamado y lo pone en la receta
                                    nodoEncabezadoMensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoReceta");
                                    XmlElement reclamoNroR = doc.CreateElement("NroReferencia");
                                    reclamoNroR.InnerText = nroReferencia;
                                    // Added as the last child of EncabezadoReceta.
                                    nodoEncabezadoMensaje.AppendChild(reclamoNroR);
                                    //elimina el nro referencia del encabezado del prestador
                                    nodoEncabezadoMensaje = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje");
                                    XmlNode aBorrar = doc.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/NroReferencia");
                                    // Removes only the first NroReferencia under
                                    // EncabezadoMensaje.
                                    nodoEncabezadoMensaje.RemoveChild(aBorrar);
                                    //ponemos el código del renglón en 1
                                    nodoEncabezadoMensaje = doc.SelectSingleNode("/MensajeADESFA/CoberturasAdicionales/CoberturaAdicional/Orden");
                                    if (nodoEncabezadoMensaje != null)
                                    {
                                        nodoEncabezadoMensaje.InnerText = "1";
                                    }
                                }
                            }

                            // The message is saved before it is read back, so the backup and the
                            // validator both get the rewritten text rather than the text first
                            // read.
                            doc.Save(ruta);     //sobreescribo con los cambios                      
                            DondeEstoy = "4";            //hago el backup y elimino el archivo original en la raiz de ida
                            Encoding codificacion = Codificacion(ruta);
                            sr = new StreamReader(ruta, codificacion);
                            mensajeOriginal = sr.ReadToEnd(); sr.Close();
                            // When the reread text is blank, the backup keeps whatever the earlier
                            // File.Copy left.
                            if (!String.IsNullOrWhiteSpace(mensajeOriginal))
                            {
                                DondeEstoy = "4.1";
                                // Passing false replaces the copied file, so the backup ends up
                                // holding the rewritten message in the file's own encoding.
                                StreamWriter sw = new StreamWriter(String.Format("{0}\\{1}", dirBackup.FullName, nombre), false, codificacion);
                                sw.WriteLine(mensajeOriginal);
                                sw.Close();
                                DondeEstoy = "4.2";
                            }
                            DondeEstoy = "5";
                            // Deleted before validation so the next pass does not pick the file up
                            // again. If deletion fails, nothing is sent: the error reply is written
                            // and the file is processed on the next pass.
                            File.Delete(ruta);

                            //EJECUTO LA VALIDACION
                            string clavePrestador = ConfigurationManager.AppSettings["clavePrestador"];
                            // Built for each file with the clavePrestador app setting.
                            ValidadorVELRONO_VELVIDEX.Validador Validar = new ValidadorVELRONO_VELVIDEX.Validador(clavePrestador);
                            string mensajeRespuesta = "";
                            if (esAnulacion)
                            {
                                mensajeRespuesta = Validar.Anular(mensajeOriginal);
                            }
                            else
                            {
                                mensajeRespuesta = Validar.Autorizar(mensajeOriginal);
                            }

                            // A blank reply writes nothing to RTA; the input file is already
                            // deleted by this point.
                            if (!string.IsNullOrWhiteSpace(mensajeRespuesta))
                            {
                                DondeEstoy = "8";
                                // No encoding is given, so the reply is written as UTF-8 without a
                                // byte order mark, whatever the message declares.
                                StreamWriter sw = new StreamWriter(String.Format("{0}\\{1}", dirRta.FullName, nombre));
                                sw.WriteLine(mensajeRespuesta);
                                sw.Close();
                                DondeEstoy = "9";
                            }
                        }
                        catch (Exception ex)
                        {
                            // The error reply takes the input's file name, so it lands where a
                            // normal reply would.
                            InformarError(nombre, ex);
                        }
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        private void InformarError(string ArchivoXML, Exception Ex)
        {
            string res = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>\r\n" +
                "<MensajeADESFA><EncabezadoMensaje><Rta><CodRtaGeneral>99</CodRtaGeneral>\r\n" +
                "\t\t\t<Descripcion>{ERROR}</Descripcion>\r\n" +
                "\t\t\t<Mensaje></Mensaje>\r\n" +
                "\t\t</Rta>\r\n" +
                "\t</EncabezadoMensaje>\r\n" +
                "</MensajeADESFA>\r\n";
            // Escape turns characters such as < and & into entities, so the stage and exception
            // text cannot break the reply's XML.
            res = res.Replace("{ERROR}", System.Security.SecurityElement.Escape(DondeEstoy + "|" + Ex.Message));
            // Passing false overwrites any reply already written under the same name; the text is
            // written in the encoding that the reply declares.
            StreamWriter sw = new StreamWriter(String.Format("{0}\\{1}", dirRta.FullName, ArchivoXML), false, Encoding.GetEncoding("iso-8859-1"));
            sw.WriteLine(res);
            sw.Close();
        }

        /// <summary>
        /// The encoding that the XML file declares (UTF-8 when it declares none), so that its text is
        /// read and written back as the file holds it.
        /// </summary>
        private static Encoding Codificacion(string ruta)
        {
            using (var lector = new XmlTextReader(ruta))
            {
                lector.XmlResolver = null;
                lector.MoveToContent();
                // A BOM-less UTF8Encoding is returned in place of the reader's, so the backup
                // write adds no byte order mark.
                return lector.Encoding is UTF8Encoding ? new UTF8Encoding(false) : lector.Encoding;
            }
        }
    }
}
