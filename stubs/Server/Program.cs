// Stand-in for the app's PHP web server: the capture API (CaptureAPI.php), the user API (UserAPI.php)
// and the seal-container API (SealContainerAPI.php). Listens on 127.0.0.1 only, holds the users from
// users.json and the captures in memory, with their uploaded files saved in a folder.
// Usage: dotnet run --project stubs/Server -- PORT [DATA_DIR]
using System.Globalization;
using System.Text.Json;

namespace SealCheckServer;

public record Capture(int IdUser, int IdSupervisor, string PrimaryNumber, string ReplacedPrimaryNumber,
    string ContainerNumber, string Remarks, string FotoSello, string Location, string DescLocation, DateTime Fecha,
    int FlagEnviado, string IconoEnviado, DateTime FechaEnvio, string Foto1, string Foto2, string Foto3, int IsVisible);

public record User(int id, int idsupervisor, string name, string email, string key, int idrol, string nombrerol,
    string foto, int estado, int etapaCuenta, int EliminaHistorial, int DiasHistorico);

public static class ServerStandIn
{
    static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null };
    static readonly string[] FileFields = { "scanimage", "foto1", "foto2", "foto3" };

    public static async Task Main(string[] args)
    {
        var app = Start(int.Parse(args[0]), args.Length > 1 ? args[1] : Path.Combine(Directory.GetCurrentDirectory(), "server-data"));
        await app.WaitForShutdownAsync();
    }

    public static WebApplication Start(int port, string dataDir)
    {
        Directory.CreateDirectory(dataDir);
        var users = JsonSerializer.Deserialize<List<User>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")));
        var captures = new List<Capture>();
        var verifications = new List<string>();
        var signIns = new Dictionary<int, string>();
        var gate = new object();
        int fileCounter = 0;

        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();

        object UserRecord(User u, string otd)
        {
            string loc;
            lock (gate) signIns.TryGetValue(u.id, out loc);
            return new
            {
                u.id, u.idsupervisor, u.name, u.email, otd, u.idrol, u.nombrerol, u.foto, u.estado, u.etapaCuenta,
                location = loc ?? "", desclocation = "", u.EliminaHistorial, u.DiasHistorico
            };
        }

        IResult CapturesWhere(Func<Capture, bool> match)
        {
            lock (gate) return Results.Json(captures.Where(match).ToList(), Json);
        }

        async Task<IResult> Handle(HttpContext ctx, string path)
        {
            var req = ctx.Request;
            var fields = new Dictionary<string, string>();
            var files = new Dictionary<string, IFormFile>();
            foreach (var q in req.Query) fields[Unquote(q.Key)] = q.Value.ToString();
            if (req.HasFormContentType)
            {
                var form = await req.ReadFormAsync();
                foreach (var f in form) fields[Unquote(f.Key)] = f.Value.ToString();
                foreach (var f in form.Files) files[Unquote(f.Name)] = f;
            }
            string F(string n) => fields.GetValueOrDefault(n);
            string op = F("op"), file = (path ?? "").Split('/').Last(), line;
            bool post = HttpMethods.IsPost(req.Method);
            IResult res = Results.Text("ERROR: op");

            if (file == "CaptureAPI.php")
            {
                line = "unknown op";
                if (op == "0") { line = "ping"; res = Results.Text("OK"); }
                else if (!post && op == null) { line = "list all captures"; res = CapturesWhere(c => true); }
                else if (!post && op == "1")
                {
                    int.TryParse(F("cc"), out int cc);
                    line = $"query seal {F("cs")} supervisor {cc}";
                    res = CapturesWhere(c => c.PrimaryNumber == F("cs") && c.IdSupervisor == cc);
                }
                else if (post && op == "1")
                {
                    DateTime fecha = default;
                    string missing = new[] { "i", "j", "p", "a", "d", "u", "l" }.FirstOrDefault(n => F(n) == null)
                        ?? (files.ContainsKey("scanimage") ? null : "scanimage")
                        ?? (int.TryParse(F("i"), out _) ? null : "i")
                        ?? (DateTime.TryParseExact(F("d"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, 0, out fecha) ? null : "d");
                    if (missing != null) { line = "rejected capture: missing " + missing; res = Results.Text("ERROR: falta " + missing); }
                    else
                    {
                        var saved = new Dictionary<string, string>();
                        foreach (var name in FileFields.Where(files.ContainsKey))
                        {
                            string baseName = Path.GetFileName(Unquote(files[name].FileName ?? "").Replace('\\', '/'));
                            string full = Path.Combine(dataDir, $"{Interlocked.Increment(ref fileCounter)}_{(baseName == "" ? name : baseName)}");
                            using (var s = File.Create(full)) await files[name].CopyToAsync(s);
                            saved[name] = full;
                        }
                        int.TryParse(F("ic"), out int ic);
                        var c = new Capture(int.Parse(F("i")), ic, F("p"), F("r"), F("j"), F("u"), saved["scanimage"], F("l"), F("a"), fecha,
                            1, "ic_LoadOk", DateTime.Now, saved.GetValueOrDefault("foto1"), saved.GetValueOrDefault("foto2"),
                            saved.GetValueOrDefault("foto3"), 1);
                        int n;
                        lock (gate) { captures.Add(c); n = captures.Count; }
                        line = $"stored capture {n} seal {c.PrimaryNumber} container {c.ContainerNumber} ({saved.Count} files)";
                        res = Results.Text("OK");
                    }
                }
                else if (post && op == "2")
                {
                    line = $"verification by user {F("i")} of seal {F("p")} at \"{F("l")}\" {F("d")}";
                    lock (gate) verifications.Add(line);
                    res = CapturesWhere(c => c.PrimaryNumber == F("p"));
                }
                if (op != null) line = $"op={op} " + line;
            }
            else if (file == "UserAPI.php")
            {
                line = "unknown op";
                if (op == "0") { line = "ping"; res = Results.Text("OK"); }
                else if (op == "1")
                {
                    var u = users.FirstOrDefault(x => x.email == F("e") && x.key == F("k"));
                    line = u == null ? $"sign-in check failed for {F("e")}" : $"sign-in check ok for user {u.id}";
                    res = Results.Json(u == null ? new object[0] : new[] { UserRecord(u, u.key) }, Json);
                }
                else if (op == "2")
                {
                    int.TryParse(F("i"), out int id);
                    line = $"sign-in unknown user {F("i")}";
                    res = Results.Text("ERROR: usuario");
                    if (users.Any(x => x.id == id))
                    {
                        lock (gate) signIns[id] = F("l") ?? "";
                        line = $"sign-in user {id} at \"{F("l")}\" {F("d")}";
                        res = Results.Text("OK");
                    }
                }
                else if (op == "3")
                {
                    var u = users.FirstOrDefault(x => x.email == F("e"));
                    line = u == null ? $"key e-mail: unknown address {F("e")}" : $"key e-mail sent to {u.email}";
                    res = Results.Json(u == null ? new object[0] : new[] { UserRecord(u, "") }, Json);
                }
                line = $"op={op} " + line;
            }
            else if (file == "SealContainerAPI.php" && post)
            {
                string body = await new StreamReader(req.Body).ReadToEndAsync();
                string[] codes = body.Trim() == "" ? null : JsonSerializer.Deserialize<string[]>(body);
                codes ??= new string[0];
                line = $"{codes.Length} sello(s) recibido(s): {string.Join(",", codes)}";
                res = Results.Json(new { ID = codes.Length, Message = line }, Json);
            }
            else { line = $"not found: {req.Method} /{path}"; res = Results.NotFound(); }

            Console.WriteLine(res is IStatusCodeHttpResult { StatusCode: 404 } ? line : $"{file[..^4]} {line}");
            return res;
        }

        app.MapMethods("/{**path}", new[] { "GET", "POST" }, Handle);
        app.Start();
        Console.WriteLine($"listening on http://127.0.0.1:{port}");
        return app;
    }

    static string Unquote(string s) => s.Replace("%22", "\"").Trim().Trim('\\', '"').Trim('\\');
}
