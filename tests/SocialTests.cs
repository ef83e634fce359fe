/*
 * Exercises the social features of the client over a real loopback TCP connection. The constructor
 * resets the shared static game state, makes the client connect to a listener the test owns,
 * accepts that connection and drops the first packet the client sends. From there each test starts
 * with an empty stream. Tests either call modules directly, or use Receive to write framed packets
 * and pump until a predicate shows the packet was handled. Outgoing packets are read back with
 * Sent, and web API traffic goes to an ApiServer that answers with queued replies and records the
 * request bodies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Calrario;
using Calrario.Model;
using Calrario.Module;
using Calrario.Net;
using Taltetro;
using Velleza;
using Xunit;
using static GameConnectionTests;

/// <summary>Table chat and gifts, invitations, friends and their packets, over a game connection to the test.</summary>
[Collection("Stage2D")]
public class SocialTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own listener, accepted
    /// client and stream.
    /// </summary>
    readonly TcpListener server = Listen();
    readonly TcpClient client;
    readonly NetworkStream stream;

    public SocialTests()
    {
        // Every static the modules read is set again here, because all classes in the Stage2D
        // collection share these statics and run one after another.
        CalrarioController.Setup(new TaltetroController(), new TaltetroTableModel());
        Notification.Setup(new TaltetroNotification());
        GameActivity.I ??= new GameActivity();
        // The tap coordinates used below, such as (190, 695), are positions on this 1440 by 960
        // stage, so changing the size moves every target.
        Stage2D.Setup(new Point2D(1440, 960));
        Stage2D.I.Resize(1440, 960);
        CmdScript.Register();
        Locale.Current = "en";
        // A fresh list means a block made in one test never hides a player in the next.
        BlockManager.BlockedIds = new List<float>();
        // Money 1000 is the limit the gift tests cross: a single gift at 1001 is refused and one
        // at 1000 is paid.
        GlobalModel.ME = new Dynamic { { "id", 1001 }, { "money", 1000 } };
        GlobalModel.chatBan = false;
        // Lobby 101 has free chat off and 102 has it on. The chat-ban test switches between them
        // by changing lobbyId only.
        GlobalModel.lobbyList = new List<object>
        {
            new Dynamic { { "id", "101" }, { "params", new Dynamic { { "freeChat", 0 } } } },
            new Dynamic { { "id", "102" }, { "params", new Dynamic { { "freeChat", 1 } } } },
        };
        // The constructor always puts the player back in 101, which undoes the chat-ban test's
        // switch to 102.
        GlobalModel.lobbyId = "101";
        // The first packet the client sends after connecting is read and thrown away, so Sent only
        // sees packets a test caused.
        Connect(1001, server);
        client = RunUntil(server.AcceptTcpClientAsync(), 5);
        stream = client.GetStream();
        RunUntil(ReadPacket(stream), 5);
    }

    public void Dispose()
    {
        // The keyboard is static state. If a test leaves it open, the next test's
        // Assert.False(Keyboard.Visible) would fail.
        Keyboard.Hide();
        Stop();
        client.Dispose();
        server.Stop();
    }

    /// <summary>The next packet the client sent with command c; others (the friend list request) are skipped.</summary>
    Dynamic Sent(int c)
    {
        // Packets with other commands are consumed and lost, so a later Sent for their command
        // cannot find them. Each read goes through RunUntil with 5, so a packet that never comes
        // ends the test instead of waiting forever.
        while (true)
        {
            var packet = RunUntil(ReadPacket(stream), 5);
            if (packet.ToInt("c") == c)
                return packet;
        }
    }

    /// <summary>
    /// The predicate is the only sign that the client has processed the packet. It must turn true
    /// once the packet's effect is visible, otherwise the wait runs out.
    /// </summary>
    void Receive(Dynamic packet, Func<bool> handled)
    {
        stream.Write(Frame(packet));
        RunUntil(handled, 5);
    }

    /// <summary>The game's clock starts with the test run, within the usual 2.5 s flood time, so each test sets its own.</summary>
    static TableChatModule LoadChat(long floodTime)
    {
        var chat = XmlLoader.loadFromAsset<TableChatModule>("layout/table/chat.xml");
        chat.FloodTime = floodTime;
        // The chat is put on the stage so pointer events at stage coordinates reach its input
        // field.
        Stage2D.I.AddChild(chat);
        return chat;
    }

    static void Tap(float x, float y)
    {
        // Down and up at the same point with nothing between them, which the modules take as a tap
        // with no movement.
        Input.dispatchPointer(Input.PointerDown, x, y);
        Input.dispatchPointer(Input.PointerUp, x, y);
    }

    static IEnumerable<string> Texts(Sprite2D sprite)
    {
        // Only direct children are visited, in child order, so labels nested deeper inside a row
        // are not returned.
        for (var child = sprite.FirstChild; child != null; child = child.Next)
        {
            if (child is Label label)
                yield return label.Text;
        }
    }

    /// <summary>
    /// In the tests below, rel 1 gives an established friend and rel 0 a pending one, as the
    /// IsPending check shows.
    /// </summary>
    static Dynamic Friend(long id, string name, int rel, bool online) =>
        new Dynamic { { "id", id }, { "name", name }, { "rel", rel }, { "online", online }, { "login", 1700000000 } };

    [Fact]
    public void ATypedTableMessageGoesOutTrimmedAndTheServersEchoIsListedAsText()
    {
        // A flood time of 1 ms means the single message is never held back.
        var chat = LoadChat(1);

        Tap(190, 695);
        Assert.True(Keyboard.Visible);
        Keyboard.Typed("  Hello all  ");
        // The typed text has spaces on both sides, and the packet's chat field carries it trimmed.
        Assert.Equal("Hello all", Sent(1).ToString("chat"));

        // The echo's text contains markup and an ampersand. The row shows it unchanged, in a
        // second label after the sender's name and ": ".
        Receive(new Dynamic { { "c", 1 }, { "t", 2 }, { "chat", new Dynamic { { "sender", new Dynamic { { "id", 2001 }, { "name", "Ayşe" } } }, { "text", "<b>hi</b> & bye" } } } },
            () => chat.Container.FirstChild != null);
        Stage2D.I.Update();
        var row = (TableChatRow)chat.Container.FirstChild;
        Assert.Equal(new[] { "Ayşe: ", "<b>hi</b> & bye" }, Texts(row));
    }

    [Fact]
    public void AMessageWithinTheFloodTimeOfTheLastSentIsDropped()
    {
        // With 300 ms flood time, quick message 0 goes out and message 1, sent straight after, is
        // dropped. SendMessage does not even open the keyboard. After the 300 ms sleep, message 2
        // goes out. Two Sent(1) calls returning 0 and then 2 prove that 1 never left.
        var chat = LoadChat(300);

        chat.SendQuickMessage(0);
        chat.SendQuickMessage(1);
        chat.SendMessage();
        Assert.False(Keyboard.Visible);
        Thread.Sleep(300);
        chat.SendQuickMessage(2);

        Assert.Equal(Locale.get("tableChatQuickMessage0"), Sent(1).ToString("chat"));
        Assert.Equal(Locale.get("tableChatQuickMessage2"), Sent(1).ToString("chat"));
    }

    [Fact]
    public void AChatBanStopsTableMessagesExceptInAFreeChatLobby()
    {
        var chat = LoadChat(1);
        // With the ban on in lobby 101, both the quick message and the keyboard are refused. Lobby
        // 102 has freeChat 1, which lets message 1 through, and it is the first chat packet read.
        GlobalModel.chatBan = true;
        try
        {
            chat.SendQuickMessage(0);
            chat.SendMessage();
            Assert.False(Keyboard.Visible);
            GlobalModel.lobbyId = "102";
            chat.SendQuickMessage(1);

            Assert.Equal(Locale.get("tableChatQuickMessage1"), Sent(1).ToString("chat"));
        }
        finally
        {
            GlobalModel.chatBan = false;
        }
    }

    [Fact]
    public void AGiftDearerThanTheMoneyIsRefusedAndNotSent()
    {
        // PlayerId is the receiver and shows up as the packet's receiver field.
        var gift = new TableGiftModule { PlayerId = 2001 };
        var refused = 0;
        gift.OnNotEnoughMoney = sender => refused++;

        // 1001 is over the money of 1000: SendGift returns -1, calls OnNotEnoughMoney once and
        // sends nothing. At exactly 1000 it returns 0 and sends.
        Assert.Equal(-1, gift.SendGift(2, 1001));
        Assert.Equal(0, gift.SendGift(1, 1000, true));

        var sent = Sent(1);
        Assert.Equal(2001, sent.ToInt("receiver"));
        Assert.Equal(1, sent.ToInt("gift"));
        Assert.True(sent.ToBool("animated"));
        Assert.Equal(1, refused);
    }

    [Fact]
    public void AGiftToTheTableCostsItsPriceForEveryOccupiedSeatMineIncluded()
    {
        // Four seats, one an empty Dynamic with no id, so three are occupied, including seat 1001.
        GlobalModel.tableModel.raw = new Dynamic
        {
            { "seats", new List<object> { new Dynamic { { "id", 1001 } }, new Dynamic { { "id", 2001 } }, new Dynamic(), new Dynamic { { "id", 2005 } } } },
        };
        var gift = new TableGiftModule();
        var refused = 0;
        gift.OnNotEnoughMoney = sender => refused++;

        // At 334 per seat the price is 334 × 3 = 1002, above 1000, so it is refused. At 333 it is
        // 999, which is paid, and one table-wide gift packet goes out.
        Assert.Equal(-1, gift.SendGiftToAll(2, 334));
        Assert.Equal(0, gift.SendGiftToAll(1, 333));

        Assert.Equal(1, Sent(1).ToInt("gifttable"));
        Assert.Equal(1, refused);
    }

    [Fact]
    public void AGiftListThatFailedToLoadIsFetchedAgainAndAnUnlistedLanguageReadsTheEnglishDescriptions()
    {
        // The first Gift request gets an empty list and the second gets one gift. The gift carries
        // desc_en and desc_de but no French description.
        using var api = new ApiServer().Reply("Gift", "[]", "[{\"id\":1,\"chip\":100,\"desc\":\"Çay\",\"desc_en\":\"Tea\",\"desc_de\":\"Tee\"}]");
        var language = UserPreferences.Language;
        // The language is saved first and restored in finally because UserPreferences is shared by
        // every test.
        UserPreferences.Language = "fr";
        try
        {
            var failed = Script.Open("layout/table/gift.xml", new object[] { 2001 });
            Stage2D.I.AddChild(failed);
            // The stage is updated on every check so the module can act on the reply. An empty
            // list ends with the Error sprite shown.
            RunUntil(() => { Stage2D.I.Update(); return failed.GetChildByNameRecursive("Error").Visible; }, 5);
            failed.RemoveSelf();

            var gifts = (TableGiftModule)Script.Open("layout/table/gift.xml", new object[] { 2001 });
            Stage2D.I.AddChild(gifts);
            RunUntil(() => { Stage2D.I.Update(); return gifts.Container.FirstChild != null; }, 5);
            // "fr" has no desc_fr field, so the English description is shown.
            Assert.Equal(new[] { "Tea" }, Rows(gifts, "Description"));
            // Two requests mean the second open fetched the list again instead of reusing the
            // failed result.
            Assert.Equal(2, api.Sent("Gift").Count);
            gifts.RemoveSelf();
        }
        finally
        {
            UserPreferences.Language = language;
        }
    }

    [Fact]
    public void ARedeemThatSucceedsAfterAFailedOneReportsOnlyTheSuccess()
    {
        // The first InviteCode reply fails and the second succeeds with target 2007. The empty
        // friend list sent first means isMyFriend(2007) can only turn true through the redeem.
        using var api = new ApiServer().Reply("InviteCode", "{\"success\":false,\"code\":\"3\"}", "{\"success\":true,\"targetId\":2007,\"avatar\":2,\"name\":\"Deniz\"}");
        SocialNetwork.I.onPacket(new Dynamic { { "c", 233 }, { "f", new List<object>() } });
        var referral = new ReferralCodeModule();
        // A ConcurrentQueue lets the callbacks be recorded from whatever thread handles the reply.
        var results = new ConcurrentQueue<string>();
        referral.OnReedemError = sender => results.Enqueue("error");
        referral.OnReedemSuccess = sender => results.Enqueue("success");

        referral.ReedemCode("wrong1");
        RunUntil(() => results.Count == 1, 5);
        // The code is sent trimmed and upper-cased, as the body check on "DENIZ7" shows.
        referral.ReedemCode(" deniz7 ");
        RunUntil(() => results.Contains("success"), 5);
        // The rest of the reply's handling runs on; a second error would come within this time.
        var until = DateTime.Now.AddMilliseconds(300);
        RunUntil(() => DateTime.Now > until, 5);

        Assert.Equal(new[] { "error", "success" }, results);
        Assert.Equal("DENIZ7", api.LastBody.ToString("code"));
        Assert.True(GlobalModel.socialModel.isMyFriend(2007));
    }

    /// <summary>
    /// The text is spliced into the JSON unescaped, so it must hold no quote or backslash.
    /// </summary>
    static string Messages(long sender, string text) =>
        "[{\"date\":\"01.05.2025\",\"utcdate\":\"2025-05-01T09:30:00\",\"sender\":{\"id\":" + sender + "},\"mid\":11,\"text\":\"" + text + "\"}]";

    /// <summary>
    /// The stage is updated before each look at the rows, and the wait is bounded by RunUntil's 5.
    /// </summary>
    static void UntilShown(ChatModule chat, string text) =>
        RunUntil(() => { Stage2D.I.Update(); return Rows(chat, "Text").Contains(text); }, 5);

    [Fact]
    public void AChatOpenedWithoutAFriendShowsTheContactChannel()
    {
        // The message comes from sender 0, which is the channel shown when no friend is given.
        using var api = new ApiServer().Reply("FetchFriendMessages", Messages(0, "Welcome"));

        var chat = (ChatModule)Script.Open("layout/social/support.xml", new object[0]);
        Stage2D.I.AddChild(chat);

        UntilShown(chat, "Welcome");
        // Opening the support layout without arguments asks for friendId 0, exactly once.
        Assert.Equal(0, Assert.Single(api.Sent("FetchFriendMessages")).ToInt("friendId"));
        chat.RemoveSelf();
    }

    [Fact]
    public void AChatSwitchedToAnotherFriendWhileTheFirstOnesMessagesAreComingShowsOnlyTheSecondOnes()
    {
        SocialNetwork.I.onPacket(new Dynamic { { "c", 233 }, { "f", new List<object> { Friend(2001, "Ayşe", 1, true), Friend(2004, "Can", 1, false) } } });
        var late = new TaskCompletionSource();
        // The held request is answered only after late.SetResult. That is after the second
        // friend's messages are already shown, so the first friend's reply arrives last.
        using var api = new ApiServer().Reply("FetchFriendMessages", Messages(2001, "From Ayşe"), Messages(2004, "From Can"))
            .Hold("FetchFriendMessages", late.Task);

        var chat = (ChatModule)Script.Open("layout/social/chat.xml", new object[] { 2001 });
        Stage2D.I.AddChild(chat);
        RunUntil(() => api.Sent("FetchFriendMessages").Count == 1, 5);
        chat.FriendId = 2004;
        UntilShown(chat, "From Can");

        late.SetResult();
        var until = DateTime.Now.AddMilliseconds(300);
        // The late reply gets 300 ms of stage updates to be handled before the rows are checked.
        RunUntil(() => { Stage2D.I.Update(); return DateTime.Now > until; }, 5);

        // Both requests went out, in order, so the missing first text comes from a reply dropped
        // after the switch and not from one never asked for.
        Assert.Equal(new[] { 2001, 2004 }, api.Sent("FetchFriendMessages").Select(body => body.ToInt("friendId")));
        Assert.DoesNotContain("From Ayşe", Rows(chat, "Text"));
        Assert.Contains("From Can", Rows(chat, "Text"));
        chat.RemoveSelf();
    }

    [Fact]
    public void BlockingAFriendMovesHimToTheBlockedListAndUnblockingThenAddingTakesHimOff()
    {
        SocialNetwork.I.onPacket(new Dynamic { { "c", 233 }, { "f", new List<object> { Friend(2001, "Ayşe", 1, true) } } });

        // Blocking moves the friend out of the friend list into BlockedFriends and marks the id in
        // BlockManager.
        FriendListModule.Block(GlobalModel.socialModel.findFriendById(2001));
        Assert.False(GlobalModel.socialModel.isMyFriend(2001));
        Assert.Equal("Ayşe", Assert.Single(GlobalModel.socialModel.BlockedFriends).Nick);
        Assert.True(BlockManager.IsBlocked(2001));

        // Unblocking clears BlockManager but keeps the entry in BlockedFriends, flagged
        // IsAddFriend. The entry goes only when the friend is added again.
        new BlockedFriendListModule().ConnectingPlayers((int)RELATION_OPCODES.UNBLOCKFRIEND, 2001);
        Assert.False(BlockManager.IsBlocked(2001));
        Assert.True(GlobalModel.socialModel.BlockedFriends[0].IsAddFriend);

        SocialNetwork.ConnectingPlayers((int)RELATION_OPCODES.ADDFRIEND, 2001);
        Assert.Empty(GlobalModel.socialModel.BlockedFriends);
        // Each of the three calls sent one packet with command 234, read here in call order.
        Assert.Equal(new[] { 3, -3, 1 }, new[] { Sent(234), Sent(234), Sent(234) }.Select(p => p.ToInt("op")));
    }

    [Fact]
    public void APresenceUpdateWithoutOnlineTakesItFromTheLocationAndMovesTheFriendUp()
    {
        SocialNetwork.I.onPacket(new Dynamic { { "c", 233 }, { "f", new List<object> { Friend(2001, "Ayşe", 1, true), Friend(2002, "Mehmet", 1, false) } } });

        // The second friend's update has no online field. Its location "101/4" makes him online,
        // clears LastLogin and gives table "4", the part after the slash. Online friends sort
        // first, so he moves ahead of the one who went offline.
        SocialNetwork.I.onPacket(new Dynamic { { "c", 232 }, { "s", "f/2001" }, { "p", new Dynamic { { "online", false } } } });
        SocialNetwork.I.onPacket(new Dynamic { { "c", 232 }, { "s", "f/2002" }, { "p", new Dynamic { { "loc", "101/4" } } } });

        var mehmet = GlobalModel.socialModel.findFriendById(2002);
        Assert.True(mehmet.Online);
        Assert.Equal(0, mehmet.LastLogin);
        Assert.Equal("4", mehmet.TableId);
        Assert.False(GlobalModel.socialModel.findFriendById(2001).Online);
        Assert.Equal(new[] { "Mehmet", "Ayşe" }, GlobalModel.socialModel.SortedFriends.Select(f => f.Nick));
        Assert.Equal(1, GlobalModel.OnlineFriendCount);
    }

    [Fact]
    public void UnreadCountsAddUpAndEachReachesTheChatsOfItsTag()
    {
        SocialNetwork.I.onPacket(new Dynamic { { "c", 233 }, { "f", new List<object> { Friend(2001, "Ayşe", 1, true) } } });
        // A Binding to ChatModule.ChatTag receives the value published for chats. It is read after
        // the updates.
        var chat = new Binding(null, ChatModule.ChatTag);

        for (int i = 0; i < 2; i++)
            SocialNetwork.I.onPacket(new Dynamic { { "c", 232 }, { "s", "f/2001" }, { "p", new Dynamic { { "unreadcount", 1 }, { "online", true } } } });

        Assert.Equal(2, GlobalModel.socialModel.findFriendById(2001).UnreadCount);
        Assert.Equal(2, GlobalModel.UnreadMessageCount);
        Assert.Equal(2001, chat.Value.ToLong("PlayerId"));
        Assert.Equal(2, chat.Value.ToInt("UnreadCount"));
    }

    [Fact]
    public void AnUnknownFriendsUpdateAddsHimAndANullUpdateEndsTheFriendship()
    {
        SocialNetwork.I.onPacket(new Dynamic { { "c", 233 }, { "f", new List<object>() } });
        var list = new Binding(null, FriendListModule.FriendListTag);

        // An update for an id missing from the empty list adds that friend. rel 0 makes him
        // pending.
        SocialNetwork.I.onPacket(new Dynamic { { "c", 232 }, { "s", "f/2005" }, { "p", Friend(2005, "Elif", 0, true) } });
        Assert.True(Assert.Single((List<FriendModel>)list.Value).IsPending);

        // A null payload removes the friend, and the bound list is published empty.
        SocialNetwork.I.onPacket(new Dynamic { { "c", 232 }, { "s", "f/2005" }, { "p", null } });
        Assert.Empty((List<FriendModel>)list.Value);
    }

    [Fact]
    public void AnInvitationNoticeOffersAJoinThatAsksForTheTable()
    {
        var notice = XmlLoader.loadFromAsset<NotificationModule>("layout/notification.xml");
        // The notice carries the nick and location. Its Join button is visible after one stage
        // update.
        notice.SetInfo(new Dynamic { { "Type", -100 }, { "Nick", "Ayşe" }, { "Loc", "101/4" } });
        Stage2D.I.AddChild(notice);
        Stage2D.I.Update();
        Assert.True(notice.GetChildByNameRecursive("Join").Visible);

        // The Join button sits at (1130, 910) on the stage. Tapping it sends command 0 with the
        // location as target and removes the notice from its parent.
        Tap(1130, 910);

        Assert.Equal("101/4", Sent(0).ToString("target"));
        Assert.Null(notice.Parent);
    }
}
