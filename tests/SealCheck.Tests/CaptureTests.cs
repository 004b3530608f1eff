using SealCheck.Class;
using SealCheck.Models;
using SQLite;
using Xunit;

namespace SealCheck.Tests
{
    public class CaptureTests
    {
        [Fact]
        public void ANewCaptureIsSavedForTheUserAndTheNextSynchronisationSendsIt()
        {
            using var run = new AppRun();
            run.OpenOptions();

            Assert.Contains("== CapturaPage", run.Do("tap btnCapturar"));
            // Saving with both fields empty raises the prompt first; each alert has to be answered
            // before the next field can be typed.
            Assert.Contains("Ingrese el contenedor y el sello", run.Do("tap btnGuardar"));
            run.Do("answer OK", "type txtContenedor CONT1", "type txtSello S-100");
            Assert.Contains("Tome la foto del sello", run.Do("tap btnGuardar"));
            // The camera stays open, with its task pending, until the photo command hands it a
            // file, which is then copied into the app's pictures folder.
            Assert.Contains("camera open", run.Do("answer OK", "tap btnFoto0"));
            run.Do("photo " + run.Picture());
            Assert.Contains("== OptionsPage", run.Do("tap btnGuardar"));

            using (var db = new SQLiteConnection(run.Db))
            {
                var saved = db.Table<Capture>().Single();
                // IdUser 1 and IdSupervisor 2 are those of the signed-in sample user, and
                // FlagEnviado is still 0 because nothing has been synchronised yet.
                Assert.Equal((1, 2, "CONT1", "S-100", "", 0), (saved.IdUser, saved.IdSupervisor, saved.ContainerNumber, saved.PrimaryNumber, saved.Remarks, saved.FlagEnviado));
                Assert.Null(saved.ReplacedPrimaryNumber);
                Assert.Equal("-12.05 -77.04", saved.Location);
                Assert.StartsWith("1_", Path.GetFileName(saved.FotoSello));
                Assert.Contains(Path.Combine("Pictures", "SealCheckMedia"), saved.FotoSello);
            }
            // Synchronising sends the one pending capture and reports the count; the list then
            // groups it under its container.
            Assert.Contains("[1] Registrados en el Servidor", run.Do("tap btnSincronizar"));
            Assert.Contains("[lvCapturas group CONT1]", run.Phone.Screen());
        }

        [Fact]
        public void SelectingAVisibleCaptureOffersToAddASealToItsContainer()
        {
            using var run = new AppRun();
            run.Seed("CONT1", "S-1", DateTime.Now.AddHours(-1), enviado: 1);
            run.OpenOptions();

            // The select command takes the item's number, which is the text before the first dot
            // on the screen line ending in "lvCapturas item".
            var item = run.Do("tap btnDetalle").Split('\n').First(l => l.EndsWith("lvCapturas item")).Split('.')[0];
            Assert.Contains("¿Desea agregar sellos a esta captura?", run.Do("select " + item));
            Assert.Contains("txtContenedor Entry: \"CONT1\"", run.Do("answer Si"));
        }

        [Fact]
        public void VerificationListsTheCapturesOfASealOrSaysNoneWasFound()
        {
            using var run = new AppRun();
            run.Seed("CONT1", "S-100", DateTime.Now.AddHours(-1));
            run.OpenOptions();

            Assert.Contains("== VerificationPage", run.Do("tap btnVerificar"));
            Assert.Contains("Ingrese el código del sello", run.Do("tap btnVerificar"));
            run.Do("answer OK", "type txtSello S-100");
            // The seeded capture is found by its seal, and its container and location description
            // appear as labels.
            string screen = run.Do("tap btnVerificar");
            Assert.Contains("Label: CONT1", screen);
            Assert.Contains("Label: Callao", screen);
            run.Do("type txtSello S-404");
            Assert.Contains("No se encontró el sello S-404", run.Do("tap btnVerificar"));
            Assert.Contains("== OptionsPage", run.Do("answer OK", "tap btnRegresar"));
        }

        [Fact]
        public async Task CaptureInfoComesFromTheServer()
        {
            using var run = new AppRun();
            run.Seed("CONT1", "S-100", DateTime.Now.AddHours(-1));
            run.Seed("CONT2", "S-200", DateTime.Now.AddHours(-2));
            run.OpenOptions();

            var manager = new CaptureManager();
            // The seeded captures have to reach the server during the synchronisation answered in
            // OpenOptions; the lookup matches both seal and supervisor, so supervisor 3 gets
            // nothing.
            Assert.Equal("CONT1", (await manager.GetCapturaInfo("S-100", 2)).Single().ContainerNumber);
            Assert.Empty(await manager.GetCapturaInfo("S-100", 3));
            // The list is sorted before the comparison, so the test does not depend on the order
            // in which the server returns the captures.
            Assert.Equal(new[] { "S-100", "S-200" }, (await manager.LoadCapturaInfo(null)).Select(c => c.PrimaryNumber).OrderBy(s => s));
        }
    }
}
