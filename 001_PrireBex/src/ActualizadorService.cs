/*
 * Starts and stops the transfer checker held by ServiceLocator. Ejecutar starts it only when it is
 * not already checking, and Parar cancels it only after Ejecutar has stored it.
 */
using PrireBex.Infrastructure;
using PrireBex.Services;
using System;

namespace PrireBex
{
    public class ActualizadorService
    {
        private ChequeadorTransferencia _Actualizador;

        public ActualizadorService()
        {
            ServiceLocator sL = new ServiceLocator();
        }

        public void Ejecutar()
        {
            try
            {
                _Actualizador = ServiceLocator.Chequeador;
                if (!_Actualizador.EstaChequeando)
                {
                    _Actualizador.ComenzarChequeo();
                }
            }
            catch (Exception Ex)
            {
                ServiceLocator.ServicioLoggeo.LoggearError(Ex);
                // FailFast ends the process at once, so no finally block or later code runs after
                // the error is logged.
                Environment.FailFast("El servicio de Actualizacion de VELRALIX no pudo iniciar!", Ex);
            }
        }

        public void Parar()
        {
            if (this._Actualizador != null)
            {
                _Actualizador.CancelarChequeo();
            }
        }
    }
}
