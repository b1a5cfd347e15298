/*
 * Polls an input folder for ADESFA request XML files, rewrites each one into the shape the chosen
 * authorizer expects, and writes that authorizer's reply, or an error reply, into a reply folder
 * under the same file name. Validador reads the folder paths from the "rutas" app setting and
 * loads prestador credentials from CredencialesFarmalink.txt. It then runs a single-shot timer
 * whose handler builds a new Transaccion and calls EnviarValidacion, and restarts the timer only
 * after the handler returns. For each file, EnviarValidacion backs it up, edits and saves the XML,
 * and copies the edited text over the backup. It then deletes the input and routes the text to
 * AutorizadorIMED or AutorizadorFARMALINK by financier code and CodAccion.
 */
using System;
using System.Threading;
using System.IO;
using System.Timers;
using System.Configuration;
using System.Collections.Generic;
using ValidadorWSFARMALINK;
using System.Xml;

namespace ValidadorIMED
{
    class program
    {
        /// <summary>
        /// Starts the polling timer and blocks on a key press; the timer handler runs on
        /// thread-pool threads, so work continues only while Main is waiting here.
        /// </summary>
        static void Main(string[] args)
        {
       
            Validador validarXML = new Validador();
            validarXML.IniciarValidacion();
            Console.ReadKey();

        }
    }

