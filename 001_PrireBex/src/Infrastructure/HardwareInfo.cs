/*
 * Takes a snapshot of total and available physical memory in megabytes through ComputerInfo, first
 * at construction and again on each Actualizar call.
 */
using System.Management;

using Microsoft.VisualBasic.Devices;

namespace PrireBex.Infrastructure
{
    public class HardwareInfo
    {
        ComputerInfo pcInfo = new ComputerInfo();

        #region Métodos públicos
        public HardwareInfo()
        {
            this.Actualizar();
        }

        public void Actualizar()
        {
            // Varios valores los pongo en Mega. 
            this.MemoriaRamFisica = (int)(pcInfo.TotalPhysicalMemory / (1024 * 1024));
            this.MemoriaRamFisicaLibre = (int)(pcInfo.AvailablePhysicalMemory / (1024 * 1024));
        }
        #endregion

        #region Propiedades publicas
        public int MemoriaRamFisica { get; private set; }
        public int MemoriaRamFisicaLibre { get; private set; }

        public bool MemoriaFisicaInsuficiente
        {
            get
            {
                // Memory counts as insufficient when the total is under 240 MB or free memory is
                // under 15 MB, judged on the last snapshot.
                return (this.MemoriaRamFisica < 240 || this.MemoriaRamFisicaLibre < 15);
            }
        }
        #endregion
    }
}
