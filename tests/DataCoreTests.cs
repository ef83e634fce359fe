using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Thread = System.Threading.Thread;
using Calrario.Model;
using Calrario.Net;
using Velleza;
using Xunit;

/// <summary>The engine's data core: the wire codec, the typed readers, models, Storage.</summary>
public class DataCoreTests
{
    static byte[] Hex(string hex)
    {
        return Convert.FromHexString(hex.Replace(" ", ""));
    }

    static byte[] Encode(object value)
    {
        var bytes = new Codec().encode(value);
        return bytes.Buffer.Take(bytes.Length).ToArray();
    }

    static object Decode(byte[] frame)
    {
        var input = new ByteArray(frame);
        input.readShort();
        return new Codec().decode(input);
    }

    public static IEnumerable<object[]> Vectors()
    {
        yield return new object[] { new Dynamic { { "c", 201 } }, "00 05 04 01 81 63 D4" };
        yield return new object[] { new Dynamic { { "c", 1 }, { "t", 2 }, { "a", 3 }, { "s", 17 } },
            "00 0E 04 04 81 63 0C 81 74 0D 81 61 0E 81 73 1C" };
        yield return new object[] { new Dynamic { { "c", 0 }, { "target", "L1/5/2" }, { "params", new Dynamic() } },
            "00 1D 04 03 81 63 0B 86 74 15 06 13 11 00 09 05 4C 31 2F 35 2F 32 86 70 11 02 11 1D 03 04 00" };
        yield return new object[] { new Dynamic { { "c", 0 }, { "player", 1234 }, { "session", "s1" }, { "mk", "AB-1F" },
                { "list", -1 }, { "extra", null }, { "version", 300 }, { "device", 1 } },
            "00 49 04 08 81 63 0B 86 70 1C 11 09 15 02 01 04 D2 87 73 16 00 00 1A 1C 1D 09 01 73 31 82 6D 06 09 04 41 42 2D 31 46 84 6C 05 1F 18 00 FF FF FF FF 85 65 1D 11 17 04 08 87 76 13 04 05 1F 19 18 01 01 2C 86 64 01 12 0D 07 01 0C" };
        yield return new object[] { new Dynamic { { "c", 1 }, { "t", 3 },
                { "player", new Dynamic { { "id", 1234 }, { "name", "Ali" }, { "money", 100000 } } } },
            "00 2C 04 03 81 63 0C 81 74 0E 86 70 1C 11 09 15 02 04 03 82 69 0D 01 04 D2 84 6E 0F 03 0B 09 02 41 6C 69 85 6D 02 03 08 14 00 00 01 86 A0" };
    }

    [Theory]
    [MemberData(nameof(Vectors))]
    public void CodecWritesAndReadsTheProtocolVectors(Dynamic message, string frame)
    {
        Assert.Equal(Hex(frame), Encode(message));
        var decoded = (Dynamic)Decode(Hex(frame));
        Assert.Equal(message.Keys, decoded.Keys);
        Assert.Equal(Hex(frame), Encode(decoded));
    }

    [Fact]
    public void CodecRoundTripsNestedObjectsAndLists()
    {
        var longText = new string('ş', 200);
        var message = new Dynamic
        {
            { "c", 1 },
            { "list", new List<object> { 0, 244, 245, 65534, 65535, -7, 5000000000L, "", "ok", true, false, null,
                new Dynamic { { "c", 2 }, { "inner", new List<object>() } } } },
            { "player", new Dynamic { { "name", longText }, { "seats", new[] { 3, 1 } } } },
        };

        var decoded = (Dynamic)Decode(Encode(message));

        var list = decoded.ToList<object>("list");
        Assert.Equal(new object[] { 0, 244, 245, 65534, 65535, -7, 5000000000L, "", "ok", true, false, null }, list.Take(12));
        var nested = (Dynamic)list[12];
        Assert.Equal(2, nested.ToInt("c"));
        Assert.Empty(nested.ToList<object>("inner"));
        Assert.Equal(longText, decoded.ToDynamic("player").ToString("name"));
        Assert.Equal(new List<int> { 3, 1 }, decoded.ToDynamic("player").ToIntList("seats"));
    }

