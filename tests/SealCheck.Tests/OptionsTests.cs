/*
 * Exercises the options page end to end through a running copy of the app: the capture history and
 * its collapsible container groups, synchronisation of unsent captures with the server, the photo
 * viewer and logging out. Each test builds its own `AppRun`, seeds captures into its database, and
 * then drives the page by tapping, answering alerts and reading back the rendered screen as text.
 */
using SealCheck.Models;
using SealCheck.Views;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace SealCheck.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void HistoryListsTheWindowGroupedByContainerAndTheHeaderShowsOrHidesAGroup()
        {
            // `enviado: 1` marks a capture as already sent. The capture eight days old lies
            // outside the history window, so its container CONT9 must not appear at all.
            using var run = new AppRun();
            run.Seed("CONT1", "S-1", DateTime.Now.AddHours(-1), enviado: 1);
            run.Seed("CONT1", "S-2", DateTime.Now.AddHours(-2), enviado: 1);
            run.Seed("CONT9", "S-9", DateTime.Now.AddDays(-8), enviado: 1);
            string screen = run.OpenOptions();

            // Groups start collapsed: the header for CONT1 is listed but its seals are not.
            Assert.Contains("[lvCapturas group CONT1]", screen);
            Assert.DoesNotContain("CONT9", screen);
            Assert.DoesNotContain("S-1", screen);
            // Tapping the group header expands it and shows both seals, each with the sent icon. A
            // second tap collapses the group again.
            screen = run.Do("tap btnDetalle");
            Assert.Contains("Label: S-1", screen);
            Assert.Contains("Label: S-2", screen);
            Assert.Contains("Image: ic_LoadOk", screen);
            Assert.DoesNotContain("S-1", run.Do("tap btnDetalle"));
        }

        [Fact]
        public async Task SynchronisationPostsPendingCapturesAndMarksThemSent()
        {
            using var run = new AppRun();
            run.Seed("CONT1", "S-1", DateTime.Now.AddHours(-1), visible: 1);
            // S-2's photo file is removed, so its upload cannot succeed. That makes it the single
            // "with issues" record in the sync alert, while S-1 is the single registered one.
            File.Delete(run.Seed("CONT2", "S-2", DateTime.Now.AddHours(-2)).FotoSello);

            run.SignIn();
            // Continuing past the welcome alert runs the synchronisation.
            string screen = run.Do("answer Continuar");
            Assert.Contains("\"Sincronizado!\": \"[1] Registrados en el Servidor. \n[1] Registros con Novedades.\"", screen);
            Assert.Contains("Image: ic_LoadOk", screen);
            // Only S-1 reached the server. S-2 stays in the local database with `FlagEnviado`
            // still 0, so a later sync will try it again.
            string stored = await new HttpClient().GetStringAsync(App.CS);
            Assert.Contains("\"PrimaryNumber\":\"S-1\"", stored);
            Assert.DoesNotContain("S-2", stored);
            using (var db = new SQLiteConnection(run.Db))
                Assert.Equal(new[] { "S-2" }, db.Table<Capture>().Where(c => c.FlagEnviado == 0).Select(c => c.PrimaryNumber));

            // With the server down, a manual sync from the page reports no connection rather than
            // sending anything.
            run.StopServer();
            run.Do("answer Ok");
            Assert.Contains("\"Sin conexión\"", run.Do("tap btnSincronizar"));
        }

        [Fact]
        public void NothingPendingIsSaid()
        {
            using var run = new AppRun();
            run.SignIn();
            // With no captures seeded there is nothing to send, and the sync says so.
            Assert.Contains("\"No hay pendientes\"", run.Do("answer Continuar"));
        }

        [Fact]
        public void ADoubleTapOnAPhotoOpensTheViewerAndItsBackImageClosesIt()
        {
            using var run = new AppRun();
            var capture = run.Seed("CONT1", "S-1", DateTime.Now.AddHours(-1), enviado: 1, visible: 1);
            run.OpenOptions();

            // The user image opens the viewer on the default user picture, and the viewer's back
            // image returns to the options page.
            string screen = run.Do("tap imgUser");
            Assert.Contains("== ViewFoto", screen);
            Assert.Contains("newImage Image: https://www.sealcheck.example/SEALCHECK/storage/images/personal/default-user-app.png", screen);
            Assert.Contains("== OptionsPage", run.Do("tap btnRegresar"));

            // Picks the screen line that ends with the capture's photo path and keeps the text
            // before its first dot. That text is tapped to open the viewer on the capture's own
            // photo.
            var photo = run.Phone.Screen().Split('\n').First(l => l.EndsWith(capture.FotoSello)).Split('.')[0];
            Assert.Contains("newImage Image: " + capture.FotoSello, run.Do("tap " + photo));
        }

        [Fact]
        public void ViewFotoTakesUriAndFileSources()
        {
            // The viewer is built directly on the phone's thread, so no server is needed.
            using var run = new AppRun(serverUp: false);
            var user = new User { Username = "Ana", NombreRol = "Inspector" };
            ImageSource Shown(string source)
            {
                ImageSource shown = null;
                run.Phone.Run(() => shown = new ViewFoto(user, source).FindByName<Image>("newImage").Source);
                return shown;
            }

            // A "Uri: " prefix gives a `UriImageSource`. A "File: " prefix gives a
            // `FileImageSource` with the prefix stripped. A string with no prefix is taken as a
            // file name unchanged.
            Assert.Equal("https://x.example/a.png", Assert.IsType<UriImageSource>(Shown("Uri: https://x.example/a.png")).Uri.ToString());
            Assert.Equal("/fotos/a.jpg", Assert.IsType<FileImageSource>(Shown("File: /fotos/a.jpg")).File);
            Assert.Equal("a.jpg", Assert.IsType<FileImageSource>(Shown("a.jpg")).File);
        }

        [Fact]
        public void LogOutAsksAndPopsBackToTheLoginPage()
        {
            using var run = new AppRun();
            run.OpenOptions();

            // The exit button asks first. "No" keeps the options page. "Si" returns to the login
            // page and leaves no modal page on the stack.
            Assert.Contains("¿Desea salir de la aplicación?", run.Do("tap btnSalir"));
            Assert.Contains("== OptionsPage", run.Do("answer No"));
            run.Do("tap btnSalir");
            Assert.Contains("== LoginPage", run.Do("answer Si"));
            Assert.Empty(run.Phone.App.MainPage.Navigation.ModalStack);
        }
    }
}
