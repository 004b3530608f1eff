using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using PhoneHost;
using SealCheck.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SealCheck.Tests
{
    /// <summary>
    /// One run of the app on the phone host, against the server stand-in on a free port, with its own
    /// database and folders.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        public readonly string Dir = Directory.CreateTempSubdirectory("sealcheck-").FullName;
        public readonly int Port = FreePort();
        public Phone Phone;
        WebApplication server;

        public AppRun(bool serverUp = true)
        {
            Environment.SetEnvironmentVariable("CS", $"http://127.0.0.1:{Port}/SEALCHECK/api/CaptureAPI.php");
            Environment.SetEnvironmentVariable("CRM", $"http://127.0.0.1:{Port}/SEALCHECK/api/UserAPI.php");
            Environment.SetEnvironmentVariable("GPS", "-12.05 -77.04");
            Environment.SetEnvironmentVariable("API_VERIFY_NETWORK", null);
            if (serverUp) StartServer();
            Phone = new Phone(Db);
        }

        public string Db => Path.Combine(Dir, "sealcheck.db");

        public void StartServer() => server = SealCheckServer.ServerStandIn.Start(Port, Path.Combine(Dir, "server"));

        public void StopServer()
        {
            server?.StopAsync().Wait();
            server = null;
        }

        /// <summary>Starts the app again on the same database, as a new process would.</summary>
        public void Restart()
        {
            Phone.Dispose();
            Phone = new Phone(Db);
        }

        public string Do(params string[] commands)
        {
            string screen = "";
            foreach (var c in commands) screen = Phone.Do(c);
            Assert.Empty(Phone.Crashes);
            return screen;
        }

        public string SignIn(string email = "ana@sealcheck.example", string key = "clave123") =>
            Do("type txtMail " + email, "type txtPassword " + key, "tap BtnLogin");

        /// <summary>Online sign-in up to the options page, its first synchronisation answered.</summary>
        public string OpenOptions()
        {
            SignIn();
            return Do("answer Continuar", "answer Ok");
        }

        /// <summary>A picture file for the camera.</summary>
        public string Picture(string name = "seal.jpg")
        {
            string path = Path.Combine(Dir, name);
            File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            return path;
        }

        /// <summary>A capture of the sample user stored on the phone, as CapturaPage stores one.</summary>
        public Capture Seed(string container, string seal, DateTime fecha, int enviado = 0, int visible = 0)
        {
            var capture = new Capture
            {
                IdUser = 1, IdSupervisor = 2, ContainerNumber = container, PrimaryNumber = seal, Remarks = "",
                FotoSello = Picture(seal + ".jpg"), Location = "-12.05 -77.04", DescLocation = "Callao",
                Fecha = fecha, FlagEnviado = enviado, IsVisible = visible
            };
            CaptureRepository.Instancia.AddCaptureObj(capture);
            return capture;
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Phone.Dispose();
            StopServer();
        }
    }
}
