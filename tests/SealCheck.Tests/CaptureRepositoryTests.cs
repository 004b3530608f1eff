/*
 * Checks CaptureRepository against a fresh SQLite file per test. The constructor points the
 * repository's shared instance at a new temporary database before each fact, and Add stores one
 * capture of user 1 with seal S, asserting that exactly one row was written. The facts cover the
 * sent icon following FlagEnviado, history filtered by user and date window set against the
 * pending list of unsent captures, and showing or hiding only the captures of one container.
 */
using SealCheck.Models;
using Xunit;

namespace SealCheck.Tests
{
    public class CaptureRepositoryTests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each fact, so each fact re-points
        /// Instancia at its own empty file and sees no rows left by another.
        /// </summary>
        public CaptureRepositoryTests() =>
            CaptureRepository.Inicializador(Path.Combine(Directory.CreateTempSubdirectory("sealcheck-").FullName, "captures.db"));

        static Capture Add(string container, DateTime fecha, int enviado)
        {
            var capture = new Capture { IdUser = 1, ContainerNumber = container, PrimaryNumber = "S", Fecha = fecha, FlagEnviado = enviado };
            Assert.Equal(1, CaptureRepository.Instancia.AddCaptureObj(capture));
            return capture;
        }

        [Fact]
        public void TheIconFollowsTheSentFlag()
        {
            // The icon is checked on the object that was passed in: after the add, flag 0 gives
            // ic_LoadOff and flag 1 gives ic_LoadOk, and UpdateCaptureObj sets it again once the
            // flag has changed.
            Assert.Equal("ic_LoadOff", Add("C1", DateTime.Now, 0).IconoEnviado);
            var sent = Add("C1", DateTime.Now.AddMinutes(-1), 1);
            Assert.Equal("ic_LoadOk", sent.IconoEnviado);
            sent.FlagEnviado = 0;
            CaptureRepository.Instancia.UpdateCaptureObj(sent);
            Assert.Equal("ic_LoadOff", sent.IconoEnviado);
        }

        [Fact]
        public void HistoryKeepsTheWindowAndPendingKeepsTheUnsent()
        {
            Add("C1", DateTime.Now.AddHours(-1), 0);
            Add("C2", DateTime.Now.AddDays(-2), 1);
            Add("C3", DateTime.Now.AddDays(-4), 0);

            // With the window three days back, C3 from four days ago drops out of user 1's history
            // while C1 and C2 remain in that order; user 2 has none, and the pending list ignores
            // the window, keeping the unsent C1 and C3.
            Assert.Equal(new[] { "C1", "C2" }, CaptureRepository.Instancia.GetAllCaptures(1, DateTime.Now.AddDays(-3)).Select(c => c.ContainerNumber));
            Assert.Empty(CaptureRepository.Instancia.GetAllCaptures(2, DateTime.Now.AddDays(-3)));
            Assert.Equal(new[] { "C1", "C3" }, CaptureRepository.Instancia.GetCapturesOffline(1).Select(c => c.ContainerNumber));
        }

        [Fact]
        public void ShowOrHideChangesOnlyThatContainer()
        {
            Add("C1", DateTime.Now.AddHours(-1), 0);
            Add("C1", DateTime.Now.AddHours(-2), 1);
            Add("C2", DateTime.Now.AddHours(-3), 0);

            var shown = CaptureRepository.Instancia.ShowOrHideGetAllCaptures(1, "C1", true);
            // Showing C1 marks both C1 rows visible and leaves C2 at 0, while each row's icon
            // still follows its own sent flag; the sequence assertions also fix the order as
            // newest first.
            Assert.Equal(new[] { 1, 1, 0 }, shown.Select(c => c.IsVisible));
            Assert.Equal(new[] { "ic_LoadOff", "ic_LoadOk", "ic_LoadOff" }, shown.Select(c => c.IconoEnviado));
            Assert.All(CaptureRepository.Instancia.ShowOrHideGetAllCaptures(1, "C1", false), c => Assert.Equal(0, c.IsVisible));
        }
    }
}
