/*
 * Tests the shop, ad and bonus flows on a game thread driven by hand. A SynchronizationContext
 * queues continuations, and RunUntil runs them together with timer, stage and network frames until
 * a condition holds. Purchases go through BuyModule and the Billing plugin, with ApiServer replies
 * for Product, StartTransaction and EndTransaction. Saved transaction ids and pending store
 * purchases show whether a purchase was settled. Bonus tests log in over a real socket through
 * BonusScreen, which feeds bonus packets and opens the bonus layout; taps drive the screen and the
 * packets read back show what the client sent.
 */
using System;
using System.Collections.Concurrent;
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
using Taltetro.Tools;
using Velleza.Plugin.Ad;
using Velleza.Plugin.Billing;
using Xunit;
using static GameConnectionTests;
using Timer = Velleza.Timer;

/// <summary>The shop: buying coins over the store stand-in, and the bonus timer and claim rules.</summary>
[Collection("Stage2D")]
public class ShopTests : IDisposable
{
    /// <summary>The game thread: awaits resume here between frames, as on the launcher's UI thread.</summary>
    sealed class GameThread : SynchronizationContext
    {
        /// <summary>
        /// Work posted by awaits from any thread; only RunUntil drains it, on the test thread, so
        /// continuations run in order between frames.
        /// </summary>
        readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

        /// <summary>
        /// One frame: timers run first so expired ones act before the stage updates, then the
        /// stage, then a network step when a connection exists.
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

        readonly Loop loop = new Loop();

        public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue((callback, state));

        /// <summary>
        /// The condition is checked before each pass, so nothing runs when it already holds. Each
        /// pass runs all queued work, ticks one frame and sleeps 2 ms, and the test fails once the
        /// limit passes.
        /// </summary>
        public void RunUntil(Func<bool> done, int seconds = 10)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                while (posted.TryDequeue(out var work))
                    work.Item1(work.Item2);
                Platform.Tick(loop, false);
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Pumps until the task completes so its continuations posted here can run; Result then
        /// returns without blocking and rethrows a fault wrapped in an AggregateException.
        /// </summary>
        public T RunUntil<T>(Task<T> task)
        {
            RunUntil(() => task.IsCompleted);
            return task.Result;
        }
    }

    readonly GameThread game = new GameThread();
    /// <summary>
    /// Field initializers run before the constructor body, so this holds the context that was
    /// current before the test installs its own; Dispose puts it back.
    /// </summary>
    readonly SynchronizationContext previous = SynchronizationContext.Current;

    public ShopTests()
    {
        SynchronizationContext.SetSynchronizationContext(game);
        GameActivity.I ??= new GameActivity();
        // The stage is sized to 1440x960, the space the tap coordinates in these tests use.
        Stage2D.Setup(new Point2D(1440, 960));
        Stage2D.I.Resize(1440, 960);
        Analytics.Setup(new OkeyAnalytics());
        GlobalModel.myId = 1001;
        // Ids saved by earlier tests are cleared so LoadTransactionId starts at 0 for both
        // products.
        foreach (var id in new[] { "coins_10k", "coins_50k" })
            BuyModule.DeleteTransactionId(id);
    }

    public void Dispose() => SynchronizationContext.SetSynchronizationContext(previous);

    static void Tap(float x, float y)
    {
        Input.dispatchPointer(Input.PointerDown, x, y);
        Input.dispatchPointer(Input.PointerUp, x, y);
    }

    /// <summary>
    /// Canned replies: two products, StartTransaction always returns id 7001, and EndTransaction
    /// reports a completed, verified purchase of 50000 chips in product group 2.
    /// </summary>
    static ApiServer Shop() => new ApiServer()
        .Reply("Product", "[{\"id\":1,\"externalref\":\"coins_10k\",\"chipamount\":10000,\"price\":4.99,\"productgroupid\":1},"
            + "{\"id\":2,\"externalref\":\"coins_50k\",\"chipamount\":50000,\"price\":19.99,\"productgroupid\":2}]")
        .Reply("StartTransaction", "{\"success\":true,\"transactionid\":7001}")
        .Reply("EndTransaction", "{\"completed\":true,\"verified\":true,\"chip\":50000,\"productGroupId\":2}");

