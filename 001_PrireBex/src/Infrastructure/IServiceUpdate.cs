/*
 * Update contract: detect new versions, run a manual updater, restart the application.
 */
namespace PrireBex.Infrastructure
{
    public interface IServiceUpdate
    {
        bool HayNuevaVersion();
        void LlamarActualizadorManual();
        bool VerificarNuevaVersionVFPROGUP();
        void ReiniciarAplicacion();
    }
}
