using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Net;

namespace ValidadorMIDERIO
{
    /// <summary>
    /// Each step calls the next one, so primer_paso_XmlValida runs the whole exchange; state passes
    /// between steps through the fields.
    /// </summary>
    class ClassConcentrador31PamiNroBenef
    {
        private String _nombreConvenio = "";
        private String pathIda;
        private string pathRta;
        private string pathBkp;
        private string pathOpf;
        private String _fullpath;
        private String _nombreArchivo;
        private String _urlValidador;
        private String _idconvenio;
        private String _codigoPami;
        bool viene_con_letra;
        String conv_con_letra = "";
        private String _xmlstring;
        private String _xmlstringRta;
        private String _xmlstringRtaOriginal;

        public ClassConcentrador31PamiNroBenef()
        {
        }


        public void primer_paso_XmlValida(String name, String fullpath, String pathRta)
        {
            _fullpath = fullpath;
            this.pathRta = pathRta;

            _xmlstring = File.ReadAllText(_fullpath);
            // Only this exact spelling, with double quotes and single spaces, is rewritten.
            _xmlstring = _xmlstring.Replace("<MensajeADESFA version=\"3.1\">", "<MensajeADESFA version=\"3.1.0\">");
            // Drops the last four characters, e.g. "receta.xml" becomes "receta". Names shorter
            // than four characters throw.
            _nombreArchivo = name.Substring(0, name.Length - 4);
            segundo_paso_XmlValida();
        }


        public void segundo_paso_XmlValida()
        {
            
            _codigoPami = buscar_nodo("", _xmlstring, "Prestador", "Codigo");
            // Round-tripping through Int32 drops leading zeros ("007" becomes "7"). An empty or
            // non-numeric code throws FormatException.
            _idconvenio = Convert.ToInt32(buscar_nodo("", _xmlstring, "Financiador", "Codigo")).ToString();
            _urlValidador = "http://soap.validador.example";
            cuarto_paso_XmlValida();
        }


        public void cuarto_paso_XmlValida()
        {

            //------------------quitando la declaracion XML
            XmlDocument xml_quitar = new XmlDocument();
            xml_quitar.LoadXml(_xmlstring);
            xml_quitar = quitar_declaracion(xml_quitar);
            
            //------------- PARA EVITAR ERROR EN PRODUCCION
            //------------agregando el nodo cliente
            if (! _xmlstring.Contains("<Terminal>"))
            {
                xml_quitar = agregar_nodo("EncabezadoMensaje", "Terminal", "", xml_quitar);
                // Must run after the previous line, because Bandera is appended to the first
                // Terminal found in document order.
                xml_quitar = agregar_nodo("Terminal", "Bandera", "Cliente", xml_quitar);
            }
            
            StringWriter sw = new StringWriter();
            XmlTextWriter tx = new XmlTextWriter(sw);
            xml_quitar.WriteTo(tx);
            String strXmlSinLinea = sw.ToString();
            // Overwrites the input file with the modified document.
            xml_quitar.Save(_fullpath);

            // Holds the message without a declaration, since a declaration cannot appear inside
            // the envelope body.
            _xmlstring = strXmlSinLinea;
           
            quinto_paso_XmlValida();
        }



        public void quinto_paso_XmlValida()
        {

            //composicion del xml que se le enviara al validador
            string l1 =
           "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + Environment.NewLine;

            string l2 =
           "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" + Environment.NewLine +
    @"xmlns:xsd=""http://www.w3.org/2001/XMLSchema""" + Environment.NewLine +
    @"xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">" + Environment.NewLine;

            string l3 =
          "<soapenv:Body>" + Environment.NewLine;

            string l4 = "<validar>";//EL COMIENZO DEL TEXTO DEL XML

            //firstEncabezado y lastEncabezado para conservar el encabezado del xml
            string firstEncabezado = l1 + l2 + l3 + l4;

            string last = "</validar></soapenv:Body></soapenv:Envelope>";


            string todo = "";
            todo += firstEncabezado;
            // The message goes in as raw child elements of validar, not as escaped text.
            todo += _xmlstring; //AGREGAR XML
            todo += last;
            _xmlstring = todo;

            sexto_paso_XmlValida();
        }


        public void sexto_paso_XmlValida()
        {
            //------------------Llamado al webService del validador----
            _xmlstringRtaOriginal = HttpPost(_xmlstring, _urlValidador);

            primer_paso_rtaValida();
        }


        #region respuesta del Validador