    public class Transaccion
    {
        public DirectoryInfo dirIda
        {
            get;
            set;
        }
        public DirectoryInfo dirRta
        {
            get;
            set;
        }
        /// <summary>
        /// Progress marker set before each stage of EnviarValidacion, such as "2.3" or "4.1";
        /// InformarError puts it in the error reply to show which stage failed.
        /// </summary>
        public string DondeEstoy
        {
            get;
            set;
        }
        /// <summary>
        /// Handles every *.xml in dirIda in turn. A failing file gets its own error reply and the
        /// loop goes on to the next file. Any file not deleted at step "5" stays in dirIda and is
        /// picked up again on the next timer tick.
        /// </summary>
        public void EnviarValidacion(DirectoryInfo dirIda, DirectoryInfo dirRta, DirectoryInfo dirBackup, IDictionary<string, CredencialFarmalink> credencialesFarmalink)
        {
            
           
            DondeEstoy = "1";
                this.dirIda = dirIda;
                this.dirRta = dirRta;

                try
                {

                    foreach (FileInfo file in dirIda.GetFiles(@"*.xml"))
                    {
                        // The file may be gone between the directory listing and this point, so it
                        // is checked again.
                        if (file.Exists == true)
                        {
                            var strPathOrigen = file.FullName;
                            var strNameArchivo = file.Name;

        //Backup Inicio 1 de 2
                            try
                            {

                                // Keeps a raw copy first. File.Copy without overwrite throws if a
                                // backup of that name already exists; the failure is ignored, and
                                // the backup is rewritten later with the edited XML.
                                File.Copy(strPathOrigen, String.Format(@"{0}\{1}", dirBackup.FullName, strNameArchivo));

                            }
                            catch (Exception)
                            {
                            }
        //Backup Fin 1 de 2
                            try
                            {
                                DondeEstoy = "2";

                                StreamReader lector = new StreamReader(strPathOrigen);
                                string xml = lector.ReadToEnd();
                                lector.Close();
                                //Modificaiones al XML
                                XmlDocument dom = new XmlDocument();
                                // With no resolver, external DTDs or entities are not fetched
                                // while loading.
                                dom.XmlResolver = null;
                                dom.LoadXml(xml);
                                XmlNode mensajeNode = dom.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje");
                                XmlElement mCodAccion = mensajeNode["CodAccion"];
                                var CodAccion = mensajeNode["CodAccion"].InnerText;//2014-03-26
 
                                // Strips leading zeros in the document itself, e.g. "0020010"
                                // becomes "20010"; CodAccion is then re-read so every later
                                // comparison uses the trimmed form.
                                mCodAccion.InnerText = CodAccion.TrimStart('0');//2014-03-26
                                CodAccion = mensajeNode["CodAccion"].InnerText;//2014-03-26
                                // The credential lookup below uses this value as read, before the
                                // zero trimming at "2.2". The first field of each
                                // CredencialesFarmalink.txt line must therefore match the code
                                // exactly as it appears in the incoming file.
                                var CUIT = dom.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Prestador/Codigo").InnerText;
                                XmlNode recetaNodo = dom.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Financiador");
                                // Writes the whitespace-trimmed code back into the document and
                                // parses it. A non-numeric value raises FormatException, whose
                                // bare message becomes the whole reply.
                                int financiador = Convert.ToInt32(recetaNodo["Codigo"].InnerText = recetaNodo["Codigo"].InnerText.Trim());
                                DondeEstoy = "2.1";

                                // Financier 4301, 4302 or any code from 5000 to 5999 sends the
                                // request to AutorizadorIMED. Every other code, e.g. 6000, goes to
                                // AutorizadorFARMALINK and gets the edits in the ventaNoReceta
                                // branch.
                                bool receta = ((financiador == 4301) || (financiador == 4302) || ((financiador >= 5000) && (financiador <= 5999)));
                                bool ventaNoReceta = !receta;
                                recetaNodo = dom.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Credencial");
                                var Plan = recetaNodo["Plan"].InnerText;
                                XmlElement CPlan = recetaNodo["Plan"];
                                // Drops leading zeros of the plan, e.g. "007" becomes "7".
                                CPlan.InnerText = Plan.TrimStart('0');
                                // For every action except 20010, an existing EsProvisorio flag is
                                // forced to "N".
                                if (CodAccion != "20010")
                                {
                                    if (recetaNodo.SelectSingleNode("EsProvisorio") != null)
                                        recetaNodo["EsProvisorio"].InnerText = "N";
                                }
                                DondeEstoy = "2.2";
                                recetaNodo = dom.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Prestador");
                                var Cuit = recetaNodo["Codigo"].InnerText;
                                XmlElement CCuit = recetaNodo["Codigo"];
 
                                // Trims the prestador code in the document, e.g. "00123" becomes
                                // "123"; the Cuit element must exist or the next line throws.
                                Cuit = CCuit.InnerText = Cuit.TrimStart('0').Trim();
                                recetaNodo["Cuit"].InnerText = "0";
                                DondeEstoy = "2.3";
                                if (ventaNoReceta)
                                {
                                    // For 20010 the header is set to message version 2.0 and the
                                    // SetCaracteres and Validador/Version elements are dropped.
                                    // For 490120 a version="3.1.0" attribute is set on the root
                                    // instead.
                                    if (CodAccion == "20010")
                                    {
                                        recetaNodo = dom.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje");
                                        recetaNodo["VersionMsj"].InnerText = "2.0";
                                        RemoveXmlChild(recetaNodo, "SetCaracteres");
                                        recetaNodo = dom.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje/Validador");
                                        RemoveXmlChild(recetaNodo, "Version");
                                    }
                                    else
                                        if (CodAccion == "490120")
                                        {
                                            XmlAttribute attrVersion = dom.CreateAttribute("version");
                                            attrVersion.Value = "3.1.0";
                                            recetaNodo = dom.SelectSingleNode("/MensajeADESFA");
                                            recetaNodo.Attributes.SetNamedItem(attrVersion);
                                        }
                                    DondeEstoy = "2.4";
                                    recetaNodo = dom.SelectSingleNode("/MensajeADESFA/EncabezadoReceta");
                                    RemoveXmlChild(recetaNodo, "CoberturaEspecial");
                                    DondeEstoy = "2.5";
                                    if (CodAccion == "490120")
                                    {


                                        recetaNodo = dom.SelectSingleNode("/MensajeADESFA/EncabezadoReceta/Credencial");
                                        RemoveXmlChild(recetaNodo, "cvc2");

                                    }
                                    DondeEstoy = "2.6";
                                    // Each detail item loses the five listed children when
                                    // present; items without them are left as they are.
                                    XmlNodeList intervenciones = dom.SelectNodes("/MensajeADESFA/DetalleReceta/Item");
                                    foreach (XmlElement intervencion in intervenciones)
                                    {
                                        RemoveXmlChild(intervencion, "ExcepcionPrescripcion");
                                        RemoveXmlChild(intervencion, "CodConflicto");
                                        RemoveXmlChild(intervencion, "CodIntervencion");
                                        RemoveXmlChild(intervencion, "CodAccion");
                                        RemoveXmlChild(intervencion, "DiasTratamiento");
                                    }
                                }
                                else
                                {
                                    if (CodAccion == "20010")
                                    {
                                        recetaNodo = dom.SelectSingleNode("/MensajeADESFA/EncabezadoReceta");
                                        RemoveXmlChild(recetaNodo, "Formulario");

                                    }
                                }

        //Backup Inicio 2 de 2
                                DondeEstoy = "3";
                                recetaNodo = dom.SelectSingleNode("/MensajeADESFA/EncabezadoMensaje");
 
                                var documentoXml = new XmlWriterSettings();
                                documentoXml.Indent = true;
                                documentoXml.NewLineOnAttributes = false;
 
                                // Overwrites the input file in place with the edited, indented
                                // document.
                                using (XmlWriter writer = XmlWriter.Create(strPathOrigen, documentoXml))
                                {
                                    dom.Save(writer);
 
                                }
                                DondeEstoy = "4";
                                // Reads the saved file back, so the backup and the authorizer both
                                // get exactly the text that was written.
                                lector = new StreamReader(strPathOrigen);
                                xml = lector.ReadToEnd();
                                lector.Close();
                                if (!string.IsNullOrWhiteSpace(xml))
                                {
                                    DondeEstoy = "4.1";
                                    // StreamWriter without the append flag replaces the raw copy
                                    // from step 1 with the edited XML.
                                    StreamWriter fs = new StreamWriter(String.Format(@"{0}\{1}", dirBackup.FullName, strNameArchivo));
                                    fs.WriteLine(xml);
                                    fs.Close();
                                    DondeEstoy = "4.2";
                                }

                                DondeEstoy = "5";
        //Backup Fin 2 de 2
                                try
                                {

                                    // The input is removed before the authorizer call. Requests
                                    // are therefore not resent on later ticks, even if the call
                                    // below fails; the edited request stays only in the backup
                                    // folder.
                                    File.Delete(strPathOrigen);
                                }
                                catch (Exception)
                                {
                                }

                                string salida = "";
                                if (receta)
                                {

                                    AutorizadorIMED valida = new AutorizadorIMED();
                                    salida = valida.ValidarReceta(xml);
                                }
                                else
                                {
                                    CredencialFarmalink credencialFarmalink = null;

                                    // A prestador with no credential line ends this file with an
                                    // error reply through the catch below.
                                    if (!credencialesFarmalink.TryGetValue(CUIT, out credencialFarmalink))
                                    {
                                        throw new Exception("El prestador: " + CUIT + " no esta en el archivo: CredencialesFarmalink.txt");
                                    }

                                    AutorizadorFARMALINK valida = new AutorizadorFARMALINK(credencialFarmalink);
                                    // The trimmed CodAccion picks the call: 390020, 20010 and
                                    // 490120 each have their own method, and any other code is
                                    // sent as AutorizarRecetaVenta.
                                    if (CodAccion == "390020")
                                    {
                                        salida = valida.ConsultarRecetaVenta(xml);
                                    }
                                    else if (CodAccion == "20010")
                                    {
                                        salida = valida.AnulacionRecetaVenta(xml);
                                    }
                                    else if (CodAccion == "490120")
                                    {
                                        salida = valida.ConsultarRecetaElectronica(xml);
                                    }
                                    else
                                    {
                                        salida = valida.AutorizarRecetaVenta(xml);
                                    }
                                }
                                // An empty or whitespace reply writes nothing to dirRta.
                                if (!string.IsNullOrWhiteSpace(salida))
                                {
                                    DondeEstoy = "8";
                                    StreamWriter fs2 = new StreamWriter(String.Format(@"{0}\{1}", dirRta.FullName, strNameArchivo));
                                    fs2.WriteLine(salida);
                                    fs2.Close();
                                    DondeEstoy = "9";
                                }

                            }
                            catch (AggregateException err)
                            {
                                // Reports the inner exception instead of the AggregateException
                                // wrapper, so the reply holds the real message.
                                InformarError(strNameArchivo, err.InnerException);

                            }
                            catch (Exception err)
                            {
                                InformarError(strNameArchivo, err);
                            }
                        }//file exist
                    }//foreach
                }
                catch (Exception ex)
                {
                    // Only errors outside the per-file handling reach here, such as a failed
                    // listing of dirIda; they are printed and no reply file is made.
                    Console.WriteLine(ex.Message);
                }

        }