    [Fact]
    public void ReadersGiveZeroFalseOrNullForAMissingKey()
    {
        var d = new Dynamic { { "present", 1 } };
        object asObject = d;

        Assert.Null(d["missing"]);
        Assert.Equal(0, d.ToInt("missing"));
        Assert.Equal(0L, asObject.ToLong("missing"));
        Assert.Equal(0f, d.ToFloat("missing"));
        Assert.Equal(0d, d.ToDouble("missing"));
        Assert.False(asObject.ToBool("missing"));
        Assert.Null(asObject.ToString("missing"));
        Assert.Null(d.ToDynamic("missing"));
        Assert.Null(d.ToObject("missing"));
        Assert.Null(d.ToList<object>("missing"));
        Assert.Null(d.ToIntList("missing"));
        Assert.False(asObject.ContainsKey("missing"));
        Assert.Equal(0, ((object)null).ToInt("present"));
        Assert.Equal(0, "not a dictionary".ToInt("present"));
    }

    [Fact]
    public void ReadersConvertNumbersWhateverTypeHoldsThem()
    {
        var d = (Dynamic)Json.parse("{\"long\":5000000000,\"fraction\":2.7,\"text\":\"42\",\"textFraction\":\"7.5\",\"flag\":true,\"zero\":0}");
        d["int"] = 12;
        d["enum"] = LoginType.Facebook;

        Assert.Equal(5000000000L, d.ToLong("long"));
        Assert.Equal(2, d.ToInt("fraction"));
        Assert.Equal(42, d.ToInt("text"));
        Assert.Equal(42d, d.ToDouble("text"));
        Assert.Equal(7.5f, d.ToFloat("textFraction"));
        Assert.Equal(7L, d.ToLong("textFraction"));
        Assert.Equal(1, d.ToInt("flag"));
        Assert.Equal(12L, d.ToLong("int"));
        Assert.Equal(2, d.ToInt("enum"));
        Assert.True(d.ToBool("int"));
        Assert.False(d.ToBool("zero"));
        Assert.True(((object)"true").ToBool());
        Assert.Equal("12", d.ToString("int"));
        Assert.Equal("2.7", d.ToString("fraction"));
        Assert.Equal(0, "abc".ToInt());
        Assert.Equal(3.5f, "3.5".ToFloat());
    }

    [Fact]
    public void ToListGivesTheStoredListItselfAndConvertsOtherLists()
    {
        var ports = new List<string> { "9000", "9001" };
        var d = new Dynamic { { "ports", ports }, { "numbers", new List<object> { 1L, "2", 3.9 } } };

        d.ToList<string>("ports").Insert(0, "9002");

        Assert.Equal(new[] { "9002", "9000", "9001" }, ports);
        Assert.Equal(new List<int> { 1, 2, 3 }, d.ToIntList("numbers"));
    }

    [Fact]
    public void LoginModelReadsALoginReply()
    {
        var reply = Json.parse(@"{""success"":true,""code"":0,""pid"":1234,""psid"":""s1"",""gameHost"":""127.0.0.1"",
            ""gamePort"":""9000"",""gamePortAlternatives"":""9000,9001"",""serviceHost"":""//127.0.0.1:8080/api"",
            ""isNew"":true,""version"":120}");

        var login = JsonModel.Deserialize<LoginModel>(reply);

        Assert.True(login.Success);
        Assert.Equal(0, login.ErrorCode);
        Assert.Equal(1234L, login.PlayerId);
        Assert.Equal("s1", login.SessionId);
        Assert.Equal("127.0.0.1", login.GameHost);
        Assert.Equal("9000", login.GamePort);
        Assert.Equal(new List<string> { "9000", "9001" }, login.GamePortAlternatives);
        Assert.Equal("//127.0.0.1:8080/api", login.ServiceHost);
        Assert.True(login.IsNew);
        Assert.Equal(120, login.AvailableVersion);
        Assert.Equal(1, login.Privacy);
    }

