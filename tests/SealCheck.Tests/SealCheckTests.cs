/*
 * Tests the seal check on the options page by sending it the same `MessageBox` messages the rest
 * of the app sends through `WeakReferenceMessenger`. Every test starts from a fixed package in
 * `SessionUtils`: one container CONT1 with seals S1 and S2, and two sessions, only one of which
 * shares the notification N1 of the sealed container. The tests then check the scan page, the
 * static found, unexpected and remaining seal lists, the `Session` rows stored in the database,
 * and any `InstrucctionsMessage` the page sends back.
 */
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using SealCheck.data;
using SealCheck.Messages;
using SealCheck.Utils;
using SealCheck.ViewModels;
using SealCheck.Views;
using SQLite;
using Xunit;

namespace SealCheck.Tests
{
    /// <summary>
    /// The options page's seal check, driven by the messages that the rest of the app sends.
    /// </summary>
    public class SealCheckTests : IDisposable
    {
        readonly AppRun run = new AppRun();
        /// <summary>
        /// Collects every `InstrucctionsMessage` sent after the options page opens. The list is its
        /// own messenger recipient, and this field keeps it alive.
        /// </summary>
        readonly List<InstrucctionsMessage> instructions = new();

        public SealCheckTests()
        {
            // The `SessionUtils` members are static and outlive a test. The constructor therefore
            // resets the package, the sealed container and all three lists before the page opens.
            SessionUtils.pkgCreated = new CreatedPkg
            {
                Session = { new Session { IdMov = "M0", NumNotif = "N1" }, new Session { IdMov = "M9", NumNotif = "N9" } },
                Container = { new PkgContainer { ContainerNumber = "CONT1", PrimaryNumber = "P1", DetSeal = { "S1", "S2" } } }
            };
            SessionUtils.sealCont = new SealedContainer { IdMov = "M1", NumNotif = "N1" };
            foreach (var list in new[] { SessionUtils.lstFoundCont, SessionUtils.lstUFound, SessionUtils.lstSealRest }) list.Clear();
            run.OpenOptions();
            WeakReferenceMessenger.Default.Register<InstrucctionsMessage>(instructions, (r, m) => instructions.Add(m));
        }

        public void Dispose() => run.Dispose();

        /// <summary>
        /// Strings are sent as they are and any other content as JSON. The message is sent on the
        /// phone's thread, and the screen is read once the page has handled it.
        /// </summary>
        string Send(string type, object content, string title = null)
        {
            string text = content as string ?? JsonConvert.SerializeObject(content);
            run.Phone.Run(() => WeakReferenceMessenger.Default.Send(new MessageBox { TypeMsg = type, Title = title, ReturnTrxt = text }));
            return run.Phone.Screen();
        }

        /// <summary>
        /// Returns the `Session` rows in the order the database gives them.
        /// </summary>
        List<Session> Sessions()
        {
            using var db = new SQLiteConnection(run.Db);
            return db.Table<Session>().ToList();
        }

        [Fact]
        public void SealedSuccessfullyShowsItsAlert()
        {
            Assert.Contains("alert \"Sellado\": \"Contenedor CONT1 sellado\"", Send(ConstantsMessages.SEALEDSUCCESSFULLY, "Contenedor CONT1 sellado", "Sellado"));
        }

        [Fact]
        public void SealedSavedKeepsThePackageAndStoresAChangeWithItsSessions()
        {
            // Saving a sealed package keeps it as `SessionUtils.pkgSealed` and asks for a
            // `ScanSealed` instruction. It stores a Change row for M1 and one for M0, because M0
            // shares notification N1. M9, with N9, is left out.
            Send(ConstantsMessages.SEALEDSAVED, new SealedPkg { IdMov = "M1", NumNotif = "N1" });

            Assert.Equal("M1", SessionUtils.pkgSealed.IdMov);
            Assert.Equal("ScanSealed", instructions.Single().ReturnTrxt);
            var stored = Sessions();
            Assert.Equal(new[] { "M1", "M0" }, stored.Select(s => s.IdMov));
            Assert.Equal((MovementSave.Change, "Ana Torres"), (stored[0].Movimiento, stored[0].Usuario));
        }