        //--------------------------------
        // Remove Xml Child Element
        //--------------------------------
        private static void RemoveXmlChild(XmlNode nodo, string nodeText)
        {
            if (nodo == null)
                return;

            // A bare name is a relative XPath on the child axis, so only the first direct child
            // with that name is removed; deeper matches are untouched.
            XmlNode nodeRemove = nodo.SelectSingleNode(nodeText);
            if (nodeRemove != null)
            {
                nodo.RemoveChild(nodeRemove);
            }
        }
        private void InformarError(string ArchivoXML, Exception Ex)
        {
            string xmlErrorRta = null;
            // A FormatException message is written as the reply as is, with no XML wrapper. Every
            // other exception is wrapped in an ADESFA reply with CodRtaGeneral 99.
            if (Ex is FormatException)
            {
                xmlErrorRta = Ex.Message;
            }
            else
            {
                xmlErrorRta = @"<?xml version=""1.0"" encoding=""iso-8859-1""?>
<MensajeADESFA><EncabezadoMensaje><Rta><CodRtaGeneral>99</CodRtaGeneral>
			<Descripcion>{ERROR}</Descripcion>
			<Mensaje></Mensaje>
		</Rta>
	</EncabezadoMensaje>
</MensajeADESFA>
";
                // SecurityElement.Escape turns the XML-special characters in the stage marker,
                // message and stack trace into entities. Text like "<" therefore cannot break the
                // reply document.
                xmlErrorRta = xmlErrorRta.Replace("{ERROR}", System.Security.SecurityElement.Escape(DondeEstoy + "|" + Ex.Message + Ex.StackTrace));

            }
            // The reply has the request's file name and overwrites any earlier reply, in the
            // encoding that the ADESFA reply declares.
            StreamWriter fsError = new StreamWriter(String.Format(@"{0}\{1}", dirRta.FullName, ArchivoXML), false, System.Text.Encoding.GetEncoding("iso-8859-1"));
            fsError.WriteLine(xmlErrorRta);
            fsError.Close();
            
        }

    }