    [Fact]
    public void LoginModelReadsAFailedReplyAndAnExplicitPrivacy()
    {
        var banned = JsonModel.Deserialize<LoginModel>("{\"success\":false,\"code\":-3,\"duration\":3600,\"privacy\":0}");
        var none = JsonModel.Deserialize<LoginModel>(null);

        Assert.False(banned.Success);
        Assert.Equal(LoginError.Banned, (LoginError)banned.ErrorCode);
        Assert.Equal(3600L, banned.BanDuration);
        Assert.Equal(0, banned.Privacy);
        Assert.Empty(banned.GamePortAlternatives);
        Assert.False(none.Success);
    }

    [Fact]
    public void StorageKeepsValuesAcrossAReload()
    {
        var previous = Environment.GetEnvironmentVariable("APP_DATA_DIR");
        var first = Directory.CreateTempSubdirectory().FullName;
        var second = Directory.CreateTempSubdirectory().FullName;
        try
        {
            Environment.SetEnvironmentVariable("APP_DATA_DIR", first);
            Storage.Save("count", 7);
            Storage.Save("key", "AB-1F");
            Storage.Save("ranks", new Dynamic { { "1234", new Dynamic { { "rank", 3 }, { "list", new List<object> { 1, "x" } } } } });
            Storage.Save("gone", 1L);
            Storage.Delete("gone");

            // A new run reads the same files through a fresh preferences object.
            foreach (var file in Directory.GetFiles(first))
                File.Copy(file, Path.Combine(second, Path.GetFileName(file)));
            Environment.SetEnvironmentVariable("APP_DATA_DIR", second);

            Assert.Equal(7, Storage.Load("count", 0));
            Assert.Equal(7L, Storage.Load<long>("count"));
            Assert.Equal("AB-1F", Storage.Load<string>("key"));
            var ranks = Storage.Load<Dynamic>("ranks");
            Assert.Equal(3, ranks.ToDynamic("1234").ToInt("rank"));
            Assert.Equal("x", ranks.ToDynamic("1234").ToList<object>("list")[1]);
            Assert.Equal(-1L, Storage.Load("gone", -1L));
            Assert.Null(Storage.Load<Dynamic>("never saved"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("APP_DATA_DIR", previous);
            Directory.Delete(first, true);
            Directory.Delete(second, true);
        }
    }
}

/// <summary>Timers run from the game loop on the game clock, which scenes share.</summary>
[Collection("Stage2D")]
public class TimerTests
{
    class TimerGame : Game
    {
        public override void Update()
        {
            Timer.ProcessTimers();
        }
    }

    static void TickUntil(Func<bool> done, int ms)
    {
        var game = new TimerGame();
        var until = DateTime.Now.AddMilliseconds(ms);
        while (!done() && DateTime.Now < until)
        {
            Platform.Tick(game, false);
            Thread.Sleep(2);
        }
    }

    [Fact]
    public void TimersFireInTheOrderTheyFallDueAndStoppedOnesDoNot()
    {
        var fired = new List<string>();
        Timer.delay(() => fired.Add("late"), 60);
        Timer.delay(() => fired.Add("early"), 20);
        var stopped = new Timer(40, true) { run = () => fired.Add("stopped") };
        stopped.stop();
        int repeats = 0;
        var repeating = new Timer(10, false);
        repeating.run = () =>
        {
            if (++repeats == 3)
                repeating.stop();
        };

        TickUntil(() => fired.Count == 2 && repeats == 3, 3000);
        TickUntil(() => false, 100);

        Assert.Equal(new[] { "early", "late" }, fired);
        Assert.Equal(3, repeats);
    }
}
