/*
 * Holds the client's social lists (friends, blocked players and a stored list of recent opponents)
 * and keeps them in step with server payloads. Bulk refreshes clear a list and rebuild it from
 * deserialized objects. The per-id methods find an entry by PlayerId, change it, and then notify
 * CalrarioController.instance so the views redraw. Blocking and unblocking also add or remove ids
 * in BlockManager. Opponents from a finished table are merged into lastPlayed, saved to
 * UserPreferences, and then overwritten with current friend data by updateLastPlayed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velleza;

namespace Calrario.Model
{
	public class SocialModel
	{
		public const int REL_REQUESTED = 0;
		public const int REL_FRIEND = 1;
		public const int REL_BLOCKED = 2;
		public const int REL_PENDING = 3;
		/// <summary>
		/// REL_NOTHING is the "rel" value sent to the controller when a friend channel is cleared.
		/// </summary>
		public const int REL_NOTHING = 4;

		public List<FriendModel> friends = new List<FriendModel>();
		public List<FriendModel> BlockedFriends = new List<FriendModel>();
		public List<Dynamic> nonAppFriends;

		/// <summary>
		/// Pending requests come first, then online friends, then ascending LastLogin, and ties go
		/// to the higher UnreadCount. A new list is built on every read, so reordering it leaves
		/// friends unchanged.
		/// </summary>
		public List<FriendModel> SortedFriends => friends.OrderBy(fr => fr.IsPending ? 0 : 1).ThenBy(fr => fr.Online.ToBool() ? 0 : 1).ThenBy(fr => fr.LastLogin).ThenByDescending(fr => fr.UnreadCount).ToList();

		public List<FriendModel> lastPlayed = UserPreferences.LastPlayed;

		/// <summary>
		/// Once the list holds this many entries, the last one is dropped before the next insert,
		/// so lastPlayed never grows past 99.
		/// </summary>
		public int LastPlayedStoreLimit = 99;

		/// <summary>
		/// Replaces every friend with server objects. Existing FriendModel instances are discarded,
		/// not merged.
		/// </summary>
		public void refreshFriendList(List<object> list)
		{
			friends.Clear();
			list.ForEach(o => friends.Add(JsonModel.Deserialize<FriendModel>(o)));
			CalrarioController.instance.refreshFriendList();
		}

		/// <summary>
		/// Registers each blocked id with BlockManager. This method only adds ids and never removes
		/// ids of players missing from the new list.
		/// </summary>
		public void RefreshBlockedFriendList(List<object> list)
		{
			BlockedFriends.Clear();
			list.ForEach(o =>
			{
				FriendModel model = JsonModel.Deserialize<FriendModel>(o);
				BlockedFriends.Add(model);
				BlockManager.AddId(model.PlayerId);
			});
			CalrarioController.instance.RefreshBlockedFriendList();
		}



		/// <summary>
		/// Changes only the local list: unlike UnBlockById, it leaves BlockManager as it is. The
		/// controller is notified only when the id was found.
		/// </summary>
		public void RemoveFromBlockedList(long id)
		{
			int index = BlockedFriends.FindIndex(f => f.PlayerId == id);
			if (index != -1)
			{
				BlockedFriends.RemoveAt(index);
				CalrarioController.instance.RefreshBlockedFriendList();
			}
		}

		/// <summary>
		/// Keeps the entry in BlockedFriends but marks its relation as Nothing and removes the id
		/// from BlockManager.
		/// </summary>
		public void UnBlockById(long id)
		{
			int index = BlockedFriends.FindIndex(f => f.PlayerId == id);
			if (index != -1)
			{
				BlockedFriends[index].RelationTypeId = ProfileModel.RelationType.Nothing;
				BlockManager.RemoveId(id);
				CalrarioController.instance.RefreshBlockedFriendList();
			}
		}


		/// <summary>
		/// Skips unnamed seats and the player's own seat. If the player won, every opponent gets
		/// one loss; otherwise only the winner's seat gets one win. Earlier counts for the same
		/// player are added and the old entry is removed, so the newest entry ends up at index 0.
		/// Example: a seat-2 winner with 3 wins and 1 loss stored becomes 4 wins and 1 loss at the
		/// front.
		/// </summary>
		public void addToLastPlayed(List<object> seats, int mySeat, int winnerSeat)
		{
			for (int i = 0; i < seats.Count; ++i)
			{
				if (seats[i].ToString("name") == null || seats[i].ToLong("id") == GlobalModel.myId)
					continue;

				FriendModel model = new FriendModel
				{
					PlayerId = seats[i].ToLong("id"),
					AvatarId = seats[i].ToLong("avatar"),
					FacebookId = seats[i].ToLong("faceId"),
					Nick = seats[i].ToString("name"),
					LastPlayed = DateTime.Now.ToString(),
					RelationTypeId = ProfileModel.RelationType.Nothing
				};

				if (mySeat == winnerSeat)
					model.LostCount = 1;
				else if (i == winnerSeat)
					model.WinCount = 1;

				for (int j = 0; j < lastPlayed.Count; ++j)
				{
					if (lastPlayed[j].PlayerId == model.PlayerId)
					{
						model.WinCount += lastPlayed[j].WinCount;
						model.LostCount += lastPlayed[j].LostCount;
						lastPlayed.RemoveAt(j);
						break;
					}
				}

				if (lastPlayed.Count > LastPlayedStoreLimit - 1)
					lastPlayed.RemoveAt(lastPlayed.Count - 1);

				lastPlayed.Insert(0, model);
			}

			// The list is saved before updateLastPlayed changes names, so those changes are not
			// stored here.
			UserPreferences.LastPlayed = lastPlayed;

			updateLastPlayed();
		}


		/// <summary>
		/// Builds a Blocked entry from the profile. No duplicate check is made, so calling it again
		/// adds another entry.
		/// </summary>
		public void AddToBlockedFriendList(ProfileModel friend)
		{
			FriendModel model = new FriendModel
			{
				PlayerId = friend.PlayerId,
				AvatarId = friend.AvatarId,
				FacebookId = friend.FacebookId,
				Nick = friend.Nick,
				RelationTypeId = ProfileModel.RelationType.Blocked
			};
			BlockManager.AddId(friend.PlayerId);
			BlockedFriends.Add(model);
			CalrarioController.instance.RefreshBlockedFriendList();
		}
		/// <summary>
		/// Copies nick, avatar, Facebook id and relation from the matching friend into each
		/// lastPlayed entry. Entries with no matching friend keep their stored values.
		/// </summary>
		public void updateLastPlayed()
		{
			for (int i = 0; i < lastPlayed.Count; ++i)
			{
				for (int j = 0; j < friends.Count; ++j)
				{
					if (lastPlayed[i].PlayerId == friends[j].PlayerId)
					{
						lastPlayed[i].Nick = friends[j].Nick;
						lastPlayed[i].AvatarId = friends[j].AvatarId;
						lastPlayed[i].FacebookId = friends[j].FacebookId;
						lastPlayed[i].RelationTypeId = friends[j].RelationTypeId;
						break;
					}
				}
			}
			CalrarioController.instance.refreshLastPlayedList();
		}

		public void setLastPlayed()
		{
			lastPlayed = UserPreferences.LastPlayed;
		}

		/// <summary>
		/// Returns null when no friend has the id.
		/// </summary>
		public FriendModel findFriendById(long id)
		{
			return friends.Find(f => f.PlayerId == id);
		}

		public bool isMyFriend(long id)
		{
			return findFriendById(id) != null;
		}

		public void removeFriendById(long id)
		{
			int idx = this.friends.FindIndex(f => f.PlayerId == id);
			if (idx != -1)
			{
				this.friends.RemoveAt(idx);
				CalrarioController.instance.refreshFriendList();
			}
		}

		/// <summary>
		/// Ignores players already present, matched by the payload's "id".
		/// </summary>
		public void TryAddFriend(Dynamic props)
		{
			if (isMyFriend(props.ToLong("id")))
				return;

			FriendModel model = JsonModel.Deserialize<FriendModel>(props);
			this.friends.Add(model);
			CalrarioController.instance.refreshFriend(model, props);
		}

		/// <summary>
		/// Handles only ids of the form "type/id" with type "f"; anything else is ignored.
		/// Int32.Parse throws if the id part is not numeric.
		/// </summary>
		public void updateChannelProperty(string channelId, Dynamic props)
		{
			if (channelId == null)
				return;

			string[] parts = channelId.Split('/');
			if (parts.Length != 2)
				return;

			string type = parts[0];
			if (type == "f")
			{
				// A null payload means the friendship ended. The friend is removed and the
				// controller receives a null model with rel set to REL_NOTHING.
				if (props == null)
				{
					int id = Int32.Parse(parts[1]);
					Dynamic toUpdate = new Dynamic();
					toUpdate["rel"] = REL_NOTHING;
					toUpdate["id"] = id;
					this.removeFriendById(id);
					CalrarioController.instance.refreshFriend(null, toUpdate);
				}
				else
				{
					FriendModel model = findFriendById(Int32.Parse(parts[1]));
					if (model != null)
					{
						// When "online" is absent, it is inferred from whether "loc" is present,
						// and login is set to 0 before the payload is merged into the existing
						// model.
						if (!props.ContainsKey("online"))
						{
							props.Add("online", props.ContainsKey("loc"));
							props.Add("login", 0);
						}
						model.Deserialize(props);
						CalrarioController.instance.refreshFriend(model, props);
					}
					else
					{
						model = JsonModel.Deserialize<FriendModel>(props);
						this.friends.Add(model);
						CalrarioController.instance.refreshFriend(model, props);
					}
				}
				// Runs after every friend-channel change, so lastPlayed picks up new names and
				// relations.
				updateLastPlayed();
			}
		}
	}
}
