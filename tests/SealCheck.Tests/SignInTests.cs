/*
 * Covers starting the app and signing in. It checks that the login page is bound to the app's
 * shared view model, and that an online sign-in caches the user with a hashed key and prunes old
 * photos. It also checks the validation and wrong-key alerts, offline sign-in from the cache until
 * it expires a day later, and the forgotten-key request to the server.
 */
using System.Net.Http;
using SealCheck.Models;
using SealCheck.Views;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace SealCheck.Tests
{
    public class SignInTests
    {
        [Fact]
        public void StartShowsTheLoginPageBoundToTheAppsViewModel()
        {
            // No server is needed just to show the login page.
            using var run = new AppRun(serverUp: false);
            string screen = run.Do("type txtMail ana@sealcheck.example");

            foreach (var name in new[] { "txtMail", "txtPassword", "lblClickResetPassword", "BtnLogin", "CheckBox" })
                Assert.Contains(name, screen);
            var nav = Assert.IsType<NavigationPage>(run.Phone.App.MainPage);
            var login = Assert.IsType<LoginPage>(nav.CurrentPage);
            Assert.False(NavigationPage.GetHasNavigationBar(login));
            // The typed email reaching `App.LoginViewModel.EmailTxt` shows that the binding
            // carries text from the entry into the shared view model.
            Assert.Same(App.LoginViewModel, login.BindingContext);
            Assert.Equal("ana@sealcheck.example", App.LoginViewModel.EmailTxt);
        }

        [Fact]
        public async Task OnlineSignInCachesTheUserHashedAndOpensOptions()
        {
            using var run = new AppRun();
            // Old photos of this user are pruned; those of user 10 are not.
            string media = Path.Combine(Plugin.Media.Camera.PicturesFolder, "SealCheckMedia");
            Directory.CreateDirectory(media);
            // Both files are eight days old. Only the one starting "1_" belongs to the signed-in
            // user with id 1, so a name starting "10_" must not count as a match.
            foreach (var name in new[] { "1_old_0.jpg", "10_old_0.jpg" })
            {
                File.WriteAllBytes(Path.Combine(media, name), new byte[] { 0xFF, 0xD8 });
                File.SetCreationTime(Path.Combine(media, name), DateTime.Now.AddDays(-8));
            }
            Assert.Contains("alert \"Bienvenido\": \"Ana Torres\"", run.SignIn());
            Assert.Equal(new[] { "10_old_0.jpg" }, Directory.GetFiles(media, "*old*").Select(Path.GetFileName));
            // Deletes the surviving file so it does not stay in the shared pictures folder after
            // the test.
            File.Delete(Path.Combine(media, "10_old_0.jpg"));
            string screen = run.Do("answer Continuar");

            Assert.Contains("== OptionsPage", screen);
            Assert.Contains("lblNombreUser Label: Ana Torres", screen);
            Assert.Contains("lblNombreRol Label: Inspector", screen);
            using (var db = new SQLiteConnection(run.Db))
            {
                var cached = db.Find<User>(1);
                // The cached key is not the plain key but two parts split by ':'. The location
                // captured at sign-in is stored with the user.
                Assert.NotEqual("clave123", cached.Otd);
                Assert.Equal(2, cached.Otd.Split(':').Length);
                Assert.Equal("-12.05 -77.04", cached.Location);
            }
            // The server recorded the sign-in with its location.
            var form = new MultipartFormDataContent { { new StringContent("1"), "op" }, { new StringContent("ana@sealcheck.example"), "e" }, { new StringContent("clave123"), "k" } };
            var reply = await new HttpClient().PostAsync(App.CRM, form);
            Assert.Contains("\"location\":\"-12.05 -77.04\"", await reply.Content.ReadAsStringAsync());
        }

        [Fact]
        public void MistakesGiveTheirAlerts()
        {
            using var run = new AppRun();
            // An email without '@' is rejected before the server is called. Clearing the password
            // then gives its own alert.
            Assert.Contains("Inserte un correo electrónico válido", run.SignIn(email: "ana.sealcheck.example"));
            run.Do("answer OK", "type txtMail ana@sealcheck.example", "type txtPassword ");
            Assert.Contains("Inserte una contraseña", run.Do("tap BtnLogin"));
            run.Do("answer OK");
            Assert.Contains("\"Incorrecto\": \"Datos errados.\"", run.SignIn(key: "otra"));
            // A key the server refuses leaves no user cached.
            Assert.Null(new SQLiteConnection(run.Db).Find<User>(1));
        }

        [Fact]
        public void OfflineSignInUsesTheCachedUserAndItsHistoryForOneDay()
        {
            using var run = new AppRun();
            // Opening options signs in online once, which caches the user. The server is then
            // stopped and the app restarted, so the next sign-in has to work offline.
            run.OpenOptions();
            run.StopServer();
            run.Restart();
            // The capture is two days old, within the seven-day window.
            run.Seed("CONT1", "S-1", DateTime.Now.AddDays(-2));

            // Offline, a wrong key is first told there is no internet and then that the
            // credentials do not match the cache. The right key is let in after the same notice.
            Assert.Contains("Sin internet", run.SignIn(key: "otra"));
            Assert.Contains("Credenciales no corresponden", run.Do("answer Ok"));
            run.Do("answer Ok");
            Assert.Contains("Sin internet", run.SignIn());
            Assert.Contains("\"Bienvenido\": \"Ana Torres\"", run.Do("answer Ok"));
            string screen = run.Do("answer Continuar");
            Assert.Contains("== OptionsPage", screen);
            // The cached user keeps the account's seven days of history.
            Assert.Contains("[lvCapturas group CONT1]", screen);

            // A day after the last online sign-in the cache has expired.
            run.Restart();
            using (var db = new SQLiteConnection(run.Db))
                db.Execute("UPDATE user SET Fecha = ?", DateTime.Now.AddDays(-1));
            run.SignIn();
            Assert.Contains("El último acceso verificado expiró", run.Do("answer Ok"));
            Assert.Contains("== LoginPage", run.Do("answer Ok"));
        }

        [Fact]
        public void ForgottenKeyIsAskedOfTheServer()
        {
            using var run = new AppRun();
            // Without an email the request is not made. A known email is told to check the
            // mailbox, and an unknown one is denied.
            Assert.Contains("Debe ingresar su email para este proceso.", run.Do("tap lblClickResetPassword"));
            run.Do("answer Aceptar", "type txtMail ana@sealcheck.example");
            Assert.Contains("Revice su buzón de correo", run.Do("tap lblClickResetPassword"));
            run.Do("answer Ok", "type txtMail nadie@sealcheck.example");
            Assert.Contains("Proceso denegado", run.Do("tap lblClickResetPassword"));
        }
    }
}
