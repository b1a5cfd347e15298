/*
 * Logging contract: errors as exception, message or both; informational entries; and clearing the
 * record.
 */
using System;

namespace PrireBex.Infrastructure
{
    public interface IServiceLoggeo
    {
        void LoggearError(Exception Error);
        void LoggearError(string Error);
        void LoggearError(string Error, Exception Ex);
        void LoggearInformacion(string Info);
        void LimpiarRegistro();
    }
}
