// Stands in for the GST suvidha provider (GSP) API that GSPClassAPI calls (Web.config GSP_APIURLAUTH / GSP_APIURL),
// which can't be reached from here. It answers on 127.0.0.1 (default port 58090):
//   POST <prefix>/authenticate (headers gspappid, gspappsecret)  -> {"access_token"} (all GSPClassAPI reads)
//   GET / POST / PUT <prefix>/<path>?action=...                   -> the call as it was received, as JSON
// A data call must carry "Authorization: Bearer <a token this stand-in issued>" (else 401) and a 15-character gstin
// (else 400), as the provider refuses them. Every call is appended to the log file (--log) as one JSON line.
using System.Collections.Concurrent;
using System.Text.Json;

int port = 58090;
string log = Path.Combine(Path.GetTempPath(), "gsp-standin.log");
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    if (args[i] == "--log") log = args[i + 1];
}

ConcurrentDictionary<string, bool> tokens = new ConcurrentDictionary<string, bool>();
WebApplicationBuilder builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls("http://127.0.0.1:" + port);
WebApplication app = builder.Build();

app.Run(async context =>
{
    HttpRequest request = context.Request;
    string body = await new StreamReader(request.Body).ReadToEndAsync();
    Dictionary<string, string> headers = request.Headers.ToDictionary(h => h.Key.ToLowerInvariant(), h => h.Value.ToString());
    int status = 200;
    object reply;
    if (request.Method == "POST" && request.Path.Value!.EndsWith("/authenticate"))
    {
        string token = Guid.NewGuid().ToString("N");
        tokens[token] = true;
        reply = new { access_token = token };
    }
    else
    {
        string auth = headers.GetValueOrDefault("authorization") ?? "";
        string gstin = headers.GetValueOrDefault("gstin") ?? "";
        if (!auth.StartsWith("Bearer ") || !tokens.ContainsKey(auth.Substring(7)))
        {
            status = 401;
            reply = new { error = "invalid_token", message = "Bearer token missing or not issued here" };
        }
        else if (gstin.Length != 15)
        {
            status = 400;
            reply = new { error = "invalid_gstin", message = "Invalid GSTIN " + gstin };
        }
        else
        {
            reply = new { status = 1, method = request.Method, path = request.Path.Value, query = request.QueryString.Value, headers, data = body };
        }
    }
    lock (tokens)
        File.AppendAllText(log, JsonSerializer.Serialize(new { time = DateTime.Now, request.Method, url = request.Path.Value + request.QueryString.Value, headers, body, status }) + "\n");
    context.Response.StatusCode = status;
    await context.Response.WriteAsJsonAsync(reply);
});
Console.WriteLine("GSP stand-in on http://127.0.0.1:" + port + "/");
app.Run();
