/*
 * Lists players a table can invite, combining online friends who are not at a table with players
 * the server reports as available. Init asks the server at most once per 10 seconds and otherwise
 * rebinds the cached static list. Refresh builds a new list from a server reply, and the binding's
 * change handler stores it as the cache.
 */
using Calrario.Model;
using Calrario.Net;
using Velleza;
using System.Collections.Generic;

namespace Calrario.Module
{
	public class TableInviteModule : ListModule
	{
		public System.Action<Sprite2D> OnLoaded;
		public System.Action<Sprite2D> OnError;
		public Binding Tab = new Binding(1);
		public static bool IncludeFriends { get; set; }

		public const string TableInviteListTag = "TableInviteList";

		const int CheckThreshold = 10;

		/// <summary>
		/// Timer value of the last server request; 0 means none has been sent yet.
		/// </summary>
		internal static float LastCheckTime;

		public static List<TableInviteModel> availableList = new List<TableInviteModel>();

		public override void Init()
		{
			SetupListBinding(TableInviteListTag);
			if (ListBinding != null)
			{
				ListBinding.OnChange = (sender, value, old) =>
				{
					OnLoaded?.Invoke(this);
					availableList = (value as List<TableInviteModel>);
					return true;
				};

				// Timer values are milliseconds, divided here into seconds: a last check at 5,000
				// and now 16,000 give 11 s, over the threshold, so a new request is sent.
				if ((Platform.GetActualTimer() - LastCheckTime) / 1000f > CheckThreshold || LastCheckTime == 0)
				{
					GameNetwork.sendGetAvailablePlayers();
					LastCheckTime = Platform.GetActualTimer();
				}
				else
				{
					ListBinding.Value = availableList;
				}
			}
		}

		public static List<TableInviteModel> Refresh(List<object> list)
		{
			List<TableInviteModel> newList = new List<TableInviteModel>();
			// Friends come first; only online friends with no table id are added, each with invite
			// time 0.
			if (IncludeFriends)
			{
				var onlineFriends = GlobalModel.socialModel.friends.FindAll(f => f.Online == true);
				for (int i = 0; i < onlineFriends.Count; i++)
				{
					TableInviteModel player = new TableInviteModel();
					FriendModel friend = onlineFriends[i];
					if (friend.TableId == null)
					{
						player.AvatarId = friend.AvatarId;
						player.FacebookId = friend.FacebookId;
						player.Nick = friend.Nick;
						player.Money = friend.Money;
						player.PlayerId = friend.PlayerId;
						player.Country = friend.Country;
						player.Level = friend.LevelId;
						player.IsGinner = friend.IsGinner;
						player.IsFriend = true;
						player.LastInviteTime = 0;
						newList.Add(player);
					}
				}
			}
			for (int i = 0; i < list.Count; i++)
			{
				TableInviteModel player = new TableInviteModel();
				player.Decode(list[i]);
				// A server player already listed as a friend is skipped, so each player id appears
				// once.
				var findPlayer = newList.Find(playerInvite => playerInvite.PlayerId == player.PlayerId);
				if (findPlayer == null)
				{
					newList.Add(player);
				}
			}
			// Invite times carry over from the cached list by player id, so a fresh reply keeps
			// recent invites.
			for (int i = 0; i < availableList.Count; i++)
			{
				for (int j = 0; j < newList.Count; j++)
				{
					TableInviteModel player = newList[j];
					if (availableList[i].PlayerId == player.PlayerId)
					{
						player.LastInviteTime = availableList[i].LastInviteTime;
					}
				}
			}
			return newList;
		}

		public void InviteToTable(TableInviteModel player)
		{
			// Rebinds the cached list so its rows reflect the new invite time, then sends the
			// invite.
			player.LastInviteTime = Platform.GetActualTimer();
			ListBinding.Value = availableList;
			GameNetwork.sendTableInvite(player.PlayerId);
		}
	}
}
