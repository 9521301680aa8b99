// Stand-in for the experience hub (the server behind properties.txt's hubUrl): a console program that serves,
// on http://127.0.0.1:<port>, the experiences of a JSON file (an array of experiences with the viewer's field
// names) through the two calls the viewer makes:
//   GET /rest/hub/v2/getpublic                 the experiences whose privateExperience is not true
//   GET /rest/hub/v2/findexperience/<code>     the experience whose experienceCode is <code>, else 404
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Hub;

public static class Program
{
    const string API = "/rest/hub/v2/";

    public static int Main(string[] args)
    {
        if (args.Length < 2 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: Hub <port> <experiences.json>");
            return 2;
        }
        HttpListener http = Serve(port, File.ReadAllText(args[1]));
        Console.WriteLine("hub on http://127.0.0.1:" + port + " (Ctrl-C stops)");
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        stop.Wait();
        http.Close();
        return 0;
    }

    public static HttpListener Serve(int port, string experiencesJson)
    {
        JsonArray experiences = JsonNode.Parse(experiencesJson).AsArray();
        var http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:" + port + "/");
        http.Start();
        _ = Task.Run(async () =>
        {
            while (http.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await http.GetContextAsync(); } catch { return; }
                Answer(ctx, experiences);
            }
        });
        return http;
    }

    static void Answer(HttpListenerContext ctx, JsonArray experiences)
    {
        string path = ctx.Request.Url.AbsolutePath;
        JsonNode found = null;
        if (path == API + "getpublic")
        {
            found = new JsonArray(experiences.Where(e => e["privateExperience"]?.GetValue<bool>() != true).Select(e => e.DeepClone()).ToArray());
        }
        else if (path.StartsWith(API + "findexperience/") && int.TryParse(path[(API.Length + 15)..], out int code))
        {
            found = experiences.FirstOrDefault(e => e["experienceCode"]?.GetValue<int>() == code);
        }
        Console.WriteLine(ctx.Request.HttpMethod + " " + path + (found == null ? " -> 404" : ""));
        ctx.Response.StatusCode = found == null ? 404 : 200;
        byte[] body = Encoding.UTF8.GetBytes(found == null ? "" : found.ToJsonString());
        ctx.Response.ContentType = "application/json";
        ctx.Response.OutputStream.Write(body);
        ctx.Response.Close();
    }
}
