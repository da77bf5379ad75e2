// Stand-in for the app's backend server (not the real server): a small HTTP server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using BackendStandIn;

static class Program
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
        var server = new BackendServer(port);
        server.Start();
        Console.WriteLine("backend stand-in listening on " + server.BaseUrl + "/");
        Thread.Sleep(Timeout.Infinite);
    }
}

namespace BackendStandIn
{
    public class Request
    {
        public string Path, Host;
        public NameValueCollection Form = new NameValueCollection();
        public Dictionary<string, UploadedFile> Files = new Dictionary<string, UploadedFile>();
        public User User;
        public string this[string name] => Form[name];
    }

    public class UploadedFile { public string FileName; public byte[] Data; }
}

// Plain TCP rather than HttpListener: Mono's HttpListener refuses a Host header that does not
// match its prefix, and the app sends its own host names.
public partial class BackendServer
{
    TcpListener listener;
    Thread acceptThread;
    volatile bool running;
    readonly object gate = new object();

    public int Port { get; private set; }
    public string BaseUrl => "http://127.0.0.1:" + Port;

    public BackendServer(int port)
    {
        Port = port;
        LoadData(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
    }

    public void Start()
    {
        listener = new TcpListener(IPAddress.Loopback, Port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        running = true;
        acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "BackendServer" };
        acceptThread.Start();
    }

    public void Stop()
    {
        running = false;
        listener?.Stop();
    }

    void AcceptLoop()
    {
        while (running)
        {
            TcpClient client;
            try { client = listener.AcceptTcpClient(); } catch { break; }
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    void Serve(TcpClient client)
    {
        try
        {
            using (client)
            {
                client.ReceiveTimeout = 30000;
                var net = client.GetStream();
                var input = new BufferedStream(net);
                var line = ReadLine(input);
                if (string.IsNullOrEmpty(line)) return;
                var parts = line.Split(' ');
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (var h = ReadLine(input); !string.IsNullOrEmpty(h); h = ReadLine(input))
                {
                    int colon = h.IndexOf(':');
                    if (colon > 0) headers[h.Substring(0, colon).Trim()] = h.Substring(colon + 1).Trim();
                }
                if (headers.TryGetValue("Expect", out var expect) && expect.ToLowerInvariant().Contains("100-continue"))
                    Write(net, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                var body = ReadBody(input, headers);
                int status; string type; byte[] reply;
                Handle(parts.Length > 1 ? parts[1] : "/", headers, body, out status, out type, out reply);
                var head = "HTTP/1.1 " + status + (status == 200 ? " OK" : status == 404 ? " Not Found" : " Error") +
                    "\r\nContent-Type: " + type + "\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n";
                Write(net, Encoding.ASCII.GetBytes(head));
                Write(net, reply);
                client.Client.Shutdown(SocketShutdown.Send);
            }
        }
        catch (Exception e) { Console.Error.WriteLine("backend stand-in: " + e.Message); }
    }

    static void Write(Stream s, byte[] b) { s.Write(b, 0, b.Length); s.Flush(); }

    static string ReadLine(Stream s)
    {
        var b = new MemoryStream();
        int c;
        while ((c = s.ReadByte()) >= 0 && c != '\n') if (c != '\r') b.WriteByte((byte)c);
        if (c < 0 && b.Length == 0) return null;
        return Encoding.UTF8.GetString(b.ToArray());
    }

    static byte[] ReadBody(Stream s, Dictionary<string, string> headers)
    {
        var body = new MemoryStream();
        if (headers.TryGetValue("Transfer-Encoding", out var te) && te.ToLowerInvariant().Contains("chunked"))
        {
            for (int size; (size = Convert.ToInt32(ReadLine(s).Split(';')[0].Trim(), 16)) > 0; ReadLine(s))
                Copy(s, body, size);
            while (!string.IsNullOrEmpty(ReadLine(s))) { }
        }
        else if (headers.TryGetValue("Content-Length", out var cl))
            Copy(s, body, int.Parse(cl));
        return body.ToArray();
    }

    static void Copy(Stream from, Stream to, int count)
    {
        var buf = new byte[8192];
        while (count > 0)
        {
            int n = from.Read(buf, 0, Math.Min(buf.Length, count));
            if (n <= 0) throw new IOException("connection closed");
            to.Write(buf, 0, n);
            count -= n;
        }
    }

    void Handle(string target, Dictionary<string, string> headers, byte[] body, out int status, out string type, out byte[] reply)
    {
        int q = target.IndexOf('?');
        var path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
        if (path.StartsWith("http://") || path.StartsWith("https://")) path = new Uri(path).AbsolutePath;
        if (path.Length > 1) path = path.TrimEnd('/');
        var req = new Request { Path = path, Host = headers.TryGetValue("Host", out var host) && host != "" ? host : "127.0.0.1:" + Port };
        if (q >= 0) req.Form.Add(HttpUtility.ParseQueryString(target.Substring(q + 1)));
        headers.TryGetValue("Content-Type", out var ctype);
        ctype = ctype ?? "";
        if (ctype.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            ParseMultipart(body, ctype, req);
        else if (body.Length > 0)
            req.Form.Add(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body), Encoding.UTF8));

        status = 200;
        type = "application/json; charset=utf-8";
        byte[] file; string fileType;
        lock (gate)
        {
            if (ServeFile(req, out file, out fileType))
            {
                if (file == null) { status = 404; type = "text/plain"; reply = Encoding.ASCII.GetBytes("Not Found"); }
                else { type = fileType; reply = file; }
                return;
            }
            if (!routes.TryGetValue(path, out var handler))
            {
                status = 404; type = "text/plain"; reply = Encoding.ASCII.GetBytes("Not Found");
                return;
            }
            object result;
            try { result = Authorize(req) ?? handler(req); }
            catch (Exception e) { result = Fail(e.Message); }
            reply = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
        }
    }

    static void ParseMultipart(byte[] body, string ctype, Request req)
    {
        var boundary = ctype.Substring(ctype.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase) + 9).Split(';')[0].Trim().Trim('"');
        var delim = Encoding.ASCII.GetBytes("--" + boundary);
        var blank = Encoding.ASCII.GetBytes("\r\n\r\n");
        int pos = IndexOf(body, delim, 0);
        while (pos >= 0)
        {
            pos += delim.Length;
            if (pos + 1 >= body.Length || (body[pos] == '-' && body[pos + 1] == '-')) break;
            int headEnd = IndexOf(body, blank, pos);
            if (headEnd < 0) break;
            var heads = Encoding.UTF8.GetString(body, pos, headEnd - pos);
            int start = headEnd + 4, next = IndexOf(body, delim, start);
            if (next < 0) break;
            var data = new byte[Math.Max(0, next - 2 - start)];
            Buffer.BlockCopy(body, start, data, 0, data.Length);
            var name = HeaderParam(heads, "name");
            var fileName = HeaderParam(heads, "filename");
            if (fileName != null || heads.IndexOf("application/octet-stream", StringComparison.OrdinalIgnoreCase) >= 0)
                req.Files[name ?? "file"] = new UploadedFile { FileName = fileName ?? "", Data = data };
            else if (name != null)
                req.Form.Add(name, Encoding.UTF8.GetString(data));
            pos = next;
        }
    }

    static string HeaderParam(string heads, string key)
    {
        foreach (var part in heads.Split(';', '\r', '\n'))
        {
            var p = part.Trim();
            if (p.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase)) return p.Substring(key.Length + 1).Trim('"');
        }
        return null;
    }

    static int IndexOf(byte[] data, byte[] pattern, int from)
    {
        for (int i = from; i <= data.Length - pattern.Length; i++)
        {
            int j = 0;
            while (j < pattern.Length && data[i + j] == pattern[j]) j++;
            if (j == pattern.Length) return i;
        }
        return -1;
    }
}
