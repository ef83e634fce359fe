/*
 * Integration tests for login and the game-server connection on real loopback sockets. AuthTests
 * pairs Auth.Login with an ApiServer and scripted outcomes of the sign-in helpers;
 * GameConnectionTests acts as the game server on TcpListeners while the test thread runs frames.
 * In GameConnectionTests the client's timers and socket steps run only inside Loop.Update, so time
 * moves for the client only while RunUntil ticks it, and RunUntil fails the test on a timeout. The
 * helpers are internal so that other test classes can reuse them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Calrario;
using Calrario.Model;
using Calrario.Module;
using Calrario.Net;
using Taltetro;
using Velleza;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xunit;
using AppleSignIn = Velleza.Plugin.AppleSignIn.Helper;
using Timer = Velleza.Timer;

/// <summary>Auth.Login over the web API: what a success stores and the code each failure gives.</summary>
[Collection("Plugins")]
public class AuthTests
{
    /// <summary>
    /// Every call to any method gets the same reply and status; earlier game parameters are cleared
    /// so a failed login can be seen to store none, and ??= keeps an existing GameActivity.
    /// </summary>
    static ApiServer Serve(int status, string reply)
    {
        var server = new ApiServer(reply, status);
        // The login request still reaches this server, as the guest test shows, through
        // DefaultApiUrl, which ApiServer also set.
        Api.ApiUrl = null;
        GlobalModel.gameNetworkParams = null;
        Analytics.Setup(new OkeyAnalytics());
        GameActivity.I ??= new GameActivity();
        return server;
    }

    static Task<LoginModel> Login(LoginType type, string[] fbPermissions = null)
    {
        // The task completes when Auth.Login calls back, and WaitAsync throws a TimeoutException
        // after 10 seconds instead of hanging.
        var done = new TaskCompletionSource<LoginModel>();
        Auth.Login(type, done.SetResult, fbPermissions);
        return done.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task GuestLoginStoresTheGameServerParamsAndTheServiceHost()
    {
        using var server = Serve(200, "{\"success\":true,\"pid\":1001,\"psid\":\"s-1001\",\"gameHost\":\"127.0.0.1\",\"gamePort\":\"9001\","
            + "\"gamePortAlternatives\":\"9001,9002\",\"serviceHost\":\"//service.example/api\",\"isNew\":true,\"version\":100}");

        var reply = await Login(LoginType.Guest);

        Assert.True(reply.Success);
        Assert.Equal("Login", Assert.Single(server.Requests).Method);
        // A guest login is sent as type 1, as an Apple one is sent as type 3.
        Assert.Equal(1, server.LastBody.ToInt("type"));
        Assert.Equal(Key.Value, server.LastBody.ToString("deviceKey"));
        var p = GlobalModel.gameNetworkParams;
        Assert.Equal("127.0.0.1", p.ToString("host"));
        Assert.Equal("9001", p.ToString("port"));
        Assert.Equal("s-1001", p.ToString("session"));
        Assert.Equal(1001, p.ToInt("player"));
        // The comma-separated "9001,9002" must be stored as a list of two ports.
        Assert.Equal(new[] { "9001", "9002" }, p.ToList<string>("portAlternatives"));
        Assert.Equal("//service.example/api", p.ToString("serviceHost"));
        // After a login the service host also becomes the API address.
        Assert.Equal("//service.example/api", Api.ApiUrl);
        Assert.Equal(1001, GlobalModel.myId);
        Assert.True(GlobalModel.isNewPlayer);
        Assert.Equal(LoginType.Guest, UserPreferences.LastLoginType);
    }

    /// <summary>
    /// A server refusal keeps its own code and duration (0 when absent), while a body that is not
    /// JSON gives -17 and a 500 with no body gives -13.
    /// </summary>
    [Theory]
    [InlineData(200, "{\"success\":false,\"code\":-3,\"duration\":3600}", -3, 3600)]
    [InlineData(200, "{\"success\":false,\"code\":-4}", -4, 0)]
    [InlineData(200, "<html>blocked</html>", -17, 0)]
    [InlineData(500, "", -13, 0)]
    public async Task ServerRefusalGivesItsCodeAndNoReplyGivesTheNetworkCode(int status, string body, int code, long duration)
    {
        using var server = Serve(status, body);

        var reply = await Login(LoginType.Guest);

        Assert.False(reply.Success);
        Assert.Equal(code, reply.ErrorCode);
        Assert.Equal(duration, reply.BanDuration);
        // Serve cleared the parameters, so null shows a failure stores nothing.
        Assert.Null(GlobalModel.gameNetworkParams);
    }

    [Theory]
    [InlineData(AppleSignIn.Outcome.Cancel)]
    public async Task AppleSignInWithoutACodeGivesMinus21WithoutCallingTheApi(AppleSignIn.Outcome outcome)
    {
        using var server = Serve(200, "{\"success\":true}");
        AppleSignIn.NextResult = outcome;

        Assert.Equal(-21, (await Login(LoginType.Apple)).ErrorCode);
        Assert.Empty(server.Requests);
    }

    [Fact]
    public async Task AppleSignInSendsItsCode()
    {
        // The reply fails with -1 so that only the request is checked: type 3 and a non-empty
        // appleAuthCode.
        using var server = Serve(200, "{\"success\":false,\"code\":-1}");

        Assert.Equal(-1, (await Login(LoginType.Apple)).ErrorCode);
        Assert.Equal(3, server.LastBody.ToInt("type"));
        Assert.NotEmpty(server.LastBody.ToString("appleAuthCode"));
    }

    [Theory]
    [InlineData(LoginManager.Outcome.Cancel, -15)]
    [InlineData(LoginManager.Outcome.Error, -5)]
    public async Task FacebookSignInFailureGivesItsCodeAndClearsTheLastLoginType(LoginManager.Outcome outcome, int code)
    {
        using var server = Serve(200, "{\"success\":true}");
        Velleza.Plugin.Facebook.FbHelper.Initialize(new Android.App.Activity());
        // With no token a real login is needed, and presetting the last login type shows that the
        // failure clears it.
        AccessToken.CurrentAccessToken = null;
        UserPreferences.LastLoginType = LoginType.Facebook;
        LoginManager.NextResult = outcome;

        Assert.Equal(code, (await Login(LoginType.Facebook, new[] { "public_profile" })).ErrorCode);
        // A cancel gives -15 and an error -5, and neither reaches the API.
        Assert.Equal(LoginType.None, UserPreferences.LastLoginType);
        Assert.Empty(server.Requests);
    }
}

/// <summary>The game server connection: TCPSocket under GameNetwork, run by the game loop.</summary>
[Collection("Stage2D")]
public class GameConnectionTests
{
    /// <summary>
    /// Each frame runs due timers first, then steps the network once it has been started.
    /// </summary>
    class Loop : Game
    {
        public override void Update()
        {
            Timer.ProcessTimers();
            GameNetwork.I?.step();
        }
    }

    static readonly Loop loop = new Loop();

    /// <summary>Runs game frames until done is true; fails after the given seconds.</summary>
    internal static void RunUntil(Func<bool> done, int seconds)
    {
        var watch = Stopwatch.StartNew();
        while (!done())
        {
            // The check sits inside the loop, so a stalled condition fails with "timed out"
            // instead of hanging.
            Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
            Platform.Tick(loop, false);
            // The pause between frames lets socket I/O and the server-side tasks make progress.
            Thread.Sleep(5);
        }
    }

    internal static T RunUntil<T>(Task<T> task, int seconds)
    {
        RunUntil(() => task.IsCompleted, seconds);
        // If the task faulted, Result rethrows its error wrapped in an AggregateException.
        return task.Result;
    }

    internal static TcpListener Listen()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return listener;
    }

    internal static int Port(TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

    internal static async Task<Dynamic> ReadPacket(NetworkStream stream)
    {
        var header = new byte[2];
        await stream.ReadExactlyAsync(header);
        // The two header bytes are a big-endian length: "00 2C" gives a 44-byte payload, so one
        // packet holds at most 65535 bytes; ReadExactlyAsync throws if the stream ends first.
        var payload = new byte[header[0] << 8 | header[1]];
        await stream.ReadExactlyAsync(payload);
        return (Dynamic)new Codec().decode(new ByteArray(payload));
    }

    internal static byte[] Frame(Dynamic packet)
    {
        var bytes = new Codec().encode(packet);
        // The range includes the two-byte length, giving a frame ready to write to the socket.
        return bytes.Buffer[..bytes.Length];
    }

    static void Start(params TcpListener[] ports)
    {
        // A fresh controller and table model each time keep state from earlier tests out.
        CalrarioController.Setup(new CalrarioController(), new TableModel());
        GameActivity.I ??= new GameActivity();
        Connect(7, ports);
    }

    /// <summary>
    /// Starts the game's connection as the player to the ports in turn; a new service host each time,
    /// so no port remembered by an earlier start is tried first.
    /// </summary>
    internal static void Connect(int player, params TcpListener[] ports)
    {
        // The first listener is the main port and all of them, in the order given, are the
        // alternatives.
        GlobalModel.gameNetworkParams = new Dynamic
        {
            { "host", "127.0.0.1" },
            { "port", Port(ports[0]).ToString() },
            { "session", "s-" + player },
            { "player", player },
            { "portAlternatives", new List<string>(Array.ConvertAll(ports, p => Port(p).ToString())) },
            { "serviceHost", "//" + Guid.NewGuid().ToString("N") + ".example" },
        };
        GameNetwork.start();
    }

    /// <summary>The text of the label of that name in each row of a list, in order.</summary>
    internal static List<string> Rows(ListModule list, string label)
    {
        var texts = new List<string>();
        // Rows are the container's children in order; a named child that is not a Label makes the
        // cast throw.
        for (var row = list.Container.FirstChild; row != null; row = row.Next)
            texts.Add(((Label)row.GetChildByNameRecursive(label)).Text);
        return texts;
    }

    internal static void Stop()
    {
        GameNetwork.I?._timer.stop();
        GameNetwork.I?.destroy();
        GameNetwork.I = null;
    }

    [Fact]
    public void WithoutAFirstPacketWithin5SecondsTheClientDisconnectsAndTriesTheNextPort()
    {
        var first = Listen();
        var second = Listen();
        Start(first, second);
        try
        {
            // The first port accepts and never writes, so the client gets no first packet; its
            // login carries c 0, the player and the session.
            using var quiet = RunUntil(first.AcceptTcpClientAsync(), 5);
            var login = RunUntil(ReadPacket(quiet.GetStream()), 5);
            // Taken right after the login arrives, as the start of the 5 second wait.
            var connectedAt = GameNetwork.I.connectedAt;
            Assert.Equal(0, login.ToInt("c"));
            Assert.Equal(7, login.ToInt("player"));
            Assert.Equal("s-7", login.ToString("session"));

            // A read of 0 bytes means the client closed the connection.
            Assert.Equal(0, RunUntil(quiet.GetStream().ReadAsync(new byte[1]).AsTask(), 10));
            // The 5 seconds of the rule plus up to 3 seconds for frame timing.
            Assert.InRange(Platform.RealTime - connectedAt, 5000, 8000);

            // The client then tries the second port and logs in again with the same session.
            using var next = RunUntil(second.AcceptTcpClientAsync(), 5);
            Assert.Equal("s-7", RunUntil(ReadPacket(next.GetStream()), 5).ToString("session"));
        }
        finally
        {
            Stop();
            first.Stop();
            second.Stop();
        }
    }

    [Fact]
    public void APingThatGetsNoReplyWithinFifteenSecondsMarksTheNetworkSlow()
    {
        var server = Listen();
        Start(server);
        try
        {
            using var client = RunUntil(server.AcceptTcpClientAsync(), 5);
            var stream = client.GetStream();
            RunUntil(ReadPacket(stream), 5);
            // A first packet, then no reply to the client's pings.
            stream.Write(Frame(new Dynamic { { "c", BaseNetwork.CMD_PING } }));
            // Other packets are skipped until the client sends a ping of its own; its arrival
            // starts the 15 second wait.
            while (RunUntil(ReadPacket(stream), 10).ToInt("c") != BaseNetwork.CMD_PING) { }
            var sentAt = Platform.RealTime;
            Assert.False(GameNetwork.I.isNetworkSlow);

            RunUntil(() => GameNetwork.I.isNetworkSlow, 20);
            // 15 seconds of the rule plus up to 3 for frame timing.
            Assert.InRange(Platform.RealTime - sentAt, 15000, 18000);
        }
        finally
        {
            Stop();
            server.Stop();
        }
    }

    [Fact]
    public void PacketsSplitAcrossReadsReachTheGameInOrderAndThePlayerIsAnswered()
    {
        var server = Listen();
        // An empty list to start, so the count shows when all four lobbies have arrived.
        GlobalModel.lobbyList = new List<object>();
        Start(server);
        try
        {
            using var client = RunUntil(server.AcceptTcpClientAsync(), 5);
            var stream = client.GetStream();
            RunUntil(ReadPacket(stream), 5);

            var player = Frame(new Dynamic { { "c", 1 }, { "t", 3 }, { "player", new Dynamic { { "id", 7 }, { "name", "Ali" }, { "money", 100000 } } } });
            Dynamic Lobby(string id, long entry, long maxBet) => new Dynamic { { "id", id }, { "params", new Dynamic { { "entry", entry }, { "maxBet", maxBet } } } };
            var lobbies = Frame(new Dynamic { { "c", 1 }, { "t", 0 }, { "status", true },
                { "list", new List<object> { Lobby("101", 100, 10), Lobby("102", 100, 10), Lobby("103", 50, 5), Lobby("104", 200, 20) } } });
            // The player frame arrives in three writes: 1 byte that is half the length, 6 bytes
            // that finish the length and start the payload, then the rest together with the whole
            // lobby frame, so two packets share one read.
            RunUntil(Task.Run(async () =>
            {
                stream.Write(player, 0, 1);
                await Task.Delay(100);
                stream.Write(player, 1, 6);
                await Task.Delay(100);
                stream.Write([.. player[7..], .. lobbies]);
                return true;
            }), 5);

            var answers = new List<string>();
            // Reads the client's packets until one has y "LoginSuccess"; a packet without y counts
            // as "".
            while (!answers.Contains("LoginSuccess"))
                answers.Add(RunUntil(ReadPacket(stream), 5).ToString("y") ?? "");
            Assert.Equal("Ali", GlobalModel.ME.ToString("name"));
            Assert.Equal(100000, GlobalModel.ME.ToLong("money"));
            RunUntil(() => GlobalModel.lobbyList.Count == 4, 5);
            // Sorted by entry, then maxBet; the two equal lobbies keep the server's order.
            Assert.Equal(new[] { "103", "101", "102", "104" }, GlobalModel.lobbyList.Select(lobby => lobby.ToString("id")));
        }
        finally
        {
            Stop();
            server.Stop();
        }
    }
}