    public class Validador : IDisposable
    {
        /// <summary>
        /// Single-shot timer (AutoReset false), so one pass over the folder never overlaps the
        /// next.
        /// </summary>
        private System.Timers.Timer Tiempo;
        public int SegundosDeBusqueda
        {
            get;
            set;
        }
        public bool EnEjecucion
        {
            get;
            private set;
        }
        public DirectoryInfo dirIda
        {
            get;
            set;
        }
        public DirectoryInfo dirRta
        {
            get;
            set;
        }

        public DirectoryInfo dirBackup
        {
            get;
            set;
        }
        private Object LockObjeto = new Object();
        /// <summary>
        /// Keyed by the first field of each CredencialesFarmalink.txt line; it is filled once in
        /// IniciarValidacion and shared by every Transaccion.
        /// </summary>
        private IDictionary<string, CredencialFarmalink> credencialesFarmalink = new Dictionary<string, CredencialFarmalink>();
        public Validador()
        {
            SegundosDeBusqueda = 2;
            // 2 seconds, i.e. 2 * 1000 ms, between the end of one pass and the start of the next.
            Tiempo = new System.Timers.Timer(SegundosDeBusqueda * 1000);
            Tiempo.AutoReset = false;
            Tiempo.Elapsed += new System.Timers.ElapsedEventHandler(Tiempo_Elapsed);

        }
        /// <summary>
        /// Creates the folders, loads the credentials and only then starts the timer. Any failure
        /// in these steps is rethrown, so polling never starts with missing folders or credentials.
        /// </summary>
        public void IniciarValidacion()
        {
            verificarDirectorios();
            EnEjecucion = true;
            // Re-applies the interval, so a SegundosDeBusqueda value set after construction takes
            // effect.
            Tiempo.Interval = SegundosDeBusqueda * 1000;

            try
            {
                // Makes the relative name CredencialesFarmalink.txt resolve against the program's
                // own folder.
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                var mLines = File.ReadAllLines("CredencialesFarmalink.txt");
                foreach (var linea in mLines)
                {
                    var result = linea.Split(';');
                    // Each line needs at least five ';'-separated fields, or indexing throws. A
                    // repeated first field makes Add throw; either error stops startup through the
                    // rethrow below.
                    credencialesFarmalink.Add(result[0], new CredencialFarmalink(result[0], result[1], result[2], result[3], result[4]));
                }
                
            }
            catch (Exception  ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }

            Tiempo.Start();
        }
        public void PararValidacion()
        {
            lock (LockObjeto)
            {
                // With the flag cleared, a pass already under way finishes but Tiempo_Elapsed does
                // not restart the timer.
                this.EnEjecucion = false;
            }
            if (Tiempo != null)
            {
                Tiempo.Stop();
            }
        }
        private void Tiempo_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stops the timer for the length of the pass, then restarts it only while EnEjecucion
            // is true. The wait therefore runs from the end of one pass to the start of the next.
            Tiempo.Stop();
            Transaccion t = new Transaccion();
            t.EnviarValidacion(dirIda, dirRta,dirBackup,credencialesFarmalink);
            if (EnEjecucion)
                Tiempo.Start();
        }
        private void verificarDirectorios()
        {
            // The setting is joined straight to the folder name, so it must end with a separator;
            // a setting of X\ gives X\IDA\.
            dirIda = new DirectoryInfo(obtenerPath() + @"IDA\");
            dirRta = new DirectoryInfo(obtenerPath() + @"RTA\");
            dirBackup = new DirectoryInfo(obtenerPath() + @"BKP\");
            crearDirectorios();
            if (dirIda == null || dirRta == null || dirBackup == null || !dirIda.Exists || !dirRta.Exists || !dirBackup.Exists)
                throw new IOException("Directorios \\VALIDA\\IMED\\IDA y \\VALIDA\\IMED\\RTA no creados!");
        }
        private void crearDirectorios()
        {
            if (dirIda.Exists == false)
            {
                // DirectoryInfo keeps its Exists value from before Create. Building a new instance
                // makes the check in verificarDirectorios see the created folder.
                dirIda.Create();
                dirIda = new DirectoryInfo(obtenerPath() + @"IDA\");

            }
            if (dirRta.Exists == false)
            {
                dirRta.Create();
                dirRta = new DirectoryInfo(obtenerPath() + @"RTA\");

            }
            if (dirBackup.Exists == false)
            {
                dirBackup.Create();
                dirBackup = new DirectoryInfo(obtenerPath() + @"BKP\");

            }
        }
        public string obtenerPath()
        {
            return ConfigurationManager.AppSettings["rutas"];
        }
        public void Dispose()
        {
            // Stops polling before releasing the timer, so no tick restarts it after disposal.
            PararValidacion();
            if (Tiempo != null)
            {
                Tiempo.Dispose();
                Tiempo = null;
            }
        }
    }

}