    [Fact]
    public void AnUnpaidPurchaseInTheShopClosesItsTransactionWithTheStoresCode()
    {
        using var server = Shop();
        var shop = Script.Open("layout/shop/buy.xml", new object[] { "Shop" });
        Stage2D.I.AddChild(shop);
        var rows = shop.GetChildByNameRecursive("Container");
        // Waits until at least two product rows have been built from the Product reply before
        // tapping.
        game.RunUntil(() => rows.FirstChild?.Next != null);
        Assert.Equal("10000", ((Label)rows.FirstChild.GetChildByNameRecursive("Chips")).Text);

        Tap(300, 230);
        // No paid purchase was set up, so the store reports a cancel and the shop shows Failed
        // instead of Purchased.
        game.RunUntil(() => shop.GetChildByNameRecursive("Failed").Visible);

        var start = Assert.Single(server.Sent("StartTransaction"));
        Assert.Equal("coins_10k", start.ToString("productId"));
        Assert.Equal(1001, start.ToInt("playerId"));
        Assert.Equal("Shop", start.ToString("source"));
        // The end call carries no receipt and the store's UserCancelled code, and the saved
        // transaction id is cleared afterwards.
        var end = Assert.Single(server.Sent("EndTransaction"), e => e.ToLong("transactionId") == 7001);
        Assert.Null(end["receipt"]);
        Assert.Equal((int)Billing.ResponseCode.UserCancelled, end.ToInt("code"));
        Assert.Equal(0, BuyModule.LoadTransactionId("coins_10k"));
        Assert.False(shop.GetChildByNameRecursive("Purchased").Visible);
    }

    [Fact]
    public void APaidPurchaseEndsItsTransactionWithTheReceiptIsConsumedAndRaisesTheProductGroup()
    {
        using var server = Shop();
        GlobalModel.ME = new Dynamic { { "id", 1001 }, { "playerMaxProductGroupId", 0 } };
        var buy = new BuyModule { _source = "Offer" };

        // Makes the next store purchase succeed with a receipt.
        Billing.SetNextPurchasePaid();
        Assert.True(game.RunUntil(buy.MakePurchase("coins_50k")));

        var end = Assert.Single(server.Sent("EndTransaction"), e => e.ToLong("transactionId") == 7001);
        Assert.StartsWith("receipt-", end.ToString("receipt"));
        Assert.Equal(0, end.ToInt("code"));
        // An empty purchase list shows the store purchase was consumed once the server completed
        // it; the player's max product group rises to 2 from the reply.
        Assert.Empty(game.RunUntil(Billing.GetPurchases()).Purchases);
        Assert.Equal(0, BuyModule.LoadTransactionId("coins_50k"));
        Assert.Equal(2, GlobalModel.ME.ToInt("playerMaxProductGroupId"));
    }

    [Fact]
    public void APurchaseTheServerDidNotCompleteStaysInTheStoreAndIsSettledOnTheRetry()
    {
        // The two EndTransaction bodies are answered in turn: first not completed, then completed
        // for 10000 chips.
        using var server = Shop().Reply("EndTransaction", "{\"completed\":false}", "{\"completed\":true,\"chip\":10000,\"productGroupId\":1}");
        GlobalModel.ME = new Dynamic { { "id", 1001 } };
        var buy = new BuyModule();

        Billing.SetNextPurchasePaid();
        // An incomplete end makes MakePurchase return false, keeps id 7001 saved and leaves the
        // purchase unconsumed in the store.
        Assert.False(game.RunUntil(buy.MakePurchase("coins_10k")));
        Assert.Equal(7001, BuyModule.LoadTransactionId("coins_10k"));
        var receipt = Assert.Single(game.RunUntil(Billing.GetPurchases()).Purchases).Receipt;

        // The retry starts without any call from the test; it is done when a second EndTransaction
        // with the same receipt was sent and the saved id was cleared.
        game.RunUntil(() => server.Sent("EndTransaction").Count(e => e.ToString("receipt") == receipt) == 2 && BuyModule.LoadTransactionId("coins_10k") == 0);
        var settle = server.Sent("EndTransaction").Last(e => e.ToString("receipt") == receipt);
        // The retry reuses the saved transaction id 7001 rather than starting a new transaction.
        Assert.Equal(7001, settle.ToLong("transactionId"));
        Assert.Empty(game.RunUntil(Billing.GetPurchases()).Purchases);
    }

