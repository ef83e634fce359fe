/*
 * Pairs a list module with a static model of claimable bonuses. ClaimableBonusModel.Setup converts
 * the given values to longs, stores the money and the absolute time the bonus becomes available,
 * then dispatches RefreshTag. Every module bound to that tag then calls Refresh. Refresh publishes
 * the list and raises OnRefresh only when the list is non-empty. Claim sends the "ClaimDailyBonus"
 * player event.
 */
using System;
using System.Collections.Generic;
using Velleza;

namespace Calrario.Module
{
	public class ClaimableBonusModule : ListModule, IBindingContext
	{
		public const string RefreshTag = "ClaimableBonus:Update";
		public const string ClaimTag = "ClaimableBonus:Claim";

		public Action<Sprite2D> OnRefresh;
		public Binding RefreshListenerBinding = new Binding(null, RefreshTag);
		public Binding ClaimBonusBinding = new Binding(null, ClaimTag);
		public Binding ClaimableBonus = new Binding(null);

		public int Count = 0;

		public override void Init()
		{
			// The list binding uses the module's own Tag.
			SetupListBinding(Tag);
			Refresh();

			RefreshListenerBinding.OnChange += delegate (Sprite2D sender, object value, object old) {
				Refresh();
				return true;
			};

			ClaimBonusBinding.OnChange += delegate (Sprite2D sender, object value, object old) {
				return true;
			};
		}

		void Refresh()
		{
			// An empty list leaves the earlier bound values as they were and fires no OnRefresh.
			if (ClaimableBonusModel.BonusList.Count > 0)
			{
				if (ListBinding != null)
					ListBinding.Value = ClaimableBonusModel.BonusList;

				// The binding carries the static model's type, not an instance.
				ClaimableBonus.Value = typeof(ClaimableBonusModel);
				OnRefresh?.Invoke(this);
			}
		}

		public void Claim()
		{
			Net.GameNetwork.sendPlayerEvent("ClaimDailyBonus", null, null);
		}
	}

	public static class ClaimableBonusModel
	{
		public static List<long> BonusList = new List<long>();
		public static int BonusIndex = 0;
		public static List<long> List = new List<long>();

		public static long Bonus { get; internal set; }
		public static long AvailableAt { get; internal set; }

		public static void Setup(List<object> list, long money, int remaining)
		{
			BonusList.Clear();
			foreach (object b in list)
			{
				BonusList.Add(b.ToLong());
			}

			Bonus = money;
			// remaining is in seconds and RealTime in milliseconds. Example: remaining 90 at
			// RealTime 5,000,000 gives AvailableAt 5,090,000.
			AvailableAt = remaining * 1000 + Platform.RealTime;
			Binding.DispatchByTag(ClaimableBonusModule.RefreshTag, null);
		}

		public static bool IsAvailable { get { return Remaining <= 0; } }

		public static long Remaining
		{
			get
			{
				// Whole seconds left, never below 0. Division truncates, so 999 ms left reads 0
				// and IsAvailable is true.
				return Mathf.Max(0, (AvailableAt - Platform.RealTime) / 1000);
			}
		}

	}
}
