/*
 * Decides whether a 30-slot board can finish the game. The board is two rows of 15 slots, where -1
 * marks an empty slot and 52 a joker; every other stone has a suit of value / 13 and a rank of
 * value % 13. CanFinishGame tries groups first: CheckPers splits each row into stretches of
 * adjacent stones, and Check cuts each stretch into groups accepted by CheckRun or CheckSet. Next
 * it tries pairs through CheckDoubles, and then OkeyCheck2's versions. It returns 0 for a groups
 * finish, 1 for a pairs finish and -1 otherwise.
 */
using Velleza;

namespace Taltetro.table
{
    public class OkeyCheck
    {
        private const int JOKER = 52;

        private static bool CheckSet(int[] myStones, int i, int j) {
            var pivot = 0;

            // A set is 3 or 4 stones; every non-joker must share one rank, and no stone value may
            // appear twice.
            if (j - i < 2 || j - i > 3)
                return false;

            for (int k = i; k <= j; k++) {
                if (myStones[k] != JOKER) {
                    pivot = myStones[k] % 13;
                    break;
                }
            }
            for (int k = i; k < j; k++) {
                if (myStones[k] != JOKER) {
                    for (int n = k+1; n <= j; n++) {
                        if (myStones[k] == myStones[n]) {
                            return false;
                        }
                    }
                }
            }
            for (int k = i+1; k <= j; k++) {
                if (myStones[k] != JOKER && pivot != myStones[k] % 13)
                    return false;
            }
            return true;
        }
        
        private static bool CheckRun(int[] myStones, int i, int j, int okey) {
            var pivot = 0;
            var step = 0;

            if ((j - i) < 2)
                return false;

            // The first non-joker becomes the reference, and i moves to it so later positions
            // count from there; jokers after it still take up positions.
            for (int k = i; k <= j; k++) {
                if (myStones[k] != JOKER) {
                    pivot = myStones[k];
                    i = k;
                    break;
                }
            }
            
            var original = pivot;

            for (int k = i+1; k <= j; k++) {
                var next = myStones[k];
                if (myStones[k] != JOKER) {
                    if (pivot / 13 != next / 13) {
                        return false;
                    }

                    if (step == 0) {
                        // A rank-0 stone followed by one 10 or more higher is read as coming after
                        // 12, so the run counts down and the reference is shifted up 13. For
                        // example, 0, 12, 11 in one suit gives step -1 and reference 13, so 12
                        // sits 1 position away and 11 sits 2.
                        if (pivot % 13 == 0 && (next - pivot) >= 10) {
                            step = -1;
                            original += 13;
                        } else {
                            step = (next - pivot) > 0 ? 1 : -1;
                        }
                    }

                    // Each stone must sit as many slots from the reference as its value differs
                    // from it, in step's direction, e.g. in 3, joker, 5 the 5 is 2 slots from the
                    // 3.
                    if (k - i != step * (next - original)) {
                        // One break is allowed only at the end: a 0 stone after a 12 or a joker.
                        return k == j && next % 13 == 0 && ((myStones[k-1] % 13 == 12) || (myStones[k-1] == JOKER));
                    }
                }
            }

            return true;
        }

        private static bool CheckGroup(int[] board, int i, int j, int okey) {
            return CheckRun(board, i, j, okey) || CheckSet(board, i, j);
        }

        private static bool Check(int[] board, int i, int j, int okey) {
            // A lone joker is accepted as a complete stretch; any other stretch needs at least 3
            // stones.
            if (j - i == 0 && board[i] == JOKER)
                return true;
            
            if (j - i < 2)
                return false;


            for (int k = i+2; k<=j; k++) {
                // The first group takes at least 3 stones, and if fewer than 3 would be left after
                // it, it takes the rest. So 6 stones are tried as 3+3 and then as all 6, while 5
                // stones are tried only whole.
                if (j - k <= 2) {
                    k = j;
                }
                if (CheckGroup(board, i, k, okey)) {
                    if (k == j)
                        return true;

                    if (Check(board, k+1, j, okey))
                        return true;
                }
            }
            return false;
        }
        
        private static bool CheckPers(int[] board, int okey) {
            for (int i = 0; i < 15; i++) {
                if (board[i] != -1) {
                    int j = i;
                    int k;
                    for(k = i+1; k < 15; k++) {
                        if (board[k] == -1)
                            break;
                    }
                    int m = k - 1;
                    // i jumps to the empty slot or row end after the stretch, and the loop's
                    // increment then moves past it.
                    i = k;
                    if (!Check(board, j, m, okey))
                        return false;
                }
            }
            // The second row, slots 15 to 29, is checked the same way, so no stretch joins across
            // the two rows.
            for (int i = 15; i < 30; i++) {
                if (board[i] != -1) {
                    int j = i;
                    int k;
                    for(k = i+1; k < 30; k++) {
                        if (board[k] == -1)
                            break;
                    }
                    int m = k - 1;
                    i = k;
                    if (!Check(board, j, m, okey))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Stones are checked as side-by-side pairs starting at each occupied slot, and a joker
        /// matches anything. A stone in a row's last slot has no neighbour to pair with.
        /// </summary>
        private static bool CheckDoubles(int[] board, int okey) {
            for (int i = 0; i< 15;i++) {
                if (board[i] != -1) {
                    var next = i < 14 ? board[i + 1] : -1;
                    if (board[i] != JOKER && next != JOKER && board[i] != next) {
                        return false;
                    }
                    i++;
                }
            }

            for (int i = 15; i< 30;i++) {
                if (board[i] != -1) {
                    var next = i < 29 ? board[i + 1] : -1;
                    if (board[i] != JOKER && next != JOKER && board[i] != next) {
                        return false;
                    }
                    i++;
                }
            }
            return true;
        }

        public static int CanFinishGame(int[] board, int okey) {
            if (CheckPers(board, okey)) {
                return 0;
            }
            // Pairs are tried only when groups fail, and OkeyCheck2 only when both checks here
            // fail.
            if (CheckDoubles(board, okey)) {
                return 1;
            }

            if (OkeyCheck2.CanFinishGame(board)) {
                return 0;
            }
            if (OkeyCheck2.CheckDoubles(board)) {
                return 1;
            }

            return -1;
        }
    }
}
