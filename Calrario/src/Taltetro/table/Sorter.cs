using System.Collections.Generic;
using System.Linq;
using Taltetro.Table;

namespace Taltetro.table
{
    /// <summary>
    /// Sorts the rack. Groups go row by row, a free slot between them where it fits, and never
    /// cross the row break; the stones left over follow in number order, so the joker (52) comes
    /// last. For a stone, %13 gives its number and /13 its color.
    /// </summary>
    public class Sorter
    {
        /// <summary>
        /// Lays out the runs of one color and sets of one number that hold the most stones, or with
        /// twin the pairs of equal stones. noAnim puts each stone in its slot at once. Returns
        /// whether any group was found.
        /// </summary>
        public static bool SortStones(List<Stone> stones, int stonesPerRow, bool twin = false, bool noAnim = false) {
            var nos = stones.Select(s => s.No).ToList();
            var groups = twin ? Pairs(nos) : Best(nos, Candidates(nos), 0);
            var rest = new List<int>(nos);
            groups.ForEach(g => g.ForEach(n => rest.Remove(n)));
            rest.Sort();

            var used = new bool[stonesPerRow * 2];
            var pool = new List<Stone>(stones);
            void Put(int no, int slot) {
                var stone = pool.First(s => s.No == no);
                pool.Remove(stone);
                used[slot] = true;
                stone.Order = slot;
                stone.MoveToOrder(noAnim);
            }
            // The slot after next, unless next starts a row.
            int AfterGap(int next) => next % stonesPerRow == 0 ? next : next + 1;

            var end = 0;
            foreach (var group in groups) {
                var start = AfterGap(end);
                if (start % stonesPerRow + group.Count > stonesPerRow)
                    start = (start / stonesPerRow + 1) * stonesPerRow;
                for (int k = 0; k < group.Count; k++)
                    Put(group[k], start + k);
                end = start + group.Count;
            }
            var from = AfterGap(end);
            var free = Enumerable.Range(from, used.Length - from).Concat(Enumerable.Range(0, from)).Where(s => !used[s]).ToList();
            for (int k = 0; k < rest.Count; k++)
                Put(rest[k], free[k]);
            return groups.Count > 0;
        }

        public static bool SortStonesTwin(List<Stone> stones, int stonesPerRow) {
            return SortStones(stones, stonesPerRow, true);
        }

        private static List<List<int>> Pairs(List<int> nos) {
            return nos.GroupBy(n => n).Where(g => g.Count() > 1).OrderBy(g => g.Key).Select(g => new List<int> { g.Key, g.Key }).ToList();
        }

        /// <summary>
        /// Every run (3 to 13 stones, the 1 may follow the 13 at the end) and every set (3 or 4
        /// colors) found in the hand; runs by color and first number, then sets by number.
        /// </summary>
        private static List<List<int>> Candidates(List<int> nos) {
            var all = new List<List<int>>();
            for (int color = 0; color < 4; color++)
                for (int first = 0; first < 12; first++)
                    for (int last = first + 2; last <= 13 && last - first < 13; last++)
                        all.Add(Enumerable.Range(first, last - first + 1).Select(n => color * 13 + n % 13).ToList());
            for (int number = 0; number < 13; number++)
                foreach (var colors in new[] { 7, 11, 13, 14, 15 })
                    all.Add(Enumerable.Range(0, 4).Where(c => (colors >> c & 1) == 1).Select(c => c * 13 + number).ToList());
            return all.Where(g => g.All(nos.Contains)).ToList();
        }

        /// <summary>
        /// The groups from candidates[from..] that together hold the most of the stones in rest; a
        /// candidate may be taken again when the hand has both copies.
        /// </summary>
        private static List<List<int>> Best(List<int> rest, List<List<int>> candidates, int from) {
            var best = new List<List<int>>();
            for (int i = from; i < candidates.Count; i++) {
                if (candidates[i].All(rest.Contains)) {
                    var left = new List<int>(rest);
                    candidates[i].ForEach(n => left.Remove(n));
                    var more = Best(left, candidates, i);
                    more.Insert(0, candidates[i]);
                    if (more.Sum(g => g.Count) > best.Sum(g => g.Count))
                        best = more;
                }
            }
            return best;
        }
    }
}