        [Fact]
        public void TheContainerScannerSkipsUnknownContainersAndReadiesTheSealsOfAKnownOneEachRound()
        {
            // `openCamera` without `seal` opens the scanner for the container. An unknown
            // container leaves the scanner reading and readies no seals.
            string screen = Send(ConstantsMessages.NETWORKVERIFICATION, new CameraOptions { openCamera = true, seal = false });
            Assert.Contains("== ScanPage", screen);
            Assert.Contains("scanner ZXingScannerView: reading", run.Do("scan CONT7"));
            Assert.Empty(SessionUtils.lstSealRest);

            // Reading the known container marks it visited and loads its seals S1 and S2 as the
            // ones still to find.
            screen = run.Do("scan CONT1");
            Assert.Contains("lblPaso Label: Escanee los sellos", screen);
            Assert.Equal(new[] { "S1", "S2" }, SessionUtils.lstSealRest);
            Assert.True(SessionUtils.pkgCreated.Container[0].Visited);

            run.Do("tap btnRegresar");
            Send(ConstantsMessages.NETWORKVERIFICATION, new CameraOptions { openCamera = true, seal = true });
            // In seal mode, a seal of the container moves to the found list and any other seal to
            // the unexpected list.
            run.Do("scan S1", "scan S9");
            Assert.Equal(new[] { "S1" }, SessionUtils.lstFoundCont);
            Assert.Equal(new[] { "S9" }, SessionUtils.lstUFound);

            run.Do("tap btnRegresar");
            // Closing the camera stores the round. With S2 never read it is a PartialFound.
            Send(ConstantsMessages.NETWORKVERIFICATION, new CameraOptions { openCamera = false });
            Assert.Equal(MovementSave.PartialFound, Sessions()[0].Movimiento);

            // The next round starts again from the container.
            run.Do("answer OK");
            screen = Send(ConstantsMessages.NETWORKVERIFICATION, new CameraOptions { openCamera = true, seal = false });
            Assert.Contains("lblPaso Label: Escanee el contenedor", screen);
            run.Do("scan CONT1", "tap btnRegresar");
            // The remaining list holds S1 and S2 once more, not four entries, so each round
            // restarts from the container's own seals.
            Assert.Equal(new[] { "S1", "S2" }, SessionUtils.lstSealRest);
            Send(ConstantsMessages.NETWORKVERIFICATION, new CameraOptions { openCamera = true, seal = true });
            run.Do("scan S1", "scan S2", "tap btnRegresar");
            Send(ConstantsMessages.NETWORKVERIFICATION, new CameraOptions { openCamera = false });
            // Each round stores two rows, M1 and M0, so the second round's first row is at index
            // 2, and finding both seals makes it Found.
            Assert.Equal(MovementSave.Found, Sessions()[2].Movimiento);
        }

        [Fact]
        public void SendingPostsBothListsStoresAFoundSessionAndClearsTheLists()
        {
            Send(ConstantsMessages.NETWORKVERIFICATION, new CameraOptions { openCamera = true });
            run.Do("scan CONT1", "tap btnRegresar");
            Send(ConstantsMessages.NETWORKVERIFICATION, new CameraOptions { openCamera = true, seal = true });
            // S1, S2, S2 and S9 are read, giving found S1,S2 and unexpected S2,S9. Each list is
            // posted with its count.
            run.Do("scan S1", "scan S2", "scan S2", "scan S9", "tap btnRegresar");

            // A seal read twice counts once as found; the second read is unexpected.
            string screen = Send(ConstantsMessages.NETWORKVERIFICATION, new CameraOptions { openCamera = false });
            Assert.Contains("2 sello(s) recibido(s): S1,S2", screen);
            Assert.Contains("2 sello(s) recibido(s): S2,S9", screen);
            // The movement is stored with the sessions of the container's notification.
            var stored = Sessions();
            Assert.Equal(new[] { "M1", "M0" }, stored.Select(s => s.IdMov));
            var session = stored[0];
            Assert.Equal((MovementSave.Found, "M1", "N1", ConstantsApp.REFERENCIA_SELLO_CONT), (session.Movimiento, session.IdMov, session.NumNotif, session.Referencia));
            // After sending, all three static lists are empty, ready for the next container.
            Assert.Empty(SessionUtils.lstFoundCont);
            Assert.Empty(SessionUtils.lstUFound);
            Assert.Empty(SessionUtils.lstSealRest);
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("FULLAPI", false)]
        public void UnexpectedSealsAskToPrintAndGoOn(string network, bool scannerAgain)
        {
            // The variable is process-wide and is not reset afterwards. When it is unset,
            // answering yes reopens the scanner. With "FULLAPI" the `INSTRUCTIONSITEMS`
            // instruction carries `openCamera` false and no scan page opens.
            Environment.SetEnvironmentVariable(ConstantsApp.API_VERIFY_NETWORK, network);
            SessionUtils.lstUFound.AddRange(new[] { "S8", "S9" });
            var page = (OptionsPage)run.Phone.Top;
            // The question lists the unexpected seals, the container and the primary number P1
            // looked up from the package.
            run.Phone.Run(() => page.ValidateSyncUP(new SealedContainer { Container = "CONT1" }));

            Assert.Contains("S8,S9\nal contenedor:\nCONT1\nP1?\" [Sí] [No]", run.Phone.Screen());
            string screen = run.Do("answer Sí");
            var options = JsonConvert.DeserializeObject<CameraOptions>(instructions.Single(i => i.TypeIns == ConstantsMessages.INSTRUCTIONSITEMS).ReturnTrxt);
            Assert.Equal(scannerAgain, options.openCamera);
            Assert.Equal(scannerAgain, screen.Contains("== ScanPage"));
        }
    }
}
