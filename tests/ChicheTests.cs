/*
 * Checks, through one fixed-width record written to the CHICHE file, that ServiceManejoPID reads
 * the record into ArchivoCHICHE only when it changes. It also checks that when focus moves between
 * terminal windows by process id and comes back, the record last seen for that window is put back
 * and read again.
 */
using System.IO;
using System.Text;
using DHAGeneral.Archivos.ViewModel;
using vFrmFact.Model;
using vFrmFact.Services;
using Xunit;

namespace Tests
{
    /// <summary>The CHICHE record the terminal writes, read by the overlay per terminal window.</summary>
    [Collection("Servidores")]
    public class ChicheTests
    {
        private readonly string archivo;

        public ChicheTests(Velralix velralix)
        {
            archivo = Path.Combine(velralix.Raiz, "C:", "JHA", "CHICHE");
            Directory.CreateDirectory(Path.GetDirectoryName(archivo));
        }

        /// <summary>A record as the terminal writes it: fixed columns, code page 437, CR LF.</summary>
        private void Terminal(string tipo, string renglon, string precio, string nombre, string ventasEnero, string total1)
        {
            // The record is 1053 spaces plus CR LF, which makes 1055 characters, one byte each in
            // code page 437.
            var registro = new StringBuilder(new string(' ', 1053) + "\r\n");
            // Overwrites in place, removing as many characters as it inserts, so the record length
            // never changes, and an empty value changes nothing.
            void Poner(int posicion, string valor) { registro.Remove(posicion, valor.Length).Insert(posicion, valor); }
            Poner(0, tipo);
            Poner(2, renglon);
            Poner(9, precio);
            Poner(33, "631222-2");
            Poner(43, nombre);
            Poner(241, ventasEnero);
            // 765 + 36 is column 801.
            Poner(765 + 36, total1);
            File.WriteAllBytes(archivo, Encoding.GetEncoding(437).GetBytes(registro.ToString()));
        }

        [Fact]
        public void LeeElRegistroYRecuerdaElDeCadaVentana()
        {
            Terminal("TD", "051040", "1234,50", "AMOXIDAL 500 MG.COMP.x 16", "    12", "Total Importe  Tique       40,27");
            var chiche = new ArchivoCHICHE();
            var pid = new ServiceManejoPID(chiche);

            pid.TieneFocoPID(100);
            Assert.True(pid.LeerCHICHE());
            // The decimal comma in "1234,50" is read as 1234.50.
            Assert.Equal(1234.50m, chiche.Precio);
            Assert.Equal("AMOXIDAL 500 MG.COMP.x 16", chiche.RenglonNombre);
            Assert.Equal(new[] { 5, 10, 40 }, new[] { chiche.PosicionRenglon.Linea, chiche.PosicionRenglon.Posicion, chiche.PosicionRenglon.Tamano });
            Assert.Equal(12, chiche.VendidasEnMes(0));
            Assert.True(chiche.EsTotalesDerecha && !chiche.EsVendidasNulo && chiche.EsCoberturaNulo);
            chiche.CargarRenglonesTotalesDerecho();
            Assert.Equal("Total Importe  Tique       40,27", chiche.TotalesDerechoTotal1.TextoCompleto);
            Assert.Equal(TotalesCuadroDerecho.TipoRenglon.Nada, chiche.TotalesDerechoTotal2.Renglon);
            // A second read with the file unchanged reports nothing new.
            Assert.False(pid.LeerCHICHE());
            string primera = pid.Memoria;

            // Another terminal window takes the focus and writes its own record.
            Terminal("SC", "", "", "", "", "");
            pid.TieneFocoPID(200);
            Assert.True(pid.LeerCHICHE());
            // An empty renglón leaves no row position.
            Assert.Null(chiche.PosicionRenglon);
            Assert.True(chiche.EsSinCobertura && chiche.EsPrecioNulo && chiche.EsVendidasNulo);

            // Back on the first window: its last record is written back and read again.
            pid.TieneFocoPID(100);
            Assert.True(pid.LeerCHICHE());
            // Although the file now holds the SC record, window 100 gets back exactly the memory
            // it had before.
            Assert.Equal(primera, pid.Memoria);
            Assert.Equal("AMOXIDAL 500 MG.COMP.x 16", chiche.RenglonNombre);
            chiche.CerrarArchivo();
        }
    }
}
