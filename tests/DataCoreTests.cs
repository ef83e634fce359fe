/*
 * Tests for the wire codec against fixed frames and round trips, and for timer firing order driven
 * through Platform.Tick. A frame is a two-byte length followed by the payload: Encode returns
 * both, and Decode skips the length before decoding. Timer tests tick a game whose Update only
 * processes timers, so nothing else runs between frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Thread = System.Threading.Thread;
using Calrario.Model;
using Calrario.Net;
using Velleza;
using Xunit;

/// <summary>The engine's data core: the wire codec.</summary>
public class DataCoreTests
{
    static byte[] Hex(string hex)
    {
        // Spaces are removed first; FromHexString throws on an odd length or a non-hex character.
        return Convert.FromHexString(hex.Replace(" ", ""));
    }

    static byte[] Encode(object value)
    {
        var bytes = new Codec().encode(value);
        // The buffer can be larger than what was written, so only the first Length bytes form the
        // frame.
        return bytes.Buffer.Take(bytes.Length).ToArray();
    }

    static object Decode(byte[] frame)
    {
        var input = new ByteArray(frame);
        // Skips the two-byte length that leads every frame.
        input.readShort();
        return new Codec().decode(input);
    }

    /// <summary>
    /// Each case pairs a message with its exact frame; the leading two bytes count the rest, as "00
    /// 05" is followed by five bytes.
    /// </summary>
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
        // Assert.Equal compares the keys as sequences, so decoding must keep their order; the
        // values are checked by re-encoding the decoded message to the same frame.
        Assert.Equal(message.Keys, decoded.Keys);
        Assert.Equal(Hex(frame), Encode(decoded));
    }

    [Fact]
    public void CodecRoundTripsNestedObjectsAndLists()
    {
        // ş takes two bytes in UTF-8, so the 200 characters need 400 bytes.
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
        // Items are compared as boxed objects, so 0 must come back as an int and 5000000000L as a
        // long; an int 0 would not equal a long 0.
        Assert.Equal(new object[] { 0, 244, 245, 65534, 65535, -7, 5000000000L, "", "ok", true, false, null }, list.Take(12));
        var nested = (Dynamic)list[12];
        Assert.Equal(2, nested.ToInt("c"));
        Assert.Empty(nested.ToList<object>("inner"));
        Assert.Equal(longText, decoded.ToDynamic("player").ToString("name"));
        // An int array goes in and must be readable as a List<int>.
        Assert.Equal(new List<int> { 3, 1 }, decoded.ToDynamic("player").ToIntList("seats"));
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

    /// <summary>
    /// Runs frames until done is true or ms pass; it never fails on its own, leaving the asserts
    /// after it to catch a timeout.
    /// </summary>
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
        // "late" is scheduled first, so the expected order shows timers fire by due time, not by
        // creation.
        Timer.delay(() => fired.Add("late"), 60);
        Timer.delay(() => fired.Add("early"), 20);
        // Stopped before its 40 ms pass, so its run must never fire.
        var stopped = new Timer(40, true) { run = () => fired.Add("stopped") };
        stopped.stop();
        int repeats = 0;
        var repeating = new Timer(10, false);
        repeating.run = () =>
        {
            // The timer stops itself from inside its own run, on the third call.
            if (++repeats == 3)
                repeating.stop();
        };

        TickUntil(() => fired.Count == 2 && repeats == 3, 3000);
        // A further 100 ms of frames gives a stray or late firing the time to show up.
        TickUntil(() => false, 100);

        Assert.Equal(new[] { "early", "late" }, fired);
        Assert.Equal(3, repeats);
    }
}
