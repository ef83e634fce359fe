/*
 * Exercises profile-side flows against the running game activity, a local game socket and the
 * ApiServer helper, which answers each call name with the canned body given to Reply and records
 * what was sent. Frames, Listen, Connect, ReadPacket, RunUntil and Stop come from the statically
 * imported test classes, and Until polls a plain condition. The tests share global state such as
 * UserPreferences, GlobalModel, MyLeagueModel and the stored rate status. Each one therefore sets
 * the ids and keys it reads and deletes or restores what it changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Calrario;
using Calrario.Model;
using Calrario.Module;
using Calrario.Net;
using Taltetro;
using Velleza;
using Xunit;
using static GameConnectionTests;
using static StartTests;

/// <summary>The language picker, the profile's checks, the league refresh and the rate prompt's rules.</summary>
[Collection("Stage2D")]
public class ProfileTests
{
    /// <summary>
    /// Polls done every 5 ms and fails the test once five seconds have passed; used where only
    /// state must change and no frames need driving.
    /// </summary>
    static void Until(Func<bool> done)
    {
        var watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.Elapsed.TotalSeconds < 5, "timed out");
            Thread.Sleep(5);
        }
    }

    /// <summary>
    /// Resets Application.SynchronizationContext, launches the activity and sizes the game surface
    /// to 1440x960, the space the tap coordinates in these tests use.
    /// </summary>
    static GameView Start()
    {
        Application.SynchronizationContext = null;
        Application.Context.StartActivity(new Intent(Application.Context, typeof(QuareLinActivity)));
        var view = GameActivity.I.GameView;
        view.SurfaceChanged(1440, 960);
        return view;
    }

    [Fact]
    public void TheFirstStartAsksTheLanguageAndLaterStartsKeepIt()
    {
        // A null language makes the first start show the language picker; finally sets both the
        // preference and the locale back to tr.
        UserPreferences.Language = null;
        try
        {
            var view = Start();
            Frames(view, () => Stage2D.I.GetChildByNameRecursive("English") != null);
            // This press and release must pick English, as the asserts on Language and
            // Locale.Current afterwards require.
            Input.dispatchPointer(Input.PointerDown, 600, 540);
            Input.dispatchPointer(Input.PointerUp, 600, 540);
            Frames(view, () => Scene2D.currentScene is LoginScene);
            Assert.Equal("en", UserPreferences.Language);
            Assert.Equal("en", Locale.Current);

            // The locale is switched to tr before the second start to prove the start restores the
            // saved en preference and shows no picker.
            Locale.Current = "tr";
            view = Start();
            Frames(view, () => Scene2D.currentScene is LoginScene);
            Assert.Null(Stage2D.I.GetChildByNameRecursive("English"));
            Assert.Equal("en", Locale.Current);
        }
        finally
        {
            UserPreferences.Language = Locale.Current = "tr";
        }
    }

    [Fact]
    public void TheProfileSendsOnlyANewKnownAvatarAndANewNonEmptyNickname()
    {
        // Listen opens the game socket and Connect logs player 1001 in; the first packet, with c
        // 0, is read before the profile actions so later reads see only what they send.
        var server = Listen();
        CalrarioController.Setup(new TaltetroController(), new TaltetroTableModel());
        GameActivity.I ??= new GameActivity();
        GlobalModel.ME = new Dynamic { { "id", 1001 }, { "name", "Ali" } };
        GlobalModel.myAvatarId = 4;
        Connect(1001, server);
        using var client = RunUntil(server.AcceptTcpClientAsync(), 5);
        var stream = client.GetStream();
        try
        {
            Assert.Equal(0, RunUntil(ReadPacket(stream), 5).ToInt("c"));
            // Another avatar is picked, then the own one again: it is selected back at no price.
            EditProfileModule.EditProfile();
            EditProfileModule.ChangeAvatar(3, 3000);
            EditProfileModule.ChangeAvatar(4, 10000);
            Assert.Equal(4, EditProfileModule.SelectedAvatarId.Value.ToLong());
            Assert.Equal(0, EditProfileModule.TotalPrice.Value.ToLong());
            var profile = new EditProfileModule();
            // Saving the unchanged avatar at price 0 sends no packet of its own: the next packet
            // read is the one carrying the new name.
            profile.SaveProfile(EditProfileModule.SelectedAvatarId.Value.ToLong(), EditProfileModule.TotalPrice.Value.ToInt());
            // An avatar that no loaded list holds is refused.
            var avatars = new AvatarListModule();
            var refused = 0;
            avatars.OnInvalidAvatar = sender => refused++;
            // Avatar 9 is in no loaded list, so OnInvalidAvatar fires exactly once.
            avatars.ChangeAvatar(9);
            Assert.Equal(1, refused);
            // The empty nickname is refused and Ali equals the current name, so only Veli leads to
            // a packet, checked below as c 1, t 3.
            foreach (var nick in new[] { "", "Ali", "Veli" })
            {
                profile.ChangeNick();
                Keyboard.Typed(nick);
            }

            var sent = RunUntil(ReadPacket(stream), 5);
            Assert.Equal(1, sent.ToInt("c"));
            Assert.Equal(3, sent.ToInt("t"));
            Assert.Equal("Veli", sent.ToString("name"));
        }
        finally
        {
            Stop();
            server.Stop();
        }
    }

    /// <summary>
    /// Builds a LeagueList reply for a three-player group in which player 5001 has myScore. With 70
    /// the order by score is 8 (90), 5001 (70), 7 (50); with 95 it becomes 5001, 8, 7.
    /// </summary>
    static string Group(int myScore) =>
        "{\"success\":true,\"remPlayCount\":0,\"listVersion\":1,\"state\":2,\"groupList\":["
        + "{\"nick\":\"A\",\"score\":50,\"avatar\":1,\"playerid\":7},"
        + "{\"nick\":\"Me\",\"score\":" + myScore + ",\"avatar\":2,\"playerid\":5001},"
        + "{\"nick\":\"B\",\"score\":90,\"avatar\":3,\"playerid\":8}],"
        + "\"leagueInfo\":{\"id\":2,\"combinedid\":21,\"rem\":60000,\"division\":\"II\",\"groupsize\":3}}";

    [Fact]
    public async Task ALeagueRefreshRanksTheGroupAndMarksWhoMovedUpOrDown()
    {
        using var api = new ApiServer();
        // League 2 is Silver with divisions II and I, and it matches the leagueInfo id 2 in the
        // group reply.
        api.Reply("LeagueInfo", "[{\"id\":1,\"desc_en\":\"Bronze\",\"divlist\":[\"I\"]},{\"id\":2,\"desc_en\":\"Silver\",\"divlist\":[\"II\",\"I\"]}]");
        api.Reply("LeagueList", Group(70));
        CalrarioController.Setup(new CalrarioController(), new TableModel());
        GlobalModel.myId = 5001;
        MyLeagueModel.ResetLeagueData();
        // Bindings on the module's rank tags read the values the league refresh publishes, as the
        // screen would see them.
        var rank = new Binding(null, LeagueModule.MyRankTag);
        var rankChange = new Binding(null, LeagueModule.MyRankChangeTag);

        var league = await LeagueModel.UpdateLeague(false);

        // Rows come back sorted by score from high to low: 90, 70, 50, which puts the player
        // second.
        Assert.Equal(new long[] { 8, 5001, 7 }, league.List.ConvertAll(row => row.Id));
        Assert.Equal(2, MyLeagueModel.Rank);
        Assert.Equal(2, rank.Value);
        Assert.Equal(70, MyLeagueModel.Score);
        Assert.Equal(21, MyLeagueModel.CombinedLeagueId);
        Assert.Equal("Silver", league.MyLeagueInfo.NameEN);
        // On the first load, with no earlier list to compare against, every row gets RankChange 1.
        Assert.All(league.List, row => Assert.Equal(1, row.RankChange));

        api.Reply("LeagueList", Group(95));
        // The refresh passes true and sends back the listVersion 1 from the previous reply.
        league = await LeagueModel.UpdateLeague(true);

        Assert.Equal(1, api.LastBody.ToInt("listVersion"));
        Assert.Equal(new long[] { 5001, 8, 7 }, league.List.ConvertAll(row => row.Id));
        // Player 5001 moved from 2nd to 1st and gets 2, player 8 fell from 1st to 2nd and gets 0,
        // and player 7 stayed 3rd with 1. The own value 2 also appears on the rank-change binding.
        Assert.Equal(new[] { 2, 0, 1 }, league.List.ConvertAll(row => row.RankChange));
        Assert.Equal(1, rank.Value);
        Assert.Equal(2, rankChange.Value);
    }

    [Fact]
    public async Task ALeagueIsNotFetchedAgainBeforeItsGamesArePlayed()
    {
        using var api = new ApiServer();
        api.Reply("LeagueInfo", "[{\"id\":1,\"desc_en\":\"Bronze\",\"divlist\":[\"I\"]}]");
        // State 1 is read as LEAGUE_STATE_NOTELIGIBLE and remPlayCount 3 means games remain. The
        // later UpdateLeague(true) therefore returns the same object without a second LeagueList
        // call.
        api.Reply("LeagueList", "{\"success\":true,\"remPlayCount\":3,\"state\":1}");
        GlobalModel.myId = 5002;
        // Rank is preset to 4 to show that a not-eligible league resets it to 0.
        MyLeagueModel.Rank = 4;

        var league = await LeagueModel.UpdateLeague(false);
        Assert.Equal(LeagueModel.League.LEAGUE_STATE_NOTELIGIBLE, league.State);
        Assert.Equal("", league.MyLeagueInfo.NextDivision);
        Assert.Same(league, await LeagueModel.UpdateLeague(true));

        Assert.Equal(1, api.Sent("LeagueList").Count);
        Assert.Equal(0, MyLeagueModel.Rank);
    }

    /// <summary>
    /// Prefix of the stored rate status; the player id is appended, so each test owns its record
    /// and deletes it before Setup.
    /// </summary>
    const string RateKey = "__rateV2Status__";

    [Fact]
    public void TheRatePromptWantsTheFirstDaysScoreThenTheLaterOneAndWaitsAfterANo()
    {
        using var api = new ApiServer();
        api.Reply("Ask2Rate", "{\"isRated\":false}");
        Storage.Delete(RateKey + 6001);
        var rate = Rate.Singleton;

        // Setup asks Ask2Rate and stores the status asynchronously, so the test waits until
        // IsFirstDay is stored before calling Check.
        rate.Setup(2, 5, 7, 6001, true);
        Until(() => Storage.Load<Dynamic>(RateKey + 6001).ToBool("IsFirstDay"));
        Assert.False(rate.Check());
        rate.IncrementPlayScore(2);
        Assert.True(rate.Check());

        var stored = Storage.Load<Dynamic>(RateKey + 6001);
        // A FirstDayDate of 0 puts the stored first day in the past, so the next
        // IncrementPlayScore call ends it.
        stored["FirstDayDate"] = 0;
        Storage.Save(RateKey + 6001, stored);
        rate.IncrementPlayScore(0);
        // The call that ends the first day still takes its score.
        Assert.True(rate.Check());
        // After that true answer Check stays false until more play score is added; 3 more makes it
        // true again.
        Assert.False(rate.Check());
        rate.IncrementPlayScore(3);
        Assert.True(rate.Check());

        // A no through RateUs(false) makes Check false straight away, even though the score was
        // enough.
        rate.RateUs(false, "com.example.quarelin2");
        Assert.False(rate.Check());
    }

    [Fact]
    public void APlayerWhoRatedIsNotAskedAgain()
    {
        using var api = new ApiServer();
        api.Reply("Ask2Rate", "{\"isRated\":true}");
        Storage.Delete(RateKey + 6002);

        Rate.Singleton.Setup(0, 0, 7, 6002, false);

        // Polled, because the isRated answer to Ask2Rate arrives asynchronously after Setup.
        Until(() => !Rate.Singleton.Check());
    }
}
