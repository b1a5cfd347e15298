using vFrmFact.Model;

namespace vFrmFact.Services
{
    /// <summary>
    /// Raised by ServiceManejoCHICHE with the whole screen state after each foreground event.
    /// </summary>
    public delegate void CambioDatosPantallaDelegate(object sender, Pantalla DatosPantalla);
}
