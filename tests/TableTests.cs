/*
 * Plays the table as seat 0 through the full client loop. The constructor reuses the table model
 * that TableScene holds, resets the shared statics, connects the client to the test's listener and
 * drops its first packet. Tests feed table and lobby messages built by Deal, Update and Lobby
 * through Receive, then run the private Loop with Tick, which processes timers, updates the stage
 * and steps the game network, until Frames sees the expected state. The pointer is driven at
 * screen points worked out from rack slots or named zones. Outgoing packets are read back with
 * Sent, and web API requests from the ApiServer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Calrario;
using Calrario.Model;
using Calrario.Module;
using Calrario.Net;
using Taltetro;
using Taltetro.Table;
using Taltetro.model;
using Velleza;
using Xunit;
using static GameConnectionTests;
using Timer = Velleza.Timer;

/// <summary>
/// The table as the player at seat 0 uses it: the server's table messages over a game connection
/// to the test, the rack played with the pointer, and the packets that go out. The indicator is 44,
/// so the okey is 45; the player draws from seat 3's discards.
/// </summary>
[Collection("Stage2D")]
public class TableTests : IDisposable
{
    /// <summary>
    /// One frame: timers first, then the stage, then the network step. GameNetwork.I is null when
    /// no connection exists, which is why it is called with ?.
    /// </summary>
    class Loop : Game
    {
        public override void Update()
        {
            Timer.ProcessTimers();
            Stage2D.I.Update();
            GameNetwork.I?.step();
        }
    }

    static readonly Loop loop = new Loop();
    readonly TcpListener server = Listen();
    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly ApiServer api = new ApiServer();
    readonly TaltetroTableModel model;

    public TableTests()
    {
        // TableScene keeps in a static field the model it first met, so every test plays on that one.
        if (!(GlobalModel.tableModel is TaltetroTableModel))
            CalrarioController.Setup(new TaltetroController(), new TaltetroTableModel());
        // The model is read from TableScene's private static field and then set up again as the
        // controller's model. That way the model the assertions read is the one the scene draws
        // from.
        model = (TaltetroTableModel)typeof(TableScene).GetField("_tableModel", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        CalrarioController.Setup(new TaltetroController(), model);
        Notification.Setup(new TaltetroNotification());
        Analytics.Setup(new OkeyAnalytics());
        GameActivity.I ??= new GameActivity();
        Stage2D.Setup(new Point2D(1440, 960));
        Stage2D.I.Resize(1440, 960);
        // Clearing the scene means a TableScene left by an earlier test cannot satisfy a wait such
        // as Play's.
        Scene2D.currentScene = null;
        CmdScript.Register();
        Locale.Current = "en";
        Api.ApiUrl = api.Url;
        BlockManager.BlockedIds = new List<float>();
        // Money 5000 is what the lobby list sorts by, and what the create-table dialog checks the
        // bet against.
        GlobalModel.ME = new Dynamic { { "id", 1001 }, { "money", 5000 } };
        GlobalModel.lobbyList = new List<object> { new Dynamic { { "id", "101" }, { "name", "Çaylak" }, { "params", new Dynamic { { "name_en", "Rookie" } } } } };
        Connect(1001, server);
        client = RunUntil(server.AcceptTcpClientAsync(), 5);
        stream = client.GetStream();
        // The first packet the client sends after connecting is dropped, so Sent only returns
        // packets the test caused.
        RunUntil(ReadPacket(stream), 5);
    }

    public void Dispose()
    {
        // An old stage still hears the pointer, so it is left with nothing on it.
        while (Stage2D.I.FirstChild != null)
            Stage2D.I.FirstChild.RemoveSelf();
        Stop();
        client.Dispose();
        server.Stop();
        api.Dispose();
    }

    static void Tick()
    {
        // One platform tick runs Loop.Update once. The 2 ms sleep lets socket data and API replies
        // arrive between frames.
        Platform.Tick(loop, false);
        Thread.Sleep(2);
    }

    /// <summary>
    /// done is checked before each tick. The wait gives up after 1000 ticks, a little over two
    /// seconds of sleeps plus the frame time.
    /// </summary>
    static void Frames(Func<bool> done)
    {
        for (int i = 0; !done(); i++)
        {
            Assert.True(i < 1000, "timed out");
            Tick();
        }
    }

    /// <summary>A hand for seat 0, whose turn it is, with the given discards of seat 3; the pile's top is 7.</summary>
    static Dynamic Deal(int[] hand, params int[] leftDiscards) => (Dynamic)Json.parse($$$"""
        {"c":1,"t":2,"table":{"id":1,"name":"Masa 1","lobby":{"id":"101","params":{"minBet":100,"maxBet":1000}},"params":{"bet":100,"fl":0},
         "state":3,"turn":0,"rem":30000,"op":0,"guests":[],
         "seats":[{"id":1001,"name":"Me","money":5000},{"id":2001,"name":"Ayse","money":1500},{"id":2004,"name":"Can","money":3100},{"id":2005,"name":"Elif","money":8800}],
         "game":{"gosterge":44,"ns":7,"sc":40,"thrown":[[],[],[],[{{{string.Join(",", leftDiscards)}}}]],"twin":0,"bonus":0}},
         "board":{"stones":[{{{string.Join(",", hand)}}}]}}
        """);

    /// <summary>
    /// json must be bare members with no braces. They are appended after c 1 and t 2.
    /// </summary>
    static Dynamic Update(string json) => (Dynamic)Json.parse("{\"c\":1,\"t\":2," + json + "}");

    void Receive(params Dynamic[] packets)
    {
        // All packets are written before any frame runs, so the client may find several of them
        // waiting in one read.
        foreach (var packet in packets)
            stream.Write(Frame(packet));
    }

    void Play(int[] hand, params int[] leftDiscards)
    {
        Receive(Deal(hand, leftDiscards));
        // The wait ends only when the table scene is current and visible and every dealt tile is
        // on the rack.
        Frames(() => Scene2D.currentScene is TableScene && Scene.Visible && Rack.Count == hand.Length);
    }

    /// <summary>The next packet the client sent with command c; others (presence, pings) are skipped.</summary>
    Dynamic Sent(int c)
    {
        while (true)
        {
            var packet = RunUntil(ReadPacket(stream), 5);
            if (packet.ToInt("c") == c)
                return packet;
        }
    }

    static TableScene Scene => (TableScene)Scene2D.currentScene;

    /// <summary>
    /// Tiles whose source is the rack, in the order the stone layer collects them.
    /// </summary>
    static List<Stone> Rack => Scene.StoneLayer.CollectStonesBySource(Stone.SRC_ISTAKA);

    /// <summary>
    /// Single throws if the tile is missing or appears twice, which fails the test at the lookup.
    /// </summary>
    static Stone Tile(int no) => Rack.Single(stone => stone.No == no);

    /// <summary>The middle of a rack slot, on the screen (the design size here).</summary>
    static Point2D Slot(int slot) => new Point2D(StoneLayer.ISTAKA_ROWS[slot / 13].x + slot % 13 * 105 + 54, StoneLayer.ISTAKA_ROWS[slot / 13].y + 74);

    static Point2D Middle(string zone)
    {
        var sprite = Scene.GetChildByNameRecursive(zone);
        // The middle of the sprite's natural size, turned into stage coordinates so the pointer
        // can be sent there.
        return sprite.LocalToGlobal(sprite.GetNaturalWidth() / 2, sprite.GetNaturalHeight() / 2);
    }

    static void Tap(float x, float y)
    {
        // A tick after the press and after the release lets each one be handled in its own frame.
        Input.dispatchPointer(Input.PointerDown, x, y);
        Tick();
        Input.dispatchPointer(Input.PointerUp, x, y);
        Tick();
    }

    /// <summary>Press, one frame for the drag to take hold, move, one frame for the tiles to follow, release.</summary>
    static void Drag(Point2D from, Point2D to)
    {
        Input.dispatchPointer(Input.PointerDown, from.x, from.y);
        Tick();
        Input.dispatchPointer(Input.PointerMove, to.x, to.y);
        Tick();
        Input.dispatchPointer(Input.PointerUp, to.x, to.y);
        Tick();
    }

    /// <summary>
    /// The drag starts from the middle of the slot the tile holds now, taken from its Order.
    /// </summary>
    static void Drag(int no, Point2D to) => Drag(Slot(Tile(no).Order), to);

    // Sorted on the deal: 0 1 2 3 _ 28 29 30 _ 8 21 34 _ | 11 17 18 44 (slots 13..16).
    static readonly int[] Fourteen = { 0, 1, 2, 3, 17, 18, 8, 21, 34, 28, 29, 30, 44, 11 };

    // Sorted on the deal: 0 1 2 3 _ 17 18 19 _ 28 29 30 31 | 8 21 34 _ 50: runs and a set, and 50 to end with.
    static readonly int[] Winning = { 0, 1, 2, 3, 17, 18, 19, 8, 21, 34, 28, 29, 30, 31, 50 };

    [Fact]
    public void ADealOpensTheTableWithTheHandSortedOnTheRackAndTheNextPacketWaitsForTheFourthFrame()
    {
        // The sleep lets both packets reach the socket before the first tick, so the deal and the
        // turn update are waiting together.
        Receive(Deal(Winning), Update("\"action\":8,\"turn\":2,\"rem\":10000"));
        Thread.Sleep(300);

        Tick();
        Assert.IsType<TableScene>(Scene2D.currentScene);
        Assert.Equal(0, model.mySeat);
        Assert.Equal(Winning.OrderBy(n => n), model.MyStones.OrderBy(n => n));
        // Winning is laid out in slots 0–3, 5–7, 9–15 and 17. Slot 12 is the last of the first
        // row, so the run 28 to 31 ends there and 8 starts the second row at 13.
        Assert.Equal(new[] { 0, 1, 2, 3, 5, 6, 7, 9, 10, 11, 12, 13, 14, 15, 17 }, Rack.Select(stone => stone.Order).OrderBy(n => n));
        Assert.Equal(31, Rack.Single(stone => stone.Order == 12).No);
        // The turn is still 0 after four ticks and becomes 2 on the fifth, so the second packet is
        // held back for those frames.
        for (int i = 0; i < 3; i++)
            Tick();
        Assert.Equal(0, model.currentTurn);
        Tick();
        Assert.Equal(2, model.currentTurn);
    }

    [Fact]
    public void ADrawFromThePileAndAThrowByDragSendTheirPacketsAndChangeTheModelFirst()
    {
        Play(Fourteen);

        var pile = Scene.StoneLayer.CollectStonesBySource(Stone.SRC_BOARD).Last();
        // The last board stone is the top of the pile. Tapping 40 points inside its corner draws
        // it, and the packet with action 1 goes out.
        Tap(pile.X + 40, pile.Y + 40);
        Assert.Equal(1, Sent(1).ToInt("a"));
        Assert.Equal(15, model.MyStones.Count);
        Assert.Contains(7, model.MyStones);
        Assert.False(model.CanMakeGosterge);
        // The drawn tile takes the right-most free slot.
        Assert.Equal(25, Tile(7).Order);

        // The throw is applied at once: the tile leaves the model and the rack and goes on seat
        // 0's pile before any reply comes.
        Drag(11, Middle("THROW0"));
        var thrown = Sent(1);
        Assert.Equal(3, thrown.ToInt("a"));
        Assert.Equal(11, thrown.ToInt("s"));
        Assert.DoesNotContain(11, model.MyStones);
        Assert.Equal(new List<int> { 11 }, model.GetThrownStones(0));
        Assert.Equal(14, Rack.Count);
        // The turn passes to the next seat before the server says so.
        Assert.Equal(1, model.currentTurn);
    }

    [Fact]
    public void TheLeftNeighboursDiscardDraggedOntoTheRackIsTakenFromHisPile()
    {
        Play(Fourteen, 5, 19);

        // The last thrown stone is the top of seat 3's pile, here 19, with 5 under it.
        var discard = Scene.StoneLayer.CollectStonesBySource(Stone.SRC_THROWN).Last();
        Assert.Equal(19, discard.No);
        // Slot 12 is free in Fourteen's sorting, so the taken tile stays exactly where it was
        // dropped.
        Drag(new Point2D(discard.X + 40, discard.Y + 40), Slot(12));

        Assert.Equal(2, Sent(1).ToInt("a"));
        Assert.Equal(new List<int> { 5 }, model.GetThrownStones(3));
        Assert.Contains(19, model.MyStones);
        Assert.Equal(12, Tile(19).Order);
    }

    [Fact]
    public void RefusedMovesAreLoggedAndSendNothing()
    {
        Play(Fourteen);
        // With 14 tiles a throw waits for a draw.
        Drag(11, Middle("THROW0"));
        // The refusal shows only in the table log. The tile stays in the model, and no packet goes
        // out.
        Assert.Equal((int)GameLog.PickStoneFirst, ((Dynamic)Scene.TableLog.Value).ToInt("Type"));
        Assert.Contains(11, model.MyStones);

        // After the turn passes to seat 1, tapping the pile is logged as NotTurn and no tile is
        // added.
        Receive(Update("\"action\":8,\"turn\":1,\"rem\":10000"));
        Frames(() => model.currentTurn == 1);
        var pile = Scene.StoneLayer.CollectStonesBySource(Stone.SRC_BOARD).Last();
        Tap(pile.X + 40, pile.Y + 40);
        Assert.Equal((int)GameLog.NotTurn, ((Dynamic)Scene.TableLog.Value).ToInt("Type"));
        Assert.Equal(14, model.MyStones.Count);

        // The indicator may still be shown out of turn, and it is the next packet sent.
        Drag(44, Middle("GOSTERGEZONE"));
        var shown = Sent(1);
        Assert.Equal(6, shown.ToInt("a"));
        Assert.Equal(44, shown.ToInt("s"));
    }

    [Fact]
    public void ARackThatDoesNotFinishIsReportedAsEndtryAndAWinningOneSendsTheFinish()
    {
        Play(Winning);

        // Without the 0 the rack still holds its runs and set, but the 50 is left alone.
        Drag(0, Middle("GOSTERGEZONE"));
        Assert.Equal((int)GameLog.CantFinish, ((Dynamic)Scene.TableLog.Value).ToInt("Type"));
        // The refused finish is also reported to the web API as an Error request of type endtry.
        // It carries the okey, 45, one above the indicator 44.
        Frames(() => api.Sent("Error").Count > 0);
        var error = Assert.Single(api.Sent("Error"));
        Assert.Equal("endtry", error.ToString("type"));
        Assert.Equal(45, error.ToDynamic("data").ToInt("okey"));

        Drag(50, Middle("GOSTERGEZONE"));
        var finish = Sent(1);
        // The finish carries action 5, the last tile 50 and fn. tbl is the rack after 50 is
        // removed: two rows of 13 slots, with -1 for every empty one.
        Assert.Equal(5, finish.ToInt("a"));
        Assert.Equal(50, finish.ToInt("s"));
        Assert.True(finish.ToBool("fn"));
        Assert.Equal(new[] { 0, 1, 2, 3, -1, 17, 18, 19, -1, 28, 29, 30, 31, 8, 21, 34, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 }, finish.ToIntList("tbl"));
    }

    [Fact]
    public void TheServersFinishShowsTheWinnersTilesAndThePlayersGainedXp()
    {
        // SummaryModel is static, so it is cleared before and after the test to keep state from
        // leaking.
        SummaryModel.Clear();
        Play(Winning);

        // The server's finish names seat 0 as winner. A player update then brings the gained xp,
        // and the summary is complete once both are in.
        Receive(Update("\"action\":5,\"winner\":0,\"s\":50,\"fn\":1,\"money\":300,\"rv\":false,\"bonus\":0,"
                + "\"tbl\":[0,1,2,3,-1,17,18,19,-1,28,29,30,31,8,21,34,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1]"),
            (Dynamic)Json.parse("{\"c\":1,\"t\":3,\"player\":{\"id\":1001,\"money\":5300,\"xp\":40,\"minxp\":0,\"maxxp\":100,\"level\":1,\"gndxp\":40}}"));
        Frames(() => SummaryModel.Ready);

        Assert.Equal(4, model.State);
        Assert.True(model.AmIWon);
        Assert.Equal(300, model.WinnerMoney);
        var winner = Scene.GetChildByNameRecursive<Seat>("SEAT0");
        int rows = 0;
        for (var row = winner.StoneList.Container.FirstChild; row != null; row = row.Next)
            rows++;
        // One row per tbl entry, -1 slots included, which gives 26.
        Assert.Equal(26, rows);
        Assert.Equal(50, winner.FinishStone.Value);
        Assert.Equal(40, SummaryModel.GainedXp);
        Assert.Equal(40, ((Dynamic)winner.Player.Value).ToInt("gndxp"));
        SummaryModel.Clear();
    }

    /// <summary>A level-up's gift and level are held back once from what is shown; an update that brings neither lowers nothing again.</summary>
    [Fact]
    public void AnUpdateWithoutMoneyOrLevelLeavesTheHeldBackLevelUpGiftAsItWas()
    {
        SummaryModel.Clear();
        // The level-up brings money 6000 with a gift of 500 and level 2. What is shown holds both
        // back: 6000 − 500 = 5500, and level 1.
        Receive((Dynamic)Json.parse("{\"c\":1,\"t\":3,\"reason\":\"levelup\",\"player\":{\"id\":1001,\"money\":6000,\"xp\":140,\"minxp\":100,\"maxxp\":300,\"level\":2,\"gndxp\":140,\"gift\":500}}"));
        Frames(() => GlobalModel.myLevelId == 1);
        Assert.Equal(5500, GlobalModel.myMoney);

        // This update carries only xp. Waiting for xp 150 proves it was handled, and money and
        // level stay where they were held.
        Receive((Dynamic)Json.parse("{\"c\":1,\"t\":3,\"player\":{\"id\":1001,\"xp\":150}}"));
        Frames(() => GlobalModel.myXP == 150);
        Assert.Equal(5500, GlobalModel.myMoney);
        Assert.Equal(1, GlobalModel.myLevelId);
        SummaryModel.Clear();
    }

    /// <summary>My own draw from the left and my own throw are in the model when sent, so their echoes change nothing.</summary>
    [Fact]
    public void EchoesOfMyOwnDrawFromTheLeftAndThrowChangeNoPile()
    {
        Play(Fourteen, 5, 19);

        var discard = Scene.StoneLayer.CollectStonesBySource(Stone.SRC_THROWN).Last();
        Drag(new Point2D(discard.X + 40, discard.Y + 40), Slot(12));
        Assert.Equal(2, Sent(1).ToInt("a"));
        Drag(11, Middle("THROW0"));
        Assert.Equal(3, Sent(1).ToInt("a"));

        // These are the echoes of the draw and throw just sent, plus a turn update. Waiting for
        // turn 2 makes sure all three were handled before the piles are checked.
        Receive(Update("\"action\":2,\"played\":0,\"stone\":19,\"thr\":false"),
            Update("\"action\":3,\"played\":0,\"stone\":11,\"timeout\":false,\"turn\":1,\"rem\":30000"),
            Update("\"action\":8,\"turn\":2,\"rem\":30000"));
        Frames(() => model.currentTurn == 2);

        Assert.Equal(new List<int> { 5 }, model.GetThrownStones(3));
        Assert.Equal(new List<int> { 11 }, model.GetThrownStones(0));
        Assert.Equal(14, model.MyStones.Count);
    }

    [Fact]
    public void TheOtherSeatsMovesLandOnTheirPilesAndAThrowForMeIsTakenOffMyRack()
    {
        Play(Winning);

        // Seat 1 draws (next board stone 14) and throws 6. Then a timed-out throw for seat 0
        // throws 50 from the player's rack, leaving 14 tiles.
        Receive(Update("\"action\":1,\"played\":1,\"ns\":14,\"sc\":39,\"thr\":false"),
            Update("\"action\":3,\"played\":1,\"stone\":6,\"timeout\":false,\"turn\":2,\"rem\":30000"),
            Update("\"action\":3,\"played\":0,\"stone\":50,\"timeout\":true,\"turn\":1,\"rem\":30000"));
        Frames(() => !model.MyStones.Contains(50));

        Assert.Equal(14, model.GetNextBoardStone());
        Assert.Equal(new List<int> { 6 }, model.GetThrownStones(1));
        Assert.Equal(new List<int> { 50 }, model.GetThrownStones(0));
        Assert.Equal(14, Rack.Count);
        Assert.DoesNotContain(Rack, stone => stone.No == 50);
        Assert.Equal(1, model.currentTurn);
    }

    static void TapOn(Sprite2D sprite)
    {
        // Tapping 10 points inside the sprite's top-left corner hits the button, whatever its
        // size.
        var corner = sprite.LocalToGlobal(10, 10);
        Tap(corner.x, corner.y);
    }

    [Fact]
    public void AGuestSeesNoRackAndTheSitButtonOfAnEmptySeatAsksForThatSeat()
    {
        // Seat 0 is empty and the player is listed among the guests, so there is no rack, and only
        // the empty seat shows its Sit button.
        Receive((Dynamic)Json.parse("""
            {"c":1,"t":2,"table":{"id":1,"name":"Masa 1","lobby":{"id":"101","params":{}},"params":{"bet":100,"fl":0},"state":0,"op":1,
             "seats":[{},{"id":2001,"name":"Ayse"},{"id":2004,"name":"Can"},{"id":2005,"name":"Elif"}],"guests":[{"id":1001,"name":"Me"}],
             "game":{"thrown":[[],[],[],[]]}}}
            """));
        var sit = (Sprite2D)null;
        // sit is set inside the predicate so the wait hands back the button it found visible.
        Frames(() => Scene2D.currentScene is TableScene && (sit = Scene.GetChildByNameRecursive("SEAT0").GetChildByNameRecursive("Sit")).Visible);
        Assert.True(model.amIGuest);
        Assert.Empty(Rack);
        Assert.False(Scene.GetChildByNameRecursive("SEAT1").GetChildByNameRecursive("Sit").Visible);

        TapOn(sit);
        var request = Sent(0);
        // The target is the lobby id, the table id and the seat index: 101, 1 and 0. params is
        // sent empty.
        Assert.Equal("101/1/0", request.ToString("target"));
        Assert.Empty(request.ToDynamic("params"));
    }

    [Fact]
    public void AGuestWhoComesAndGoesAtATableThatListedNoneIsKeptAndLogged()
    {
        Receive((Dynamic)Json.parse("""
            {"c":1,"t":2,"table":{"id":9,"name":"Masa 9","lobby":{"id":"101","params":{}},"params":{"bet":100,"fl":0},"state":0,"op":1,
             "seats":[{"id":1001,"name":"Me"},{"id":2001,"name":"Ayse"},{},{}],"game":{"thrown":[[],[],[],[]]}}}
            """));
        // This table's message has no guests key. The wait uses the table id to tell this deal
        // from any earlier table.
        Frames(() => Scene2D.currentScene is TableScene && model.raw.ToInt("id") == 9);

        // A guest given as an object creates the guests list and logs PlayerJoined. The same guest
        // given as a bare id is removed and logs PlayerLeft.
        Receive(Update("\"guest\":{\"id\":3001,\"name\":\"Ali\"}"));
        Frames(() => model.raw.ContainsKey("guests"));
        Assert.Equal(3001, Assert.Single(model.raw.ToList<object>("guests")).ToInt("id"));
        Assert.Equal((int)GameLog.PlayerJoined, ((Dynamic)Scene.TableLog.Value).ToInt("Type"));

        Receive(Update("\"guest\":3001"));
        Frames(() => ((Dynamic)Scene.TableLog.Value).ToInt("Type") == (int)GameLog.PlayerLeft);
        Assert.Empty(model.raw.ToList<object>("guests"));
    }

    [Fact]
    public void StandingUpMakesThePlayerAGuestAndTakesAwayHisRack()
    {
        Play(Winning);

        // Standing up sends a standup target for the lobby. The server's seat update with state 0
        // then turns the player into a guest.
        TapOn(Scene.GetChildByNameRecursive("StandUp"));
        Assert.Equal("101/standup", Sent(0).ToString("target"));
        Receive(Update("\"seat\":0,\"state\":0,\"op\":1"));
        Frames(() => model.amIGuest);

        Assert.Empty(Rack);
        Assert.True(model.isSeatEmpty(0));
        Assert.Equal((int)GameLog.PlayerLeft, ((Dynamic)Scene.TableLog.Value).ToInt("Type"));
    }

    [Fact]
    public void InPairsModeARunsFinishIsRefused()
    {
        Play(Winning);

        // Asking for pairs sends action 7. The server's action 7 echo sets IsMyTwin and logs
        // TwinMode.
        TapOn(Scene.GetChildByNameRecursive("Pairs"));
        Assert.Equal(7, Sent(1).ToInt("a"));
        Receive(Update("\"action\":7,\"st\":0"));
        Frames(() => model.IsMyTwin);
        Assert.Equal((int)GameLog.TwinMode, ((Dynamic)Scene.TableLog.Value).ToInt("Type"));

        // Winning finishes with runs and a set, so in pairs mode the finish is refused as
        // HaveToFinishTwin.
        Drag(50, Middle("GOSTERGEZONE"));
        Assert.Equal((int)GameLog.HaveToFinishTwin, ((Dynamic)Scene.TableLog.Value).ToInt("Type"));
    }

    [Fact]
    public void TheCreateTableBetFollowsTheSliderAndABetAboveTheMoneyOpensBuyChipsInstead()
    {
        GlobalModel.lobbyId = "101";
        GlobalModel.lobbyParams = new Dynamic { { "minBet", 100 }, { "maxBet", 1000 } };
        // The last percent is 0, but the slider still opens at half way.
        UserPreferences.LastTablePercent = 0;
        var dialog = XmlLoader.loadFromAsset<CreateTableDialog>("layout/dialog/create.table.xml");
        Stage2D.I.AddChild(dialog);

        // The slider starts at half way at least: 100 + 900 * 0.5, in steps of 100.
        Frames(() => dialog.SCROLLBAR.Ratio == 0.5f);
        Tick();
        Assert.Equal(600L, dialog.Bet.Value);
        // At 0.3 the bet is 100 + 900 × 0.3 = 370, which the steps of 100 take to 400.
        dialog.SCROLLBAR.Ratio = 0.3f;
        Tick();
        Assert.Equal(400L, dialog.Bet.Value);
        // The flag chosen here reaches the create packet as its fl parameter.
        TableFlags.Init(TableFlags.FlagFast);
        dialog.Accept();
        var create = Sent(0);
        Assert.Equal("101/create", create.ToString("target"));
        Assert.Equal(400, create.ToDynamic("params").ToInt("bet"));
        Assert.Equal(4, create.ToDynamic("params").ToInt("fl"));

        // With money 300, the bet of 600 the slider opens at is above the money, so Accept opens
        // the buy dialog and sends nothing.
        GlobalModel.ME["money"] = 300;
        dialog = XmlLoader.loadFromAsset<CreateTableDialog>("layout/dialog/create.table.xml");
        Stage2D.I.AddChild(dialog);
        Frames(() => dialog.SCROLLBAR.Ratio == 0.5f);
        Tick();
        dialog.Accept();
        Assert.NotNull(Stage2D.I.GetChild<BuyModule>());
        // Nothing was sent for it: the next GET is the one sent here.
        GameNetwork.sendStandUp("101");
        Assert.Equal("101/standup", Sent(0).ToString("target"));
    }

    /// <summary>
    /// json must be bare members. They are appended after c 1 and t 1.
    /// </summary>
    static Dynamic Lobby(string json) => (Dynamic)Json.parse("{\"c\":1,\"t\":1," + json + "}");

    [Fact]
    public void ATableAddedChangedOrRemovedInTheLobbyChangesItsList()
    {
        // With money 5000 and ratio 10 the target bet is 500. The bet-500 table comes before the
        // bet-100 one, and once table 2's bet is 900 both are 400 away, and table 1 comes first.
        Receive(Lobby("\"id\":\"101\",\"name\":\"Çaylak\",\"params\":{\"tableListBetRatio\":10},\"l\":[{\"id\":1,\"name\":\"Masa 1\",\"bet\":100}]"));
        Frames(() => Scene2D.currentScene is LobbyScene);
        var tables = Scene2D.currentScene.GetChildByNameRecursive<ListModule>("Tables");
        Frames(() => Rows(tables, "Name").Count == 1);

        Receive(Lobby("\"u\":{\"id\":2,\"name\":\"Masa 2\",\"bet\":500}"));
        Frames(() => Rows(tables, "Name").Count == 2);
        // Nearest to a tenth of the money first.
        Assert.Equal(new[] { "Masa 2", "Masa 1" }, Rows(tables, "Name"));
        // An update with only id and bet changes that table's bet and keeps its name.
        Receive(Lobby("\"u\":{\"id\":2,\"bet\":900}"));
        Frames(() => Rows(tables, "Bet").Contains("900"));
        Assert.Equal(new[] { "Masa 1", "Masa 2" }, Rows(tables, "Name"));
        Receive(Lobby("\"r\":1"));
        Frames(() => Rows(tables, "Name").Count == 1);
        Assert.Equal("Masa 2", Rows(tables, "Name")[0]);
    }

    [Fact]
    public void APreviewShowsThatTablesSeatsWithAnEmptySeatLeftBlank()
    {
        // The preview's first seat is an empty object, so its Name row is null and the next seat's
        // money fills the second row.
        Receive(Lobby("\"preview\":{\"id\":1,\"seats\":[{},{\"id\":2001,\"name\":\"Ayse\",\"money\":1500}]}"));
        Frames(() => Stage2D.I.GetChild<ListModule>() is { Container.FirstChild: not null });
        var preview = Stage2D.I.GetChild<ListModule>();
        Assert.Equal(new[] { null, "Ayse" }, Rows(preview, "Name"));
        Assert.Equal("1500", Rows(preview, "Money")[1]);

        // A preview for another table refills the same list instead of opening a second one.
        Receive(Lobby("\"preview\":{\"id\":2,\"seats\":[{\"id\":2002,\"name\":\"Mehmet\",\"money\":9000}]}"));
        Frames(() => Rows(preview, "Name").SequenceEqual(new[] { "Mehmet" }));
        Assert.Same(preview, Stage2D.I.GetChild<ListModule>());
    }

    [Fact]
    public void AFinishedHandCountsForTheLeagueAndBackInTheLobbyThePlayerIsAskedToRate()
    {
        // The stored rate status for player 1001 is deleted so an earlier answer cannot keep the
        // rating prompt from showing.
        Storage.Delete("__rateV2Status__1001");
        Rate.Singleton.Setup(1, 1, 7, 1001, true);
        // The league count is read before the hand, and the finish must add exactly one.
        int played = LeagueModel.PlayCount["1001"].ToInt();
        Play(Winning);

        Receive(Update("\"action\":5,\"winner\":0,\"s\":50,\"fn\":1,\"money\":300,\"rv\":false,\"bonus\":0,\"tbl\":[]"));
        Frames(() => model.State == 4);
        Assert.Equal(played + 1, LeagueModel.PlayCount["1001"].ToInt());

        // Going back to the lobby after the finished hand puts a RateStar in the stage's last
        // child.
        Receive(Lobby("\"id\":\"101\",\"name\":\"Çaylak\",\"params\":{},\"l\":[]"));
        Frames(() => Scene2D.currentScene is LobbyScene);
        Assert.NotNull(Stage2D.I.LastChild.GetChild<RateStar>());
    }
}