        public void primer_paso_rtaValida()
        {
            
                //controlando si hubo error en el HttpPost
                if (_xmlstringRtaOriginal.Substring(0, 13) == "ErrorHttpPost")
                {
                    throw new Exception("ErrorHttpPost al leer la respuesta");
                }

                // _xmlstringRtaOriginal keeps the unmodified answer.
                _xmlstringRta = _xmlstringRtaOriginal;

                _xmlstringRta = arreglar_mayor_menos(_xmlstringRta);

                //-------------------quitar la parte del soap-------------
                _xmlstringRta = quitar_soap(_xmlstringRta);

                //Si nos vino el convenio con letra le devolvemos la letra
                if (viene_con_letra)
                {
                    String rutaIdConvenio = "";
                    //buscando la ruta de nodoPadre-nodoHijo

                    rutaIdConvenio = buscar_ruta_nodo("", _xmlstringRta, "Financiador", "Codigo");

                    //Reemplazar el valor encontrado por valorBuscar
                    _xmlstringRta = cambiar_un_nodo("", _xmlstringRta, rutaIdConvenio, conv_con_letra);

                }
  
          segundo_paso_rtaValida();
        }


        public void segundo_paso_rtaValida()
        {
            //-------------buscar rutas de los nodos-------------
            String rutaCodigoPrestador = buscar_ruta_nodo("", _xmlstringRta, "Prestador", "Codigo");

            String rutaEncabezadoTerminal = buscar_ruta_nodo("", _xmlstringRta, "EncabezadoMensaje", "Terminal");

            String rutaTerminalBandera = buscar_ruta_nodo("", _xmlstringRta, "Terminal", "Bandera");


            //-------------cambiar el valor del nodoHijo-------------
            XmlDocument xdOriginalNRtaValidador = new XmlDocument();
            xdOriginalNRtaValidador.LoadXml(_xmlstringRta);

            //cambiar el codigo del prestador del xml original
            XmlNode prestadorCodigo = xdOriginalNRtaValidador.SelectSingleNode(rutaCodigoPrestador);
            // Puts back the provider code that was read from the request before sending.
            prestadorCodigo.InnerText = _codigoPami;


            //----------------ELIMINAR EL NODO TERMINAL -------------
            //Si es cliente borrar el nodo terminal de la respuesta del validador
            if (_xmlstringRta.Contains("<Bandera>Cliente</Bandera>"))
            {
                XmlNode encabezadoTerminal = xdOriginalNRtaValidador.SelectSingleNode(rutaEncabezadoTerminal);

                //el objeto terminal
                XmlNode terminalBandera = xdOriginalNRtaValidador.SelectSingleNode(rutaTerminalBandera);

                //borra el nodo terminal, que es el nodo padre de la bandera
                encabezadoTerminal.ParentNode.RemoveChild(encabezadoTerminal);
            }
            //----------------FIN ELIMINAR LA TERMINAL----------------

            StringWriter sw = new StringWriter();
            XmlTextWriter tx = new XmlTextWriter(sw);
            xdOriginalNRtaValidador.WriteTo(tx);

            String strOriginalNRtaValidador = "";
            strOriginalNRtaValidador = sw.ToString();
            // Overwrites any file already at pathRta.
            xdOriginalNRtaValidador.Save(pathRta);

            _xmlstringRta = strOriginalNRtaValidador;
            //-------------FIN cambiar el valor del nodoHijo-------------

            tercer_paso_rtaValida();
        }

        public void tercer_paso_rtaValida()
        {
            string res = "";
            res +=Environment.NewLine+"-Resultado: "+ buscar_nodo("", _xmlstringRta, "Rta", "Descripcion") + Environment.NewLine
            + "-"+ buscar_nodo("", _xmlstringRta, "Rta", "Mensaje") + Environment.NewLine;


            string rutaRtaAdicional = buscar_ruta_nodo("", _xmlstringRta, "RtaAdicional", "Linea");

            //valor del nodo CodRtaGeneral

            int posI = _xmlstringRta.IndexOf("<CodRtaGeneral>") + "<CodRtaGeneral>".Length;
            int posF = _xmlstringRta.IndexOf("</CodRtaGeneral>");
            int posFmenosposI = posF - posI;
            // Example: "<CodRtaGeneral>0</CodRtaGeneral>" gives "0". If the tag is missing, the
            // length is negative and Substring throws.
            String valorNodo = _xmlstringRta.Substring(posI, posFmenosposI);

            //si el codigo es distinto de cero y la ruta de rta adicional existe se imprimen las GlaErrorDetail
            if (valorNodo != "0" && rutaRtaAdicional != "")
            {
                String Todos_los_Errores = "";

                XmlDocument xdelError = new XmlDocument();
                xdelError.LoadXml(_xmlstringRta);

                // Selects every Linea along that path, not only the first.
                XmlNodeList ListaNodos_GlaErrorDetail =
                    xdelError.SelectNodes(rutaRtaAdicional);

                Todos_los_Errores += "Errores:" + Environment.NewLine;

                foreach (XmlNode nodo in ListaNodos_GlaErrorDetail)
                {
                    //leyendo el valor del nodo
                    Todos_los_Errores += "-" + nodo.InnerText + Environment.NewLine;

                }
            }

            

            cuarto_paso_rtaValida();
        }