    [Fact]
    public void AnInterstitialLoadedTwiceReportsItsErrorOnce()
    {
        AdModule.SetAdMap(Const.AdMap);
        var ad = new AdModule { AdId = "daily" };
        var errors = 0;
        ad.OnError = sender => errors++;

        // Two loads meet one error: the error callback must fire once, not once per load call.
        ad.LoadInterstitialVideo();
        ad.LoadInterstitialVideo();
        AdAPI.Singleton.OnInterstitialError(509);

        Assert.Equal(1, errors);
    }

    /// <summary>A game server that has sent the player and a first bonus state, with the bonus screen open.</summary>
    sealed class BonusScreen : IDisposable
    {
        readonly TcpListener listener = Listen();
        readonly TcpClient client;
        readonly NetworkStream stream;
        public readonly Sprite2D Screen;

        /// <summary>
        /// The order matters: accept, read the client's first packet, send the player, then skip
        /// packets until LoginSuccess so later reads start after login. The timed bonus is captured
        /// before bonusinfo is sent, so the wait can see it replaced, and only then is the layout
        /// loaded.
        /// </summary>
        public BonusScreen(GameThread game, Dynamic bonusinfo)
        {
            CalrarioController.Setup(new TaltetroController(), new TaltetroTableModel());
            Connect(1001, listener);
            client = game.RunUntil(listener.AcceptTcpClientAsync());
            stream = client.GetStream();
            game.RunUntil(ReadPacket(stream));
            Send(new Dynamic { { "c", 1 }, { "t", 3 }, { "player", new Dynamic { { "id", 1001 }, { "money", 5000 } } } });
            // Discards every packet the client sends before LoginSuccess.
            while (game.RunUntil(ReadPacket(stream)).ToString("y") != "LoginSuccess")
            {
            }
            var old = BonusModel.Get("timed");
            Send(bonusinfo);
            game.RunUntil(() => BonusModel.Get("timed") != old);
            Screen = XmlLoader.loadFromAsset("layout/shop/bonus.xml");
            Stage2D.I.AddChild(Screen);
        }

        public void Send(Dynamic packet) => stream.Write(Frame(packet));

        public Task<Dynamic> Next() => ReadPacket(stream);

        /// <summary>
        /// Looks the named child up under the TimedTimer node and reports whether it is visible.
        /// </summary>
        public bool Shown(string name) => Screen.GetChildByNameRecursive("TimedTimer").GetChildByNameRecursive(name).Visible;

        public void Dispose()
        {
            Stop();
            client.Dispose();
            listener.Stop();
        }
    }

    /// <summary>
    /// Builds a t 4 packet whose bonusinfo holds one timed bonus with seconds left in r. When
    /// claimed is positive an m entry is added; the tests see 500 shown as Prize after such an
    /// answer.
    /// </summary>
    static Dynamic TimedBonus(int seconds, long claimed = 0)
    {
        var bonus = new Dynamic
        {
            { "d", new Dynamic { { "t", (int)BonusType.Time }, { "l", new List<object> { new Dynamic { { "d", 600 }, { "m", 500 } } } } } },
            { "c", 0 }, { "r", seconds }, { "adm", 0 }, { "w", false }, { "n", 0 }, { "o", 0 }, { "rc", 0 },
        };
        if (claimed > 0)
            bonus["m"] = new Dynamic { { "c", 0 }, { "m", claimed } };
        return new Dynamic { { "c", 1 }, { "t", 4 }, { "bonusinfo", new Dynamic { { "timed", bonus } } } };
    }

