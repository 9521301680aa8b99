// Stand-in for the viewer's log server, which is not on this machine: takes the error and crash reports that the viewer
// posts to http://127.0.0.1:<port>/recordlog (a multipart form), prints each field with its value (a file part with its
// file name and size) and answers 200 OK; anything else it is sent is printed and answered 404 Not Found. The viewer's
// properties.txt points at it with logsUrl=http://127.0.0.1:<port>.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

if (args.Length < 1 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: LogServer <port>");
    return 2;
}
var http = new HttpListener();
http.Prefixes.Add("http://127.0.0.1:" + port + "/");
http.Start();
Console.WriteLine("log server on http://127.0.0.1:" + port + "/recordlog");
while (true)
{
    HttpListenerContext ctx = http.GetContext();
    bool found = ctx.Request.HttpMethod == "POST" && ctx.Request.Url.AbsolutePath == "/recordlog";
    Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + (found ? " 200" : " 404 Not Found"));
    if (found)
    {
        // The body's bytes as Latin-1 characters, one each, so that a file part's length is its size in bytes.
        string boundary = "--" + ctx.Request.ContentType.Split("boundary=")[1].Trim('"');
        string body = new StreamReader(ctx.Request.InputStream, Encoding.Latin1).ReadToEnd();
        foreach (string part in body.Split(boundary).Skip(1).SkipLast(1))
        {
            int split = part.IndexOf("\r\n\r\n");
            string head = part[..split], content = part[(split + 4)..];
            content = content.EndsWith("\r\n") ? content[..^2] : content;
            string name = Regex.Match(head, " name=\"([^\"]*)\"").Groups[1].Value;
            Match file = Regex.Match(head, " filename=\"([^\"]*)\"");
            Console.WriteLine("  " + name + (file.Success ? ": file " + file.Groups[1].Value + ", " + content.Length + " bytes"
                : " = " + Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(content))));
        }
    }
    ctx.Response.StatusCode = found ? 200 : 404;
    ctx.Response.Close();
}
