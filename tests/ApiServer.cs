/*
 * Runs a small in-process HTTP server for tests and points Api at it. A background loop accepts
 * each request, records its last path segment with its JSON body, picks a scripted reply under the
 * same lock that Reply and Hold take, and answers either at once or after a held task ends.
 * Replies and holds are read when a request arrives, so they must be set before the code under
 * test sends it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Calrario.Net;
using Velleza;

/// <summary>
/// The web API for tests, on a free port of 127.0.0.1, set as Api's address: each method answers
/// its replies in turn (the last one for good), any other method the fallback; every request is kept.
/// A held method's next reply waits for the given task.
/// </summary>
sealed class ApiServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly Dictionary<string, Queue<string>> replies = new Dictionary<string, Queue<string>>();
    readonly Dictionary<string, Task> holds = new Dictionary<string, Task>();
    public readonly string Url;
    public readonly ConcurrentQueue<(string Method, Dynamic Body)> Requests = new ConcurrentQueue<(string, Dynamic)>();

    public ApiServer(string fallback = "[]", int status = 200)
    {
        // Binding port 0 lets the system pick a free port, which is then reused for the
        // HttpListener prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Url = "//127.0.0.1:" + port + "/api";
        Api.DefaultApiUrl = Api.ApiUrl = Url;
        Task.Run(async () =>
        {
            // The loop has no exit; once Dispose closes the listener, GetContextAsync throws and
            // the task ends faulted.
            while (true)
            {
                var context = await listener.GetContextAsync();
                // For a request to ".../api/Login" the method is "Login".
                var method = context.Request.Url.Segments.Last();
                // The as cast leaves Body null whenever the parse gives anything other than a
                // Dynamic.
                Requests.Enqueue((method, Json.parse(new StreamReader(context.Request.InputStream).ReadToEnd()) as Dynamic));
                string reply = fallback;
                Task hold;
                lock (replies)
                {
                    if (replies.TryGetValue(method, out var queue))
                        reply = queue.Count > 1 ? queue.Dequeue() : queue.Peek();
                    // Removing the hold makes it apply only to the next request of that method.
                    holds.Remove(method, out hold);
                }
                Action answer = () =>
                {
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(reply));
                    context.Response.Close();
                };
                if (hold != null)
                    _ = hold.ContinueWith(_ => answer());
                else
                    answer();
            }
        });
    }

    public ApiServer Reply(string method, params string[] texts)
    {
        lock (replies)
            replies[method] = new Queue<string>(texts);
        return this;
    }

    public ApiServer Hold(string method, Task until)
    {
        lock (replies)
            holds[method] = until;
        return this;
    }

    public List<Dynamic> Sent(string method) => Requests.Where(r => r.Method == method).Select(r => r.Body).ToList();

    /// <summary>
    /// With no requests, LastOrDefault gives the default tuple, so the body is null.
    /// </summary>
    public Dynamic LastBody => Requests.LastOrDefault().Body;

    public void Dispose() => listener.Close();
}