        public void cuarto_paso_rtaValida()
        {
            //el valor de CodAccion
            int posI = _xmlstringRta.IndexOf("<CodAccion>") + "<CodAccion>".Length;
            int posF = _xmlstringRta.IndexOf("</CodAccion>");
            int posFmenosposI = posF - posI;
            String CodigoAccion = _xmlstringRta.Substring(posI, posFmenosposI);

            //el valor del nodo CodRtaGeneral

            posI = _xmlstringRta.IndexOf("<CodRtaGeneral>") + "<CodRtaGeneral>".Length;
            posF = _xmlstringRta.IndexOf("</CodRtaGeneral>");
            posFmenosposI = posF - posI;
            String CodRtaGeneral = _xmlstringRta.Substring(posI, posFmenosposI);
        }

        #endregion
        //---------------fin respuesta del validador---------------

        //----------------------metodos de ayuda--------------------
        

        private XmlDocument quitar_declaracion(XmlDocument doc)
        {
            foreach (XmlNode child in doc)
            {
                if (child.NodeType == XmlNodeType.XmlDeclaration)
                {
                    doc.RemoveChild(child);
                }
            }

            return doc;
        }


        private String buscar_nodo(String path, String respuesta, String nodoPadre, String nodoHijo)
        {
            String nodoPadreN = nodoPadre, nodoHijoResultado = "";

            //ruta del nodo a buscar como esta en el XML (ej: Cabecera/Rta/Code)
            TextReader txtReader = new StringReader(respuesta);
            XmlTextReader hojaXml = new XmlTextReader(txtReader);
            try
            {
                while (hojaXml.Read())
                {
                    if (hojaXml.NodeType == XmlNodeType.Element && hojaXml.Name == nodoPadreN)
                    {
                        // The child is the first element with that name anywhere after the
                        // parent's start tag, not necessarily a direct child.
                        nodoPadreN = nodoHijo;
                        while (hojaXml.Read())
                        {
                            if (hojaXml.NodeType == XmlNodeType.Element && hojaXml.Name == nodoPadreN)
                            {
                                // Moves to the node after the start tag and returns its value. An
                                // empty element or one that begins with a child element gives "".
                                hojaXml.Read();
                                nodoHijoResultado += hojaXml.Value;
                                hojaXml.Close();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            // Returns "" when the pair is not found.
            return nodoHijoResultado;
        }

        //buscar ruta de un nodo
        private String buscar_ruta_nodo(String path, String respuesta, String nodoPadre, String nodoHijo)
        {

            String nodoPadreN = nodoPadre;
            String ruta = "";

            //ruta del nodo a buscar como esta en el XML (ej: Cabecera/Rta/Code)
            TextReader txtReader = new StringReader(respuesta);
            XmlTextReader hojaXml = new XmlTextReader(txtReader);
            try
            {
                while (hojaXml.Read())
                {
                    // Empty elements have no end tag, so they are never pushed; pushing them would
                    // leave their names in the path for good.
                    if (hojaXml.NodeType == XmlNodeType.Element && !hojaXml.IsEmptyElement)
                    {
                        ruta += "/" + hojaXml.Name;
                    }

                    if (hojaXml.NodeType == XmlNodeType.Element && hojaXml.Name == nodoPadreN)
                    {
                        nodoPadreN = nodoHijo;
                        while (hojaXml.Read())
                        {
                            if (hojaXml.NodeType == XmlNodeType.Element)
                            {
                                if (hojaXml.IsEmptyElement)
                                {
                                    Console.Write(hojaXml.Name + "-asd");
                                }
                                else
                                {
                                    ruta += "/" + hojaXml.Name;
                                }

                            }

                            if (hojaXml.NodeType == XmlNodeType.Element && hojaXml.Name == nodoPadreN)
                            {
                                hojaXml.Close();
                                return ruta;
                            }

                            if (hojaXml.NodeType == XmlNodeType.EndElement)
                            {
                                String VueltaParaDetras = "/" + hojaXml.Name;
                                ruta = ruta.Replace(VueltaParaDetras , "");
                            }

                        }
                    }

                    if (hojaXml.NodeType == XmlNodeType.EndElement)
                    {
                        string borrarParaVueltaParAtras = "/" + hojaXml.Name;
                        
                        //reemplazar la ultima cadena igual
                        ruta = ReplaceLastOccurrence( ruta,borrarParaVueltaParAtras,"");
                    }

                }
            }
            catch (Exception)
            {
                throw;
            }
            hojaXml.Close();
            return ruta;
        }
        private string ReplaceLastOccurrence(string Source, string Find, string Replace)
        {
            int place = Source.LastIndexOf(Find);

            // LastIndexOf returns -1 when Find is absent and Remove then throws, so Find must
            // occur in Source. Example: ("/A/B/A", "/A", "") gives "/A/B".
            return Source.Remove(place, Find.Length).Insert(place, Replace);
        }
        //fin buscar ruta de un nodo


        private XmlDocument agregar_nodo(String referencia, String nodo, String valor, XmlDocument doc)
        {
            XmlElement nuevoNodo = doc.CreateElement(nodo);
            nuevoNodo.InnerText = valor;
            // The first element named referencia must exist; the new node becomes its last child.
            XmlNode node = doc.SelectNodes("//" + referencia).Item(0);
            node.AppendChild(nuevoNodo);

            return doc;
        }


        private String cambiar_un_nodo(String path, String respuesta, String ruta, String valor)
        {
            //cambiar el valor del nodoHijo
            XmlDocument xdOriginal = new XmlDocument();
            xdOriginal.LoadXml(respuesta);


            XmlNode newValor = xdOriginal.SelectSingleNode(ruta);
            // Setting InnerText replaces all children of the node with the text.
            newValor.InnerText = valor;

            StringWriter sw = new StringWriter();
            XmlTextWriter tx = new XmlTextWriter(sw);
            xdOriginal.WriteTo(tx);
            String strOriginalNueva = sw.ToString();

            return strOriginalNueva;
            //fin cambiar el valor del nodoHijo
        }



        private String HttpPost(String parameters, String url)
        {
            //creando el request
            WebRequest webRequest = WebRequest.Create(url);

            //Propiedades del request
            webRequest.ContentType = "text/xml";
            webRequest.Method = "POST";

            //byte de los datos que mandaremos por el Request, en este caso el XmlValidacion codificado a bytes
            // (UTF-8, the encoding that the envelope declares)
            byte[] bytes = Encoding.UTF8.GetBytes(parameters);

            Stream requestStream = null;

            try
            {
                // ContentLength must be set before GetRequestStream. It is the byte count, not the
                // character count.
                webRequest.ContentLength = bytes.Length;                         //propiedad ContentLength del Request obtiene el largo de los datos que se envían en la petición.

                requestStream = webRequest.GetRequestStream();                   //propiedad GetRequestStream obtiene el stream donde se colocaran los datos a mandar
                requestStream.Write(bytes, 0, bytes.Length);                     //escribimos en el stream
            }
            catch (WebException)
            {
                throw;
            }
            finally
            {
                if (requestStream != null)
                    requestStream.Close();
            }

            //Obtenemos la respuesta
            WebResponse webResponse = webRequest.GetResponse();
            if (webResponse == null)
            { return null; }

            //Guardamos la respuesta
            StreamReader sr = new StreamReader(webResponse.GetResponseStream());
            string returnVal = sr.ReadToEnd().Trim();
            sr.Close();
            webResponse.Close();
            Console.WriteLine("Server Respondiendo...");
            return returnVal;

        }

        private String arreglar_mayor_menos(String respuesta)
        {
            String retorno = respuesta;
            retorno = retorno.Replace("&lt;", "<");
            retorno = retorno.Replace("&#13;", "");
            retorno = retorno.Replace("&gt;", ">");
            // The service returns the message escaped inside the SOAP answer. Unescaping &lt; and
            // &gt; turns it back into markup so quitar_soap can find the tags. The inner
            // declaration is dropped so that only the one added by quitar_soap remains.
            retorno = retorno.Replace("<?xml version=\"1.0\"?>", "");


            // Only full Environment.NewLine pairs are removed; a lone "\n" stays.
            return retorno.Replace(Environment.NewLine, "");
        }

        private String quitar_soap(String respuesta)
        {
            String primerEncabezado = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + Environment.NewLine;

            //contenido del xml a enviar
            int posI, posF, lngt;
            posI = respuesta.IndexOf("<MensajeADESFA");
            posF = respuesta.IndexOf("</MensajeADESFA>");
            lngt = posF - posI;
            // Cuts from the first opening tag up to, but not including, the first closing tag.
            // Example: "<a><MensajeADESFA>x</MensajeADESFA></a>" gives posI=3 and posF=19, so
            // "<MensajeADESFA>x". If either tag is missing, IndexOf returns -1 and Substring
            // throws.
            String contenido = respuesta.Substring(posI, lngt);

            contenido = primerEncabezado + contenido + "</MensajeADESFA>";

            return contenido;
        }

        //------------------------------fin metodos de ayuda--------------
    }
}
