/*
 * Starts the whole client the way the launcher does: QuareLinActivity is started through the
 * application context, then the game is driven frame by frame with GameView.DrawFrame while the
 * tests check which scene is current. Start fixes the saved language, clears the synchronization
 * context, starts the activity and gives the view a 1440 by 960 surface. Frames draws frames until
 * a condition holds or the time limit fails the test. Tests that connect own a listener and use
 * the shared ApiServer, and always stop the connection and the listener in finally, since the
 * statics they touch are shared with the other test classes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Android.App;
using Android.Content;
using Calrario;
using Calrario.Model;
using Calrario.Net;
using Taltetro;
using Velleza;
using Xunit;
using static GameConnectionTests;

// The game's statics (stage, network, plugins) are shared by every test class.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The program's start: QuareLinActivity on the Android stand-in, run frame by frame as the launcher does.</summary>
[Collection("Stage2D")]
public class StartTests
{
    /// <summary>
    /// It is static so it stays up for every test in the class, including requests made after a
    /// test has ended.
    /// </summary>
    static readonly ApiServer api = new ApiServer();

    static GameView Start()
    {
        // A returning player: the language was chosen before.
        UserPreferences.Language = "tr";
        Application.SynchronizationContext = null;
        Application.Context.StartActivity(new Intent(Application.Context, typeof(QuareLinActivity)));
        var view = GameActivity.I.GameView;
        // Start draws no frame itself, so frame counts in the tests start from zero here.
        view.SurfaceChanged(1440, 960);
        return view;
    }

    /// <summary>
    /// done is checked before every frame, so a condition that already holds draws nothing. Each
    /// frame is followed by a 1 ms sleep, and the elapsed-time assert fails the test after the
    /// given seconds.
    /// </summary>
    internal static void Frames(GameView view, Func<bool> done, int seconds = 5)
    {
        var watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
            view.DrawFrame();
            Thread.Sleep(1);
        }
    }

    [Fact]
    public void TheLaunchSceneGivesWayToTheLoginSceneAfterSixtyFrames()
    {
        var view = Start();
        Assert.IsType<LaunchScene>(Scene2D.currentScene);
        // The launch scene stays through 59 frames and gives way on the 60th.
        for (int i = 0; i < 59; i++)
            view.DrawFrame();
        Assert.IsType<LaunchScene>(Scene2D.currentScene);
        view.DrawFrame();
        Assert.IsType<LoginScene>(Scene2D.currentScene);
        Assert.NotNull(Scene2D.currentScene.GetChildByNameRecursive("Guest"));
    }

    [Fact]
    public void ALobbyMessageTakesTheGameToTheLobbySceneWithItsTables()
    {
        var view = Start();
        // The lobby's modules ask the web API for their lists, also after the test.
        Api.ApiUrl = api.Url;
        var server = Listen();
        Connect(7, server);
        try
        {
            // The accept is started before frames are drawn, because the client connects during
            // those frames.
            var accept = server.AcceptTcpClientAsync();
            Frames(view, () => accept.IsCompleted);
            using var client = accept.Result;
            var stream = client.GetStream();
            // A player message (t 3) comes first, then a lobby message (t 1) with one table. The
            // lobby scene then lists that table by name.
            stream.Write(Frame(new Dynamic { { "c", 1 }, { "t", 3 }, { "player", new Dynamic { { "id", 7 }, { "name", "Ali" }, { "money", 100000 } } } }));
            stream.Write(Frame(new Dynamic
            {
                { "c", 1 }, { "t", 1 }, { "id", "101" }, { "name", "Rookie" }, { "params", new Dynamic { { "tableListBetRatio", 10 } } },
                { "l", new List<object> { new Dynamic { { "id", 1 }, { "name", "Table 1" }, { "bet", 100 } } } },
            }));
            Frames(view, () => Scene2D.currentScene is LobbyScene);
            Frames(view, () => Scene2D.currentScene.GetChildByNameRecursive("Tables").GetChildByNameRecursive("Name") != null);
            Assert.Equal("Table 1", ((Label)Scene2D.currentScene.GetChildByNameRecursive("Tables").GetChildByNameRecursive("Name")).Text);
            Assert.Equal("101", GlobalModel.lobbyId);
        }
        finally
        {
            Stop();
            server.Stop();
        }
    }

    [Fact]
    public void ANewerVersionIsOfferedAtTheLoginAndContinueGoesOnToTheGameServer()
    {
        var view = Start();
        Frames(view, () => Scene2D.currentScene is LoginScene);
        var server = Listen();
        // The Login reply names the listener's port as the game port and a version one above
        // GameInfo.Build, which makes the client show the NewVersion prompt.
        Api.DefaultApiUrl = Api.ApiUrl = api.Url;
        api.Reply("Login", "{\"success\":true,\"pid\":7,\"psid\":\"s-7\",\"gameHost\":\"127.0.0.1\",\"gamePort\":\"" + Port(server)
            + "\",\"serviceHost\":\"" + api.Url + "\",\"version\":" + (GameInfo.Build + 1) + ",\"privacy\":1}");
        try
        {
            // The tap at (600, 420) starts the login. While the prompt is up no game network
            // exists yet.
            Input.dispatchPointer(Input.PointerDown, 600, 420);
            Input.dispatchPointer(Input.PointerUp, 600, 420);
            var prompt = Scene2D.currentScene.GetChildByNameRecursive("NewVersion");
            Frames(view, () => prompt.Visible);
            Assert.Null(GameNetwork.I);

            // The tap at (720, 540) continues past the prompt, and the client then connects to the
            // listener.
            Input.dispatchPointer(Input.PointerDown, 720, 540);
            Input.dispatchPointer(Input.PointerUp, 720, 540);
            var accept = server.AcceptTcpClientAsync();
            Frames(view, () => accept.IsCompleted);
            // The connection is closed at once, since only the connect itself is checked.
            accept.Result.Dispose();
        }
        finally
        {
            Stop();
            server.Stop();
        }
    }

    [Fact]
    public void ALinkOpenedWhileTheGameRunsIsReportedAndOneForAnotherHostIsNot()
    {
        var view = Start();
        GlobalModel.myId = 7;
        Api.ApiUrl = api.Url;
        PromotionManager.Consume();
        // Both links arrive through NewIntent while the game runs. Only the one for the expected
        // host is reported, and Assert.All fails if any PagePostClick carries another id.
        GameActivity.I.NewIntent(new Intent().SetData(Android.Net.Uri.Parse("https://other.example/?pagePost=6")));
        GameActivity.I.NewIntent(new Intent().SetData(Android.Net.Uri.Parse("https://gamestudio.example/?pagePost=5")));
        PromotionManager.Consume();

        Frames(view, () => api.Sent("PagePostClick").Count > 0);
        Assert.All(api.Sent("PagePostClick"), click => Assert.Equal("5", click.ToString("pagePostId")));
    }
}
