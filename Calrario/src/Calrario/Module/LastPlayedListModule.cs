/*
 * Fills a list binding with the first entries of the social model's last-played list and publishes
 * how many there are. The count is capped by the store limit and by MaxCount.
 */
using System;
using System.Collections.Generic;
using Calrario.Model;
using Velleza;

namespace Calrario.Module
{
	public class LastPlayedListModule : ListModule
	{
		public Action<Sprite2D> OnLoaded;

		public Binding LastPlayedCount = new Binding();
		public const string LastPlayedListTag = "LastPlayedListModule:LastPlayed";
		public int MaxCount = 90;

		public override void Init()
		{
			SetupListBinding(LastPlayedListTag);

			// Example: 120 entries, store limit 100 and MaxCount 90 give 90 friends.
			int maxRecords = Math.Min(GlobalModel.socialModel.lastPlayed.Count, GlobalModel.socialModel.LastPlayedStoreLimit);
			List<FriendModel> lastPlayedList = GlobalModel.socialModel.lastPlayed.GetRange(0, Math.Min(MaxCount, maxRecords));

			LastPlayedCount.Value = lastPlayedList.Count;

			// The count is published even without a list binding, but OnLoaded needs one.
			if (ListBinding != null)
			{
				ListBinding.Value = lastPlayedList;
				OnLoaded?.Invoke (this);
			}
		}
	}
}
