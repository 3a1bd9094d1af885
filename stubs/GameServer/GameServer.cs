// Stand-in for the game's server: serves a folder on localhost. A GET answers with the file named by the
// request's path and query together, or with the file index where that name is a folder, else 404 with an
// HttpError body; a POST writes its body to the file named by its path and answers with it.
// Usage: GameServer FOLDER URL (the URL that the game's Constants.HOST names, with a closing slash).
using System;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

public static class GameServer
{
    public static void Main(string[] args)
    {
        Start(args[0], args[1]);
        Console.WriteLine("Serving " + Path.GetFullPath(args[0]) + " at " + args[1]);
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(string folder, string url)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(() =>
        {
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                Task.Run(() => Answer(folder, context));
            }
        });
        return listener;
    }

    static void Answer(string folder, HttpListenerContext context)
    {
        var name = Uri.UnescapeDataString(context.Request.RawUrl.TrimStart('/'));
        var path = Path.Combine(folder, name);
        var response = context.Response;
        byte[] body;
        try
        {
            if (context.Request.HttpMethod == "POST")
            {
                using (var stream = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(stream);
                    body = stream.ToArray();
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, body);
            }
            else
            {
                if (Directory.Exists(path))
                {
                    path = Path.Combine(path, "index");
                }
                body = File.Exists(path) ? File.ReadAllBytes(path) : Error(response, 404, "Not found: " + name);
            }
        }
        catch (Exception e)
        {
            body = Error(response, 500, e.Message);
        }
        response.OutputStream.Write(body, 0, body.Length);
        response.Close();
    }

    static byte[] Error(HttpListenerResponse response, int code, string message)
    {
        response.StatusCode = code;
        return JsonSerializer.SerializeToUtf8Bytes(new { httpCode = code, code, message });
    }
}
