// Push-service stand-in on 127.0.0.1: accepts POST .../send, records it and answers as the service does
// ({"message_id":n}); GET .../sent answers the pushes recorded so far (one JSON line each: authorization and body).
using System.Net;
using System.Text;

int port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 58091;
var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("Push stand-in on http://127.0.0.1:" + port + "/");
var sent = new List<string>();
long id = 6000000000000000000;
while (true)
{
    var context = listener.GetContext();
    string answer;
    if (context.Request.HttpMethod == "POST")
    {
        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
        lock (sent) sent.Add("{\"Authorization\":" + System.Text.Json.JsonSerializer.Serialize(context.Request.Headers["Authorization"] ?? "") + ",\"Body\":" + body + "}");
        Console.WriteLine("push " + context.Request.Url!.AbsolutePath + " " + body);
        answer = "{\"message_id\":" + (++id) + "}";
    }
    else
        lock (sent) answer = "[" + string.Join(",", sent) + "]";
    byte[] bytes = Encoding.UTF8.GetBytes(answer);
    context.Response.ContentType = "application/json";
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}
