/*
 * Decides whether an okey rack of 30 slots, two rows of 15 with -1 marking an empty slot, forms a
 * winning hand. Tiles are coded 0 to 51, where value / 13 gives the color and value % 13 + 1 the
 * number, and 52 is a joker. CanFinishGame has MakeGroups cut each row into stretches of adjacent
 * tiles, then sorts each group and checks it as a set with CheckTwins or as a run with CheckPers.
 * CheckDoubles separately tests a hand of pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Taltetro.table
{
	public class OkeyCheck2
	{
		/// <summary>
		/// Works on a list copy, so the sorting below leaves the caller's array untouched. A group
		/// whose real tiles share one color must be a run; any other group must be a set, so a
		/// same-color group is never tried as a set.
		/// </summary>
		public static bool CanFinishGame(int[] board)
		{
			List<int> hand = board.ToList();
			List<List<int>> groups = new List<List<int>>();
			if (!MakeGroups(hand, groups))
			{
				return false;
			}
			foreach (List<int> group in groups)
			{
				// Sorting moves every joker (52) to the end, which IsGroupSameColor, CheckTwins
				// and CheckPers rely on.
				group.Sort();
				if (!IsGroupSameColor(group) && !CheckTwins(group))
				{
					return false;
				}
				if (IsGroupSameColor(group) && !CheckPers(group))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Each distinct tile value seen exactly once must be covered by one joker: tiles 5,5,9
		/// with one joker pass, and 5,5,9,20 with one joker fail. Values seen two or more times
		/// pass, and empty slots and jokers are skipped.
		/// </summary>
		public static bool CheckDoubles(int[] board)
		{
			int jokerCount = 0;
			foreach (int item in board)
			{
				if (item == 52)
				{
					jokerCount++;
				}
			}
			int index = 0;
			Dictionary<int, int> counts = new Dictionary<int, int>();
			while (index < board.Length)
			{
				if (board[index] != -1 && board[index] != 52)
				{
					if (counts.ContainsKey(board[index]))
					{
						counts[board[index]]++;
					}
					else
					{
						counts.Add(board[index], 1);
					}
					index++;
				}
				else
				{
					index++;
				}
			}
			foreach (KeyValuePair<int, int> pair in counts)
			{
				if (pair.Value != 2 && pair.Value == 1)
				{
					if (jokerCount > 0)
					{
						jokerCount--;
						continue;
					}
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Stretches of 3 or more tiles become groups. In the first row a shorter stretch is
		/// dropped only if it holds nothing but jokers, while in the second row only a lone joker
		/// is excused; any other short stretch returns false. hand needs at least 30 slots.
		/// </summary>
		private static bool MakeGroups(List<int> hand, List<List<int>> groups)
		{
			int i;
			for (i = 0; i < 15; i++)
			{
				if (hand[i] == -1)
				{
					continue;
				}
				int start = i;
				int j;
				for (j = i + 1; j < 15 && hand[j] != -1; j++)
				{
				}
				int end = j - 1;
				// Jumping to j skips the slot that ended the stretch, which is either empty or the
				// row end.
				i = j;
				List<int> group = new List<int>();
				for (int k = start; k < end + 1; k++)
				{
					group.Add(hand[k]);
				}
				if (group.Count < 3)
				{
					for (int l = 0; l < group.Count; l++)
					{
						if (group[l] != 52)
						{
							return false;
						}
					}
				}
				else
				{
					groups.Add(group);
				}
			}
			for (i = 15; i < 30; i++)
			{
				if (hand[i] == -1)
				{
					continue;
				}
				int start = i;
				int j;
				for (j = i + 1; j < 30 && hand[j] != -1; j++)
				{
				}
				int end = j - 1;
				i = j;
				List<int> group = new List<int>();
				for (int k = start; k < end + 1; k++)
				{
					group.Add(hand[k]);
				}
				if (group.Count != 1 || group[0] != 52)
				{
					if (group.Count < 3)
					{
						return false;
					}
					groups.Add(group);
				}
			}
			return true;
		}

		private static bool IsGroupSameColor(List<int> group)
		{
			// After sorting, group[0] is a real tile unless the group holds only jokers.
			int color = group[0] / 13;
			foreach (int item in group)
			{
				if (item != 52 && item / 13 != color)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Maps a tile code to its face number 1..13, e.g. 27 gives 27 % 13 + 1 = 2.
		/// </summary>
		private static int GetRealNo(int no)
		{
			return no % 13 + 1;
		}

		/// <summary>
		/// Works on a copy with the sorted jokers stripped from the end; one real tile with two
		/// jokers passes at once. Otherwise the set holds at most four tiles, and every real tile
		/// needs the same number and a value different from its neighbor, so 3,16,29 passes while
		/// 3,3,16 fails.
		/// </summary>
		private static bool CheckTwins(List<int> oldGroup)
		{
			List<int> group = new List<int>(oldGroup.Count);
			oldGroup.ForEach(delegate(int item)
			{
				group.Add(item);
			});
			if (group.Count < 3)
			{
				return false;
			}
			int jokerCount = 0;
			foreach (int item in group)
			{
				if (item == 52)
				{
					jokerCount++;
				}
			}
			if (jokerCount > 0)
			{
				for (int i = 0; i < jokerCount; i++)
				{
					group.RemoveAt(group.Count - 1);
				}
			}
			if (group.Count == 1 && jokerCount == 2)
			{
				return true;
			}
			// A set holds at most four tiles, jokers included.
			if (oldGroup.Count > 4)
			{
				return false;
			}
			int number = GetRealNo(group[0]);
			int j;
			for (j = 1; j < group.Count; j++)
			{
				if (GetRealNo(group[j]) != number || group[j - 1] == group[j])
				{
					return false;
				}
			}
			return j == group.Count;
		}

		/// <summary>
		/// Works on a copy with jokers stripped from the end; the real tiles share a color, so
		/// value gaps equal number gaps. A gap of 2 spends one joker, a gap of 3 spends two, a
		/// repeated value fails, and leftover jokers are allowed.
		/// </summary>
		private static bool CheckPers(List<int> oldGroup)
		{
			List<int> group = new List<int>(oldGroup.Count);
			oldGroup.ForEach(delegate(int item)
			{
				group.Add(item);
			});
			int jokerCount = 0;
			foreach (int item in group)
			{
				if (item == 52)
				{
					jokerCount++;
				}
			}
			if (jokerCount > 0)
			{
				for (int i = 0; i < jokerCount; i++)
				{
					group.RemoveAt(group.Count - 1);
				}
			}
			if (group.Count == 1 && jokerCount == 2)
			{
				return true;
			}
			bool startsWithOne = GetRealNo(group[0]) == 1;
			bool valid = true;
			int j;
			int diff;
			for (j = 0; j < group.Count - 1 && valid; j++)
			{
				diff = group[j + 1] - group[j];
				if (diff > 1)
				{
					if (diff == 2 && jokerCount > 0)
					{
						jokerCount--;
					}
					else if (diff == 3 && jokerCount > 1)
					{
						jokerCount -= 2;
					}
					else
					{
						valid = false;
					}
				}
				else if (diff == 0)
				{
					valid = false;
				}
			}
			// A run may continue from 13 to 1, so a failing run that starts at 1 is retried with
			// that tile moved to the end as value + 13: 0,11,12 fails, then 11,12,13 passes.
			if (startsWithOne && !valid)
			{
				int highOne = group[0] + 13;
				group.RemoveAt(0);
				group.Add(highOne);
				for (valid = true, j = 0; j < group.Count - 1 && valid; j++)
				{
					diff = group[j + 1] - group[j];
					if (diff > 1)
					{
						if (diff == 2 && jokerCount > 0)
						{
							jokerCount--;
						}
						else if (diff == 3 && jokerCount > 1)
						{
							jokerCount -= 2;
						}
						else
						{
							valid = false;
						}
					}
					else if (diff == 0)
					{
						valid = false;
					}
				}
			}
			return valid;
		}
	}
}
