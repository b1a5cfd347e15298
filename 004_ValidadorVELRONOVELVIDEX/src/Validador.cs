/*
 * Sends a message to a remote authorization service and returns the service's reply message,
 * either to authorize or to cancel. Each call builds a new client and new credentials that carry
 * the provider key given at construction. The client is closed or aborted whatever the outcome. A
 * reply with no message but with non-empty error text becomes an exception.
 */
using System;
using ValidadorVELRONO_VELVIDEX.WsAutorizadorAdesfa;
using System.ServiceModel;

namespace ValidadorVELRONO_VELVIDEX
{
    public class Validador
    {
        /// <summary>
        /// Set once in the constructor and copied into every request's credentials; it is never
        /// checked for null or empty.
        /// </summary>
        private string clavePrestador;

        public Validador(string clavePrestador)
        {
            this.clavePrestador = clavePrestador;
        }
        
        public string Autorizar(string mensaje)
        {
            var autorizador = CrearAutorizador();
            var solicitud = new SolicitudAutorizar();
            solicitud.Credenciales = CrearCredenciales();
            solicitud.MensajeAdesfa = mensaje;
            RespuestaAutorizar respuesta;
            // Cerrar runs in finally, so the channel is released even when the call throws, and
            // this happens before the reply is inspected.
            try
            {
                respuesta = autorizador.Autorizar(solicitud);
            }
            finally
            {
                Cerrar(autorizador);
            }

            // Only a null reply message together with some error text throws. If the text is also
            // null or empty, null goes back to the caller.
            if (respuesta.MensajeAdesfa == null && !string.IsNullOrEmpty(respuesta.Mensaje))
            {
                throw new Exception(respuesta.Mensaje);
            }

            return respuesta.MensajeAdesfa;
        }

        public string Anular(string mensaje)
        {
            var autorizador = CrearAutorizador();
            var solicitud = new SolicitudAnular();
            solicitud.Credenciales = CrearCredenciales();
            solicitud.MensajeAdesfa = mensaje;
            RespuestaAnular respuesta;
            try
            {
                respuesta = autorizador.Anular(solicitud);
            }
            finally
            {
                Cerrar(autorizador);
            }

            if (respuesta.MensajeAdesfa == null && !string.IsNullOrEmpty(respuesta.Mensaje))
            {
                throw new Exception(respuesta.Mensaje);
            }

            return respuesta.MensajeAdesfa;
        }

        private AutorizacionesAdesfaClient CrearAutorizador()
        {
            // Transport mode secures the channel at the transport level, so the endpoint address
            // must use https.
            var binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
            var address = new EndpointAddress("https://servicios-online.example/adesfa/AutorizacionesAdesfa.svc");
            var autorizador = new AutorizacionesAdesfaClient(binding, address);
            return autorizador;
        }

        /// <summary>
        /// Releases the client's channel after each call; a faulted channel can only be aborted.
        /// </summary>
        private static void Cerrar(ICommunicationObject cliente)
        {
            if (cliente.State == CommunicationState.Faulted)
                cliente.Abort();
            else
                cliente.Close();
        }

        /// <summary>
        /// Builds fresh credentials for each request.
        /// </summary>
        private Credenciales CrearCredenciales()
        {
            var credenciales = new Credenciales();
            credenciales.ClavePrestador = clavePrestador;
            credenciales.ClaveSoftwareCliente = "CLAVE_SOFTWARE_CLIENTE_PLACEHOLDER";
            credenciales.CodigoConcentrador = "true";
            return credenciales;
        }
    }
}