    [Fact]
    public void ATimedBonusCountsDownToReadyAndOneClaimIsSentUntilTheServerPays()
    {
        using var server = new BonusScreen(game, TimedBonus(2));
        var sec1 = (Label)server.Screen.GetChildByNameRecursive("sec1");
        var sec1fake = (Label)server.Screen.GetChildByNameRecursive("sec1fake");
        // The count may show in sec1 or in sec1fake, whichever is visible; reaching 1 from 2 shows
        // the countdown is running.
        game.RunUntil(() => (sec1.Visible ? sec1 : sec1fake).Text == "1");
        Assert.False(server.Shown("Claim"));

        game.RunUntil(() => server.Shown("Claim"));
        var next = server.Next();
        // Tapped twice while Claim is shown; only one BonusClaim may be sent.
        Tap(800, 170);
        Tap(800, 170);
        var claim = game.RunUntil(next);
        Assert.Equal("BonusClaim", claim.ToString("y"));
        Assert.Equal("timed", claim.ToString("p1"));

        // The answer with an m entry pays 500 and restarts the bonus at 600 seconds, which hides
        // Claim.
        server.Send(TimedBonus(600, 500));
        game.RunUntil(() => !server.Shown("Claim"));
        Assert.Equal("500", ((Label)server.Screen.GetChildByNameRecursive("TimedTimer").GetChildByNameRecursive("Prize")).Text);
        // A player event sent now must be the next packet read, so no second BonusClaim from the
        // double tap is queued before it.
        GameNetwork.sendPlayerEvent("Marker");
        Assert.Equal("Marker", game.RunUntil(server.Next()).ToString("y"));
    }

    [Fact]
    public void AnAnswerWithoutClaimInfoIsAClaimErrorAndTheBonusCanBeClaimedAgain()
    {
        using var server = new BonusScreen(game, TimedBonus(0));
        var timed = (BonusModule)server.Screen.GetChildByNameRecursive("Timed");
        int errors = 0;
        timed.OnClaimError = sender => errors++;
        game.RunUntil(() => server.Shown("Claim"));
        Tap(800, 170);
        Assert.Equal("BonusClaim", game.RunUntil(server.Next()).ToString("y"));

        // Answering with a bonus that has no m entry raises OnClaimError once, leaves Prize empty
        // and shows Claim again.
        server.Send(TimedBonus(0));
        game.RunUntil(() => errors == 1);
        Assert.Null(((Label)timed.GetChildByNameRecursive("Prize")).Text);
        game.RunUntil(() => server.Shown("Claim"));
        Tap(800, 170);
        Assert.Equal("BonusClaim", game.RunUntil(server.Next()).ToString("y"));
    }

    [Fact]
    public void TheServersDailyGiftsFillTheGiftsListWithTodaysMarkedAndClaimAsksForIt()
    {
        using var server = new BonusScreen(game, TimedBonus(600));
        // The daily list with index 1 marks its second entry, 800, as today's gift.
        server.Send(new Dynamic { { "c", 1 }, { "t", 4 }, { "bonus", new List<object> { 400, 800, 1200 } }, { "index", 1 } });
        var gifts = (ClaimableBonusModule)server.Screen.GetChildByNameRecursive("Gifts");
        game.RunUntil(() => ((Label)gifts.GetChildByNameRecursive("Today")).Text == "800");
        Assert.Equal(new[] { "400", "800", "1200" }, Rows(gifts, "Money"));

        var next = server.Next();
        // Tapping the gifts claim sends ClaimDailyBonus to the server.
        Tap(870, 635);
        Assert.Equal("ClaimDailyBonus", game.RunUntil(next).ToString("y"));
    }
}
