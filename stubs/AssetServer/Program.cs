// Stand-in for the viewer's asset server, which is not on this machine: serves the files kept beside it in files/
// (the version config, the available avatars and items lists and the scape list, plain text in the format the viewer
// parses) on http://127.0.0.1:<port>/, and prints each request. Bundles are engine assets that don't exist here: a
// request for one, as for any missing file, is answered 404 Not Found. The viewer's properties.txt points at it with
// assetsUrl=http://127.0.0.1:<port>.
using System.Net;

if (args.Length < 1 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: AssetServer <port>");
    return 2;
}
string root = Path.Combine(AppContext.BaseDirectory, "files");
var http = new HttpListener();
http.Prefixes.Add("http://127.0.0.1:" + port + "/");
http.Start();
Console.WriteLine("serving " + root + " on http://127.0.0.1:" + port + "/");
while (true)
{
    HttpListenerContext ctx = http.GetContext();
    string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
    string file = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
    bool found = file.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(file);
    Console.WriteLine(ctx.Request.HttpMethod + " " + path + (found ? " 200" : " 404 Not Found"));
    ctx.Response.StatusCode = found ? 200 : 404;
    ctx.Response.Close(found ? File.ReadAllBytes(file) : new byte[0], false);
}
