// Stand-in for the game server and its HTTP API: answers from a script file and holds no game rules.
//
// dotnet run --project stubs/Server -- SCRIPT.json [MORE.json ...] [--http-port N] [--socket-port N]
//
// A later script adds to the earlier ones: its HTTP replies win and its socket rules are tried first.
// A script is JSON:
//   "httpPort", "socketPort": where it listens on 127.0.0.1 (default 8090 and 8091; the options win).
//   "http": { "<Method>": reply }. A request's method is the last segment of its path, so the HTTP port
//       also serves as the http_proxy for the address the game names. A string reply is sent as it is,
//       anything else as JSON; a method not in the script gets 404.
//   "socket": [ { "match": {...}, "send": [packet, ...], "close": true } ]. The first rule whose match is
//       a subset of a client packet (nested objects likewise) sends its packets in order, then closes
//       the connection if "close" is true. A packet no rule matches gets nothing.
// When standard input is a pipe (cat | dotnet run ...), a line on it is a packet (JSON) that the server
// pushes to every open game connection; a terminal's input is left alone, so the server can run with &.
// Every HTTP request and reply, every connection and every packet both ways is printed as one JSON line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Calrario.Net;
using Velleza;

int httpPort = 8090, socketPort = 8091;
var http = new Dynamic();
var rules = new List<object>();
var connections = new List<Action<object>>();
for (int i = 0; i < args.Length; i++)
{
    if (args[i].StartsWith("--"))
    {
        i++;
        continue;
    }
    var script = (Dynamic)Json.parse(File.ReadAllText(args[i]));
    httpPort = script.ContainsKey("httpPort") ? script.ToInt("httpPort") : httpPort;
    socketPort = script.ContainsKey("socketPort") ? script.ToInt("socketPort") : socketPort;
    http.AddAll(script.ToDynamic("http") ?? new Dynamic());
    rules.InsertRange(0, script.ToList<object>("socket") ?? new List<object>());
}
for (int i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--http-port") httpPort = int.Parse(args[i + 1]);
    if (args[i] == "--socket-port") socketPort = int.Parse(args[i + 1]);
}

var httpListener = new TcpListener(IPAddress.Loopback, httpPort);
var socketListener = new TcpListener(IPAddress.Loopback, socketPort);
httpListener.Start();
socketListener.Start();
Log(new Dynamic { { "listening", new Dynamic { { "http", httpPort }, { "socket", socketPort } } } });
new Thread(() => Accept(httpListener, ServeHttp)).Start();
if (Console.IsInputRedirected)
    new Thread(Push) { IsBackground = true }.Start();
Accept(socketListener, ServeGame);

void Push()
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        if (line.Trim() == "") continue;
        var packet = Json.parse(line);
        lock (connections)
            foreach (var send in connections)
            {
                try { send(packet); }
                catch (IOException) { }
            }
    }
}

void Accept(TcpListener listener, Action<TcpClient, int> serve)
{
    for (int id = 1; ; id++)
    {
        var client = listener.AcceptTcpClient();
        int conn = id;
        new Thread(() => serve(client, conn)) { IsBackground = true }.Start();
    }
}

void ServeHttp(TcpClient client, int id)
{
    using (client)
    {
        var stream = client.GetStream();
        var head = new List<byte>();
        while (head.Count < 4 || Encoding.ASCII.GetString(head.ToArray(), head.Count - 4, 4) != "\r\n\r\n")
        {
            int b = stream.ReadByte();
            if (b < 0) return;
            head.Add((byte)b);
        }
        var lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
        string target = lines[0].Split(' ')[1];
        int length = lines.Select(l => l.Split(':', 2)).Where(p => p.Length == 2 && p[0].Trim().ToLowerInvariant() == "content-length").Select(p => int.Parse(p[1])).FirstOrDefault();
        var body = new byte[length];
        stream.ReadExactly(body);
        string method = target.Split('?')[0].TrimEnd('/').Split('/').Last();
        string text = Encoding.UTF8.GetString(body);
        object request;
        try { request = Json.parse(text); } catch (Exception) { request = text; }
        Log(new Dynamic { { "http", method }, { "target", target }, { "request", request } });

        bool found = http.ContainsKey(method);
        object reply = http[method];
        var bytes = Encoding.UTF8.GetBytes(!found ? "" : reply as string ?? Json.stringify(reply));
        var header = "HTTP/1.1 " + (found ? "200 OK" : "404 Not Found") + "\r\nContent-Type: " + (reply is string ? "text/plain" : "application/json")
            + "; charset=utf-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n";
        stream.Write(Encoding.ASCII.GetBytes(header));
        stream.Write(bytes);
        Log(new Dynamic { { "http", method }, { "status", found ? 200 : 404 }, { "reply", reply } });
    }
}

void ServeGame(TcpClient client, int id)
{
    using (client)
    {
        var stream = client.GetStream();
        var decoder = new Codec();
        var encoder = new Codec();
        Action<object> send = packet =>
        {
            lock (encoder)
            {
                var bytes = encoder.encode(packet);
                stream.Write(bytes.Buffer, 0, bytes.Length);
            }
            Log(new Dynamic { { "conn", id }, { "out", packet } });
        };
        lock (connections) connections.Add(send);
        Log(new Dynamic { { "conn", id }, { "open", client.Client.RemoteEndPoint.ToString() } });
        try
        {
            var header = new byte[2];
            bool open = true;
            while (open)
            {
                stream.ReadExactly(header);
                var payload = new byte[header[0] << 8 | header[1]];
                stream.ReadExactly(payload);
                var packet = decoder.decode(new ByteArray(payload));
                Log(new Dynamic { { "conn", id }, { "in", packet } });
                var rule = rules.FirstOrDefault(r => Matches(r.ToObject("match"), packet));
                if (rule == null) continue;
                foreach (var reply in rule.ToList<object>("send") ?? new List<object>())
                    send(reply);
                open = !rule.ToBool("close");
            }
        }
        catch (Exception e) when (e is IOException || e is EndOfStreamException)
        {
        }
        lock (connections) connections.Remove(send);
        Log(new Dynamic { { "conn", id }, { "closed", true } });
    }
}

static bool Matches(object want, object got)
{
    if (want is Dynamic w)
        return got is Dynamic g && w.All(p => g.ContainsKey(p.Key) && Matches(p.Value, g[p.Key]));
    return Json.stringify(want) == Json.stringify(got);
}

static void Log(Dynamic line)
{
    lock (Console.Out) Console.WriteLine(Json.stringify(line));
}
