/*
 * Checks that one round of the service's check loop downloads a wholesaler's offer spreadsheet
 * into H:\MAESTROS\OFERTASD.SUD. It also checks that with wrong or empty credentials no offers
 * file is written. The constructor resets the shared Velralix environment and rebuilds the site
 * folder under Servidores.Datos with an account list and an .xls sheet. Each test writes the
 * CLAVESDR records, runs one round through UnaRonda, and then looks at the offers file and the
 * site's access log.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using PrireBex;
using Xunit;

namespace Tests
{
    /// <summary>The service's check round downloads Del Sud's offers into OFERTASD.SUD.</summary>
    [Collection("Servidores")]
    public class OfertasTests
    {
        private readonly Velralix v;
        private readonly string sitio, ofertas, accesos;

        public OfertasTests(Servidores servidores, Velralix velralix)
        {
            v = velralix;
            // xUnit makes a new instance per test, so the environment is reset before every test.
            v.Reiniciar(servidores);
            sitio = Path.Combine(servidores.Datos, "drogueria.delsud.com.ar");
            // Deleting the folder first drops any accesos.log or files left by a previous test.
            if (Directory.Exists(sitio)) Directory.Delete(sitio, true);
            Directory.CreateDirectory(sitio);
            // One account per line with fields split by "|"; the CLAVESDR record must carry
            // matching values for the login to succeed.
            File.WriteAllText(Path.Combine(sitio, "cuentas.txt"), "FARM123|secreta|ADMIN\n");
            Planilla(Path.Combine(sitio, "ofertas.xls"));
            ofertas = Path.Combine(v.H, "MAESTROS", "OFERTASD.SUD");
            accesos = Path.Combine(sitio, "accesos.log");
        }

        /// <summary>The offers sheet: a header and one row per offer (barcode, discount, minimum, kind).</summary>
        private static void Planilla(string ruta)
        {
            var libro = new HSSFWorkbook();
            ISheet hoja = libro.CreateSheet("Ofertas");
            object[][] filas =
            {
                new object[] { "Codigo de barras", "Descuento", "Minimo", "Aplicacion" },
                new object[] { "7790001000015", 12.5, 3.0, "P" },
                new object[] { 779000100002.0, 5.0, 1.0, "Bonificado" },
            };
            for (int i = 0; i < filas.Length; i++)
            {
                IRow fila = hoja.CreateRow(i);
                for (int j = 0; j < filas[i].Length; j++)
                {
                    // Doubles become numeric cells and everything else text cells. This puts the
                    // barcode as text in one row and as a number in the other.
                    if (filas[i][j] is double numero) fila.CreateCell(j).SetCellValue(numero);
                    else fila.CreateCell(j).SetCellValue((string)filas[i][j]);
                }
            }
            using (FileStream salida = File.Create(ruta)) libro.Write(salida);
        }

        /// <summary>H:\MAESTROS\CLAVESDR: one 38-byte record per drugstore (user, "funcion|clave"), Del Sud second.</summary>
        private void Claves(string usuarioDelSud, string claveDelSud)
        {
            // Each record is two fields padded to 18 characters plus CRLF, 38 bytes in all.
            string Registro(string usuario, string clave) => usuario.PadRight(18) + clave.PadRight(18) + "\r\n";
            File.WriteAllText(Path.Combine(v.H, "MAESTROS", "CLAVESDR"),
                Registro("SUR1", "clave1") + Registro(usuarioDelSud, claveDelSud) + Registro("MON1", "clave3"));
        }

        /// <summary>Runs the service's check loop until one round has ended.</summary>
        private void UnaRonda()
        {
            string log = Path.Combine(v.Servicio, "FSUPDATE.log");
            // Rounds are counted by the "Durmiendo por" lines the loop writes to its log when it
            // goes to sleep.
            Func<int> rondas = () => File.Exists(log) ? Regex.Matches(File.ReadAllText(log), "Durmiendo por").Count : 0;
            int antes = rondas();
            // ComenzarChequeo blocks while the loop runs, so it runs on a worker task.
            Task ciclo = Task.Run(() => ServiceLocator.Chequeador.ComenzarChequeo());
            // Polls every 100 ms for up to 30 s until a new sleep line appears.
            for (int i = 0; i < 300 && rondas() == antes; i++) Thread.Sleep(100);
            // Cancelling after the sleep line is logged ends the loop in its sleep; the loop then
            // has 10 s to return.
            ServiceLocator.Chequeador.CancelarChequeo();
            Assert.True(ciclo.Wait(10000));
            Assert.True(rondas() > antes);
        }

        [Fact]
        public void LaRondaBajaLasOfertasDeDelSud()
        {
            Claves("FARM123", "ADMIN|secreta");

            UnaRonda();

            // Discount 12.5 becomes 1250 (times 100, four digits), and minimum 3 becomes 003.
            // "Bonificado" is cut to B. The numeric barcode 779000100002 is left-padded to 13
            // digits as 0779000100002. Each line is framed by "|" and ends in CRLF.
            Assert.Equal("|7790001000015|1250|003|P|\r\n|0779000100002|0500|001|B|\r\n", File.ReadAllText(ofertas));
        }

        [Fact]
        public void SinCuentaValidaNoHayOfertas()
        {
            // The password part does not match the site's account, so the login is tried and
            // rejected.
            Claves("FARM123", "ADMIN|otra");
            UnaRonda();
            Assert.False(File.Exists(ofertas));
            // The access log shows that a login request reached the site even though no offers
            // were saved.
            Assert.Contains("POST /Account/Login", File.ReadAllText(accesos));

            File.Delete(accesos);
            // With empty credentials the round must not contact the site at all, so no access log
            // appears.
            Claves("", "");
            UnaRonda();
            Assert.False(File.Exists(ofertas));
            Assert.False(File.Exists(accesos));
        }
    }
}
