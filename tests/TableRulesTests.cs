using System;
using System.Collections.Generic;
using System.Linq;
using Calrario;
using Taltetro;
using Taltetro.Table;
using Taltetro.table;
using Xunit;

/// <summary>
/// The finish check and the rack sorter. Tiles are written color letter a..d and face 1..13
/// (stone number color*13 + face-1), J for the joker (52), _ for an empty slot and | for the
/// break between the two rack rows of 13.
/// </summary>
[Collection("Stage2D")]
public class TableRulesTests
{
    static int Tile(string t) => t == "J" ? 52 : (t[0] - 'a') * 13 + int.Parse(t[1..]) - 1;

    static string Name(int no) => no == 52 ? "J" : (char)('a' + no / 13) + (no % 13 + 1).ToString();

    /// <summary>The 30 slots StoneLayer hands over: the top row at 0..12, the bottom one at 15..27.</summary>
    static int Finish(string rack, string okey = "a1")
    {
        var board = Enumerable.Repeat(-1, 30).ToArray();
        var rows = rack.Split('|');
        for (int row = 0; row < rows.Length; row++)
        {
            var slots = rows[row].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < slots.Length; i++)
                board[row * 15 + i] = slots[i] == "_" ? -1 : Tile(slots[i]);
        }
        return OkeyCheck.CanFinishGame(board, Tile(okey));
    }

    [Theory]
    [InlineData("a1 a2 a3 _ b4 c4 d4 _ c7 c8 c9 c10 | b5 b6 b7 b8")]
    [InlineData("a12 a13 a1 _ b4 c4 d4 _ c7 c8 c9 c10 | b5 b6 b7 b8")]
    [InlineData("a5 a4 a3 _ b4 c4 d4 _ c7 c8 c9 c10 | b5 b6 b7 b8")]
    [InlineData("a1 J a3 _ b4 J d4 _ c7 c8 c9 c10 | b5 b6 b7 b8")]
    [InlineData("a1 a2 a3 _ b4 c4 d4 _ c7 c8 c9 c10 | b5 b6 b7 _ J")]
    public void RunsAndSetsFinish(string rack)
    {
        Assert.Equal(0, Finish(rack));
    }

    [Theory]
    [InlineData("a1 a2 _ a3 b4 c4 d4 _ c7 c8 c9 c10 | b5 b6 b7 b8")]
    [InlineData("a1 b2 a3 _ b4 c4 d4 _ c7 c8 c9 c10 | b5 b6 b7 b8")]
    [InlineData("a13 a1 a2 _ b4 c4 d4 _ c7 c8 c9 c10 | b5 b6 b7 b8")]
    [InlineData("a1 a2 a3 _ b4 b4 d4 _ c7 c8 c9 c10 | b5 b6 b7 b8")]
    [InlineData("a1 a2 a3 _ b4 c4 d4 J J _ c8 c9 c10 | b5 b6 b7")]
    [InlineData("a1 a2 a3 _ b4 c4 d4 _ _ a9 a10 a11 a12 | a13 b5 b6 b7")]
    public void BrokenGroupsDoNotFinish(string rack)
    {
        Assert.Equal(-1, Finish(rack));
    }

    /// <summary>
    /// The okey's number (a6 when the indicator is a5) is drawn as the false joker and plays as
    /// that number: it runs on to a7 but does not let a 1 close the run.
    /// </summary>
    [Theory]
    [InlineData("a5 a6 a7 _ b4 c4 d4 _ c7 c8 c9 c10 | b5 b6 b7 b8", 0)]
    [InlineData("a4 a5 a6 a1 _ b1 c1 d1 _ c8 c9 c10 | b5 b6 b7 b8", -1)]
    public void TheFalseJokerPlaysAsTheOkeysNumber(string rack, int result)
    {
        Assert.Equal(result, Finish(rack, "a6"));
    }

    [Theory]
    [InlineData("a1 a1 _ b3 b3 _ c5 c5 _ d7 d7 | a9 a9 _ b11 b11 _ c13 c13", 1)]
    [InlineData("a1 J _ b3 b3 _ c5 c5 _ d7 d7 | a9 a9 _ b11 b11 _ c13 J", 1)]
    [InlineData("a1 a1 _ b3 b3 _ c5 c5 _ d7 d7 | a9 a9 _ b11 b11 _ c13 d13", -1)]
    [InlineData("a1 a1 b3 b3 c5 c5 d7 d7 a9 a9 b11 b11 c13 c13 d13", -1)]
    [InlineData("_ | a1 a1 b3 b3 c5 c5 d7 d7 a9 a9 b11 b11 c13 c13 d13", -1)]
    public void SevenPairsFinish(string rack, int result)
    {
        Assert.Equal(result, Finish(rack));
    }

    /// <summary>A run laid out of order fails the first check and passes the fallback, which sorts each group.</summary>
    [Fact]
    public void TheSecondCheckTakesGroupsInAnyOrder()
    {
        Assert.Equal(0, Finish("a3 a1 a2 _ b4 c4 d4 _ c7 c8 c9 c10 | b5 b6 b7 b8"));
    }

    static List<Stone> Deal(string hand)
    {
        CalrarioController.Setup(new CalrarioController(), new TaltetroTableModel());
        return hand.Split(' ').Select(t => new Stone { Source = Stone.SRC_ISTAKA, No = Tile(t) }).ToList();
    }

    static string Rack(List<Stone> stones)
    {
        var slots = new string[26];
        foreach (var stone in stones)
        {
            Assert.Null(slots[stone.Order]);
            slots[stone.Order] = Name(stone.No);
        }
        string Row(int from) => string.Join(" ", slots.Skip(from).Take(13).Select(s => s ?? "_")).TrimEnd(' ', '_');
        return Row(0) + " | " + Row(13);
    }

    /// <summary>
    /// Runs by color, then sets by number, each group after a free slot and none across the row
    /// break, then the stones left over in number order.
    /// </summary>
    [Theory]
    [InlineData("d2 a3 b7 J a1 c11 a9 c7 a2 c12 b13 d7 c10 a4", "a1 a2 a3 a4 _ c10 c11 c12 _ b7 c7 d7 | a9 b13 d2 J")]
    [InlineData("a8 b8 a5 c8 a7 a6 d1 b3 c4 d9 b10 a11 d12 c13", "a5 a6 a7 _ a8 b8 c8 _ a11 b3 b10 c4 c13 | d1 d9 d12")]
    [InlineData("a12 a1 b12 a13 c12 d12 b2 b3 b1 c9 d10 a3 c5 a4", "a12 a13 a1 _ b1 b2 b3 _ b12 c12 d12 _ a3 | a4 c5 c9 d10")]
    public void SortingByRunsGroupsTheMostStones(string hand, string rack)
    {
        var stones = Deal(hand);
        Sorter.SortStones(stones, 13);
        Assert.Equal(rack, Rack(stones));
    }

    [Fact]
    public void SortingByPairsPutsEqualStonesSideBySide()
    {
        var stones = Deal("c5 J a1 b2 d13 a1 c5 J b2 b3 c4 c7 d13 a2");
        Sorter.SortStonesTwin(stones, 13);
        Assert.Equal("a1 a1 _ b2 b2 _ c5 c5 _ d13 d13 | J J _ a2 b3 c4 c7", Rack(stones));
    }

    /// <summary>A new deal is sorted with the stones put in their slots at once; a sort from the menu moves them there.</summary>
    [Fact]
    public void TheDealSortPlacesTheStonesAtOnce()
    {
        var stones = Deal("a1 a2 a3");
        Sorter.SortStones(stones, 13, false, true);
        Assert.Equal(StoneLayer.ISTAKA_ROWS[0].x + 2 * (Stone.WIDTH + StoneLayer.StonesGap), stones[2].X);
        Assert.Equal(StoneLayer.ISTAKA_ROWS[0].y, stones[2].Y);

        stones = Deal("a3 a2 a1");
        Sorter.SortStones(stones, 13);
        Assert.True(stones[0].Moving);
    }
}
